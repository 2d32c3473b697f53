/*
 * Holds three identifiers tying a works order line's stock item to a warehouse.
 */
namespace Obbezo.WM.Models.WorksOrders
{
    public class ComponentWarehouse
    {
        public long SiWorksOrderLineID { get; set; }
        public long StockItemID { get; set; }
        public long WarehouseID { get; set; }
    }
}
