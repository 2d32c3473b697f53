/*
 * Hosts the despatch screen for one stock transfer as tabs, each bound to a child view model of
 * one DespatchStockTransferVM. Barcode scans are passed to that view model, tagged with the
 * context of the visible tab. Back-button and disappearing events go to the view model before the
 * base handler. Exceptions are sent to IErrorHandler instead of being rethrown.
 */
using NdefLibrary.Ndef;
using Plugin.Badge;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Objects;
using ZXing;
using ZXing.Net.Mobile.Forms;
using FormsToolkit;
using Obbezo.WM.ViewModels.StockTransfer;
using Xamarin.Forms;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using System.Threading.Tasks;
using static Obbezo.WM.Models.AppContainer;

namespace Obbezo.WM.Views.StockTransfer
{
    public partial class DespatchStockTransfer : TabbedPage, IScanHandler
    {
        private DespatchStockTransferVM ViewModel;

        public DespatchStockTransfer(StockTransferModel stockTransfer)
        {
            try
            {
                InitializeComponent();

                // The view model must exist before LoadData runs and before the tab binding
                // contexts below are taken from it.
                BindingContext = ViewModel = Container.Resolve<DespatchStockTransferVM.Factory>()(stockTransfer);

                // LoadData is async void and not awaited, so the tabs are bound while the load may
                // still be running.
                LoadData();

                InfoPage.BindingContext = ViewModel.InfoVM;
                PickedPage.BindingContext = ViewModel.PickedVM;
                ToPackPage.BindingContext = ViewModel.ToPackVM;
                ToPickPage.BindingContext = ViewModel.ToPickVM;

                // Once this tab is removed it can never be current, so scans never reach the
                // ToPack context.
                if (!ViewModel.ShowPackedList)
                    TabbedPage.Children.Remove(ToPackPage);
            }
            catch (System.Exception ex)
            {
                Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        private async void LoadData()
        {
            try
            {
                // To Pick is shown during the load, and Info only after it finishes, so a failed
                // load leaves To Pick selected.
                CurrentPage = ToPickPage;
                await ViewModel.LoadData(true);

                CurrentPage = InfoPage;
            }
            catch (System.Exception ex)
            {
                Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // A scan while Info is showing matches no branch and is ignored.
                if (CurrentPage == PickedPage)
                {
                    await ViewModel.HandleScan(barcode, DespatchStockTransferVM.Context.Picked);
                }
                else if (CurrentPage == ToPackPage)
                {
                    await ViewModel.HandleScan(barcode, DespatchStockTransferVM.Context.ToPack);
                }
                else if (CurrentPage == ToPickPage)
                {
                    await ViewModel.HandleScan(barcode, DespatchStockTransferVM.Context.ToPick);
                }
            }
            catch (System.Exception ex)
            {
                Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                ViewModel.OnBackButtonPressed();
                base.OnBackButtonPressed();
                // True is returned on both paths, so the press counts as handled even when the
                // view model throws.
                return true;
            }
            catch (System.Exception ex)
            {
                Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                return true;
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // If the view model throws, the base handler is skipped.
                ViewModel.OnDisappearing();
                base.OnDisappearing();
            }
            catch (System.Exception ex)
            {
                Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
