using Newtonsoft.Json;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Objects.Stock.Requests;
using System.Collections.Generic;

namespace Obbezo.WM.Models.Stock.Requests
{
    /// <summary>
    /// Request describing which bin stock is taken from. The short keys are easy to confuse: "b" is
    /// the bin item, "biid" the box item, "tbid" the target bin, "a" a single allocation and "aids"
    /// the allocation list. Unset IDs are sent as 0, and unset strings and lists as null.
    /// AnalysisCodeMappingList starts empty, so it goes out as an empty array unless replaced.
    /// AllocationIDs is a sequence: a deferred query assigned to it runs when the request is
    /// serialized. On deserialization, Newtonsoft.Json fills it with a list.
    /// </summary>
    public class BinSelectionRequest
    {
        /// <summary>
        /// Gets or sets the stock item identifier.
        /// </summary>
        /// <value>
        /// The stock item identifier.
        /// </value>
        [JsonProperty(PropertyName = "si")]
        public long StockItemID { get; set; }

        /// <summary>
        /// Gets or sets the bin item identifier.
        /// </summary>
        /// <value>
        /// The bin item identifier.
        /// </value>
        [JsonProperty(PropertyName = "b")]
        public long BinItemID { get; set; }

        /// <summary>
        /// Gets or sets the allocation identifier.
        /// </summary>
        /// <value>
        /// The allocation identifier.
        /// </value>
        [JsonProperty(PropertyName = "a")]
        public long AllocationID { get; set; }

        /// <summary>
        /// Gets or sets the package identifier.
        /// </summary>
        /// <value>
        /// The package identifier.
        /// </value>
        [JsonProperty(PropertyName = "pid")]
        public long PackageID { get; set; }

        /// <summary>
        /// Gets or sets the box item identifier.
        /// </summary>
        /// <value>
        /// The box item identifier.
        /// </value>
        [JsonProperty(PropertyName = "biid")]
        public long BoxItemID { get; set; }

        /// <summary>
        /// Gets or sets the package number.
        /// </summary>
        /// <value>
        /// The package number.
        /// </value>
        [JsonProperty(PropertyName = "pn")]
        public string PackageNumber { get; set; }

        /// <summary>
        /// Gets or sets the type of the shipping container.
        /// </summary>
        /// <value>
        /// The type of the shipping container.
        /// </value>
        [JsonProperty(PropertyName = "sct")]
        public ShippingContainerType ShippingContainerType { get; set; }

        /// <summary>
        /// StockAllocation identifiers. Used for selecting bins where the traceable items of those allocations are.
        /// </summary>
        /// <value>
        /// The allocation identifiers.
        /// </value>
        [JsonProperty(PropertyName = "aids")]
        public IEnumerable<long> AllocationIDs { get; set; }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>
        /// The quantity.
        /// </value>
        [JsonProperty(PropertyName = "q")]
        public decimal Quantity { get; set; }

        /// <summary>
        /// Gets or sets the serials.
        /// </summary>
        /// <value>
        /// The serials.
        /// </value>
        [JsonProperty(PropertyName = "s")]
        public List<Serial> Serials { get; set; }

        /// <summary>
        /// Gets or sets works order line ID.
        /// </summary>
        /// <value>
        /// Works Order Line ID.
        /// </value>
        [JsonProperty(PropertyName = "wolid")]
        public long WorksOrderLineID { get; set; }

        /// <summary>
        /// Gets or sets target bin item identifier.
        /// </summary>
        /// <value>
        /// Target bin item identifier.
        /// </value>
        [JsonProperty(PropertyName = "tbid")]
        public long TargetBinItemID { get; set; }

        /// <summary>
        /// Gets or sets the analysis code mapping list.
        /// </summary>
        /// <value>
        /// The analysis code mapping list.
        /// </value>
        [JsonProperty(PropertyName = "acl")]
        public List<AnalysisCodeMapping> AnalysisCodeMappingList { get; set; } = new List<AnalysisCodeMapping>();
    }
}
