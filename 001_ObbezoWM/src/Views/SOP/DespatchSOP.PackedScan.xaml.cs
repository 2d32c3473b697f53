/*
 * Runs the packing screen for sales-order despatch. Scans from the device scanner or the camera go
 * into OnScanResult, which reads the photo state of the DespatchSOPVM held inside the page's
 * DespatchSOPPackedVM binding context. Depending on that state, it packs the order, closes it
 * after a special-instructions dialog, rejects the scan, or confirms a scanned article code.
 * Button handlers call the despatch service to pack or complete boxes, show the result in message
 * boxes and clear the view model's state on success. Each handler first checks that the binding
 * context and its inner view model exist, then runs its async work through a shared
 * exception-handling factory.
 */
using System;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using Plugin.Badge.Abstractions;
using Obbezo.WM.Behaviors;
using Obbezo.WM.Classses;
using Obbezo.WM.Common.Extensions;
using Obbezo.WM.Common.Helpers;
using Obbezo.WM.Controls;
using Obbezo.WM.Controls.PopUps;
using Obbezo.WM.DataTemplates;
using Obbezo.WM.Helpers;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Infrastructure;
using Obbezo.WM.Processes;
using Obbezo.WM.Resx;
using Obbezo.WM.Services;
using Obbezo.WM.ViewModels.SOP;
using Obbezo.WM.ViewModels.SOP.DespatchSOPBoxing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Keyboard = Obbezo.WM.Classses.Keyboard;

