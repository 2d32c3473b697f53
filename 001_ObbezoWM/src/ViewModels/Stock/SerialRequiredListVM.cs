/*
 * Serves a Xamarin.Forms screen where the user picks serial- or batch-tracked items for one stock
 * quantity record. The constructor copies the screen options out of SerialsRequiredArgs.
 * LoadDataInternal then builds the list from one of three sources: the caller's current items, the
 * allocation items or the bin's traceable items. It also carries earlier selections over into that
 * list. Scans and item taps open a quantity entry page for catch-weight items and otherwise defer
 * to the base class. Every entry point catches its own exceptions and passes them to the resolved
 * IErrorHandler instead of rethrowing.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Coordinators;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
    public class SerialRequiredListVM : SerialRequiredBaseVM, IScanHandler
    {
        #region Component
        /// <summary>
        /// With Autofac delegate factories, calling this delegate resolves the view model: the
        /// caller supplies args, and the container resolves the other constructor parameters.
        /// </summary>
        public delegate SerialRequiredListVM Factory(SerialsRequiredArgs args);
        #endregion

        #region Fields

        //BinName
        private string _binname;

        //CurrentItems
        private IEnumerable<TraceableItem> _currentItems;

        //AllocationIDs
        private IEnumerable<long> _allocationIDs;

        //Properties
        private bool _showCurrentStockQuantityFigure = true;

        private bool _showQuantityPickedFigure = false;
        private bool _showQuantityAllocatedFigure = false;
        /// <summary>
        /// When true and CurrentItems is set, LoadDataInternal lists CurrentItems as they are and
        /// skips the data service.
        /// </summary>
        private bool _selectFromCurrentItemsList = false;
        /// <summary>
        /// Its meaning depends on the function type; the constructor shows the mapping.
        /// </summary>
        private bool _unallocatedSerialsOnly;
        /// <summary>
        /// True for StockCount and StockTakeCount goods. It drives IsAddSerialVisible, the picked
        /// figure, keeping unmatched earlier items and the faked Unassigned row.
        /// </summary>
        private bool _isStockTake;

        private bool _showUnAssignedTraceables;

        /// <summary>
        /// Backs SelectAll, which pushes this value onto every listed item when it changes.
        /// </summary>
        private bool _selectAll = false;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Any exception here is handed to the error handler, so the object can still be built with
        /// only part of its state set.
        /// </summary>
        public SerialRequiredListVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IAppDataCoordinator coord, SerialsRequiredArgs args) : base(ds, repo, errorHandler, coord, args)
        {
            try
            {
                ShowSerialList = true;
                // With no bin item, BinName stays null and is passed as null to GetTraceableItems.
                BinName = args.BinItem?.Name;
                SelectFromCurrentItemsList = args.SelectFromCurrentItemsList;
                CurrentItems = args.CurrentItems;
                // Zero and negative IDs are dropped, so {0, 12, -3} becomes {12}. A null list
                // becomes empty so the later Any() checks do not throw.
                if (args.AllocationIDs != null)
                    AllocationIDs = args.AllocationIDs.Where(c => c > 0);
                else
                    AllocationIDs = new List<long>();

                // For GoodsIn the flag is true when the validation type is Unallocated. For every
                // other function type it is true when the type is Allocated.
                if (StockQuantityRecord.FunctionType == StockQuantityRecord.FunctionTypes.GoodsIn)
                    UnallocatedSerialsOnly = args.AllocatedSerialValidationType == StockQuantityRecord.AllocatedSerialValidationTypes.Unallocated;
                else
                    UnallocatedSerialsOnly = args.AllocatedSerialValidationType == StockQuantityRecord.AllocatedSerialValidationTypes.Allocated;

                ShowUnAssignedTraceables = args.ShowUnAssignedTraceables;

                _isStockTake = args.GoodsType == StockQuantityRecord.GoodsTypes.StockCount || args.GoodsType == StockQuantityRecord.GoodsTypes.StockTakeCount;

                // Throws if StockQuantityRecord or its StockItem is null; the catch below then
                // reports the error.
                this.Title = StockQuantityRecord.StockItem.ItemCode;
               
            }
            catch (Exception er)
            {
                Resolve<IErrorHandler>().HandleError(er);
            }
        }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// For batch items the message puts the item code and item name on their own lines above
        /// the hint. Every other case gets the serial hint alone.
        /// </summary>
        public override string ListEmptyMessage
        {
            get
            {
                if (StockQuantityRecord != null && TraceableType == TraceableType.Batch)
                    return $"{StockQuantityRecord.StockItem.ItemCode}{Environment.NewLine}{StockQuantityRecord.StockItem.ItemName}{Environment.NewLine}{Environment.NewLine}No Batch Items Selected - Scan batch items or type them manually above.";
                return "No Serials Selected - Scan serial numbers or type them manually above.";
            }
        }

        /// <summary>
        /// The ordinal comparison skips notifications when the same name is set again.
        /// </summary>
        private string BinName
        {
            get { return _binname; }
            set
            {
                if (string.Equals(_binname, value, StringComparison.Ordinal)) return;
                _binname = value;
                OnPropertyChanged();
            }
        }
 
        /// <summary>
        /// For manual allocation selection
        /// </summary>
        private IEnumerable<TraceableItem> CurrentItems
        {
            get { return _currentItems; }
            set
            {
                // Uses object.Equals, so a change is detected by the sequence object's own
                // equality, not by comparing its contents.
                if (Equals(_currentItems, value)) return;
                _currentItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only when sequential handling is on and exactly two assigned items are selected.
        /// Three selected items, or two where one is unassigned, give false.
        /// </summary>
        public override bool ShowSequentialSerialHandler
        {
            get
            {
                if (SequentialSerialHandling)
                {
                    if (ListItems.Where(w => !w.IsUnAssigned).Count(c => c.SerialSelected) == 2)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Always true in this view model.
        /// </summary>
        protected override bool ShowExistingSerials
        {
            get
            {
                return true;
            }
        }
        private IEnumerable<long> AllocationIDs
        {
            get { return _allocationIDs; }
            set
            {
                if (Equals(_allocationIDs, value)) return;
                _allocationIDs = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to true; LoadDataInternal reads it to decide whether the allocated figure is
        /// shown.
        /// </summary>
        public bool ShowCurrentStockQuantityFigure
        {
            get { return _showCurrentStockQuantityFigure; }
            set
            {
                if (_showCurrentStockQuantityFigure == value) return;
                _showCurrentStockQuantityFigure = value;
                OnPropertyChanged();
            }
        }

        public bool ShowQuantityPickedFigure
        {
            get { return _showQuantityPickedFigure; }
            set
            {
                if (_showQuantityPickedFigure == value) return;
                _showQuantityPickedFigure = value;
                OnPropertyChanged();
            }
        }

        public bool ShowQuantityAllocatedFigure
        {
            get { return _showQuantityAllocatedFigure; }
            set
            {
                if (_showQuantityAllocatedFigure == value) return;
                _showQuantityAllocatedFigure = value;
                OnPropertyChanged();
            }
        }

        public bool SelectFromCurrentItemsList
        {
            get { return _selectFromCurrentItemsList; }
            set
            {
                if (_selectFromCurrentItemsList == value) return;
                _selectFromCurrentItemsList = value;
                OnPropertyChanged();
            }
        }

        public bool IsSerial
        {
            get { return TraceableType == TraceableType.Serial; }
        }

        public bool UnallocatedSerialsOnly
        {
            get { return _unallocatedSerialsOnly; }
            set
            {
                if (_unallocatedSerialsOnly == value) return;
                _unallocatedSerialsOnly = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only stock take and stock count screens show the add serial control.
        /// </summary>
        public bool IsAddSerialVisible { get { return _isStockTake; } }

        public bool ShowUnAssignedTraceables
        {
            get { return _showUnAssignedTraceables; }
            set
            {
                if (_showUnAssignedTraceables == value) return;
                _showUnAssignedTraceables = value;
                OnPropertyChanged();
            }
        }

        //Select all existing serials
        public bool SelectAll
        {
            get
            {
                return _selectAll;
            }
            // The notification is raised before the loop, and the loop sets SerialSelected on
            // every listed item, unassigned ones included.
            set
            {
                if (_selectAll == value) return;
                try
                {
                    _selectAll = value;
                    OnPropertyChanged();
                    foreach (TraceableItem item in ListItems)
                    {
                        item.SerialSelected = _selectAll;
                    }
                }
                catch (Exception er)
                {
                    Resolve<IErrorHandler>().HandleError(er);
                }
            }
        }
        #endregion Properties

        /// <summary>
        /// Adds only error handling around the base notification.
        /// </summary>
        protected override void NotifySerialsChanged()
        {
            try
            {
                base.NotifySerialsChanged();
            }
            catch (Exception er)
            {
                Resolve<IErrorHandler>().HandleError(er);
            }
        }

        /// <summary>
        /// Returns the list to display, or null if any step throws.
        /// </summary>
        protected override async Task<IEnumerable<TraceableItem>> LoadDataInternal()
        {
            try
            {
                await base.LoadDataInternal();

                //Check if enabled to allocate
                var allocateSetting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "AllocateSerials");
                bool isAllocate;
                // A missing setting or a value that is not a boolean leaves isAllocate false.
                bool.TryParse(allocateSetting?.Value, out isAllocate);

                // The allocated figure is shown only when allocation is on and the current stock
                // figure is shown.
                ShowQuantityAllocatedFigure = isAllocate && ShowCurrentStockQuantityFigure;

                IEnumerable<TraceableItem> items;
                if (SelectFromCurrentItemsList && CurrentItems != null)
                {
                    items = CurrentItems;
                }
                else
                {
                    // Allocation items are used only when allocation is enabled, at least one
                    // positive allocation ID exists and the function is neither StockQuery nor
                    // SerialLookup. Otherwise the bin's items are fetched for this stock item,
                    // filtered by the same IDs.
                    if (isAllocate && AllocationIDs != null && AllocationIDs.Any() && FunctionType != StockQuantityRecord.FunctionTypes.StockQuery
                        && FunctionType != StockQuantityRecord.FunctionTypes.SerialLookup)
                        items = await DataService.GetAllocationTraceableItems(AllocationIDs.ToList());
                    else
                        items = await DataService.GetTraceableItems(BinName, StockQuantityRecord.StockItem.StockItemID, AllocationIDs);

                    //stock processing(adjustment) should show the current quantity and accumulate it
                    if (FunctionType == StockQuantityRecord.FunctionTypes.StockAdjustment || FunctionType == StockQuantityRecord.FunctionTypes.StockProcessing)
                    {
                        // When exactly one item comes back, its expected quantity becomes the
                        // record's selected quantity. A single-item list therefore shows the
                        // current adjustment amount.
                        if (items.Count() == 1) //will account for an edit of an existing adjustment
                            items.First().ExpectedQuantity = StockQuantityRecord.QuantitySelected;
                    }
                }

                // Once shown, the picked figure is not hidden again here.
                if (items.Any(a => a.QuantityPicked > 0) || _isStockTake)
                    ShowQuantityPickedFigure = true;

                // Rows whose identification number is exactly "Unassigned" are hidden unless the
                // args asked to show them.
                if (!ShowUnAssignedTraceables)
                    items = items.Where(w => w.IdentificationNo != "Unassigned");

                List<TraceableItem> listItems = new List<TraceableItem>();
                List<TraceableItem> selectedUnassignedItems = new List<TraceableItem>();
                // Each item gets the shared stock quantity record and a property change handler
                // before anything else reads it.
                foreach (TraceableItem item in items)
                {
                    item.StockQuantityRecord = StockQuantityRecord;
                    //Below is to allow user to "select" an unassigned serial. When started it should not be pre-selected or listed in Selected List
                    if (Action == SerialsRequiredArgs.Action.ValidateSerials && item.IsUnAssigned)
                    {
                        // In ValidateSerials mode, an unassigned serial stays in the list but can
                        // be assigned. Other unassigned types are collected here and taken out of
                        // the list below.
                        if (item.TraceableTypeEnum == TraceableType.Serial)//for adjustments and stock processing can be of type serial
                            item.AllowAssigningUnassigned = true;
                        else
                            selectedUnassignedItems.Add(item);

                    }
                    item.PropertyChanged += Item_PropertyChanged;
                }

                List<TraceableItem> viewModelItems = new List<TraceableItem>();

                if (CurrentItems != null)
                {
                    // Carries earlier selections with a quantity above zero into the new list. It
                    // matches by TraceableItemID when the ID is non-zero and falls back to the
                    // identification number. For example, an earlier item with ID 0 and number SN1
                    // matches a loaded item numbered SN1.
                    foreach (TraceableItem item in CurrentItems.Where(c => c.QuantitySelected > 0))//compare items to selectedItems
                    {
                        TraceableItem model = null;
                        if (item.TraceableItemID != 0)
                            model = items.FirstOrDefault(c => c.TraceableItemID == item.TraceableItemID);

                        if (model == null)
                            model = items.FirstOrDefault(c => c.IdentificationNo == item.IdentificationNo);

                        if (model != null)
                        {
                            // A matched loaded item is marked validated and takes the earlier
                            // selected quantity.
                            model.Validated = true;
                            model.QuantitySelected = item.QuantitySelected;
                        }
                        else
                        {
                            // Earlier items with no loaded match are kept only in stock take mode.
                            // They are validated and placed ahead of the loaded items; in other
                            // modes they are dropped.
                            if (_isStockTake)//stock take, can have different items capture for each validation
                            {
                                ValidateItem(item);
                                viewModelItems.Add(item);
                            }
                        }
                    }
                }

                // Loaded items follow any kept earlier items. Afterwards the collected unassigned
                // non-serial items are removed so they are not listed.
                viewModelItems.AddRange(items.ToList()); //Removing here to create a new list, does not need to remove or create a new list if dynamic method required.

                //Prevent item marked as unassigned from being added to Selected Serials List
                foreach (TraceableItem item in selectedUnassignedItems)
                    viewModelItems.Remove(item);

                // Adds a made-up Unassigned row only when no unassigned row is listed, the screen
                // is a stock take, unassigned rows are shown and the stock item does not record
                // numbers on goods received.
                if (!viewModelItems.Any(a => a.IsUnAssigned) && _isStockTake && ShowUnAssignedTraceables && !StockQuantityRecord.StockItem.RecordNosOnGoodsReceived)
                {
                    //If no Quantity based barcodes included in items returned, and Record Asset Numbers setting is false, must show faked Unassigned item for stocktake to process
                    //because of adjustment logic managed by server.
                    this.SerialEntry = "Unassigned";
                    // The row sets its status ID to 1, and its type matches the screen's traceable
                    // type.
                    TraceableItem unassigned = new TraceableItem()
                    {
                        IdentificationNo = "Unassigned",
                        TraceableItemStatusID = 1, //Stores Status ID 1 always by default
                        TraceableTypeEnum = TraceableType,
                        StockQuantityRecord = StockQuantityRecord
                    };
                    // The row is validated before it is added, so it is listed as already checked.
                    ValidateItem(unassigned);
                    viewModelItems.Add(unassigned);
                }

                return viewModelItems;
            }
            catch (Exception er)
            {
                Resolve<IErrorHandler>().HandleError(er);
                return null;
            }
        }

        public ICommand AttemptSequentialSerialHandling
        {
            get
            {
                // A new Command is built on every read of this property. It acts only when exactly
                // two items are selected, counting unassigned ones too.
                return new Command(async () =>
                {
                    try
                    {
                        //ATM can only have two items
                        if (ListItems.Count(c => c.SerialSelected) == 2)
                        {
                            // The first and last selected items, in list order, bound the range.
                            string firstSerial = ListItems.Where(w => w.SerialSelected).FirstOrDefault().IdentificationNo;
                            string lastSerial = ListItems.Where(w => w.SerialSelected).LastOrDefault().IdentificationNo;

                            // Every listed item whose number is in the calculated range is added
                            // in list order. Each add sets SerialEntry first, because OnAddSerial
                            // uses it.
                            var serials = SerialGenerationCoordinator.CalculateBetweenFirstAndLastSerials(firstSerial, lastSerial);
                            foreach (var serial in ListItems)
                            {
                                if (serials.Contains(serial.IdentificationNo))
                                {
                                    SerialEntry = serial.IdentificationNo;
                                    OnAddSerial();//Add serial directly because goods location was selected
                                }
                            }
                        }
                    }
                    catch (Exception er)
                    {
                        Resolve<IErrorHandler>().HandleError(er);
                    }
                });
            }
        }

        /// <summary>
        /// With allocations, the row is taken out of the list. Without them, the row stays and its
        /// selected quantity drops to 0.
        /// </summary>
        internal override void RemoveItem(TraceableItem item)
        {
            try
            {
                if (AllocationIDs != null && AllocationIDs.Any())
                    ListItems.Remove(item);
                else
                    item.QuantitySelected = 0;
            }
            catch (Exception er)
            {
                Resolve<IErrorHandler>().HandleError(er);
            }
        }

        /// <summary>
        /// Custom matching runs only when the record's exact type is PickListItem or
        /// BinQuantitySelection; subclasses do not count. Every other scan goes straight to the
        /// base handler.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                //Used for qty bins only just now
                if (StockQuantityRecord.GetType() == typeof(PickListItem) || StockQuantityRecord.GetType() == typeof(BinQuantitySelection))
                {
                    SerialEntry = barcode.Value;

                    TraceableItem match = null;
                    // For putaway, a scan matches only an identification number whose item has no
                    // alternate reference.
                    if(GoodsType == StockQuantityRecord.GoodsTypes.Putaway)
                        match = ListItems.FirstOrDefault(c => c.IdentificationNo == SerialEntry && string.IsNullOrEmpty(c.AlternateReference));

                    // For pick and count goods, a scan matches the identification number or the
                    // alternate reference. Any other goods type leaves match null and falls
                    // through to the base handler.
                    if (GoodsType == StockQuantityRecord.GoodsTypes.Pick || GoodsType == StockQuantityRecord.GoodsTypes.StockCount || GoodsType == StockQuantityRecord.GoodsTypes.StockTakeCount)
                        match = ListItems.FirstOrDefault(c => c.IdentificationNo == SerialEntry || c.AlternateReference == SerialEntry);

                    if (match != null)
                    {
                        // A catch-weight match opens the quantity page, and its callback writes
                        // the entered quantity back. In that case the base scan handling is
                        // skipped; for other matches it still runs.
                        SetSelectedItem(match);

                        //Capture catch weight entry
                        if (match.StockItem.IsEnableCatchWeight)
                        {
                            await PushAsync(new EnterQuantity(match.IdentificationNo, match.QuantitySelected, (quantity) =>
                            {
                                match.QuantitySelected = quantity;
                            }));
                        }
                        else
                        {
                            await base.HandleScan(barcode);//allows for scan handling 
                            return;
                        }
                    }
                    else
                    {
                        await base.HandleScan(barcode);//allows for scan handling 
                        return;
                    }

                }
                else
                {
                    await base.HandleScan(barcode);//allows for scan handling 
                    return;
                }
            }
            catch (Exception er)
            {
                Resolve<IErrorHandler>().HandleError(er);
            }
        }
        /// <summary>
        /// A tap opens the quantity entry page only for catch-weight items; taps on other items do
        /// nothing here.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Command<TraceableItem>(async (item) =>
                {
                    try
                    {
                        //Capture catch weight entry
                        if (item.StockItem.IsEnableCatchWeight)
                        {
                            await PushAsync(new EnterQuantity(item.IdentificationNo, item.QuantitySelected, (quantity) =>
                            {
                                item.QuantitySelected = quantity;
                            }));
                        }

                    }
                    catch (Exception er)
                    {
                        Resolve<IErrorHandler>().HandleError(er);
                    }
                });
            }
        }
    }
}
