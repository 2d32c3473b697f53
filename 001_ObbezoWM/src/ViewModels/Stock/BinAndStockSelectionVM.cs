/*
 * Lets an operator build an internal issue request by scanning a bin, then stock items or shipping
 * containers, and hands the finished selections to a callback supplied at construction. HandleScan
 * is the entry point and picks a path by barcode type. A location scan sets BinName and replaces
 * ActiveRequest with a fresh request that keeps only its header fields. An item scan goes through
 * HandleIssueStockItemScan, which needs a bin first, fetches the item, checks it is in that bin
 * and fills ActiveRequest on the UI thread. Container scans open a contents page whose callback
 * forwards items. ContinueCommand confirms, passes ActiveRequest to the callback and pops the
 * page.
 */
using Autofac;
using FormsToolkit;
using MvvmHelpers;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Issue.Requests;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Web;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static Obbezo.WM.Classses.ToastRequest;

namespace Obbezo.WM.ViewModels.Stock
{
    /// <summary>
    /// Implements IScanHandler, so scanned barcodes arrive through HandleScan.
    /// </summary>
    public class BinAndStockSelectionVM : WHNavigationViewModel, IScanHandler
    {
        #region Fields and Properties

        private IStockItemCoordinator StockItemCoordinator
        {
            get
            {
                return _stockItemCoordinator;
            }
            set
            {
                // Skips the assignment and the change notification when the same coordinator is
                // assigned again.
                if (object.Equals(_stockItemCoordinator, value))
                    return;

                _stockItemCoordinator = value;
                base.OnPropertyChanged("StockItemCoordinator");
            }
        }

        private IStockItemCoordinator _stockItemCoordinator;

        /// <summary>
        /// Selections go to this callback from three places: the container contents page callback,
        /// the auto-invoke branch of an item scan, and ContinueCommand. Each call uses ?.Invoke, so
        /// with a null callback the selections are dropped but the page is still popped.
        /// </summary>
        private Action<List<BinItemSelection>> _onSelectStockAction;

        /// <summary>
        /// Public fields, so changing them raises no notification. When this is true,
        /// ContinueCommand skips its yes/no prompt and proceeds straight away.
        /// </summary>
        public bool IsSuppressConfirmMessage = false;
        /// <summary>
        /// When this is true, scanning a different item while one is selected sends the current
        /// request to the callback and starts a new one, instead of asking whether to discard it.
        /// </summary>
        public bool AutoInvokeSelectStockAction = false;

        /// <summary>
		/// Gets or sets the _current internal issue request.
		/// </summary>
		public InternalIssue ActiveRequest
        {
            get
            {
                return _activeRequest;
            }
            set
            {
                if (object.Equals(_activeRequest, value))
                    return;

                _activeRequest = value;
                // ActionText and ShowSerials are computed from ActiveRequest, so they are notified
                // here. This runs only when the request object is replaced, not when its members
                // change, which is why item scans raise ShowSerials themselves.
                base.OnPropertyChanged("ActionText");
                base.OnPropertyChanged("ShowSerials");
                base.OnPropertyChanged("ActiveRequest");
            }
        }

        private InternalIssue _activeRequest;

        public SelectSerialsVM SelectSerialsVM
        {
            get
            {
                return _selectSerialsVM;
            }
            set
            {
                if (object.Equals(_selectSerialsVM, value))
                    return;

                _selectSerialsVM = value;
                base.OnPropertyChanged("SelectSerialsVM");
            }
        }

        private SelectSerialsVM _selectSerialsVM;

        public BinAndStockSelectionVM ParentVM
        {
            get
            {
                return _parentVM;
            }
            // Only code in the same assembly can set this.
            internal set
            {
                if (object.Equals(_parentVM, value))
                    return;

                _parentVM = value;
                base.OnPropertyChanged("ParentVM");
            }
        }

        private BinAndStockSelectionVM _parentVM;

        public string BinName
        {
            get
            {
                return _binName;
            }
            set
            {
                if (string.Equals(_binName, value))
                    return;

                _binName = value;
                // BinNameSelected is computed from BinName, so it is notified along with it.
                base.OnPropertyChanged("BinNameSelected");
                base.OnPropertyChanged("BinName");
            }
        }

