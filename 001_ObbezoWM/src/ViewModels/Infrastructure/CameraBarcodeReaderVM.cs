/*
 * Handles camera barcode detection for a scanner page. On the first detection event it shows a
 * success toast, pops the current page once, and broadcasts each decoded value as a BarcodeScanned
 * message. BarcodeReader and CurrentPage are public fields that the owning page must set before
 * detections arrive, the about command runs, or OnDisappearing is called. IsDetected and
 * IsPagePopped are never reset here, so one instance handles a single scan. Exceptions go to the
 * resolved IErrorHandler.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Devices;
using Obbezo.WM.Classses;
using Obbezo.WM.Dependency;
using Obbezo.WM.Models.Classes.Messaging;
using Obbezo.WM.Models.Enums;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Ndef;
using Obbezo.WM.Resources.Styles;
using Obbezo.WM.ViewModels.Base;
using ZXing.Net.Maui;

namespace Obbezo.WM.ViewModels.Infrastructure
{
	public partial class CameraBarcodeReaderVM : WHNavigationViewModel
	{
		public ZXing.Net.Maui.Controls.CameraBarcodeReaderView BarcodeReader;
		public Page CurrentPage;
		/// <summary>
		/// Set on the first detection; later events, which keep firing while the camera runs, are
		/// ignored.
		/// </summary>
		bool IsDetected;
		/// <summary>
		/// Keeps the scanner page from being popped twice.
		/// </summary>
		bool IsPagePopped;

		public CameraBarcodeReaderVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
		{
		}
		public void BarcodesDetected(object sender, BarcodeDetectionEventArgs e)
		{
			try
			{
				if (!IsDetected)
				{
					IsDetected = true;

					Task.Delay(1000);

					// Toast, navigation and messages are queued to the main thread, which handles
					// UI work.
					MainThread.BeginInvokeOnMainThread(async () =>
					{

						WeakReferenceMessenger.Default.Send(new ToastRequest(ToastRequest.ToastType.Success, "Success", "Barcode scanned", 2));

						// close camera after first scan, otherwise app is getting slow because event is getting fired continuously
						if (!IsPagePopped)
						{
							Console.WriteLine("Popping Scanner");
							CurrentPage.Navigation.PopAsync();
							IsPagePopped = true;
						}

						// Every result in the detected batch is forwarded, not only the first.
						foreach (var result in e.Results)
						{
							Console.WriteLine($"Barcodes: {result.Format} -> {result.Value}");

							// invoke event on Scanner Forms Page
							WeakReferenceMessenger.Default.Send(new BarcodeScanned(result.Value));

						}

					});

				}
			}
			catch (Exception ex)
			{
				MauiProgram.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}
		public ICommand AboutCommand => new Command(async () => { OnAbout(); });
		private void OnAbout()
		{
            try
            {
				string msg = "Navigation:" + Environment.NewLine;

				foreach (var page in CurrentPage.Navigation.NavigationStack.ToList())
				{
					// Pages whose runtime type name matches this scanner type are left out of the
					// listing.
					if (page.GetType().ToString() != "ZXing.Net.Mobile.Forms.ZXingScannerPage")
					{

						msg += "> " + page.GetType().FullName + Environment.NewLine;

						if (page.GetType().GetProperty("ViewModel") != null)
						{
							// Appends the reflected ViewModel property's description, with that
							// namespace prefix removed.
							msg += page.GetType().GetProperty("ViewModel").ToString().Replace("Obbezo.WM.ViewModels", "") + Environment.NewLine;
						}

					}

				}

                WeakReferenceMessenger.Default.Send(new MessagingServiceAlert 
				{
					Title = "Version " + MauiProgram.Resolve<IVersionNo>().Version,
					Message = msg,
					Cancel = "OK"
				});
			}
			catch (Exception ex)
			{
				MauiProgram.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}
		public void OnDisappearing()
		{
			try
			{
				// Stops the camera preview when the page goes away.
				CloseCameraPreview(BarcodeReader);
			}
			catch (Exception ex)
			{
				MauiProgram.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}
	}
}
