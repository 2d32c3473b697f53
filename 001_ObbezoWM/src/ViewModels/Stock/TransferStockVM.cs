/*
 * Drives the screen that moves a selected quantity of one stock item from its current bin to a
 * target bin. The user picks the target from the item's bin list, scans it as a location barcode,
 * or takes it from a scanned or chosen shipping container. LoadDataInternal reads settings and
 * label definitions, can prefill the quantity from a scanned barcode, and returns the candidate
 * bins filtered by whether inspection is required. HandleScan, ItemSelectedCommand and the box
 * methods set TargetBin, whose setter refreshes the flags the view binds to. ContinueCommand then
 * either runs a supplied TransferAction or offers print, stocktake and confirm options, and
 * ActionSelectedBinItems posts the movement through a branch chosen from TransferModel, the
 * transfer ID and the "Picked:" bin names.
 */
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.ViewModels.Stock;
using Obbezo.WM.Views;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
    /// <summary>
    /// Implements scan, shipping container and weighing scale handling so those inputs reach this
    /// view model; the list items are the candidate target bins returned by LoadDataInternal.
    /// </summary>
    public class TransferStockVM : WHListVM<BinItem>, IScanHandler, IShippingContainer, IWeighingScaleHandler
    {
        /// <summary>
        /// Its parameters match the constructor's last four, so callers supply the selection,
        /// loading text, optional barcode and retain flag while the services come from the
        /// container.
        /// </summary>
        public delegate TransferStockVM Factory(BinItemSelection binItemSelection, string actionText, Barcode barcode, bool isRetainSelection);

        /// <summary>
        /// Loading text passed to LoadAction when posting a transfer or running TransferAction; set
        /// once in the constructor.
        /// </summary>
        private string ActionText;

        private bool showShippingContainerIcon = true;
        public bool ShowShippingContainerIcon
        {
            get { return showShippingContainerIcon; }
            set
            {
                if (showShippingContainerIcon == value)
                    return;
                showShippingContainerIcon = value;
                OnPropertyChanged(nameof(ShowShippingContainerIcon));
            }
        }
        #region Bindings
        private BinItemSelection binItemSelection;
        /// <summary>
        /// Setting the selection re-raises every bound property computed from it. Most of those
        /// getters read BinItemSelection.BinItem or other members directly, so the selection must
        /// be non-null before the view reads them.
        /// </summary>
        public BinItemSelection BinItemSelection
        {
            get { return binItemSelection; }
            set
            {
                if (Equals(binItemSelection, value)) return;
                binItemSelection = value;
                OnPropertyChanged(nameof(InspectionRequiredWhenReceive));
                OnPropertyChanged(nameof(ShowStandardBinSelection));
                OnPropertyChanged(nameof(ShowInspectionBinSelection));
                OnPropertyChanged(nameof(BinMovementDescription));
                OnPropertyChanged(nameof(ShowSerials));
                OnPropertyChanged(nameof(HasQuantity));
                OnPropertyChanged(nameof(EnablePrintLabels));
                OnPropertyChanged(nameof(CommandsAvailable));
                OnPropertyChanged(nameof(StockItem));
                OnPropertyChanged(nameof(IsMultiStockTransfer));
                OnPropertyChanged(nameof(IsReplenishmentPutAwayTransfer));
                OnPropertyChanged(nameof(BinItemSelection));
            }
        }

        private string targetBin;
        /// <summary>
        /// An empty or null value means no bin is selected, so BinSelected is false. The
        /// notification list must name every computed property that reads TargetBin, or the view
        /// keeps stale values.
        /// </summary>
        public string TargetBin
        {
            get { return targetBin; }
            set
            {
                if (string.Equals(targetBin, value, StringComparison.Ordinal)) return;
                targetBin = value;
                OnPropertyChanged(nameof(BinSelected));
                OnPropertyChanged(nameof(ShowStandardBinSelection));
                OnPropertyChanged(nameof(ShowInspectionBinSelection));
                OnPropertyChanged(nameof(NoBinSelectedAndListEmpty));
                OnPropertyChanged(nameof(ShowSerials));
                OnPropertyChanged(nameof(CommandsAvailable));
                OnPropertyChanged(nameof(BinMovementDescription));
                OnPropertyChanged(nameof(IsMultiStockTransfer));
                OnPropertyChanged(nameof(IsReplenishmentPickedTransfer));
                OnPropertyChanged(nameof(TargetBin));
            }
        }

        private Action<BinItemSelection> successCallback;
        /// <summary>
        /// Invoked on the main thread with the selection after TransferAction reports success, just
        /// before the page pops.
        /// </summary>
        public Action<BinItemSelection> SuccessCallback
        {
            get { return successCallback; }
            set
            {
                if (Equals(successCallback, value)) return;
                successCallback = value;
                OnPropertyChanged(nameof(SuccessCallback));
            }
        }


        private Func<BinItemSelection, Task<bool>> transferAction;
        /// <summary>
        /// When set, ContinueCommand skips the action menu and the posting logic and awaits this
        /// delegate instead; true triggers SuccessCallback and a pop, while false leaves the page
        /// open.
        /// </summary>
        public Func<BinItemSelection, Task<bool>> TransferAction
        {
            get { return transferAction; }
            set
            {
                if (Equals(transferAction, value))
                    return;
                transferAction = value;
                OnPropertyChanged(nameof(TransferAction));
            }
        }


        private TransferModel transferModel;
        /// <summary>
        /// A non-null model sends the movement down the multi-stock branch, and each post replaces
        /// it with the model PostTransferStock returns. A non-zero TargetWarehouseID selects which
        /// warehouse's bins LoadDataInternal loads.
        /// </summary>
        public TransferModel TransferModel
        {
            get { return transferModel; }
            set
            {
                if (Equals(transferModel, value))
                    return;
                transferModel = value;
                OnPropertyChanged(nameof(IsMultiStockTransfer));
                OnPropertyChanged(nameof(TransferModel));
            }
        }

        private StockListReason stockListReason = StockListReason.StockTransfer;
        /// <summary>
        /// Defaults to StockTransfer; it picks the title, the reason sent with the post, and the
        /// works order and replenishment branches in LoadDataInternal and ActionSelectedBinItems.
        /// </summary>
        public StockListReason StockListReason
        {
            get { return stockListReason; }
            set
            {
                if (stockListReason == value)
                    return;
                stockListReason = value;
                OnPropertyChanged(nameof(TransferStockTitle));
                OnPropertyChanged(nameof(StockListReason));
            }
        }

        private bool disableSelectingTargetBin;
        public bool DisableSelectingTargetBin
        {
            get { return disableSelectingTargetBin; }
            set
            {
                if (disableSelectingTargetBin == value)
                    return;
                disableSelectingTargetBin = value;
                OnPropertyChanged(nameof(DisableSelectingTargetBin));
            }
        }

        private IStockItemCoordinator stockItemCoordinator;
        /// <summary>
        /// Source of the bin list and of bins created from scanned locations; set once from the
        /// constructor.
        /// </summary>
        private IStockItemCoordinator StockItemCoordinator
        {
            get { return stockItemCoordinator; }
            set
            {
                if (Equals(stockItemCoordinator, value))
                    return;
                stockItemCoordinator = value;
                OnPropertyChanged(nameof(StockItemCoordinator));
            }
        }

        /// <summary>
        /// True only when the source bin has BinPriority 6 and a name equal to the configured
        /// inspection bin, which is InspectionReq when the setting is missing. It then limits the
        /// list to inspection-priority bins and chooses the inspection priority for bins created
        /// from scans.
        /// </summary>
        public bool InspectionRequiredWhenReceive => BinItemSelection.BinItem.BinPriority == 6 && BinItemSelection.BinItem.Name == InspectionRequiredBin;
        /// <summary>
        /// Printing needs the put-away permission computed in LoadDataInternal and a selected
        /// quantity above zero.
        /// </summary>
        public bool EnablePrintLabels => CanPrintLabelsAtPutAway && HasQuantity;

        private Barcode barcodeObject;
        /// <summary>
        /// Holds the barcode that opened the page, kept only for stock item barcodes;
        /// LoadDataInternal uses it to prefill the quantity.
        /// </summary>
        public Barcode BarcodeObject
        {
            get { return barcodeObject; }
            set
            {
                if (Equals(barcodeObject, value))
                    return;
                barcodeObject = value;
                OnPropertyChanged(nameof(BarcodeObject));
            }
        }

        #endregion Bindings

        #region BoundProperties
        public override string LoadingMessage => "Loading Bin Locations";
        public bool BinSelected => !string.IsNullOrEmpty(TargetBin);
        private bool showSelectedBin = true;
        /// <summary>
        /// Hidden once a box supplies the target bin, and shown again when the box is cleared.
        /// </summary>
        public bool ShowSelectedBin
        {
            get { return showSelectedBin; }
            set
            {
                if (showSelectedBin == value)
                    return;
                showSelectedBin = value;
                OnPropertyChanged(nameof(ShowSelectedBin));
            }
        }
        /// <summary>
        /// While no bin is chosen and no box is current, exactly one of the standard or inspection
        /// selectors shows; choosing a bin or a box hides both.
        /// </summary>
        public bool ShowStandardBinSelection => !BinSelected && !InspectionRequiredWhenReceive && CurrentBox == null;
        public bool ShowInspectionBinSelection => !BinSelected && InspectionRequiredWhenReceive && CurrentBox == null;
        /// <summary>
        /// Reads source then target, for example A01 ▶ B02; with no target chosen the text ends
        /// after the arrow.
        /// </summary>
        public string BinMovementDescription => BinItemSelection.BinItem.Name + " ▶ " + TargetBin;
        public bool NoBinSelectedAndListEmpty => !BinSelected && IsListEmpty;
        public bool ShowSerials => BinItemSelection.IsTraceable && BinSelected;
        public bool HasQuantity => BinItemSelection.QuantitySelected > 0;

        private SelectSerialsVM selectSerialsVM;
        /// <summary>
        /// Created in the constructor only for traceable selections, otherwise null; HandleScan
        /// forwards unrecognised barcodes to it when present.
        /// </summary>
        public SelectSerialsVM SelectSerialsVM
        {
            get { return selectSerialsVM; }
            private set
            {
                if (Equals(selectSerialsVM, value))
                    return;
                selectSerialsVM = value;
                OnPropertyChanged(nameof(SelectSerialsVM));
            }
        }
        public StockItem StockItem => BinItemSelection.StockItem;

        /// <summary>
        /// Needs a positive quantity plus either a target bin or label printing, matching the
        /// options ContinueCommand can build.
        /// </summary>
        public bool CommandsAvailable => HasQuantity && (EnablePrintLabels || BinSelected);
        /// <summary>
        /// Multi-stock when a TransferModel exists, the selection has a transfer ID above zero, or
        /// the target is Picked:Transfer, unless either replenishment case applies. For example,
        /// target Picked:Replen with a TransferModel set still gives false, so the multi branch in
        /// ActionSelectedBinItems never overlaps the replenishment branches.
        /// </summary>
        private bool IsMultiStockTransfer => ((TransferModel != null) || (BinItemSelection?.ObbezoWABTransferItemID > 0) || TargetBin == "Picked:Transfer") && !IsReplenishmentPickedTransfer && !IsReplenishmentPutAwayTransfer;
        /// <summary>
        /// Moving into the Picked:Replen bin posts a replenishment pick and lifts the
        /// requested-quantity limit.
        /// </summary>
        private bool IsReplenishmentPickedTransfer => TargetBin == "Picked:Replen" ? true : false;
        /// <summary>
        /// Moving out of the Picked:Replen bin posts a replenishment put away.
        /// </summary>
        private bool IsReplenishmentPutAwayTransfer => BinItemSelection.BinItem.Name == "Picked:Replen" ? true : false;

        private bool canPrintLabelsAtPutAway;
        /// <summary>
        /// Set only in LoadDataInternal, and only outside multi-stock transfers; it needs the
        /// AllowLabelPrintingAtPutAway setting to parse as true and at least one matching put-away
        /// label definition.
        /// </summary>
        private bool CanPrintLabelsAtPutAway
        {
            get { return canPrintLabelsAtPutAway; }
            set
            {
                if (canPrintLabelsAtPutAway == value)
                    return;
                canPrintLabelsAtPutAway = value;
                OnPropertyChanged(nameof(EnablePrintLabels));
                OnPropertyChanged(nameof(CommandsAvailable));
                OnPropertyChanged(nameof(CanPrintLabelsAtPutAway));
            }
        }

        private string inspectionRequiredBin;
        /// <summary>
        /// Name of the bin holding goods that await inspection, read from the InspectionRequiredBin
        /// setting; a change re-evaluates the inspection flags.
        /// </summary>
        private string InspectionRequiredBin
        {
            get { return inspectionRequiredBin; }
            set
            {
                if (string.Equals(inspectionRequiredBin, value, StringComparison.Ordinal))
                    return;
                inspectionRequiredBin = value;
                OnPropertyChanged(nameof(InspectionRequiredWhenReceive));
                OnPropertyChanged(nameof(ShowStandardBinSelection));
                OnPropertyChanged(nameof(ShowInspectionBinSelection));
                OnPropertyChanged(nameof(InspectionRequiredBin));
            }
        }

        private bool isSortAscending = true;
        /// <summary>
        /// True makes the next SortCommand press sort descending and false makes it sort ascending;
        /// LoadDataInternal resets it to true after each load.
        /// </summary>
        private bool IsSortAscending
        {
            get { return isSortAscending; }
            set
            {
                if (isSortAscending == value)
                    return;
                isSortAscending = value;
                OnPropertyChanged(nameof(SortCommand));
                OnPropertyChanged(nameof(IsSortAscending));
            }
        }

        /// <summary>
        /// Put-away label definitions that fit this item, most specific first; filled by
        /// LoadDataInternal and used by PrintLabelsCommand.
        /// </summary>
        List<LabelDefinition> AdhocLabelDefinitions = new List<LabelDefinition>();

        /// <summary>
        /// Stock transfer label definitions for this item, filtered and ordered like the put-away
        /// ones; a non-empty list adds the stock transfer print option.
        /// </summary>
        List<LabelDefinition> StockTransferLabelDefinitions = new List<LabelDefinition>();

        /// <summary>
        /// Asked by ItemSelectedCommand before a tapped bin may become the target.
        /// </summary>
        ItemCanTapHandler oStockItemCanTapHandler = new ItemCanTapHandler();

        private bool isUserAccessDynamicStocktake;
        /// <summary>
        /// True when the AccessDynamicStocktake setting reads TRUE in any letter case; the
        /// stocktake option is then offered, and only for warehouse transfers with a bin selected.
        /// </summary>
        private bool IsUserAccessDynamicStocktake
        {
            get { return isUserAccessDynamicStocktake; }
            set
            {
                if (isUserAccessDynamicStocktake == value)
                    return;
                isUserAccessDynamicStocktake = value;
                OnPropertyChanged(nameof(IsUserAccessDynamicStocktake));
            }
        }

        /// <summary>
        /// These texts are both the menu items ContinueCommand shows and the case labels its
        /// callback matches, so changing one changes both.
        /// </summary>
        const string PRINT_LABELS = "Print Labels";
        const string DYNAMIC_STOCKTAKE_TARGET_BIN = "Dynamic Stocktake Target Bin";
        const string PRINT_STOCKTRANSFER_LABELS = "Print Stock Transfer Labels";
        const string CONFIRM_MOVEMENT = "Confirm Movement";
        const string CANCEL = "Cancel";

        /// <summary>
        /// Reasons not listed here, including the default StockTransfer, fall back to Transfer
        /// Stock.
        /// </summary>
        public string TransferStockTitle
        {
            get
            {
                switch(StockListReason)
                {
                    case StockListReason.Enquiry:
                        return "Enquiry";
                    case StockListReason.GoodsIn:
                        return "Inspection";
                    case StockListReason.Putaway:
                        return "Putaway";
                    case StockListReason.PutBack:
                        return "Put Back";
                    case StockListReason.Replenishment:
                        return "Replenishment";
                    case StockListReason.WaveByStockItem:
                        return "Wave Put Away";
                    case StockListReason.WorksOrder:
                        return "Works Order Unissue";
                    case StockListReason.WarehouseTransfer:
                        return "Single Item Transfer";
                    case StockListReason.WarehouseTransferMulti:
                        return "W/W Transfer";
                    default:
                        return "Transfer Stock";

                }
            }
        }

        #endregion BoundProperties

        #region Scan Handling
        /// <summary>
        /// Routes a scan by barcode type. Every exception, including the unrecognised barcode one
        /// thrown below, goes to the error handler instead of reaching the caller.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.Location:
                        // Matches the scanned location against the loaded bin list by exact name;
                        // the first match becomes the target.
                        IEnumerable<BinItem> newBins = ListItems.Where(c => c.Name == barcode.DisplayName);

                        if (newBins.Count() == 0)
                        {
                            // Declining leaves TargetBin unchanged.
                            if (!await RequestYesNo("Invalid Location", "This item does not have a location at " + barcode.DisplayName + " - Would you like to create it?"))
                                return;

                            BinItem newBin = null;

                            // Items awaiting inspection get the new bin at the inspection receipts
                            // priority, the same priority LoadDataInternal keeps for them; other
                            // items get the standard issue priority.
                            if (InspectionRequiredWhenReceive)
                                newBin = await StockItemCoordinator.CreateBinLocation(BinItemSelection.StockItemID, barcode.DisplayName, BinItemSelection.WarehouseID, DespatchBin: false, binAllocationPriority: BinAllocationPriority.NominatedReceiptsInspectionBin);
                            else
                                newBin = await StockItemCoordinator.CreateBinLocation(BinItemSelection.StockItemID, barcode.DisplayName, BinItemSelection.WarehouseID, DespatchBin: false, binAllocationPriority: BinAllocationPriority.CreatedLocationStandardIssue);

                            // The new bin joins the item's own bin collection when that exists; it
                            // is not added to ListItems.
                            if (BinItemSelection.StockItem?.BinItems != null)
                                BinItemSelection.StockItem.BinItems.Add(newBin);

                            TargetBin = newBin.Name;
                            return;
                        }

                        TargetBin = newBins.First().Name;
                        break;
                    case BarcodeType.StockItem:
                    case BarcodeType.Complex:
                        // Only barcodes for the item being moved count toward the quantity; a
                        // barcode for another item, or an unknown one, raises an alert naming the
                        // expected item code.
                        if (barcode.ForeignID == BinItemSelection.StockItem?.StockItemID)
                        {
                            if (BinItemSelection.IncreaseQuantityCommand.CanExecute(null))
                            {
                                // Records batch or serial details from the barcode, with
                                // fill-to-available off, before the increase command runs with the
                                // same barcode.
                                await BinItemSelection.AddComplexTraceableToStockQuantityRecord(barcode, false);

                                BinItemSelection.IncreaseQuantityCommand.Execute(barcode);
                            }
                            else
                                RequestAlert("Error", "The scanned item is not required.", "OK", WMSoundPlayer.Sounds.Error);
                        }
                        else
                        {
                            // The local lookup only serves to name the scanned item in the alert.
                            StockItem item = await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == barcode.ForeignID, false);
                            if (item != null)
                                RequestAlert("Error", $"Item {item.ItemCode} is not currently being moved, please pick Item {BinItemSelection.StockItem?.ItemCode}", "Ok", WMSoundPlayer.Sounds.Error);
                            else
                                RequestAlert("Error", $"Item not recognised, please pick Item {BinItemSelection.StockItem?.ItemCode}", "Ok", WMSoundPlayer.Sounds.Error);
                        }

                        break;

                    case BarcodeType.Bag:
                    case BarcodeType.Box:
                    case BarcodeType.Container:
                    case BarcodeType.Pallet:
                    case BarcodeType.Tote:
                        // The box type is the barcode type's offset from Bag, so the
                        // container barcode types Bag through Tote must
                        // stay in the same order as the ShippingContainerType values.
                        ShippingContainer newBox = await Classses.BarcodeClass.ValidateAndCreateNewBox(barcode.DisplayName, barcode.Value, (ShippingContainerType)(barcode.Type - BarcodeType.Bag), "", 0);
                        // The validated box becomes current, which also sets the target bin from
                        // it.
                        await SetCurrentBox(newBox);
                        break;

                    default:
                        // Other barcode types go to the serial selector for traceable items;
                        // without one the scan is rejected.
                        if (this.SelectSerialsVM != null)
                            await this.SelectSerialsVM.HandleScan(barcode);
                        else
                            throw new DontLogWithAppCenterException("Barcode not recognised");
                        break;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        #endregion Scan Handling

        #region Constructors
        /// <summary>
        /// Unless isRetainSelection is true, earlier selections on binItemSelection are cleared
        /// before it is stored. Failures go to the error handler rather than out of the
        /// constructor.
        /// </summary>
        public TransferStockVM(IWABDataService oService, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator stockItemCoordinator, BinItemSelection binItemSelection, string actionText, Barcode barcode, bool isRetainSelection)
            : base(oService, repo, errorHandler)
        {
            try
            {
                if (!isRetainSelection)
                    binItemSelection.ClearSelected();
                ActionText = actionText;
                BinItemSelection = binItemSelection;
                this.StockItemCoordinator = stockItemCoordinator;

                // Subscribes so that quantity changes made on the selection itself refresh
                // HasQuantity and the command flags.
                if (BinItemSelection is System.ComponentModel.INotifyPropertyChanged NotifyPropertyChanged)
                    NotifyPropertyChanged.PropertyChanged += NotifyPropertyChanged_PropertyChanged;

                // Traceable items get a serial selector; its presence also decides whether
                // unrecognised scans are forwarded or rejected.
                if (binItemSelection.IsTraceable)
                    this.SelectSerialsVM = AppContainer.Container.Resolve<SelectSerialsVM.Factory>().Invoke(binItemSelection, true);

                if (barcode != null && barcode.Type == BarcodeType.StockItem)
                    BarcodeObject = barcode;
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }



        }
        #endregion Constructors

        #region Events
        /// <summary>
        /// Only the selected-quantity change is relayed; other property changes on the selection
        /// are ignored here.
        /// </summary>
        private void NotifyPropertyChanged_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == BinItemSelection.FIELD_QUANTITY_SELECTED)
                {
                    OnPropertyChanged(nameof(HasQuantity));
                    OnPropertyChanged(nameof(CommandsAvailable));
                    OnPropertyChanged(nameof(EnablePrintLabels));
                }
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        #endregion Events
        /// <summary>
        /// Creates a dynamic stocktake for the target bin in the logged-in user's warehouse, then
        /// opens the first bin the service returns; an empty bin list shows an alert instead.
        /// </summary>
        private async Task ActionDynamicStocktake()
        {
            try
            {
                Stocktake newStocktake = await this.DataService.CreateDynamicStocktakeForBin((await Models.Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID, TargetBin);

                List<StocktakeBin> stocktakeBin = await this.DataService.GetDynamicStocktakeBins(newStocktake.StocktakeID);

                if (stocktakeBin.Count > 0)
                    await PushAsync(new DynamicStocktakeItemList(stocktakeBin.FirstOrDefault()));
                else
                    RequestAlert("Error", $"Dynamic stock take creation failed for bin '{TargetBin}'.", "OK", WMSoundPlayer.Sounds.Attention);
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Runs when the user picks Confirm Movement. It checks quantity and serials, then takes
        /// one path (multi-stock transfer, replenishment pick, replenishment put away, or the plain
        /// transfer at the end), each ending with page pops and refresh messages.
        /// </summary>
        private async Task ActionSelectedBinItems()
        {
            try
            {
                // For example, 6 selected against 5 requested is rejected, except when moving into
                // Picked:Replen.
                if (BinItemSelection.QuantitySelected > BinItemSelection.QuantityRequested && !IsReplenishmentPickedTransfer)
                {
                    RequestAlert("Validation Error", "Cannot select more than the original quantity.", "OK", WMSoundPlayer.Sounds.Attention);
                    return;
                }

                // Traceable items need the recorded batch or serial quantity to equal the selected
                // quantity; 3 selected against 2 recorded is rejected.
                if (BinItemSelection.IsTraceable && BinItemSelection.TraceableItemsQuantitySelected != BinItemSelection.QuantitySelected)
                {
                    RequestAlert("Validation Error", "Batch/serial number quantity does not match selected quantity.", "OK", WMSoundPlayer.Sounds.Attention);
                    return;
                }


                if (IsMultiStockTransfer)
                {
                    await LoadAction(async () =>
                    {
                        // The returned model replaces the current one, so later lines on this
                        // transfer post against it.
                        TransferModel = await DataService.PostTransferStock(BinItemSelection, TargetBin, TransferModel, StockListReason);

                        // Pages further back in the stack hold their own reference to the
                        // transfer, so the updated model is pushed into them.
                        TransferStockGrouped transferGroupedpage = NavigationStack.Where(w => w.GetType() == typeof(TransferStockGrouped)).FirstOrDefault() as TransferStockGrouped;
                        if (transferGroupedpage != null)
                            transferGroupedpage.ViewModel.TransferModel = TransferModel;

                        TransferStockBinSelection transferpage = NavigationStack.Where(w => w.GetType() == typeof(TransferStockBinSelection)).FirstOrDefault() as TransferStockBinSelection;
                        if (transferpage != null)
                            transferpage.TransferModel = TransferModel;

                        FormsToolkit.MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", BinItemSelection.ItemCode + " transferred", 3));
                    }, ActionText);

                    // Once the whole transfer is complete, the grouped, bin selection and Transfer
                    // pages leave the stack, and the Transfer page's view model is disposed.
                    if (TransferModel != null && TransferModel.Status == TransferModel.TransferStatus.Complete)
                    {
                        // Iterates a copy because RemovePage changes NavigationStack.
                        foreach (Page page in NavigationStack.ToList())
                        {
                            if (page.GetType() == typeof(TransferStockBinSelection) || page.GetType() == typeof(TransferStockGrouped) || page.GetType() == typeof(Views.Transfer.Transfer))
                            {
                                RemovePage(page);

                                if (page.GetType() == typeof(Views.Transfer.Transfer))
                                    ((Views.Transfer.Transfer)page).ViewModel.Dispose();
                            }
                        }
                    }

                    // Listeners on these three channels reload their lists.
                    MessagingCenter.Send<object>(new object(), "TransferRefresh");
                    MessagingCenter.Send<object>(new object(), "PutAwayListRefresh");
                    MessagingCenter.Send<object>(new object(), "TransferListRefresh");

                    // After this page pops, any TransferStock pages still in the stack are removed
                    // as well.
                    await PopAsync();
                    foreach (Page page in NavigationStack.ToList())
                    {
                        if (page.GetType() == typeof(TransferStock))
                            RemovePage(page);
                    }
                    return;
                }

                if (IsReplenishmentPickedTransfer)
                {
                    // Posting and the pop both run inside LoadAction; the refresh message is sent
                    // after it returns.
                    await LoadAction(async () =>
                    {
                        await DataService.PostReplenishmentPicked(BinItemSelection);

                        await PopAsync();

                    }, "Posting Replenishment Pick");

                    MessagingCenter.Send<object>(new object(), "ReplenishmentToPickRefresh");

                    return;
                }

                if (IsReplenishmentPutAwayTransfer)
                {
                    await LoadAction(async () =>
                    {
                        await DataService.PostReplenishmentPutAway(BinItemSelection);

                        await PopAsync();
                    }, "Posting Replenishment Put Away");

                    MessagingCenter.Send<object>(new object(), "ReplenishmentToPutAwayRefresh");
                    return;
                }

                await LoadAction(async () =>
                {
                    // A current box adds its ID, number and type to the selection so they are sent
                    // with the post.
                    if (CurrentBox != null)
                    {
                        BinItemSelection.PackageID = CurrentBox.ShippingContainerID;
                        BinItemSelection.PackageNumber = CurrentBox.Number;
                        BinItemSelection.ShippingContainerType = CurrentBox.ShippingContainerType;
                    }

                    await DataService.PostTransferStock(BinItemSelection, TargetBin, null, StockListReason);

                    // Works order movements are reported as un-issued and all others as put away.
                    if(StockListReason == StockListReason.WorksOrder)
                        FormsToolkit.MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", BinItemSelection.ItemCode + " Un-Issued", 3));
                    else
                        FormsToolkit.MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", BinItemSelection.ItemCode + " Put Away", 3));

                }, ActionText);

                // The page pops after LoadAction returns, then the selection itself is sent as the
                // message sender to the works order or put-away listeners.
                await PopAsync();

                if (StockListReason == StockListReason.WorksOrder)
                    MessagingCenter.Send<object>(BinItemSelection, "WorksOrderUnIssued");
                else
                    MessagingCenter.Send<object>(BinItemSelection, "PutAwayListRefresh");
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #region Command
        /// <summary>
        /// A tapped bin becomes the target only if the tap handler allows it.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command<BinItem>(async (item) =>
        {
            try
            {
                if (await oStockItemCanTapHandler.CanTapSelection(item))
                {
                    TargetBin = item.Name;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        });

        /// <summary>
        /// With a TransferAction set, the page pops only on a true result. Otherwise the menu is
        /// built from the current state: Print Labels when enabled, then, with a target bin, the
        /// optional stocktake and transfer label entries followed by Confirm Movement. With
        /// neither, only Cancel is offered.
        /// </summary>
        public ICommand ContinueCommand =>
            new NoOverlapCommand(new Command(async () =>
            {
                try
                {
                    if (TransferAction != null)
                    {
                        await LoadAction(async () =>
                        {
                            if (await TransferAction(BinItemSelection))
                            {
                                Device.BeginInvokeOnMainThread(() => SuccessCallback?.Invoke(BinItemSelection));
                                await PopAsync();
                            }
                        }, ActionText);
                        return;
                    }

                    List<string> options = new List<string>();

                    if (EnablePrintLabels)
                        options.Add(PRINT_LABELS);

                    if (BinSelected)
                    {
                        if (StockListReason == StockListReason.WarehouseTransfer && IsUserAccessDynamicStocktake)
                        {
                            options.Add(DYNAMIC_STOCKTAKE_TARGET_BIN);
                        }

                        if (EnablePrintLabels && StockTransferLabelDefinitions.Count > 0)
                            options.Add(PRINT_STOCKTRANSFER_LABELS);

                        options.Add(CONFIRM_MOVEMENT);
                    }

                    // The choice comes back through OnCompleted; Cancel or any other text matches
                    // no case and does nothing.
                    FormsToolkit.MessagingService.Current.SendMessage<MessagingServiceChoice>("DisplayBlockingQuestion", new MessagingServiceChoice()
                    {
                        Items = options.ToArray(),
                        Cancel = CANCEL,
                        Title = "Action",
                        OnCompleted = async (result) =>
                        {
                            switch (result)
                            {
                                case PRINT_LABELS:
                                    PrintLabelsCommand.Execute(null);
                                    break;
                                case DYNAMIC_STOCKTAKE_TARGET_BIN:
                                    await ActionDynamicStocktake();
                                    break;
                                case PRINT_STOCKTRANSFER_LABELS:
                                    PrintStockTransferLabelsCommand.Execute(null);
                                    break;
                                case CONFIRM_MOVEMENT:
                                    await ActionSelectedBinItems();
                                    break;
                            }
                        }
                    });

                }
                catch(Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                }
            }));

        public ICommand PrintLabelsCommand =>
            new NoOverlapCommand(new Command(async () =>
            {
                try
                {
                    // EnablePrintLabels requires CanPrintLabelsAtPutAway, which is set only when
                    // at least one put-away definition exists, so AdhocLabelDefinitions.First
                    // below has an entry to return.
                    if (EnablePrintLabels)
                    {
                        Setting setting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");

                        // The (int) cast drops any fraction, so 2.5 selected requests labels for
                        // 2. The most specific put-away definition is the override, and the
                        // request opens a confirmation page rather than printing at once.
                        PrintLabelRequest oRequest = new PrintLabelRequest()
                        {                           
                            Description = BinItemSelection.StockItem?.ItemCode,
                            Detail = BinItemSelection.StockItem?.ItemName,
                            IsTraceable = BinItemSelection.StockItem?.IsTraceable ?? false,
                            TraceableType = BinItemSelection.StockItem?.TraceableType ?? TraceableType.None,
                            ForeignID = BinItemSelection.StockItem?.StockItemID ?? 0,
                            Quantity = (int)BinItemSelection.QuantitySelected,
                            StockItemCode = BinItemSelection.StockItem?.ItemCode,
                            WarehouseID = Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID,
                            Labels = AdhocLabelDefinitions,                            
                            Serials = BinItemSelection.TraceableItems?.Select(c => new PrintLabelRequest.LabelTraceInfo() { IdentificationNo = c.IdentificationNo, Quantity = c.QuantitySelected, TraceableType = c.TraceableTypeEnum }).ToList(),
                            IsLabelRequiredPerBatch = BinItemSelection.StockItem?.IsLabelRequiredPerBatch ?? false,
                            OverrideLabel = AdhocLabelDefinitions.First(),
                            Source = PrintLabelRequest.SourceType.General,
                            PrinterName = setting?.Value,
                        };

                        await PushAsync(new ConfirmLabelPrinting(oRequest));
                    }
                }
                catch(Exception ex)
                {
                    ErrorHandler.HandleError(ex);
                }
            }));

        public ICommand PrintStockTransferLabelsCommand =>
            new NoOverlapCommand(new Command(async () =>
            {
                try
                {
                    // Builds one request for a single stock transfer label keyed by the bin item
                    // ID, carrying the selected quantity and the target bin, and sends it straight
                    // to the service with no confirmation page.
                    Setting setting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");

                    PrintLabelRequest oRequest = new PrintLabelRequest()
                    {
                        Description = BinItemSelection.StockItem?.ItemCode,
                        Detail = BinItemSelection.StockItem?.ItemName,
                        IsTraceable = BinItemSelection.StockItem?.IsTraceable ?? false,
                        TraceableType = BinItemSelection.StockItem?.TraceableType ?? TraceableType.None,
                        ForeignID = BinItemSelection.BinItemID,
                        SingleLabel = true, //Preferred to print one label per item.
                        Quantity = 1,
                        StockQuantitySelected = BinItemSelection.QuantitySelected,
                        StockItemCode = BinItemSelection.StockItem?.ItemCode,
                        WarehouseID = Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID,
                        Labels = StockTransferLabelDefinitions,
                        Serials = BinItemSelection.TraceableItems?.Select(c => new PrintLabelRequest.LabelTraceInfo() { IdentificationNo = c.IdentificationNo, Quantity = c.QuantitySelected, TraceableType = c.TraceableTypeEnum }).ToList(),
                        IsLabelRequiredPerBatch = BinItemSelection.StockItem?.IsLabelRequiredPerBatch ?? false,
                        OverrideLabel = StockTransferLabelDefinitions.FirstOrDefault(),
                        Source = PrintLabelRequest.SourceType.StockTransfer,
                        PrinterName = setting?.Value,
                        TargetBinName = TargetBin
                    };

                    List<PrintLabelRequest> printLabelRequestsList = new List<PrintLabelRequest>();
                    printLabelRequestsList.Add(oRequest);
                    await LoadAction(async () =>
                    {
                        await DataService.PrintLabels(printLabelRequestsList);
                    }, "Printing Stock Transfer Labels");
                }
                catch (Exception ex)
                {
                    ErrorHandler.HandleError(ex);
                }
            }));

        public ICommand SortCommand =>
            new NoOverlapCommand(new Command(() =>
            {
                try
                {
                    // The list is keyed on BinPriority, and negating the key gives descending
                    // order, so priorities 1, 3, 5 come out as 5, 3, 1. Each press flips the
                    // direction.
                    if (IsSortAscending)
                    {
                        ListItems.Sort((w) => (w.BinPriority * -1)); //Descending Order
                        IsSortAscending = false;
                    }
                    else
                    {
                        ListItems.Sort((w) => w.BinPriority); //Ascending Order
                        IsSortAscending = true;
                    }

                }
                catch(Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                }
            }));

        /// <summary>
        /// Only catch-weight items without batch or serial tracking accept weighings. The quantity
        /// is set to the weight minus one and the increase command then runs; for example, 12.5
        /// sets 11.5 before the increase.
        /// </summary>
        public async Task HandleWeight(decimal Quantity)
        {
            try
            {
                if (BinItemSelection.StockItem.IsEnableCatchWeight && BinItemSelection.StockItem.TraceableType == TraceableType.None)
                {
                    BinItemSelection.QuantitySelected = (Quantity - (Decimal)1.00);
                    BinItemSelection.IncreaseQuantityCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #endregion Command
        #region IShippingContainer

        /// <summary>
        /// A box counts as selected only when it has a non-empty number.
        /// </summary>
        public bool IsBoxSelected => !string.IsNullOrEmpty(CurrentBox?.Number);

        private List<Models.Objects.Stock.ShippingContainer> boxes = new List<Models.Objects.Stock.ShippingContainer>();
        /// <summary>
        /// Boxes seen on this page, unique by number; SetCurrentBox adds new ones and the box
        /// selection page receives this list.
        /// </summary>
        public List<Models.Objects.Stock.ShippingContainer> Boxes
        {
            get { return boxes; }
            set
            {
                if (Equals(boxes, value))
                    return;
                boxes = value;
                OnPropertyChanged(nameof(Boxes));
            }
        }

        private ShippingContainer currentBox;
        /// <summary>
        /// A current box hides both bin selectors and changes the container icon.
        /// </summary>
        public ShippingContainer CurrentBox
        {
            get { return currentBox; }
            set
            {
                if (Equals(currentBox, value))
                    return;
                currentBox = value;
                OnPropertyChanged(nameof(ShowStandardBinSelection));
                OnPropertyChanged(nameof(ShowInspectionBinSelection));
                OnPropertyChanged(nameof(IsBoxSelected));
                OnPropertyChanged(nameof(ShippingContainerIcon));
                OnPropertyChanged(nameof(CurrentBox));
            }
        }

        public string ShippingContainerIcon => MaterialIcons.ShippingConainterIcon(CurrentBox);

        public async Task HandleShippingContainer()
        {
            try 
            {
                // The selection page gets the boxes known so far, and the box the user picks comes
                // back through the callback into SetCurrentBox.
                BoxSelection page = new BoxSelection(BoxForeignType.None, 0, "", false, Boxes, async (item) =>
                {
                    await SetCurrentBox(item);
                }, 1);

                await PushAsync(page);
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// The target bin comes from the box's current bin, or from the selection's bin when the
        /// box has none, and the selected-bin display is hidden.
        /// </summary>
        private async Task SetCurrentBox(ShippingContainer item)
        {
            try
            {

                {
                    CurrentBox = item;

                    if (!this.Boxes.Any(a => a.Number == item.Number))
                        this.Boxes.Add(item);

                    if (string.IsNullOrEmpty(CurrentBox.CurrentBinName))
                    {
                        this.TargetBin = BinItemSelection.BinName;
                    }
                    else
                    {
                        TargetBin = CurrentBox.CurrentBinName;
                    }

                    ShowSelectedBin = false;

                    // A zero quantity defaults to the item's usual pallet quantity, or 0 without a
                    // stock item; for example, 0 with a usual pallet quantity of 40 becomes 40,
                    // while a non-zero selection is kept.
                    this.BinItemSelection.QuantitySelected = (this.BinItemSelection.QuantitySelected == 0) ? (this.BinItemSelection.StockItem?.UsualPalletStockUnitQty ?? 0) : this.BinItemSelection.QuantitySelected;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public ICommand ClearShippingContainerCommand
        {
            get
            {
                return new RelayCommand(ClearShippingContainer);
            }
        }

        /// <summary>
        /// Undoes SetCurrentBox. Clearing the target makes BinSelected false, so with no box
        /// current a bin selector shows again.
        /// </summary>
        void ClearShippingContainer()
        {
            try
            {
                CurrentBox = null;
                TargetBin = "";
                ShowSelectedBin = true;
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #endregion IShippingContainer

        /// <summary>
        /// Reads settings and label definitions before loading bins, because
        /// CanPrintLabelsAtPutAway and InspectionRequiredWhenReceive depend on them. Returns null
        /// for replenishment, after a declined warehouse prompt, or on any error.
        /// </summary>
        protected override async Task<IEnumerable<BinItem>> LoadDataInternal()
        {
            try
            {
                Setting isUserAccessDynamicStocktakeCheck = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "AccessDynamicStocktake");
                // A missing setting row leaves dynamic stocktake access off.
                if (isUserAccessDynamicStocktakeCheck?.Value?.ToUpper() == "TRUE")
                {
                    IsUserAccessDynamicStocktake = true;
                }
                // Put-away definitions are read here and narrowed below to this item's label
                // target.
                List<LabelDefinition> oLabelDefinitions = await LocalRepo.QueryList<LabelDefinition>(c => (int)c.Context == (int)LabelContext.PutAway);

                LabelTarget labelTarget = LabelTools.GetLabelTarget(BinItemSelection.StockItem);

                // This keeps definitions that are generic (ID 0) or match the item's group or
                // item. Ordering by item, then group, puts the most specific first, and
                // PrintLabelsCommand uses that first entry as the override label.
                AdhocLabelDefinitions = oLabelDefinitions.Where(c => (c.ProductGroupID == 0 || c.ProductGroupID == BinItemSelection.StockItem?.ProductGroupID) && (c.StockItemID == 0 || c.StockItemID == BinItemSelection.StockItem?.StockItemID) && c.Target == labelTarget).OrderByDescending(c => c.StockItemID).ThenByDescending(c => c.ProductGroupID).ToList();

                // Outside multi-stock transfers, printing needs the setting to parse as true
                // (bool.TryParse ignores case) and at least one matching definition; a missing or
                // unparsable value counts as false.
                if (!this.IsMultiStockTransfer)
                {
                    Setting printLabelSetting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "AllowLabelPrintingAtPutAway");
                    bool.TryParse(printLabelSetting?.Value, out bool printLabel);
                    CanPrintLabelsAtPutAway = printLabel && AdhocLabelDefinitions.Count > 0;
                }
                
                oLabelDefinitions = await LocalRepo.QueryList<LabelDefinition>(c => (int)c.Context == (int)LabelContext.StockTransfer);

                StockTransferLabelDefinitions = oLabelDefinitions.Where(c => (c.ProductGroupID == 0 || c.ProductGroupID == BinItemSelection.StockItem?.ProductGroupID) && (c.StockItemID == 0 || c.StockItemID == BinItemSelection.StockItem?.StockItemID) && c.Target == labelTarget).OrderByDescending(c => c.StockItemID).ThenByDescending(c => c.ProductGroupID).ToList();

                var setting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "InspectionRequiredBin");
                // A missing setting falls back to InspectionReq.
                InspectionRequiredBin = setting?.Value ?? "InspectionReq";

                // For a works order un-issue of a traceable item, the traceable list is replaced
                // with what the works order line issued from this bin, and the record is marked to
                // alter and to select from those items.
                if(StockListReason == StockListReason.WorksOrder)
                {
                    if(BinItemSelection.IsTraceable)
                    {
                        BinItemSelection.FunctionType = StockQuantityRecord.FunctionTypes.AlterRecord;
                        BinItemSelection.SelectFromCurrentItemsList = true;
                        BinItemSelection.TraceableItems.Clear();
                        IEnumerable<TraceableItem> traceableItems = await this.DataService.GetTraceableItemsFromWOIssueHistory(BinItemSelection.WorksOrderLineID, BinItemSelection.BinItemID);
                        if (traceableItems != null)
                        {
                            foreach (TraceableItem traceableItem in traceableItems)
                            {
                                BinItemSelection.TraceableItems.Add(traceableItem);
                            }
                        }
                    }
                }
                else if (BarcodeObject?.Type == BarcodeType.StockItem && BinItemSelection.IncreaseQuantityCommand.CanExecute(null))
                {
                    bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "SingleStkTfrSetRequiredToBatchToAvailableQuantity").Result?.Value, out bool fillToAvailable);

                    await BinItemSelection.AddComplexTraceableToStockQuantityRecord(BarcodeObject, fillToAvailable);

                    if (!fillToAvailable)
                        BinItemSelection.IncreaseQuantityCommand.Execute(BarcodeObject);
                }

                IEnumerable<BinItem> items;
                // Replenishment shows no bin list.
                if (StockListReason == StockListReason.Replenishment)
                    return null;
                else
                    items = await StockItemCoordinator.GetBins(BinItemSelection.StockItem, LoadAction, BinItemSelection.BinItemID, excludePicked: true, warehouseID: TransferModel?.TargetWarehouseID ?? 0 );

                // A transfer into another warehouse with no bins for the item asks the user.
                // Declining pops the page on the main thread and returns no list; accepting
                // continues with the empty list.
                if (TransferModel != null && TransferModel.TargetWarehouseID != 0 && items.Count() == 0)
                {
                    if (!await RequestYesNo("Warning", "This warehouse is not configured in stock for the item.  Do you want to add the warehouse to this stock item?"))
                    {
                        Device.BeginInvokeOnMainThread(NoStockBack);
                        return null;
                    }
                }

                // Inspection items see only inspection-priority bins; all others see every bin
                // except those with that priority or the inspection bin's name.
                if (InspectionRequiredWhenReceive)
                    items = items.Where(w => w.BinPriority == (long)BinAllocationPriority.NominatedReceiptsInspectionBin);
                else
                    items = items.Where(w => ((w.BinPriority != (long)BinAllocationPriority.NominatedReceiptsInspectionBin) && (w.Name != InspectionRequiredBin)));

                // Resets the sort flag so the next SortCommand press sorts descending.
                this.IsSortAscending = true;
                return items;
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Scheduled on the main thread after the warehouse prompt is declined.
        /// </summary>
        async void NoStockBack()
        {
            await PopAsync();
        }
    }
}
