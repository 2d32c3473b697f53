/*
 * Page that lists the items of one stocktake bin and passes barcode scans to its view model. The
 * constructor builds the UI, gives the bin to the view model and starts loading without waiting;
 * each step sends exceptions to the container's IErrorHandler instead of throwing.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    public partial class DynamicStocktakeItemList : ViewPage<DynamicStocktakeItemListVM>, IScanHandler
    {
        public DynamicStocktakeItemList(StocktakeBin oStocktakeBin)
        {
            try
            {
                InitializeComponent();
                // The bin is assigned before LoadData starts, so it is already set when loading
                // begins.
                ViewModel.StocktakeBin = oStocktakeBin;
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// async void cannot be awaited by the constructor, so any exception from the load must be
        /// caught here or it would go unobserved.
        /// </summary>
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
                // Errors are handled here, so callers of HandleScan get a completed task even when
                // the scan fails.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
