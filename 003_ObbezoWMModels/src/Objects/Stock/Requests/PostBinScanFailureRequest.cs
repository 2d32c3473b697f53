/*
 * Plain record of a failed bin barcode scan: the barcode, the reason, the user, the type, and the
 * warehouse and stock item involved.
 */
namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    public class PostBinScanFailureRequest
    {
        public string Barcode { get; set; }
        public string Reason { get; set; }
        public string User { get; set; }
        public string Type { get; set; }
        public long WarehouseID { get; set; }
        public long StockItemID { get; set; }
    }
}
