/*
 * Models a stock bin as a SQLite row keyed by BinItemID that is also exchanged as JSON under short
 * property keys. A subclass adds picking and traceability fields that are left out of JSON. The
 * bin takes part in tap validation by always requiring a location barcode scan, with the bin Name
 * as the expected reference.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using SQLite;
using System;

namespace Obbezo.WM.Models.Stock
{
    /// <summary>
    /// Item representing a bin holding stock.
    /// </summary>
    public class BinItem : ITapValidation
    {
        /// <summary>
        /// Created on the first read of ItemCanTapHandler and reused afterwards, so the getter
        /// never returns null.
        /// </summary>
        private ItemCanTapHandler? _ItemCanTapHandler;

        /// <summary>
        /// Excluded from JSON so the runtime handler is not sent or received with the bin data.
        /// </summary>
        [JsonIgnore]
        public ItemCanTapHandler ItemCanTapHandler
        {
            get
            {
                if (_ItemCanTapHandler == null)
                {
                    _ItemCanTapHandler = new ItemCanTapHandler();
                }
                return _ItemCanTapHandler;
            }
        }

        /// <summary>
        /// SQLite-net uses this as the table's primary key, so each BinItemID identifies one stored
        /// row.
        /// </summary>
        [PrimaryKey]
        [JsonProperty("biid")]
        public long BinItemID { get; set; }

        [JsonProperty("b")]
        public string? Barcode { get; set; }

        [JsonProperty("n")]
        public string? Name { get; set; }

        [JsonProperty("qis")]
        public decimal? QuantityInStock { get; set; }

        [JsonProperty("ml")]
        public decimal? MaxLevel { get; set; }

        [JsonProperty("cq")]
        public decimal? CurrentQuantity { get; set; }

        [JsonProperty("aw")]
        public decimal? AllocatedQuantity { get; set; }

        [JsonProperty("bp")]
        public long BinPriority { get; set; }

        [JsonProperty("bpn")]
        public string? BinPriorityName { get; set; }

        [JsonProperty("p")]
        public bool Problem {  get; set; }

        [JsonProperty("pr")]
        public string? ProblemReason {  get; set; }

        [JsonProperty("siid")]
        public long StockItemID { get; set; }

        [JsonIgnore]
        public bool RequiresScan
        {
            get
            {
                // Constant true: every tap on a bin must be confirmed by a scan.
                return true;
            }
        }

        [JsonIgnore]
        public BarcodeType BarcodeType => BarcodeType.Location;

        [JsonIgnore]
        public string? BarcodeReference
        {
            get
            {
                // Returns Name rather than Barcode, so the reference matched for this location is
                // the bin's name.
                return Name;
            }
        }
    }

    /// <summary>
    /// All added properties are JsonIgnore, so this type serializes to the same JSON keys as
    /// BinItem.
    /// </summary>
    public class BinItemEx : BinItem
    {
        [JsonIgnore]
        public decimal AvailableToPick { get; set; }

        [JsonIgnore]
        public long BinOrder { get; set; }

        [JsonIgnore]
        public DateTime? StockDate { get; set; }

        [JsonIgnore]
        public long ObbezoWABZoneID { get; set; }

        [JsonIgnore]
        public bool IsADespatchBin { get; set; }

        [JsonIgnore]
        public long TraceableItemID { get; set; }

        [JsonIgnore]
        public long TraceableBinItemID { get; set; }

        /// <summary>
        /// Initialised to an empty string so it is non-null even when never assigned.
        /// </summary>
        [JsonIgnore]
        public string IdentificationNo { get; set; } = "";

        [JsonIgnore]
        public DateTime? ReceiptDate { get; set; }

        [JsonIgnore]
        public DateTime? SellByDate { get; set; }

        [JsonIgnore]
        public DateTime? UseByDate { get; set; }
    }
}
