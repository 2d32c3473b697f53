/*
 * Page that takes a list of shipping containers, hands it to its view model and starts the view
 * model's load, then forwards barcode scans to that view model; every failure is passed to the
 * IErrorHandler resolved from the app container.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.ViewModels.SOP;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using System.Collections.Generic;


namespace Obbezo.WM.Views.SOP
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectBoxes : Obbezo.WM.Controls.ViewPage<SelectBoxesVM>, IScanHandler
    {
        public SelectBoxes(List<ShippingContainer> Boxes)
        {
            try
            {
                InitializeComponent();
                // Boxes must be set before LoadData runs so the load sees this list.
                ViewModel.Boxes = Boxes;
                // LoadData is async void and not awaited, so its errors are caught inside it
                // rather than here.
                LoadData();
            }
            catch (Exception ex)
            {
                var errorHandler = AppContainer.Container.Resolve<IErrorHandler>();
                errorHandler.HandleError(ex, "", false);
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
                var errorHandler = AppContainer.Container.Resolve<IErrorHandler>();
                errorHandler.HandleError(ex, "", false);
            }
        }

        public async Task HandleScan(Models.Infrastructure.Barcode barcode)
        {
            try
            {
                // Errors are handled here, so the returned task still completes normally for the
                // caller.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                var errorHandler = AppContainer.Container.Resolve<IErrorHandler>();
                errorHandler.HandleError(ex, "", false);
            }
        }
    }
}
