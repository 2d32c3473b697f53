/*
 * Xamarin.Forms page for despatching hire transfers: the constructor switches the view model out
 * of receive mode and starts loading, and scanned barcodes go straight to the same view model.
 * Every entry point catches exceptions and reports them through the error handler resolved from
 * the app container.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Hire;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Hire
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DespatchHireTransfers : Controls.ViewPage<HireTransfersListVM>, IScanHandler
    {
        public DespatchHireTransfers()
        {
            try
            {
                InitializeComponent();

                // Set before LoadData runs, so the flag is already false when the view model
                // loads.
                ViewModel.IsReceiveMode = false;
                LoadData();
            }
            catch (Exception e)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
            }
            catch (Exception e)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        /// <summary>
        /// Async void lets the constructor start loading without awaiting it, so exceptions raised
        /// after the first await surface here, not in the constructor's catch.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception e)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }
        /// <summary>
        /// Errors are reported, not rethrown, so the returned task still completes normally.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception e)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }
    }
}
