/*
 * Builds the page's compiled XAML and forwards barcode scans to its view model, sending any
 * exception from either step to the error handler resolved from the app container rather than
 * letting it escape.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Loading : ViewPage<LoadingVM>, IScanHandler
    {
        public Loading()
        {
            try
            {
                InitializeComponent();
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
                // Awaiting inside the try lets faults raised asynchronously by the view model
                // reach this catch.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
