/*
 * Models one traceable stock unit, such as a batch or serial identified by IdentificationNo and
 * held in a bin, as a bindable object that is serialized to and from JSON under short keys. Most
 * setters store the backing field only when the value differs. They then raise PropertyChanged for
 * the property itself and for the computed properties that read it, so bound views refresh derived
 * values such as stock-unit quantity, date validity and batch weight. The increase and decrease
 * commands and the SerialSelected toggle all change the selection by writing QuantitySelected.
 * Batch attributes are watched so that an attribute edit re-raises the compulsory-attribute check.
 * StockQuantityRecord supplies the stock item settings read by the unit conversion, attribute and
 * date checks.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Xamarin.Forms;
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Obbezo.WM.Models.Stock
{
    public class TraceableItem : ObservableObject, ISearchable<TraceableItem>, IEqualityComparer<TraceableItem>, IHasStockAttributes
    {
        private long _traceableBinItemID;

        private long _traceableItemID;

        /// <summary>
        /// Starts null at runtime despite the null-forgiving initializer; IsUnAssigned,
        /// AttributeAutomationID, equality, hashing and both searches all read this value.
        /// </summary>
        private string _identificationNo = null!;

        private string _uniqueDuplicateIDNo;

        private long _binAllocationPriority;

        private int _traceableItemStatusID;

        private BinItem _binItem;

        private bool _allowAssigningUnassigned;

        private decimal _quantitySelected;

        private TraceableType _traceableTypeEnum;

        private decimal _quantityAllocated;

        private decimal _quantityReserved;

        private decimal _quantityBinAllocation;

        private decimal _quantityAvailable;

        private decimal _quantityPicked;

        private DateTime? _sellByDate;

        private DateTime? _useByDate;

        private string _alternateReference;

        private DateTime? _receiptDate;

        private long _boxID;

        private string _boxNumber;

        private decimal _boxQuantity;

        private long _foreignID;

        private long _sourceWorksOrderID;

        /// <summary>
        /// Starts as an empty list, so a new item has an allocation list before one is assigned;
        /// Copy hands this same list instance to the copy.
        /// </summary>
        private List<Allocation> _aidl = new List<Allocation>();

        private long _obbezoAllocationLineID;

        private bool showAttributesOverride;

        private bool _validated;

        private ObservableCollection<TraceItemBatchAttribute> _traceItemBatchAttributes;

        private StockQuantityRecord _stockQuantityRecord;

        /// <summary>
        /// Serves as the ISearchable search: it matches when the filter occurs anywhere in
        /// IdentificationNo, ignoring case, so "b12" matches "AB123"; an empty filter makes IndexOf
        /// return 0, so it matches every item.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        private Func<TraceableItem, string, bool> _searchFunction = (TraceableItem item, string filter) => item.IdentificationNo.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;

        private decimal _expectedQuantity;

        private decimal _batchOriginalQuantity;

        private decimal _batchWeight;

        /// <summary>
        /// Starts true, so an item counts as populated until something sets it false.
        /// </summary>
        private bool _isQuantitiesAndDatesPopulated = true;

        /// <summary>
        /// Each item has its own handler; IncreaseQuantityCommand awaits its CanTapSelection check
        /// before it changes the quantity.
        /// </summary>
        private ItemCanTapHandler oStockItemCanTapHandler = new ItemCanTapHandler();

        public TraceableItem()
        {
        }

        /// <summary>
        /// Builds one new attribute per product group definition, with Value starting at
        /// DefaultValue, and subscribes to each so later edits re-raise
        /// AllCompulsoryAttributesHaveValues. A null list leaves TraceItemBatchAttributes null,
        /// which AllCompulsoryAttributesHaveValues treats as satisfied.
        /// </summary>
        public TraceableItem(List<ProductGroupBatchAttribute> productGroupBatchAttributes)
            : this()
        {
            if (productGroupBatchAttributes != null)
            {
                // The collection is assigned before the loop fills it, so the setter's
                // notifications fire while it is still empty; the Add calls that follow raise
                // nothing on this item.
                TraceItemBatchAttributes = new ObservableCollection<TraceItemBatchAttribute>();
                foreach (ProductGroupBatchAttribute pgBatchAttribute in productGroupBatchAttributes)
                {
                    TraceItemBatchAttribute batchAttribute = new TraceItemBatchAttribute
                    {
                        Title = pgBatchAttribute.Title,
                        DefaultValue = pgBatchAttribute.DefaultValue,
                        Value = pgBatchAttribute.DefaultValue,
                        IsCompulsory = pgBatchAttribute.IsCompulsory
                    };
                    batchAttribute.PropertyChanged += TraceItemBatchAttribute_PropertyChanged;
                    TraceItemBatchAttributes.Add(batchAttribute);
                }
            }
        }

        /// <summary>
        /// Adopts the caller's collection instance itself and subscribes to every attribute in it;
        /// if several items are built from one collection, each adds its own handler, and an edit
        /// to a shared attribute notifies all of them.
        /// </summary>
        public TraceableItem(ObservableCollection<TraceItemBatchAttribute> defaultTraceItemBatchAttribute)
            : this()
        {
            if (defaultTraceItemBatchAttribute != null)
            {
                TraceItemBatchAttributes = defaultTraceItemBatchAttribute;
                foreach (TraceItemBatchAttribute batchAttribute in TraceItemBatchAttributes)
                {
                    batchAttribute.PropertyChanged += TraceItemBatchAttribute_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// The JsonProperty names are the keys read and written in JSON; renaming a C# property
        /// keeps its key, but changing a key changes the JSON shape this type exchanges.
        /// </summary>
        [JsonProperty("tbiid")]
        public long TraceableBinItemID
        {
            get
            {
                return _traceableBinItemID;
            }
            set
            {
                // Like most setters here, this one stores and notifies only on a real change, so
                // assigning the same value again raises no PropertyChanged.
                if (_traceableBinItemID != value)
                {
                    _traceableBinItemID = value;
                    OnPropertyChanged(nameof(TraceableBinItemID));
                }
            }
        }

        [JsonProperty("tiid")]
        public long TraceableItemID
        {
            get
            {
                return _traceableItemID;
            }
            set
            {
                if (_traceableItemID != value)
                {
                    _traceableItemID = value;
                    OnPropertyChanged(nameof(TraceableItemID));
                }
            }
        }

        [JsonProperty("id")]
        public string IdentificationNo
        {
            get
            {
                return _identificationNo;
            }
            set
            {
                // The comparison is ordinal, so a change of letter case alone counts as a change.
                // Dependents are raised first: AttributeAutomationID and IsUnAssigned are computed
                // from this value, and DecreaseQuantityCommand is re-raised so bindings fetch a
                // new command object.
                if (!string.Equals(_identificationNo, value, StringComparison.Ordinal))
                {
                    _identificationNo = value;
                    OnPropertyChanged(nameof(AttributeAutomationID));
                    OnPropertyChanged(nameof(IsUnAssigned));
                    OnPropertyChanged(nameof(DecreaseQuantityCommand));
                    OnPropertyChanged(nameof(IdentificationNo));
                }
            }
        }

        [JsonProperty("udidn")]
        public string UniqueDuplicateIDNo
        {
            get
            {
                return _uniqueDuplicateIDNo;
            }
            set
            {
                if (!string.Equals(_uniqueDuplicateIDNo, value, StringComparison.Ordinal))
                {
                    _uniqueDuplicateIDNo = value;
                    OnPropertyChanged(nameof(UniqueDuplicateIDNo));
                }
            }
        }

        /// <summary>
        /// Computed on each read: "B42" gives "B42Attribute", and a null IdentificationNo gives
        /// just "Attribute" because concatenation treats null as empty.
        /// </summary>
        [JsonIgnore]
        [global::SQLite.Ignore]
        public string AttributeAutomationID => IdentificationNo + "Attribute";

        [JsonProperty("bap")]
        public long BinAllocationPriority
        {
            get
            {
                return _binAllocationPriority;
            }
            set
            {
                if (_binAllocationPriority != value)
                {
                    _binAllocationPriority = value;
                    OnPropertyChanged(nameof(BinAllocationPriority));
                }
            }
        }

        [JsonProperty("tisid")]
        public int TraceableItemStatusID
        {
            get
            {
                return _traceableItemStatusID;
            }
            set
            {
                if (_traceableItemStatusID != value)
                {
                    _traceableItemStatusID = value;
                    OnPropertyChanged(nameof(TraceableItemStatusID));
                }
            }
        }

        [JsonProperty("cb")]
        public BinItem CurrentBinItem
        {
            get
            {
                return _binItem;
            }
            set
            {
                // object.Equals copes with null on either side and otherwise defers to BinItem's
                // own Equals, so assigning an equal instance raises nothing.
                if (!object.Equals(_binItem, value))
                {
                    _binItem = value;
                    OnPropertyChanged(nameof(CurrentBinItem));
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the literal "Unassigned"; both quantity commands test the
        /// same literal directly, so the three must stay in step.
        /// </summary>
        [global::SQLite.Ignore]
        [JsonIgnore]
        public bool IsUnAssigned => IdentificationNo == "Unassigned";

        [global::SQLite.Ignore]
        [JsonIgnore]
        public bool AllowAssigningUnassigned
        {
            get
            {
                return _allowAssigningUnassigned;
            }
            set
            {
                if (_allowAssigningUnassigned != value)
                {
                    _allowAssigningUnassigned = value;
                    OnPropertyChanged(nameof(AllowAssigningUnassigned));
                }
            }
        }

        /// <summary>
        /// Converts the selected quantity into stock units, rounded to five places with decimal's
        /// default midpoint-to-even rounding. A non-blank override unit name wins and multiplies by
        /// OverrideMultipleOfStockUnit, or by 1 when that is null, so 3 selected with a multiple of
        /// 12 gives 36. Otherwise, with a record present, it scales by BaseUnitMultiple /
        /// StockUnitMultiple, so 3 with multiples 1 and 6 gives 0.5.
        /// </summary>
        [JsonProperty("sqr")]
        public decimal StockUnitQuantitySelected
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(StockQuantityRecord?.StockItem?.OverrideUOMName))
                {
                    return System.Math.Round(QuantitySelected * (StockQuantityRecord?.StockItem?.OverrideMultipleOfStockUnit ?? 1), 5);
                }
                if (StockQuantityRecord != null)
                {
                    // Multiplies before dividing, so the only rounding step before Round is the
                    // single division; a StockUnitMultiple of zero throws DivideByZeroException
                    // here.
                    return System.Math.Round((QuantitySelected * StockQuantityRecord.BaseUnitMultiple / StockQuantityRecord.StockUnitMultiple), 5);
                }
                // Without a record, the raw selection is returned. The property has no setter, so
                // the "sqr" key is written to JSON but never read back into it.
                return QuantitySelected;
            }
        }

        [JsonProperty("qs")]
        public decimal QuantitySelected
        {
            get
            {
                return _quantitySelected;
            }
            set
            {
                // Stock-unit quantity, the decrease command and SerialSelected are all read from
                // this value, so they are raised before the property itself. The commands, the
                // SerialSelected setter and Copy all write the selection through this setter.
                if (!decimal.Equals(_quantitySelected, value))
                {
                    _quantitySelected = value;
                    OnPropertyChanged(nameof(StockUnitQuantitySelected));
                    OnPropertyChanged(nameof(DecreaseQuantityCommand));
                    OnPropertyChanged(nameof(SerialSelected));
                    OnPropertyChanged(nameof(QuantitySelected));
                }
            }
        }

        [JsonProperty("tt")]
        public TraceableType TraceableTypeEnum
        {
            get
            {
                return _traceableTypeEnum;
            }
            set
            {
                // The type decides whether the commands treat an "Unassigned" batch as
                // all-or-nothing, which is why DecreaseQuantityCommand is re-raised here.
                if (_traceableTypeEnum != value)
                {
                    _traceableTypeEnum = value;
                    OnPropertyChanged(nameof(DecreaseQuantityCommand));
                    OnPropertyChanged(nameof(TraceableTypeEnum));
                }
            }
        }

        [JsonProperty("qa")]
        public decimal QuantityAllocated
        {
            get
            {
                return _quantityAllocated;
            }
            set
            {
                if (!decimal.Equals(_quantityAllocated, value))
                {
                    _quantityAllocated = value;
                    OnPropertyChanged(nameof(QuantityAllocated));
                }
            }
        }

        [JsonProperty("qr")]
        public decimal QuantityReserved
        {
            get
            {
                return _quantityReserved;
            }
            set
            {
                if (!decimal.Equals(_quantityReserved, value))
                {
                    _quantityReserved = value;
                    OnPropertyChanged(nameof(QuantityReserved));
                }
            }
        }

        [JsonProperty("qba")]
        public decimal QuantityBinAllocation
        {
            get
            {
                return _quantityBinAllocation;
            }
            set
            {
                // QuantityInStock adds this value, so it is re-raised too.
                if (!decimal.Equals(_quantityBinAllocation, value))
                {
                    _quantityBinAllocation = value;
                    OnPropertyChanged(nameof(QuantityInStock));
                    OnPropertyChanged(nameof(QuantityBinAllocation));
                }
            }
        }

        [JsonProperty("qav")]
        public decimal QuantityAvailable
        {
            get
            {
                return _quantityAvailable;
            }
            set
            {
                if (!decimal.Equals(_quantityAvailable, value))
                {
                    // IsAvailable, QuantityInStock and BatchWeightAvailable are all computed from
                    // the available quantity.
                    _quantityAvailable = value;
                    OnPropertyChanged(nameof(IsAvailable));
                    OnPropertyChanged(nameof(QuantityInStock));
                    OnPropertyChanged(nameof(BatchWeightAvailable));
                    OnPropertyChanged(nameof(QuantityAvailable));
                }
            }
        }

        [JsonProperty("qp")]
        public decimal QuantityPicked
        {
            get
            {
                return _quantityPicked;
            }
            set
            {
                if (!decimal.Equals(_quantityPicked, value))
                {
                    _quantityPicked = value;
                    OnPropertyChanged(nameof(QuantityPicked));
                }
            }
        }

        [JsonProperty("sbd")]
        public DateTime? SellByDate
        {
            get
            {
                return _sellByDate;
            }
            set
            {
                // DateTime? cannot bind to DateTime.Equals(DateTime, DateTime), so this resolves
                // to object.Equals on the boxed values: null against null counts as equal, and
                // null against a date counts as a change.
                if (!DateTime.Equals(_sellByDate, value))
                {
                    _sellByDate = value;
                    // Both the sell-by visibility and the date-validity check read this date.
                    OnPropertyChanged(nameof(SellByDateVisible));
                    OnPropertyChanged(nameof(IsInvaidSellByOrUseByDate));
                    OnPropertyChanged(nameof(SellByDate));
                }
            }
        }

        [JsonProperty("ubd")]
        public DateTime? UseByDate
        {
            get
            {
                return _useByDate;
            }
            set
            {
                if (!DateTime.Equals(_useByDate, value))
                {
                    _useByDate = value;
                    // Both the use-by visibility and the date-validity check read this date.
                    OnPropertyChanged(nameof(UseByDateVisible));
                    OnPropertyChanged(nameof(IsInvaidSellByOrUseByDate));
                    OnPropertyChanged(nameof(UseByDate));
                }
            }
        }

        [JsonProperty("ar")]
        public string AlternateReference
        {
            get
            {
                return _alternateReference;
            }
            set
            {
                if (!string.Equals(_alternateReference, value, StringComparison.Ordinal))
                {
                    _alternateReference = value;
                    OnPropertyChanged(nameof(AlternateReference));
                }
            }
        }

        [JsonProperty("rd")]
        public DateTime? ReceiptDate
        {
            get
            {
                return _receiptDate;
            }
            set
            {
                if (!DateTime.Equals(_receiptDate, value))
                {
                    _receiptDate = value;
                    OnPropertyChanged(nameof(ReceiptDate));
                }
            }
        }

        [JsonProperty("bxid")]
        public long BoxID
        {
            get
            {
                return _boxID;
            }
            set
            {
                if (_boxID != value)
                {
                    _boxID = value;
                    OnPropertyChanged(nameof(BoxID));
                }
            }
        }

        [JsonProperty("bxno")]
        public string BoxNumber
        {
            get
            {
                return _boxNumber;
            }
            set
            {
                if (!string.Equals(_boxNumber, value, StringComparison.Ordinal))
                {
                    _boxNumber = value;
                    OnPropertyChanged(nameof(BoxNumber));
                }
            }
        }

        [JsonProperty("bxqty")]
        public decimal BoxQuantity
        {
            get
            {
                return _boxQuantity;
            }
            set
            {
                if (!decimal.Equals(_boxQuantity, value))
                {
                    _boxQuantity = value;
                    OnPropertyChanged(nameof(BoxQuantity));
                }
            }
        }

        [JsonProperty("slid")]
        public long ForeignID
        {
            get
            {
                return _foreignID;
            }
            set
            {
                if (_foreignID != value)
                {
                    _foreignID = value;
                    OnPropertyChanged(nameof(ForeignID));
                }
            }
        }

        [JsonProperty("woid")]
        public long SourceWorksOrderID
        {
            get
            {
                return _sourceWorksOrderID;
            }
            set
            {
                if (_sourceWorksOrderID != value)
                {
                    _sourceWorksOrderID = value;
                    OnPropertyChanged(nameof(SourceWorksOrderID));
                }
            }
        }

        [JsonProperty("aidl")]
        public List<Allocation> AllocationList
        {
            get
            {
                return _aidl;
            }
            set
            {
                // List<T> compares by reference, so changing the existing list in place raises
                // nothing; only assigning a different list instance notifies.
                if (!object.Equals(_aidl, value))
                {
                    _aidl = value;
                    OnPropertyChanged(nameof(AllocationList));
                }
            }
        }

        [JsonProperty("said")]
        public long ObbezoAllocationLineID
        {
            get
            {
                return _obbezoAllocationLineID;
            }
            set
            {
                if (_obbezoAllocationLineID != value)
                {
                    _obbezoAllocationLineID = value;
                    OnPropertyChanged(nameof(ObbezoAllocationLineID));
                }
            }
        }

        [JsonProperty("sato")]
        public bool ShowAttributesOverride
        {
            get
            {
                return showAttributesOverride;
            }
            set
            {
                if (showAttributesOverride != value)
                {
                    // AttributesExist returns false whenever this flag is off, so it is re-raised
                    // on each change.
                    showAttributesOverride = value;
                    OnPropertyChanged(nameof(AttributesExist));
                    OnPropertyChanged(nameof(ShowAttributesOverride));
                }
            }
        }

        [JsonProperty("boq")]
        public decimal BatchOriginalQuantity
        {
            get
            {
                return _batchOriginalQuantity;
            }
            set
            {
                if (!decimal.Equals(_batchOriginalQuantity, value))
                {
                    // BatchWeightAvailable divides by this value.
                    _batchOriginalQuantity = value;
                    OnPropertyChanged(nameof(BatchWeightAvailable));
                    OnPropertyChanged(nameof(BatchOriginalQuantity));
                }
            }
        }

        [JsonProperty("bw")]
        public decimal BatchWeight
        {
            get
            {
                return _batchWeight;
            }
            set
            {
                if (!decimal.Equals(_batchWeight, value))
                {
                    _batchWeight = value;
                    OnPropertyChanged(nameof(BatchWeightAvailable));
                    OnPropertyChanged(nameof(BatchWeight));
                }
            }
        }

        [JsonIgnore]
        public bool Validated
        {
            get
            {
                return _validated;
            }
            set
            {
                if (_validated != value)
                {
                    _validated = value;
                    OnPropertyChanged(nameof(Validated));
                }
            }
        }

        /// <summary>
        /// NullValueHandling.Include keeps the "Attr" key in the JSON when the collection is null,
        /// writing it as null.
        /// </summary>
        [JsonProperty("Attr", NullValueHandling = NullValueHandling.Include)]
        public ObservableCollection<TraceItemBatchAttribute> TraceItemBatchAttributes
        {
            get
            {
                return _traceItemBatchAttributes;
            }
            set
            {
                // Only the constructors attach the attribute change handler; this item does not
                // subscribe to attributes in a collection assigned through this setter.
                if (!object.Equals(_traceItemBatchAttributes, value))
                {
                    _traceItemBatchAttributes = value;
                    OnPropertyChanged(nameof(AttributesExist));
                    OnPropertyChanged(nameof(AllCompulsoryAttributesHaveValues));
                    OnPropertyChanged(nameof(TraceItemBatchAttributes));
                }
            }
        }

        [global::SQLite.Ignore]
        [JsonIgnore]
        public bool SellByDateVisible
        {
            get
            {
                // new DateTime() is DateTime.MinValue, so a date left at its default counts as
                // absent just like null; any later date makes it visible.
                if (SellByDate.HasValue && SellByDate.Value > new DateTime())
                {
                    return true;
                }
                return false;
            }
        }

        [global::SQLite.Ignore]
        [JsonIgnore]
        public bool UseByDateVisible
        {
            get
            {
                // Same rule as SellByDateVisible, applied to the use-by date.
                if (UseByDate.HasValue && UseByDate.Value > new DateTime())
                {
                    return true;
                }
                return false;
            }
        }

        [global::SQLite.Ignore]
        [JsonIgnore]
        public bool AttributesExist
        {
            get
            {
                // Always false unless the override flag is set. With the flag set, the result is
                // true when the item has at least one batch attribute or its stock item uses
                // sell-by or use-by dates; failing those, the alternate-reference flag decides.
                // The != true and == true forms make a missing record or stock item count as
                // false, so an item with no record and no attributes gives false even with the
                // override on.
                if (ShowAttributesOverride)
                {
                    if (TraceItemBatchAttributes?.Any() != true && StockQuantityRecord?.StockItem?.UsesSellByDate != true && StockQuantityRecord?.StockItem?.UsesUseByDate != true)
                    {
                        return StockQuantityRecord?.StockItem?.UsesAlternateReference == true;
                    }
                    return true;
                }
                return false;
            }
        }

        [global::SQLite.Ignore]
        [JsonIgnore]
        public bool AllCompulsoryAttributesHaveValues
        {
            get
            {
                if (TraceItemBatchAttributes == null)
                {
                    return true;
                }

                // An empty collection passes, because All over no elements is true. Only
                // compulsory attributes are tested, and only for null or empty, so a compulsory
                // value of a single space counts as filled.
                return TraceItemBatchAttributes.All((TraceItemBatchAttribute a) => (a.IsCompulsory && !string.IsNullOrEmpty(a.Value)) || (!a.IsCompulsory));
            }
        }

        [global::SQLite.Ignore]
        [JsonIgnore]
        public bool IsInvaidSellByOrUseByDate
        {
            get
            {
                // Reports a required date that is missing. The result is true when the stock item
                // uses sell-by dates but SellByDateVisible is false. Failing that, it is true when
                // the item uses use-by dates but UseByDateVisible is false, and otherwise false.
                // With no stock item, both flags read as unused and the result is false. A use-by
                // item whose UseByDate is left at DateTime.MinValue gives true.
                if (StockItem?.UsesSellByDate != true || SellByDateVisible)
                {
                    if (StockItem?.UsesUseByDate == true)
                    {
                        return !UseByDateVisible;
                    }
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// These plain auto-properties raise no PropertyChanged, so bindings do not see later
        /// changes to them.
        /// </summary>
        [JsonProperty("ifa")]
        public bool IsForAllocation { get; set; }

        [JsonProperty("aid")]
        public long AllocationID { get; set; }

        [JsonProperty("biav")]
        public string BatchIdentificationAttributeValues { get; set; }

        [JsonProperty("sbbt")]
        public bool StoreByBoxType { get; set; }

        /// <summary>
        /// Not serialized or stored, so after deserialization it stays null until assigned, and
        /// each check that reads it gives its no-record result. Setting it re-raises every computed
        /// property that reads the record or its stock item.
        /// </summary>
        [global::SQLite.Ignore]
        [JsonIgnore]
        public StockQuantityRecord StockQuantityRecord
        {
            get
            {
                return _stockQuantityRecord;
            }
            set
            {
                if (!object.Equals(_stockQuantityRecord, value))
                {
                    _stockQuantityRecord = value;
                    OnPropertyChanged(nameof(StockUnitQuantitySelected));
                    OnPropertyChanged(nameof(AttributesExist));
                    OnPropertyChanged(nameof(StockItem));
                    OnPropertyChanged(nameof(IsInvaidSellByOrUseByDate));
                    OnPropertyChanged(nameof(IsShowBatchWeightsEnabled));
                    OnPropertyChanged(nameof(StockQuantityRecord));
                }
            }
        }

        [global::SQLite.Ignore]
        [JsonIgnore]
        public StockItem StockItem
        {
            // Null when either the record or its stock item is missing.
            get { return StockQuantityRecord?.StockItem; }
        }

        [global::SQLite.Ignore]
        [JsonIgnore]
        public decimal ExpectedQuantity
        {
            get
            {
                return _expectedQuantity;
            }
            set
            {
                if (!decimal.Equals(_expectedQuantity, value))
                {
                    _expectedQuantity = value;
                    OnPropertyChanged(nameof(ExpectedQuantity));
                }
            }
        }

        [global::SQLite.Ignore]
        [JsonIgnore]
        public bool IsAvailable => QuantityAvailable > decimal.Zero;

        [global::SQLite.Ignore]
        [JsonIgnore]
        public bool IsQuantitiesAndDatesPopulated
        {
            get
            {
                return _isQuantitiesAndDatesPopulated;
            }
            set
            {
                if (_isQuantitiesAndDatesPopulated != value)
                {
                    _isQuantitiesAndDatesPopulated = value;
                    OnPropertyChanged(nameof(IsQuantitiesAndDatesPopulated));
                }
            }
        }

        [global::SQLite.Ignore]
        [JsonIgnore]
        public decimal QuantityInStock => QuantityAvailable + QuantityBinAllocation;

        [global::SQLite.Ignore]
        [JsonIgnore]
        public bool IsShowBatchWeightsEnabled
        {
            get
            {
                // False when no record or no stock item is attached; otherwise it mirrors the
                // stock item's batch weights flag.
                if (StockQuantityRecord != null && StockQuantityRecord.StockItem != null)
                {
                    return StockQuantityRecord.StockItem.IsBatchWeightsEnabled;
                }
                return false;
            }
        }

        [global::SQLite.Ignore]
        [JsonIgnore]
        public decimal BatchWeightAvailable
        {
            get
            {
                // Prorates the batch weight by the share of the original quantity still available:
                // weight 50, original 100 and 40 available give 50 / 100 * 40 = 20. The division
                // runs first, so a ratio such as 10 / 3 is rounded to decimal precision before the
                // multiplication.
                if (BatchOriginalQuantity != decimal.Zero)
                {
                    return BatchWeight / BatchOriginalQuantity * QuantityAvailable;
                }
                // A zero original quantity returns zero instead of dividing by zero.
                return decimal.Zero;
            }
        }

        /// <summary>
        /// The constructors attach this to each attribute; a change to any property of an
        /// attribute, not only Value, re-raises the compulsory check.
        /// </summary>
        private void TraceItemBatchAttribute_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyAttributesChanged();
        }

        protected virtual void NotifyAttributesChanged()
        {
            // The name is a string literal, so renaming AllCompulsoryAttributesHaveValues means
            // updating it by hand; being virtual, a derived type can raise more.
            OnPropertyChanged("AllCompulsoryAttributesHaveValues");
        }

        [JsonIgnore]
        public ICommand IncreaseQuantityCommand
        {
            get
            {
                // A new Command is built on every read. The async lambda becomes async void, so
                // Execute returns at once. The quantity changes only after CanTapSelection
                // completes and returns true; otherwise nothing happens.
                return new Command(async () =>
                {
                    if (await oStockItemCanTapHandler.CanTapSelection(StockItem))
                    {
                        // An unassigned batch is taken whole, so the selection jumps straight to
                        // QuantityAvailable, for example 25, rather than stepping by one. Any
                        // other item steps up by exactly one through the setter.
                        if (TraceableTypeEnum == TraceableType.Batch && IdentificationNo == "Unassigned")
                        {
                            QuantitySelected = QuantityAvailable;
                        }
                        else
                        {
                            QuantitySelected++;
                        }
                    }
                });
            }
        }

        [JsonIgnore]
        public ICommand DecreaseQuantityCommand
        {
            get
            {
                return new Command(delegate ()
                {
                    // Does nothing at zero or below, and runs no CanTapSelection check. An
                    // unassigned batch drops straight to zero; anything else steps down by one, so
                    // 3 becomes 2.
                    if (QuantitySelected > decimal.Zero)
                    {
                        if (TraceableTypeEnum == TraceableType.Batch && IdentificationNo == "Unassigned")
                        {
                            QuantitySelected = decimal.Zero;
                        }
                        else
                        {
                            QuantitySelected--;
                        }
                    }
                });
            }
        }

        [JsonIgnore]
        public bool SerialSelected
        {
            get
            {
                // Any positive quantity reads as selected, whatever the traceable type.
                return QuantitySelected > decimal.Zero;
            }
            set
            {
                // Only serial items map the toggle onto the quantity: ticking with nothing
                // selected sets one, ticking when already above zero leaves the quantity alone,
                // and unticking clears it. For other types the value is ignored, and the
                // notification below makes the binding re-read the getter.
                if (TraceableTypeEnum == TraceableType.Serial)
                {
                    if (value && QuantitySelected == decimal.Zero)
                    {
                        QuantitySelected = decimal.One;
                    }
                    else if (!value)
                    {
                        QuantitySelected = decimal.Zero;
                    }
                }
                OnPropertyChanged(nameof(SerialSelected));
            }
        }

        /// <summary>
        /// Explicit implementation: code holding the item as ISearchable gets the substring matcher
        /// in _searchFunction, while code holding it as TraceableItem gets the public
        /// SearchFunction below, which is a different delegate.
        /// </summary>
        [JsonIgnore]
        Func<TraceableItem, string, bool> ISearchable<TraceableItem>.SearchFunction => _searchFunction;

        [JsonIgnore]
        public Func<TraceableItem, string, bool> SearchFunction
        {
            get
            {
                // Builds a new delegate on each read and hands the match to
                // ContainedByCaseInsensitive, with IdentificationNo as the only candidate.
                return (TraceableItem c, string filter) => filter.ContainedByCaseInsensitive(new string[1] { c.IdentificationNo });
            }
        }

        /// <summary>
        /// Two items are equal when IdentificationNo, TraceableBinItemID and AlternateReference all
        /// match; string == is ordinal and case-sensitive, and two nulls compare equal. Both
        /// arguments are dereferenced, so neither may be null. Nothing is read from this instance,
        /// so any instance can act as the comparer.
        /// </summary>
        public bool Equals(TraceableItem x, TraceableItem y)
        {
            if (x.IdentificationNo == y.IdentificationNo && x.TraceableBinItemID == y.TraceableBinItemID)
            {
                return x.AlternateReference == y.AlternateReference;
            }
            return false;
        }

        /// <summary>
        /// Hashes only IdentificationNo, which stays consistent with Equals because equal items
        /// always share it; items with one number in different bins share a hash and Equals tells
        /// them apart. IdentificationNo must be non-null here.
        /// </summary>
        public int GetHashCode(TraceableItem obj)
        {
            return obj.IdentificationNo.GetHashCode();
        }

        /// <summary>
        /// Copies only the listed properties; batch attributes, bin item, alternate reference, box
        /// and batch weight fields keep their defaults. AllocationList and StockQuantityRecord are
        /// assigned by reference, so the copy shares the original's list and record, and an
        /// allocation added through one shows in the other.
        /// </summary>
        public TraceableItem Copy()
        {
            return new TraceableItem
            {
                IdentificationNo = IdentificationNo,
                AllocationList = AllocationList,
                QuantityAllocated = QuantityAllocated,
                QuantityAvailable = QuantityAvailable,
                QuantityReserved = QuantityReserved,
                QuantitySelected = QuantitySelected,
                SellByDate = SellByDate,
                TraceableBinItemID = TraceableBinItemID,
                TraceableItemID = TraceableItemID,
                TraceableTypeEnum = TraceableTypeEnum,
                UseByDate = UseByDate,
                StockQuantityRecord = StockQuantityRecord
            };
        }
    }
}
