/*
 * Holds stock figures for one stock item in one named warehouse, as plain decimal totals with no
 * logic relating them.
 */
namespace Obbezo.WM.Models.Stock
{
    public class WarehouseItemQuantity
    {
        public long WarehouseItemID { get; set; }
        public long StockItemID { get; set; }
        public string WarehouseName { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>
        /// Set independently of AllocatedBOM, AllocatedSOP and AllocatedStock; nothing here keeps
        /// them summed.
        /// </summary>
        public decimal Allocated { get; set; }
        public decimal AllocatedBOM { get; set; }
        public decimal AllocatedSOP { get; set; }
        public decimal AllocatedStock { get; set; }
        public decimal FreeStock { get; set; }
        public decimal InStock { get; set; }
        public decimal OnOrder { get; set; }
        public decimal Reserved { get; set; }
    }
}
