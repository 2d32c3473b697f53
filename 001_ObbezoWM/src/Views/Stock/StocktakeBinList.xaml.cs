/*
 * Shows the bins of one stocktake and passes barcode scans to its view model. The constructor
 * gives the stocktake to the view model and starts an unawaited load. Any exception from setup,
 * loading or scanning goes to the error handler resolved from the container instead of being
 * thrown.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Stock;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StocktakeBinList : Controls.ViewPage<StocktakeBinListVM>, IScanHandler
    {
        public StocktakeBinList(Models.Stock.Stocktake oStocktake)
        {
            try
            {
                InitializeComponent();

                // Assigned before LoadData starts, so the load runs with this stocktake in place.
                ViewModel.Stocktake = oStocktake;

                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// This is async void, so the constructor cannot await it and its catch never sees failures
        /// after the first await. This method catches them itself.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Errors are reported here, so the task handed back to the scan caller never faults.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