        private string _binName;

        public string ActionText
        {
            get
            {
                // For Issue with an area named A this gives "Issue to A"; any other action X gives
                // "X from A".
                return ActiveRequest.Action.ToString() + (ActiveRequest.Action == Models.Objects.Issue.Requests.IssueAction.Issue ? " to " : " from ") + ActiveRequest.InternalArea.Name;
            }
        }

        public bool ShowSerials
        {
            get
            {
                // Reads the request's own BinName, not this view model's BinName, which scans and
                // the Pick default set without copying it to the request.
                return
                    ActiveRequest.IsTraceable &&
                    !string.IsNullOrEmpty(ActiveRequest.BinName);
            }
        }

        public bool BinNameSelected
        {
            get
            {
                return !string.IsNullOrEmpty(BinName);
            }
        }

        public ShippingContainer CurrentBox
        {
            get
            {
                return _currentBox;
            }
            set
            {
                if (object.Equals(_currentBox, value))
                    return;

                _currentBox = value;
                base.OnPropertyChanged("CurrentBoxDescription");
                base.OnPropertyChanged("CurrentBox");
                // Copies the box onto the current request only. Setting null resets the package
                // fields to 0, "" and Wildcard. Requests created later copy CurrentBox again on
                // their own.
                ActiveRequest.PackageID = CurrentBox?.ShippingContainerID ?? 0;
                ActiveRequest.PackageNumber = CurrentBox?.Number ?? "";
                ActiveRequest.ShippingContainerType = CurrentBox?.ShippingContainerType ?? ShippingContainerType.Wildcard;
                OnPropertyChanged(nameof(CurrentBoxVisibleAtPicking));
            }
        }

        private ShippingContainer _currentBox;

        public string CurrentBoxDescription
        {
            get
            {
                // With no box both placeholders format as empty, giving ": ".
                return string.Format("{0}: {1}", CurrentBox?.ShippingContainerType, CurrentBox?.Number);
            }
        }

