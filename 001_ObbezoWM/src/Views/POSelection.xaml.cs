/*
 * Builds a red-coloured page that asks its view model to load data once constructed and passes
 * barcode scans on to it. Each entry point catches exceptions and hands them to the error handler
 * resolved from the Autofac container.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.POP;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class POSelection : ViewPage<POSelectionVM>, IHasColor, IScanHandler
    {
        public Color Color => Color.Red;

        public POSelection()
        {
            try
            {
                InitializeComponent();
                // LoadData is async void and not awaited, so the constructor returns before
                // loading ends; errors after its first await skip the constructor's catch and
                // reach only LoadData's own.
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        async void LoadData()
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

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Awaiting the view model means its scan failures land in this catch rather than
                // escaping to the scan caller.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
