/*
 * Holds a goods receipt: a header naming the document, the supplier's goods received number, the
 * receipt bin, a narrative, the supplier account and a container, with a part receive flag, plus
 * one line per stock code received.
 */
using Obbezo.WM.Models.Objects.Stock.Requests;

namespace Obbezo.WM.Models.Objects.POP.Requests
{
    /// <summary>
    /// The goods received on a purchase order, or on a container of several orders.
    /// </summary>
    public class POPReceiptRequest
    {
        public string DocumentNo { get; set; }
        public string SupplierGRNNo { get; set; }
        public string ReceiptBin { get; set; }
        public string POPReceiptReturnNarrative { get; set; }
        public long PLSupplierAccountID { get; set; }
        public long ObbezoDistContainerID { get; set; }
        public bool IsPartReceive { get; set; }
        public List<POPReceiptRequestLine> Lines { get; set; }
    }

    /// <summary>
    /// One received stock code with its two quantity figures, its label printing and inspection
    /// flags, and any serials. It can refer to a single order line or to a list of line IDs.
    /// </summary>
    public class POPReceiptRequestLine
    {
        public long POPOrderReturnLineID { get; set; }
        public List<long> POPOrderReturnLineIDs { get; set; }
        public string StockCode { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityReceivedThisTime { get; set; }
        public bool PrintLabels { get; set; }
        public bool InspectionRequired { get; set; }
        public List<Serial> Serials { get; set; }
    }
}
