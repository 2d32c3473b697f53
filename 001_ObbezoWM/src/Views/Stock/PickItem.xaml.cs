/*
 * A page for picking one pick-list line that hands setup, page lifecycle events, barcode scans and
 * scale weights to its PickItemVM view model. The constructor sets up the view model first, then
 * binds the serials panel to the view model's serial-selection model and shows the panel only when
 * that model exists. Errors in construction, scans or weights go to the resolved IErrorHandler and
 * are not rethrown.
 */
using Obbezo.WM.ViewModels.Stock;
using ZXing.Mobile;
using Obbezo.WM.Classses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using System;
using System.Threading.Tasks;

namespace Obbezo.WM.Views.Stock
{
    public partial class PickItem: Obbezo.WM.Controls.ViewPage<PickItemVM>, IScanHandler, IWeighingScaleHandler
    {
        /// <summary>
        /// Sets the view model up for the line before the page shows; canEditQuantity allows typing
        /// the quantity. setBarcodeInRepo is accepted for its caller and changes nothing here.
        /// </summary>
        public PickItem(PickListItem oPickListItem, Func<PickListItem, Task> pickAction, Action successCallback, bool fullPickOnly = false,
            decimal prepopulateQuantity = 0, bool canEditQuantity = false, Func<PickListItem, Task<bool>> BeforeConfirm = null, bool setBarcodeInRepo = false)
        {
            try
            {
                // This has to run before the lines that use SerialsView, because SerialsView is
                // assigned while the markup loads.
                InitializeComponent();
                ViewModel.Setup(oPickListItem, pickAction, successCallback, fullPickOnly, prepopulateQuantity, false, BeforeConfirm);
                // Set after Setup, so this value is the one left on the view model when the page
                // shows.
                ViewModel.IsAllowQuantityEntry = canEditQuantity;
                SerialsView.BindingContext = ViewModel.SelectSerialsVM;
                // Hides the serials panel when the line has no serial-selection model, so the
                // panel is never shown without a binding context.
                SerialsView.IsVisible = ViewModel.SelectSerialsVM != null;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ViewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // The view model is notified before the base call, the reverse of the order used in
            // OnAppearing.
            ViewModel.OnDisappearing();
            base.OnDisappearing();
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // A failure here is reported and swallowed, so the scanner's caller gets a
                // completed task.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        public async Task HandleWeight(decimal Quantity)
        {
            try
            {
                await ViewModel.HandleWeight(Quantity);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(PickItem));
            // FindByName returns null when the markup has no element with this name.
            stockQuantityEntry = this.FindByName<global::Obbezo.WM.Controls.StockQuantityEntry>("stockQuantityEntry");
            SerialsView = this.FindByName<global::Xamarin.Forms.StackLayout>("SerialsView");
        }
    }
}
