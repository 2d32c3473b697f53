/*
 * Code-behind for the works-order selection page, which takes barcode scans. The constructor
 * builds the XAML, subscribes the view model to messages, sets its Backflushing flag from the
 * argument and starts loading data. Scans are passed on to the view model. Any exception is handed
 * to an IErrorHandler resolved from the application container.
 */
using Autofac;
using Obbezo.WM.Classses;
using System;
using System.Runtime.CompilerServices;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.WorksOrders;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorksOrderSelection : IScanHandler
    {
        public WorksOrderSelection(bool Backflushing = false)
        {
            try
            {
                InitializeComponent();
                ViewModel.SubscribeToMessages();
                ViewModel.Backflushing = Backflushing;
                // LoadData is async void, so the constructor returns without waiting, and the
                // catch below cannot see failures after its first await; LoadData catches those
                // itself.
                LoadData();
            }
            catch (Exception ex)
            {
                var _errorHandler = AppContainer.Container.Resolve<IErrorHandler>();
                _errorHandler.HandleError(ex);
            }

        }

        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                var _errorHandler = AppContainer.Container.Resolve<IErrorHandler>();
                _errorHandler.HandleError(ex);
            }
        }

        public async System.Threading.Tasks.Task HandleScan(Barcode barcode)
        {
            try
            {
                // Failures are reported through the error handler instead of reaching the scan
                // caller, so the returned task completes normally.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                var _errorHandler = AppContainer.Container.Resolve<IErrorHandler>();
                _errorHandler.HandleError(ex);
            }

        }
    }
}
