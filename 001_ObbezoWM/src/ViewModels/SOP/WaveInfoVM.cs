/*
 * Shows the sales orders of one wave and links scanned or box-selected containers to them, one
 * order at a time. Setting ObbezoWABWaveID raises a property change that the view model's own
 * handler catches. That handler loads the wave from the data service, fills SOPOrderReturns, and
 * sets the title and the scan prompt. Scans and box selections both go through
 * LinkPackageToSalesOrder, which picks the first unlinked order by DocumentNo, links the container
 * on the server, then records the barcode locally and refreshes the prompt.
 * SelectedShippingContainerType is shared state: it is the type sent to the server and is named in
 * the prompt, toasts and alerts.
 */
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.SOP;
using Obbezo.WM.Views.Stock;
using Autofac;
using FormsToolkit;
using MvvmHelpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Classses;

namespace Obbezo.WM.ViewModels.SOP
{
    /// <summary>
    /// Sales orders in a wave
    ///
    /// Scanned or selected containers are linked to the next sales order
    /// that has no container yet
    /// </summary>
    public class WaveInfoVM : WHListVM<SOPOrderReturn>, IScanHandler
    {
        private long obbezoWABWaveID;
        private string pageTitle = "Wave";
        private DateTime? waveCreatedDateTime;
        private DateTime? earliestDate;
        private ObservableCollection<SOPOrderReturn> sopOrderReturns;
        private DespatchSOPVM despatchSOPVM;
        private string scanToteLabel;
        private ShippingContainerType selectedShippingContainerType = ShippingContainerType.Tote;// default to Tote because most common (always started with Tote)

