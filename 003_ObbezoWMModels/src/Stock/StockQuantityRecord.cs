using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Xamarin.Forms;

namespace Obbezo.WM.Models.Stock
{
    /// <summary>
    /// A quantity of one stock item chosen by the user, with the serials or batches (traceable items)
    /// that make it up. Serials are asked for on a SerialsRequiredArgs message and checked with the
    /// server on a SerialValidationRequest before they are accepted.
    /// </summary>
    [DataContract]
    public abstract class StockQuantityRecord : ObservableObject, IAmendableStockSelection
    {
        public enum AllocatedSerialValidationTypes { MustBeFree, Allocated, Unallocated }

        public enum GoodsTypes { ExistingStock, StocktakeExistingStock, StocktakeExistingStockDirectTraceable, Pick, Receipt, StockTake, StockTakeZero, StockTakeCount, StockCount, Putaway, InRack, Goods_In }

        public enum FunctionTypes
        {
            Other, NotSpecified, AlterRecord, BinTransfer, GoodsIn, GoodsReceive, ManualPick, ManualPick2, ObbezoStockTransferDespatch, ObbezoStockTransferTransferScan,
            Pick, PickCarousel, PickCarousel2, Picking, SerialLookup, SinglePick, StockAdjustment, StockProcessing, StockQuery, TransferItems,
            WarehouseTransferStockLocationSelection, WorksOrderIssue, WorksOrderPick
        }

        private StockItem stockItem;
        private long stockItemID;
        private decimal quantitySelected;
        protected ObservableCollection<TraceableItem> _TraceableItems = new ObservableCollection<TraceableItem>();
        private RelayCommand increaseQuantityCommand, decreaseQuantityCommand;
        private readonly HashSet<TraceableItem> offered = [];

        public virtual AllocatedSerialValidationTypes AllocatedSerialValidationType => AllocatedSerialValidationTypes.Unallocated;
        public virtual GoodsTypes GoodsType { get; set; }
        public virtual FunctionTypes FunctionType { get; set; }
        public abstract long ValidationBinItemID { get; }
        public abstract BinItem ValidationBinItem { get; }
        public virtual IEnumerable<long> AllocationIDs => Enumerable.Empty<long>();

        [DataMember]
        public StockItem StockItem
        {
            get => stockItem;
            set
            {
                if (Equals(stockItem, value))
                    return;
                stockItem = value;
                OnPropertyChanged(nameof(StockItemID));
                OnPropertyChanged(nameof(IsTraceable));
                OnPropertyChanged(nameof(StockItemSelected));
                OnPropertyChanged(nameof(CanIncreaseQuantity));
                OnPropertyChanged(nameof(StockItem));
            }
        }

        [DataMember]
        public long StockItemID
        {
            get => StockItem?.StockItemID ?? stockItemID;
            set { if (stockItemID == value) return; stockItemID = value; OnPropertyChanged(); }
        }

        public bool StockItemSelected => StockItem != null;

        public bool IsTraceable => StockItem?.IsTraceable ?? false;

        /// <summary>
        /// Multiples of the unit the quantity is counted in: a quantity converts to stock units as
        /// quantity * BaseUnitMultiple / StockUnitMultiple.
        /// </summary>
        [DataMember]
        public decimal BaseUnitMultiple { get; set; } = 1;
        [DataMember]
        public decimal StockUnitMultiple { get; set; } = 1;
        [DataMember]
        public string SellingUnitName { get; set; }

        [DataMember]
        public virtual decimal QuantitySelected
        {
            get => quantitySelected;
            set
            {
                if (quantitySelected == value)
                    return;
                quantitySelected = value;
                OnPropertyChanged(nameof(StockUnitQuantitySelected));
                OnPropertyChanged(nameof(CanIncreaseQuantity));
                OnPropertyChanged(nameof(InvalidSerials));
                OnPropertyChanged(nameof(SerialStatus));
                OnPropertyChanged(nameof(QuantitySelected));
            }
        }

        /// <summary>
        /// Same conversion as TraceableItem.StockUnitQuantitySelected.
        /// </summary>
        public decimal StockUnitQuantitySelected => !string.IsNullOrWhiteSpace(StockItem?.OverrideUOMName)
            ? Math.Round(QuantitySelected * StockItem.OverrideMultipleOfStockUnit, 5)
            : Math.Round(QuantitySelected * BaseUnitMultiple / StockUnitMultiple, 5);

        [DataMember]
        public ObservableCollection<TraceableItem> TraceableItems
        {
            get => _TraceableItems;
            set
            {
                _TraceableItems = value ?? new ObservableCollection<TraceableItem>();
                offered.UnionWith(_TraceableItems);
                NotifySerialsChanged();
            }
        }

