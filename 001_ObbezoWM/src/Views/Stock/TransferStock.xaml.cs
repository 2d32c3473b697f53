/*
 * A Xamarin.Forms page for transferring stock from a selected bin item, acting as a thin shell
 * over a TransferStockVM resolved from the Autofac container. The constructor builds the view
 * model through its factory, applies the optional destination bin, transfer model and stock-list
 * reason, then starts loading data without awaiting it. Scan, shipping-container and weight events
 * arriving through the page's interfaces are forwarded to the view model. Exceptions in all these
 * paths go to the resolved IErrorHandler instead of propagating.
 */
using Autofac;
using Newtonsoft.Json;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferStock : ContentPage, IScanHandler, IShippingContainer, IWeighingScaleHandler
    {
        TransferStockVM ViewModel;
        /// <summary>
        /// These three properties store their values on ViewModel and raise PropertyChanged only on
        /// an actual change, so ViewModel must already be assigned by the constructor when they are
        /// used.
        /// </summary>
        public bool ShowSelectedBin { get { return ViewModel.ShowSelectedBin; } set { if (ShowSelectedBin == value) return; ViewModel.ShowSelectedBin = value; OnPropertyChanged(nameof(ShowSelectedBin)); } }
        public Func<BinItemSelection,Task<bool>> TransferAction { get { return ViewModel.TransferAction; } set { if (Equals(TransferAction,value)) return; ViewModel.TransferAction = value; OnPropertyChanged(nameof(TransferAction)); } }
        public Action<BinItemSelection> successCallback { get { return ViewModel.SuccessCallback; } set { if (Equals(successCallback, value)) return; ViewModel.SuccessCallback = value; OnPropertyChanged(nameof(successCallback)); } }
        public TransferStock(BinItemSelection binItemSelection, string actionText, Barcode barcode, string DestinationBin = null, TransferModel transferModel = null, StockListReason StockListReason = StockListReason.None, bool IsScanned = false)
        {
            // Serial handling is chosen only for FG stock-managed lists whose item has a package:
            // FGStockManaged with PackageID 5 gives true, while PackageID 0 gives false.
            bool IsSerial = false;
            try
            {
                InitializeComponent();
                if (StockListReason == StockListReason.FGStockManaged && binItemSelection.PackageID != 0)
                {
                    IsSerial = true;
                }
                BindingContext = ViewModel = AppContainer.Container.Resolve<TransferStockVM.Factory>().Invoke(binItemSelection, actionText, barcode, IsSerial);
                // A given destination bin is fixed: target selection is disabled and the scan
                // label is made taller to 90.
                if (!string.IsNullOrEmpty(DestinationBin))
                {
                    ViewModel.TargetBin = DestinationBin;
                    ViewModel.DisableSelectingTargetBin = true;
                    BinSelectedScanLabel.HeightRequest = 90.00;                    
                }
                if(transferModel != null)
                {
                    ViewModel.TransferModel = transferModel;
                }
                ViewModel.StockListReason = StockListReason;
                // For non-managed FG stock reached by a scan, the scanned unit counts as one more
                // selected, so 2 becomes 3; this changes the same object already passed to the
                // factory.
                if (StockListReason == StockListReason.FGStockNonManaged && IsScanned)
                    binItemSelection.QuantitySelected += 1;

                // SerialsView gets its own binding context, the view model's SelectSerialsVM,
                // instead of the page's.
                SerialsView.BindingContext = ViewModel.SelectSerialsVM;
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// Declared async void so the constructor can start loading without awaiting; errors must
        /// be caught here because no task exists to observe them.
        /// </summary>
        async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }


        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        private bool eod = true;
        /// <summary>
        /// Unlike the properties above, this value lives on the page itself and defaults to true.
        /// </summary>
        public bool ShowShippingContainerIcon { get { return eod; } set { if (eod == value) return; eod = value; OnPropertyChanged(nameof(ShowShippingContainerIcon)); } }

        public async Task HandleShippingContainer()
        {
            try
            {
                await ViewModel.HandleShippingContainer();
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// The scale reading is passed to the view model unchanged.
        /// </summary>
        public async Task HandleWeight(decimal Quantity)
        {
            try
            {
                await ViewModel.HandleWeight(Quantity);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
