/*
 * Builds the page, starts loading its view model's data in the background and passes barcode scans
 * to the view model; any exception is reported to an error handler resolved from the app container
 * instead of being rethrown.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.StockTransfer;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
namespace Obbezo.WM.Views
{
    public partial class ReceiveStockTransferSelection : Controls.ViewPage<ReceiveStockTransferSelectionVM>, IHasColor, IScanHandler
    {
        public Color Color => Color.Purple;

        public ReceiveStockTransferSelection()
        {
            try
            {
                InitializeComponent();
                // LoadData is async void, so the constructor returns before loading finishes and
                // LoadData must catch its own failures.
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        private async void LoadData()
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
                // Errors are reported here, so the returned task completes normally even when scan
                // handling fails.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
