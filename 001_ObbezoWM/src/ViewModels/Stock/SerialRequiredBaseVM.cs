/*
 * Collects serial or batch numbers for one stock quantity record during picking, receipt or
 * stocktake, and hands the result back through a callback. Numbers arrive either as typed text in
 * SerialEntry or from a scan in HandleScan. In both cases the code goes through AddSerialCommand
 * into OnAddSerial, which either updates a matching entry in ListItems or creates a new
 * TraceableItem. Each item then gets a validation task, which ValidateItem or ValidateItems stores
 * in ValidationTasks under that item. OnCompleteSelection waits on every stored task, pops the
 * page and passes the tasks to Callback; OnClose passes null instead when completion never ran.
 * The constructor must run first: it copies the request arguments into the properties and creates
 * both commands.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.ComponentModel;
using Xamarin.Forms;
using Obbezo.WM.Models.Classes;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using System.Linq.Expressions;
using Obbezo.WM.Views.Stock;

using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Interfaces;
using Obbezo.WM.Models.Coordinators;

using Obbezo.WM.ViewModels.Base;

namespace Obbezo.WM.ViewModels.Stock
{
    /// <summary>
    /// Subclasses supply the list behaviour through the abstract members below. The class also
    /// handles scanner input through HandleScan, from IScanHandler.
    /// </summary>
    public abstract class SerialRequiredBaseVM : WHListWithSearchVM<TraceableItem>, IScanHandler
    {

        #region Overrides

        /// <summary>
        /// NotifySerialsChanged raises a change for this whenever the list or an item quantity
        /// changes, so a subclass can work it out from ListItems.
        /// </summary>
        public abstract bool ShowSequentialSerialHandler { get; }

        /// <summary>
        /// Passed as the second argument to both Callback and ValidateList, so the receiver knows
        /// which list mode produced the items.
        /// </summary>
        protected abstract bool ShowExistingSerials { get; }

        public abstract string ListEmptyMessage { get; }

        #endregion

        #region Abstract Methods
        /// <summary>
        /// RemoveCommand calls this before it drops the item's validation task. ValidateItems can
        /// also pass items that were never added to ListItems, so an implementation must accept an
        /// item that is not in the list.
        /// </summary>
        internal abstract void RemoveItem(TraceableItem item);
        #endregion

        #region Properties

        /// <summary>
        /// Read in LoadDataInternal to fetch the SequentialSerialHandling setting; set once in the
        /// constructor.
        /// </summary>
        IAppDataCoordinator _appDataCoordinator;
        protected IAppDataCoordinator AppDataCoordinator
        {
            get
            {
                return _appDataCoordinator;
            }
            set
            {
                if (Equals(_appDataCoordinator, value)) { return; }
                _appDataCoordinator = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set only in LoadDataInternal, and only when TraceableType is SerialNumbers; for batch
        /// numbers it keeps its default of false.
        /// </summary>
        bool _sequentialSerialHandling;
        public bool SequentialSerialHandling
        {
            get
            {
                return _sequentialSerialHandling;
            }
            private set
            {
                if (_sequentialSerialHandling == value) { return; }
                _sequentialSerialHandling = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so Contains and Split in OnAddSerial have
        /// text to work on. The setter also raises CanAddSerial, because the add button depends on
        /// this text being non-empty.
        /// </summary>
        string _serialEntry = "";
        public string SerialEntry
        {
            get { return _serialEntry; }
            set
            {
                if (string.Equals(_serialEntry, value)) { return; }
                _serialEntry = value;
                OnPropertyChanged(nameof(CanAddSerial));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set to true in OnCompleteSelection before the wait on validation starts. OnClose reads
        /// it to decide whether to report an empty result.
        /// </summary>
        bool _serialCollectionSuccess;
        private bool SerialCollectionSuccess
        {
            get { return _serialCollectionSuccess; }
            set
            {
                if (_serialCollectionSuccess == value) { return; }
                _serialCollectionSuccess = value;
                OnPropertyChanged();
            }
        }

        public override string LoadingMessage
        {
            get { return "Loading Items"; }
        }

        /// <summary>
        /// This is the required quantity from the request arguments. It is the denominator of
        /// SerialStatus and the target of FullyPopulated and CanAddSerial, so all three are raised
        /// when it changes.
        /// </summary>
        decimal _quantity;
        protected decimal Quantity
        {
            get { return _quantity; }
            set
            {
                if (decimal.Equals(_quantity, value)) { return; }
                _quantity = value;
                OnPropertyChanged(nameof(SerialStatus));
                OnPropertyChanged(nameof(FullyPopulated));
                OnPropertyChanged(nameof(CanAddSerial));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Combines a local setting with a per-stock-item flag, in LoadDataInternal. HandleScan
        /// uses it to pass the full Quantity as the add quantity for PickStock and PickByQuantity
        /// picks and for BinQuantitySelection records.
        /// </summary>
        bool _autoSetPickQuantityToRequiredQuantity;
        bool AutoSetPickQuantityToRequiredQuantity
        {
            get
            {
                return _autoSetPickQuantityToRequiredQuantity;
            }
            set
            {
                if (_autoSetPickQuantityToRequiredQuantity == value) { return; }
                _autoSetPickQuantityToRequiredQuantity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// When true during a Pick, OnAddSerial and AddSerials reject any number that is not
        /// already in ListItems instead of creating a new item for it.
        /// </summary>
        bool _showSerialList;
        protected bool ShowSerialList
        {
            get
            {
                return _showSerialList;
            }
            set
            {
                if (_showSerialList == value) { return; }
                _showSerialList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Receives the validation tasks when selection completes, or null when the page closes
        /// without completing. The bool is always ShowExistingSerials.
        /// </summary>
        Action<IEnumerable<Task<TraceableItem>>, bool> _callback;
        Action<IEnumerable<Task<TraceableItem>>, bool> Callback
        {
            get
            {
                return _callback;
            }
            set
            {
                if (Equals(_callback, value)) { return; }
                _callback = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Invoked with the whole ListItems collection in OnCompleteSelection, just before the wait
        /// on the validation tasks.
        /// </summary>
        Action<IEnumerable<TraceableItem>, bool> _validateList;
        protected Action<IEnumerable<TraceableItem>, bool> ValidateList
        {
            get
            {
                return _validateList;
            }
            set
            {
                if (Equals(_validateList, value)) { return; }
                _validateList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Checks one item at a time. When this is null, ValidateItem marks every item validated at
        /// once and stores a task that has already finished.
        /// </summary>
        Func<TraceableItem, Task<bool>> _validateItemFunction;
        Func<TraceableItem, Task<bool>> ValidateItemFunction
        {
            get
            {
                return _validateItemFunction;
            }
            set
            {
                if (Equals(_validateItemFunction, value)) { return; }
                _validateItemFunction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Checks several items in one call. It is used through ValidateItems, which AddSerials
        /// calls for a multi-line serial entry.
        /// </summary>
        Func<List<TraceableItem>, Task<bool>> _validateItemsFunction;
        Func<List<TraceableItem>, Task<bool>> ValidateItemsFunction
        {
            get
            {
                return _validateItemsFunction;
            }
            set
            {
                if (Equals(_validateItemsFunction, value)) { return; }
                _validateItemsFunction = value;
                OnPropertyChanged();
            }
        }

        SerialsRequiredArgs.Action _action;
        protected SerialsRequiredArgs.Action Action
        {
            get
            {
                return _action;
            }
            set
            {
                if (_action == value) { return; }
                _action = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Decides how an entered number is matched against existing items: Receipt matches
        /// differently from Pick and stocktake. It also decides whether CanAddSerial skips its
        /// quantity check, through IsStocktake.
        /// </summary>
        StockQuantityRecord.GoodsTypes _goodsType;
        protected StockQuantityRecord.GoodsTypes GoodsType
        {
            get
            {
                return _goodsType;
            }
            set
            {
                if (_goodsType == value) { return; }
                _goodsType = value;
                OnPropertyChanged(nameof(IsStocktake));
                OnPropertyChanged(nameof(CanAddSerial));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Used together with GoodsType in AttributeDrillDownCommand to choose the attribute page
        /// mode.
        /// </summary>
        StockQuantityRecord.FunctionTypes _functionType;
        protected StockQuantityRecord.FunctionTypes FunctionType
        {
            get
            {
                return _functionType;
            }
            set
            {
                if (_functionType == value) { return; }
                _functionType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// SerialNumbers and BatchNumber differ in several places. Only serials split a multi-line
        /// entry into separate items, and duplicates of a serial are rejected or cloned while a
        /// batch quantity is increased. Only batch items get the QuantitySelected change hook.
        /// </summary>
        TraceableType _ttype;
        public TraceableType TraceableType
        {
            get
            {
                return _ttype;
            }
            private set
            {
                if (_ttype == value) { return; }
                _ttype = value;
                OnPropertyChanged(nameof(CanAddSerial));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds one task per item, keyed by the item, and each task's result is that same item.
        /// OnCompleteSelection waits on all the values and passes them to Callback, and
        /// RemoveCommand drops an item's entry. An entry is therefore what decides whether an item
        /// is reported.
        /// </summary>
        Dictionary<TraceableItem, Task<TraceableItem>> _validationTasks = new Dictionary<TraceableItem, Task<TraceableItem>>();
        Dictionary<TraceableItem, Task<TraceableItem>> ValidationTasks
        {
            get
            {
                return _validationTasks;
            }
            set
            {
                if (Equals(_validationTasks, value)) { return; }
                _validationTasks = value;
                OnPropertyChanged(nameof(RemoveCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the line being collected for. It supplies the stock item, the default use-by date
        /// and the bin, and AssignNumbersCommand and BatchWeightEntryAction also update it.
        /// </summary>
        StockQuantityRecord _stockQuantityRecord;
        protected StockQuantityRecord StockQuantityRecord
        {
            get { return _stockQuantityRecord; }
            set
            {
                if (Equals(_stockQuantityRecord, value)) { return; }
                _stockQuantityRecord = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Loaded once in the constructor from the stock item's product group. New items start from
        /// a copy of these attributes. When there are any, GetBatchAttributes also fetches the
        /// values stored for an existing batch.
        /// </summary>
        IEnumerable<ProductGroupBatchAttribute> _productGroupBatchAttributes;
        protected IEnumerable<ProductGroupBatchAttribute> ProductGroupBatchAttributes
        {
            get { return _productGroupBatchAttributes; }
            set
            {
                if (Equals(_productGroupBatchAttributes, value)) { return; }
                _productGroupBatchAttributes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shows the selected total against the required quantity. For example, items with
        /// QuantitySelected 1 and 2 and a Quantity of 5 give "3/5".
        /// </summary>
        public string SerialStatus
        {
            get
            {
                return ListItems.Sum(c => c.QuantitySelected) + "/" + Quantity;
            }
        }

        /// <summary>
        /// Needs an exact match between the selected total and Quantity, so 5 of 5 is true while 4
        /// or 6 of 5 is false. With no visible items it is false even when Quantity is 0.
        /// </summary>
        public bool FullyPopulated
        {
            get
            {
                if (ListItems.VisibleItemsCount > 0)
                {
                    return ListItems.Sum(c => c.QuantitySelected) == Quantity;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Always true. As a result, neither the command's can-execute nor the check inside
        /// OnCompleteSelection ever blocks completion.
        /// </summary>
        public bool CanCompleteSelection
        {
            get
            {
                return true;
            }
        }

        bool IsStocktake
        {
            get
            {
                if (GoodsType == StockQuantityRecord.GoodsTypes.StockTake || GoodsType == StockQuantityRecord.GoodsTypes.StockTakeZero)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// During a stocktake adding is always allowed, even with no text; OnAddSerial then shows
        /// the empty-entry alert. A batch number only needs text. A serial also needs the selected
        /// total to be below Quantity: 4 of 5 allows one more, while 5 of 5 disables adding.
        /// </summary>
        public bool CanAddSerial
        {
            get
            {
                if (IsStocktake)
                {
                    return true;
                }
                else
                {
                    if (TraceableType == TraceableType.BatchNumber)
                    {
                        return !string.IsNullOrEmpty(SerialEntry);
                    }
                    else
                    {
                        return ListItems.Sum(c => c.QuantitySelected) < Quantity && !string.IsNullOrEmpty(SerialEntry);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Copies the request arguments into the properties, loads the product group attributes,
        /// subscribes to list changes and creates the two commands. Any exception goes to the error
        /// handler and the remaining steps are skipped.
        /// </summary>
        public SerialRequiredBaseVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IAppDataCoordinator coord, SerialsRequiredArgs args) : base(ds, repo, errorHandler)
        {
            try
            {
                

                Quantity = args.Quantity;
                Callback = args.Callback;
                StockQuantityRecord = args.StockQuantityRecord;
                ValidateList = args.ValidateList;
                ValidateItemFunction = args.ValidateItemFunction;
                ValidateItemsFunction = args.ValidateItemsFunction;
                Action = args.ActionRequired;
                GoodsType = args.GoodsType;
                FunctionType = args.FunctionType;
                TraceableType = args.TType;
                AppDataCoordinator = coord;
                // Waits on the repository query through Result before the constructor continues.
                // This needs args.StockQuantityRecord.StockItem to be set, since its
                // ProductGroupID is read.
                ProductGroupBatchAttributes = repo.QueryList<ProductGroupBatchAttribute>(c => c.ProductGroupID == args.StockQuantityRecord.StockItem.ProductGroupID, false).Result;
                // Any addition to or removal from the list refreshes the status text, CanAddSerial
                // and the other derived values through NotifySerialsChanged.
                ListItems.CollectionChanged += ListItems_CollectionChanged;

                // The command parameter is cast to bool?. HandleScan passes true to mark an
                // automatic completion, and a button passes nothing, which OnCompleteSelection
                // treats as manual.
                CompleteSelectionCommand = new RelayCommand(async (automatic) => await OnCompleteSelection((bool?)automatic), manual => CanCompleteSelection, this);

                // The command parameter is cast to decimal?. HandleScan passes 1m, Quantity or the
                // barcode quantity, and null leaves OnAddSerial to use its default of adding one.
                AddSerialCommand = new RelayCommand(async (quantity) =>
                {
                    await OnAddSerial((decimal?)quantity);
                }, barcode => CanAddSerial, this);


            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        void ListItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                NotifySerialsChanged();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Raises change notices for the values worked out from ListItems and Quantity. Subclasses
        /// may override it to raise more; the base call keeps these four up to date.
        /// </summary>
        protected virtual void NotifySerialsChanged()
        {
            try
            {
                OnPropertyChanged(nameof(SerialStatus));
                OnPropertyChanged(nameof(CanCompleteSelection));
                OnPropertyChanged(nameof(CanAddSerial));
                OnPropertyChanged(nameof(ShowSequentialSerialHandler));
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Attached only to batch items, in ValidateItem and ValidateItems. A change to
        /// QuantitySelected marks the item unvalidated and runs ValidateItem again, which replaces
        /// the item's stored task.
        /// </summary>
        protected void Item_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(TraceableItem.QuantitySelected))
                {
                    NotifySerialsChanged();

                    // The cast relies on this handler being attached only to TraceableItem
                    // instances.
                    TraceableItem serial = sender as TraceableItem;
                    serial.Validated = false;

                    ValidateItem(serial);
                }
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
            
        }

        /// <summary>
        /// Reads the display settings and returns the current ListItems unchanged. Items enter the
        /// list through OnAddSerial, AddSerials or a subclass, and on an error this returns null.
        /// </summary>
        protected override async Task<IEnumerable<TraceableItem>> LoadDataInternal()
        {
            try
            {
                if (TraceableType == TraceableType.SerialNumbers)
                {
                    bool seqSerialHandling = false;
                    // A missing setting or a value that is not a boolean leaves the flag false;
                    // for example, "True" gives true.
                    bool.TryParse((await AppDataCoordinator.GetSetting("SequentialSerialHandling"))?.Value, out seqSerialHandling);
                    SequentialSerialHandling = seqSerialHandling;
                }

                bool autoPopulateQty = false;
                // Reads this setting from the local repository, whereas the one above comes
                // through the app data coordinator.
                bool.TryParse(((await LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AutoSetPickQuantityToRequiredQuantity"))?.Value), out autoPopulateQty);
                AutoSetPickQuantityToRequiredQuantity = autoPopulateQty;

                // The stock item flag can only switch the behaviour on; when the flag is false,
                // the global setting read above stands.
                if (StockQuantityRecord.StockItem?.AutoSetPickQuantityToReqQty ?? false)
                {
                    AutoSetPickQuantityToRequiredQuantity = StockQuantityRecord.StockItem?.AutoSetPickQuantityToReqQty ?? false;
                }
                
                return ListItems;
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return null;
            }
        }

        #region Commands

        /// <summary>
        /// Each get returns a new command. It turns off assigning of unassigned traceables while
        /// the record's AssignSerials prompt runs. On success it sends every assigned number with
        /// its stock-unit quantity to the data service, rereads the settings and refreshes the
        /// list, and it then puts the flag back.
        /// </summary>
        public ICommand AssignNumbersCommand
        {
            get
            {
                return new Command<TraceableItem>(
                    async TraceableItem => {
                        try
                        {
                            bool containsUnAssignedBefore = StockQuantityRecord.AllowAssigningOfUnAssignedTraceables;
                            StockQuantityRecord.AllowAssigningOfUnAssignedTraceables = false;

                            if (await StockQuantityRecord.AssignSerials("Enter Numbers"))
                            {
                                AssignTraceableNumberRequest request = new AssignTraceableNumberRequest();

                                TraceableNumbers tn = new TraceableNumbers();
                                tn.BinItemID = StockQuantityRecord.ValidationBinItemID;
                                tn.StockItemID = StockQuantityRecord.StockItemID;
                                
                                // Entries whose number is still the "Unassigned" text are left out
                                // of the request.
                                foreach (TraceableItem ti in StockQuantityRecord.TraceableItems.Where(w => w.IdentificationNo != "Unassigned"))
                                {
                                    tn.IdentificationNos.Add(new TraceableNumber() { IdentificationNo = ti.IdentificationNo, Quantity = ti.StockUnitQuantitySelected });
                                }

                                request.TraceableNumbers.Add(tn);

                                request.AllocationIDs = StockQuantityRecord.AllocationIDs;

                                // This is an exact type check, so a type derived from PickListItem
                                // adds no ForeignID or pick type.
                                if (StockQuantityRecord.GetType() == typeof(PickListItem))
                                {
                                    request.ForeignID = ((PickListItem)StockQuantityRecord).ForeignID;
                                    request.PickTypeEnum = ((PickListItem)StockQuantityRecord).PickType;
                                }

                                await DataService.AssignTraceableNumber(request);
                                // LoadDataInternal only rereads the settings here; the list itself
                                // is reloaded by RefreshCommand.
                                await LoadDataInternal();

                                RefreshCommand.Execute(null);
                                var test = ListItems.Count;
                            }

                            StockQuantityRecord.AllowAssigningOfUnAssignedTraceables = containsUnAssignedBefore;
                        }
                        catch (Exception ex)
                        {
                            AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                        }
                    }
                );
            }
        }

        /// <summary>
        /// The attribute page opens in PickAdjust mode only for a Pick whose function type is none
        /// of transfer, the two manual picks or the two carousel picks. Every other case opens it
        /// in ExpiryDate mode.
        /// </summary>
        public ICommand AttributeDrillDownCommand
        {
            get
            {
                return new Command<TraceableItem>(
                    async TraceableItem => {
                        try
                        {
                            StockAttributeList page = null;

                            // For example, a Pick with FunctionType TransferItems fails this test
                            // and gets the ExpiryDate page.
                            if (this.GoodsType == StockQuantityRecord.GoodsTypes.Pick &&
                                this.FunctionType != StockQuantityRecord.FunctionTypes.TransferItems &&
                                this.FunctionType != StockQuantityRecord.FunctionTypes.ManualPick &&
                                this.FunctionType != StockQuantityRecord.FunctionTypes.ManualPick2 &&
                                this.FunctionType != StockQuantityRecord.FunctionTypes.PickCarousel &&
                                this.FunctionType != StockQuantityRecord.FunctionTypes.PickCarousel2
                                )
                            {
                                page = new StockAttributeList(TraceableItem, StockAttributeMode.PickAdjust);
                            }
                            else
                            {
                                page = new StockAttributeList(TraceableItem, StockAttributeMode.ExpiryDate);
                            }

                            await PushAsync(page);
                        }
                        catch (Exception ex)
                        {
                            AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                        }
                    }
                );
            }
        }

        /// <summary>
        /// Opens a quantity page that starts from the item's current BatchWeight. The weight that
        /// is entered is passed to BatchWeightEntryAction.
        /// </summary>
        public ICommand BatchWeightEntry
        {
            get
            {
                return new Command<TraceableItem>(
                    async TraceableItem => {
                        try
                        {
                            await PushAsync(new EnterQuantity(TraceableItem.IdentificationNo, TraceableItem.BatchWeight, weight =>
                            {
                                BatchWeightEntryAction(TraceableItem, weight);

                            }, PageTitle: "Batch Weight", IsShowWeightIcon: true));

                        }
                        catch (Exception ex)
                        {
                            AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                        }
                    }
                );
            }
        }

        /// <summary>
        /// Turns an entered batch weight into a selected quantity using the batch's weight per
        /// unit. When the item has no ID yet, it first finds the ID by matching the number among
        /// the items in the record's bin. Being async void, it must catch its own exceptions, which
        /// it passes to the error handler.
        /// </summary>
        async void BatchWeightEntryAction(TraceableItem oTraceableItem, decimal Weight)
        {
            try
            {
                if (oTraceableItem.TraceableItemID == 0)
                {
                    // The list is empty, so no items are excluded from the lookup.
                    List<long> exclude = new List<long>();

                    // Without a validation bin, the lookup runs with an empty bin name.
                    string binID = "";
                    if (StockQuantityRecord.ValidationBinItem != null)
                    {
                        binID = StockQuantityRecord.ValidationBinItem.Name;
                    }

                    var test = await DataService.GetTraceableItems(binID, oTraceableItem.StockItem.StockItemID, exclude);

                    if (test.FirstOrDefault() != null)
                    {
                        // The comparison ignores case and surrounding spaces, so " ab1 " matches
                        // "AB1".
                        TraceableItem selectedBatch = test.Where(w => w.IdentificationNo.ToUpper().Trim() == oTraceableItem.IdentificationNo.ToUpper().Trim()).FirstOrDefault();

                        if (selectedBatch != null)
                        {
                            oTraceableItem.TraceableItemID = selectedBatch.TraceableItemID;
                        }
                    }
                }

                if (oTraceableItem.TraceableItemID != 0)
                {
                    IEnumerable<ObbezoWABTraceableItem> results = await DataService.GetObbezoWABTraceableItem(oTraceableItem.TraceableItemID);

                    if (results.FirstOrDefault() != null)
                    {
                        if (results.First().WeightPerUnit != 0)
                        {
                            // The quantities are changed on the main thread. The record's total
                            // swaps the old item quantity for the new one. For example, a record
                            // total of 8 with the item at 3, a weight of 12.5 and 2.5 per unit
                            // gives 5, so the total becomes 8 - 3 + 5 = 10.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                oTraceableItem.StockQuantityRecord.QuantitySelected = oTraceableItem.StockQuantityRecord.QuantitySelected - oTraceableItem.QuantitySelected;

                                oTraceableItem.QuantitySelected = Weight / results.First().WeightPerUnit;
                                // The result is rounded to five decimals, so 10 divided by 3 gives
                                // 3.33333.
                                oTraceableItem.QuantitySelected = Decimal.Round(oTraceableItem.QuantitySelected, 5);

                                oTraceableItem.StockQuantityRecord.QuantitySelected = oTraceableItem.StockQuantityRecord.QuantitySelected + oTraceableItem.QuantitySelected;
                                oTraceableItem.StockQuantityRecord.NotifySerialsChanged();
                            });
                        }
                        else
                        {
                            RequestAlert("Batch Weight Entry", "This batch has no original weight or quantity stored", "Ok", WMSoundPlayer.Sounds.Warning);
                        }
                    }

                    // The weight is stored even when the per-unit weight is zero or no record came
                    // back, so the page shows what was typed.
                    oTraceableItem.BatchWeight = Weight;
                }
                else
                {
                    RequestAlert("Batch Weight Entry", "This batch has no original weight or quantity stored", "Ok", WMSoundPlayer.Sounds.Warning);
                }
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }

        }

        /// <summary>
        /// Tapping a row does nothing; items are changed only through the explicit commands.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Command(() => { });
            }
        }

        Command _addSerialCommand;
        public Command AddSerialCommand
        {
            get
            {
                return _addSerialCommand;
            }
            private set
            {
                if (Equals(_addSerialCommand, value)) { return; }
                _addSerialCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Adds the text in SerialEntry. A multi-line serial entry goes to AddSerials. Otherwise a
        /// matching item is found and updated, or a new item is created, added and validated; its
        /// stored attributes are then fetched and, when enabled, a batch weight is asked for. The
        /// entry is cleared at the end.
        /// </summary>
        protected async Task OnAddSerial(decimal? quantity = null)
        {
            try
            {
                string[] results = null;
                // Lines are split on CRLF when present, otherwise on CR, and empty lines are
                // dropped. For example, "A1\r\nA2\r\n" gives two entries.
                if (SerialEntry.Contains("\r\n"))
                {
                    results = SerialEntry.Split(new string[1] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries); // Android
                }
                else
                {
                    results = SerialEntry.Split(new string[1] { "\r" }, StringSplitOptions.RemoveEmptyEntries); //IOS
                }

                // Only a serial entry with more than one line goes through AddSerials. In every
                // other case, a batch entry or a single line, the whole SerialEntry text is used
                // as the number below.
                if (TraceableType == TraceableType.SerialNumbers && results.Count() > 1)
                {
                    await AddSerials(results);
                }
                else
                {
                    //Check the serial doesn't already exist in the list for receipt and return
                    TraceableItem tracabletemp = null;
                    // On a Receipt, a number matches only an item with that identification number
                    // and no alternate reference. On a Pick or stocktake, a number matches either
                    // field. Other goods types never match, so the number is always treated as
                    // new.
                    if (GoodsType == StockQuantityRecord.GoodsTypes.Receipt)
                    {
                        tracabletemp = ListItems.FirstOrDefault(c => c.IdentificationNo == SerialEntry && string.IsNullOrEmpty(c.AlternateReference));
                    }

                    if (GoodsType == StockQuantityRecord.GoodsTypes.Pick || GoodsType == StockQuantityRecord.GoodsTypes.StockTake || GoodsType == StockQuantityRecord.GoodsTypes.StockTakeZero)
                    {
                        tracabletemp = ListItems.FirstOrDefault(c => c.IdentificationNo == SerialEntry || c.AlternateReference == SerialEntry);
                    }

                    // This check runs after the lookup; a blank entry shows the alert for its type
                    // and leaves SerialEntry as it is.
                    if (string.IsNullOrWhiteSpace(SerialEntry))
                    {
                        if (TraceableType == TraceableType.SerialNumbers)
                        {
                            this.RequestAlert("No Serial Number Entered", "No serial number has been entered for this item, please enter one to continue", "Ok", WMSoundPlayer.Sounds.Warning);
                        }
                        else if (TraceableType == TraceableType.BatchNumber)
                        {
                            this.RequestAlert("No Batch Number Entered", "No batch number has been entered for this item, please enter one to continue", "Ok", WMSoundPlayer.Sounds.Warning);
                        }

                        return;
                    }


                    if (tracabletemp != null)
                    {
                        SetSelectedItem(tracabletemp);

                        // For a batch, a given quantity replaces the selected amount, and without
                        // one the amount goes up by one; for example, 3 becomes 4. Both paths
                        // clear Validated, and the QuantitySelected hook then validates the item
                        // again.
                        if (TraceableType == TraceableType.BatchNumber)
                        {
                            tracabletemp.Validated = false;
                            if (quantity.HasValue)
                            {
                                tracabletemp.QuantitySelected = (decimal)quantity;
                            }
                            else
                            {
                                tracabletemp.QuantitySelected += 1;
                            }
                        }
                        else
                        {
                            //If 0 for serial that means it busted making, so rebuild and try again
                            if (tracabletemp.QuantitySelected == 0)
                            {
                                // Clearing Validated first makes the ValidateItem call triggered
                                // by this change run the check again.
                                tracabletemp.Validated = false;
                                tracabletemp.QuantitySelected = 1;
                            }
                            else
                            {
                                //If duplicates are allowed, then we allow the serial to act like a batch and multiple selections allowed
                                //But each one being a 1 qty
                                if (tracabletemp.QuantitySelected > 0 && tracabletemp.StockItem.AllowDuplicateNumbers)
                                {
                                    // When duplicates are allowed, a repeated serial becomes
                                    // another item with a quantity of one. The record is switched
                                    // to selecting from the current list and flagged as a
                                    // stocktake.
                                    TraceableItem newSerial = new TraceableItem()
                                    {
                                        IdentificationNo = SerialEntry,
                                        QuantitySelected = 1,
                                        TraceableTypeEnum = TraceableType,
                                        StockQuantityRecord = StockQuantityRecord,
                                        ShowAttributesOverride = false,
                                        IsQuantitiesAndDatesPopulated = false,
                                        UseByDate = StockQuantityRecord.DefaultUseByDate != DateTime.MinValue ? StockQuantityRecord.DefaultUseByDate : SerialsCoordinator.SetUseByShelfLife(StockQuantityRecord.StockItem)
                                    };
                                    newSerial.StockQuantityRecord.SelectFromCurrentItemsList = true;
                                    StockQuantityRecord.IsStocktake = true;

                                    ListItems.Add(newSerial);
                                    // The item is added to ListItems before validation starts, so
                                    // a failed check can remove it through RemoveCommand.
                                    ValidateItem(newSerial);

                                    // Stored attributes and dates for the number are fetched only
                                    // after the item is in the list, and they overwrite the
                                    // defaults set above.
                                    await GetBatchAttributes(newSerial);

                                    if (newSerial.StockQuantityRecord.StockItem.IsBatchWeightsEnabled)
                                    {
                                        await PushAsync(new EnterQuantity(newSerial.IdentificationNo, newSerial.BatchWeight,weight =>
                                        {
                                            BatchWeightEntryAction(newSerial,weight);

                                        }, PageTitle: "Batch Weight", IsShowWeightIcon: true));
                                    }
                                }
                                else
                                {
                                    // A repeated serial that has a quantity and no duplicate
                                    // allowance is refused, and the list is left unchanged.
                                    this.RequestAlert("Invalid Selection", "This serial number has already been selected in this window - please check your items.", "OK", WMSoundPlayer.Sounds.Error);
                                }
                            }
                        }
                    }
                    else
                    {
                        TraceableItem newSerial = null;

                        if (GoodsType == StockQuantityRecord.GoodsTypes.Receipt)
                        {
                            // A receipt uses the receive line's own batch attribute values when it
                            // has them, otherwise the product group attributes. New items get a
                            // use-by date from the record default, or from the shelf life when
                            // that default is unset.
                            if (StockQuantityRecord is ReceiveListItem && ((ReceiveListItem)StockQuantityRecord).TraceItemBatchAttributes != null)
                            {
                                newSerial = new TraceableItem(((ReceiveListItem)StockQuantityRecord).TraceItemBatchAttributes)
                                {
                                    IdentificationNo = SerialEntry,
                                    QuantitySelected = 1,
                                    TraceableTypeEnum = TraceableType,
                                    StockQuantityRecord = StockQuantityRecord,
                                    ShowAttributesOverride = true,
                                    IsQuantitiesAndDatesPopulated = false,
                                    UseByDate = StockQuantityRecord.DefaultUseByDate != DateTime.MinValue ? StockQuantityRecord.DefaultUseByDate : SerialsCoordinator.SetUseByShelfLife(StockQuantityRecord.StockItem)
                                };
                            }
                            else
                            {
                                newSerial = new TraceableItem(ProductGroupBatchAttributes.ToList())
                                {
                                    IdentificationNo = SerialEntry,
                                    QuantitySelected = 1,
                                    TraceableTypeEnum = TraceableType,
                                    StockQuantityRecord = StockQuantityRecord,
                                    ShowAttributesOverride = true,
                                    IsQuantitiesAndDatesPopulated = false,
                                    UseByDate = StockQuantityRecord.DefaultUseByDate != DateTime.MinValue ? StockQuantityRecord.DefaultUseByDate : SerialsCoordinator.SetUseByShelfLife(StockQuantityRecord.StockItem)
                                };
                            }

                            ListItems.Add(newSerial);
                            ValidateItem(newSerial);
                        }
                        else if (ShowSerialList && GoodsType == StockQuantityRecord.GoodsTypes.Pick)
                        {
                            // This is the only branch that leaves newSerial null, so nothing below
                            // runs for a refused pick.
                            this.RequestAlert("Invalid Selection", "This serial number does not exist in the list of items to select.", "OK", WMSoundPlayer.Sounds.Error);
                        }
                        else
                        {
                            // Every other goods type creates the number as given, with the product
                            // group attributes.
                            newSerial = new TraceableItem(ProductGroupBatchAttributes.ToList())
                            {
                                IdentificationNo = SerialEntry,
                                QuantitySelected = 1,
                                TraceableTypeEnum = TraceableType,
                                StockQuantityRecord = StockQuantityRecord,
                                ShowAttributesOverride = true,
                                IsQuantitiesAndDatesPopulated = false,
                                UseByDate = StockQuantityRecord.DefaultUseByDate != DateTime.MinValue ? StockQuantityRecord.DefaultUseByDate : SerialsCoordinator.SetUseByShelfLife(StockQuantityRecord.StockItem)
                            };

                            ListItems.Add(newSerial);
                            ValidateItem(newSerial);
                        }

                        if (newSerial != null)
                        {
                            await GetBatchAttributes(newSerial);

                            if (newSerial.StockQuantityRecord.StockItem.IsBatchWeightsEnabled)
                            {
                                await PushAsync(new EnterQuantity(newSerial.IdentificationNo, newSerial.BatchWeight, weight =>
                                {
                                    BatchWeightEntryAction(newSerial, weight);

                                }, PageTitle: "Batch Weight", IsShowWeightIcon: true));
                            }
                        }
                    }

                }

                // The entry is cleared after every non-blank path, including refusals, so the next
                // scan starts from empty text.
                SerialEntry = "";
                // The list may have gained an item, so the empty-list state is raised again.
                OnPropertyChanged(nameof(IsListEmpty));
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Works in two passes over the scanned lines. The first pass revives existing matches
        /// whose quantity has dropped to zero and collects the unknown numbers. The second pass
        /// creates items for those numbers, validates them together, and adds only the items that
        /// passed to ListItems.
        /// </summary>
        async Task AddSerials(string[] results)
        {
            try
            {
                // Declared outside the loop. Receipt, Pick and stocktake reassign it on every
                // line; any other goods type never sets it, so every line is treated as new.
                TraceableItem tracabletemp = null;
                List<string> ItemsToAdd = new List<string>();

                foreach (string barcodeScanned in results)
                {
                    //Check the serial doesn't already exist in the list for receipt and return
                    if (GoodsType == StockQuantityRecord.GoodsTypes.Receipt)
                    {
                        tracabletemp = ListItems.FirstOrDefault(c => c.IdentificationNo == barcodeScanned && string.IsNullOrEmpty(c.AlternateReference));
                    }

                    if (GoodsType == StockQuantityRecord.GoodsTypes.Pick || GoodsType == StockQuantityRecord.GoodsTypes.StockTake || GoodsType == StockQuantityRecord.GoodsTypes.StockTakeZero)
                    {
                        tracabletemp = ListItems.FirstOrDefault(c => c.IdentificationNo == barcodeScanned || c.AlternateReference == barcodeScanned);
                    }
                    
                    if (tracabletemp != null)
                    {
                        SetSelectedItem(tracabletemp);

                        //If 0 for serial that means it busted making, so rebuild and try again
                        if (tracabletemp.QuantitySelected == 0)
                        {
                            tracabletemp.Validated = false;
                            tracabletemp.QuantitySelected = 1;
                        }
                    }
                    else
                    {
                        ItemsToAdd.Add(barcodeScanned);
                    }
                }

                if (ItemsToAdd.Count > 0)
                {
                    List<TraceableItem> newSerialsAdded = new List<TraceableItem>();

                    foreach (string item in ItemsToAdd)
                    {
                        TraceableItem newSerial = null;

                        if (GoodsType == StockQuantityRecord.GoodsTypes.Receipt)
                        {
                            if (StockQuantityRecord is ReceiveListItem && ((ReceiveListItem)StockQuantityRecord).TraceItemBatchAttributes != null)
                            {

                                newSerial = new TraceableItem(((ReceiveListItem)StockQuantityRecord).TraceItemBatchAttributes)
                                {
                                    IdentificationNo = item,
                                    QuantitySelected = 1,
                                    TraceableTypeEnum = TraceableType,
                                    StockQuantityRecord = StockQuantityRecord,
                                    ShowAttributesOverride = true,
                                    IsQuantitiesAndDatesPopulated = false,
                                    UseByDate = StockQuantityRecord.DefaultUseByDate != DateTime.MinValue ? StockQuantityRecord.DefaultUseByDate : SerialsCoordinator.SetUseByShelfLife(StockQuantityRecord.StockItem)
                                };
                            }
                            else
                            {
                                newSerial = new TraceableItem(ProductGroupBatchAttributes.ToList())
                                {
                                    IdentificationNo = item,
                                    QuantitySelected = 1,
                                    TraceableTypeEnum = TraceableType,
                                    StockQuantityRecord = StockQuantityRecord,
                                    ShowAttributesOverride = true,
                                    IsQuantitiesAndDatesPopulated = false,
                                    UseByDate = StockQuantityRecord.DefaultUseByDate != DateTime.MinValue ? StockQuantityRecord.DefaultUseByDate : SerialsCoordinator.SetUseByShelfLife(StockQuantityRecord.StockItem)
                                };
                            }

                            newSerialsAdded.Add(newSerial);
                        }
                        else if (ShowSerialList && GoodsType == StockQuantityRecord.GoodsTypes.Pick)
                        {
                            this.RequestAlert("Invalid Selection", $"Serial number '{item}' does not exist in the list of items to select.", "OK", WMSoundPlayer.Sounds.Error);
                        }
                        else
                        {
                            // Unlike the matching branch in OnAddSerial, these items start with no
                            // product group attributes and with ShowAttributesOverride off.
                            newSerial = new TraceableItem()
                            {
                                IdentificationNo = item,
                                QuantitySelected = 1,
                                TraceableTypeEnum = TraceableType,
                                StockQuantityRecord = StockQuantityRecord,
                                ShowAttributesOverride = false,
                                IsQuantitiesAndDatesPopulated = false,
                                UseByDate = StockQuantityRecord.DefaultUseByDate != DateTime.MinValue ? StockQuantityRecord.DefaultUseByDate : SerialsCoordinator.SetUseByShelfLife(StockQuantityRecord.StockItem)
                            };

                            newSerialsAdded.Add(newSerial);
                        }
                    }

                    // Validation runs before anything is added to the list, so a batch that fails
                    // the check never appears in ListItems.
                    await ValidateItems(newSerialsAdded);

                    // Attributes and the weight page are handled one item at a time, in the order
                    // the lines were scanned.
                    foreach (TraceableItem newSerial in newSerialsAdded.Where(w => w.Validated))
                    {
                        ListItems.Add(newSerial);

                        await GetBatchAttributes(newSerial);

                        if (newSerial.StockItem.IsBatchWeightsEnabled)
                        {
                            await PushAsync(new EnterQuantity(newSerial.IdentificationNo, newSerial.BatchWeight, weight =>
                            {
                                BatchWeightEntryAction(newSerial, weight);

                            }, PageTitle: "Batch Weight", IsShowWeightIcon: true));
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Starts or reuses a validation task for one item and stores it, replacing any earlier
        /// task for that item. On failure, an item selected beyond its stock is cut back to
        /// QuantityInStock and stays unvalidated; for example, 7 with 4 in stock becomes 4. Any
        /// other failure removes the item through RemoveCommand.
        /// </summary>
        protected void ValidateItem(TraceableItem match)
        {
            try
            {
                Task<TraceableItem> task;

                if (!match.Validated && ValidateItemFunction != null)
                {
                    // The continuation runs on the caller's (UI) thread, as it changes
                    // QuantitySelected, Validated and, through RemoveCommand, ListItems.
                    task = ValidateItemFunction(match).ContinueWith(c =>
                    {
                        if (!c.Result)
                        {
                            if (match.QuantitySelected > match.QuantityInStock)
                            {
                                match.QuantitySelected = match.QuantityInStock;
                                match.Validated = c.Result;
                            }
                            else
                            {
                                RemoveCommand.Execute(match);
                            }
                        }
                        else
                        {
                            match.Validated = c.Result;
                        }

                        return match;
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    // An item that is already validated, or any item when no check is set, is
                    // accepted at once with a task that has already finished.
                    match.Validated = true;
                    task = Task.FromResult(match);
                }

                if (ValidationTasks.ContainsKey(match))
                {
                    ValidationTasks[match] = task;
                }
                else
                {
                    ValidationTasks.Add(match, task);
                }

                // Removing the handler before adding it keeps one subscription per item, even when
                // the same item is validated many times.
                if (TraceableType == TraceableType.BatchNumber)
                {
                    match.PropertyChanged -= Item_PropertyChanged;
                    match.PropertyChanged += Item_PropertyChanged;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Does nothing unless the product group has batch attributes. Otherwise it loads the
        /// stored attribute values for this stock item and number, and takes the use-by, sell-by
        /// and receipt dates from the first row returned.
        /// </summary>
        private async Task GetBatchAttributes(TraceableItem MatchTraceableItem)
        {
            try
            {
                if (ProductGroupBatchAttributes.Count() > 0)
                {
                    IEnumerable<TraceItemBatchAttribute> result = await DataService.GetTraceItemBatchAttributes(StockQuantityRecord.StockItem.StockItemID, MatchTraceableItem.IdentificationNo);
                    if (result != null && result.Count() > 0)
                    {
                        MatchTraceableItem.TraceItemBatchAttributes = new ObservableCollection<TraceItemBatchAttribute>(result);

                        MatchTraceableItem.UseByDate = result.First().TraceableItemUseByDate;
                        MatchTraceableItem.SellByDate = result.First().TraceableItemSellByDate;
                        MatchTraceableItem.ReceiptDate = result.First().TraceableItemReceiptDate;
                    }
                }
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Validates a whole set of new items in one call, and the result applies to all of them: a
        /// single false removes every item. Each item that passes is marked validated and gets a
        /// finished task in ValidationTasks, and batch items get the quantity hook.
        /// </summary>
        protected async Task ValidateItems(List<TraceableItem> matches)
        {
            try
            {
                // Whether the check runs depends on any item being unvalidated while
                // ValidateItemFunction is set; the call itself goes to ValidateItemsFunction.
                if (matches.Any(a => !a.Validated) && ValidateItemFunction != null)
                {
                    await ValidateItemsFunction(matches).ContinueWith(c =>
                    {
                        // When the batch check fails, every item is passed to RemoveCommand, even
                        // though none of them has been added to ListItems yet. Any task entry set
                        // for an item is removed by RemoveCommand, so it is not returned.
                        if (!c.Result)
                        {
                            foreach (TraceableItem match in matches)
                            {
                                if (ValidationTasks.ContainsKey(match))
                                {
                                    // Each item gets an entry before RemoveCommand runs, and
                                    // RemoveCommand then deletes that entry.
                                    ValidationTasks[match] = Task.FromResult(match);
                                }
                                else
                                {
                                    ValidationTasks.Add(match, Task.FromResult(match));
                                }
                                RemoveCommand.Execute(match);
                            }
                        }
                        else
                        {
                            foreach (TraceableItem match in matches)
                            {
                                match.Validated = c.Result;
                                ValidationTasks.Add(match, Task.FromResult(match));
                            }
                        }
                    });
                }
                else
                {
                    // With nothing to check, every item is accepted and stored with a finished
                    // task.
                    foreach (TraceableItem match in matches)
                    {
                        match.Validated = true;
                        ValidationTasks.Add(match, Task.FromResult(match));
                    }
                }

                foreach (TraceableItem match in matches)
                {
                    if (TraceableType == TraceableType.BatchNumber)
                    {
                        match.PropertyChanged -= Item_PropertyChanged;
                        match.PropertyChanged += Item_PropertyChanged;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// When the page closes without a completed selection, Callback receives null so the caller
        /// can tell that nothing was collected.
        /// </summary>
        public void OnClose()
        {
            try
            {
                if (!SerialCollectionSuccess)
                {
                    Callback?.Invoke(null, ShowExistingSerials);
                }
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        Command _completeSelection;
        public Command CompleteSelectionCommand
        {
            get { return _completeSelection; }
            private set
            {
                if (Equals(_completeSelection, value)) { return; }
                _completeSelection = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Refuses to finish while an item lacks compulsory attributes. It then drops the tasks of
        /// zero-quantity items, runs ValidateList and waits on every remaining validation task. A
        /// manual completion always closes; an automatic one from a scan closes only when the list
        /// is fully populated. Closing pops the page and passes the tasks to Callback.
        /// </summary>
        async Task OnCompleteSelection(bool? automatic)
        {
            try
            {

                if (CanCompleteSelection)
                {
                    if (ListItems.Any(a => !a.AllCompulsoryAttributesHaveValues))
                    {
                        this.RequestAlert("Attributes", "Not all compulsory attributes have been entered.", "OK", WMSoundPlayer.Sounds.Attention);
                        return;
                    }

                    // Items with a zero quantity stay in the list, but without a task they are
                    // left out of what Callback receives.
                    foreach (TraceableItem serial in ListItems.Where(w => w.QuantitySelected == 0).ToList())
                    {
                        ValidationTasks.Remove(serial);
                    }

                    ValidateList?.Invoke(ListItems, ShowExistingSerials);

                    // This is set before the wait, so a close that happens while validation is
                    // running does not also send null to Callback.
                    SerialCollectionSuccess = true;
                    // The completion source is set in finally, so the await below ends even when a
                    // validation task throws.
                    var tcs = new TaskCompletionSource<bool>();
                    await LoadAction(() =>
                    {
                        try
                        {
                            var tasks = ValidationTasks.Values.ToArray();
                            // Blocks until every stored validation task has finished, including
                            // tasks whose continuations change items.
                            Task.WaitAll(tasks);
                        }
                        catch
                        {
                            throw;
                        }
                        finally
                        {
                            tcs.TrySetResult(true);
                        }

                        return Task.Delay(0);
                    }, "Validating Serials",null);

                    await tcs.Task;

                    // A null or false parameter counts as manual. For example, an automatic call
                    // with 4 of 5 selected waits here without closing, so more scans can follow.
                    if (!(automatic == true) || FullyPopulated)
                    {
                        await PopAsync();
                        Callback?.Invoke(ValidationTasks.Values, ShowExistingSerials);
                    }

                }
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Each get returns a new command. The subclass's RemoveItem runs first, and the item's
        /// validation task is then dropped so the item is no longer reported.
        /// </summary>
        public Command RemoveCommand
        {
            get
            {
                return new Command<TraceableItem>((item) =>
                {
                    try
                    {
                        RemoveItem(item);

                        if (item != null && ValidationTasks != null && ValidationTasks.ContainsKey(item))
                        {
                            ValidationTasks.Remove(item);
                        }
                    }
                    catch(Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    }
                });
            }
        }
        #endregion

        #region IScanHandler
        /// <summary>
        /// Turns a scan into an entry. Location and stock item barcodes are refused with a message.
        /// A complex barcode that carries a batch or serial number is added with a quantity chosen
        /// from the settings and the barcode. Any other value is used as the number, and a serial
        /// list that is now full is completed automatically.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {

                    // The exception goes to the catch below, so the message reaches the error
                    // handler and the scan adds nothing.
                    case BarcodeType.Location:
                        throw new DontLogWithAppCenterException("You have scanned a Location barcode, please re-scan the batch/serial number of the last item.");

                    case BarcodeType.StockItem:
                        throw new DontLogWithAppCenterException("You have scanned a Stock Item barcode, please re-scan the batch/serial number of the last item.");

                    case BarcodeType.Complex:
                        if (!string.IsNullOrEmpty(barcode.BarCodeBatchSerialNumber))
                        {
                            SerialEntry = barcode.BarCodeBatchSerialNumber;

                            // The stock item can force a quantity of one, whatever the barcode
                            // says.
                            if (StockQuantityRecord?.StockItem?.IgnoreQtyForComplexBarcode == true)
                            {
                                AddSerialCommand.Execute(1m);
                            }
                            else if (StockQuantityRecord is PickListItem)
                            {
                                var pickType = ((PickListItem)StockQuantityRecord).PickType;

                                // On a pick with auto quantity, PickStock and PickByQuantity take
                                // the whole required Quantity. Other pick types use the barcode
                                // quantity when present, and otherwise null, which adds one.
                                if (AutoSetPickQuantityToRequiredQuantity)
                                {
                                    if (pickType == PickListItem.PickTypeEnum.PickStock || pickType == PickListItem.PickTypeEnum.PickByQuantity)
                                    {
                                        AddSerialCommand.Execute(Quantity);
                                    }
                                    else
                                    {
                                        if (barcode.HasQuantityIdentifierInBarcode)
                                        {
                                            AddSerialCommand.Execute(barcode.BarCodeQuantity);
                                        }
                                        else
                                        {
                                            AddSerialCommand.Execute(null);
                                        }
                                    }
                                }
                                else if (barcode.HasQuantityIdentifierInBarcode)
                                {
                                    AddSerialCommand.Execute(barcode.BarCodeQuantity);
                                }
                                else
                                {
                                    AddSerialCommand.Execute(null);
                                }
                            }
                            else if (barcode.HasQuantityIdentifierInBarcode)
                            {
                                AddSerialCommand.Execute(barcode.BarCodeQuantity);
                            }
                            else
                            {
                                AddSerialCommand.Execute(null);
                            }


                            // Only serials complete automatically; batch lists are finished by
                            // hand, because a batch quantity can keep changing.
                            if (TraceableType != TraceableType.BatchNumber && FullyPopulated)
                            {
                                CompleteSelectionCommand.Execute(true);
                            }

                            //if barcode has a use by date/sell by date we set it on the new line
                            //if one has been added
                            if (ListItems.Count > 0 && ListItems[ListItems.Count - 1].IdentificationNo == barcode.BarCodeBatchSerialNumber)
                            {
                                if (barcode.BarCodeUseByDate != DateTime.MinValue)
                                {
                                    ListItems[ListItems.Count - 1].UseByDate = barcode.BarCodeUseByDate;
                                }

                                if (barcode.BarCodeSellByDate != DateTime.MinValue)
                                {
                                    ListItems[ListItems.Count - 1].SellByDate = barcode.BarCodeSellByDate;
                                }
                            }


                            WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);

                            return;
                        }
                        else
                        {
                            // A complex barcode without a batch or serial number is refused if its
                            // stock code matches a stock item barcode in the local store.
                            // Otherwise the full scanned text becomes the value and is handled
                            // like any other barcode.
                            if (!string.IsNullOrEmpty(barcode.BarCodeStockCode))
                            {
                                //Just make sure
                                var searchResults = (await LocalRepo.QueryList<StockItem>()).Where(c => c.ItemCode == barcode.BarCodeStockCode && c.BarcodeType == BarcodeType.StockItem).ToList();

                                if (searchResults.Count > 0)
                                {
                                    throw new Exception("You have scanned stock item " + barcode.BarCodeStockCode + " barcode instead of a batch/serial number.");
                                }
                            }
                            barcode.Value = barcode.FullScannedBarcode;
                        }
                        break;
                }

                // Every non-complex barcode, and a complex one with no number, comes here with its
                // value as the entry.
                SerialEntry = barcode.Value;
                // Like the complex case, PickStock and PickByQuantity take the full Quantity when
                // auto quantity is on. This check is an exact type match, unlike the is test used
                // above.
                if (StockQuantityRecord.GetType() == typeof(PickListItem))
                {
                    var pickType = ((PickListItem)StockQuantityRecord).PickType;

                    if (AutoSetPickQuantityToRequiredQuantity)
                    {
                        if (pickType == PickListItem.PickTypeEnum.PickStock || pickType == PickListItem.PickTypeEnum.PickByQuantity)
                        {
                            AddSerialCommand.Execute(Quantity);
                        }
                        else
                        {
                            AddSerialCommand.Execute(null);
                        }
                    }
                    else
                    {
                        AddSerialCommand.Execute(null);
                    }
                }
                else if (AutoSetPickQuantityToRequiredQuantity && StockQuantityRecord.GetType() == typeof(BinQuantitySelection))
                {
                    AddSerialCommand.Execute(Quantity);
                }
                else
                {
                    AddSerialCommand.Execute(null);
                }


                // Same automatic completion rule as for complex barcodes: serials only, and only
                // once the selected total equals Quantity.
                if (TraceableType != TraceableType.BatchNumber && FullyPopulated)
                {
                    CompleteSelectionCommand.Execute(true);
                }

                WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);

            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #endregion






    }
}
