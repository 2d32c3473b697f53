/*
 * Base record for a chosen stock quantity: a settable quantity plus read-only serial status,
 * serial list, traceability flag and stock item.
 */
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Interfaces
{
    public interface IStockQuantityRecord
    {
        decimal QuantitySelected { get; set; }
        string SerialStatus { get; }
        string SerialList { get; }
        bool IsTraceable { get; }
        StockItem StockItem { get; }
    }
}
