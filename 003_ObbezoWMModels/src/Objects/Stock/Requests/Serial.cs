/*
 * One serial or batch entry sent with stock requests. It carries the identification number,
 * quantities, traceable IDs, dates, batch weight, attributes, allocation and shipping container
 * type, each under a short JSON key.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Stock;
using System;
using System.Collections.Generic;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    public class Serial
    {
        [JsonProperty("id")]
        public string IdentificationNo { get; set; }
        [JsonProperty("ar")]
        public string AlternateReference { get; set; }
        [JsonProperty("q")]
        public decimal QuantitySelected { get; set; }
        [JsonProperty("tbi")]
        public long TraceableBinItemID { get; set; }
        [JsonProperty("ti")]
        public long TraceableItemID { get; set; }
        /// <summary>
        /// UseByDate and SellByDate are non-nullable, so an unset date is sent as DateTime.MinValue
        /// rather than null.
        /// </summary>
        [JsonProperty("ubd")]
        public DateTime UseByDate { get; set; }
        [JsonProperty("sbd")]
        public DateTime SellByDate { get; set; }
        [JsonProperty("bw")]
        public decimal BatchWeight { get; set; }
        [JsonProperty("Attr")]
        public List<TraceItemBatchAttribute> TraceItemBatchAttributes { get; set; }
        [JsonProperty("aid")]
        public long AllocationID { get; set; }
        [JsonProperty("biav")]
        public string BatchIdentificationAttributeValues { get; set; }
        /// <summary>
        /// The property name is lowercase, but the payload key is "sbbt" either way, so renaming
        /// the property doesn't change the JSON.
        /// </summary>
        [JsonProperty("sbbt")]
        public bool storebyboxtype { get; set; }
        [JsonProperty("sct")]
        public Classes.Enums.ShippingContainerType ShippingContainerType { get; set; }
    }
}
