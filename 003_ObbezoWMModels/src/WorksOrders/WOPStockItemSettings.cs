/*
 * Pairs a stock item identifier with a default warehouse identifier for component use.
 */
namespace Obbezo.WM.Models.WorksOrders
{
    public class WOPStockItemSettings
    {
        public long StockItemID { get; set; }
        public long DefaultWarehouseWhenComponentID { get; set; }
    }
}
