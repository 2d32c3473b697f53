/*
 * One counted entry for a stocktake: the stocktake, the bin item, the counted quantity and
 * optional serials, sent as JSON under short keys.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    public class CreateDynamicStocktakeItemRequest
    {
        [JsonProperty("sid")]
        public long StockTakeID { get; set; }

        [JsonProperty("bid")]
        public long BinItemID { get; set; }

        [JsonProperty("iq")]
        public decimal ItemQuantity { get; set; }

        /// <summary>
        /// Not initialised, so it stays null unless the caller assigns a list.
        /// </summary>
        [JsonProperty("s")]
        public List<Serial> Serials { get; set; }
    }
}
