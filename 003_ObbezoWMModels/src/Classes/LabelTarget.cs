/*
 * Label targets numbered consecutively from 1 (NonTraceableStock) to 9 (StockItem), so the default
 * value 0 matches no member.
 */
namespace Obbezo.WM.Models.Classes
{
    public enum LabelTarget
    {
        NonTraceableStock = 1,
        TraceableStock,
        FreeTextItem,
        SpecificProductGroup,
        SpecificStockItem,
        Auto,
        AvailableToManualPrint,
        PrintAutomatically,
        StockItem
    }
}
