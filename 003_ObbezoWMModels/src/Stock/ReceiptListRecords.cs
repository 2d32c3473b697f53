/*
 * Models one line of goods being received and the options for receiving it. ReceiveListItem
 * extends StockQuantityRecord: its setters store a value and raise change notifications, including
 * ones for the derived properties that read it. The derived members convert the expected
 * stock-unit quantity into the quantity the user works in, decide whether more can be received,
 * and pick the text shown for the line. SerialsRequiredArgs carries the record, quantity,
 * validation delegates and display flags that a serial-entry view needs, and hands results back
 * through its callbacks. ShippingContainerBinItemSelection shows a bin item selection by its
 * package number in place of an item code and name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;
using static System.Math;

namespace Obbezo.WM.Models.Stock
{
	/// <summary>
	/// Because the class is marked DataContract, both DataContractSerializer and Json.NET serialize
	/// only members marked DataMember or JsonProperty; members with neither, such as
	/// ObbezoDistContainerID or the dates, are left out of both.
	/// </summary>
	[DataContract]
	public class ReceiveListItem : StockQuantityRecord, ILabelPrintableStockSelection, IAmendableStockSelection, ISearchable<ReceiveListItem>, IHasStockAttributes
    {
		/// <summary>
		/// Backing fields for the properties below. Each setter returns early when the new value
		/// equals the old one, so re-assigning a value raises no notification.
		/// </summary>
		private  long foreignID;
        private  string code;
        private  string description;
        private  ReceiveListItem.ReceiptTypeEnum receiptType;
        private  ReceiveListItem.LineType type;
        private  decimal stockUnitExpectedQuantity;
        private  bool printLabels;
        private  bool singleLabel;
        private  bool isLabelRequiredPerBatch;
        private  int labelQuantityOnGoodsReceived;
        private  bool inspectionRequiredWhenReceive;
        private  string jobNumber;
        private  long jobID;
        private  List<long> obbezoWABBoxIDs;
        private  string packageNumber;
        private  string boxSecondReference;
        private  ObservableCollection<Preallocation> preallocations;
        private  bool isLimitToExpectedQuantity;
        private  bool hasAttributes;
        private  decimal printedLabelQuantity;
        private  List<LabelDefinition> labels;
        /// <summary>
        /// Search predicate built in the constructor and exposed through SearchFunction; it matches
        /// the filter case-insensitively against the stock item code, the line description and the
        /// stock item name.
        /// </summary>
        private  Func<ReceiveListItem, string, bool> func;
        private  StockQuantityRecord.GoodsTypes goodsType;
        private  StockQuantityRecord.FunctionTypes functionType;
        private  long obbezoDistContainerID;
        private  decimal quantityForContainer;
        private  List<long>  popOrderReturnLineIDs;
        private  bool showCurrentStockQuantityFigure;
        private  bool showQuantityAllocatedFigure;
        private  bool showQuantityPickedFigure;
        private  string alternateReference;
        private  DateTime? useByDate;
        private  DateTime? sellByDate;
        private  ObservableCollection<TraceItemBatchAttribute> traceItemBatchAttributes;

        /// <summary>
        /// The sales order return a returned line belongs to (ReceiveSOPReturnVM sets it).
        /// </summary>
        [Ignore, JsonIgnore]
        public SOP.SOPOrderReturn SelectedReturn { get; set; }

        /// <summary>
        /// Keeps the validated serials of the given list on this line, each once, and with notify
        /// raises the serial change.
        /// </summary>
        public void AddValidatedSerialsToCollection(IEnumerable<TraceableItem> serials, bool notify)
        {
            // The filter is materialised with ToList before adding, so TraceableItems is not
            // enumerated while it is changed. Items already on the line are skipped, but only the
            // items present before the loop are checked.
            foreach (var serial in serials.Where(s => s.Validated && !TraceableItems.Contains(s)).ToList())
                TraceableItems.Add(serial);
            if (notify) NotifySerialsChanged();
        }

        /// <summary>
        /// Creates the lists up front so that Labels, POPOrderReturnLineIDs and ObbezoWABBoxIDs are
        /// never null on a new item; callers may add to them without a check.
        /// </summary>
        public ReceiveListItem()
        {
                labels = new List<LabelDefinition>();
                func = (popline, filter) => { return filter.ContainedByCaseInsensitive(popline.StockItem?.ItemCode, popline.Description, popline.StockItem?.ItemName); };
                // Assigns the field directly, so no FunctionType notification is raised during
                // construction.
                functionType = FunctionTypes.Other;
                POPOrderReturnLineIDs = new List<long>();
                ObbezoWABBoxIDs = new List<long>();
                PackageNumber = "";
        }

        #region Properties

        [DataMember]
		public long ForeignID
		{
			get { return foreignID; }

			set
			{
				if (foreignID == value) { return; }

				foreignID = value;
				OnPropertyChanged(RO.ForeignID);
			}
		}

        [DataMember]
        public string Code
        {
            get { return code; }

            set
            {
                if (string.Equals(code, value, StringComparison.Ordinal)) { return; }

                code = value;
                OnPropertyChanged(RO.Code);
            }
        }

        [DataMember]
		public string Description
		{
			get { return description; }

			set
			{
                if (string.Equals(description, value, StringComparison.Ordinal)) { return; }

                description = value;
                // ItemNameOrDescription falls back to Description, so a description change also
                // refreshes it.
                OnPropertyChanged(RO.ItemNameOrDescription);
				OnPropertyChanged(RO.Description);
			}
		}

		[DataMember]
		public ReceiptTypeEnum ReceiptType
		{
			get { return receiptType; }

			set
			{
				if (receiptType == value) { return; }

				receiptType = value;
                // The receipt type decides whether ItemNameOrDescription shows the stock item name
                // or the description, so both notifications are needed.
                OnPropertyChanged(RO.ItemNameOrDescription);
                OnPropertyChanged(RO.ReceiptType);
			}
		}

        [DataMember]
        public LineType Type
		{
			get { return type; }

			set
			{
				if (type == value) { return; }

				type = value;
                OnPropertyChanged(RO.Type);
			}
		}

        /// <summary>
        /// Expected quantity in stock units.
        /// For current quantity remaining, use ExpectedQuantity, which is in receiving units
        /// </summary>
		[DataMember]
		public decimal StockUnitExpectedQuantity
		{
			get { return stockUnitExpectedQuantity; }

			set
			{
				// Equals on decimals compares value, not scale: 5m and 5.00m count as equal, so a
				// change of scale alone raises no notification.
				if (Equals(stockUnitExpectedQuantity, value)) { return; }

				stockUnitExpectedQuantity = value;
				// ExpectedQuantity, CanReceive and CanIncreaseQuantity are computed from this
				// value and keep no copy, so they must be refreshed here.
				OnPropertyChanged(RO.ExpectedQuantity);
				OnPropertyChanged(RO.CanReceive);
                OnPropertyChanged(RO.CanIncreaseQuantity);
				OnPropertyChanged(RO.StockUnitExpectedQuantity);
			}
		}

		public decimal ExpectedQuantity
		{
			get
			{
				// With an override unit name, the stock quantity is divided by the override
				// multiple: 24 with a multiple of 12 gives 2. A zero multiple throws
				// DivideByZeroException.
				if (!string.IsNullOrWhiteSpace(StockItem?.OverrideUOMName))
					return Round(StockUnitExpectedQuantity / (StockItem?.OverrideMultipleOfStockUnit ?? 1), 5);

				// Otherwise divides by BaseUnitMultiple, then multiplies by StockUnitMultiple: 10
				// / 2 * 3 gives 15. Math.Round to 5 places uses banker's rounding.
				return Round(StockUnitExpectedQuantity / BaseUnitMultiple * StockUnitMultiple, 5);
			}
		}

		[DataMember]
		public bool PrintLabels
		{
			get { return printLabels; }

			set
			{
				if (printLabels == value) { return; }

				printLabels = value;
				OnPropertyChanged(RO.PrintLabels);
			}
		}

		[DataMember]
		public bool SingleLabel
		{
			get { return singleLabel; }

			set
			{
				if (singleLabel == value) { return; }

				singleLabel = value;
				OnPropertyChanged(RO.SingleLabel);
			}
		}
		
		[DataMember]
        public bool IsLabelRequiredPerBatch
		{
			get { return isLabelRequiredPerBatch; }
			set
			{
				if (isLabelRequiredPerBatch == value) { return; }

				isLabelRequiredPerBatch = value;
				OnPropertyChanged(RO.IsLabelRequiredPerBatch);
			}
		}

		[DataMember]
		public int LabelQuantityOnGoodsReceived
		{
			get { return labelQuantityOnGoodsReceived; }

			set
			{
				if (labelQuantityOnGoodsReceived == value) { return; }

				labelQuantityOnGoodsReceived = value;
				OnPropertyChanged(RO.LabelQuantityOnGoodsReceived);
			}
		}

        [DataMember]
        public bool InspectionRequiredWhenReceive
		{
			get { return inspectionRequiredWhenReceive; }
			set
			{
				if (inspectionRequiredWhenReceive == value) { return; }

				inspectionRequiredWhenReceive = value;
				OnPropertyChanged(RO.InspectionRequiredWhenReceive);
			}
		}

		[DataMember]
		public string JobNumber
		{
			get { return jobNumber; }

			set
			{
                if (string.Equals(jobNumber, value, StringComparison.Ordinal)) { return; }

                jobNumber = value;
				OnPropertyChanged(RO.JobNumber);
			}
		}

		[DataMember]
		public long JobID
		{
			get { return jobID; }
			set
			{
				if (jobID == value) { return; }

				jobID = value;
				OnPropertyChanged(RO.JobID);
			}
		}

		/// <summary>
		/// The JSON key is "bids", not the property name, so renaming the property leaves the JSON
		/// unchanged, while changing the attribute changes the JSON format.
		/// </summary>
		[DataMember, JsonProperty("bids")]
		public List<long> ObbezoWABBoxIDs
		{
			get => obbezoWABBoxIDs;

			set
			{
				// Reference comparison: assigning a new list with the same contents still
				// notifies, while changing the existing list in place raises nothing.
				if (obbezoWABBoxIDs == value)
				{
					return;
				}

				obbezoWABBoxIDs = value;
				OnPropertyChanged(RO.ObbezoWABBoxIDs);
			}
		}

		[DataMember, JsonProperty("pno")]
		public string PackageNumber
		{
			get => packageNumber;

			set
			{
				if (string.Equals(packageNumber, value, StringComparison.Ordinal)) { return; }

				packageNumber = value;
				// BoxVisible is computed from PackageNumber, so it is notified together with it.
				OnPropertyChanged(RO.BoxVisible);
				OnPropertyChanged(RO.PackageNumber);
			}
		}

		[DataMember, JsonProperty("bsr")]
		public string BoxSecondReference
		{
			get => boxSecondReference;

			set
			{
				if (string.Equals(boxSecondReference, value, StringComparison.Ordinal)) { return; }

				boxSecondReference = value;
				OnPropertyChanged(RO.BoxSecondReference);
			}
		}

		/// <summary>
		/// Ignore keeps the value out of the SQLite table and JsonIgnore keeps it out of the JSON;
		/// a null or empty package number hides the box.
		/// </summary>
		[Ignore, JsonIgnore]
		public bool BoxVisible => !string.IsNullOrEmpty(PackageNumber);

		[DataMember]
		public ObservableCollection<Preallocation> Preallocations
		{
			get { return preallocations; }

			set
			{
				// ObservableCollection does not override Equals, so this is a reference check;
				// adding or removing preallocations does not refresh PreAllocationsExist or
				// PreallocationTypeList.
				if (Equals(preallocations, value)) { return; }

				preallocations = value;
                OnPropertyChanged(RO.PreAllocationsExist);
                OnPropertyChanged(RO.PreallocationTypeList);
				OnPropertyChanged(RO.Preallocations);
			}
		}

        [DataMember]
        public bool IsLimitToExpectedQuantity
		{
			get { return isLimitToExpectedQuantity; }
			set
			{
				if (isLimitToExpectedQuantity == value) { return; }

				isLimitToExpectedQuantity = value;
				// CanExceedExpectedQuantity is the inverse of this flag, and CanIncreaseQuantity
				// reads it.
				OnPropertyChanged(RO.CanExceedExpectedQuantity);
				OnPropertyChanged(RO.CanIncreaseQuantity);
				OnPropertyChanged(RO.IsLimitToExpectedQuantity);
			}
		}

		[DataMember]
        public bool HasAttributes
		{
			get { return hasAttributes; }
            set
			{
				if (hasAttributes == value) { return; }

                hasAttributes = value;
				OnPropertyChanged(RO.AllowDefaultAttributeInputFromStockItem);
				OnPropertyChanged(RO.AllowAttributeInputFromStockItem);
				OnPropertyChanged(RO.HasAttributes);
            }
		}

		/// <summary>
		/// Has no DataMember and is JsonIgnore, so the printed count lives only in memory.
		/// </summary>
		[JsonIgnore]
		public decimal PrintedLabelQuantity
		{
			get { return printedLabelQuantity; }
			set
			{
				if (Equals(printedLabelQuantity, value)) { return; }

				printedLabelQuantity = value;
				OnPropertyChanged(RO.PrintedLabelQuantity);
			}
		}

        [JsonIgnore]
        public List<LabelDefinition> Labels
		{
			get { return labels; }

			set
			{
				if (Equals(labels, value)) { return; }

				labels = value;
				OnPropertyChanged(RO.Labels);
			}
		}

		/// <summary>
		/// Serials are required when adding only if the base rule requires them and the stock item
		/// asks for serials on receive; a null StockItem gives false.
		/// </summary>
		protected override bool RequiresSerialsOnAdd => base.RequiresSerialsOnAdd && (StockItem?.SerialEntryRequiredOnReceive ?? false);

		#endregion

		#region Behaviours

		[JsonIgnore]
        public bool CanReceive => ExpectedQuantity > 0;

		[JsonIgnore]
		public bool CanExceedExpectedQuantity => !IsLimitToExpectedQuantity;

		[JsonIgnore]
		public override bool CanIncreaseQuantity
		{
			get
			{
				// Base rule first, then the expected quantity: with 3 selected of 5 expected it
				// returns true; at 5 of 5 it returns true only when the line is not limited to its
				// expected quantity.
				if (!base.CanIncreaseQuantity)
					return false;

				if (QuantitySelected < ExpectedQuantity)
					return true;

				return CanExceedExpectedQuantity;
			}
		}

		public Func<ReceiveListItem, string, bool> SearchFunction => func;

		#endregion

		/// <summary>
		/// The lifted comparison of a null Count with 0 gives false, so a null or empty collection
		/// gives false and any preallocation gives true.
		/// </summary>
		public bool PreAllocationsExist => Preallocations?.Count > 0 != false;

		[JsonIgnore]
		public string PreallocationTypeList
		{
			get
			{
				const string separator = ", ";
				// Lists only preallocations not yet fully allocated, one entry per distinct target
				// type, in the order first seen: types A, B, A give "A, B". A null collection
				// makes the chain null, so the pattern matches and an empty string is returned.
				if (Preallocations?
					.Where(c => c.AllocatedQuantity < c.Quantity)
					.Select(c => c.TargetType)
					.Distinct().ToArray() is not { } items)
					return string.Empty;
				return string.Join(separator, items);
			}
		}

		#region Gets overridden by child classes, no point making it virtual

        /// <summary>
        /// The goods type is kept in this object's own field instead of the base implementation.
        /// </summary>
        public override StockQuantityRecord.GoodsTypes GoodsType
		{
			get { return goodsType; }

			set
			{
				if (goodsType == value) { return; }

				goodsType = value;
                OnPropertyChanged(RO.GoodsType);
			}
		}

		public override FunctionTypes FunctionType
		{
			get { return functionType; }

            set
			{
				if (functionType == value) { return; }

				functionType = value;
                OnPropertyChanged(RO.FunctionType);
			}
		}

        /// <summary>
        /// Receipt lines are not tied to a bin item, so validation gets ID 0 and a null bin item.
        /// </summary>
        public override long ValidationBinItemID => default; // NOT BIN ITEM SELECTION OBJECT

		public override BinItem ValidationBinItem => null; // NOT BIN ITEM SELECTION OBJECT

		/// <summary>
		/// Has no DataMember, so it is not serialized; it is set and read only in memory.
		/// </summary>
		public long ObbezoDistContainerID
		{
			get { return obbezoDistContainerID; }
			set
			{
				if (obbezoDistContainerID == value) { return; }
				obbezoDistContainerID = value;
				OnPropertyChanged(RO.ObbezoDistContainerID);
			}
		}

		[DataMember]
		public decimal QuantityForContainer
		{
			get { return quantityForContainer; }
			set
			{
				if (Equals(quantityForContainer, value)) { return; }
				quantityForContainer = value;
				OnPropertyChanged(RO.QuantityForContainer);
			}
		}

		/// <summary>
		/// Serialized under the short key "poids"; the constructor starts it as an empty list.
		/// </summary>
		[DataMember, JsonProperty("poids")]
		public List<long> POPOrderReturnLineIDs
		{
			get => popOrderReturnLineIDs;

			set
			{
				if (popOrderReturnLineIDs == value)
				{
					return;
				}

				popOrderReturnLineIDs = value;
				OnPropertyChanged(RO.POPOrderReturnLineIDs);
			}
		}

		#endregion

		/// <summary>
		/// The three display flags are JsonIgnore, are not data members and are not persisted; they
		/// start false unless set.
		/// </summary>
		[JsonIgnore]
		public override bool ShowCurrentStockQuantityFigure
		{
			get { return showCurrentStockQuantityFigure; }

			set
			{
				if (showCurrentStockQuantityFigure == value) { return; }

				showCurrentStockQuantityFigure = value;
				OnPropertyChanged(RO.ShowCurrentStockQuantityFigure);
			}
		}

		[JsonIgnore]
		public override bool ShowQuantityAllocatedFigure
		{
			get { return showQuantityAllocatedFigure; }

			set
			{
				if (showQuantityAllocatedFigure == value) { return; }

				showQuantityAllocatedFigure = value;
				OnPropertyChanged(RO.ShowQuantityAllocatedFigure);
			}
		}

		[JsonIgnore]
		public override bool ShowQuantityPickedFigure
		{
			get { return showQuantityPickedFigure; }

			set
			{
				if (showQuantityPickedFigure == value) { return; }

				showQuantityPickedFigure = value;
				OnPropertyChanged(RO.ShowQuantityPickedFigure);
			}
		}

		/// <summary>
		/// Widens the base rule: attribute input is also allowed whenever default attribute input
		/// applies.
		/// </summary>
		[JsonIgnore]
		public override bool AllowAttributeInputFromStockItem => base.AllowAttributeInputFromStockItem || AllowDefaultAttributeInputFromStockItem;

		/// <summary>
		/// True if the line has attributes or the stock item uses an alternate reference, a sell-by
		/// date or a use-by date. A null StockItem counts as not using any of them, and the
		/// HasAttributes setter notifies this property.
		/// </summary>
		[JsonIgnore]
		public bool AllowDefaultAttributeInputFromStockItem => HasAttributes ||
															   (StockItem?.UsesAlternateReference ?? false) ||
															   (StockItem?.UsesSellByDate ?? false) ||
															   (StockItem?.UsesUseByDate ?? false);
		/// <summary>
		/// Reads StockItem without a null check, so StockItem must be set before this is read.
		/// </summary>
		[JsonIgnore]
		public string IdentificationNo => StockItem.ItemCode;

		/// <summary>
		/// The alternate reference and the two dates are captured during receiving but are neither
		/// data members nor JSON values.
		/// </summary>
		[JsonIgnore]
		public string AlternateReference
		{
			get => alternateReference;
			set
			{
				if (string.Equals(alternateReference, value, StringComparison.Ordinal)) { return; }

				alternateReference = value;
				OnPropertyChanged(RO.AlternateReference);
			}
		}

		[JsonIgnore]
		public DateTime? UseByDate
		{
			get => useByDate;
			set
			{
				// Equals on nullable dates treats two nulls as equal and otherwise compares the
				// dates.
				if (Equals(useByDate, value)) { return; }

				useByDate = value;
				OnPropertyChanged(RO.UseByDate);
			}
		}

		[JsonIgnore]
		public DateTime? SellByDate
		{
			get => sellByDate;
			set
			{
				if (Equals(sellByDate, value)) { return; }

				sellByDate = value;
				OnPropertyChanged(RO.SellByDate);
			}
		}

		[JsonIgnore]
		public ObservableCollection<TraceItemBatchAttribute> TraceItemBatchAttributes
		{
			get => traceItemBatchAttributes;
			set
			{
				if (Equals(traceItemBatchAttributes, value)) { return; }

				traceItemBatchAttributes = value;
				OnPropertyChanged(RO.TraceItemBatchAttributes);
			}
		}

		[JsonIgnore]
		public string ItemNameOrDescription => ReceiptType == ReceiptTypeEnum.StockTransfer && StockItem != null ? StockItem.ItemName : Description;

		/// <summary>
		/// Values run 0 to 3 in declared order, so reordering them changes stored and serialized
		/// numeric values.
		/// </summary>
		public enum ReceiptTypeEnum
        {
            POP,
            StockTransfer,
		    Replenishment,
		    WOP
        }

        /// <summary>
        /// Several names are aliases: Normal, Stock and StockItem equal Standard (0), Additional
        /// equals AdditionalCharge (2) and Memo equals Comment (3). Aliases compare equal, cannot
        /// appear as separate switch cases, and ToString may return any of the alias names for a
        /// value.
        /// </summary>
        public enum LineType
        {
            Standard,
            FreeText,
            AdditionalCharge,
            Comment,
            Additional = AdditionalCharge,
            Memo = Comment,
            Normal = Standard,
            Position = 7,
            Stock = Standard,
            StockItem = Standard,
            TraceableNotRequired = 10
        }
    } // ReceiveListItem


	#region Serial Numbers

	/// <summary>
	/// It contains parameters that define how the user will interact with the view the raises the event.
	/// </summary>
	public class SerialsRequiredArgs
	{
        #region Constructors

        /// <summary>
        /// In this class, the parameter type Action means the nested enum, not System.Action.
        /// ShowAllocationSerials is not set here and stays false, while the three Show figures
        /// start true.
        /// </summary>
        public SerialsRequiredArgs(Action action, StockQuantityRecord.AllocatedSerialValidationTypes allocSerialTypes, StockQuantityRecord.GoodsTypes goodsType, StockQuantityRecord.FunctionTypes functionType, TraceableType traceableType, StockQuantityRecord stockQuantityRecord, BinItem binItem, IEnumerable<long> allocationIDs, decimal quantity, Func<TraceableItem, Task<bool>> validateItemFunction, Func<List<TraceableItem>, Task<bool>> validateItemsFunction, Action<IEnumerable<TraceableItem>, bool> validateListFunction, Action<IEnumerable<Task<TraceableItem>>, bool> callback, bool selectFromCurrentItemsList = false, IEnumerable<TraceableItem> currentSerials = null, bool showUnAssignedTraceables = true, string listEmptyMessageOverride = "")
		{
			ActionRequired				= action;
			AllocatedSerialValidationType = allocSerialTypes;
            StockQuantityRecord			= stockQuantityRecord;
			TType						= traceableType;
			BinItem						= binItem;
			Quantity					= quantity;
			ValidateItemFunction		= validateItemFunction;
			ValidateItemsFunction		= validateItemsFunction;
			ValidateList				= validateListFunction;
			Callback					= callback;
			CurrentItems				= currentSerials;
			SelectFromCurrentItemsList	= selectFromCurrentItemsList;
			GoodsType					= goodsType;
			FunctionType				= functionType;
			AllocationIDs				= allocationIDs;
			ShowUnAssignedTraceables	= showUnAssignedTraceables;
			ListEmptyMessageOverride    = listEmptyMessageOverride;
		}

		#endregion

		#region Properties

		public StockQuantityRecord.AllocatedSerialValidationTypes	AllocatedSerialValidationType { get; set; }
        public StockQuantityRecord.GoodsTypes						GoodsType { get; set; }
        public StockQuantityRecord.FunctionTypes						FunctionType { get; set; }
		public Action								ActionRequired { get; set; }
        /// <summary>
        /// The record, bin item, allocation IDs, quantity and delegates are get-only and fixed at
        /// construction; the flags and CurrentItems can be changed afterwards.
        /// </summary>
        public StockQuantityRecord					StockQuantityRecord { get; }
        public BinItem								BinItem { get; }
		public IEnumerable<long>					AllocationIDs { get; }
		public decimal								Quantity { get; }
		public TraceableType						TType { get; set; }
		public Func<TraceableItem, Task<bool>>		ValidateItemFunction { get; }
		public Func<List<TraceableItem>, Task<bool>> ValidateItemsFunction { get; }
		public IEnumerable<TraceableItem>			CurrentItems { get; set; }
		public Action<IEnumerable<TraceableItem>, bool> ValidateList { get; }
		public Action<IEnumerable<Task<TraceableItem>>, bool> Callback { get; }
		public bool									ShowCurrentStockQuantityFigure { get; set; } = true;
		public bool									ShowQuantityAllocatedFigure { get; set; } = true;
		public bool									ShowQuantityPickedFigure { get; set; } = true;
		public bool									ShowAllocationSerials { get; set; }
		public bool									ShowUnAssignedTraceables { get; set; }
		public bool									SelectFromCurrentItemsList { get; set; }
		public string								ListEmptyMessageOverride { get; set; }

		#endregion

		/// <summary>
		/// Declaring this enum hides System.Action inside SerialsRequiredArgs, so delegate types
		/// here must use Func or Action with type arguments.
		/// </summary>
		public enum Action
		{
			Add,
			Amend,
			StockEnquiry,
			AssignTraceableNumber,
			None,
			Receive,
			ReceiveItem,
			Reverse,
			ReversePick,
			ValidateSerials
		}
	} // SerialsRequiredArgs

	#endregion

	/// <summary>
	/// Lists a shipping container by its package number: ItemCode returns PackageNumber and
	/// ItemName is always blank.
	/// </summary>
	public class ShippingContainerBinItemSelection : BinItemSelection
	{
		public override string ItemCode => PackageNumber;
		public override string ItemName => string.Empty;

		#region Constructors

		/// <summary>
		/// Passes the stock item and bin item unchanged to BinItemSelection and adds no state.
		/// </summary>
		public ShippingContainerBinItemSelection(StockItem oStockitem, BinItem oBinItem) : base(oStockitem, oBinItem)
		{
			// Left empty intentionally.
		}

		#endregion
	}
} // Obbezo.WM.Models.Stock
