/*
 * Disassembles one built kit stock item back into its components. LoadDataInternal loads the stock
 * item into a new ActiveRequest and fetches the kit definition for the user's warehouse; its
 * component list becomes the screen's lines. Scans, commands and the quantity handler all use
 * ActiveRequest and KitStockItem, so loading must finish first. A bin scan fixes the source bin,
 * and traceable scans add quantity and serials to the request. Each change to QuantitySelected
 * rescales the expected component quantities. DisassembleCommand validates, asks for a destination
 * bin, then posts the kit, closes the page and broadcasts "KitBuiltOrDisassembled".
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Kitting;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.ViewModels.Stock;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Kitting
{
    public class DisassembleStockItemVM : WHListVM<ReceiveListItem>, IScanHandler
    {
        /// <summary>
        /// Lets callers supply only the stock item ID. Autofac fills the other constructor
        /// parameters when the view model is resolved through this delegate.
        /// </summary>
        public delegate DisassembleStockItemVM Factory(long stockItemID);
        private IStockItemCoordinator _stockItemCoordinator;
        private IStockItemCoordinator StockItemCoordinator
        {
            get { return _stockItemCoordinator; }
            set
            {
                if (Equals(_stockItemCoordinator, value))
                {
                    return;
                }
                _stockItemCoordinator = value;
                OnPropertyChanged(nameof(StockItemCoordinator));
            }
        }

        private long StockItemID;
        private BinItemSelection _activeRequest;
        public BinItemSelection ActiveRequest
        {
            get { return _activeRequest; }
            set
            {
                if (Equals(_activeRequest, value))
                {
                    return;
                }
                _activeRequest = value;
                OnPropertyChanged(nameof(ActiveRequest));
            }
        }

        private KitStockItem KitStockItem;

        private SelectSerialsVM _selectSerialsVM;

        public SelectSerialsVM SelectSerialsVM
        {
            get { return _selectSerialsVM; }
            set
            {
                if (Equals(_selectSerialsVM, value))
                {
                    return;
                }
                _selectSerialsVM = value;
                OnPropertyChanged(nameof(SelectSerialsVM));
            }
        }

        private string _binName;
        public string BinName
        {
            get { return _binName; }
            set
            {
                if (string.Equals(_binName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _binName = value;
                // BinNameSelected is derived from BinName, so it is notified too. Bindings and
                // Validate then see the new state.
                OnPropertyChanged(nameof(BinNameSelected));
                OnPropertyChanged(nameof(BinName));
            }
        }

        /// <summary>
        /// Becomes true only after a bin scan matched the stock item. Both null and empty count as
        /// no bin.
        /// </summary>
        public bool BinNameSelected => !string.IsNullOrEmpty(BinName);

        public override string LoadingMessage => "Loading kit stock item";

        public DisassembleStockItemVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic, long stockItemID)
            : base(ds, repo, errorHandler)
        {
            try
            {
                StockItemCoordinator = sic;
                StockItemID = stockItemID;
            }
            catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
        }

        protected override async Task<IEnumerable<ReceiveListItem>> LoadDataInternal()
        {
            try
            {
                // The busy-state wrapper is passed in so the coordinator can show progress while
                // it fetches.
                var stockItem = await StockItemCoordinator.GetStockItem(StockItemID, LoadAction);
                ActiveRequest = new BinItemSelection();
                ActiveRequest.StockItem = stockItem;
                // The handler is attached after the stock item is set. From then on, every
                // QuantitySelected change recomputes component expectations.
                ActiveRequest.PropertyChanged += ActiveRequest_PropertyChanged;

                Title = $"Disassemble " + ActiveRequest.StockItem.ItemCode;

                // The kit definition is per warehouse, so the current login's warehouse is used.
                var userLogin = await Models.Context.AppContext.Instance.GetCurrentUserLogin();
                KitStockItem = await DataService.GetKitStockItem(userLogin.WarehouseID, ActiveRequest.StockItemID);
                return KitStockItem.ComponentReceiveList;
            }
            catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
            // Reached only after an error was reported. The screen then gets a null list.
            return null;
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.TraceableItem:
                        // A traceable scan without a batch or serial number is ignored silently.
                        if (!(String.IsNullOrWhiteSpace(barcode.BarCodeBatchSerialNumber)))
                        {
                            var traceableItems = await DataService.GetTraceableItemsByIdentificationNo(barcode.BarCodeBatchSerialNumber, 0);
                            // Only the first returned traceable item is used. Nothing is added
                            // when the lookup finds none.
                            var scannedTrace = traceableItems.FirstOrDefault();
                            if (scannedTrace != null)
                            {

                                scannedTrace.QuantitySelected = barcode.BarCodeQuantity;
                                scannedTrace.UseByDate = barcode.BarCodeUseByDate;
                                scannedTrace.SellByDate = barcode.BarCodeSellByDate;
                                // Missing or empty shipping container values are stored as an
                                // empty box number.
                                scannedTrace.BoxNumber = (barcode.BarCodeShippingContainer != null) && (barcode.BarCodeShippingContainer != "") ? barcode.BarCodeShippingContainer : "";
                                // Example: scanning trace X with quantity 2 adds X with 2 and
                                // raises the request total by 2. Scanning X again with quantity 3
                                // makes X's entry 5 and raises the total by 3. Each increase fires
                                // the quantity handler.
                                ActiveRequest.QuantitySelected += scannedTrace.QuantitySelected;
                                if ((ActiveRequest.TraceableItems.Where(x => x.TraceableItemID == scannedTrace.TraceableItemID)).Count() > 0)
                                {
                                    for (int i = 0; i < ActiveRequest.TraceableItems.Count; i++)
                                    {
                                        if (ActiveRequest.TraceableItems[i].TraceableItemID == scannedTrace.TraceableItemID)

                                        {
                                            ActiveRequest.TraceableItems[i].QuantitySelected += scannedTrace.QuantitySelected;
                                        }
                                    }
                                }
                                else
                                {
                                    ActiveRequest.TraceableItems.Add(scannedTrace);
                                }
                            }
                        }
                        break;
                    case BarcodeType.Location:
                        IEnumerable<BinItem> binItems = null;
                        // Runs the bin lookup under a busy message before the matching step uses
                        // its result.
                        await LoadAction(async () =>
                        {
                            binItems = await DataService.GetBinItems(ActiveRequest.StockItemID);
                        },
                            "Validating Stock Location");
                        // The bin is matched on the barcode value, while BinName later shows the
                        // barcode's display name.
                        var lines = binItems.Where(c => c.Name == barcode.Value);
                        if (lines.Count() > 0)
                        {
                            ActiveRequest.BinItem = lines.First();
                            // The request expects the whole current bin quantity, or 0 when the
                            // bin has none recorded.
                            ActiveRequest.StockUnitQuantityRequested = ActiveRequest.BinItem.CurrentQuantity.GetValueOrDefault();
                            ActiveRequest.ClearSelected();
                            if (ActiveRequest.StockItem.IsTraceable)
                            {
                                // The serial selection view model is created only for traceable
                                // items, for this request and with true. For other items, any
                                // earlier SelectSerialsVM stays as it was.
                                SelectSerialsVM = AppContainer.Container.Resolve<SelectSerialsVM.Factory>()(ActiveRequest, true);
                            }
                            BinName = barcode.DisplayName;
                        }
                        else
                        {
                            RequestAlert("Error", $"Stock Item '{ActiveRequest.StockItem.ItemCode}' not found in bin '{barcode.Value}'", "Ok", WMSoundPlayer.Sounds.Error);
                        }
                        break;
                    case BarcodeType.StockItem:
                        // Stock item scans are accepted but do nothing on this screen.
                        break;
                    default:
                        RequestAlert("Invalid Entry", $"The barcode '{barcode.Value}' was not recognised as a bin or stock item.", "OK", WMSoundPlayer.Sounds.Error);
                        break;
                }
            }
            catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
        }

        private void ActiveRequest_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Example: with 4 kits selected, a component with QuantityForContainer 3 expects
                // 12.
                if (e.PropertyName == nameof(ActiveRequest.QuantitySelected))
                {
                    foreach (var item in KitStockItem.ComponentReceiveList)
                    {
                        item.StockUnitExpectedQuantity = (item.QuantityForContainer * ActiveRequest.QuantitySelected);
                    }
                }
            }
            catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
        }

        public override ICommand ItemSelectedCommand => new Command<ReceiveListItem>(async item =>
        {
            // Only standard lines open serial amendment. Other line types ignore the tap.
            if (item.Type == ReceiveListItem.LineType.Standard)
            {
                await item.AmendSerials(false);
            }
        });
        public ICommand DisassembleCommand => new Command(async () =>
        {
            try
            {
                // Validate has already shown its own alert when it fails.
                if (!Validate())
                    return;

                // The destination bin chosen on this page receives the components.
                await PushAsync(new SelectSingleBin(async (result) =>
                {
                    await LoadAction(async () =>
                    {
                        try
                        {
                            // The request's stock item, bin, quantity and serials are copied into
                            // the kit object just before posting. Serials are copied into a new
                            // list.
                            KitStockItem.ComponentsDestinationBinName = result.BinName;
                            KitStockItem.StockItemID = ActiveRequest.StockItemID;
                            KitStockItem.BinItemID = ActiveRequest.BinItemID;
                            KitStockItem.QuantitySelected = ActiveRequest.QuantitySelected;
                            KitStockItem.TraceableItems = ActiveRequest.TraceableItems.ToList();
                            await DataService.DisassembleKitStockItem(KitStockItem);
                            // The page pops, the broadcast goes out and the toast appears only if
                            // the post did not throw.
                            await PopAsync();
                            MessagingCenter.Send<object>(new object(), "KitBuiltOrDisassembled");
                            FormsToolkit.MessagingService.Current.SendMessage("DisplayToast",
                                new ToastRequest(ToastRequest.ToastType.Success, "Success", $"Kit stock item disassembled to {result.BinName}", 2));
                        }
                        catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
                    }, "Disassembling Stock Item");

                },
                 isQuickEntry: false,
                 showConfirmation: true,
                 doLocationCheck: false,
                 stockItemID: ActiveRequest.StockItemID,
                 title: "Component Bin Location",
                 description: "Scan a Bin Location for Components"));
            }
            catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
        });

        /// <summary>
        /// Checks run in order, and the first failure shows an alert and returns false.
        /// </summary>
        public bool Validate()
        {
            try
            {
                if (!BinNameSelected)
                {
                    RequestAlert("Validation Error", $"Bin must be selected for kit stock item.", "OK", WMSoundPlayer.Sounds.Attention);
                    return false;
                }
                // Every component line's selected quantity must equal its ExpectedQuantity.
                if (ListItems.Any(c => c.QuantitySelected != c.ExpectedQuantity))
                {
                    RequestAlert("Validation Error", $"Some component quantities do not match kit expected quantity.", "OK", WMSoundPlayer.Sounds.Attention);
                    return false;
                }
                // Serial-required components need serial quantities covering the selected amount.
                // Example: 4 selected with serials summing to 3 fails.
                if (ListItems.Where(c => c.StockItem != null && c.StockItem.SerialEntryRequiredOnReceive && c.QuantitySelected > c.TraceableItems.Sum(d => d.QuantitySelected)).Count() > 0)
                {
                    RequestAlert("Validation Error", $"Some items require serial numbers.", "OK", WMSoundPlayer.Sounds.Attention);
                    return false;
                }
                return true;
            }
            catch { throw; }
        }
    }
}
