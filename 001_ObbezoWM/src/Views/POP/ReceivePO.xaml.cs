/*
 * Code-behind for a Xamarin.Forms page whose work all goes through ReceivePOVM. The constructor
 * that takes a POPOrderReturn hands it to the view model and starts an initial load. Barcode scans
 * and the page disappearing are both forwarded to the view model. Every entry point catches
 * exceptions and passes them to the IErrorHandler resolved from the app container, so errors are
 * reported rather than thrown to the caller.
 */
using Acr.UserDialogs;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.POP;
using Obbezo.WM.ViewModels.POP;
using Obbezo.WM.Models.Infrastructure;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.POP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReceivePO : ViewPage<ReceivePOVM>, IScanHandler
    {
        /// <summary>
        /// Read-only pass-through, so anything holding the page sees the view model's current flag.
        /// </summary>
        public bool GRNScanShowing => ViewModel.GRNScanShowing;
        public ReceivePO()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
               Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public ReceivePO(POPOrderReturn POPOrderReturn)
        {
            try
            {
                InitializeComponent();
                // The order is assigned before LoadData starts, so the load can read it.
                ViewModel.POPOrderReturn = POPOrderReturn;
                LoadData();
            }
            catch (Exception ex)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// This is async void because the constructor cannot await it. The constructor returns
        /// before loading finishes, and load errors are caught here, not by the constructor's
        /// catch.
        /// </summary>
        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
               Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Clearing the selection after each tap keeps rows unhighlighted and lets the same row
        /// raise the event again.
        /// </summary>
        private void OnPOLineSelected(object sender, EventArgs e)
        {
            try
            {
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
               Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // A failed scan is reported and not rethrown, so the caller's awaited task still
                // completes normally.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
               Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // The view model is told first. If it throws, base.OnDisappearing is skipped.
                ViewModel.OnDisappearing();
          
                base.OnDisappearing();
            }
            catch (Exception ex)
            {
               Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
