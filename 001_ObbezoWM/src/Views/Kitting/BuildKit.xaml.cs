/*
 * Code-behind for the kit build page. The constructor gives the view model the kit, binds the two
 * tab pages to the view model's Allocated and Picked parts, and starts loading. Scans are
 * forwarded with a context taken from the visible tab, so a barcode goes to whichever part the
 * user is looking at. Errors from construction, loading and scans go to the error handler instead
 * of escaping.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Kitting;
using Obbezo.WM.ViewModels.Kitting;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Kitting
{
    /// <summary>
    /// Builds a kit: the Allocated tab picks the components to a pick bin, the Picked tab lists them
    /// and offers the build once nothing is left allocated.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BuildKit : WMTabViewPage<BuildKitVM>, IScanHandler
    {
        /// <summary>
        /// Any tab other than PickedPage counts as Allocated.
        /// </summary>
        public BuildKitVM.Context Context => CurrentPage == PickedPage ? BuildKitVM.Context.Picked : BuildKitVM.Context.Allocated;

        public BuildKit(Kit kit)
        {
            try
            {
                InitializeComponent();
                // The kit is set before LoadData starts, so loading runs against it.
                ViewModel.Kit = kit;
                AllocatedPage.BindingContext = ViewModel.Allocated;
                PickedPage.BindingContext = ViewModel.Picked;
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        /// <summary>
        /// This is async void so the constructor can start loading without awaiting. Exceptions
        /// must be caught here because no caller can observe them.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData();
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
                await ViewModel.HandleScan(barcode, Context);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
