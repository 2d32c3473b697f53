/*
 * A Xamarin.Forms page that starts its view model's data load once it is built and hands each
 * scanned barcode to the view model, sending any exception to the container's error handler
 * instead of throwing it.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Infrastructure;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Infrastructure
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeSearch : ViewPage<BarcodeSearchVM>, IScanHandler
    {
        public BarcodeSearch()
        {
            try
            {
                InitializeComponent();

                // The load is posted to the main thread, not awaited, so the constructor returns
                // before LoadData runs.
                Device.BeginInvokeOnMainThread(async () => //cannot await constructor
                {
                    await ViewModel.LoadData(true);
                });
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// As the scan handler, failures are reported here and not rethrown, so the caller's
        /// awaited task still completes.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
