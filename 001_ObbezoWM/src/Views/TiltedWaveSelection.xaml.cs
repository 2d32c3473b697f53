/*
 * Code-behind for a Xamarin.Forms page that starts its view model's data load on construction and
 * passes barcode scans to the view model. Any exception is sent to an IErrorHandler resolved from
 * the Autofac container, and the page reports blue through IHasColor.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.SOP;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TiltedWaveSelection : ViewPage<TiltedWaveSelectionVM>, IHasColor, IScanHandler
    {
        public Color Color
        {
            get
            {
                return Color.Blue;
            }
        }

        public TiltedWaveSelection()
        {
            try
            {
                InitializeComponent();
                // LoadData is async void, so the constructor does not wait for it, and errors
                // after its first await are caught inside LoadData, not here.
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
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
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Scan failures are reported instead of rethrown, so the returned task completes
                // normally for the caller.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
