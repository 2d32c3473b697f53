/*
 * Hosts a warehouse-picker page whose view model receives a caller-supplied async callback and an
 * all-warehouses flag, then starts loading its data from the constructor. Errors from construction
 * and back navigation go to the container's IErrorHandler, and each appearance clears the list
 * selection.
 */
using System;
using Autofac;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Infrastructure;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectWarehouse : ViewPage<SelectWarehouseVM>
    {
        public SelectWarehouse(Func<ObbezoWABUserWarehouse, System.Threading.Tasks.Task<bool>> OnChangeWarehouseFunc, bool IsAllWarehouses, string PageTitle = "")
        {
            try
            {
                InitializeComponent();

                // The view model keeps this callback; the page itself never invokes it.
                ViewModel.OnChangeWarehouse = OnChangeWarehouseFunc;

                ViewModel.IsAllWarehouses = IsAllWarehouses;

                // A null or empty title leaves the view model's existing title in place.
                if (!string.IsNullOrEmpty(PageTitle)) { ViewModel.SelectWarehouseTitle = PageTitle; }

                // LoadData is async void, so the constructor does not wait for loading, and
                // failures after its first await escape this catch.
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                ListView.SelectedItem = null;
            }
            catch { throw; }
        }

        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch { throw; }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // The view model reacts first, then the base page decides whether the back press
                // is consumed.
                ViewModel.OnBackButtonPressed();

                return base.OnBackButtonPressed();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                // Returning false marks the press as unhandled, so the platform's default back
                // navigation still runs.
                return false;
            }
        }
    }
}
