/*
 * Describes a single pick as JSON with short keys: the cached pick-list line, the bin, warehouse,
 * stock item and quantity, the package, box or tote being picked into, and serials and
 * allocations. Optional header details and the original package are nullable. The only logic is in
 * the PackageID setter, which records the first package ever assigned.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Stock;
using ShippingContainerType = Obbezo.WM.Models.Classes.Enums.ShippingContainerType;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    public class PickItemRequest
    {
        private long packageID;

        [JsonProperty("cid")]
        public long ObbezoWABCachedPickListItemID { get; set; }

        [JsonProperty("hid")]
        public long? HeaderID { get; set; }

        [JsonProperty("ht")]
        public PickListItem.PickTypeEnum? HeaderType { get; set; }

        [JsonProperty("bin")]
        public long BinItemID { get; set; }

        [JsonProperty("wid")]
        public long WarehouseID { get; set; }

        [JsonProperty("fid")]
        public long ForeignID { get; set; }

        [JsonProperty("q")]
        public decimal Quantity { get; set; }

        [JsonProperty("si")]
        public long StockItemID { get; set; }

        [JsonProperty("opid")]
        public long? OriginalPackageID { get; set; }

        /// <summary>
        /// The first assignment also fills OriginalPackageID, and later ones leave it alone. For
        /// example, setting 5 and then 7 gives PackageID 7 and OriginalPackageID 5. During
        /// deserialization the keys are applied in JSON order, so an "opid" value that comes after
        /// "pid" replaces what this setter filled in.
        /// </summary>
        [JsonProperty("pid")]
        public long PackageID { get => packageID;
            set { packageID = value;
                if(!OriginalPackageID.HasValue)
                    OriginalPackageID = packageID;
            } }

        [JsonProperty("biid")]
        public long BoxItemID { get; set; }

        [JsonProperty("sct")]
        public ShippingContainerType ShippingContainerType { get; set; }

        [JsonProperty("pn")]
        public string PackageNumber { get; set; }

        [JsonProperty("tid")]
        public long ToteID { get; set; }

        [JsonProperty("tn")]
        public string ToteNumber { get; set; }

        [JsonProperty("t")]
        public PickListItem.PickTypeEnum Type { get; set; }

        [JsonProperty("lt")]
        public PickListItem.LineTypeEnum LineType { get; set; }

        [JsonProperty("s")]
        public List<Serial> Serials { get; set; }

        [JsonProperty("d")]
        public string DestinationBinName { get; set; }

        [JsonProperty("bs")]
        public string BarcodeScanned { get; set; }

        /// <summary>
        /// Both flags default to false when the JSON omits them.
        /// </summary>
        [JsonProperty("cwpp")]
        public bool CatchWeightPartPick { get; set; } = false;

        [JsonProperty("izpk")]
        public bool IsZonePacker { get; set; } = false;

        [JsonProperty("aid")]
        public long AllocationID { get; set; }

        [JsonProperty("aids")]
        public List<long> AllocationIDs { get; set; } 
    }
}
