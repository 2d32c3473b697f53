/*
 * Builds a stock transfer filter page around a view model, either newly made from the Autofac
 * container or handed in by the caller, then loads its data in the background and binds it to the
 * page. Only a newly made view model gets the caller's callback wired to its completion event.
 */
using System;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.StockTransfer;
using Xamarin.Forms;

namespace Obbezo.WM.Views
{
    public partial class StockTransferFilter : ContentPage
    {
        public StockTransferFilterVM ViewModel;

        public StockTransferFilter(Action<StockTransferFilterVM> onComplete)
        {
            InitializeComponent();
            // The container yields a factory delegate, which is invoked at once to create a fresh
            // view model.
            ViewModel = AppContainer.Container.Resolve<StockTransferFilterVM.Factory>()();
            ViewModel.OnCompletion += (sender, e) =>
            {
                onComplete?.Invoke(ViewModel);
            };

            LoadData();
        }

        public StockTransferFilter(StockTransferFilterVM stockTransferFilterVM, string[] Warehouses, Action<StockTransferFilterVM> onComplete)
        {
            InitializeComponent();

            if (stockTransferFilterVM == null)
            {
                ViewModel = AppContainer.Container.Resolve<StockTransferFilterVM.Factory>()();
                ViewModel.OnCompletion += (sender, e) =>
                {
                    onComplete?.Invoke(ViewModel);
                };
                ViewModel.Warehouses = Warehouses;
            }
            else
            {
                // A reused view model keeps its own state: the Warehouses argument is ignored and
                // onComplete is not attached here.
                ViewModel = stockTransferFilterVM;
            }

            LoadData();
        }

        async void LoadData()
        {
            try
            {
                // The binding context is set only after loading succeeds, so a failed load leaves
                // the page unbound. Because this method is async void, errors are handled here
                // rather than by the caller.
                await ViewModel.LoadData();

                BindingContext = ViewModel;
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }

        void Picker_SelectedIndexChanged(object sender, System.EventArgs e)
        {

        }
    }
}