        public long ObbezoWABWaveID
        {
            get => obbezoWABWaveID;
            set
            {
                // Setting the same ID again raises no change, so it does not reload the wave.
                if (obbezoWABWaveID == value) return;
                obbezoWABWaveID = value;
                OnPropertyChanged();
            }
        }
        public string PageTitle
        {
            get => pageTitle;
            set
            {
                if (string.Equals(pageTitle, value, StringComparison.Ordinal)) return;
                pageTitle = value;
                OnPropertyChanged();
            }
        }
        public DateTime? WaveCreatedDateTime
        {
            get => waveCreatedDateTime;
            set
            {
                if (waveCreatedDateTime == value) return;
                waveCreatedDateTime = value;
                // The visibility flag is notified alongside the date, because bindings on
                // IsVisibleWaveCreatedDateTime would otherwise not re-read it.
                OnPropertyChanged(nameof(IsVisibleWaveCreatedDateTime));
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// DateTime.MinValue is treated like null, so a default date from the server stays hidden.
        /// </summary>
        public bool IsVisibleWaveCreatedDateTime => WaveCreatedDateTime != null && WaveCreatedDateTime != DateTime.MinValue;
        public DateTime? EarliestDate
        {
            get => earliestDate;
            set
            {
                if (earliestDate == value) return;
                earliestDate = value;
                OnPropertyChanged(nameof(IsVisibleEarliestDate));
                OnPropertyChanged();
            }
        }
        public bool IsVisibleEarliestDate => EarliestDate != null && EarliestDate != DateTime.MinValue;

        /// <summary>
        /// Holds the orders in server order; the list shown comes from the sorted sequence returned
        /// by LoadDataInternal.
        /// </summary>
        public ObservableCollection<SOPOrderReturn> SOPOrderReturns// items
        {
            get => sopOrderReturns;
            set
            {
                if (Equals(sopOrderReturns, value)) return;
                sopOrderReturns = value;
                OnPropertyChanged();
            }
        }
        public DespatchSOPVM DespatchSOPVM
        {
            get => despatchSOPVM;
            set
            {
                if (Equals(despatchSOPVM, value)) return;
                despatchSOPVM = value;
                OnPropertyChanged();
            }
        }
        public string ScanToteLabel
        {
            get => scanToteLabel;
            set
            {
                if (string.Equals(scanToteLabel, value, StringComparison.Ordinal)) return;
                scanToteLabel = value;
                OnPropertyChanged();
            }
        }
        public ShippingContainerType SelectedShippingContainerType
        {
            get => selectedShippingContainerType;
            set
            {
                if (selectedShippingContainerType == value) return;
                selectedShippingContainerType = value;
                OnPropertyChanged(nameof(SelectedShippingContainerTypeName));
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Unknown gives an empty string; any other value gives its enum member name, for example
        /// Tote gives "Tote", which is inserted into the prompt and messages.
        /// </summary>
        public string SelectedShippingContainerTypeName => SelectedShippingContainerType == ShippingContainerType.Unknown ? "" : Enum.GetName(typeof(ShippingContainerType), SelectedShippingContainerType);

        public override string LoadingMessage => "Loading Wave Sales Orders";

        public WaveInfoVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            try
            {
                // The view starts in the loading state, and IsLoading is cleared in
                // LoadDataInternal's finally block.
                LoadingText = LoadingMessage;
                IsLoading = true;

                // Subscribing to its own notifications is what turns an ObbezoWABWaveID assignment
                // into a data load.
                PropertyChanged += WaveInfoVM_PropertyChanged;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// This is an async void handler, so exceptions cannot reach the code that raised the event
        /// and are reported here instead.
        /// </summary>
        private async void WaveInfoVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "ObbezoWABWaveID")
                {
                    await LoadData(true);

                    // ListItems is notified only after the awaited load finishes, so the bound
                    // list refreshes with the new wave's orders.
                    OnPropertyChanged(nameof(ListItems));
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        protected override async Task<IEnumerable<SOPOrderReturn>> LoadDataInternal()
        {
            try
            {
                WavePick wavePick = await DataService.GetWaveInfo(ObbezoWABWaveID);

                // Replacing SOPOrderReturns raises its own change notification, which is not
                // ObbezoWABWaveID, so it does not start another load.
                SOPOrderReturns = new ObservableCollection<SOPOrderReturn>(wavePick.SOPs);
                // The prompt is set after the collection is replaced, so it names the first
                // unlinked order of the newly loaded data.
                SetScanToteLabel();
                // With 12 orders the title becomes "Wave (12)".
                PageTitle = $"Wave ({SOPOrderReturns.Count.ToString("0")})";
                // Sorting by DocumentNo matches the order used when choosing the next order to
                // link, so the first unlinked row shown is the one the next scan fills.
                return SOPOrderReturns.OrderBy(o => o.DocumentNo);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                // On failure the error is reported and null is returned; the finally block still
                // clears IsLoading.
                return null;
            }
            finally
            {
                IsLoading = false;
            }
        }
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Only location and stock item barcodes are rejected; every other type is treated
                // as a container barcode.
                switch (barcode.Type)
                {
                    case BarcodeType.Location:
                    case BarcodeType.StockItem:
                        RequestAlert("Invalid Barcode", $"Please scan a {SelectedShippingContainerTypeName}, not a location/stock item.", "OK",WMSoundPlayer.Sounds.Warning);
                        return;

                    default:
                        // The barcode's DisplayName becomes the reference and its Value becomes
                        // the container number that is stored on the order.
                        await LinkPackageToSalesOrder(barcode.DisplayName, barcode.Value);
                        break;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        private async Task LinkPackageToSalesOrder(string Reference, string BarcodeValue)
        {
            try
            {
                // The target is the unlinked order (blank BoxNumbersFormatted) with the lowest
                // DocumentNo; if orders 1001 and 1002 have no container and 1000 has one, 1002
                // waits until 1001 is linked. SetScanToteLabel uses the same query, so the prompt
                // always names this order.
                SOPOrderReturn sopOrder = SOPOrderReturns.Where(w => string.IsNullOrWhiteSpace(w.BoxNumbersFormatted)).OrderBy(o => o.DocumentNo).FirstOrDefault();
                if (sopOrder != null)
                {
                    // BoxNumbers is replaced with a new collection holding only this barcode once the
                    // server has linked it, so a failed call leaves the order unlinked.
                    ShippingContainer shippingContainer = await DataService.LinkPackageToSalesOrder(Reference, BarcodeValue, SelectedShippingContainerType, sopOrder.SOPOrderReturnID);
                    sopOrder.BoxNumbers = new ObservableCollection<string>();
                    sopOrder.BoxNumbers.Add(BarcodeValue);
                    shippingContainer.ShippingContainerType = SelectedShippingContainerType;// needed to enable user to move to next page if just putting 1 tote to 1 SO and then moving on
                    // The toast reports the Number returned by the server rather than the scanned
                    // value.
                    MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", $"{SelectedShippingContainerTypeName} {shippingContainer.Number} selected", 3));
                    // Recomputing the prompt moves it on to the next unlinked order, or clears it
                    // once every order has a container.
                    SetScanToteLabel();
                }
                else
                {
                    // When no order is left without a container, nothing is sent to the server.
                    RequestAlert("Invalid Barcode", $"All sales orders already have {SelectedShippingContainerTypeName}s assigned.", "OK", WMSoundPlayer.Sounds.Warning);
                }
            }
            catch
            {
                // Errors are passed on to the caller, either HandleScan or the box selection
                // callback.
                throw;
            }
        }

        /// <summary>
        /// Each read builds a new command that opens the tapped order's detail page, passing
        /// DespatchSOPVM along.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command<SOPOrderReturn>(
            async (SOPOrderReturn item) =>
           {
                try
                {
                    SalesOrderInfo salesOrderInfo = new SalesOrderInfo(item.SOPOrderReturnID, true, false, DespatchSOPVM);
                    await PushAsync(salesOrderInfo);
               }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                }
           });
        private void SetScanToteLabel()
        {
            try
            {
                // Before the first load the collection is null and the label keeps its current
                // value.
                if (SOPOrderReturns != null)
                {
                    SOPOrderReturn sopOrder = SOPOrderReturns.Where(w => string.IsNullOrWhiteSpace(w.BoxNumbersFormatted)).OrderBy(o => o.DocumentNo).FirstOrDefault();
                    if (sopOrder != null)
                    {
                        ScanToteLabel = $"Scan {SelectedShippingContainerTypeName} to link to sales order {sopOrder.DocumentNo}";
                    }
                    else
                    {
                        // An empty label signals that every order in the wave already has a
                        // container.
                        ScanToteLabel = "";
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// chose a tote or other container on this item
        /// </summary>
        public ICommand SelectBoxCommand => new Command(async () =>
        {
            try
            {
                // The number of orders in the wave is passed to the box selection page.
                int count = SOPOrderReturns.Count();
                // The box page is built from despatchSOPVM's own order and box list, so
                // DespatchSOPVM must be set before this runs, or the resulting exception goes to
                // the handler below.
                var boxPage = new BoxSelection(BoxForeignType.SalesOrder, despatchSOPVM.SOPOrderReturn.SOPOrderReturnID, despatchSOPVM.SOPOrderReturn.DocumentNo, true, despatchSOPVM.Boxes, async (item) =>
                {
                    // The chosen box's container type is selected first, so the link below uses it. A
                    // box whose Number is already in despatchSOPVM.Boxes is neither added nor linked
                    // again.
                    SelectedShippingContainerType = item.ShippingContainerType;
                    if (!despatchSOPVM.Boxes.Any(a => a.Number == item.Number))
                    {
                        despatchSOPVM.Boxes.Add(item);
                        await LinkPackageToSalesOrder(item.Description, item.Number);
                    }

                    // local selection
                    OnPropertyChanged("CurrentBoxVisibleAtPicking");
                    // The type name is raised again so views update even when the chosen box has
                    // the same type as before.
                    OnPropertyChanged(nameof(SelectedShippingContainerTypeName));
                }, count);
                await PushAsync(boxPage);
            }
            catch (Exception ex)
            {
                // Only errors raised while building or pushing the page reach this handler.
                ErrorHandler.HandleError(ex);
            }
        });
    }
}
