/*
 * Hands wave selection to WaveSelectionVM. The constructor applies a saved filter and the pack
 * flag, then starts the first data load; scans go to the view model. Exceptions are passed to the
 * IErrorHandler resolved from the Autofac container instead of being thrown.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.SOP;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaveSelection : ViewPage<WaveSelectionVM>, IHasColor, IScanHandler
    {
		public Color Color => Color.Blue;

		public WaveSelection(SOPFilterVM savedWaveFilterVM, bool IsWavePack = false)
        {
            try
            {
				InitializeComponent();

				// Set before LoadData starts, so the first load begins with this filter and flag
				// already on the view model.
				ViewModel.FilterUsingSavedFilter(savedWaveFilterVM);
				ViewModel.IsWavePack = IsWavePack;

				LoadData();
			}
			catch (Exception exception)
			{
				var errorHandler = AppContainer.Container.Resolve<IErrorHandler>();
				errorHandler.HandleError(exception);
			}
        }

		/// <summary>
		/// Because this is async void, the constructor does not wait for it, and its catch would
		/// not see exceptions thrown after the await, so the method handles its own errors.
		/// </summary>
		async void LoadData()
		{
			try
			{
				await ViewModel.LoadData(true);
			}
			catch (Exception exception)
			{
				var errorHandler = AppContainer.Container.Resolve<IErrorHandler>();
				errorHandler.HandleError(exception);
			}
		}

		/// <summary>
		/// Failures are handled here, so the returned task completes normally even when the scan
		/// fails.
		/// </summary>
		public async Task HandleScan(Barcode barcode)
		{
			try
			{
				await ViewModel.HandleScan(barcode);
			}
			catch (Exception exception)
			{
				var errorHandler = AppContainer.Container.Resolve<IErrorHandler>();
				errorHandler.HandleError(exception);
			}
		}
	}
}
