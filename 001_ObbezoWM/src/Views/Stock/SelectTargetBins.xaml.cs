/*
 * Page that passes a stock item and a bin-selection callback to its view model, starts loading
 * data, and forwards barcode scans to the view model. Any exception from construction, loading or
 * scanning goes to the IErrorHandler resolved from the container.
 */
using Autofac;
using Obbezo.WM.Behaviors;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectTargetBins : ViewPage<SelectTargetBinsVM>,
        IScanHandler
    {
        public SelectTargetBins(StockItem oStockItem, Action<BinItemSelection> BinSelectionActionHandler)
        {
            try
            {
                InitializeComponent();

                // Both values are set before LoadData so the view model has them when loading
                // starts.
                ViewModel.StockItem = oStockItem;
                ViewModel.BinSelectionActionHandler = BinSelectionActionHandler;
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>()
                    .HandleError(ex);
            }
        }

        /// <summary>
        /// Because this is async void, the constructor does not wait for it, and a failure after
        /// the await cannot reach the constructor's catch, so it catches its own errors.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>()
                    .HandleError(ex);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Errors are handled here rather than thrown back to the code that delivers the
                // scan.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>()
                   .HandleError(ex);
            }
        }
    }
}
