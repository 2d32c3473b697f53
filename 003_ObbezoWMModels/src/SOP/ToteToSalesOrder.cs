using Obbezo.WM.Models.Classes.Enums;
using PropertyChanged;

namespace Obbezo.WM.Models.SOP;

/// <summary>
/// One order of a wave with the quantity of a picked line that goes into its tote or package.
/// </summary>
[AddINotifyPropertyChangedInterface]
public class ToteToSalesOrder
{
    public long SOPOrderReturnID { get; set; }
    public string DocumentNo { get; set; }
    public string SalesOrder { get; set; }
    public string Tote { get; set; }
    public string BoxNumbersFormatted { get; set; }
    public ShippingContainerType ShippingContainerType { get; set; }
    public decimal QuantityRequested { get; set; }
    public decimal QuantitySelected { get; set; }
}
