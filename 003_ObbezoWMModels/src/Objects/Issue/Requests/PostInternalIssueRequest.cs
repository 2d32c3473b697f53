/*
 * JSON request body for posting an internal issue, under short keys. It carries the IDs, quantity,
 * action and header values matching InternalIssue's property names, plus the serial list and a
 * warning flag.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Objects.Stock.Requests;

namespace Obbezo.WM.Models.Objects.Issue.Requests
{
    public class PostInternalIssueRequest
    {
        [JsonProperty("bid")]
        public long BinItemID { get; set; }

        [JsonProperty("sid")]
        public long StockItemID { get; set; }

        /// <summary>
        /// Decimal here, so fractional quantities survive serialization.
        /// </summary>
        [JsonProperty("q")]
        public decimal QuantitySelected { get; set; }

        [JsonProperty("a")]
        public IssueAction Action { get; set; }

        [JsonProperty("wid")]
        public long WarehouseID { get; set; }

        /// <summary>
        /// Job-related IDs are plain longs, so 0 is sent wherever no job, detail, phase, stage or
        /// activity is set.
        /// </summary>
        [JsonProperty("jid")]
        public long SiJcJobID { get; set; }

        [JsonProperty("chid")]
        public long SiJcChdID { get; set; }

        [JsonProperty("pid")]
        public long SiJcPhaseID { get; set; }

        [JsonProperty("stid")]
        public long SiJcStageID { get; set; }

        [JsonProperty("aid")]
        public long SiJcActivityID { get; set; }

        [JsonProperty("iaid")]
        public long InternalAreaID { get; set; }

        [JsonProperty("d")]
        public DateTime IssueDate { get; set; }

        [JsonProperty("r")]
        public string Reference { get; set; }

        [JsonProperty("sr")]
        public string SecondReference { get; set; }

        /// <summary>
        /// Not initialized; unless assigned, Newtonsoft writes null for this key by default.
        /// </summary>
        [JsonProperty("s")]
        public List<Serial> Serials { get; set; }

        [JsonProperty("iinw")]
        public bool IgnoreIdenticalNominalWarning { get; set; }
    }
}
