/*
 * Represents one line of a pick list, built on a bin-and-stock selection, and adds order, kit,
 * note, label, packing and display data that travel under short JSON keys. Every property with a
 * setter uses the same pattern: an unchanged value returns early, otherwise the field is written
 * and OnPropertyChanged is raised. Setters also raise the names of computed members that read
 * them. This refreshes CanIncreaseQuantity, PromisedDateText, ItemNameOrDescription and
 * AllocationIDs when those inputs change through this class. The ITapValidation members decide
 * whether a line must be confirmed by scanning a location barcode, and the two serial properties
 * summarise traceable items for the current package.
 */
using Newtonsoft.Json;
using SQLite;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Obbezo.WM.Models.Stock
{
    /// <summary>
    /// DataContract makes the data-contract serializer, and Newtonsoft too, include only members
    /// marked DataMember or JsonProperty. Properties with just JsonProperty, such as
    /// KitStockItemID, KitTraceableType, KitFinishedItemQuantity, SequenceNo and GroupNo, reach
    /// JSON but not data-contract output, and unmarked ones reach neither.
    /// </summary>
    [DataContract]
    public class PickListItem : BinItemSelection, ILabelPrintableStockSelection, IAmendableStockSelection, IStockQuantityRecord, ITapValidation
    {
        /// <summary>
        /// The wire sends 0 (standard), 1 (free text) or 2 (comment); the other names are twins the screens use.
        /// </summary>
        public enum LineTypeEnum
        {
            /// <summary>
            /// Standard, FreeText and Comment take the implicit values 0, 1 and 2 that the summary
            /// describes, so moving them changes what stored numbers mean.
            /// </summary>
            Standard,
            FreeText,
            Comment,
            /// <summary>
            /// Aliases share their target's underlying value, so a test such as LineType ==
            /// LineTypeEnum.Standard is also true for StockLine or SOP. Parsing any alias name
            /// yields one of the three values, and turning such a value back into a name may return
            /// any alias that shares it.
            /// </summary>
            BinItem = Standard, LineItem = Standard, OrderLine = Standard, PRODUCT = Standard, Picking = Standard, SOP = Standard, StandardItem = Standard, Stock = Standard, StockItem = Standard, StockLine = Standard,
            Alias = FreeText, COMMENT = FreeText, Information = FreeText, Serial = FreeText, TextItem = FreeText,
            Footer = Comment, Free = Comment, NonItemLine = Comment, NonStockItem = Comment, PBArea = Comment, SOPHeaderDiscount = Comment, TRACKINGNEXT = Comment
        }

        /// <summary>
        /// Members take implicit values from 0 in declaration order: SOP is 0, StockTransfer 1 and
        /// WorksOrderIssue 22. Newtonsoft writes enums as numbers unless a string converter is set,
        /// so inserting or reordering members changes how stored and sent pick types are read.
        /// </summary>
        public enum PickTypeEnum
        {
            SOP,
            StockTransfer,
            WorksOrder,
            KitLine,
            SOPMoveTo,
            WorksOrderWave,
            BinContent,
            Despatch,
            ExpediteOrder,
            Kit,
            KitPick,
            Kitting,
            Move,
            Normal,
            PACK_SOP,
            Packed,
            PickByQuantity,
            PickListItem,
            PickStock,
            Picked,
            SOPOrder,
            SPIT_STOCKMOVE,
            WorksOrderIssue
        }

        /// <summary>
        /// Only standard lines, including every alias of Standard, report that a scan is required;
        /// free-text and comment lines report false.
        /// </summary>
        bool ITapValidation.RequiresScan => LineType == LineTypeEnum.Standard;
        /// <summary>
        /// The scan is checked as a location barcode against the bin name; with no BinItem the
        /// reference is an empty string rather than null.
        /// </summary>
        BarcodeType ITapValidation.BarcodeType => BarcodeType.Location;
        string ITapValidation.BarcodeReference => BinItem?.Name ?? "";

        /// <summary>
        /// Created on first read and reused afterwards; JsonIgnore keeps it out of serialized
        /// output.
        /// </summary>
        private ItemCanTapHandler _ItemCanTapHandler;
        [JsonIgnore]
        public ItemCanTapHandler ItemCanTapHandler => _ItemCanTapHandler ?? (_ItemCanTapHandler = new ItemCanTapHandler());

        /// <summary>
        /// Selection state kept out of JSON; setting the value it already holds raises no
        /// notification.
        /// </summary>
        private bool _ItemSelectedToPick;
        [JsonIgnore]
        public bool ItemSelectedToPick {
            get => _ItemSelectedToPick;
            set {
                if (_ItemSelectedToPick == value) {
                    return;
                }

                _ItemSelectedToPick = value;
                OnPropertyChanged(nameof(ItemSelectedToPick));
            }
        }

        /// <summary>
        /// Chains to the two-argument constructor with both arguments null, giving the type a
        /// parameterless constructor.
        /// </summary>
        public PickListItem() : this(null, null) { }
        /// <summary>
        /// Starts as an empty list so Labels is not null on a new item, though the Labels setter
        /// will accept null.
        /// </summary>
        List<LabelDefinition> _Labels = new List<LabelDefinition>();

        /// <summary>
        /// Passes the stock item and bin to the base selection and sets nothing further.
        /// </summary>
        public PickListItem(StockItem oStockitem, BinItem oBinItem) : base(oStockitem, oBinItem)
        {
            
        }

        private long _ForeignID;
        /// <summary>
        ///     The foreign id for the pick list item.
        /// </summary>
        [DataMember, JsonProperty("fid")]
        public long ForeignID {
            get => _ForeignID;
            set {
                if (_ForeignID == value) {
                    return;
                }

                _ForeignID = value;
                OnPropertyChanged(nameof(ForeignID));
            }
        }

        private string _SalesOrderDocumentNo;
        /// <summary>
        ///     The sales order document number.
        /// </summary>
        [DataMember, JsonProperty("sodoc")]
        public string SalesOrderDocumentNo {
            get => _SalesOrderDocumentNo;
            set {
                if (string.Equals(_SalesOrderDocumentNo, value)) {
                    return;
                }

                _SalesOrderDocumentNo = value;
                OnPropertyChanged(nameof(SalesOrderDocumentNo));
            }
        }

        private long _SOPOrderReturnID;
        [DataMember, JsonProperty("soid")]
        public long SOPOrderReturnID {
            get => _SOPOrderReturnID;
            set {
                if (_SOPOrderReturnID == value) {
                    return;
                }

                _SOPOrderReturnID = value;
                OnPropertyChanged(nameof(SOPOrderReturnID));
            }
        }

        private long _KitID;
        [DataMember, JsonProperty("kid")]
        public long KitID {
            get => _KitID;
            set {
                if (_KitID == value) {
                    return;
                }

                _KitID = value;
                OnPropertyChanged(nameof(KitID));
            }
        }

        private long _KitStockItemID;
        [JsonProperty("ksid")]
        public long KitStockItemID {
            get => _KitStockItemID;
            set {
                if (_KitStockItemID == value) {
                    return;
                }

                _KitStockItemID = value;
                OnPropertyChanged(nameof(KitStockItemID));
            }
        }

        private TraceableType _KitTraceableType;
        [JsonProperty("ktt")]
        public TraceableType KitTraceableType {
            get => _KitTraceableType;
            set {
                if (_KitTraceableType == value) {
                    return;
                }

                _KitTraceableType = value;
                OnPropertyChanged(nameof(KitTraceableType));
            }
        }

        /// <summary>
        /// Decimal.Equals ignores scale, so changing 1.0 to 1.00 counts as no change and raises
        /// nothing.
        /// </summary>
        private decimal _KitFinishedItemQuantity;
        [JsonProperty("kfiq")]
        public decimal KitFinishedItemQuantity {
            get { return _KitFinishedItemQuantity; }
            set {
                if (Decimal.Equals(_KitFinishedItemQuantity, value)) {
                    return;
                }

                _KitFinishedItemQuantity = value;
                OnPropertyChanged(nameof(KitFinishedItemQuantity));
            }
        }

        private string _PickNotes;
        /// <summary>
        ///     The pick notes.
        /// </summary>
        [DataMember, JsonProperty("pn")]
        public string PickNotes {
            get => _PickNotes;
            set {
                if (string.Equals(_PickNotes,value)) {
                    return;
                }

                _PickNotes = value;
                OnPropertyChanged(nameof(PickNotes));
            }
        }

        private string _BeingPickedBy;
        [DataMember, JsonProperty("bpb")]
        public string BeingPickedBy {
            get => _BeingPickedBy;
            set {
                if (string.Equals(_BeingPickedBy,value)) {
                    return;
                }

                _BeingPickedBy = value;
                OnPropertyChanged(nameof(BeingPickedBy));
            }
        }

        private string _DespatchNotes;
        /// <summary>
        ///     The despatch notes.
        /// </summary>
        [DataMember, JsonProperty("dn")]
        public string DespatchNotes {
            get => _DespatchNotes;
            set {
                if (string.Equals(_DespatchNotes,value)) {
                    return;
                }

                _DespatchNotes = value;
                OnPropertyChanged(nameof(DespatchNotes));
            }
        }

        private string _BarcodeScanned;
        /// <summary>
        ///     The barcode scanned.
        /// </summary>
        [DataMember, JsonProperty("bs")]
        public string BarcodeScanned {
            get => _BarcodeScanned;
            set {
                if (string.Equals(_BarcodeScanned,value)) {
                    return;
                }

                _BarcodeScanned = value;
                OnPropertyChanged(nameof(BarcodeScanned));
            }
        }

        private string _DestinationBinName;
        /// <summary>
        ///     The destination bin name for the bin to move stock to.
        /// </summary>
        [DataMember, JsonProperty("dbn")]
        public string DestinationBinName {
            get => _DestinationBinName;
            set {
                if (string.Equals(_DestinationBinName,value)) {
                    return;
                }

                _DestinationBinName = value;
                OnPropertyChanged(nameof(DestinationBinName));
            }
        }

        private bool _CatchWeightEnabled;
        /// <summary>
        ///     Flag indicating whether the item allows catching weight.
        /// </summary>
        [DataMember, JsonProperty("cw")]
        public bool CatchWeightEnabled {
            get => _CatchWeightEnabled;
            set {
                if (_CatchWeightEnabled == value) {
                    return;
                }

                // Besides its own name, raises CanIncreaseQuantity and CanExceedExpectedQuantity,
                // because both are computed from this flag and bound views would otherwise keep
                // stale values.
                _CatchWeightEnabled = value;
                OnPropertyChanged(nameof(CanIncreaseQuantity));
                OnPropertyChanged(nameof(CanExceedExpectedQuantity));
                OnPropertyChanged(nameof(CatchWeightEnabled));
            }
        }

		private bool _CatchWeightPartPick;
		[DataMember, JsonProperty("cwpp")]
		public bool CatchWeightPartPick {
			get => _CatchWeightPartPick;
			set {
				if (_CatchWeightPartPick == value) {
					return;
				}

				_CatchWeightPartPick = value;
				OnPropertyChanged(nameof(CatchWeightPartPick));
			}
		}

		/// <summary>
		/// Has neither DataMember nor JsonProperty, so under the class's DataContract neither
		/// serializer writes it.
		/// </summary>
		private bool _MustSelectBinBeforeQuantity;
		public bool MustSelectBinBeforeQuantity {
			get => _MustSelectBinBeforeQuantity;
			set {
				if (_MustSelectBinBeforeQuantity == value) {
					return;
				}

				// IsAllowQuantityEntry and CanIncreaseQuantity both read this flag, so they are
				// raised before its own name.
				_MustSelectBinBeforeQuantity = value;
				OnPropertyChanged(nameof(IsAllowQuantityEntry));
				OnPropertyChanged(nameof(CanIncreaseQuantity));
				OnPropertyChanged(nameof(MustSelectBinBeforeQuantity));
			}
		}
		/// <summary>
		/// Quantity entry is blocked only when a bin must be chosen first and none is. BinItemID 0
		/// with the flag true gives false; any non-zero BinItemID, or the flag false, gives true.
		/// </summary>
		public bool IsAllowQuantityEntry => (BinItemID != 0 || MustSelectBinBeforeQuantity == false);

		/// <summary>
		/// Catch weight allows an increase even where the base rule would not, but entry must still
		/// be allowed. For example, catch weight on, bin required and BinItemID 0 gives false.
		/// </summary>
		public override bool CanIncreaseQuantity => (CatchWeightEnabled || base.CanIncreaseQuantity) && IsAllowQuantityEntry;
        /// <summary>
        /// True exactly when CatchWeightEnabled is true.
        /// </summary>
        public bool CanExceedExpectedQuantity => CatchWeightEnabled ? true : false;

        private string _Code;
        /// <summary>
        ///     The item code.  If this is not set then will use the stock item's code.
        /// </summary>
        [DataMember, JsonProperty("c")]
        public string Code {
            // A null or empty own code falls back to StockItem.ItemCode. When StockItem or its
            // code is null, the own value (null or empty) is returned, so an empty string set here
            // still shows the stock item's code.
            get => string.IsNullOrEmpty(_Code) ? StockItem?.ItemCode ?? _Code : _Code;
            set {
                if (string.Equals(_Code,value)) {
                    return;
                }

                _Code = value;
                OnPropertyChanged(nameof(Code));
            }
        }

        private string _Description;
        /// <summary>
        ///     The item description.  If this is not set then will use the stock item's description.
        /// </summary>
        [DataMember, JsonProperty("d")]
        public string Description {
            // Same fallback as Code, using the stock item's description.
            get => string.IsNullOrEmpty(_Description) ? StockItem?.ItemDescription ?? _Description : _Description;
            set {
                if (string.Equals(_Description, value)) {
                    return;
                }

                _Description = value;

                // ItemNameOrDescription is raised too, because it returns Description for every
                // pick type except stock transfers.
                OnPropertyChanged(nameof(ItemNameOrDescription));
                OnPropertyChanged(nameof(Description));
            }
        }
        
        private PickTypeEnum _PickType;
        /// <summary>
        ///     The type of pick that this is for.
        /// </summary>
        [DataMember, JsonProperty("pt")]
        public PickTypeEnum PickType {
            get => _PickType;
            set {
                if (_PickType == value) {
                    return;
                }

                // PromisedDateText and ItemNameOrDescription both branch on the pick type, so they
                // are raised here.
                _PickType = value;
                OnPropertyChanged(nameof(PromisedDateText));
                OnPropertyChanged(nameof(ItemNameOrDescription));
                OnPropertyChanged(nameof(PickType));
            }
        }

        private LineTypeEnum _LineType;
        /// <summary>
        ///     The type of line that this is for (standard part or freetext part).
        /// </summary>
        [DataMember, JsonProperty("lt")]
        public LineTypeEnum LineType {
            get => _LineType;
            set
            {
                if (_LineType == value)
                {
                    return;
                }

                _LineType = value;
                // nameof on the explicit interface member yields plain RequiresScan, which is the
                // name raised for the tap check.
                OnPropertyChanged(nameof(ITapValidation.RequiresScan));
                OnPropertyChanged(nameof(LineType));
            }
        }

        private bool _PrintLabels;
        /// <summary>
        ///     Flag indicating whether or not to print labels.
        /// </summary>
        [DataMember, JsonProperty("pl")]
        public bool PrintLabels {
            get => _PrintLabels;
            set {
                if (_PrintLabels == value) {
                    return;
                }

                _PrintLabels = value;
                OnPropertyChanged(nameof(PrintLabels));
            }
        }

        private bool _IsPicked;
        /// <summary>
        ///     Flag indicating whether the item has been picked.
        /// </summary>
        [DataMember, JsonProperty("ip")]
        public bool IsPicked {
            get => _IsPicked;
            set {
                if (_IsPicked == value) {
                    return;
                }

                _IsPicked = value;
                OnPropertyChanged(nameof(IsPicked));
            }
        }

        private bool _IsPacked;
        /// <summary>
        ///     Flag indicating whether the item has been packed.
        /// </summary>
        [DataMember, JsonProperty("ipa")]
        public bool IsPacked {
            get => _IsPacked;
            set {
                if (_IsPacked == value) {
                    return;
                }

                _IsPacked = value;
                OnPropertyChanged(nameof(IsPacked));
            }
        }

        private DateTime? _PromisedDate;
        /// <summary>
        ///     The promised date.  This a nullable type for the scenario when we do not have a promised date.
        /// </summary>
        [DataMember, JsonProperty("pd")]
        public DateTime? PromisedDate {
            get => _PromisedDate;
            set {
                // Nullable.Equals treats two nulls as equal and a null against a value as
                // different, so clearing an already empty date raises nothing.
                if (Nullable.Equals(_PromisedDate,value)) {
                    return;
                }

                _PromisedDate = value;
                OnPropertyChanged(nameof(PromisedDateText));
                OnPropertyChanged(nameof(PromisedDate));
            }
        }

        private long _ObbezoWABZoneID;
        /// <summary>
        ///     The zone id that this item comes from.
        /// </summary>
        [DataMember, JsonProperty("zid")]
        public long ObbezoWABZoneID {
            get => _ObbezoWABZoneID;
            set {
                if (_ObbezoWABZoneID == value) {
                    return;
                }

                _ObbezoWABZoneID = value;
                OnPropertyChanged(nameof(ObbezoWABZoneID));
            }
        }

        /// <summary>
        /// Ignore keeps this computed text out of the SQLite table, and JsonIgnore keeps it out of
        /// JSON.
        /// </summary>
        [Ignore, JsonIgnore]
        public string PromisedDateText {
            get {
                if (PromisedDate == null) {
                    // A missing date reads as Multiple Dates only for SOP picks; every other pick
                    // type shows an empty string.
                    return PickType == PickTypeEnum.SOP ? "Multiple Dates" : "";
                }

                // Gives two-digit day, month and year. The / in a custom format is replaced by the
                // current culture's date separator, so the text can differ between cultures.
                return PromisedDate.Value.ToString("dd/MM/yy");
            }
        }

        private bool _SingleLabel;
        /// <summary>
        ///     Flag indicating whether to only print 1 label for all items.
        /// </summary>
        [DataMember, JsonProperty("sl")]
        public bool SingleLabel {
            get => _SingleLabel;
            set {
                if (_SingleLabel == value) {
                    return;
                }

                _SingleLabel = value;
                OnPropertyChanged(nameof(SingleLabel));
            }
        }

        /// <summary>
        /// Not stored or serialized; setting it raises AllocationIDs, which reads this list.
        /// </summary>
        private List<PickListItem> _ChildPickListItems;
        /// <summary>
        ///     The child pick list items.
        /// </summary>
        [Ignore, JsonIgnore]
        public List<PickListItem> ChildPickListItems {
            get => _ChildPickListItems;
            set {
                // Equals on two lists compares references, so assigning a different list with the
                // same contents still notifies, while changing the current list in place raises
                // nothing.
                if (Equals(_ChildPickListItems, value)) {
                    return;
                }

                _ChildPickListItems = value;
                OnPropertyChanged(nameof(AllocationIDs));
                OnPropertyChanged(nameof(ChildPickListItems));
            }
        }

        /// <summary>
        /// Decimal comparison ignores scale, as for KitFinishedItemQuantity.
        /// </summary>
        private decimal _PrintedLabelQuantity;
        /// <summary>
        ///     The number of labels printed.
        /// </summary>
        [JsonIgnore]
        public decimal PrintedLabelQuantity {
            get { return _PrintedLabelQuantity; }
            set {
                if (decimal.Equals(_PrintedLabelQuantity,value)) {
                    return;
                }

                _PrintedLabelQuantity = value;
                OnPropertyChanged(nameof(PrintedLabelQuantity));
            }
        }
        /// <summary>
        /// Holds the property name as a literal rather than nameof, so renaming
        /// PrintedLabelQuantity leaves this string unchanged.
        /// </summary>
        [JsonIgnore]
        public static readonly string FIELD_PrintedLabelQuantity = "PrintedLabelQuantity";

        private bool _Hide;
        /// <summary>
        ///     Flag indicating whether to hide this pick list item.
        /// </summary>
        [JsonIgnore]
        public bool Hide {
            get => _Hide;
            set {
                if (_Hide == value) {
                    return;
                }

                _Hide = value;
                OnPropertyChanged(nameof(Hide));
            }
        }

        private long _PickingPriorityOverride1;
        [JsonIgnore]
        public long PickingPriorityOverride1 {
            get => _PickingPriorityOverride1;
            set {
                if (_PickingPriorityOverride1 == value) {
                    return;
                }

                _PickingPriorityOverride1 = value;
                OnPropertyChanged(nameof(PickingPriorityOverride1));
            }
        }
        private long _PickingPriorityOverride2;
        [JsonIgnore]
        public long PickingPriorityOverride2 {
            get => _PickingPriorityOverride2;
            set {
                if (_PickingPriorityOverride2 == value) {
                    return;
                }

                _PickingPriorityOverride2 = value;
                OnPropertyChanged(nameof(PickingPriorityOverride2));
            }
        }
        private int _PrintSequenceNumber;
        [JsonIgnore]
        public int PrintSequenceNumber {
            get => _PrintSequenceNumber;
            set {
                if (_PrintSequenceNumber == value) {
                    return;
                }

                _PrintSequenceNumber = value;
                OnPropertyChanged(nameof(PrintSequenceNumber));
            }
        }

        [Ignore, JsonIgnore]
        public override IEnumerable<long> AllocationIDs => ChildPickListItems?.Select(c => c.AllocationID).ToList() ?? new List<long>() { AllocationID };

        /// <summary>
        /// Literal name of the QuantitySelected property, not tied to it by nameof.
        /// </summary>
        [JsonIgnore]
        public static readonly string FIELD_QuantitySelected = "QuantitySelected";

        /// <summary>
        ///     The expected quantity.
        /// </summary>
        [JsonIgnore]
        public decimal ExpectedQuantity => QuantityRequested;

        private long _ObbezoWABLocationSequence;
        /// <summary>
        ///     The bin's sequence number for use in location sorting.
        /// </summary>
        [JsonIgnore]
        public long ObbezoWABLocationSequence {
            get => _ObbezoWABLocationSequence;
            set {
                if (_ObbezoWABLocationSequence == value) {
                    return;
                }

                _ObbezoWABLocationSequence = value;
                OnPropertyChanged(nameof(ObbezoWABLocationSequence));
            }
        }
        
        /// <summary>
        /// Compares by reference like ChildPickListItems, so adding or removing labels in place
        /// raises no notification.
        /// </summary>
        [JsonIgnore]
        public List<LabelDefinition> Labels {
            get => _Labels;
            set {
                if (Equals(_Labels, value)) {
                    return;
                }

                _Labels = value;
                OnPropertyChanged(nameof(Labels));
            }
        }

        private DateTime _SOPLine_DateTimeUpdated;
        /// <summary>
        ///     The date time updated for the SOP.
        /// </summary>
        [JsonIgnore]
        public DateTime SOPLine_DateTimeUpdated {
            get => _SOPLine_DateTimeUpdated;
            set {
                // DateTime.Equals compares ticks only, so values that differ only in Kind count as
                // equal and raise nothing.
                if (DateTime.Equals(_SOPLine_DateTimeUpdated,value)) {
                    return;
                }

                _SOPLine_DateTimeUpdated = value;
                OnPropertyChanged(nameof(SOPLine_DateTimeUpdated));
            }
        }

        private int _SequenceNo;
        [JsonProperty("sn")]
        public int SequenceNo {
            get => _SequenceNo;
            set {
                if (_SequenceNo == value) {
                    return;
                }

                _SequenceNo = value;
                OnPropertyChanged(nameof(SequenceNo));
            }
        }
        
        private int _GroupNo;
        [JsonProperty("gn")]
        public int GroupNo {
            get => _GroupNo;
            set {
                if (_GroupNo == value) {
                    return;
                }

                _GroupNo = value;
                OnPropertyChanged(nameof(GroupNo));
            }
        }

        [JsonIgnore]
        public string ItemNameOrDescription => PickType == PickTypeEnum.StockTransfer ? ItemName : Description;

        /// <summary>
        /// Lists traceable items whose BoxID matches PackageID, one per line. Serial items show
        /// only the identification number; others add the box quantity, so LOT7 with 2.5 gives LOT7
        /// (2.5). Returns - when StockItem is null or nothing matches.
        /// </summary>
        public string SerialListFullThisBox {
            get {
                if (StockItem != null) {
                    var a = StockItem.TraceableType == TraceableType.Serial ? TraceableItems.Where(w => w.BoxID == PackageID).Select(c => c.IdentificationNo) : TraceableItems.Where(w => w.BoxID == PackageID).Select(c => $"{c.IdentificationNo} ({c.BoxQuantity:0.#})");
                    // The filtered query is lazy, so it runs once for Count and again for ToArray.
                    if (a.Count() == 0) return "-";
                    return string.Join(Environment.NewLine, a.ToArray());
                }
                return "-";
            }
        }

        /// <summary>
        /// Shows box quantity over selected quantity for the current package, each formatted 0.#
        /// (at most one decimal, trailing zero dropped). When BaseUnitMultiple is neither 0 nor 1,
        /// the right side sums the matching traceable items' QuantitySelected; otherwise it is this
        /// line's QuantitySelected. Example: box quantities 2 and 1.5, multiple 1 and
        /// QuantitySelected 5 give 3.5/5.
        /// </summary>
        public string SerialStatusThisBox {
            get {
                if (!(BaseUnitMultiple == 0 || BaseUnitMultiple == 1)) {
                    return $"{TraceableItems.Where(w => w.BoxID == PackageID).Sum(c => c.BoxQuantity).ToString("0.#")}/{TraceableItems.Where(w => w.BoxID == PackageID).Sum(c => c.QuantitySelected).ToString("0.#")}";
                }
                else return $"{TraceableItems.Where(w => w.BoxID == PackageID).Sum(c => c.BoxQuantity).ToString("0.#")}/{QuantitySelected.ToString("0.#")}";
            }
        }

        /// <summary>
        /// Literal name of the PrintLabels property, not tied to it by nameof.
        /// </summary>
        [JsonIgnore]
        public static readonly string FIELD_PrintLabels = "PrintLabels";
    }
}
