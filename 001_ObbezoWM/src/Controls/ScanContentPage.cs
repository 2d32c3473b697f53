/*
 * Content page that receives scans through IScanHandler and raises BarcodeScanned with the
 * barcode's DisplayName; an exception from a subscriber goes to the IErrorHandler resolved from
 * AppContainer instead of propagating.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Controls
{
	public class ScanContentPage : ContentPage, IScanHandler
	{
		public event EventHandler<string> BarcodeScanned;

		public async Task HandleScan(Barcode barcode)
		{
			try {
				if (BarcodeScanned != null) {
					BarcodeScanned (this, barcode.DisplayName);
				}
			} catch (Exception exc) {
				var errorHandler = AppContainer.Container.Resolve<IErrorHandler>();
				errorHandler.HandleError (exc, "", false);
			}
		}
	}
}
