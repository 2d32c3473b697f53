/*
 * Xamarin.Forms page for despatch stock transfers that hands loading, barcode scans, back
 * navigation and disappearance to its view model. Each handler catches any exception and passes it
 * to the error handler resolved from the Autofac container instead of letting it propagate.
 * Loading starts from the constructor once the XAML is initialised.
 */
using System;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.StockTransfer;
using Xamarin.Forms;

namespace Obbezo.WM.Views
{
    public partial class DespatchStockTransfersList : ViewPage<DespatchStockTransfersListVM>, IHasColor, IScanHandler
    {
        public Color Color => Color.MediumPurple;

        public DespatchStockTransfersList()
        {
            try
            {
                InitializeComponent();
                // LoadData is async void, so the constructor does not wait for loading to finish,
                // and its exceptions are caught inside LoadData rather than by the catch below.
                LoadData();
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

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

        /// <summary>
        /// Scan errors are reported here, so the caller awaiting this task never sees them.
        /// </summary>
        public async System.Threading.Tasks.Task HandleScan(Barcode barcode)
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

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // The view model is told first, and both paths return true, so the press counts as
                // handled even after an error.
                ViewModel.OnBackButtonPressed();
                base.OnBackButtonPressed();
                return true;
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
                return true;
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // If the view model throws, base.OnDisappearing is skipped.
                ViewModel.OnDisappearing();
                base.OnDisappearing();
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }
    }


}
