/*
 * Extends ReceiptResult with the session GUID and finished-item transaction ID returned by a
 * works-order book-in.
 */
using Obbezo.WM.Models.Objects.Stock.Responses;

namespace Obbezo.WM.Models.Objects.WorksOrders.Responses
{
    public class WOBookInResult : ReceiptResult
    {
        public string SessionGuid { get; set; }
        public long SiWorksOrderFinishedItemTranID { get; set; }
    }
}
