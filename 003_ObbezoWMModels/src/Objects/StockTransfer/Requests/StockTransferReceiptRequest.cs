/*
 * Receipt of a stock transfer by reference, with a bin target override string, sent as "ref" and
 * "bto".
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Objects.Stock.Requests;

namespace Obbezo.WM.Models.Objects.StockTransfer.Requests
{
    public class StockTransferReceiptRequest
    {
        [JsonProperty("ref")]
        public string Reference { get; set; }
        [JsonProperty("bto")]
        public string BinTargetOverride { get; set; }
    }
}
