/*
 * A tabbed page for a single replenishment, with one tab for picking and one for putting away. A
 * view model created from the container holds the replenishment, and its two sub view models
 * become the binding contexts of the two tabs. A scan goes to whichever sub view model belongs to
 * the tab on screen, and the put away tab reloads each time it appears.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    /// <summary>
    /// One replenishment: stock to pick from its bins and, once picked, to put away into the
    /// target bins.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReplenishmentItems : TabbedPage, IScanHandler
    {
        ReplenishmentItemsVM ViewModel;

        public ReplenishmentItems(ObbezoWABReplenish obbezoWABReplenish)
        {
            try
            {
                InitializeComponent();
                // Calling the container's factory delegate creates a new view model. The same
                // object is kept in the field and set as the page's binding context.
                BindingContext = ViewModel = AppContainer.Container.Resolve<ReplenishmentItemsVM.Factory>()();
                // The replenishment must be set before LoadData at the end of the constructor,
                // because that load runs against it.
                ViewModel.ObbezoWABReplenish = obbezoWABReplenish;
                // Each child page gets its own binding context, so its bindings resolve against
                // the sub view model and not the page's view model.
                ToPickPage.BindingContext = ViewModel.ToPickVM;
                ToPutAwayPage.BindingContext = ViewModel.ToPutAwayVM;
                // The put away data is loaded every time that tab is shown, not only once when the
                // page is built.
                ToPutAwayPage.Appearing += async (s, e) => await ViewModel.ToPutAwayVM.LoadData(true);
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        async void LoadData()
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
                // Only the put away tab sends scans to the put away view model; a scan on any
                // other tab goes to the pick view model.
                if (CurrentPage == ToPutAwayPage)
                    await ViewModel.ToPutAwayVM.HandleScan(barcode);
                else
                    await ViewModel.ToPickVM.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
