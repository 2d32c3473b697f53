/*
 * Page that builds its XAML layout and passes each barcode scan to its view model, sending any
 * exception from either step to the error handler resolved from the Autofac container instead of
 * to the caller.
 */
using System;
using System.Threading.Tasks;
using Obbezo.WM.ViewModels.SOP;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;

namespace Obbezo.WM.Views.SOP
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TiltedWavePickSOPSelection : IScanHandler
	{
		public TiltedWavePickSOPSelection()
        {
	        try
	        {
		        InitializeComponent();
	        }
	        catch (Exception ex)
	        {
		        // The exception is not rethrown, so the page is still constructed, possibly with a
		        // partly built layout.
		        AppContainer.Container.Resolve<Models.Interfaces.IErrorHandler>().HandleError(ex);
	        }
        }

		/// <summary>Handler for a barcode event.</summary>
		/// <param name="barcode">Barcode event details.</param>
		/// <returns>Async Task object.</returns>
		public async Task HandleScan(Barcode barcode)
		{
			try
			{
				// Awaiting keeps asynchronous failures inside this try block so the handler below
				// catches them.
				await ViewModel.HandleScan(barcode);
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<Models.Interfaces.IErrorHandler>().HandleError(ex);
			}
		}
	}
}
