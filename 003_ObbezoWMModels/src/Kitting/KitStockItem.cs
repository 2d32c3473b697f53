/*
 * Carries one kit component selection as compact JSON. It holds the stock item, bin item,
 * warehouse and selected quantity, plus the traced items, the destination bin name for components
 * and a component receive list.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Stock;
using SQLite;
using System.Collections.Generic;

namespace Obbezo.WM.Models.Kitting
{
    public class KitStockItem
    {
        [JsonProperty("si")]
        public long StockItemID { get; set; }
        [JsonProperty("bi")]
        public long BinItemID { get; set; }
        [JsonProperty("wi")]
        public long WarehouseID { get; set; }
        [JsonProperty("qs")]
        public decimal QuantitySelected { get; set; }

        [JsonProperty("ti")]
        public List<TraceableItem> TraceableItems { get; set; }
        [JsonProperty("cdbn")]
        public string ComponentsDestinationBinName { get; set; }
        [JsonProperty("cp")]
        public List<ReceiveListItem> ComponentReceiveList { get; set; }
    
        /// <summary>
        /// ComponentReceiveList starts as an empty list so items can be added without a null check.
        /// TraceableItems stays null until it is assigned.
        /// </summary>
        public KitStockItem()
        {
            ComponentReceiveList = new List<ReceiveListItem>();
        }
    }
}
