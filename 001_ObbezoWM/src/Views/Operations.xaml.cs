/*
 * Page that loads its view model's data when built and hands each scanned barcode to that view
 * model, sending every exception to the container's error handler rather than letting it escape.
 */
using System;

using Autofac;

using Obbezo.WM.Behaviors;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.WorksOrders;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Classses;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    public partial class Operations : ViewPage<OperationsVM>, IScanHandler
    {
        public Operations()
        {
            try
            {
                InitializeComponent();
                // LoadData is async void and not awaited, so the constructor returns before
                // loading finishes; the catch below never sees load failures, which LoadData
                // handles itself.
                LoadData();
            }
            catch (Exception ex)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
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
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Failures are handled here, so callers awaiting HandleScan never receive an
                // exception.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
