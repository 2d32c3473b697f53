/*
 * A Xamarin.Forms page that resolves a transfer view model through an Autofac factory, binds it to
 * the page and starts loading its data. Barcodes arriving through IScanHandler are forwarded to
 * that same view model. Each step catches its own exceptions and passes them to the resolved
 * IErrorHandler.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Transfer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Transfer
{
    public partial class Transfer : ContentPage, IScanHandler
    {
        public TransferVM ViewModel;

        public Transfer(TransferModel Transfer, StockListReason StockListReason = StockListReason.Transfer)
        {
            try
            {
                InitializeComponent();

                // One assignment sets both, so the XAML bindings and the scan and load calls share
                // one instance.
                BindingContext = ViewModel = AppContainer.Container.Resolve<TransferVM.Factory>()(Transfer);
                ViewModel.StockListReason = StockListReason;
                LoadData();
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        /// <summary>
        /// Async void lets the constructor start the load without awaiting it, so failures must be
        /// caught here; they never reach the constructor's catch.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }
    }
}
