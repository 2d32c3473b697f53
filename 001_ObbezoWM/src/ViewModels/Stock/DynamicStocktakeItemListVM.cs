/*
 * Runs a dynamic stocktake count for one bin. It loads the bin's count lines from the data
 * service, updates them from scans, taps and batch-weight entries, adds found items, and posts the
 * confirmed counts. StocktakeBin must be set before data loads, because loading, booking and
 * confirming all read it, and its status decides whether counting is open. The constructor reads
 * three local settings that control expected-quantity display, per-batch line matching and
 * offering transfers from other bins. Scans and the add-found-item page both go through
 * BookAction, which either books the item directly or pushes a transfer page whose success
 * callback books it. ConfirmCommand posts the confirmed lines and then either reloads for a
 * recount or closes the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using FormsToolkit;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace Obbezo.WM.ViewModels.Stock
{
    /// <summary>
    /// A list view model over StocktakeCountItem lines that also receives barcode scans as an
    /// IScanHandler.
    /// </summary>
    public class DynamicStocktakeItemListVM : WHListWithSearchVM<StocktakeCountItem>, IScanHandler
    {
        #region Properties

        /// <summary>
        /// The bin being counted. Setting it raises PropertyChanged, which the handler in this
        /// class uses to recompute AllowItemCounting from the bin status.
        /// </summary>
        private StocktakeBin _StocktakeBin;
        public StocktakeBin StocktakeBin
        {
            get { return _StocktakeBin; }
            set
            {
                if (Equals(_StocktakeBin, value)) return;
                _StocktakeBin = value;
                // Raising this notification is what drives
                // DynamicStocktakeItemListVM_PropertyChanged, so assigning the same bin again does
                // not reset counting mode.
                OnPropertyChanged(nameof(StocktakeBin));
            }
        }
        /// <summary>
        /// True while the operator may change counts. It is false for a bin that is not Open until
        /// RecountCommand is confirmed.
        /// </summary>
        private bool _AllowItemCounting;

        public bool AllowItemCounting
        {
            get { return _AllowItemCounting; }
            set
            {
                if (_AllowItemCounting == value) return;
                _AllowItemCounting = value;
                // ViewMode is computed from this field and has no setter of its own, so its change
                // must be raised here for bindings to refresh.
                OnPropertyChanged(nameof(ViewMode));
                OnPropertyChanged(nameof(AllowItemCounting));
            }
        }

        /// <summary>
        /// The inverse of AllowItemCounting, exposed so the view can bind read-only layouts
        /// directly.
        /// </summary>
        public bool ViewMode => !AllowItemCounting;
        /// <summary>
        /// Loaded from the ShowExpectedQuantityOnDynamicStocktake setting. It defaults to false
        /// when the setting is missing or does not parse.
        /// </summary>
        private bool _ShowExpectedQuantity;

        public bool ShowExpectedQuantity
        {
            get { return _ShowExpectedQuantity; }
            set
            {
                if (_ShowExpectedQuantity == value) return;
                _ShowExpectedQuantity = value;
                OnPropertyChanged(nameof(ShowExpectedQuantity));
            }
        }

        /// <summary>
        /// Loaded from the StocktakePerBatch setting. When true, scans and found items for
        /// batch-serial stock are matched or added per batch instead of per stock item.
        /// </summary>
        private bool _StocktakePerBatch;

        private bool StocktakePerBatch
        {
            get { return _StocktakePerBatch; }
            set
            {
                if (_StocktakePerBatch == value) return;
                _StocktakePerBatch = value;
                OnPropertyChanged(nameof(StocktakePerBatch));
            }
        }
        /// <summary>
        /// Loaded from the AllowTransferDuringDynamicStocktake setting. When true, BookAction
        /// offers to move serial or batch stock found in another bin into this bin.
        /// </summary>
        private bool _AllowTransferDuringDynamicStocktake;

        private bool AllowTransferDuringDynamicStocktake
        {
            get { return _AllowTransferDuringDynamicStocktake; }
            set
            {
                if (_AllowTransferDuringDynamicStocktake == value) return;
                _AllowTransferDuringDynamicStocktake = value;
                OnPropertyChanged(nameof(AllowTransferDuringDynamicStocktake));
            }
        }

        /// <summary>
        /// Used to look up stock items by barcode ID and to create the bin location for a newly
        /// added stocktake line.
        /// </summary>
        private IStockItemCoordinator _StockItemCoordinator;

        private IStockItemCoordinator StockItemCoordinator
        {
            get { return _StockItemCoordinator; }
            set
            {
                if (Equals(_StockItemCoordinator, value)) return;
                _StockItemCoordinator = value;
                OnPropertyChanged(nameof(StockItemCoordinator));
            }
        }

        /// <summary>
        /// The text shown while LoadDataInternal runs.
        /// </summary>
        public override string LoadingMessage => "Loading Stocktake Items";

        #endregion

        public DynamicStocktakeItemListVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler,
            IStockItemCoordinator stockItemCoordinator) : base(ds, repo, errorHandler)
        {
            // Every failure here, including a failed settings read, goes to the resolved error
            // handler, so construction itself does not throw.
            try
            {
                StockItemCoordinator = stockItemCoordinator;
                PropertyChanged += DynamicStocktakeItemListVM_PropertyChanged;
                // Blocks on the asynchronous repository call via Result. A missing setting row
                // gives null, which the null-conditional turns into a null string.
                var showExpectedQtyRecord =
                    LocalRepo.SingleOrDefault<Setting>(s => s.Key == "ShowExpectedQuantityOnDynamicStocktake", false).Result?.Value;
                // bool.TryParse ignores case and yields false for null or unparsable text. For
                // example, "True" gives true, while a missing row or "yes" gives false.
                bool.TryParse(showExpectedQtyRecord,out var showExpectedQty);
                ShowExpectedQuantity = showExpectedQty;
                
                var stocktakePerBatchRecord =
                    LocalRepo.SingleOrDefault<Setting>(s => s.Key == "StocktakePerBatch", false).Result?.Value;
                bool.TryParse(stocktakePerBatchRecord,out var stocktakePerBatch);
                StocktakePerBatch = stocktakePerBatch;
                
                var allowTransferDuringDynamicStockTakeRecord =
                    LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AllowTransferDuringDynamicStocktake", false).Result?.Value;
                bool.TryParse(allowTransferDuringDynamicStockTakeRecord,out var transferValue);
                AllowTransferDuringDynamicStocktake = transferValue;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Keeps counting mode in step with the bin: whenever StocktakeBin is assigned, counting is
        /// allowed only if the bin's status is Open.
        /// </summary>
        private void DynamicStocktakeItemListVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(StocktakeBin))
                {
                    AllowItemCounting = StocktakeBin.Status == StocktakeBin.StocktakeBinStatus.Open; 
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        
        /// <summary>
        /// Fetches the count lines for the current StocktakeBin and hooks each one so that
        /// confirming a zero count can be challenged.
        /// </summary>
        protected override async Task<IEnumerable<StocktakeCountItem>> LoadDataInternal()
        {
            try
            {
                var stocktakeItems = await DataService.GetDynamicStocktakeItems(StocktakeBin);
                foreach (var oStocktakeCountItem in stocktakeItems)
                {
                    // Removing the handler before adding it means an item instance seen on an
                    // earlier load is never subscribed twice, so the zero-quantity prompt appears
                    // once per change.
                    oStocktakeCountItem.PropertyChanged -= StocktakeCountItem_PropertyChanged;
                    oStocktakeCountItem.PropertyChanged += StocktakeCountItem_PropertyChanged;
                }
                return stocktakeItems;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                // On failure the error is reported and null is returned in place of a list.
                return null;
            }
        }

        /// <summary>
        /// Reacts only to IsConfirmed changes. Confirming a line whose counted quantity is exactly
        /// zero asks the operator to verify it.
        /// </summary>
        private async void StocktakeCountItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(StocktakeCountItem.IsConfirmed))
                {
                    var thisStocktakeCountItem = (StocktakeCountItem)sender;
                    if (thisStocktakeCountItem.IsConfirmed &&
                        thisStocktakeCountItem.QuantitySelected == decimal.Zero)
                    {
                        if (await RequestYesNo("Confirm", "Are you sure stock quantity is zero?") != true)
                        {
                            // Reverting the flag raises IsConfirmed again, but the handler then
                            // sees IsConfirmed false and does not prompt a second time.
                            thisStocktakeCountItem.IsConfirmed = false;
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
        /// Applies a scanned stock or batch barcode to the matching count line, or offers to add
        /// the item when no line matches. Location barcodes and other barcode types only produce an
        /// error alert.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                var moveToNextItem = true;
                // When counting is closed, a scan first triggers the recount prompt. The scan is
                // applied only if counting is enabled by the time the command returns control
                // here.
                if (!AllowItemCounting)
                {
                    RecountCommand.Execute(null);
                    moveToNextItem = AllowItemCounting;
                }

                if (moveToNextItem)
                {
                    switch (barcode.Type)
                    {
                        case BarcodeType.StockItem:
                        case BarcodeType.ProductBatch:
                        {
                            StocktakeCountItem lineToUpdate = null;
                            // Per-batch matching only runs when the barcode carries a batch number
                            // and the StocktakePerBatch setting is on. For example, item 42 with
                            // batch B1 first looks for the line for item 42 whose BatchSerial
                            // traceable has identification B1.
                            if (!string.IsNullOrWhiteSpace(barcode.BarCodeBatchNumber) && StocktakePerBatch)
                            {
                                lineToUpdate = ListItems.FirstOrDefault(w =>
                                    w.StockItemID == barcode.ForeignID
                                    && w.TraceableItem.IdentificationNo == barcode.BarCodeBatchNumber
                                    && w.TraceableItem.TraceableTypeEnum == TraceableType.BatchSerial);
                            }

                            // This fallback runs when there is no batch on the barcode, per-batch
                            // matching is off, or no batch-specific line exists. It takes the
                            // first line for the stock item.
                            if (lineToUpdate == null)
                            {
                                lineToUpdate = ListItems.FirstOrDefault(w => w.StockItemID == barcode.ForeignID);
                            }

                            if (lineToUpdate != null)
                            {
                                // Selecting the line first keeps the list's current item on the
                                // line being updated.
                                SetSelectedItem(lineToUpdate);

                                // The traceable record is attached before the quantity increase,
                                // so the increase command works on a line that already holds the
                                // scanned batch or serial.
                                await lineToUpdate.AddComplexTraceableToStockQuantityRecord(barcode);
                                lineToUpdate.IncreaseQuantityCommand.Execute(barcode);
                                // For traceable items with batch weights enabled, the operator is
                                // asked for the weight of the last traceable entry on the line,
                                // which is the one that entry just updated. BatchWeightEntryAction
                                // converts that weight into units.
                                if (lineToUpdate.StockItem.IsTraceable && lineToUpdate.StockItem.IsBatchWeightsEnabled &&
                                    lineToUpdate.TraceableItems.Count > 0)
                                {
                                    var thisTraceableItem =
                                        lineToUpdate.TraceableItems[lineToUpdate.TraceableItems.Count - 1];
                                    await
                                        this.PushAsync(new EnterQuantity(thisTraceableItem.IdentificationNo,
                                            thisTraceableItem.BatchWeight,
                                            weight => { BatchWeightEntryAction(thisTraceableItem, weight); },
                                            "Batch Weight",
                                            true));
                                }

                                WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                            }
                            else
                            {
                                if (await RequestYesNo("Stocktake",
                                    $"Item not found on stocktake. {Environment.NewLine}{Environment.NewLine}Do you wish to add the item to this stocktake?"))
                                {
                                    // Builds a found-item request for this bin from the scanned
                                    // barcode, the same way the add-found-item page would.
                                    var Request = new PostAddStockRequestBuilder();
                                    Request.BinName = StocktakeBin.Name;
                                    // The close flag starts out true while the request is filled
                                    // in. It is cleared before BookAction because no AddStock page
                                    // was pushed on this path, so BookActionInternal must not pop
                                    // a page.
                                    Request.IsCloseAddFoundItemPageAfterConfirm = true;
                                    // Resolves the stock item from the barcode's foreign ID.
                                    // LoadAction is passed so the coordinator can show a loading
                                    // indicator during the lookup.
                                    var item = await StockItemCoordinator.GetStockItem(barcode.ForeignID, LoadAction);
                                    if (item != null)
                                    {
                                        Request.StockItem = item;
                                        await Request.AddComplexTraceableToStockQuantityRecord(barcode);
                                        Request.IncreaseQuantityCommand.Execute(barcode);
                                        Request.IsCloseAddFoundItemPageAfterConfirm = false;
                                        await BookAction(Request);
                                    }
                                    else
                                    {
                                        RequestAlert("Error", $"Could not find a Stock Item with barcode {barcode.Value}", "Ok", WMSoundPlayer.Sounds.Error);
                                    }
                                }
                            }

                            break;
                        }
                        case BarcodeType.Location:
                        {
                            RequestAlert("Error",
                                $@"Location {barcode.DisplayName} is not a valid selection, please scan a Stock Barcode",
                                "OK", WMSoundPlayer.Sounds.Error);
                            break;
                        }
                        default:
                        {
                            RequestAlert("Error", "Please scan the Stock Barcode before the Serial Number.", "OK",
                                WMSoundPlayer.Sounds.Error);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #region Commands

        /// <summary>
        /// Each read of this property builds a new command. Tapping a line first checks the item's
        /// tap handler, then opens serial amendment for traceable lines or batch-weight entry for
        /// direct-count batch lines.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                try
                {
                    return new Command<StocktakeCountItem>(async (stocktakeCountItem) =>
                    {
                        try
                        {
                            if (await stocktakeCountItem.StockItem.ItemCanTapHandler
                                .CanTapSelection(stocktakeCountItem.StockItem))
                            {
                                // For traceable lines counted by serial or batch, the line
                                // quantity is replaced by the total of its traceable quantities
                                // after the operator amends them.
                                if (stocktakeCountItem.IsTraceable &&
                                    !stocktakeCountItem.IsDirectCountOnBatchItem)
                                {
                                    await stocktakeCountItem.AmendSerials(true);
                                    stocktakeCountItem.QuantitySelected =
                                        stocktakeCountItem.TraceableItemsQuantitySelected;
                                }

                                // Direct-count batch lines with batch weights go straight to
                                // weight entry instead of serial amendment.
                                if (stocktakeCountItem.IsDirectCountOnBatchItem &&
                                    stocktakeCountItem.IsTraceable &&
                                    stocktakeCountItem.StockItem.IsBatchWeightsEnabled)
                                {
                                    stocktakeCountItem.TraceableItem.StockQuantityRecord =
                                        stocktakeCountItem; //where to send the value
                                    var thisTraceableItem = stocktakeCountItem.TraceableItem;
                                    await
                                        this.PushAsync(
                                            new EnterQuantity(thisTraceableItem.IdentificationNo,
                                                thisTraceableItem.BatchWeight,
                                                weight => { BatchWeightEntryAction(thisTraceableItem, weight); },
                                                "Batch Weight",
                                                true));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                        }
                    });
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Asks before wiping the recorded counts. On yes, every line's selections are cleared and
        /// refreshed, then counting is reopened, which also flips ViewMode.
        /// </summary>
        public ICommand RecountCommand =>
            new Command(async () =>
            {
                try
                {
                    if (await RequestYesNo("Confirm",
                        "Item counts have been recorded already. Would you like to recount all items in this bin?"))
                    {
                        foreach (var stocktakeCountItem in ListItems)
                        {
                            stocktakeCountItem.ClearSelected();
                            stocktakeCountItem.NotifySerialsChanged();
                        }

                        AllowItemCounting = true;
                    }
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                }
            });

        /// <summary>
        /// Opens the AddStock page in found-item mode with a request preset to this bin as
        /// goods-in. BookAction is the callback that books the chosen item.
        /// </summary>
        public ICommand AddFoundItemCommand => new Command(async () =>
        {
            try
            {
                var Request = new PostAddStockRequestBuilder();
                Request.BinName = StocktakeBin.Name;
                Request.GoodsType = StockQuantityRecord.GoodsTypes.Goods_In;
                Request.IsIgnoreDefaultBinToUnspecified = true;
                // Set to true so BookActionInternal pops the AddStock page once the item has been
                // booked.
                Request.IsCloseAddFoundItemPageAfterConfirm = true;
                await this.PushAsync(new AddStock(Models.Classes.Enums.AddStockMode.AddFoundItem, BookAction,
                    Request));
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        });

        #endregion

        #region Batch Weight
        /// <summary>
        /// Converts an entered batch weight into a unit quantity for the traceable item, using the
        /// batch's stored weight per unit. The difference is applied to the owning count line's
        /// total.
        /// </summary>
        private async void BatchWeightEntryAction(TraceableItem oTraceableItem, decimal Weight)
        {
            try
            {
                // An ID of 0 means the traceable item is not yet linked to a stored batch. It is
                // resolved by matching the identification number, case-insensitively and with
                // spaces trimmed, against the batches of this stock item in the record's
                // validation bin.
                if (oTraceableItem.TraceableItemID == 0)
                {
                    var thisBatches = await DataService.GetTraceableItems(oTraceableItem.StockQuantityRecord.ValidationBinItem.Name,
                        oTraceableItem.StockItem.StockItemID,
                        new List<long>());
                    if (thisBatches.FirstOrDefault() != null)
                    {
                        var oWh = thisBatches.Where(w => w.IdentificationNo.ToUpper().Trim() ==
                                                         oTraceableItem.IdentificationNo.ToUpper().Trim()).FirstOrDefault();
                        if (oWh != null)
                        {
                            oTraceableItem.TraceableItemID = oWh.TraceableItemID;
                        }
                    }
                }

                // The ID may still be 0 if no batch matched. In that case only the warning alert
                // below is shown and the weight is not stored.
                if (oTraceableItem.TraceableItemID != 0)
                {
                    var obbezoWABTraceableItem =
                        await DataService.GetObbezoWABTraceableItem(oTraceableItem.TraceableItemID);
                    if (obbezoWABTraceableItem.FirstOrDefault() != null)
                    {
                        // A zero weight per unit cannot be divided by, so the operator is warned
                        // and the quantity is left unchanged.
                        if (obbezoWABTraceableItem.First().WeightPerUnit != decimal.Zero)
                        {
                            //This are used to reduce the line to reflect a more accurate value
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // The line total is adjusted by the difference. The old traceable
                                // quantity is subtracted first, then the new one is added. For
                                // example, a line at 8 with this batch at 3, given weight 12.5 and
                                // 2.5 per unit, becomes 8 - 3 + 5 = 10.
                                oTraceableItem.StockQuantityRecord.QuantitySelected -=
                                    oTraceableItem.QuantitySelected;
                                //Calculate the number of units based upon the input weight
                                oTraceableItem.QuantitySelected =
                                    Weight / obbezoWABTraceableItem.First().WeightPerUnit;
                                // Rounds to five decimals, so 10 divided by 3 is stored as
                                // 3.33333.
                                oTraceableItem.QuantitySelected =
                                    Decimal.Round(oTraceableItem.QuantitySelected, 5);
                                oTraceableItem.StockQuantityRecord.QuantitySelected +=
                                    oTraceableItem.QuantitySelected;
                                oTraceableItem.StockQuantityRecord.NotifySerialsChanged();
                            });
                        }
                        else
                        {
                            RequestAlert("Batch Weight Entry",
                               "This batch has no original weight or quantity stored",
                                "Ok", WMSoundPlayer.Sounds.Warning);
                        }
                    }

                    // The entered weight is kept on the item whenever a stored batch exists, even
                    // when the weight per unit was zero.
                    oTraceableItem.BatchWeight = Weight;
                }
                else
                {
                    RequestAlert("Batch Weight Entry",
                        "This batch has no original weight or quantity stored",
                        "Ok", WMSoundPlayer.Sounds.Warning);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        #endregion
        
        /// <summary>
        /// Books a found item into the stocktake. When transfers are allowed and the item is serial
        /// or batch-serial tracked, it first offers to move each matching batch held in another bin
        /// into this bin.
        /// </summary>
        public async Task<AddStockActionResult> BookAction(PostAddStockRequestBuilder Request)
        {
            AddStockActionResult result = null;
            var transferPageShown = false;

            try
            {
                if (AllowTransferDuringDynamicStocktake && (Request.StockItem.TraceableType == TraceableType.BatchSerial ||
                                                            Request.StockItem.TraceableType == TraceableType.Serial))
                {
                    foreach (var oTraceableItem in Request.TraceableItems)
                    {
                        var currentBatches = await DataService.GetTraceableItemsByIdentificationNo(oTraceableItem.IdentificationNo,
                            Request.StockItem.StockItemID);

                        if (currentBatches != null)
                        {
                            // Picks the first stock record for the same stock item that sits in a
                            // different bin and still has stock. That record is the candidate to
                            // move here.
                            var oTraceableItemPool = currentBatches.Where(w =>
                                    w.CurrentBinItem.StockItemID == Request.StockItemID &&
                                    w.CurrentBinItem.Name != Request.BinName &&
                                    w.QuantityInStock > decimal.Zero)
                                .FirstOrDefault();

                            if (oTraceableItemPool != null)
                            {
                                if (await RequestYesNo("Transfer",
                                        $"{oTraceableItemPool.TraceableTypeEnum} {oTraceableItemPool.IdentificationNo} has been found in bin {oTraceableItemPool.CurrentBinItem.Name}. Do you want to move the stock into the current bin?")
                                   )
                                {
                                    // The transfer selection takes the whole quantity in stock
                                    // from the source bin, limited to that single batch, with this
                                    // bin as the target.
                                    var selection =
                                        new BinItemSelection(Request.StockItem, oTraceableItemPool.CurrentBinItem)
                                        {
                                            StockUnitQuantityRequested = oTraceableItemPool.QuantityInStock,
                                            TraceableItems = new ObservableCollection<TraceableItem>
                                                {oTraceableItemPool},
                                            TargetBinName = Request.BinName
                                        };

                                    // A synthetic ProductBatch barcode is built so the transfer
                                    // page can preselect the batch through its own HandleScan, as
                                    // if it had been scanned. Missing use-by and sell-by dates
                                    // become the default DateTime.
                                    var barcode = new Barcode
                                    {
                                        DisplayName = oTraceableItemPool.IdentificationNo,
                                        Value = oTraceableItemPool.IdentificationNo,
                                        ForeignID = Request.StockItemID,
                                        BarCodeBatchNumber = oTraceableItemPool.IdentificationNo,
                                        Type = BarcodeType.ProductBatch,
                                        BarCodeQuantity = oTraceableItemPool.QuantityInStock,
                                        BarCodeBatchSerialNumber = oTraceableItemPool.IdentificationNo,
                                        BarCodeUseByDate = oTraceableItemPool.UseByDate ?? new DateTime(),
                                        BarCodeSellByDate = oTraceableItemPool.SellByDate ?? new DateTime()
                                    };
                                    
                                    // The transfer page posts through TransferAction. Its success
                                    // callback books the item with IsTransferFromAnotherBin set,
                                    // so the new line counts the expected quantity.
                                    var form = new TransferStock(selection, "Picking Item", null,
                                        Request.BinName, null , Models.Classes.Enums.StockListReason.Stock_Adjustment, false)
                                    {
                                        ShowSelectedBin = true,
                                        TransferAction = TransferAction,
                                        successCallback = async (item) =>
                                        {
                                            result = await BookActionInternal(Request, true);
                                        }
                                    };
                                    await form.HandleScan(barcode);
                                    // Each confirmed batch in the loop pushes its own transfer
                                    // page and sets this flag, which stops the direct booking
                                    // below.
                                    transferPageShown = true;
                                    await this.PushAsync(form);
                                }
                            }
                        }
                    }
                }

                // PushAsync can return before the transfer page is finished, so result is normally
                // still null here. When no transfer page was shown, the stock is booked as a plain
                // found item; otherwise the transfer page's success callback books it.
                if (result == null && !transferPageShown)
                {
                    result = await BookActionInternal(Request, false);
                }

                return result;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Posts a stock-adjustment transfer for the selection into its target bin. A traceable
        /// selection with more than one batch is rejected with a warning and returns false.
        /// </summary>
        protected async Task<bool> TransferAction(BinItemSelection item)
        {
            try
            {
                if (item.IsTraceable && item.TraceableItems.Count > 1)
                {
                    RequestAlert("Validation", $"Only one batch can be selected",
                        "OK", WMSoundPlayer.Sounds.Warning);
                    return await Task.FromResult(false);
                }
                
                await DataService.PostTransferStock(item, item.TargetBinName, null,
                    Models.Classes.Enums.StockListReason.Stock_Adjustment);
                
                return await Task.FromResult(true);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return false;
            }
        }

        /// <summary>
        /// Adds the booked quantity to the stocktake. It merges into an existing line where
        /// allowed; otherwise it creates a new dynamic stocktake line on the server and appends it
        /// to the list.
        /// </summary>
        private async Task<AddStockActionResult> BookActionInternal(PostAddStockRequestBuilder Request,
            bool IsTransferFromAnotherBin)
        {
            try
            {
                // Merging is skipped when per-batch stocktaking is on and the item is
                // batch-serial. Such items always get a new line, even if the stock item is
                // already listed.
                if (ListItems.Any(a => a.StockItemID == Request.StockItemID))
                {
                    if (!(StocktakePerBatch && Request.StockItem.TraceableType == TraceableType.BatchSerial))
                    {
                        // Only the first line for the stock item receives the merge.
                        var oStocktakeCountItem = ListItems.Where(w => w.StockItemID == Request.StockItemID).FirstOrDefault();
                        
                        if (oStocktakeCountItem.IsTraceable)
                        {
                            // Traceable lines take each requested serial or batch through
                            // TryAddSerial. Plain lines simply have the requested quantity added.
                            foreach (var oCurrentSerial in Request.TraceableItems)
                            {
                                await oStocktakeCountItem.TryAddSerial(oCurrentSerial, true);
                            } 
                        }
                        else
                        {
                            oStocktakeCountItem.QuantitySelected += Request.QuantitySelected;
                        }

                        MessagingService.Current.SendMessage("DisplayToast",
                            new ToastRequest(ToastRequest.ToastType.Success, "Success",
                                    "Item quantity to stocktake.",
                                    3));
                        if (Request.IsCloseAddFoundItemPageAfterConfirm) await PopAsync();
                        // The merge path returns null rather than a result object. Only the create
                        // path returns an AddStockActionResult.
                        return null;
                    }
                }
                
                await LoadAction(async () =>
                {
                    // A bin location for the item in this bin is created before the server creates
                    // the count line, because the line is keyed by that location's BinItemID.
                    var oBinItem = await StockItemCoordinator.CreateBinLocation(Request.StockItemID,
                        Request.BinName, false);
                    var result = await DataService.CreateDynamicStocktakeItem(StocktakeBin.StocktakeID,
                        oBinItem.BinItemID, Request.QuantitySelected, Request.TraceableItems.ToList());
                    var oStocktakeCountItem = result;
                    // The list and the bound quantity are changed on the main thread. After a
                    // transfer, the counted quantity is set to the server's expected quantity,
                    // because the stock was just moved in; otherwise it is set to the requested
                    // quantity.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ListItems.Add(oStocktakeCountItem);
                        if (IsTransferFromAnotherBin)
                        {
                            oStocktakeCountItem.QuantitySelected = oStocktakeCountItem.QuantityExpected;
                        }
                        else
                        {
                            oStocktakeCountItem.QuantitySelected = Request.QuantitySelected;
                        }
                        
                    });
                }, "Adding to stocktake");
                
                MessagingService.Current.SendMessage("DisplayToast",
                    new ToastRequest(ToastRequest.ToastType.Success, "Success", "Item added to stocktake.",
                        3));
                if (Request.IsCloseAddFoundItemPageAfterConfirm) await PopAsync();

                return new AddStockActionResult();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Posts only the lines marked as confirmed, after asking the operator with the count
        /// shown, for example "Confirm 3 stock counts?". With no confirmed lines it only shows an
        /// alert.
        /// </summary>
        public ICommand ConfirmCommand => new Command(async () =>
        {
            try
            {
                var oStocktakeCountItems = ListItems.Where(w => w.IsConfirmed).ToList();
                if (oStocktakeCountItems.Count() > 0)
                {
                    if (await RequestYesNo("Confirm", "Confirm " + oStocktakeCountItems.Count().ToString(@"0") + " stock counts?"))
                    {
                        if (oStocktakeCountItems.Any(a => a.IsDirectCountOnBatchItem))
                        {
                            // For direct-count batch lines, the traceable list is rebuilt to hold
                            // just the line's own batch, carrying the line quantity, so the posted
                            // values include the batch quantity.
                            foreach (var oItem in oStocktakeCountItems.Where(w => w.IsDirectCountOnBatchItem))
                            {
                                oItem.TraceableItems = new ObservableCollection<TraceableItem>();
                                oItem.TraceableItem.QuantitySelected = oItem.QuantitySelected;
                                oItem.TraceableItems.Add(oItem.TraceableItem);
                            }
                        }

                        await LoadAction(async () =>
                        {
                            var postModel = await DataService.PostDynamicStocktakeBinValues(StocktakeBin, oStocktakeCountItems);
                            // A TryAgain result means some counts fell outside tolerance. The list
                            // is reloaded and the operator is asked to recount instead of leaving
                            // the page.
                            if (postModel.Result == Models.Objects.Stock.Responses.StocktakeResult.SuccessResult.TryAgain)
                            {
                                await LoadData(true);
                                RequestAlert("Recount", $"Some items are outside of the tolerance.{Environment.NewLine}Please recount.", "OK", WMSoundPlayer.Sounds.Attention);
                            }
                            else
                            {
                                MessagingService.Current.SendMessage("DisplayToast",
                                    new ToastRequest(ToastRequest.ToastType.Success, "Success", "Bin Stocktake Complete - " + StocktakeBin.Name,
                                        3));
                                // On success the page is popped and a BinStocktakeComplete message
                                // is broadcast, so listeners can refresh their bin lists.
                                await PopAsync();
                                MessagingCenter.Send(new object(), "BinStocktakeComplete");
                            }
                        }, "Updating Stocktake Values");
                    }
                }
                else
                {
                    RequestAlert("Confirm", "No stock items selected to confirm.", "OK", WMSoundPlayer.Sounds.Attention);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        });
    }
}
