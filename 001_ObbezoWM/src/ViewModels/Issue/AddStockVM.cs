/*
 * Drives a screen that adds stock to a bin in one of three ways: booking the item in, backflushing
 * a manufactured item's components, or handing the finished request to a callback supplied by the
 * caller. Scans arrive through HandleScan, which sets the bin, the reference, the shipping
 * container or the stock item on the shared PostAddStockRequestBuilder held in Request. The
 * stock-item path also decides whether to backflush and builds the serial-selection view model.
 * Posting starts from ConfirmCommand or from the bin picker behind SelectLocationCommand, and both
 * choose between callback, backflush and plain post. After a backflush or plain post, a book-in
 * label page may be shown and the request is reset on the main thread; Request, CurrentBox and
 * IsBackflushSelected carry state between these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Interfaces;
using System.Windows.Input;
using Xamarin.Forms;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Classes.Enums;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.ViewModels.Stock;
using SQLite;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.Views;
using Obbezo.WM.Views.Stock;
using FormsToolkit;
using Xamarin.Essentials;
using System.Reflection;

namespace Obbezo.WM.ViewModels.Issue
{
    public class AddStockVM : WHNavigationViewModel, IScanHandler, IShippingContainer
    {
        /// <summary>
        /// Autofac can generate this delegate, which passes the mode, callback and request to the
        /// seven-argument constructor and resolves the services from the container. The delegate's
        /// parameters line up with the last three constructor parameters.
        /// </summary>
        public delegate AddStockVM Factory(AddStockMode addStockModeEnum, Func<PostAddStockRequestBuilder, Task<AddStockActionResult>> OnAddStockFunc, PostAddStockRequestBuilder request);

        private AddStockMode addStockModeEnum;
        public AddStockMode AddStockModeEnum
        {
            get { return addStockModeEnum; }
            set
            {
                if (addStockModeEnum == value) return;

                addStockModeEnum = value;

                // IsBackflushMode is computed from this value, so both change notices are raised
                // together; equal values return early and raise nothing.
                this.OnPropertyChanged("IsBackflushMode");
                this.OnPropertyChanged("AddStockModeEnum");
            }
        }

        /// <summary>
        /// True only for ManufacturingBackFlush, the same mode that lets the load step default the
        /// quantity to the usual pallet quantity.
        /// </summary>
        public bool IsBackflushMode => AddStockModeEnum == AddStockMode.ManufacturingBackFlush;

        private Func<PostAddStockRequestBuilder, Task<AddStockActionResult>> onAddStock;
        public Func<PostAddStockRequestBuilder, Task<AddStockActionResult>> OnAddStock
        {
            get { return onAddStock; }
            private set
            {
                // ShowReference is computed from this callback, so a change raises notices for
                // both; the setter is private, so only the constructor assigns it.
                if (object.Equals(onAddStock, value)) return;

                onAddStock = value;

                this.OnPropertyChanged("ShowReference");
                this.OnPropertyChanged("OnAddStock");
            }
        }

        /// <summary>
        /// Starts as a fresh builder so the one-argument-set constructor has a request to read when
        /// it runs the load step straight away.
        /// </summary>
        PostAddStockRequestBuilder request = new PostAddStockRequestBuilder();
        public PostAddStockRequestBuilder Request
        {
            get
            {
                return request;
            }
            private set
            {
                if (object.Equals(request, value)) return;

                request = value;
                // Each of these commands is built anew on every read and bound to the current
                // Request, so a new request needs their change notices for bindings to pick up
                // commands tied to it.
                this.OnPropertyChanged("ClearBinCommand");
                this.OnPropertyChanged("ConfirmCommand");
                this.OnPropertyChanged("SelectLocationCommand");

                this.OnPropertyChanged("Request");
            }
        }
        private SelectSerialsVM selectSerialsVM;
        public SelectSerialsVM SelectSerialsVM
        {
            get
            {
                return selectSerialsVM;
            }
            set
            {
                if (object.Equals(selectSerialsVM, value)) return;
                selectSerialsVM = value;
                this.OnPropertyChanged("SelectSerialsVM");
            }
        }

        /// <summary>
        /// The reference entry is shown only when no OnAddStock callback was supplied, which is the
        /// stand-alone add-stock use of this screen.
        /// </summary>
        public bool ShowReference => OnAddStock == null;

        private IStockItemCoordinator stockItemCoordinator;
        /// <summary>
        /// Private and set only by the constructors; it performs the stock item lookup used when a
        /// scan names a different item.
        /// </summary>
        private IStockItemCoordinator StockItemCoordinator
        {
            get
            {
                return stockItemCoordinator;
            }
            set
            {
                if (object.Equals(stockItemCoordinator, value)) return;
                stockItemCoordinator = value;
                this.OnPropertyChanged("StockItemCoordinator");
            }
        }

        /// <summary>
        /// With IsRunLoad true the load step runs at once against the default request and default
        /// mode. Any exception, including one thrown by the load step, goes to an error handler
        /// resolved from the container, so construction still returns an instance.
        /// </summary>
        public AddStockVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic, bool IsRunLoad = true) : base(ds, repo, errorHandler)
        {
            try
            {
                this.StockItemCoordinator = sic;
                if (IsRunLoad)
                {
                    AddStockVM_Load(repo);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Chains with IsRunLoad false so the load step does not run on the default request. The
        /// mode and Request are set first because the load step reads both: the bin default checks
        /// Request.IsIgnoreDefaultBinToUnspecified, and the pallet and enforcement defaults check
        /// the mode.
        /// </summary>
        public AddStockVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic, AddStockMode addStockModeEnum, Func<PostAddStockRequestBuilder, Task<AddStockActionResult>> OnAddStockFunc, PostAddStockRequestBuilder request) : this(ds, repo, errorHandler, sic, false)
        {
            try
            {
                this.StockItemCoordinator = sic;
                this.AddStockModeEnum = addStockModeEnum;
                this.Request = request;

                this.OnAddStock = OnAddStockFunc;
                AddStockVM_Load(repo);
                // The serial view model is built later on the main thread, so IsTraceable is read
                // then, and SelectSerialsVM stays null until the queued work runs. The three
                // figure flags are turned off on each new instance because stock being added has
                // no current, allocated or picked amounts to show.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (Request.IsTraceable)
                    {
                        SelectSerialsVM = AppContainer.Container.Resolve<SelectSerialsVM.Factory>()(Request, true);
                        SelectSerialsVM.ShowCurrentStockQuantityFigure = false;
                        SelectSerialsVM.ShowQuantityAllocatedFigure = false;
                        SelectSerialsVM.ShowQuantityPickedFigure = false;
                    }
                });
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Applies three independent setting-driven defaults to the request, reading the local
        /// repository synchronously through .Result. The defaults cover the bin, the backflush
        /// quantity and the book-in scan enforcement.
        /// </summary>
        private void AddStockVM_Load(IAsyncLocalRepository repo)
        {
            try
            {
                // The bin becomes "Unspecified" when the request does not opt out and the
                // DefaultBinToUnspecified setting reads "true" in any letter case, for example
                // "True". A toast reports the change.
                if ((this.Request.IsIgnoreDefaultBinToUnspecified == false) && (repo.SingleOrDefault<Setting>(c => c.Key == "DefaultBinToUnspecified").Result.Value.ToString().ToLower() == "true"))
                {
                    MessagingService.Current.SendMessage<ToastRequest>(MessageKeys.DisplayToast, new ToastRequest(ToastRequest.ToastType.Info, "Information", "Defaulting bin to 'Unspecified'", 2));
                    Request.BinName = "Unspecified";
                }
                // In backflush mode an item with a positive usual pallet quantity, for example 24,
                // may start at 24 if the setting allows. Traceable requests also run
                // ChangeQuantityCommand so their traceable entries follow the new quantity.
                if ((this.AddStockModeEnum == AddStockMode.ManufacturingBackFlush) && (this.Request.StockItem.UsualPalletStockUnitQty > 0))
                {
                    bool defaultToUsualPalletQuantity;
                    // bool.TryParse leaves the flag false when the setting is missing (null value)
                    // or is not a boolean string, so the default is opt-in.
                    bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsBackflushDefaultToUsualPalletQuantity").Result?.Value, out defaultToUsualPalletQuantity);
                    if (defaultToUsualPalletQuantity)
                    {
                        this.Request.QuantitySelected = this.Request.StockItem.UsualPalletStockUnitQty;
                        if (this.Request.IsTraceable)
                            this.Request.ChangeQuantityCommand.Execute(null);
                        MessagingService.Current.SendMessage<ToastRequest>(MessageKeys.DisplayToast, new ToastRequest(ToastRequest.ToastType.Info, "Information", "Defaulting to usual pallet quantity in stock unit", 2));
                    }
                }

                // Book-in only: a missing or non-numeric setting parses to 0. A non-zero value in
                // either setting turns off the item's scan requirement and marks the request to
                // ignore enforcement.
                if (AddStockModeEnum == AddStockMode.BookIn)
                {
                    int binScanEnforcement, barcodeScanEnforcement;
                    int.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "BinScanEnforcement").Result?.Value, out binScanEnforcement);
                    int.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "BarcodeScanEnforcementStockItem").Result?.Value, out barcodeScanEnforcement);
                    if (binScanEnforcement != 0 || barcodeScanEnforcement != 0)
                    {
                        Request.StockItem.RequiresScan = false;
                        Request.IsIgnoreEnforcement = true;
                    }
                }
            }
            catch
            {
                // Rethrows unchanged, so the calling constructor's catch is the one that reports
                // the error.
                throw;
            }
        }

        /// <summary>
        /// Routes a scan by barcode type. Location barcodes set the bin, pallet, stock item and
        /// textile codes go through the stock item path, and untyped barcodes become the reference.
        /// Any other type raises an error alert.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.Location:
                        // The bin changes only after the user confirms, and it stays in place for
                        // later additions until ClearBinCommand empties it.
                        bool place = await RequestYesNo("Confirm", $"Would you like to set your current bin to {barcode.DisplayName}? It will remain as the target for Add Stock until cleared.");
                        if (place)
                        {
                            this.Request.BinName = barcode.DisplayName;
                        }
                        break;
                    case BarcodeType.PalletCode:
                    case BarcodeType.StockItem:
                        await HandleIssueStockItemScan(barcode);
                        break;
                    // An unrecognised barcode counts as a reference only once an item is selected;
                    // before that it is rejected with the same alert as unknown types.
                    case BarcodeType.None:
                        if (Request.StockItem != null)
                        {
                            Request.Reference = barcode.Value;
                        }
                        else
                        {
                            RequestAlert("Invalid Entry", $"The barcode '{barcode.Value}' was not recognised as a Stock Item.", "OK", WMSoundPlayer.Sounds.Error);
                        }
                        break;

                    case BarcodeType.TextileCode:
                        await HandleIssueStockItemScan(barcode);
                        break;

                    default:
                        RequestAlert("Invalid Entry", $"The barcode '{barcode.Value}' was not recognised as a Stock Item.", "OK", WMSoundPlayer.Sounds.Error);
                        break;

                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }


        /// <summary>
        /// Handles a scanned item or pallet. A barcode for the item already selected adds to its
        /// quantity. A barcode for another item loads that item, resets the request and runs
        /// backflush, warehouse and serial setup before the first quantity increase.
        /// </summary>
        private async Task HandleIssueStockItemScan(Barcode barcode)
        {
            try
            {
                // The container is validated and made current before any quantity work, so the
                // pallet checks further down already see it.
                if (barcode.BarCodeShippingContainer != null && barcode.BarCodeShippingContainer != "")
                {
                    var SelectedShippingContainer = await BarcodeClass.ValidateAndCreateNewBox("", barcode.BarCodeShippingContainer, ShippingContainerType.Pallet, "", 0);
                    SetCurrentBox(SelectedShippingContainer);
                }

                // A repeat scan of the selected item, for example ID 57 while item 57 is loaded,
                // adds traceable data and raises the quantity without any lookup or prompts.
                if (Request.StockItem != null && barcode.ForeignID == Request.StockItem?.StockItemID)
                {
                    await AddTraceableItems(barcode);
                    this.Request.IncreaseQuantityCommand.Execute(barcode);
                }
                else
                {
                    // Wrapped as a delegate so the component warehouse page can report the user's
                    // choice back to this view model.
                    Func<ObbezoWABUserWarehouse, Task<bool>> OnSelectComponentWarehouse = async (item) => await this.OnSelectComponentWarehouse(item);


                    // A barcode with no foreign ID cannot name a stock item, so it is dropped
                    // without any message.
                    if (barcode.ForeignID == 0)
                    {
                        return;
                    }
                    // LoadAction is passed so the coordinator can show progress while it fetches
                    // the item.
                    var stockItem = await StockItemCoordinator.GetStockItem(barcode.ForeignID, LoadAction);
                    if (stockItem != null)
                    {
                        // Switching items while one is selected is refused in book-in mode; in the
                        // other modes the user must confirm that the current unposted addition is
                        // dropped.
                        if (Request.StockItem != null)
                        {
                            if (this.AddStockModeEnum == AddStockMode.BookIn)
                            {
                                RequestAlert("Book in", $"Stock Item {stockItem.ItemCode} is not the item currently selected for book in.", "OK", WMSoundPlayer.Sounds.Error);
                                return;
                            }
                            else
                            {
                                bool IsProceed = await RequestYesNo("Cancel current stock addition and Proceed?", $"Your currently selected item '{Request.StockItem?.ItemCode}' has not yet been added to stock. Would you like to continue with item '{stockItem.ItemCode}'?");
                                if (!IsProceed) return;
                            }
                        }

                        // The request changes run on the main thread, which keeps bound properties
                        // and the pushed pages on the UI thread.
                        Device.BeginInvokeOnMainThread(
                            async () =>
                            {
                                // Selected quantities and the component warehouse are cleared
                                // before the backflush prompt, so nothing from the previous item
                                // carries over.
                                this.Request.StockItem = stockItem;
                                this.Request.ClearSelected();
                                this.Request.ComponentWarehouseID = 0;
                                this.IsBackflushSelected = false;

                                bool proceed = await PromptToBackFlush(this.Request.StockItem);
                                this.IsBackflushSelected = proceed;
                                if (this.IsBackflushSelected)
                                {
                                    // The preference defaults to true when it was never stored; a
                                    // false value stops the flow before serial setup and the
                                    // quantity increase.
                                    if (!Preferences.Get("AccessWOPBackflush", true))
                                    {
                                        RequestAlert("Backflush", "You do not have permission to backflush works orders.", "OK", WMSoundPlayer.Sounds.Error);
                                        return;
                                    }
                                    var assemblyMethod = await this.LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultBatchNoToWONo");
                                    if (assemblyMethod?.Value?.ToString().ToLower() == "true" && this.Request.StockItem.TraceableType == TraceableType.Batch)
                                    {
                                        this.Request.StockItem.AutoGenerateNo = true;
                                        this.Request.StockItem.RecordNosOnGoodsReceived = false;
                                    }
                                    bool stockIn = false;
                                    // When the setting parses true, the user picks a component
                                    // warehouse, and OnSelectComponentWarehouse stores it on the
                                    // request.
                                    bool.TryParse(this.LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsSelectComponentWarehouseWhenAddingBuiltItemStock").Result?.Value, out stockIn);
                                    if (stockIn)
                                    {
                                        await PushAsync(new SelectWarehouse(OnSelectComponentWarehouse, false, "Component Warehouse"));
                                    }
                                }
                                // A fresh serial view model is made for each newly selected
                                // traceable item, with the same figure flags hidden as in the
                                // constructor.
                                if (this.Request.IsTraceable)
                                {
                                    this.SelectSerialsVM = AppContainer.Container.Resolve<SelectSerialsVM.Factory>()(this.Request, true);
                                    this.SelectSerialsVM.ShowCurrentStockQuantityFigure = false;
                                    this.SelectSerialsVM.ShowQuantityAllocatedFigure = false;
                                    this.SelectSerialsVM.ShowQuantityPickedFigure = false;
                                }

                                // Traceable data from the barcode is added only after the serial
                                // view model exists for the new item.
                                await AddTraceableItems(barcode);

                                // On a pallet the quantity is set one below the usual pallet
                                // quantity before the increase command runs for this scan; for
                                // example, 48 becomes 47.
                                if (stockItem.UsualPalletStockUnitQty > 0 && CurrentBox?.ShippingContainerType == ShippingContainerType.Pallet)
                                {
                                    this.Request.QuantitySelected = stockItem.UsualPalletStockUnitQty - 1;
                                    FormsToolkit.MessagingService.Current.SendMessage<ToastRequest>(MessageKeys.DisplayToast, new ToastRequest(ToastRequest.ToastType.Info, "Information", "Defaulting to usual quantity for pallet", 2));
                                }
                                // Runs for every newly loaded item, even when no pallet default
                                // was applied.
                                this.Request.IncreaseQuantityCommand.Execute(barcode);
                            });
                    }
                    else
                    {
                        // A lookup that returns null shows the alert on the main thread.
                        Device.BeginInvokeOnMainThread(async () =>
                            {
                                RequestAlert("Error", $"Could not find a Stock Item with barcode {barcode.Value}", "Ok", WMSoundPlayer.Sounds.Error);
                            });
                    }
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }

        }

        /// <summary>
        /// A chosen warehouse sets the component warehouse ID on the request, while a null choice
        /// pops the page and leaves the ID at 0. It returns false only when an exception was
        /// reported.
        /// </summary>
        private async Task<bool> OnSelectComponentWarehouse(ObbezoWABUserWarehouse ObbezoWABUserWarehouse)
        {
            try
            {

                if (ObbezoWABUserWarehouse != null)
                {
                    Request.ComponentWarehouseID = ObbezoWABUserWarehouse.WarehouseID;
                }
                else
                    await PopAsync();
                return true;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return false;
            }
        }

        /// <summary>
        /// Lets the warehouse page's back button pop the page through this view model; it returns
        /// true on success and false after an error has been reported.
        /// </summary>
        public async Task<bool> OnChangeWarehouseBackButtonPressed()
        {
            try
            {
                await PopAsync();
                return true;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return false;
            }
        }

        /// <summary>
        /// Errors from adding the traceable record are reported, but the pallet quantity step below
        /// still runs afterwards.
        /// </summary>
        private async Task AddTraceableItems(Barcode barcode)
        {
            try
            {
                await Request.AddComplexTraceableToStockQuantityRecord(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }

            if (CurrentBox != null && CurrentBox.ShippingContainerType == ShippingContainerType.Pallet)
            {
                // On a pallet, the barcode quantity becomes the selected quantity only when that
                // equals a positive usual pallet quantity. For example, usual 24 and selected 24
                // gives 24, while selected 23 leaves the barcode's own quantity unchanged.
                barcode.BarCodeQuantity = (Request.StockItem.UsualPalletStockUnitQty > 0 && Request.StockItem.UsualPalletStockUnitQty == Request.QuantitySelected) ? Request.QuantitySelected : barcode.BarCodeQuantity;
            }
        }

        /// <summary>
        /// A new command is built on each read; it has no can-execute condition.
        /// </summary>
        public ICommand ClearBinCommand => new RelayCommand(ClearBin);

        private void ClearBin()
        {
            try
            {
                // An empty bin name makes Confirm refuse to post until another bin is set.
                Request.BinName = "";
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Enabled only while Request.CanPost is true; Request is also handed to RelayCommand.
        /// </summary>
        public ICommand ConfirmCommand => new RelayCommand(Confirm, () => Request.CanPost, Request);
        /// <summary>
        /// Blocks a second Confirm while the first is still awaiting, since the command can be
        /// invoked again during those awaits.
        /// </summary>
        private bool alreadyAdding = false;
        private async void Confirm()
        {
            try
            {
                if (this.alreadyAdding)
                {
                    return;
                }
                alreadyAdding = true;
                // When no bin item is set yet, it is looked up by matching the typed bin name
                // among the item's bins and stays null when no name matches.
                if (Request.BinItem == null)
                {
                    var binitems = await this.DataService.GetBinItems(Request.StockItemID, 0);

                    Request.BinItem = binitems.Where(l => l.Name == Request.BinName).FirstOrDefault();
                }

                // Posting needs a positive stock item ID and a non-empty bin name; the current
                // container is copied onto the request before any path runs.
                if (this.Request.StockItemID > 0 && !string.IsNullOrEmpty(this.Request.BinName))
                {
                    Request.CurrentBox = CurrentBox;
                    // Copied to a local so the callback invoked is the one read at this point.
                    Func<PostAddStockRequestBuilder, Task<AddStockActionResult>> OnAddStock = this.OnAddStock;
                    if (OnAddStock != null)
                    {
                        await LoadAction(
                            async () =>
                            {
                                try
                                {
                                    await OnAddStock?.Invoke(this.Request);
                                }
                                catch (Exception ex)
                                {
                                    this.ErrorHandler.HandleError(ex);
                                }
                            }, "Adding Items");
                    }
                    else
                    {
                        // Backflush path: every traceable item is tagged with the resolved bin
                        // item before the component lookup.
                        if (this.IsBackflushSelected)
                        {
                            foreach (TraceableItem toAdd in this.Request.TraceableItems)
                            {
                                toAdd.CurrentBinItem = Request.BinItem;
                            }

                            //Check whether there are any traceable components
                            List<BackFlushTraceableItem> ComponentTraceableItems = null;

                            bool IsCheckTraceabilityOnBackflush;
                            // Missing or unparsable settings read as false.
                            bool.TryParse(this.LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsBackflushPromptTraceableComponents").Result?.Value, out IsCheckTraceabilityOnBackflush);

                            bool stockIn = false;
                            bool.TryParse(this.LocalRepo.SingleOrDefault<Setting>(s => s.Key == "IsSelectComponentWarehouseWhenAddingBuiltItemStock").Result?.Value, out stockIn);

                            bool bomLookupFailed = false;
                            // Components are checked only when prompting is on and no component
                            // warehouse is chosen. Otherwise an empty list sends the flow straight
                            // to a backflush without component entry.
                            if (IsCheckTraceabilityOnBackflush && !stockIn)
                            {
                                await LoadAction(
                                    async () =>
                                    {
                                        try
                                        {
                                            // When no bin item matched the typed name, the typed
                                            // name itself goes to the BOM lookup.
                                            if (Request.BinItem == null)
                                                ComponentTraceableItems = await DataService.GetTraceableItemsFromBOM(this.Request.StockItemID, this.Request.QuantitySelected, Request.BinName);
                                            else
                                                ComponentTraceableItems = await DataService.GetTraceableItemsFromBOM(this.Request.StockItemID, this.Request.QuantitySelected, Request.BinItem.Name);

                                        }
                                        catch (Exception ex)
                                        {
                                            bomLookupFailed = true;
                                            this.ErrorHandler.HandleError(ex);
                                        }
                                    }, "Checking for traceable items");
                            }
                            else
                            {
                                ComponentTraceableItems = new List<BackFlushTraceableItem>();
                            }

                            // When the BOM call failed, nothing is posted.
                            if (bomLookupFailed)
                            {
                                return;
                            }

                            // A null list is treated the same as an empty one. The backflush then
                            // goes ahead without components.
                            if (ComponentTraceableItems?.Any() ?? false)
                            {
                                // Any component line with BackFlushLineType 2 stops the flow with
                                // an alert, and nothing is posted.
                                if (ComponentTraceableItems.Any(a => a.BackFlushLineType == 2))
                                {
                                    RequestAlert("Sub Assemblies", $"Some component lines are sub assemblies. This is not supported yet. Please modify the BOM.", "OK", WMSoundPlayer.Sounds.Attention);
                                    return;
                                }
                                // The component page returns the user's component entries, and
                                // those entries are passed to the backflush. The handler returns
                                // true once that has run.
                                await PushAsync(new TraceableComponentList(ComponentTraceableItems, 1, async (componentTraceableItems) =>
                                {
                                    await LoadAction(
                                        async () =>
                                        {
                                            try
                                            {
                                                await BackflushStockItem(this.Request, componentTraceableItems);

                                            }
                                            catch (Exception ex)
                                            {
                                                this.ErrorHandler.HandleError(ex);
                                            }
                                        }, "Backflushing works order");

                                    return true;

                                }));
                            }
                            else
                            {
                                await LoadAction(
                                    async () =>
                                    {
                                        try
                                        {
                                            await BackflushStockItem(this.Request, null);
                                        }
                                        catch (Exception ex)
                                        {
                                            this.ErrorHandler.HandleError(ex);
                                        }
                                    }, "Backflushing works order");
                            }
                        }
                        else
                        {
                            // Plain add-stock path, used when there is no callback and no
                            // backflush.
                            await LoadAction(
                                async () =>
                                {
                                    try
                                    {
                                        // The toast is built before the request is reset on the main
                                        // thread, so it shows the item code and quantity that were
                                        // posted (this runs off the main thread).
                                        AddStockResult addStockResult = await this.DataService.PostAddStock(this.Request);
                                        // The label is printed before the reset, while the request
                                        // still holds the item and traceable entries, and it uses
                                        // the session GUID from the post result when there is one.
                                        await PrintAddStockLabel(this.Request, addStockResult?.SessionGuid);
                                        MessagingService.Current.SendMessage<ToastRequest>(MessageKeys.DisplayToast, new ToastRequest(ToastRequest.ToastType.Success, "Success", $"Stock Added - {Request.StockItem?.ItemCode} ({ Request.QuantitySelected})", 3));
                                        Device.BeginInvokeOnMainThread(
                                            async () =>
                                            {
                                                // Queued on the main thread because the request is
                                                // bound to the page.
                                                this.Request.Reset();
                                            });
                                    }
                                    catch (Exception ex)
                                    {
                                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                                    }
                                }, "Adding Items");
                        }
                    }
                }
                else
                {
                    // Shown when either the stock item or the bin name is missing.
                    RequestAlert("Error", "Please select a Stock Item and Bin", "Ok", WMSoundPlayer.Sounds.Error);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
            finally
            {
                // Clears the guard after success, early return or error alike.
                alreadyAdding = false;
            }
        }

        /// <summary>
        /// Acts only on TraceableNotRequired requests: it drills into attributes when the stock
        /// item allows attribute input, and otherwise opens serial amendment.
        /// </summary>
        public ICommand SerialSelectedCommand => new Command(async () =>
        {
            try
            {
                if (this.Request.Type == ReceiveListItem.LineType.TraceableNotRequired)
                {
                    if (this.Request.AllowAttributeInputFromStockItem)
                    {
                        AttributeDrillDownCommand.Execute(this.Request);
                    }
                    else
                    {
                        await this.Request.AmendSerials(true);
                    }
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        });

        /// <summary>
        /// Built anew on each read and takes the list item as the command parameter.
        /// </summary>
        public ICommand AttributeDrillDownCommand
        {
            get
            {
                return new Command<ReceiveListItem>(async (ReceiveListItem) =>
                {
                    try
                    {
                        // The attribute page opens only when there is exactly one traceable item
                        // and its number contains "(Auto"; any other count, or a different number,
                        // goes to serial amendment.
                        if (ReceiveListItem.TraceableItems.Any(a => a.IdentificationNo.Contains("(Auto")) && ReceiveListItem.TraceableItems.ToList().Count == 1)
                        {
                            var stockAttributeList = new StockAttributeList(ReceiveListItem.TraceableItems.Where(w => w.IdentificationNo.Contains("(Auto")).FirstOrDefault(), StockAttributeMode.Entry);
                            await PushAsync(stockAttributeList);
                        }
                        else
                        {
                            await this.Request.AmendSerials(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Shows a label confirmation page after a post when a book-in label definition applies,
        /// and waits until that page is confirmed or closed. Errors are reported, never thrown.
        /// </summary>
        private async Task PrintAddStockLabel(PostAddStockRequestBuilder postAddStockRequestBuilder, string SessionGuid)
        {
            try
            {
                // Read synchronously; only BookIn-context definitions are considered.
                var labelDefinitions = LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.BookIn).Result;
                var labelTarget = LabelTools.GetLabelTarget(postAddStockRequestBuilder.StockItem);
                // Definitions apply when their product group and stock item either match or are
                // zero, which acts as a wildcard, and when their target matches. The most specific
                // ones come first: item definitions, then group-only ones, then wildcards, by
                // StockItemID and then ProductGroupID. First() below picks the override.
                var LabelDefinitions = labelDefinitions.Where(c => (
                                                                    (c.ProductGroupID == 0 || c.ProductGroupID == postAddStockRequestBuilder.StockItem?.ProductGroupID)
                                                                    && (c.StockItemID == 0 || c.StockItemID == postAddStockRequestBuilder.StockItem?.StockItemID)
                                                                    && c.Target == labelTarget
                                                                  )).OrderByDescending(c => c.StockItemID).ThenByDescending(c => c.ProductGroupID).ToList();

                // With no matching definition, no page is shown and the method returns at once.
                if (LabelDefinitions.Any())
                {
                    // Completed by either the confirm callback or the page disappearing;
                    // TrySetResult lets whichever comes first win while the other call does
                    // nothing.
                    var tcs = new TaskCompletionSource<bool>();
                    var defaultPrinter = await this.LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");
                    // A traceable item prints one label request; a non-traceable one uses the
                    // selected quantity cast to int, which drops any fraction, so 2.5 becomes 2.
                    // The default printer setting is optional and leaves PrinterName null when
                    // absent.
                    var m = new Obbezo.WM.Views.Stock.ConfirmLabelPrinting(new PrintLabelRequest
                    {
                        Description = postAddStockRequestBuilder.StockItem?.ItemCode,
                        Detail = postAddStockRequestBuilder.StockItem?.ItemName,
                        IsTraceable = postAddStockRequestBuilder.StockItem?.IsTraceable ?? false,
                        TraceableType = postAddStockRequestBuilder.StockItem?.TraceableType ?? TraceableType.None,
                        Serials = postAddStockRequestBuilder.TraceableItems.Select(d => new PrintLabelRequest.LabelTraceInfo
                        {
                            IdentificationNo = d.IdentificationNo,
                            Quantity = d.QuantitySelected,
                            TraceableType = d.TraceableTypeEnum,
                            UseByDate = d.UseByDate,
                            SellByDate = d.SellByDate,
                            TraceItemBatchAttributes = d.TraceItemBatchAttributes
                        }).ToList(),
                        ForeignID = postAddStockRequestBuilder.StockItemID,
                        Quantity = postAddStockRequestBuilder.StockItem?.IsTraceable ?? false ? 1 : (int)postAddStockRequestBuilder.QuantitySelected,
                        QuantityMultiple = 1,
                        StockItemCode = postAddStockRequestBuilder.StockItem?.ItemCode ?? "",
                        WarehouseID = Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID,
                        Source = PrintLabelRequest.SourceType.StockJournal,
                        Labels = LabelDefinitions,
                        IsLabelRequiredPerBatch = postAddStockRequestBuilder.StockItem?.IsLabelRequiredPerBatch ?? false,
                        OverrideLabel = LabelDefinitions.First(),
                        SessionGuid = SessionGuid,
                        PrinterName = defaultPrinter?.Value
                    }, () =>
                    {
                        tcs.TrySetResult(true);
                    });
                    m.Disappearing += (s, e) => { tcs.TrySetResult(true); };
                    await PushAsync(m);
                    // The post path does not move on, and so does not reset the request, until the
                    // label page is done.
                    await tcs.Task;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Set by the backflush prompt on each newly scanned item and read by both posting paths to
        /// choose a backflush over a plain post.
        /// </summary>
        private bool IsBackflushSelected;

        /// <summary>
        /// Shares Request.CanPost as its enabled condition with ConfirmCommand, but the bin comes
        /// from the picker page instead of the typed name.
        /// </summary>
        public ICommand SelectLocationCommand => new RelayCommand(SelectionLocation, () => Request.CanPost, Request);
        private async void SelectionLocation()
        {
            try
            {
                // Every traceable item must have all compulsory attributes before the picker
                // opens.
                if (this.Request.TraceableItems.Any(a => !a.AllCompulsoryAttributesHaveValues))
                {
                    RequestAlert("Attributes", "Not all compulsory attributes have been entered.", "OK", WMSoundPlayer.Sounds.Attention);
                    return;
                }
                // Missing sell-by or use-by dates only warn; the user may continue.
                if (this.Request.TraceableItems.Any(a => a.IsInvaidSellByOrUseByDate))
                {
                    if (!await RequestYesNo("Sell By or Use By Date Invalid", $"This stock item is set to use Sell By or Use by dates. One or more items do not have a date specified.{Environment.NewLine}{Environment.NewLine}Do you wish to continue?"))
                    {
                        return;
                    }
                }

                // The picker's callback takes the chosen bin item and then follows the same
                // branches as Confirm: callback, backflush or plain post.
                var page = new SelectTargetBins(Request.StockItem, async binItemSelection =>
                {
                    // The chosen bin item overrides any name-based lookup, and the current
                    // container is copied across as in Confirm.
                    Request.BinItem = binItemSelection.BinItem;
                    Request.CurrentBox = CurrentBox;

                    Func<PostAddStockRequestBuilder, Task<AddStockActionResult>> OnAddStock = this.OnAddStock;
                    if (OnAddStock != null)
                    {
                        await LoadAction(
                            async () =>
                            {
                                try
                                {
                                    await OnAddStock?.Invoke(this.Request);
                                }
                                catch (Exception ex)
                                {
                                    this.ErrorHandler.HandleError(ex);
                                }
                            }, "Adding Items");
                    }
                    else
                    {
                        if (this.IsBackflushSelected)
                        {
                            foreach (var toAdd in this.Request.TraceableItems)
                            {
                                toAdd.CurrentBinItem = Request.BinItem;
                            }

                            //Check whether there are any traceable components
                            List<BackFlushTraceableItem> ComponentTraceableItems = null;
                            bool bomLookupFailed = false;
                            // Here the BOM lookup always runs, passing an empty bin name and
                            // without reading the prompt or component warehouse settings.
                            await LoadAction(
                                async () =>
                                {
                                    try
                                    {
                                        ComponentTraceableItems = await DataService.GetTraceableItemsFromBOM(this.Request.StockItemID, this.Request.QuantitySelected, "");
                                    }
                                    catch (Exception ex)
                                    {
                                        bomLookupFailed = true;
                                        this.ErrorHandler.HandleError(ex);
                                    }
                                }, "Checking for traceable items");

                            // When the BOM call failed, nothing is posted.
                            if (bomLookupFailed)
                            {
                                // A failed lookup has already been reported, so the flow stops
                                // without posting.
                                return;
                            }

                            if (ComponentTraceableItems?.Any() ?? false)
                            {
                                if (ComponentTraceableItems.Any(a => a.BackFlushLineType == 2))
                                {
                                    RequestAlert("Sub Assemblies", $"Some component lines are sub assemblies. This is not supported yet. Please modify the BOM.", "OK", WMSoundPlayer.Sounds.Attention);
                                    return;
                                }
                                await PushAsync(new TraceableComponentList(ComponentTraceableItems, 1, async (componentTraceableItems) =>
                                {
                                    await LoadAction(
                                        async () =>
                                        {
                                            try
                                            {
                                                await BackflushStockItem(this.Request, componentTraceableItems);

                                            }
                                            catch (Exception ex)
                                            {
                                                this.ErrorHandler.HandleError(ex);
                                            }
                                        }, "Backflushing works order");

                                    return true;

                                }));
                            }
                            else
                            {
                                await LoadAction(
                                    async () =>
                                    {
                                        try
                                        {
                                            await BackflushStockItem(this.Request, null);
                                        }
                                        catch (Exception ex)
                                        {
                                            this.ErrorHandler.HandleError(ex);
                                        }
                                    }, "Backflushing works order");

                                // Resets the request straight after the backflush without
                                // components; BackflushStockItem also queues a reset of its own.
                                this.Request.Reset();
                            }
                        }
                        else
                        {
                            await LoadAction(
                                async () =>
                                {
                                    try
                                    {
                                        AddStockResult addStockResult = await this.DataService.PostAddStock(this.Request);
                                        await PrintAddStockLabel(this.Request, addStockResult?.SessionGuid);

                                        MessagingService.Current.SendMessage<ToastRequest>(MessageKeys.DisplayToast, new ToastRequest(ToastRequest.ToastType.Success, "Success", $"Stock Added - {Request.StockItem?.ItemCode} ({ Request.QuantitySelected})", 3));
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            this.Request.Reset();
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                                    }
                                }, "Adding Items");
                        }
                    }
                });
                await PushAsync(page);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Posts the backflush with optional component entries, then prints labels, shows a toast
        /// and resets the request passed in. The parameter named Request hides the property, so it
        /// is that argument that gets reset.
        /// </summary>
        private async Task BackflushStockItem(PostAddStockRequestBuilder Request, List<BackFlushTraceableItem> ComponentTraceableItems)
        {
            try
            {
                // A null component list means the backflush carries no traceable component
                // entries.
                AddStockResult addStockResult = await this.DataService.BackflushStockItem(Request, ComponentTraceableItems);

                await PrintAddStockLabel(Request, addStockResult?.SessionGuid);
                FormsToolkit.MessagingService.Current.SendMessage<ToastRequest>(MessageKeys.DisplayToast, new ToastRequest(ToastRequest.ToastType.Success, "Success", $"Backflush Complete - {Request.StockItem?.ItemCode} ({ Request.QuantitySelected})", 3));
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Request.Reset();
                });
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #region ShippingContainers

        /// <summary>
        /// True only when the current container has a non-empty number.
        /// </summary>
        public bool IsBoxSelected
        {
            get
            {
                return !string.IsNullOrEmpty(CurrentBox?.Number);
            }
        }

        /// <summary>
        /// Containers picked during this session; it is handed to the box selection page and
        /// extended by SetCurrentBox.
        /// </summary>
        private List<ShippingContainer> boxes = new List<ShippingContainer>();
        public List<ShippingContainer> Boxes
        {
            get
            {
                return boxes;
            }
            set
            {
                if (object.Equals(boxes, value)) return;

                boxes = value;

                this.OnPropertyChanged("Boxes");
            }
        }

        private ShippingContainer currentBox;
        /// <summary>
        /// The icon and IsBoxSelected both depend on the current container, so the setter notifies
        /// them along with CurrentBox.
        /// </summary>
        public ShippingContainer CurrentBox
        {
            get { return currentBox; }
            set
            {
                if (object.Equals(currentBox, value))
                    return;
                currentBox = value;
                this.OnPropertyChanged("IsBoxSelected");
                this.OnPropertyChanged("ShippingContainerIcon");
                this.OnPropertyChanged("CurrentBox");
            }
        }



        /// <summary>
        /// Recomputed on each read from CurrentBox, which can be null after
        /// ClearShippingContainerCommand.
        /// </summary>
        public string ShippingContainerIcon => MaterialIcons.ShippingConainterIcon(CurrentBox);


        private bool showShippingContainerIcon = true;
        public bool ShowShippingContainerIcon
        {
            get { return showShippingContainerIcon; }
            set
            {
                if (showShippingContainerIcon == value) return;

                showShippingContainerIcon = value;

                this.OnPropertyChanged("ShowShippingContainerIcon");
            }
        }


        /// <summary>
        /// Opens box selection with the session's container list, and any box chosen there goes
        /// through SetCurrentBox.
        /// </summary>
        public async Task HandleShippingContainer()
        {
            try
            {
                var page = new BoxSelection(BoxForeignType.Unknown, 0, "", false, Boxes,
                    async item =>
                    {

                        SetCurrentBox(item);
                    }
                , 1);

                await PushAsync(page);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Makes the container current, remembers it by number and copies its bin to the request
        /// when it has one. Errors are reported, not thrown.
        /// </summary>
        private void SetCurrentBox(ShippingContainer item)
        {
            try
            {
                CurrentBox = item;
                // Containers are de-duplicated by number, so re-selecting the same number adds
                // nothing.
                if (!Boxes.Any(a => a.Number == item.Number))
                {
                    Boxes.Add(item);
                }

                // A container without a bin name leaves the request's bin unchanged.
                if (!string.IsNullOrEmpty(CurrentBox.CurrentBinName))
                {
                    Request.BinName = CurrentBox.CurrentBinName;
                }
                try
                {
                    // A zero quantity takes the usual pallet quantity, for example 0 becomes 24,
                    // while a non-zero quantity is kept. With no stock item it stays 0. A
                    // TargetInvocationException from this assignment is ignored, so the container
                    // and bin changes still stand.
                    Request.QuantitySelected = Request.QuantitySelected == 0 ? Request.StockItem?.UsualPalletStockUnitQty ?? 0 : Request.QuantitySelected;
                }
                catch (TargetInvocationException) { }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public ICommand ClearShippingContainerCommand => new RelayCommand(ClearShippingContainer);

        /// <summary>
        /// Only the current container is cleared; Boxes and the request's bin name keep their
        /// values.
        /// </summary>
        private void ClearShippingContainer()
        {
            try
            {
                CurrentBox = null;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        #endregion

        /// <summary>
        /// Decides whether a newly scanned item is backflushed and returns the answer through a
        /// TaskCompletionSource. The answer comes straight from settings, or from a question sent
        /// over the messaging service. Any exception is reported and the result is false.
        /// </summary>
        private async Task<bool> PromptToBackFlush(StockItem StockItem)
        {
            try
            {
                var proceedTaskCompletion = new TaskCompletionSource<bool>();

                // Both settings are dereferenced below without null checks, so a missing row
                // throws and the method returns false.
                var accessWOPSetting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "AccessWOP");
                var DefaultToBackFlushSetting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultToBackFlush");

                // Needs AccessWOP set to "true" and the AccessWOPBackflush preference, which
                // defaults to true when unset; otherwise the result is false.
                if (accessWOPSetting.Value.ToString().ToLower() == "true" && Preferences.Get("AccessWOPBackflush", true))
                {
                    // Only Manufactured or Both items can be backflushed; any other BOM type
                    // returns false.
                    if (StockItem.BOMItemType == BOMItemType.Manufactured || StockItem.BOMItemType == BOMItemType.Both)
                    {
                        // When DefaultToBackFlush is "true", the result is yes without asking.
                        if (DefaultToBackFlushSetting.Value.ToString().ToLower() == "true")
                        {
                            proceedTaskCompletion.TrySetResult(true);
                        }
                        else
                        {
                            // The answer comes back through OnCompleted, so the await below lasts
                            // until the user responds.
                            MessagingService.Current.SendMessage<MessagingServiceQuestion>(MessageKeys.DisplayQuestion,
                                new MessagingServiceQuestion
                                {
                                    Title = "BackFlush",
                                    Question = "Would you like to backflush components for this item?",
                                    Positive = "Yes",
                                    Negative = "No",
                                    OnCompleted = (proceed) => { proceedTaskCompletion.TrySetResult(proceed); }
                                });
                        }
                    }
                    else
                    {
                        proceedTaskCompletion.TrySetResult(false);
                    }
                }
                else
                {
                    proceedTaskCompletion.TrySetResult(false);
                }

                // Resolves at once when settings decided the result, and otherwise waits for the
                // question's answer.
                return await proceedTaskCompletion.Task;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
            // Reached only after an exception was reported, so a failure means no backflush.
            return false;
        }
    }
}
