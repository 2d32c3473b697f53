/*
 * Data contract that books stock into a bin: the bin, the stock item, the quantity, serials in
 * both full and basic form, two references and an optional box.
 * PostAddStockRequestBuilder.CreateRequest fills it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    [DataContract]
    public class PostAddStockRequest
    {
        [DataMember]
        public long WarehouseID { get; set; }
        /// <summary>
        /// CreateRequest sets this to 0 when no BinItem is chosen, and BinName is sent alongside
        /// it.
        /// </summary>
        [DataMember]
        public long BinItemID { get; set; }
        [DataMember]
        public decimal QuantitySelected { get; set; }
        [DataMember]
        public List<TraceableItem> TraceableItems { get; set; }
        [DataMember]
        public List<TraceableItemBasic> TraceableItemBasics { get; set; }
        [DataMember] 
        public string BinName { get; set; }
        [DataMember]
        public long StockItemID { get; set; }
        [DataMember]
        public string Reference { get; set; }
        [DataMember]
        public string SecondReference { get; set; }
        [DataMember]
        public ShippingContainer Box { get; set; }
    }
}
