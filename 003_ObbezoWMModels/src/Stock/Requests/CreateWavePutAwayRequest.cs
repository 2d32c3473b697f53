using Newtonsoft.Json;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Objects.Stock;
using System.Collections.Generic;

namespace Obbezo.WM.Models.Stock.Requests
{
    /// <summary>
    /// ReasonForTransfer has no JsonProperty, so it travels under its full name while the other
    /// members use short keys.
    /// </summary>
    public class CreateWavePutAwayRequest
    {
        /// <summary>
        /// Source Warehouse ID.
        /// </summary>
        [JsonProperty(PropertyName = "wid")]
        public long SourceWarehouseID { get; set; }

        /// <summary>
        /// Transfer Reason.
        /// </summary>
        public StockListReason ReasonForTransfer { get; set; }

        /// <summary>
        /// Transfer items.
        /// </summary>
        [JsonProperty(PropertyName ="i")]
        public List<PutAwayItem> Items { get; set; }

        /// <summary>
        /// The Transfer Number.
        /// </summary>
        [JsonProperty(PropertyName = "tn")]
        public string TransferNumber { get; set; }
    }

    /// <summary>
    /// One line of a put-away wave; the target bin is named by its text name, not by an ID.
    /// </summary>
    public class PutAwayItem
    {
        /// <summary>
        /// Stock Item ID.
        /// </summary>
        [JsonProperty(PropertyName = "s")]
        public long StockItemID { get; set; }

        /// <summary>
        /// Target Bin Name.
        /// </summary>
        [JsonProperty(PropertyName = "bn")]
        public string TargetBinName { get; set; }

        /// <summary>
        /// Quantity.
        /// </summary>
        [JsonProperty(PropertyName = "q")]
        public decimal Quantity { get; set; }
    }
}