        /// <summary>
        /// The entries a line is handed, from the server or as its list, are its choices.
        /// </summary>
        [OnDeserialized]
        void Handed(StreamingContext context) => offered.UnionWith(TraceableItems);

        public decimal TraceableItemsQuantitySelected => TraceableItems.Sum(t => t.QuantitySelected);

        /// <summary>
        /// A traceable record is invalid while its serials do not add up to the selected quantity.
        /// </summary>
        public bool InvalidSerials => IsTraceable && TraceableItemsQuantitySelected != QuantitySelected;

        public string SerialStatus => IsTraceable ? $"{TraceableItemsQuantitySelected:0.#####} of {QuantitySelected:0.#####} identified" : string.Empty;

        public string SerialList => string.Join(", ", TraceableItems.Select(t => t.IdentificationNo));

        public bool AllowAssigningOfUnAssignedTraceables { get; set; }
        public bool ShowUnAssignedTraceables { get; set; } = true;
        public bool SelectFromCurrentItemsList { get; set; }
        public bool IsStocktake { get; set; }
        public DateTime DefaultUseByDate { get; set; } = DateTime.MinValue;

        public virtual bool ShowCurrentStockQuantityFigure { get; set; } = true;
        public virtual bool ShowQuantityAllocatedFigure { get; set; } = true;
        public virtual bool ShowQuantityPickedFigure { get; set; } = true;

        public virtual bool AllowAttributeInputFromStockItem => !IsTraceable && StockItem?.ProductGroupBatchAttributes?.Count > 0;

        protected virtual bool RequiresSerialsOnAdd => IsTraceable;

        public virtual bool CanIncreaseQuantity => true;

        protected virtual bool CanDecreaseQuantity() => QuantitySelected > 0;

        public void NotifySerialsChanged()
        {
            foreach (var ti in TraceableItems)
                ti.StockQuantityRecord = this;
            OnPropertyChanged(nameof(TraceableItemsQuantitySelected));
            OnPropertyChanged(nameof(InvalidSerials));
            OnPropertyChanged(nameof(SerialStatus));
            OnPropertyChanged(nameof(SerialList));
            OnPropertyChanged(nameof(TraceableItems));
        }

        public void ClearSelected()
        {
            TraceableItems.Clear();
            QuantitySelected = 0;
            NotifySerialsChanged();
        }

        /// <summary>
        /// A scanned barcode (the parameter) adds its quantity, or 1, directly. Otherwise a traceable
        /// item asks for the serial to add, and any other item steps by one. It can execute while
        /// CanIncreaseQuantity holds, asked again on every change of the record.
        /// </summary>
        public ICommand IncreaseQuantityCommand => increaseQuantityCommand ??= new RelayCommand(async p =>
        {
            if (!CanIncreaseQuantity)
                return;
            if (p is Barcode barcode)
                QuantitySelected += barcode.BarCodeQuantity > 0 ? barcode.BarCodeQuantity : 1;
            else if (IsTraceable && RequiresSerialsOnAdd)
                await RequestSerials(SerialsRequiredArgs.Action.Add, 1, null, string.Empty);
            else
                QuantitySelected++;
        }, p => CanIncreaseQuantity, this);

        /// <summary>
        /// A traceable item with serials lists them to choose which to take off; any other item steps
        /// down by one, while CanDecreaseQuantity holds.
        /// </summary>
        public ICommand DecreaseQuantityCommand => decreaseQuantityCommand ??= new RelayCommand(async () =>
        {
            if (!CanDecreaseQuantity())
                return;
            if (IsTraceable && TraceableItems.Count > 0)
                await TakeOffSerials(QuantitySelected - 1);
            else
                QuantitySelected--;
        }, CanDecreaseQuantity, this);

        /// <summary>
        /// After the quantity was typed in, asks for the serials of a traceable item whose serials no
        /// longer add up to it: the rest of a higher quantity, or which to take off for a lower one.
        /// </summary>
        public ICommand ChangeQuantityCommand => new Command(async () =>
        {
            if (InvalidSerials)
                await (TraceableItemsQuantitySelected > QuantitySelected ? TakeOffSerials(QuantitySelected) : AmendSerials());
        });

        public Task<bool> AssignSerials(string message) => RequestSerials(SerialsRequiredArgs.Action.Add, QuantitySelected, null, message, true);

        public Task<bool> EnsureSerials(SerialsRequiredArgs.Action action, string message) =>
            InvalidSerials || (IsTraceable && QuantitySelected == 0) ? RequestSerials(action, Math.Max(QuantitySelected, 1), null, message, true) : Task.FromResult(true);

