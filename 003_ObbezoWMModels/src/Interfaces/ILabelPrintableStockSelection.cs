/*
 * Amendable stock selection that also carries label-printing settings: whether to print, whether
 * to print a single label, the printed quantity and the label definitions.
 */
using System.Collections.Generic;
using Obbezo.WM.Models.Infrastructure;

namespace Obbezo.WM.Models.Interfaces
{
    public interface ILabelPrintableStockSelection : IAmendableStockSelection, IStockQuantityRecord
    {
        bool SingleLabel { get; set; }
        decimal PrintedLabelQuantity { get; set; }
        bool PrintLabels { get; set; }
        List<LabelDefinition> Labels { get; set; }
    }
}
