/*
 * Describes a stock item that is stored as a row in the SQLite table "StockItem" and exchanged as
 * JSON under short keys, so a C# property can be renamed without changing the wire format, but
 * changing a key does change it. Stored flags feed read-only properties that work out traceability
 * and whether serials must be entered on receipt. The class implements tap validation through a
 * handler it creates on first use, and its barcode members identify it by item code.
 */
using Newtonsoft.Json;
using PropertyChanged;
using SQLite;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using System.Collections.Generic;
using System.ComponentModel;

namespace Obbezo.WM.Models.Stock
{
    [AddINotifyPropertyChangedInterface]
    [Table("StockItem")]
    public class StockItem : ITapValidation, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is kept out of JSON. It is created on first read and then reused, so every
        /// caller of the getter gets the same instance.
        /// </summary>
        [JsonIgnore]
        private ItemCanTapHandler _ItemCanTapHandler = null;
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
        /// StockItemID is the table's primary key.
        /// </summary>
        [PrimaryKey, JsonProperty("sid")]
        public long StockItemID { get; set; }
        [JsonProperty("c")]
        public string ItemCode { get; set; }
        [JsonProperty("n")]
        public string ItemName { get; set; }
        [JsonProperty("bit")]
        public BOMItemType BOMItemType { get; set; }
        [JsonProperty("spn")]
        public string SupplierPartNumber { get; set; }
        [JsonProperty("d")]
        public string ItemDescription { get; set; }
        [JsonProperty("tt")]
        public TraceableType TraceableType { get; set; }
        [JsonProperty("adn")]
        public bool AllowDuplicateNumbers { get; set; }
        [JsonProperty("rec")]
        public bool RecordNosOnGoodsReceived { get; set; }
        [JsonProperty("usbd")]
        public bool UsesSellByDate { get; set; }
        [JsonProperty("uubd")]
        public bool UsesUseByDate { get; set; }
        [JsonProperty("uar")]
        public bool UsesAlternateReference { get; set; }
        [JsonProperty("shl")]
        public int ShelfLife { get; set; }
        [JsonProperty("shlt")]
        public long ShelfLifeTypeID { get; set; }
        [JsonProperty("agn")]
        public bool AutoGenerateNo { get; set; }
        [JsonProperty("ir")]
        public bool InspectionRequiredWhenReceive { get; set; }
        [JsonProperty("iqcb")]
        public bool IgnoreQtyForComplexBarcode { get; set; }
        [JsonProperty("dgwp")]
        public bool DontGroupSOLinesWhenPicking { get; set; }
        [JsonProperty("upsuq")]
        public decimal UsualPalletStockUnitQty { get; set; }
        [JsonProperty("upbuq")]
        public decimal UsualPalletBoxUnitQty { get; set; }
        [JsonProperty("osepi")]
        public bool OverrideScanEnforcementForPick { get; set; }
        [JsonProperty("osepa")]
        public bool OverrideScanEnforcementForPack { get; set; }
        [JsonProperty("pgid")]
        public long ProductGroupID { get; set; }
        [JsonProperty("pgn")]
        public string ProductGroup { get; set; }
        /// <summary>
        /// This list is excluded from both the table and the JSON payload, so it stays empty unless
        /// code fills it after loading.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public List<ProductGroupBatchAttribute> ProductGroupBatchAttributes { get; set; }
        [JsonProperty("sie")]
        public bool StockImageExists { get; set; }
        [JsonProperty("suom")]
        public string StockUOMName { get; set; }
        [JsonProperty("ouom")]
        public string OverrideUOMName { get; set; }
        /// <summary>
        /// The initializer gives 1.0 for a new item, and Json.NET leaves that value in place when
        /// "omsu" is absent from the input.
        /// </summary>
        [JsonProperty("omsu")]
        public decimal OverrideMultipleOfStockUnit { get; set; } = 1.0M;
        /// <summary>
        /// This defaults to true, so a payload without "rs" yields an item that requires scanning.
        /// </summary>
        [JsonProperty("rs")]
        public bool RequiresScan { get; set; } = true;

        // Derived properties only. Do not SQLite-persist.

        [JsonIgnore]
        public bool IsTraceable
        {
            get
            {
                // Any non-zero TraceableType value counts as traceable.
                return (TraceableType != 0);
            }
        }

        [JsonIgnore]
        public bool SerialEntryRequiredOnReceive
        {
            get
            {
                // For example, a traceable item with AutoGenerateNo false and
                // RecordNosOnGoodsReceived true needs serial entry, but setting AutoGenerateNo to
                // true makes the result false.
                return (IsTraceable && !AutoGenerateNo && RecordNosOnGoodsReceived);
            }
        }

        /// <summary>
        /// Unlike the getter-only properties above, these have setters and JSON keys, so they are
        /// serialized and mapped like the other stored fields.
        /// </summary>
        [JsonProperty("icw")]
        public bool IsEnableCatchWeight { get; set; }
        [JsonProperty("ibw")]
        public bool IsBatchWeightsEnabled { get; set; }
        [JsonProperty("asp")]
        public bool AutoSetPickQuantityToReqQty { get; set; }
        [JsonProperty("lbb")]
        public bool IsLabelRequiredPerBatch { get; set; }

        /// <summary>
        /// BinItems is not part of the table row and has to be assigned separately.
        /// </summary>
        [Ignore]    // This avoids the table creation being messed up with a foreign key for all the [FKeys], which don't exist.
        public List<BinItem> BinItems { get; set; }

        /// <summary>
        /// This is a constant, so every stock item reports the same barcode type, and its barcode
        /// reference is simply ItemCode.
        /// </summary>
        [JsonIgnore]
        public BarcodeType BarcodeType
        {
            get
            {
                return BarcodeType.StockItem;
            }
        }

        [JsonIgnore]
        public string BarcodeReference => ItemCode;

        /// <summary>
        /// CartonQuantity has no JSON key, so it never comes from or goes into the payload, and it
        /// is set locally.
        /// </summary>
        [JsonIgnore]
        public decimal CartonQuantity { get; set; }
    }
}
