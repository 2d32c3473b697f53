/*
 * Holds one stock line picked from a single bin item, for data binding and for storage. The class
 * serializes with short JSON keys, and SQLite's Ignore attribute keeps computed members out of
 * table mapping. Every setter returns early on an unchanged value and otherwise raises change
 * notices, including for read-only properties derived from it, such as BinItemID from BinItem or
 * AllocationIDs from AllocationID. Serial validation posts a request through
 * WeakReferenceMessenger when a bin item is known, awaits the TaskCompletionSource carried in it,
 * and falls back to the base class otherwise. The Func properties give list filters by item text,
 * bin name or target bin name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Web;
using Obbezo.WM.Models.Objects.Stock.Requests;
using CommunityToolkit.Mvvm.Messaging;
using Obbezo.WM.Models.Interfaces;
using SQLite;
using System.Collections.ObjectModel;

namespace Obbezo.WM.Models.Stock
{
    /// <summary>
    /// Only members marked DataMember take part in data-contract serialization, while JsonProperty
    /// maps each one to a short JSON key such as "bid" or "qr".
    /// </summary>
    [DataContract]
    public class BinItemSelection : StockQuantityRecord, IAmendableStockSelection, IStockQuantityRecord, ISearchable<BinItemSelection> {

        /// <summary>
        /// Exposes property names as strings so callers can refer to QuantitySelected and BinItemID
        /// without literals; FIELD_BINITEM_SELECTED yields "BinItemID".
        /// </summary>
        public static string FIELD_QUANTITY_SELECTED { get { return nameof(QuantitySelected); } }
        public static string FIELD_BINITEM_SELECTED { get { return nameof(BinItemID); } }

        /// <summary>
        /// Every traceable on the line, one a line: serials by number, batches with their quantity.
        /// </summary>
        [JsonIgnore]
        public string SerialListFull => string.Join(Environment.NewLine, TraceableItems.Select(c =>
            c.TraceableTypeEnum == TraceableType.Serial ? c.IdentificationNo : $"{c.IdentificationNo} ({c.QuantitySelected:0.#####})"));

        #region - fields -         

        /// <summary>
        /// Until set, a selection counts as existing stock with function type Other.
        /// </summary>
        private GoodsTypes goodsType = GoodsTypes.ExistingStock;
        private FunctionTypes functionType = FunctionTypes.Other;
        #endregion fields

        #region - constructors -

        /// <summary>
        /// Leaves StockItem and BinItem unset, so BinItemID reads 0 and BinName reads empty until a
        /// BinItem is assigned.
        /// </summary>
        public BinItemSelection()
        {
        }

        /// <summary>
        /// Runs the two-argument constructor first, then replaces the traceable collection only
        /// when serials has at least one entry; a null or empty sequence keeps whatever the base
        /// class set up.
        /// </summary>
        public BinItemSelection(StockItem oStockitem, BinItem oBinItem, IEnumerable<TraceableItem> serials) : this(oStockitem, oBinItem)
        {
            if(serials != null && serials.Count() > 0)
            {
                // Assigns the backing field directly, so this goes through no property setter.
                _TraceableItems = new ObservableCollection<TraceableItem>(serials);
            }
        }

        /// <summary>
        /// Same as the serials constructor above, but chains through the warehouse overload so
        /// WarehouseID is set before the traceables are copied.
        /// </summary>
        public BinItemSelection(StockItem oStockitem, BinItem oBinItem, IEnumerable<TraceableItem> serials, long warehouseID) : this(oStockitem, oBinItem, warehouseID)
        {
            if (serials != null && serials.Count() > 0)
            {
                _TraceableItems = new ObservableCollection<TraceableItem>(serials);
            }
        }

        public BinItemSelection(StockItem oStockitem, BinItem oBinItem)
        {
            this.StockItem = oStockitem;
            this.BinItem = oBinItem;
        }

        public BinItemSelection(StockItem oStockitem, BinItem oBinItem, long warehouseID)
        {
            this.StockItem = oStockitem;
            this.BinItem = oBinItem;
            this.WarehouseID = warehouseID;
        }

        #endregion constructors

        #region - Public Properties

        /// <summary>
        /// Overrides the base property so the change notice for GoodsType is raised from this
        /// class's own field.
        /// </summary>
        public override GoodsTypes GoodsType 
        {
            get { return goodsType; }
            set
            {
                if (goodsType == value)
                    return;
                goodsType = value;
                OnPropertyChanged(nameof(GoodsType));
            }
        }

        public override FunctionTypes FunctionType
        {
            get { return functionType; }
            set
            {
                if (functionType == value)
                    return;
                functionType = value;
                OnPropertyChanged(nameof(FunctionType));
            }
        }

        /// <summary>
        /// Validation against a bin uses this line's own BinItem, which is why the BinItem setter
        /// also raises notices for both Validation properties.
        /// </summary>
        public override long ValidationBinItemID
        {
            get 
            {
                return BinItemID;
            }
        }

        public override BinItem ValidationBinItem
        {
            get
            {
                return BinItem;
            }
        }

        /// <summary>
        /// Serialized under the key "cid"; like the other plain fields it only notifies when the
        /// value actually changes.
        /// </summary>
        private long obbezoWABCachedPickListItemID;
        [DataMember]
        [JsonProperty("cid")]
        public long ObbezoWABCachedPickListItemID
        {
            get { return obbezoWABCachedPickListItemID; }
            set
            {
                if (obbezoWABCachedPickListItemID == value)
                    return;
                obbezoWABCachedPickListItemID = value;
                OnPropertyChanged(nameof(ObbezoWABCachedPickListItemID));
            }
        }

        /// <summary>
        /// Read-only and derived: 0 whenever BinItem is null, which also steers serial validation
        /// to the base path because it checks for a value above 0.
        /// </summary>
        [DataMember]
        [JsonProperty("bid")]
        public long BinItemID
        {
            get 
            {
                return BinItem?.BinItemID ?? 0;
            }
        }
        
        /// <summary>
        /// Falls back to an empty string without a bin, so exact-match bin-name searches never
        /// match a null.
        /// </summary>
        [DataMember]
        [JsonProperty("bnm")]
        public string BinName 
        {
            get 
            {
                return BinItem?.Name ?? "";
            }
        }

        /// <summary>
        /// Backing store for the bin this line is picked from.
        /// </summary>
        private BinItem binItem;
        [DataMember]
        [JsonProperty("bi")]
        public BinItem BinItem
        {
            get { return binItem; }
            set
            {
                // Equals here is reference or overridden equality of BinItem, so assigning the
                // same instance raises nothing.
                if (Equals(binItem, value))
                    return;
                binItem = value;

                // Raises notices for the four read-only properties computed from BinItem before
                // BinItem itself, so bound views refresh the derived values too.
                OnPropertyChanged(nameof(ValidationBinItem));
                OnPropertyChanged(nameof(BinItemID));
                OnPropertyChanged(nameof(ValidationBinItemID));
                OnPropertyChanged(nameof(BinName));
                OnPropertyChanged(nameof(BinItem));
            }
        }

   

        private long warehouseID;
        [DataMember]
        [JsonProperty("wid")]
        public long WarehouseID
        {
            get { return warehouseID; }
            set
            {
                if (warehouseID == value)
                    return;
                warehouseID = value;
                OnPropertyChanged(nameof(WarehouseID));
            }
        }

        /// <summary>
        /// AllocationIDs falls back to this value when there are no child selections, so both names
        /// are notified.
        /// </summary>
        private long allocationID;
        [DataMember]
        [JsonProperty("aid")]
        public long AllocationID
        {
            get { return allocationID; }
            set
            {
                if (allocationID == value)
                    return;
                allocationID = value;
                OnPropertyChanged(nameof(AllocationIDs));
                OnPropertyChanged(nameof(AllocationID));
            }
        }

        private long foreignID;
        [DataMember]
        [JsonProperty("fid")]
        public long ForeignID
        {
            get { return foreignID; }
            set
            {
                if (foreignID == value)
                    return;
                foreignID = value;
                OnPropertyChanged(nameof(ForeignID));
            }
        }

        private long boxItemID;
        [DataMember]
        [JsonProperty("biid")]
        public long BoxItemID
        {
            get { return boxItemID; }
            set
            {
                if (boxItemID == value)
                    return;
                boxItemID = value;
                OnPropertyChanged(nameof(BoxItemID));
            }
        }

        /// <summary>
        /// Remembers the first package this line was placed in, while PackageID keeps tracking the
        /// current one.
        /// </summary>
        private long? originalPackageID;
        [DataMember]
        [JsonProperty("opid")]
        public long? OriginalPackageID
        {
            get { return originalPackageID; }
            set
            {
                if (Nullable.Equals(originalPackageID, value))
                    return;
                originalPackageID = value;
                OnPropertyChanged("OriginalPackageID");
            }
        }

        private long packageID;
        [DataMember]
        [JsonProperty("pid")]
        public long PackageID
        {
            get { return packageID; }
            set
            {
                if (packageID == value)
                    return;
                packageID = value;
                OnPropertyChanged(nameof(PackageID));

                // Copies the package into OriginalPackageID only while it is still null; e.g.
                // setting PackageID to 5 and then 7 leaves OriginalPackageID at 5. Because the
                // equality guard returns first, assigning 0 to a fresh instance does not fill it.
                if(!OriginalPackageID.HasValue)
                {
                    OriginalPackageID = packageID;
                }
            }
        }

        private bool isPackageLabelPrinted;
        [DataMember]
        [JsonProperty("iplp")]
        public bool IsPackageLabelPrinted
        {
            get { return isPackageLabelPrinted; }
            set
            {
                if (isPackageLabelPrinted == value)
                    return;
                isPackageLabelPrinted = value;
                OnPropertyChanged(nameof(IsPackageLabelPrinted));
            }
        }

        private long entrySourceID;
        [DataMember]
        [JsonProperty("esid")]
        public long EntrySourceID
        {
            get { return entrySourceID; }
            set
            {
                if (entrySourceID == value)
                    return;
                entrySourceID = value;
                OnPropertyChanged(nameof(EntrySourceID));
            }
        }

        private string allocationReference;
        [DataMember]
        [JsonProperty("ar")]
        public string AllocationReference
        {
            get { return allocationReference; }
            set
            {
                if (string.Equals(allocationReference, value))
                    return;
                allocationReference = value;
                OnPropertyChanged(nameof(AllocationReference));
            }
        }

        private long worksOrderID;
        [DataMember]
        [JsonProperty("woid")]
        public long WorksOrderID
        {
            get { return worksOrderID; }
            set
            {
                if (worksOrderID == value)
                    return;
                worksOrderID = value;
                OnPropertyChanged(nameof(WorksOrderID));
            }
        }

        private long worksOrderLineID;
        [DataMember]
        [JsonProperty("wolid")]
        public long WorksOrderLineID
        {
            get { return worksOrderLineID; }
            set
            {
                if (worksOrderLineID == value)
                    return;
                worksOrderLineID = value;
                OnPropertyChanged(nameof(WorksOrderLineID));
            }
        }

        /// <summary>
        /// The icon is computed from this type, so its notice is raised along with the type's.
        /// </summary>
        private ShippingContainerType shippingContainerType;
        [DataMember]
        [JsonProperty("sct")]
        public ShippingContainerType ShippingContainerType
        {
            get { return shippingContainerType; }
            set
            {
                if (shippingContainerType == value)
                    return;
                shippingContainerType = value;
                OnPropertyChanged(nameof(ShippingContainerIcon));
                OnPropertyChanged(nameof(ShippingContainerType));
            }
        }

        /// <summary>
        /// Kept out of both JSON and SQLite storage because it is recomputed from
        /// ShippingContainerType on every read.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public string ShippingContainerIcon
        {
            get { return MaterialIcons.ShippingConainterIcon(ShippingContainerType); }
        }

        private string packageNumber;
        [DataMember]
        [JsonProperty("pno")]
        public string PackageNumber
        {
            get { return packageNumber; }
            set
            {
                if (string.Equals(packageNumber, value))
                    return;
                // BoxVisible depends on PackageNumber, so it is notified first.
                packageNumber = value;
                OnPropertyChanged(nameof(BoxVisible));
                OnPropertyChanged(nameof(PackageNumber));
            }
        }

        private long toteID;
        [DataMember]
        [JsonProperty("tid")]
        public long ToteID
        {
            get { return toteID; }
            set
            {
                if (toteID == value)
                    return;
                toteID = value;
                OnPropertyChanged(nameof(ToteID));
            }
        }

        private string toteNumber;
        [DataMember]
        [JsonProperty("tno")]
        public string ToteNumber
        {
            get { return toteNumber; }
            set
            {
                if (string.Equals(toteNumber, value))
                    return;
                toteNumber = value;
                OnPropertyChanged(nameof(ToteNumber));
            }
        }

        private string boxSecondReference;
        [DataMember]
        [JsonProperty("bsr")]
        public string BoxSecondReference
        {
            get { return boxSecondReference; }
            set
            {
                if (string.Equals(boxSecondReference, value))
                    return;
                boxSecondReference = value;
                OnPropertyChanged(nameof(BoxSecondReference));
            }
        }

        [JsonIgnore]
        [Ignore]
        public bool BoxVisible
        {
            // True for any non-empty package number, including one made only of spaces.
            get { return !String.IsNullOrEmpty(PackageNumber); }
        }

        private long obbezoWABTransferItemID;
        [DataMember]
        [JsonProperty("tiid")]
        public long ObbezoWABTransferItemID
        {
            get { return obbezoWABTransferItemID; }
            set
            {
                if (obbezoWABTransferItemID == value)
                    return;
                obbezoWABTransferItemID = value;
                OnPropertyChanged(nameof(ObbezoWABTransferItemID));
            }
        }

        private bool inspectionRequiredBin;
        [DataMember]
        [JsonProperty("irb")]
        public bool InspectionRequiredBin
        {
            get { return inspectionRequiredBin; }
            set
            {
                if (inspectionRequiredBin == value)
                    return;
                inspectionRequiredBin = value;
                OnPropertyChanged(nameof(InspectionRequiredBin));
            }
        }

        /// <summary>
        /// Computed on read and not stored, because it depends on the child selections, which are
        /// themselves not persisted.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public override IEnumerable<long> AllocationIDs
        {
            get
            {
                // When ChildBinItemSelections is non-null, only the children's IDs count, so an
                // empty child list yields nothing and the line's own AllocationID is ignored; when
                // it is null, the line's own ID is used. Duplicates and zeros are dropped:
                // children with 3, 3 and 0 give {3}, and no children with AllocationID 0 give an
                // empty sequence.
                return (ChildBinItemSelections?.Select(c => c.AllocationID).ToList() ?? new List<long>([AllocationID])).Distinct().Where(w => w != 0);
            }
        }

        /// <summary>
        /// With a bin known, validation is handed to whichever recipient handles
        /// SerialValidationRequest; without one the base class decides.
        /// </summary>
        protected override async Task<bool> ServerValidateSerial(TraceableItem ti)
        {
            if(ValidationBinItemID > 0)
            {
                TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
                WeakReferenceMessenger.Default.Send(new SerialValidationRequest()
                {
                    BinItemID = ValidationBinItemID,
                    BinName = BinItem?.Name,
                    IdentificationNo = ti.IdentificationNo,
                    Quantity = ti.StockUnitQuantitySelected,
                    StockItemID = StockItemID,
                    TaskCompletionSource = taskCompletionSource,
                    AllocatedSerialValidationType = AllocatedSerialValidationType,
                    AllocationIDs = AllocationIDs,
                    TraceableType = StockItem.TraceableType
                });

                // Completes only when a recipient sets a result on the TaskCompletionSource sent
                // in the request.
                bool result = await taskCompletionSource.Task;
                if(result)
                {
                    // After a successful check, only an item not yet identified (TraceableItemID
                    // 0) on a line with a bin gets its ID and quantities filled in from the
                    // server.
                    if(ti.TraceableItemID == 0 && BinItem != null)
                    {
                        RestService restService = new RestService();
                        IEnumerable<TraceableItem> traceableItems = await restService.GetTraceableItemsByIdentificationNo(ti.IdentificationNo, StockItemID);
                        if(traceableItems != null)
                        {
                            // Takes the first record with the same identification number,
                            // currently in this exact bin, and with some quantity available or
                            // allocated; if none qualifies, ti keeps its ID of 0.
                            TraceableItem traceable = traceableItems.Where(w => w.IdentificationNo == ti.IdentificationNo && w.CurrentBinItem.BinItemID == BinItem.BinItemID && (w.QuantityAvailable > 0|| w.QuantityAllocated > 0)).FirstOrDefault();
                            if(traceable != null)
                            {
                                ti.TraceableItemID = traceable.TraceableItemID;
                                ti.QuantityAvailable = traceable.QuantityAvailable;
                                ti.QuantityAllocated = traceable.QuantityAllocated;
                            }
                        }
                    }
                }
                // The validation result is returned whether or not the lookup found a matching
                // record.
                return result;
            }
            else
            {
                return await base.ServerValidateSerial(ti);
            }
        }

        /// <summary>
        /// Validates all items in one request when a bin is known. Unlike the single-item path, it
        /// does not fetch TraceableItemID or quantities afterwards.
        /// </summary>
        protected override async Task<bool> ServerValidateMultipleSerials(List<TraceableItem> tis)
        {

            if(ValidationBinItemID > 0)
            {
                TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
                WeakReferenceMessenger.Default.Send(new MultipleSerialsValidationRequest()
                {
                    BinItemID = ValidationBinItemID,
                    BinName = BinItem?.Name,
                    IdentificationNoAndQuantity = tis.Select(ti => ti).ToDictionary(k => k.IdentificationNo, v => v.StockUnitQuantitySelected),
                    StockItemID = StockItemID,
                    TaskCompletionSource = taskCompletionSource,
                    AllocatedSerialValidationType = AllocatedSerialValidationType,
                    AllocationIDs = AllocationIDs,
                    TraceableType = StockItem.TraceableType
                });

                return await taskCompletionSource.Task;
            }
            else
            {
                return await base.ServerValidateMultipleSerials(tis);
            }
        }

        /// <summary>
        /// Always true in this class; it is virtual so subclasses can answer differently.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public virtual bool IsAllocationOrFreeStockQuantity { get { return true; } }

        #region Allocated quantity

        private Allocation allocation;
        [DataMember]
        [JsonProperty("a")]
        public Allocation Allocation
        {
            get { return allocation; }
            set
            {
                if (Equals(allocation, value))
                    return;
                allocation = value;
                OnPropertyChanged(nameof(Allocation));
            }
        }

        /// <summary>
        /// Stored in stock units; QuantityRequested, HasRequestedQuantity and CanIncreaseQuantity
        /// are all computed from it and are notified on each change.
        /// </summary>
        decimal stockUnitQuantityRequested;
        [DataMember]
        [JsonProperty("sqr")]
        public decimal StockUnitQuantityRequested
        {
            get { return stockUnitQuantityRequested; }
            set
            {
                if (decimal.Equals(stockUnitQuantityRequested, value))
                    return;
                stockUnitQuantityRequested = value;
                OnPropertyChanged(nameof(QuantityRequested));
                OnPropertyChanged(nameof(HasRequestedQuantity));
                OnPropertyChanged(nameof(CanIncreaseQuantity));
                OnPropertyChanged(nameof(StockUnitQuantityRequested));
            }
        }

        [DataMember]
        [JsonProperty("qr")]
        public decimal QuantityRequested
        {
            get 
            {
                // An override unit name on the stock item switches the conversion to its own
                // multiple; e.g. 24 stock units requested with an override multiple of 12 gives 2.
                if(!string.IsNullOrWhiteSpace(StockItem?.OverrideUOMName))
                {
                    return Math.Round(StockUnitQuantityRequested / (StockItem?.OverrideMultipleOfStockUnit ?? 1), 5);
                }
                else
                {
                    // Otherwise converts through the base and stock unit multiples; e.g. 24
                    // requested, BaseUnitMultiple 6 and StockUnitMultiple 2 give 24 / 6 * 2 = 8. A
                    // zero BaseUnitMultiple throws, because decimal division by zero raises an
                    // exception. Both branches round to five decimal places.
                    return Math.Round((StockUnitQuantityRequested / this.BaseUnitMultiple) * this.StockUnitMultiple, 5);
                }
            }
        }

        /// <summary>
        /// Kept out of JSON and SQLite; its setter notifies AllocationIDs because that list is
        /// drawn from these children when present.
        /// </summary>
        private List<BinItemSelection> childBinItemSelections;
        [JsonIgnore]
        [Ignore]
        public List<BinItemSelection> ChildBinItemSelections
        {
            get { return childBinItemSelections; }
            set
            {
                if (Equals(childBinItemSelections, value))
                    return;
                childBinItemSelections = value;
                OnPropertyChanged(nameof(AllocationIDs));
                OnPropertyChanged(nameof(ChildBinItemSelections));
            }
        }

        /// <summary>
        /// A requested quantity of zero or less means no upper limit applies in
        /// CanIncreaseQuantity.
        /// </summary>
        public bool HasRequestedQuantity
        {
            get { return QuantityRequested > 0; }
        }

        public virtual string ItemName
        {
            get
            {
                return StockItem?.ItemName;
            }
        }

        public virtual string ItemCode
        {
            get
            {
                return StockItem?.ItemCode;
            }
        }

        /// <summary>
        /// The base rule must allow an increase, and then either no quantity was requested or fewer
        /// have been selected than requested; e.g. requested 5 with 5 selected gives false, while
        /// requested 0 leaves the decision to the base rule.
        /// </summary>
        public override bool CanIncreaseQuantity
        {
            get
            {
                return base.CanIncreaseQuantity && (QuantityRequested > QuantitySelected || !HasRequestedQuantity);
            }
        }

        #endregion Allocated quantity

        /// <summary>
        /// Destination bin for the line, stored separately from BinItem, which is the bin the stock
        /// comes from.
        /// </summary>
        private long targetBinItemID;
        [DataMember]
        [JsonProperty("tbid")]
        public long TargetBinItemID
        {
            get { return targetBinItemID; }
            set
            {
                if (targetBinItemID == value)
                    return;
                targetBinItemID = value;
                OnPropertyChanged(nameof(TargetBinItemID));
            }
        }

        private string targetBinName;
        [DataMember]
        [JsonProperty("tbnm")]
        public string TargetBinName
        {
            get { return targetBinName; }
            set
            {
                if (string.Equals(targetBinName, value))
                    return;
                targetBinName = value;
                OnPropertyChanged(nameof(TargetBinName));
            }
        }
        /// <summary>
        /// Case-insensitive substring match on item name or item code, with a missing StockItem
        /// treated as empty text. An empty filter matches every line because IndexOf of an empty
        /// string returns 0.
        /// </summary>
        [JsonIgnore]
        public Func<BinItemSelection, string, bool> SearchFunction
        {
            get
            {
                // The negated "less than 0" test on the code is the same condition as "at least 0"
                // on the name.
                return (c, filter) => (c.StockItem?.ItemName ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 || !((c.StockItem?.ItemCode ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0);
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison against BinName, so a line without a bin only matches
        /// an empty filter.
        /// </summary>
        [JsonIgnore]
        public Func<BinItemSelection, string, bool> SearchFunctionByBinName
        {
            get
            {
                return (c, filter) => filter.Equals(c.BinName); 
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison; a line whose TargetBinName is still null never
        /// matches.
        /// </summary>
        public Func<BinItemSelection, string, bool> SearchFunctionByTargetBinName
        {
            get
            {
                return (c, filter) => filter.Equals(c.TargetBinName);
            }
        }

        #endregion - Public Properties

    }
}