        /// <summary>
        /// Shows the current serials for change; without additions only they can be chosen from.
        /// </summary>
        public Task<bool> AmendSerials(bool allowAdditions = true) =>
            RequestSerials(SerialsRequiredArgs.Action.Amend, QuantitySelected, TraceableItems.ToList(), string.Empty, true, SelectFromCurrentItemsList || !allowAdditions);

        /// <summary>
        /// Lists the current serials (Action.Reverse) for those to take off, down to the quantity.
        /// </summary>
        Task<bool> TakeOffSerials(decimal quantity) =>
            RequestSerials(SerialsRequiredArgs.Action.Reverse, quantity, TraceableItems.ToList(), string.Empty, true, true);

        /// <summary>
        /// Adds the serial or batch of a scanned barcode once the server accepts it; the caller then
        /// adds the scanned quantity (IncreaseQuantityCommand with the barcode). With fillToAvailable
        /// a batch scanned without a quantity takes what is available of it, and that quantity is
        /// added here.
        /// </summary>
        public async Task AddComplexTraceableToStockQuantityRecord(Barcode barcode, bool fillToAvailable = false)
        {
            var id = barcode.BarCodeBatchSerialNumber ?? barcode.BarCodeSerialNumber ?? barcode.BarCodeBatchNumber;
            if (!IsTraceable || string.IsNullOrEmpty(id))
                return;
            var existing = TraceableItems.FirstOrDefault(t => string.Equals(t.IdentificationNo, id, StringComparison.OrdinalIgnoreCase));
            if (existing != null && StockItem.TraceableType == TraceableType.Serial)
                return;
            var ti = new TraceableItem
            {
                IdentificationNo = id,
                TraceableTypeEnum = StockItem.TraceableType,
                QuantitySelected = StockItem.TraceableType == TraceableType.Serial ? 1 : barcode.BarCodeQuantity > 0 ? barcode.BarCodeQuantity : 1,
                StockQuantityRecord = this
            };
            if (barcode.BarCodeUseByDate != DateTime.MinValue) ti.UseByDate = barcode.BarCodeUseByDate;
            if (barcode.BarCodeSellByDate != DateTime.MinValue) ti.SellByDate = barcode.BarCodeSellByDate;
            if (!await ServerValidateSerial(ti))
                return;
            if (fillToAvailable && ti.TraceableTypeEnum == TraceableType.Batch && barcode.BarCodeQuantity <= 0 && ti.QuantityAvailable > 0)
                ti.QuantitySelected = ti.QuantityAvailable;
            if (existing != null)
                existing.QuantitySelected += ti.QuantitySelected;
            else
                TraceableItems.Add(ti);
            if (fillToAvailable)
                QuantitySelected += ti.QuantitySelected;
            NotifySerialsChanged();
        }

        /// <summary>
        /// Adds a serial or batch, a batch already held taking the extra quantity; with validate the
        /// server must accept it first; the selected quantity rises to the serials' total. False when it
        /// is a serial already held or is refused.
        /// </summary>
        public async Task<bool> TryAddSerial(TraceableItem ti, bool validate = false)
        {
            var same = TraceableItems.FirstOrDefault(t => t.IdentificationNo == ti.IdentificationNo);
            if ((same != null && StockItem?.TraceableType == TraceableType.Serial) || (validate && !await ServerValidateSerial(ti)))
                return false;
            if (same == null)
                TraceableItems.Add(ti);
            else
                same.QuantitySelected += ti.QuantitySelected;
            QuantitySelected = Math.Max(QuantitySelected, TraceableItemsQuantitySelected);
            NotifySerialsChanged();
            return true;
        }

