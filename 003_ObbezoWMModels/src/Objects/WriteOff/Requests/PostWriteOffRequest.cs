/*
 * Request body for posting a write-off of a bin item's quantity in a warehouse under a category,
 * date and two references, with a box item and serials. Its short JSON keys fix the wire format.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Obbezo.WM.Models.Objects.Stock.Requests;

namespace Obbezo.WM.Models.Objects.WriteOff.Requests
{
    public class PostWriteOffRequest
    {
        [JsonProperty("bid")]
        public long BinItemID { get; set; }

        [JsonProperty("sid")]
        public long StockItemID { get; set; }
       
        [JsonProperty("q")]
        public decimal QuantitySelected { get; set; }
        
        [JsonProperty("wid")]
        public long WarehouseID { get; set; }

        [JsonProperty("wcid")]
        public long WriteOffCategoryID { get; set; }

        [JsonProperty("d")]
        public DateTime WriteOffDate { get; set; }

        [JsonProperty("r")]
        public string Reference { get; set; }

        [JsonProperty("sr")]
        public string SecondReference { get; set; }

        /// <summary>
        /// The "s" key carries the box item ID, not the stock item, which goes under "sid".
        /// </summary>
        [JsonProperty("s")]
        public long ObbezoWABBoxItemID { get; set; }

        /// <summary>
        /// The serial list is sent under the "biid" key.
        /// </summary>
        [JsonProperty("biid")]
        public List<Serial> Serials { get; set; }
    }
}
