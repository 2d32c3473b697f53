/*
 * Represents one replenishment line under short JSON keys. It carries the IDs and names of the
 * stock item and of both bins, optional full objects for them, and three quantities, and it offers
 * a search predicate over item code and bulk bin name.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using System;
using System.Runtime.Serialization;
namespace Obbezo.WM.Models.Stock
{
    /// <summary>
    /// One line of a replenishment, moving stock from BulkBin to ReplenishBin.
    /// ObbezoWABReplenishID ties the line to its header.
    /// </summary>
    public class ObbezoWABReplenishLine : ISearchable<ObbezoWABReplenishLine>
    {
        [JsonProperty("id")]
        public long ObbezoWABReplenishLineID { get; set; }
        [JsonProperty("rid")]
        public long ObbezoWABReplenishID { get; set; }
        [JsonProperty("sid")]
        public long ItemID { get; set; }
        [JsonProperty("sic")]
        public string StockItemCode { get; set; }
        /// <summary>
        /// The full StockItem travels alongside ItemID and StockItemCode. Nothing here keeps them
        /// in step, so whoever fills the line must set them consistently.
        /// </summary>
        [JsonProperty("sio")]
        [DataMember]
        public StockItem StockItem { get; set; }
        [JsonProperty("wiid")]
        public long WarehouseItemID { get; set; }
        [JsonProperty("rpbid")]
        public long ReplenishBinItemID { get; set; }
        [JsonProperty("rpbin")]
        public string ReplenishBinName { get; set; }
        [JsonProperty("rpbio")]
        [DataMember]
        public BinItem ReplenishBinItem { get; set; }
        [JsonProperty("bkbid")]
        public long BulkBinItemID { get; set; }
        [JsonProperty("bkbin")]
        public string BulkBinName { get; set; }
        [JsonProperty("bkbio")]
        [DataMember]
        public BinItem BulkBinItem { get; set; }
        /// <summary>
        /// QuantityRequired, QuantityPicked and QuantityReplenished are stored independently, and
        /// nothing here checks their order or bounds.
        /// </summary>
        [JsonProperty("qr")]
        public decimal QuantityRequired { get; set; }
        [JsonProperty("qp")]
        public decimal QuantityPicked { get; set; }
        [JsonProperty("qrp")]
        public decimal QuantityReplenished { get; set; }
        /// <summary>
        /// Ignored by JSON. The predicate checks the filter against StockItemCode and BulkBinName
        /// only, so replenish bin names and stock item names are not searched.
        /// </summary>
        [JsonIgnore]
        public Func<ObbezoWABReplenishLine, string, bool> SearchFunction
        {
            get
            {
                return new Func<ObbezoWABReplenishLine, string, bool>((c, filter) =>
                {
                    return Extensions.ContainedByCaseInsensitive(filter, c.StockItemCode, c.BulkBinName);
                });
            }
        }
    }
}
