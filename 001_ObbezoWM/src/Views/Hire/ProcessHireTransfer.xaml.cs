/*
 * Hands a transfer and a receive-mode flag to the view model, starts its data load and forwards
 * barcode scans to it, reporting any exception through the error handler resolved from the Autofac
 * container.
 */
using Autofac;
using Obbezo.WM.Behaviors;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Hire;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Hire;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obbezo.WM.Views.Hire
{
    public partial class ProcessHireTransfer : Obbezo.WM.Controls.ViewPage<ProcessHireTransferVM>, IScanHandler
    {
        public ProcessHireTransfer(ObbezoHMTransfer ObbezoHMTransfer, bool IsReceiveMode)
        {
            try
            {
                InitializeComponent();
                // Both values are set before LoadData so the view model's load sees them.
                ViewModel.ObbezoHMTransfer = ObbezoHMTransfer;
                ViewModel.IsReceiveMode = IsReceiveMode;
                LoadData();
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        /// <summary>
        /// Async void, so the constructor returns before loading ends; load failures are caught
        /// here, not by the constructor's catch.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        public async Task HandleScan(Models.Infrastructure.Barcode barcode)
        {
            try
            {
                // Errors are reported, not rethrown, so the returned task completes normally.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }
    }
}