        /// <summary>
        /// Sends the request for serials and waits until the serial screen calls back. Chosen items
        /// are added, or replace the current ones (replace) where the screen listed them; a screen that
        /// asks only for the rest adds to them. Returns false when the screen closed without a choice.
        /// Where the screen selects from the current items, those the line was handed or held unselected
        /// on any visit are choices (the server's), as are all of them on a line that selects from its
        /// current items list; those it added itself, by a scan or on the screen, are not.
        /// </summary>
        protected Task<bool> RequestSerials(SerialsRequiredArgs.Action action, decimal quantity, IEnumerable<TraceableItem> current, string message, bool replace = false, bool selectFromCurrent = false)
        {
            var done = new TaskCompletionSource<bool>();
            IEnumerable<TraceableItem> shown = null;
            offered.UnionWith(current?.Where(t => t.QuantitySelected == 0) ?? []);
            var choices = selectFromCurrent ? current.Where(t => SelectFromCurrentItemsList || offered.Contains(t)).ToList() : [];
            WeakReferenceMessenger.Default.Send(new SerialsRequiredArgs(action, AllocatedSerialValidationType, GoodsType, FunctionType, StockItem.TraceableType, this,
                ValidationBinItem, AllocationIDs, quantity, ServerValidateSerial, ServerValidateMultipleSerials, (items, listed) => shown = items,
                (tasks, listed) => done.TrySetResult(tasks != null && TakeSerials(Chosen(tasks, shown, selectFromCurrent ? current : null, choices), replace && (listed || current == null))),
                selectFromCurrent, current ?? [], ShowUnAssignedTraceables, message)
            {
                ShowCurrentStockQuantityFigure = ShowCurrentStockQuantityFigure,
                ShowQuantityAllocatedFigure = ShowQuantityAllocatedFigure,
                ShowQuantityPickedFigure = ShowQuantityPickedFigure
            });
            return done.Task;
        }

        /// <summary>
        /// The screen hands back only the items validated on this visit, so a listed item left as it
        /// was is not among them; its list (ValidateList), with what a search hides, holds every item
        /// as it was left: those with a quantity are the choice. A screen that selects from the current
        /// items (own) changes them in place: those chosen stay in their order, and the choices stay
        /// too, unselected unless chosen; any other item taken off or set to 0 leaves the line.
        /// </summary>
        static List<TraceableItem> Chosen(IEnumerable<Task<TraceableItem>> tasks, IEnumerable<TraceableItem> shown, IEnumerable<TraceableItem> own, List<TraceableItem> choices)
        {
            var handed = tasks.Select(t => t.Result).Where(t => t != null);
            if (shown == null)
                return handed.ToList();
            var chosen = ((shown as FilterableObservableCollection<TraceableItem>)?.AllItems ?? []).Concat(shown).Concat(handed).Where(t => t.QuantitySelected > 0).ToList();
            foreach (var t in choices.Except(chosen))
                t.QuantitySelected = 0;
            return (own ?? []).Where(t => chosen.Contains(t) || choices.Contains(t)).Concat(chosen).Distinct().ToList();
        }

        private bool TakeSerials(List<TraceableItem> chosen, bool replace)
        {
            if (replace)
                TraceableItems.Clear();
            else if (StockItem?.TraceableType == TraceableType.Serial && !StockItem.AllowDuplicateNumbers)
                chosen = chosen.Where(c => TraceableItems.All(t => t.IdentificationNo != c.IdentificationNo)).ToList();
            foreach (var c in chosen)
            {
                var same = TraceableItems.FirstOrDefault(t => t.IdentificationNo == c.IdentificationNo);
                if (same == null)
                    TraceableItems.Add(c);
                else if (same != c)
                    same.QuantitySelected += c.QuantitySelected;
            }
            QuantitySelected = TraceableItemsQuantitySelected;
            NotifySerialsChanged();
            return true;
        }

        /// <summary>
        /// Asks the server, through a SerialValidationRequest, whether the serial may be used for
        /// this record; the answer comes back on the request's TaskCompletionSource.
        /// </summary>
        protected virtual Task<bool> ServerValidateSerial(TraceableItem ti)
        {
            var tcs = new TaskCompletionSource<bool>();
            WeakReferenceMessenger.Default.Send(new SerialValidationRequest
            {
                BinItemID = ValidationBinItemID,
                BinName = ValidationBinItem?.Name,
                IdentificationNo = ti.IdentificationNo,
                Quantity = ti.StockUnitQuantitySelected,
                StockItemID = StockItemID,
                TaskCompletionSource = tcs,
                AllocatedSerialValidationType = AllocatedSerialValidationType,
                AllocationIDs = AllocationIDs,
                TraceableType = StockItem.TraceableType
            });
            return tcs.Task;
        }

        protected virtual Task<bool> ServerValidateMultipleSerials(List<TraceableItem> tis)
        {
            var tcs = new TaskCompletionSource<bool>();
            WeakReferenceMessenger.Default.Send(new MultipleSerialsValidationRequest
            {
                BinItemID = ValidationBinItemID,
                BinName = ValidationBinItem?.Name,
                IdentificationNoAndQuantity = tis.ToDictionary(k => k.IdentificationNo, v => v.StockUnitQuantitySelected),
                StockItemID = StockItemID,
                TaskCompletionSource = tcs,
                AllocatedSerialValidationType = AllocatedSerialValidationType,
                AllocationIDs = AllocationIDs,
                TraceableType = StockItem.TraceableType
            });
            return tcs.Task;
        }
    }
}