namespace Obbezo.WM.Views.SOP
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DespatchSOP : TabbedPage, IScanHandler, IHasColor
	{
		/// <summary>
		/// One dialog instance is created with the page and reused by both close handlers.
		/// </summary>
		private readonly SpecialInstructionsDialog _specialInstructionsDialog;
		public Color TabColor { get; set; }
		private readonly VisibleForMenuIconBehavior _menuIconInstance;
		private readonly SendToPrinterBehavior _sendToPrinterInstance;
		private readonly ExceptionHandlingFactory _exceptionHandlingFactory;
		public DespatchSOP ()
		{
			InitializeComponent ();
			// The factory wraps every async handler body; ThrowExceptions is switched off here.
			_exceptionHandlingFactory = new ExceptionHandlingFactory {ThrowExceptions = false};
			_specialInstructionsDialog = new SpecialInstructionsDialog ();
			// Every handler casts BindingContext back to DespatchSOPPackedVM, so it must stay this
			// type.
			BindingContext = new DespatchSOPPackedVM (new DespatchSOPVM());
			_menuIconInstance = (VisibleForMenuIconBehavior)
				Behavior.GetByName (nameof(VisibleForMenuIconBehavior));
			_sendToPrinterInstance = (SendToPrinterBehavior) Behavior.GetByName (nameof(SendToPrinterBehavior));
		}

		/// <summary>
		/// Builds a list cell that shows Item1 as an accent-coloured title above Item2 as smaller
		/// detail text, with 10 units of bottom padding between entries.
		/// </summary>
		private static DataTemplate CreateInfoTabItemTemplate ()
		{
			return new DataTemplate (() =>
			{
				var titleLabel = new Label
				{
					FontSize = Device.GetNamedSize (NamedSize.Medium, typeof(Label)),
					HorizontalOptions = LayoutOptions.StartAndExpand,
					TextColor = Color.Accent
				};
				titleLabel.SetBinding (Label.TextProperty, nameof(InfoTabHelper.Item1));

				var detailLabel = new Label
				{
					FontSize = Device.GetNamedSize (NamedSize.Small, typeof(Label)),
					HorizontalOptions = LayoutOptions.StartAndExpand
				};
				detailLabel.SetBinding (Label.TextProperty, nameof(InfoTabHelper.Item2));

				return new ViewCell
				{
					View = new StackLayout
					{
						Padding = new Thickness (0, 0, 0, 10),
						Orientation = StackOrientation.Vertical,
						Children = {titleLabel, detailLabel}
					}
				};
			});
		}

		/// <summary>
		/// Before the page shows, resets both toolbar behaviours' icons and, if needed, fills in
		/// the missing courier service description.
		/// </summary>
		protected override void OnAppearing ()

		{
			base.OnAppearing ();

			Device.InvokeOnMainThreadAsync (()=> _menuIconInstance.UpdateIcon (false));
			Device.InvokeOnMainThreadAsync (()=> _sendToPrinterInstance.UpdateIcon (false));
			
			// The comparison with false skips the lookup when any part of the chain is null, not
			// only when the description already exists.
			if (((DespatchSOPPackedVM) BindingContext)?.DespatchSOPVM?.SOPOrderReturn?.ObbezoCourierDelServiceDescExists ==
			    false)
			{
				var serviceUser = DependencyResolver.ResolveService<IUserSettingsService> ();
				var user = serviceUser.GetUser(Settings.UserId, Settings.NameFull, Settings.Token);

				var serviceDespatchSOP = DependencyResolver.ResolveService<IDespatchSOPService> ();
				// The courier name is looked up with the user's LegacyPracticeId and the order's
				// delivery service code, then stored on the order so the page can display it.
				var courierName = serviceDespatchSOP.GetCourier (user.LegacyPracticeId, ((DespatchSOPPackedVM) BindingContext).DespatchSOPVM?.SOPOrderReturn.ObbezoCourierDelServiceCode);
				((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc = courierName;
			}
		}

		void _OnOrientationChanged(object sender, EventArgs e)
		{
			// Forces the page to recalculate its layout after the device turns.
			this.ForceLayout();
		}

		/// <summary>
		/// Clearing the selection stops the tapped row from staying highlighted.
		/// </summary>
		private void OnItemTapped (object sender, ItemTappedEventArgs itemTappedEventArgs)
		{
			((ListView)sender).SelectedItem = null;
		}

		/// <summary>
		/// Routes a scan by photo state, and the first matching branch wins. If IsPhotoTaken is
		/// set, the order is packed. Otherwise, NumberOfPhotos 0 closes with instructions, and -1
		/// or 1 shows the must-take-photos error. For any other count, the scan is used as an
		/// article code only on a wave pick. For example, NumberOfPhotos 2 on a non-wave pick does
		/// nothing but reset focus.
		/// </summary>
		public void OnScanResult (string scanResult, string symbolType)
		{
			if(((DespatchSOPPackedVM)BindingContext)?.DespatchSOPVM == null)
				return;

			if (((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.IsPhotoTaken)
			{
				// The scanned text is passed as the sender, but _OnPacked does not read it.
				_OnPacked (scanResult, null);
			}
			else if (((DespatchSOPPackedVM)BindingContext).DespatchSOPVM.NumberOfPhotos == 0 || ((DespatchSOPPackedVM)BindingContext).DespatchSOPVM.IsPhotoTaken)
			{
				_OnCloseWithDMS (scanResult, null);
			}
			else if (((DespatchSOPPackedVM)BindingContext).DespatchSOPVM.NumberOfPhotos == -1 || ((DespatchSOPPackedVM)BindingContext).DespatchSOPVM.NumberOfPhotos == 1)
			{
				App.LayoutMain.ShowMessageError($"{AppResources.TicketDMS_MustTakePhotos}{Environment.NewLine}{AppResources.ScanBarcodePhotoInstructions}");
			}
			else if (((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.IsWavePick)
			{
				((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.PackScanResult = scanResult;
				// _OnConfirmArticleCode reads the code from PackScanResult, so it must be set
				// first.
				_OnConfirmArticleCode (scanResult, null);
			}
			// Focus is reset after every branch, including the error and no-op cases.
			App.LayoutMain.ResetFocus ();
		}

		private void _OnCameraScan (object sender, EventArgs e)
		{
			if (((DespatchSOPPackedVM)BindingContext)?.DespatchSOPVM == null)
				return;

			_exceptionHandlingFactory.HandleExceptions (ViewServiceInstances.ViewServiceInstance,
				async () =>
				{
					var result = await ViewServiceInstances.CameraServiceInstance.Scan(true, FlashMode.Off);
					// A cancelled or blank camera scan is ignored rather than treated as a bad
					// code.
					if (string.IsNullOrWhiteSpace (result.ScannedString))
					{
						return;
					}
					// Camera scans go through the same routing as hardware scans.
					OnScanResult (result.ScannedString, null);
				});
		}

		private void _OnClearScan (object sender, EventArgs eventArgs)
		{
			if(((DespatchSOPPackedVM)BindingContext)?.DespatchSOPVM == null)
				return;

			((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.PackScanResult = string.Empty;
		}

		/// <summary>
		/// Packs the current order using the user's name and default practice number, the order to
		/// pack and the site code converted to an int.
		/// </summary>
		private void _OnPacked (object sender, EventArgs e)
		{
			if (((DespatchSOPPackedVM) BindingContext)?.DespatchSOPVM == null)
				return;

			_exceptionHandlingFactory.HandleExceptions (ViewServiceInstances.ViewServiceInstance,
				async () =>
				{
					var user = DependencyResolver.ResolveService<IUserSettingsService> ().GetUser (Settings.UserId,
						Settings.NameFull, Settings.Token);
					var siteRfCode = Settings.SiteRfCode;

					var result = DependencyResolver
						.ResolveService<IDespatchSOPService> ()
						.PackSOPOrder (user.UserName,
							user.DefaultPracticeNo,
							((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.OrderToPack,
							siteRfCode.ToInt ());

					// On failure the service's detail text is shown and the view model keeps its
					// state, so the operator can retry.
					if (result.Failure)
					{
						await
							ViewServiceInstances.MessageServiceInstance
								.ShowMessageBox (AppResources.FailedToSOPPacked,
									result.FailureDetail);
					}
					else
					{
						((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.ClearState ();
						// State is cleared before the success message is awaited, so the screen is
						// already empty behind the dialog.
						await ViewServiceInstances.MessageServiceInstance.ShowMessageBox (AppResources.SuccessPacked, "");
						App.LayoutMain.ResetFocus ();
					}
				});
		}

		/// <summary>
		/// First marks the order's packed boxes complete by SOP number. Then, only for a permanent
		/// SOP number, it packs the order again, passing the count of completed boxes.
		/// </summary>
		private void _OnCompleteBoxes (object sender, EventArgs eventArgs)
		{
			if (((DespatchSOPPackedVM)BindingContext)?.DespatchSOPVM == null)
				return;

			_exceptionHandlingFactory.HandleExceptions (ViewServiceInstances.ViewServiceInstance,
				async () =>
				{
					var user = DependencyResolver.ResolveService<IUserSettingsService> ().GetUser (Settings.UserId,
						Settings.NameFull, Settings.Token);

					var result =
						DependencyResolver.ResolveService<IDespatchSOPService> ()
							.CompletePackedBoxes (((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.SOPOrderReturn.SOPNo,
								user.UserName);

					if (result.Failure)
					{
						await
							ViewServiceInstances.MessageServiceInstance.ShowMessageBox (AppResources.FailedToSOPPacked,
								result.FailureDetail);
					}
					else
					{
						// Starts as true so that a temporary SOP number skips the pack call and
						// counts as a success.
						var permanentSuccess = true;
						if (!((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.SOPOrderReturn.IsTempSOPNO)
						{
							var siteRfCode = Settings.SiteRfCode;

							var resultPermenant = DependencyResolver.ResolveService<IDespatchSOPService> ()
								.PackSOPOrder (user.UserName,
									user.DefaultPracticeNo,
									((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.OrderToPack,
									((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.CompletedBoxes.Count,
									siteRfCode.ToInt ());

							// If the pack call fails, the error is shown, the state is kept, and
							// no success message follows.
							permanentSuccess = !resultPermenant.Failure;

							if (resultPermenant.Failure)
							{
								await
									ViewServiceInstances.MessageServiceInstance
										.ShowMessageBox (AppResources.FailedToSOPPacked,
											resultPermenant.FailureDetail);
							}
						}

						if (permanentSuccess)
						{
							((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.ClearState ();
							await ViewServiceInstances.MessageServiceInstance.ShowMessageBox (AppResources.SuccessPacked, "");
							App.LayoutMain.ResetFocus ();
						}
					}
				});
		}

		/// <summary>
		/// Asks for special instructions and, unless the dialog is cancelled, copies the entered
		/// text onto every carton item before running the close command.
		/// </summary>
		private void _OnCloseWithoutDMS (object sender, EventArgs e)
		{
			if (((DespatchSOPPackedVM) BindingContext)?.DespatchSOPVM == null)
				return;

			_exceptionHandlingFactory.HandleExceptions (ViewServiceInstances.ViewServiceInstance,
				async () =>
				{
					var result = await _specialInstructionsDialog.ShowAsync ();
					if(result.Cancelled)
						return;

					try
					{
						foreach (var item in ((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.SOPOrderReturn.SlPkSOPCartonNoItems)
						{
							item.ObbezoPackageInstructionText = result.Result.Value;
						}
					} 
					catch (Exception ex)
					{
						// An error while copying the instructions is only logged, when a log
						// service resolves; the close command still runs afterwards.
						if (DependencyResolver.ResolveService<ILogServices> () != null)
							DependencyResolver.ResolveService<ILogServices> ()
								.LogError (ex, Settings.UserId, Settings.SessionId);
					}

					((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.ActionCloseCommand.Execute (null);
				});
		}

		/// <summary>
		/// Does the same work as _OnCloseWithoutDMS, and is the branch OnScanResult takes when
		/// NumberOfPhotos is 0.
		/// </summary>
		private void _OnCloseWithDMS (object sender, EventArgs e)
		{
			if (((DespatchSOPPackedVM) BindingContext)?.DespatchSOPVM == null)
				return;

			_exceptionHandlingFactory.HandleExceptions (ViewServiceInstances.ViewServiceInstance,
				async () =>
				{
					var result = await _specialInstructionsDialog.ShowAsync ();
					if(result.Cancelled)
						return;

					try
					{
						foreach (var item in ((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.SOPOrderReturn.SlPkSOPCartonNoItems)
						{
							item.ObbezoPackageInstructionText = result.Result.Value;
						}
					} 
					catch (Exception ex)
					{
						if (DependencyResolver.ResolveService<ILogServices> () != null)
							DependencyResolver.ResolveService<ILogServices> ()
								.LogError (ex, Settings.UserId, Settings.SessionId);
					}

					((DespatchSOPPackedVM) BindingContext).DespatchSOPVM.ActionCloseCommand.Execute (null);
				});

			// This runs as soon as HandleExceptions returns; this method does not itself await the
			// dialog.
			App.LayoutMain.ResetFocus ();
		}

		/// <summary>
		/// Confirms the first search item whose ArticleCode matches the trimmed PackScanResult,
		/// compared without regard to case under the current culture. For example, " abc1 " matches
		/// "ABC1".
		/// </summary>
		private void _OnConfirmArticleCode (object sender, EventArgs eventArgs)
		{
			if (((DespatchSOPPackedVM) BindingContext)?.DespatchSOPVM == null)
				return;

			_exceptionHandlingFactory.HandleExceptions (ViewServiceInstances.ViewServiceInstance,
				async () =>
				{
					var delVm = ((DespatchSOPPackedVM) BindingContext).DespatchSOPVM;
					var itemToConfirm =
						delVm.SearchItems.FirstOrDefault (
							vm =>
								vm.ArticleCode.Equals (delVm.PackScanResult.Trim (), StringComparison.CurrentCultureIgnoreCase));
					// When no item matches, a message asks for an item that must be packed, and
					// PackScanResult is left as it was.
					if (itemToConfirm == null)
					{
						await
							ViewServiceInstances.MessageServiceInstance.ShowMessageBox (AppResources.TicketDES_ScanItemMustBePacked,
								"");
					}
					else
					{
						itemToConfirm.ConfirmItemDigitionCommand.Execute (null);
						// The scan field is cleared only after a successful match, ready for the
						// next item.
						delVm.PackScanResult = string.Empty;
					}
				});
		}
	}
}
