/*
 * Receipt request for a sales return, carrying a document number, a receipt bin, lines and a flag
 * confirming that duplicate numbers are allowed. Each line names the return line, stock code,
 * quantity, box IDs and serials, all under short JSON keys.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Objects.Stock.Requests;
using System.Collections.Generic;

namespace Obbezo.WM.Models.Objects.SOP.Requests
{
    public class SOPReturnReceiptRequest
    {
        [JsonProperty("no")]
        public string DocumentNo { get; set; }
        [JsonProperty("rb")]
        public string ReceiptBin { get; set; }

        [JsonProperty("ls")]
        public List<SOPReturnReceiptRequestLine> Lines { get; set; }
        [JsonProperty("cad")]
        public bool IsConfirmedAllowDuplicateNumbers { get; set; }
    }
    public class SOPReturnReceiptRequestLine
    {
        [JsonProperty("id")]
        public long SOPOrderReturnLineID { get; set; }
        [JsonProperty("sc")]
        public string StockCode { get; set; }
        [JsonProperty("q")]
        public decimal Quantity { get; set; }
        /// <summary>
        /// Box IDs as a list of longs under "bids"; the list is null until assigned.
        /// </summary>
        [JsonProperty("bids")]
        public List<long> ObbezoWABBoxIDs { get; set; }
        [JsonProperty("s")]
        public List<Serial> Serials { get; set; }
    }
}
