/*
 * Xamarin.Forms page that lists transfers for a stock list reason: it passes the reason to its
 * view model, titles the page for stock transfers and wave put away tasks, then starts loading
 * data. Scanned barcodes go to the view model, and each failure goes to the container's error
 * handler.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Transfer;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransfersList : ViewPage<TransfersListVM>, IHasColor, IScanHandler
    {
        public Color Color => Color.MediumPurple;

        public TransfersList(StockListReason StockListReason)
        {
            try
            {
                InitializeComponent();

                // Set before LoadData, so the reason is in place when loading starts.
                ViewModel.StockListReason = StockListReason;

                // Any other reason leaves the title unchanged.
                if(StockListReason == StockListReason.StockTransfer)
                {
                    Title = "Warehouse Transfer";
                }

                if (StockListReason == StockListReason.WavePutAwayTask)
                {
                    Title = "Wave Put Away";
                }

                // Not awaited: the constructor returns while loading runs.
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
          
        }

        /// <summary>
        /// Catches its own errors, because exceptions after its first await cannot reach the
        /// constructor's catch.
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
                // Awaited, so scan errors reach the catch below.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
