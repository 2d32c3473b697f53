/*
 * Shows the stocktake items for one bin: the constructor hands the bin to the view model and
 * starts loading, and scans arriving through IScanHandler are passed on to the view model. In each
 * step, exceptions go to the IErrorHandler resolved from the Autofac container.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Autofac;

using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.ViewModels.Stock;
using System.ComponentModel;


namespace Obbezo.WM.Views.Stock
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StocktakeItemList : ViewPage<StocktakeItemListVM>, IScanHandler
    {
		public StocktakeItemList(StocktakeBin oStocktakeBin)
		{
            try
            {
                this.InitializeComponent();
                // Set before LoadData starts, so the bin is in place when the view model loads.
                ViewModel.StocktakeBin = oStocktakeBin;
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        /// <summary>
        /// Because this is async void, the constructor returns before loading finishes, so load
        /// errors are caught here and not by the constructor's catch.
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

        
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Awaited inside the try, so a failed scan is reported to the error handler and
                // the returned task does not fault.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
