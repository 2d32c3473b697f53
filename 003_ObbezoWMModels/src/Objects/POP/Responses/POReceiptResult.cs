/*
 * Extends ReceiptResult with lists of GRNs and receipt/return IDs plus a session GUID string; the
 * lists are null until assigned.
 */
using Obbezo.WM.Models.Objects.Stock.Responses;
using System.Collections.Generic;

namespace Obbezo.WM.Models.Objects.POP.Responses
{
    public class POReceiptResult : ReceiptResult
    {
        public List<string> GRNs { get; set; }
        public List<string> POPReceiptReturnIDs { get; set; }
        public List<string> ReceivedPOPOrderReturnIDs { get; set; }
        public string SessionGuid { get; set; }
    }
}
