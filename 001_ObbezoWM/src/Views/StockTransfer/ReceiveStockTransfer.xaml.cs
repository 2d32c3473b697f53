/*
 * Receives a stock transfer on a tabbed page. The constructor gets its view model from a factory
 * in the container, using the transfer, and starts loading. It then binds the info and receive
 * tabs to the view model's own child models. Barcode scans go to the view model, and each method
 * passes its exceptions to the error handler.
 */
using Autofac;
using Obbezo.WM.Behaviors;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.ViewModels.StockTransfer;
using Xamarin.Forms;

namespace Obbezo.WM.Views.StockTransfer
{
    public partial class ReceiveStockTransfer : TabbedPage, IScanHandler
    {
        private ReceiveStockTransferVM ViewModel;


        public ReceiveStockTransfer(StockTransferModel stockTransfer)
        {
            try
            {
                InitializeComponent();
                BindingContext = ViewModel = AppContainer.Container.Resolve<ReceiveStockTransferVM.Factory>()(stockTransfer);
                // LoadData is async void and isn't awaited, so the tab binding contexts are set
                // before loading finishes.
                LoadData();
                InfoPage.BindingContext = ViewModel.InfoVM;
                ReceivePage.BindingContext = ViewModel.ReceiveVM;
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);

            }
        }

        private async void LoadData()
        {
            try
            {
                // Shows the receive tab while loading and returns to the info tab afterwards. If
                // loading throws, the page stays on the receive tab.
                CurrentPage = ReceivePage;

                await ViewModel.LoadData(true);

                CurrentPage = InfoPage;

            }
            catch (System.Exception ex)
            {

                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        public async System.Threading.Tasks.Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (System.Exception ex)
            {

                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
