/*
 * Shows a serial-number popup. It builds its view model from the container's scan factory, binds
 * the page to it, and passes each barcode scan on to it. On close it calls the view model's close
 * step. Each entry point sends exceptions to the error handler rather than letting them escape.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using System;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SerialRequiredPopup : IScanHandler
    {
        private SerialRequiredBaseVM ViewModel;

        public SerialRequiredPopup(SerialsRequiredArgs args)
        {
            try
            {
                InitializeComponent();
                // The factory's result is held as SerialRequiredBaseVM, so the page uses only
                // base-type members of the view model.
                ViewModel = AppContainer.Container.Resolve<SerialRequiredScanVM.Factory>()(args);
                BindingContext = ViewModel;
                ViewModel.LoadData(true);
            }
            catch (Exception exc)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(exc, "", false);
            }
        }

        #region IScanHandler

        public async System.Threading.Tasks.Task HandleScan(Barcode barcode)
        {
            try
            {
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception exc)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(exc, "", false);
            }
        }

        #endregion IScanHandler

        protected override void OnDisappearing()
        {
            try
            {
                ViewModel.OnClose();
                // If OnClose throws, this base call is skipped.
                base.OnDisappearing();
            }
            catch (Exception exc)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(exc, "", false);
            }
        }
    }
}
