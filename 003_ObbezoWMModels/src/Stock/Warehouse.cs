/*
 * Pairs a warehouse identifier with its name, with no logic.
 */
namespace Obbezo.WM.Models.Stock
{
    public class Warehouse
    {
        public long WarehouseID { get; set; }
        public string Name { get; set; }
    }
}
