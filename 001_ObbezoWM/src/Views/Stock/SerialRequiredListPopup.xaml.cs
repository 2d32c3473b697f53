/*
 * A Xamarin.Forms page lists serials for a SerialsRequiredArgs request and handles barcode scans.
 * The constructor creates its view model from an Autofac-resolved factory, picks the item
 * template, binds the page and loads data. Scans go to the view model, and closing the page calls
 * its OnClose.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    public partial class SerialRequiredListPopup : ContentPage, IScanHandler
    {
        private SerialRequiredListVM ViewModel;

        public SerialRequiredListPopup(SerialsRequiredArgs args)
        {
            try
            {
                InitializeComponent();
                // The factory delegate is resolved from the container and invoked with args, so
                // each page gets its own view model.
                ViewModel = AppContainer.Container.Resolve<SerialRequiredListVM.Factory>()(args);

                // Set the datatemplate depending on whether only unallocated serials are listed or not
                serialListView.ItemTemplate = ViewModel.UnallocatedSerialsOnly ? availableSerialDataTemplateSelector : serialDataTemplateSelector;

                BindingContext = ViewModel;

                ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                // The exception is handed to the error handler and not rethrown, so the page is
                // still constructed even if setup fails partway.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Awaited inside the try so exceptions from the asynchronous scan handling are
                // caught here too.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                // OnClose runs before base.OnDisappearing; if it throws, the base call is skipped
                // and the error goes to the handler.
                ViewModel.OnClose();

                base.OnDisappearing();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
