/*
 * Lists the lines of one stock transfer and lets the user receive them, either line by line
 * through a transfer page or all at once into a bin. Lines are loaded by transfer number and
 * cached in TransferItems. Validation, scanning and the receipt request all read that cache, so a
 * load must finish before those paths run. Receiving sends one request covering every cached line,
 * then closes the page, reloads or alerts depending on the result. A warehouse picked by the user
 * is kept in WarehouseID and copied into item pages and receipt lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using FormsToolkit;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.ViewModels.Stock;
using Obbezo.WM.Models.Stock.Requests;
using Xamarin.Forms;
using Obbezo.WM.Models;
using Obbezo.WM.Views;
using Obbezo.WM.Classses;
using Obbezo.WM.Views.Stock;
using Newtonsoft.Json;
using Autofac;
using Obbezo.WM.Factories;
using Plugin.Badge.Abstractions;
using Obbezo.WM.Models.Objects.Transfer.Requests;

namespace Obbezo.WM.ViewModels.Transfer
{
    /// <summary>
    /// Serves as the list source for transfer lines (BinItemSelection) and as the scan target while
    /// this page is active.
    /// </summary>
    public class TransferVM : WHListVM<BinItemSelection>, IScanHandler
    {
        /// <summary>
        /// These strings are both the button captions in the action dialog and the values its
        /// callback compares against, so a caption and its comparison change together.
        /// </summary>
        private const string CANCEL = "Cancel";
        private const string CONFIRM_INTO_BIN = "Transfer All Stock Into Bin";

        /// <summary>
        /// Starts as Picking. Only WarehouseTransfer makes the warehouse selector visible and makes
        /// receipt lines warehouse-to-warehouse.
        /// </summary>
        StockListReason stockListReason = StockListReason.Picking;
        public StockListReason StockListReason
        {
            get { return stockListReason; }
            set
            {
                if (stockListReason == value)
                    return;

                stockListReason = value;
                OnPropertyChanged(nameof(IsWarehouseVisible));
                OnPropertyChanged(nameof(StockListReason));
            }
        }
        public bool IsWarehouseVisible => StockListReason == StockListReason.WarehouseTransfer;

        /// <summary>
        /// Read once from the current login when the view model is built. It does not follow later
        /// login changes.
        /// </summary>
        string _warehouseName = Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseName;
        public string WarehouseName
        {
            get { return _warehouseName; }
            set
            {
                if (string.Equals(_warehouseName, value))
                    return;

                _warehouseName = value;
                OnPropertyChanged(nameof(WarehouseName));
            }
        }

        /// <summary>
        /// Stays 0 until a warehouse is picked in OnChangeWarehouse, even though WarehouseName
        /// already shows the login's warehouse. Item pages and receipt lines copy whatever value it
        /// holds.
        /// </summary>
        long warehouseID;
        long WarehouseID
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
        public TransferVM(
            IWABDataService ds,
            IAsyncLocalRepository repo,
            IErrorHandler errorHandler,
            TransferModel transfer) : base(ds, repo, errorHandler)
        {
            // Listens to its own change notifications so that toggling HideFullyReceivedLines
            // re-runs FilterList.
            this.PropertyChanged += ReceiveTransferVM_PropertyChanged;
            Transfer = transfer;
            // Any "TransferRefresh" message reloads the list with the same true argument used
            // after a partial receipt.
            AddSubscription("TransferRefresh", async (service) =>
            {
                await LoadData(true);
            });
        }

        /// <summary>
        /// Autofac delegate factory: callers supply only the transfer, and the container fills in
        /// the services.
        /// </summary>
        public delegate TransferVM Factory(TransferModel transfer);



        public override string LoadingMessage => "Loading Transfer Items";

        private TransferModel transfer;
        public TransferModel Transfer
        {
            get
            {
                return transfer;
            }
            // The setter is private, so the transfer stays fixed for the life of the view model.
            private set
            {
                if (Equals(transfer, value))
                    return;
                transfer = value;
                OnPropertyChanged(nameof(Transfer));
            }
        }



        /// <summary>
        /// Null until LoadDataInternal first completes. Later loads replace the whole list rather
        /// than merging into it.
        /// </summary>
        List<BinItemSelection> transferItems;
        private List<BinItemSelection> TransferItems
        {
            get
            {
                return transferItems;
            }
            set
            {
                if (Equals(transferItems, value))
                    return;

                transferItems = value;
                OnPropertyChanged(nameof(TransferItems));
            }
        }

        /// <summary>
        /// Defaults to hiding, which is the case in which FilterList leaves the list's current
        /// filter alone.
        /// </summary>
        bool hideFullyReceivedLines = true;
        public bool HideFullyReceivedLines
        {
            get { return hideFullyReceivedLines; }
            set
            {
                if (hideFullyReceivedLines == value)
                    return;

                hideFullyReceivedLines = value;

                OnPropertyChanged(nameof(HideFullyReceivedLines));
            }
        }

        /// <summary>
        /// Fixed at false, so this list is always in edit mode rather than read-only.
        /// </summary>
        public bool ViewMode => false;

        private void ReceiveTransferVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            switch (e.PropertyName)
            {
                case nameof(HideFullyReceivedLines):
                    FilterList();
                    break;
                case nameof(StockListReason):
                    OnPropertyChanged(nameof(IsWarehouseVisible));
                    break;
            }
        }

        /// <summary>
        /// When hiding is off, any filter is removed so every line shows. When hiding is on, the
        /// method returns without touching the filter.
        /// </summary>
        protected override void FilterList()
        {
            if (!HideFullyReceivedLines)
            {
                ListItems.ClearFilter();
                return;
            }
        }

        /// <summary>
        /// Returns the same list it caches, so the displayed items and the lines used for receipt
        /// and scanning are one instance.
        /// </summary>
        protected override async Task<IEnumerable<BinItemSelection>> LoadDataInternal()
        {
            TransferItems = await DataService.GetTransferItems(Transfer.TransferNumber);
            return TransferItems;
        }

        /// <summary>
        /// Builds the choice list at tap time. Because ConfirmIntoBinCommand's can-execute always
        /// returns true, the bin option is always offered.
        /// </summary>
        public virtual ICommand ActionReceiptItems =>
          new Command(async () =>
              {
                  var itemsToAction = new List<string>();

                  if (ConfirmIntoBinCommand.CanExecute(null))
                      itemsToAction.Add(CONFIRM_INTO_BIN);



                  MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice(){
                      Title = "Action",
                      Cancel = CANCEL,
                      Items = itemsToAction.ToArray(),
                      OnCompleted = result =>
                      {
                          // Ignores Cancel and any other result; can-execute is checked again
                          // before running.
                          if (result == CONFIRM_INTO_BIN && ConfirmIntoBinCommand.CanExecute(null))
                              ConfirmIntoBinCommand.Execute(null);

                      }
                  });

              });


        /// <summary>
        /// Each read returns a new Command instance.
        /// </summary>
        public ICommand ChangeWarehouseCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await ChangeWarehouse();
                });
            }
        }

        private async Task ChangeWarehouse()
        {
            try
            {
                // The picker calls OnChangeWarehouse with the chosen row; errors raised while
                // pushing it go to the error handler.
                await PushAsync(new SelectWarehouse(async (ObbezoWABUserWarehouse item) => await OnChangeWarehouse(item), false, "Change Warehouse"));
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// A null selection leaves both WarehouseID and WarehouseName unchanged. The method returns
        /// true whatever it receives.
        /// </summary>
        private async Task<bool> OnChangeWarehouse(ObbezoWABUserWarehouse ObbezoWABUserWarehouse)
        {
            if (ObbezoWABUserWarehouse != null)
            {
                WarehouseID = ObbezoWABUserWarehouse.WarehouseID;
                WarehouseName = ObbezoWABUserWarehouse.WarehouseName;

            }

            return true;

        }

        /// <summary>
        /// The chosen warehouse is written onto the shared Transfer before the page is built, so
        /// the page reads the current target. The page receives a one-item list named after the
        /// line's bin.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command<BinItemSelection>(async (BinItemSelection item) =>
        {
            this.Transfer.TargetWarehouseID = WarehouseID;
            var page = await AppContainer.Container.Resolve<TransferStockPageFactory>()
                .GetPage(new List<BinItemSelection> { item }, item.BinItem.Name, null, null, this.Transfer, StockListReason);
            await PushAsync(page);
        });

        /// <summary>
        /// Always enabled, and always asks for a specific bin.
        /// </summary>
        public ICommand ConfirmIntoBinCommand => new RelayCommand(async () =>
        {
            await OnConfirm(intoSpecificBin: true);
        }, () => true, this);

        public ICommand AddTransferCommand =>
           new Command(async () =>
           {
               await AddTransfer();
           });

        private async Task AddTransfer()
        {
            try
            {
                // Unlike item selection, this sets the target to the login's own warehouse, not
                // the picked WarehouseID.
                this.Transfer.TargetWarehouseID = Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID;
                await PushAsync(new TransferStockBinSelection("Picked:Transfer", this.Transfer, this.StockListReason));
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }

        }


        /// <summary>
        /// Validation must pass before any receipt work starts. Exceptions from either step go to
        /// the error handler and are not rethrown.
        /// </summary>
        async Task OnConfirm(bool intoSpecificBin = false)
        {

            try
            {
                if (!await ValidateStockTransferReceive())
                {
                    return;
                }

                await ConfirmReceipt(intoSpecificBin);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Fails if any cached line flags InvalidSerials, showing one alert for all of them.
        /// Otherwise it returns true.
        /// </summary>
        private async Task<bool> ValidateStockTransferReceive()
        {
            if (TransferItems.Any(c => c.InvalidSerials))
            {
                RequestAlert("Validation Error", "Some items require serial numbers.", "OK", WMSoundPlayer.Sounds.Attention);
                return false;
            }
            return true;
        }

        /// <summary>
        /// With a specific bin, the lines counted are those with StockItemID above 0. For example,
        /// lines with IDs 5, 5 and 0 count as 2, so a bin picker is shown. Exactly one such line
        /// opens an enquiry for that stock item in WarehouseID instead, and zero lines does
        /// nothing.
        /// </summary>
        private async Task ConfirmReceipt(bool intoSpecificBin)
        {

            if (intoSpecificBin)
            {
                var items = TransferItems.Where(c => c.StockItemID > 0);

                // Count() runs the query, and FirstOrDefault below runs it again on the same
                // cached list.
                if (items.Count() > 1)
                {
                    await PushAsync(new SelectSingleBin(async (result) =>
                    {
                        await ConfirmReceiptInternal(result.BinName);
                    }, false, true, false, 0, "", 0, "", "Select Target Bin", "Scan a Bin Location"));

                }
                else
                {
                    var item = items.FirstOrDefault();
                    if (item != null)
                    {
                        await PushAsync(new StockItemEnquiry(async (binItem) =>
                    {
                        // The bin chosen in the enquiry becomes the target, and the result asks
                        // the enquiry form to close.
                        await ConfirmReceiptInternal(binItem.Name);
                        return new BinActionResult() { CloseForm = true };
                    }, "Confirming Receipt", item.StockItemID, WarehouseID));
                    }
                }
            }
            else
            {
                // Sends an empty string as ToBin for every line.
                await ConfirmReceiptInternal();
            }
        }

        /// <summary>
        /// Callers pass either a chosen bin name or the empty default.
        /// </summary>
        async Task ConfirmReceiptInternal(string binTargetOverride = "")
        {
            try
            {
                await LoadAction(async () =>
                     {
                         // Includes every cached line, including those with StockItemID 0.
                         // Quantity is multiplied by the stock item's override multiple when that
                         // is non-zero: requested 3 with multiple 12 sends 36, while multiple 0
                         // sends 3. Serials stay null when a line has no traceable items. The type
                         // is warehouse-to-warehouse only for WarehouseTransfer, otherwise
                         // bin-to-bin.
                         var request = new TransferReceiptRequest()
                         {
                             ReceiptItems = TransferItems.Select(ti => new TransferReceiptItem()
                             {
                                 PostTransferStockRequest = new PostTransferStockRequest()
                                 {
                                     FromBin = new BinSelectionRequest()
                                     {
                                         BinItemID = ti.BinItemID,
                                         Quantity = ti.StockItem.OverrideMultipleOfStockUnit != 0 ? ti.QuantityRequested * ti.StockItem.OverrideMultipleOfStockUnit : ti.QuantityRequested,
                                         AllocationID = ti.AllocationID,
                                         AllocationIDs = ti.AllocationIDs,
                                         PackageID = ti.PackageID,
                                         PackageNumber = ti.PackageNumber,
                                         Serials = ti.TraceableItems?.Select(c => new Serial()
                                         {
                                             IdentificationNo = c.IdentificationNo,
                                             QuantitySelected = c.StockUnitQuantitySelected,
                                             TraceableBinItemID = c.TraceableBinItemID,
                                             TraceableItemID = c.TraceableItemID
                                         }).ToList()
                                     },
                                     ToBin = binTargetOverride,
                                     Type = StockListReason == StockListReason.WarehouseTransfer ?
                                     PostTransferStockRequest.StockTransferType.WarehouseToWarehouse :
                                     PostTransferStockRequest.StockTransferType.BinToBin,
                                     TransferNumber = Transfer.TransferNumber,
                                     TransferItemID = ti.ObbezoWABTransferItemID,
                                     TargetWarehouseID = WarehouseID,
                                     ReasonForTransfer = StockListReason

                                 }
                             }).ToList()
                         };
                         // One call posts all lines; the outcome comes back as a single result
                         // value.
                         var result = await DataService.ReceiveTransferItems(request);

                         switch (result.Result)
                         {

                             // Shows a three-second toast, leaves the page, then broadcasts
                             // "TransferListRefresh" so listeners can reload the transfer list.
                             case ReceiptResult.SuccessResult.Processed:

                                 MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(Classses.ToastRequest.ToastType.Success,
                                     "Success", $"Transfer {Transfer.TransferNumber} Received", 3));
                                 await PopAsync();
                                 MessagingCenter.Send<object>(new object(), "TransferListRefresh");
                                 break;
                             // Reloads so the list reflects only what the server still holds as
                             // outstanding.
                             case ReceiptResult.SuccessResult.PartialReceipt:
                                 RequestAlert("Partial Receipt", "Some items did could not be received, refreshing the list.", "Ok", Classses.WMSoundPlayer.Sounds.Error);
                                 await LoadData(true);
                                 break;
                             // Leaves the list as it was so the user can retry.
                             case ReceiptResult.SuccessResult.NoItemsReceived:
                                 RequestAlert("Error", "No items were received.", "Ok", Classses.WMSoundPlayer.Sounds.Error);
                                 break;
                             // Any other result value passes silently.
                             default:
                                 break;

                         }

                     }, "Receiving Stock Transfer");
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }
        #region Scanning
        /// <summary>
        /// Runs only the first matching case for the scanned barcode's type. Any exception,
        /// including the deliberate one for locations, is passed to the error handler.
        /// </summary>
        public virtual async Task HandleScan(Barcode Barcode)
        {
            try
            {
                switch (Barcode.Type)
                {
                    // Stock item and trace barcodes both match through ForeignID against the
                    // line's StockItemID.
                    case BarcodeType.StockItem:
                    case BarcodeType.Trace:
                        var existingTrans = TransferItems.Where(w => w.StockItemID == Barcode.ForeignID).ToList();

                        // When several lines share the stock item, only the first one found is
                        // opened.
                        if (existingTrans.Count > 0)
                        {
                            var page = await AppContainer.Container.Resolve<TransferStockPageFactory>()
                                .GetPage(new List<BinItemSelection> { existingTrans[0] }, existingTrans[0].BinItem.Name, null, null, this.Transfer, StockListReason);
                            await PushAsync(page);
                            return;
                        }
                        else
                        {
                            // The item code comes from the local repository and is only used for
                            // the message. If no item is found it shows as empty quotes.
                            var itemCode = (await LocalRepo.SingleOrDefault<StockItem>
                                (c => c.StockItemID == Barcode.ForeignID))?.ItemCode;
                            RequestAlert("Not Recognised", $"Stock Item '{itemCode}' not found on this transfer.",
                                   "OK", WMSoundPlayer.Sounds.Attention);
                        }
                        break;
                    case BarcodeType.Location:
                        // Locations are rejected by throwing, so they reach the error handler
                        // rather than the alerts used for unknown codes.
                        throw new Exception($"Location {Barcode.DisplayName} is not a valid selection.");
                    case BarcodeType.Unknown:
                    case BarcodeType.NotAssigned:
                        RequestAlert("Not Recognised", $"Barcode '{Barcode.DisplayName}' not recognised for this transfer.",
                               "OK", WMSoundPlayer.Sounds.Error);
                        break;
                    // Other barcode types are ignored without feedback.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }
        #endregion
    }
}
