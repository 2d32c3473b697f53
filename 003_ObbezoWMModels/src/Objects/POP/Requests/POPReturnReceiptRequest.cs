/*
 * Receipt request for a purchase document: a document number plus lines. Each line names an
 * order-return line, a stock code, a quantity and its serials. JsonProperty gives every member a
 * short key, so the receiver sees keys such as "ls" and "q" rather than the property names.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Objects.Stock.Requests;
using System.Collections.Generic;

namespace Obbezo.WM.Models.Objects.POP.Requests
{
    public class POPReturnReceiptRequest
    {
        [JsonProperty("no")]
        public string DocumentNo { get; set; }
        [JsonProperty("ls")]
        public List<POPReturnReceiptRequestLine> Lines { get; set; }
    }

    public class POPReturnReceiptRequestLine
    {
        [JsonProperty("id")]
        public long POPOrderReturnLineID { get; set; }
        [JsonProperty("sc")]
        public string StockCode { get; set; }
        [JsonProperty("q")]
        public decimal Quantity { get; set; }
        [JsonProperty("s")]
        public List<Serial> Serials { get; set; }
    }
}
