/*
 * Page for receiving an SOP return: it resolves its view model from the Autofac container for the
 * given return, binds to it, starts the data load and passes barcode scans to the view model, with
 * each step sending exceptions to the container's error handler.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.SOP;
using Xamarin.Forms;

namespace Obbezo.WM.Views.SOP
{
    public partial class ReceiveSOPReturn : ContentPage, IScanHandler
    {
        public ReceiveSOPReturn(SOPOrderReturn sOPOrderReturn)
        {
            try
            {
                InitializeComponent();

                // ViewModel must be set before LoadData runs, because LoadData calls into it.
                BindingContext = ViewModel = AppContainer.Container.Resolve<ReceiveSOPReturnVM.Factory>()(sOPOrderReturn);

                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        ReceiveSOPReturnVM ViewModel = null;

        /// <summary>
        /// Async void lets the constructor start the load without awaiting it, so load failures are
        /// caught here rather than in the constructor.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #region Scanning

        /// <summary>
        /// Errors are handled here, so the returned task completes normally for the caller.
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
        #endregion Scanning
    }
}