        public bool CurrentBoxVisibleAtPicking
        {
            get
            {
                return CurrentBox != null;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Autofac delegate factory: the container supplies the data service, repository, error
        /// handler and coordinator, and the caller passes these four values.
        /// </summary>
        public delegate BinAndStockSelectionVM Factory(Action<List<BinItemSelection>> OnSelectStockAction,
            StockQuantityRecord.FunctionTypes FunctionType,
            bool IsSuppressConfirmMessage,
            bool AutoInvokeSelectStockAction);

        public BinAndStockSelectionVM(IWABDataService ds,
            IAsyncLocalRepository repo,
            IErrorHandler errorHandler,
            IStockItemCoordinator sic,
            Action<List<BinItemSelection>> OnSelectStockAction,
            StockQuantityRecord.FunctionTypes FunctionType,
            bool IsSuppressConfirmMessage,
            bool AutoInvokeSelectStockAction)
            : base(ds, repo, errorHandler)
        {
            try
            {
                this.StockItemCoordinator = sic;
                this._onSelectStockAction = OnSelectStockAction;
                this.IsSuppressConfirmMessage = IsSuppressConfirmMessage;
                this.AutoInvokeSelectStockAction = AutoInvokeSelectStockAction;

                // Each instance starts with an empty request that hides unassigned traceables,
                // whatever the function type.
                this.ActiveRequest = new InternalIssue();
                this.ActiveRequest.ShowUnAssignedTraceables = false;
                this.ActiveRequest.FunctionType = FunctionType;

                if (ActiveRequest.FunctionType == StockQuantityRecord.FunctionTypes.Pick)
                {
                    // Only Pick consults the DefaultBinToUnspecified setting. .Result waits
                    // synchronously on the async lookup, and ToLower accepts any casing of "true".
                    // If the setting is missing the chain throws, the catch below reports it, and
                    // fields assigned before that stay set.
                    if (repo.SingleOrDefault<Models.Infrastructure.Setting>(c => c.Key == "DefaultBinToUnspecified").Result.Value.ToString().ToLower() == "true")

                    {
                        MessagingService.Current.SendMessage<ToastRequest>("DisplayToast", new ToastRequest(ToastType.Info, "Information", "Defaulting bin to 'Unspecified'", 2));
                        // Sets only this view model's BinName, which is enough to let item scans
                        // pass the "no bin" check.
                        BinName = "Unspecified";
                    }
                }
            }
            catch (Exception ex)
            {
                // Reports through the error handler resolved from the container, not the injected
                // one.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.Location:

                        BinName = barcode.DisplayName;

                        // A new bin starts a new request. It copies the header fields, resets the
                        // quantity to 0 and enables unassigned traceables only for GoodsReceive.
                        // Any item, bin item and serials chosen earlier are dropped.
                        var newRequest = new InternalIssue()
                        {
                            Action = ActiveRequest.Action,

                            FunctionType = ActiveRequest.FunctionType,

                            SiJcJob = ActiveRequest.SiJcJob,
                            SiJcPhaseID = ActiveRequest.SiJcPhaseID,
                            SiJcStageID = ActiveRequest.SiJcStageID,
                            SiJcActivityID = ActiveRequest.SiJcActivityID,

                            InternalArea = ActiveRequest.InternalArea,

                            IssueDate = ActiveRequest.IssueDate,
                            Reference = ActiveRequest.Reference,
                            SecondReference = ActiveRequest.SecondReference,
                            WarehouseID = ActiveRequest.WarehouseID,

                            QuantitySelected = 0,

                            ShowUnAssignedTraceables = ActiveRequest.FunctionType == StockQuantityRecord.FunctionTypes.GoodsReceive,

                            AllowAssigningOfUnAssignedTraceables = ActiveRequest.FunctionType == StockQuantityRecord.FunctionTypes.GoodsReceive,

                            PackageID = CurrentBox?.ShippingContainerID ?? 0,

                            PackageNumber = CurrentBox?.Number ?? "",

                            ShippingContainerType = CurrentBox?.ShippingContainerType ?? ShippingContainerType.Wildcard
                        };
                        ActiveRequest = newRequest;

                        // With no item selected, the next item scan counts as a first selection,
                        // so it needs no confirmation or hand-off.
                        ActiveRequest.StockItem = null;
                        break;

                    case BarcodeType.StockItem:
                    case BarcodeType.HandlingUnit:

                        await HandleIssueStockItemScan(barcode);

                        break;

                    case BarcodeType.Wildcard:
                    case BarcodeType.Pallet:
                    case BarcodeType.Container:
                    case BarcodeType.Vehicle:
                    case BarcodeType.Manifest:

                        // The container type is the barcode type's offset from BarcodeType.Bag, so
                        // both enums must keep the same relative order for these cases, Wildcard
                        // included.
                        var containerItems = await new RestService().GetShippingContainerDetails(barcode.DisplayName, (ShippingContainerType)((int)barcode.Type - (int)BarcodeType.Bag));

                        // An empty result does nothing, with no alert.
                        if (containerItems.Count > 0)
                        {
                            // The identity Select only copies the results into a new list.
                            var containerContents = containerItems.Select(s => { return s; }).ToList();

                            // The contents page shows the first item's bin name. Its callback
                            // reads CurrentBox when it runs, not when the page is pushed, stamps
                            // that box onto every returned item, forwards the items and pops the
                            // page.
                            await PushAsync(new ShippingContainerContents(containerContents, (ShippingContainerType)((int)barcode.Type - (int)BarcodeType.Bag), containerContents[0].BinName, false, async items =>
                            {
                                if (CurrentBox != null)
                                {
                                    foreach (var i in items)
                                    {
                                        i.PackageID = CurrentBox.ShippingContainerID;
                                        i.ShippingContainerType = CurrentBox.ShippingContainerType;
                                        i.PackageNumber = CurrentBox.Number;
                                    }
                                }

                                _onSelectStockAction?.Invoke(items);
                                await PopAsync();
                            }));
                        }
                        break;

                    default:
                        // Any other barcode type, including Bag, gets this alert.
                        RequestAlert("Invalid Entry", "The barcode '" + barcode.Value + "' was not recognised as a Bin or Stock Item.", "OK", WMSoundPlayer.Sounds.Error);
                        break;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private async Task HandleIssueStockItemScan(Barcode barcode)
        {
            try
            {
                // An item needs a bin to check against, so a bin must be scanned first.
                if (string.IsNullOrEmpty(BinName))
                {
                    RequestAlert("No Bin Selected", "Please scan bin before scanning item", "OK", WMSoundPlayer.Sounds.Attention);
                    return;
                }

                // Rescanning the current item records one more traceable and tries to add one to
                // the quantity. It does this only once a bin item is set, which the UI-thread
                // block below does; before that the rescan is ignored without a message.
                if (ActiveRequest.StockItem != null &&
                    barcode.ForeignID == ActiveRequest.StockItem?.StockItemID)
                {
                    //If stockItem already selected, simply add serials
                    if (!(ActiveRequest.BinItem is null))
                    {
                        ActiveRequest.StockItem.RecordNosOnGoodsReceived = true;
                        await ActiveRequest.AddComplexTraceableToStockQuantityRecord(barcode, false);
                        TryIncreaseQuantity(barcode);
                        base.OnPropertyChanged("ShowSerials");
                        return;
                    }

                    return;
                }

                // The coordinator receives LoadAction as well as the item's foreign ID.
                var stockItem = await StockItemCoordinator.GetStockItem(barcode.ForeignID, LoadAction);

                if (!(stockItem is null))
                {
                    #region "When scanning new item confirmation"

                    stockItem.RecordNosOnGoodsReceived = true;

                    // A different item is scanned while one is already selected.
                    if (ActiveRequest.StockItem != null)
                    {
                        if (AutoInvokeSelectStockAction)
                        {
                            // The current request goes to the callback first, then a fresh request
                            // is built the same way as after a bin scan.
                            _onSelectStockAction?.Invoke(new List<BinItemSelection> { ActiveRequest });
                            ActiveRequest = new InternalIssue()
                            {
                                Action = ActiveRequest.Action,
                                FunctionType = ActiveRequest.FunctionType,
                                SiJcJob = ActiveRequest.SiJcJob,
                                SiJcPhaseID = ActiveRequest.SiJcPhaseID,
                                SiJcStageID = ActiveRequest.SiJcStageID,
                                SiJcActivityID = ActiveRequest.SiJcActivityID,
                                InternalArea = ActiveRequest.InternalArea,
                                IssueDate = ActiveRequest.IssueDate,
                                Reference = ActiveRequest.Reference,
                                SecondReference = ActiveRequest.SecondReference,
                                WarehouseID = ActiveRequest.WarehouseID,
                                QuantitySelected = 0,
                                ShowUnAssignedTraceables = ActiveRequest.FunctionType == StockQuantityRecord.FunctionTypes.GoodsReceive,
                                AllowAssigningOfUnAssignedTraceables = ActiveRequest.FunctionType == StockQuantityRecord.FunctionTypes.GoodsReceive,
                                PackageID = CurrentBox?.ShippingContainerID ?? 0,
                                PackageNumber = CurrentBox?.Number ?? "",
                                ShippingContainerType = CurrentBox?.ShippingContainerType ?? ShippingContainerType.Wildcard
                            };
                        }
                        else
                        {
                            // Answering no keeps the current selection and ignores the scan.
                            if (!await RequestYesNo("Cancel current stock selection and proceed?", "Your currently selected item '" + ActiveRequest.StockItem?.ItemCode + "' has not yet been processed. Would you like to continue with item '" + stockItem.ItemCode + "'?"))
                                return;
                        }
                    }

                    #endregion "When scanning new item confirmation"

                    IEnumerable<BinItem> binItems = null;

                    // The bin items are loaded under LoadAction with the "Validating Stock
                    // Location" text. Any code after this reads the local variable, so it must be
                    // assigned inside the lambda.
                    await LoadAction(async () =>
                    {
                        binItems = await DataService.GetBinItems(stockItem.StockItemID, 0);
                    }, "Validating Stock Location");

                    //Stock items for the specified bin
                    IEnumerable<BinItem> matchingBins = binItems.Where(c => c.Name == BinName);

                    // Bin names must match BinName exactly, including case. If several match, the
                    // first is used.
                    if (matchingBins.Count() > 0)
                    {
                        // The selection is applied on the UI thread because bound properties
                        // change. This lambda is not awaited, so HandleIssueStockItemScan returns
                        // before the item, bin and quantity are set. Exceptions thrown inside it
                        // are handled within the lambda itself.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                            ActiveRequest.StockItem = stockItem;
                            ActiveRequest.BinItem = matchingBins.First();
                            // The requested quantity starts at the bin's current quantity, or 0
                            // when the bin reports none.
                            ActiveRequest.StockUnitQuantityRequested = ActiveRequest.BinItem.CurrentQuantity ?? 0;
                            // Clears earlier selections before the scanned barcode is added, so a
                            // newly selected item starts from nothing.
                            ActiveRequest.ClearSelected();

                            if (ActiveRequest.IsTraceable)
                            {
                                // Traceable items get a serial selection view model built from
                                // this request.
                                this.SelectSerialsVM = AppContainer.Container.Resolve<SelectSerialsVM.Factory>()(ActiveRequest, true);
                            }

                            await ActiveRequest.AddComplexTraceableToStockQuantityRecord(barcode, false);
                            // Each accepted item scan tries to add one unit through the request's
                            // own command.
                            TryIncreaseQuantity(barcode);
                            base.OnPropertyChanged("ShowSerials");
                            }
                            catch (Exception ex)
                            {
                                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                            }
                        });
                    }
                    else
                    {
                        RequestAlert("Error", "Stock Item '" + stockItem.ItemCode + "' not found in bin '" + BinName + "'", "Ok", WMSoundPlayer.Sounds.Error);
                    }
                }
                else
                {
                    RequestAlert("Error", "Could not find a Stock Item with barcode " + barcode.Value, "Ok", WMSoundPlayer.Sounds.Error);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public ICommand RemoveBoxCommand
        {
            get
            {
                // A new Command is built on every read. It only clears the box, with the effects
                // described on CurrentBox.
                return new Command(() =>
                {
                    this.CurrentBox = null;
                });
            }
        }

        public ICommand ContinueCommand
        {
            get
            {
                // Each read of the property builds a new command, wrapped in NoOverlapCommand.
                return new NoOverlapCommand(new Command(async () =>
                {
                    try
                    {
                        // With IsSuppressConfirmMessage set, proceed is true without a prompt.
                        bool proceed = false;

                        //Ask for confirmation
                        if (!IsSuppressConfirmMessage)
                            proceed = await RequestYesNo("Confirm " + ActiveRequest.Action.ToString(),
                            "Are you sure you want to " + ActiveRequest.Action.ToString() + " " +
                            string.Format("item {0} ({1})?", ActiveRequest.StockItem?.ItemCode, ActiveRequest.QuantitySelected));
                        else
                            proceed = true;

                        if (proceed)
                        {
                            await LoadAction(async () =>
                            {
                                // Hands the current request to the callback, then pops this page.
                                // Both run inside LoadAction, whose text depends on whether the
                                // action is Issue.
                                _onSelectStockAction?.Invoke(new List<BinItemSelection> { ActiveRequest });
                                await PopAsync();
                            }, ActiveRequest.Action == IssueAction.Issue ? "Selecting Stock" : "Returning Stock");
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is both reported to the error handler and shown to the
                        // operator with the exception message.
                        ErrorHandler.HandleError(ex, "Failed");
                        RequestAlert("Error", "Failed - " + ex.Message, "Ok", WMSoundPlayer.Sounds.Error);
                    }
                }));
            }
        }

        private void TryIncreaseQuantity(Barcode barcode)
        {
            try
            {
                // CanExecute is checked with null while Execute gets the barcode. When the command
                // refuses, the operator is told there is not enough free stock.
                if (ActiveRequest.IncreaseQuantityCommand.CanExecute(null))
                {
                    ActiveRequest.IncreaseQuantityCommand.Execute(barcode);
                }
                else
                {
                    RequestAlert("Invalid Action", "Cannot increase quantity, ensure there is sufficient free stock.", "OK", WMSoundPlayer.Sounds.Error);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #endregion Methods
    }
}
