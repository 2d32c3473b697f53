/*
 * Page for allocating stock in a transfer. The constructor passes the chosen bin items, bin name
 * and barcode to the view model and then starts loading, and scans from IScanHandler go to the
 * view model. Each method sends its exceptions to the error handler resolved from the container.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferStockAllocations : Controls.ViewPage<TransferStockAllocationsVM>, IScanHandler
    {

        public TransferStockAllocations(List<BinItemSelection> oBinItemSelections, string binName, Barcode barcode)
        {
            try
            {

                InitializeComponent();

                // Configure runs before LoadData, so loading starts with the selections, bin name
                // and barcode already set.
                ViewModel.Configure(oBinItemSelections, binName, barcode);

                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// Async void lets the constructor start loading without awaiting it. Exceptions thrown
        /// after the first await miss the constructor's catch, so this catch handles them.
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
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
