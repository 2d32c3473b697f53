using System;

using Autofac;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Controls;
using Obbezo.WM.Classses;

using Xamarin.Forms.Xaml;
using Obbezo.WM.ViewModels.WorksOrders;

namespace Obbezo.WM.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WOWaveSelection : ViewPage<WOWaveSelectionVM>, IHasColor, IScanHandler
    {
        public Color Color
        {
            get { return Color.Blue; }
        }

        public WOWaveSelection()
		{
			try
			{
                InitializeComponent();

                // LoadData is async void, so the constructor returns before loading finishes, and
                // failures after its first await are caught inside LoadData rather than by the
                // catch below.
                LoadData();
            }
			catch(Exception ex)
			{
                // The error handler is resolved from the Autofac container at the moment of
                // failure, not held in a field.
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

        public async System.Threading.Tasks.Task HandleScan(Barcode barcode)
        {
            try
            {
                // Exceptions from the view model's scan handling are reported through the error
                // handler and not rethrown, so the caller's awaited task still completes.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
	}
}
