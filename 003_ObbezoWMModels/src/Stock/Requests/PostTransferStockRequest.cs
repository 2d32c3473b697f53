using Newtonsoft.Json;
using Obbezo.WM.Models.Classes.Enums;
using System.Collections.Generic;

namespace Obbezo.WM.Models.Stock.Requests
{
    /// <summary>
    /// Type and ReasonForTransfer have no short key and go by their full names. The source is a
    /// full BinSelectionRequest, but the target bin is just a name. Key "tiid" here is
    /// TransferItemID, while in TraceableItemBasic the same key means TraceableItemID, so keys are
    /// only unique within a class. AnalysisCodeMappingList starts empty rather than null.
    /// </summary>
    public class PostTransferStockRequest
    {
        /// <summary>
        /// Members take the values 0, 1 and 2 in declaration order, and an unset Type is
        /// BinQuantity. When serialized as numbers, reordering or inserting members changes what
        /// the server receives.
        /// </summary>
        public enum StockTransferType
        {
            BinQuantity,
            Allocation,
            FreeStock,
            BinToBin,
            FromBin,
            JobIssue,
            ToBin,
            WarehouseToWarehouse,
            transfer
        }

        /// <summary>
        /// Gets or sets the cached pick list item identifier.
        /// </summary>
        /// <value>
        /// The cached pick list item identifier.
        /// </value>
        [JsonProperty(PropertyName = "cid")]
        public long ObbezoWABCachedPickListItemID { get; set; }

        /// <summary>
        /// Gets or sets from bin.
        /// </summary>
        /// <value>
        /// From bin.
        /// </value>
        [JsonProperty(PropertyName = "f")]
        public BinSelectionRequest FromBin { get; set; }

        /// <summary>
        /// Gets or sets target bin.
        /// </summary>
        /// <value>
        /// Target bin.
        /// </value>
        [JsonProperty(PropertyName = "t")]
        public string ToBin { get; set; }

        /// <summary>
        /// Gets or sets target shipping container ID.
        /// </summary>
        /// <value>
        /// Target shipping container ID.
        /// </value>
        [JsonProperty(PropertyName = "tsscc")]
        public long TargetShippingContainerID { get; set; }

        /// <summary>
        /// Gets or sets target shipping container type.
        /// </summary>
        /// <value>
        /// Target shipping container type.
        /// </value>
        [JsonProperty(PropertyName = "tsscct")]
        public ShippingContainerType TargetShippingContainerType { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public StockTransferType Type { get; set; }

        /// <summary>
        /// Gets or sets the reason for transfer.
        /// </summary>
        /// <value>
        /// The reason for transfer.
        /// </value>
        public StockListReason ReasonForTransfer { get; set; }

        /// <summary>
        /// Gets or sets the transfer number.
        /// </summary>
        /// <value>
        /// The transfer number.
        /// </value>
        [JsonProperty(PropertyName = "tn")]
        public string TransferNumber { get; set; }

        /// <summary>
        /// Gets or sets the transfer item ID.
        /// </summary>
        /// <value>
        /// The transfer item ID.
        /// </value>
        [JsonProperty(PropertyName = "tiid")]
        public long TransferItemID { get; set; }

        /// <summary>
        /// Gets or sets the target warehouse ID.
        /// </summary>
        /// <value>
        /// The target warehouse ID.
        /// </value>
        [JsonProperty(PropertyName = "twid")]
        public long TargetWarehouseID { get; set; }

        /// <summary>
        /// Gets or sets works order line ID.
        /// </summary>
        /// <value>
        /// Works Order Line ID.
        /// </value>
        [JsonProperty(PropertyName = "wolid")]
        public long WorksOrderLineID { get; set; }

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
