/*
 * Lists the open replenishments. The list is reloaded through the view model each time the page
 * appears, and each scanned barcode is passed to the same view model. Exceptions from either path
 * go to the app's error handler.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    /// <summary>
    /// Lists the open replenishments; choosing or scanning one opens its items.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReplenishmentSelection : IScanHandler
    {
        public ReplenishmentSelection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loading here and not in the constructor means the list is refreshed whenever the page
        /// becomes visible again, for example after navigating back to it. The base call runs
        /// before the load starts.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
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
