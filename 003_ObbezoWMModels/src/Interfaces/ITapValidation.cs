/*
 * Describes what a tappable item needs before selection: whether a scan is required, the expected
 * barcode type and reference, and an ItemCanTapHandler.
 */
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Classes;

namespace Obbezo.WM.Models.Interfaces
{
    public interface ITapValidation
    {
        bool RequiresScan { get; }
        BarcodeType BarcodeType { get; }
        string BarcodeReference { get; }
        ItemCanTapHandler ItemCanTapHandler { get; }
    }
}
