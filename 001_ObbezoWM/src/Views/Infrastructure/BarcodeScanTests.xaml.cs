/*
 * Xamarin.Forms page that loads a BarcodeScanTestsVM view model on construction and forwards
 * scanned barcodes to it. Exceptions from setup, loading or scanning go to the container's
 * IErrorHandler instead of propagating.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.Infrastructure;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Infrastructure
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarcodeScanTests : ViewPage<BarcodeScanTestsVM>, IScanHandler
    {	
		public BarcodeScanTests ()
		{
			try {
				InitializeComponent ();

                // LoadData is async void and not awaited, so the constructor returns before
                // loading ends.
                LoadData();
			}
			catch(Exception ex) {
				AppContainer.Container.Resolve<IErrorHandler> ().HandleError (ex, "", false);
			}
		}

		/// <summary>
		/// Callers cannot await or catch from an async void, so it handles its own errors.
		/// </summary>
		async void LoadData()
		{
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Awaiting here lets view-model failures reach the catch below.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }
    }
}
