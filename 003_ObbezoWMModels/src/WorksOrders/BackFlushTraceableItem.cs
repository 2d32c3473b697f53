using Newtonsoft.Json;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using System;
using System.Runtime.Serialization;

namespace Obbezo.WM.Models.WorksOrders
{
    /// <summary>
    /// The object containing the data for a traceable item that we have requested from the work orders
    /// original components, as well as the information required to complete the PUT request for that item which
    /// is required to fulfil the traceable items requirements.
    /// </summary>
    public class BackFlushTraceableItem : PickListItem, ISearchable<BackFlushTraceableItem>
    {
        /// <summary>
        /// The id that identifies the line type on the obbezo API, is a secondary identifying factor along with the 
        /// sequence number to identify traceable lines on the backend of our API.
        /// </summary>
        [DataMember]
        [JsonProperty("bflt")]
        public int BackFlushLineType
        {
            get { return backFlushLineType; }
            set
            {
                // Every setter in this class raises a notification only when the value actually
                // changes, so assigning the same value is silent.
                if (backFlushLineType != value)
                {
                    backFlushLineType = value;
                    OnPropertyChanged(nameof(BackFlushLineType));
                }
            }
        }
        /// <summary>
        /// This value is non serializable so the backend will not attempt to assign this value to the line
        /// object
        /// </summary>
        [JsonIgnore]
        public decimal? OriginalStockUnitQuantityRequested
        {
            // Never read from or written to JSON. It is filled from the first change of
            // StockUnitQuantityRequested and stays null until then.
            get { return originalStockUnitQuantityRequested; }
            set
            {
                if (originalStockUnitQuantityRequested != value)
                {
                    originalStockUnitQuantityRequested = value;
                    OnPropertyChanged(nameof(OriginalStockUnitQuantityRequested));
                }
            }
        }
        /// <summary>
        /// We are renaming this from the parents object value because we need the name of the property to be "sqr" and
        /// not Sqr due to the serializer using that as the name for the property in the json it serializes.
        /// </summary>
        #region Abstract Members

        [DataMember(Name = "sqr")]
        [JsonProperty("sqr")]
        public decimal StockUnitQuantityRequested
        {
            // Reads and writes the base member, so this property and the base one always hold the
            // same value; only the JSON key differs.
            get { return base.StockUnitQuantityRequested; }
            set
            {
                if (StockUnitQuantityRequested != value)
                {
                    base.StockUnitQuantityRequested = value;
                    // Captures only the first value. Setting 5 and then 3 leaves the original at 5
                    // and the request at 3. Assigning the value already held skips this block, so
                    // the original can stay null.
                    if (!OriginalStockUnitQuantityRequested.HasValue)
                    {
                        OriginalStockUnitQuantityRequested = value;
                    }

                    // Raised last, after the original quantity's own notification, so handlers see
                    // both values already set.
                    OnPropertyChanged(nameof(StockUnitQuantityRequested));
                }
            }
        }
        #endregion
        /// <summary>
        /// This value is not mandatory and is often left null, it's primarily used for statistical purposes for 
        /// production people
        /// </summary>
        [DataMember(Name = "ficd")]
        [JsonProperty("ficd")]

        public string FinishedItemCode
        {
            get { return finishedItemCode; }
            set
            {
                if (finishedItemCode != value)
                {
                    finishedItemCode = value;
                    OnPropertyChanged(nameof(FinishedItemCode));
                }
            }
        }

        /// <summary>
        /// This is now mandatory only for FGIN operations we need to send the works order number which originated this
        /// Traceable itrem, the progress is to add the assigned serial numbers for each line of the goods received
        /// that were already received and so need goods returning to the created works order and backflushed, this works
        /// out the logic for the barcode models where the items must match the exact work order line.
        /// </summary>
        [DataMember(Name = "wono")]
        [JsonProperty("wono")]
        public string WONumber
        {
            get { return wONumber; }
            set
            {
                if (wONumber != value)
                {
                    wONumber = value;
                    OnPropertyChanged(nameof(WONumber));
                }
            }
        }

        /// <summary>
        /// The warehouse ID for the item that was booked in or backflushed
        /// </summary>
        [DataMember(Name = "whid")]
        [JsonProperty("whid")]
        public long WarehouseID
        {
            // Reads 0 when "whid" is absent from the JSON.
            get => warehouseID;
            set
            {
                if (warehouseID != value)
                {
                    warehouseID = value;
                    OnPropertyChanged(nameof(WarehouseID));
                }
            }
        }

        [DataMember(Name = "whnm")]
        [JsonProperty("whnm")]
        public string WarehouseName
        {
            get => warehouseName;
            set
            {
                if (warehouseName != value)
                {
                    warehouseName = value;
                    OnPropertyChanged(nameof(WarehouseName));
                }
            }
        }
        
        /// <summary>
        /// Matches the item name or code, ignoring case. A missing StockItem or name counts as
        /// empty text. An empty filter matches every item because IndexOf of an empty string
        /// returns 0, and a null filter throws. The second test is the same check as &gt;= 0.
        /// </summary>
        [JsonIgnore]
        public Func<BackFlushTraceableItem, string, bool> SearchFunction 
            => (c, filter) => (c.StockItem?.ItemName ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 
            || !((c.StockItem?.ItemCode ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0);

        private int backFlushLineType;
        private decimal? originalStockUnitQuantityRequested;
        private string finishedItemCode;
        private string wONumber;
        private long warehouseID;
        private string warehouseName;
    }
}
