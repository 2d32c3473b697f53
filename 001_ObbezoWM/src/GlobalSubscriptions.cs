/*
 * Registers the app-wide handlers that turn messages into UI work: dialogs, prompts and toasts,
 * scanner, NFC and scale input, serial validation, the serial popup, Bluetooth reconnection and
 * sounds. Every MessagingService key is unsubscribed before it is subscribed, and the
 * WeakReferenceMessenger bridge is unregistered before it is registered, so calling
 * SubscribeToMessages again leaves one handler per key. Hardware input goes to the top modal page,
 * or else to the navigation page's current page, but only if that page implements the matching
 * handler interface. Serial validation answers its caller through the request's
 * TaskCompletionSource. IsAutoLogOut is a separate check that reads the idle timeout from local
 * settings.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using FormsToolkit;
using Obbezo.WM.Classses;
using System.Xml.Serialization;

using Autofac;

using Acr.UserDialogs;

using NdefLibrary.Ndef;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using Plugin.Toasts;

using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Factories;
using Obbezo.WM.Models.Classes;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using CommunityToolkit.Mvvm.Messaging;
using M = Obbezo.WM.Models.Classes.Messaging;
using MessagingServiceAskInput = Obbezo.WM.Models.Classes.Messaging.MessagingServiceAskInput;

namespace Obbezo.WM
{
	public static class GlobalSubscriptions
    {
				/// <summary>
				/// Backing field for Notifier, filled from DependencyService on first use.
				/// </summary>
				private static IToastNotificator _Notifier;
				private static IToastNotificator Notifier
				{

					get
					{
						return _Notifier ??  (_Notifier = DependencyService.Get<IToastNotificator>());
					}
				}

				/// <summary>
				/// These initializers run when the class is first touched, so
				/// AppContainer.Container must already be built by then; otherwise resolving fails
				/// inside the type initializer.
				/// </summary>
				private static IStockItemCoordinator StockItemCoordinator = AppContainer.Container.Resolve<IStockItemCoordinator>();
				private static IBarcodeService BarcodeService = AppContainer.Container.Resolve<IBarcodeService>();
				private static IAsyncLocalRepository LocalRepo = AppContainer.Container.Resolve<IAsyncLocalRepository>();
				private static IErrorHandler ErrorHandler = AppContainer.Container.Resolve<IErrorHandler>();
				private static ISoundPlayer SoundPlayer = AppContainer.Container.Resolve<ISoundPlayer>();
				/// <summary>
				/// Recipient token for every WeakReferenceMessenger registration below. It is
				/// static and readonly, so the weakly held recipient stays alive and UnregisterAll
				/// can remove exactly these registrations.
				/// </summary>
				private static readonly object Bridge = new object();

				/// <summary>
				/// Returns true when the time since LastPauseDateTime is greater than the
				/// AutoLogoutInterval setting in minutes. With an interval of 15, a pause 20
				/// minutes ago gives true and one exactly 15 minutes ago gives false. The Login
				/// page always gives false.
				/// </summary>
				public static bool IsAutoLogOut(DateTime LastPauseDateTime)
				{
					try
					{
						// Reads the top of the main page's navigation stack; an empty stack or a
						// missing MainPage throws, and the exception propagates to the caller.
						var currentPage = Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 1];
						if (currentPage.Title != "Login")
						{
							// A missing setting yields a null string, which Convert.ToInt32 turns
							// into 0. Text that is not a number throws and is rethrown.
							int AutoLogoutInterval = Convert.ToInt32(LocalRepo.SingleOrDefault<Setting>(c => c.Key == "AutoLogoutInterval").Result?.Value);
							// An interval of 0 turns auto logout off.
							if (AutoLogoutInterval != 0)
							{
								if (DateTime.Now.Subtract(LastPauseDateTime).TotalMinutes > AutoLogoutInterval)
								{
									return true;
								}
							}
						}
						return false;
					}
					catch
					{
						throw;
					}

				}

				/// <summary>
				/// Safe to call more than once, because each key is unsubscribed first. Handlers
				/// run on the sender's thread and marshal UI work through
				/// Device.BeginInvokeOnMainThread.
				/// </summary>
				public static void SubscribeToMessages()
				{

				
					MessagingService.Current.Unsubscribe<MessagingServiceAlert>("DisplayAlert");
					MessagingService.Current.Subscribe<MessagingServiceAlert>("DisplayAlert", async (service, info) =>
					{
						// The alert message text is sent to App Center as an event property.
						Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Showing Dialog", new Dictionary<string, string> { { "Type" , "Alert"}, {"Message", info.Message } } );

						Device.BeginInvokeOnMainThread(async () => {
							await UserDialogs.Instance.AlertAsync(new AlertConfig { Message = info.Message, Title = info.Title, OkText = info.Cancel });
							// when done, invoke the OnCompleted delegate, if one exists.
							info?.OnCompleted?.Invoke();
						});

					});

					//Subscribe to Blocking Question Events
					MessagingService.Current.Unsubscribe<MessagingServiceChoice>("DisplayBlockingQuestion");
					MessagingService.Current.Subscribe<MessagingServiceChoice>("DisplayBlockingQuestion", async (service, info) =>
					{
						Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Showing Dialog", new Dictionary<string, string> { { "Type", "Choice" }, { "Title", info.Title } });

						Device.BeginInvokeOnMainThread(async () => {
							// The chosen item's text, or the cancel text, is what reaches
							// OnCompleted.
							var result = await UserDialogs.Instance.ActionSheetAsync(info.Title, info.Cancel, null, items: info.Items);
							info?.OnCompleted?.Invoke(result);
						});

					});

					MessagingService.Current.Unsubscribe<MessagingServiceQuestion>("DisplayQuestion");
					MessagingService.Current.Subscribe<MessagingServiceQuestion>("DisplayQuestion", async (service, info) =>
					{
						
						Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Showing Dialog", new Dictionary<string, string> { { "Type", "Question" }, { "Question", info.Question } });

						// Uses the static WMSoundPlayer, not the resolved SoundPlayer field, to
						// signal that a confirmation is waiting.
						Obbezo.WM.Classses.WMSoundPlayer.PlaySound(Obbezo.WM.Classses.WMSoundPlayer.Sounds.Attention);
						Device.BeginInvokeOnMainThread(async () => {
							// OnCompleted receives true for the Positive button and false for the
							// Negative button.
							var result = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig { Message = info.Question, Title = info.Title, OkText = info.Positive , CancelText = info.Negative });
							// when done, invoke the OnCompleted delegate, if one exists.
							info?.OnCompleted?.Invoke(result);
						});
						

					});

					MessagingService.Current.Unsubscribe<ToastRequest>("DisplayToast");
					MessagingService.Current.Subscribe<ToastRequest>("DisplayToast", (service, info) =>
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							// Success is kept as the fallback when info.Type matches none of the
							// cases.
							var notificationType = ToastNotificationType.Success;
							switch (info.Type)
							{
								case ToastRequest.ToastType.Info:
									notificationType = ToastNotificationType.Info;
									break;
								case ToastRequest.ToastType.Success:
									notificationType = ToastNotificationType.Success;
									break;
								case ToastRequest.ToastType.Warning:
									notificationType = ToastNotificationType.Warning;
									break;
								case ToastRequest.ToastType.Error:
									notificationType = ToastNotificationType.Error;
									break;
							}
							// Notifier resolves the toast service lazily on this first call;
							// DurationSeconds becomes the toast's display time.
							await Notifier.Notify(notificationType, info.Title, info.Description, TimeSpan.FromSeconds(info.DurationSeconds), null, true);
						});
						
					});
					MessagingService.Current.Unsubscribe<string>("BarcodeScanned");
					MessagingService.Current.Subscribe<string>("BarcodeScanned", async (service, barcode) =>
					{
				
						// Empty barcodes, and apps whose root is not a NavigationPage, are
						// ignored.
						if (!String.IsNullOrEmpty(barcode) && Application.Current.MainPage is NavigationPage)
				{
							var navigation = (Application.Current.MainPage as NavigationPage).Navigation;
							Page currentPage = null;
							// A modal page covers the navigation stack, so it takes the scan
							// first.
							if (navigation.ModalStack.Count > 0)
							{
								currentPage = navigation.ModalStack.Last();
							}
							else
							{
								currentPage = (Application.Current.MainPage as NavigationPage).CurrentPage;
							}
							if (currentPage is IScanHandler)
							{

						    	Models.Infrastructure.Barcode match = new Models.Infrastructure.Barcode();
						    	// The view name used for resolution comes from the navigation
						    	// page's current page, even when the handler chosen above is a
						    	// modal page.
						    	var Page = (Application.Current.MainPage as NavigationPage).CurrentPage;
						    	if (Page != null)
						    	{
							    	// On ReceivePO the barcode is resolved without a view name
							    	// unless its GRN scan is showing; every other page always
							    	// passes its full type name.
							    	if (Page.GetType() == typeof(Views.POP.ReceivePO))
							    	{
								    	if(!(Page as Views.POP.ReceivePO).GRNScanShowing)
								    	{
									    	match = await BarcodeService.Resolve(barcode);
								    	}
								    	else
								    	{
									    	match = await BarcodeService.Resolve(barcode, viewName: Page.GetType().ToString());
								    	}
							    	}
							    	else
							    	{
								    	match = await BarcodeService.Resolve(barcode, viewName: Page.GetType().ToString());
							    	}
						    	}
						    	else
						    	{
							    	match = await BarcodeService.Resolve(barcode);

						    	}
						    	// Resolution runs before the switch to the main thread; only the
						    	// page's HandleScan call is marshalled.
						    	Device.BeginInvokeOnMainThread(async () =>
						    	{
							    	await (currentPage as IScanHandler).HandleScan(match);
						    	});
							}
				}
					});


				MessagingService.Current.Unsubscribe<string>("NfcTagRead");
				// Same page selection as for barcodes, but the raw NFC text goes to the page
				// unresolved.
				MessagingService.Current.Subscribe<string>("NfcTagRead", async (service, NfcData) =>
				{
					if (!String.IsNullOrEmpty(NfcData) && Application.Current.MainPage is NavigationPage)
					{
						var navigation = (Application.Current.MainPage as NavigationPage).Navigation;
						Page currentPage = null;
						if (navigation.ModalStack.Count > 0)
						{
							currentPage = navigation.ModalStack.Last();
						}
						else
						{
							currentPage = (Application.Current.MainPage as NavigationPage).CurrentPage;
						}
						if (currentPage is INfcHandler)
						{
							Device.BeginInvokeOnMainThread(async () =>
							{
								await (currentPage as INfcHandler).HandleNfc(NfcData);
								
							});

						}
					}
				});


				MessagingService.Current.Unsubscribe<decimal>("QuantityWeighed"); 
				MessagingService.Current.Subscribe<decimal>("QuantityWeighed", async (service, quantity) =>
				{
					// Zero and negative weights are dropped, so a reading of 0 never reaches a
					// page.
					if (quantity > 0 && Application.Current.MainPage is NavigationPage)
					{

					var navigation = (Application.Current.MainPage as NavigationPage).Navigation;
					Page currentPage = null;
					if (navigation.ModalStack.Count > 0)
					{
						currentPage = navigation.ModalStack.Last();
					}
					else
					{
						currentPage = (Application.Current.MainPage as NavigationPage).CurrentPage;
					}
					if (currentPage is IWeighingScaleHandler)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							await (currentPage as IWeighingScaleHandler).HandleWeight(quantity);

						});

					}
				}
				});

				MessagingService.Current.Unsubscribe<string>("QuantityWeighedRawData");
				// Carries the scale's unparsed output to pages implementing
				// IWeighingScaleRawDataHandler; empty data is ignored.
				MessagingService.Current.Subscribe<string>("QuantityWeighedRawData", async (service, data) =>
				{
					if (!String.IsNullOrEmpty(data) && Application.Current.MainPage is NavigationPage)
					{

					var navigation = (Application.Current.MainPage as NavigationPage).Navigation;
					Page currentPage = null;
					if (navigation.ModalStack.Count > 0)
					{
						currentPage = navigation.ModalStack.Last();
					}
					else
					{
						currentPage = (Application.Current.MainPage as NavigationPage).CurrentPage;
					}
					if (currentPage is IWeighingScaleRawDataHandler)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							await (currentPage as IWeighingScaleRawDataHandler).HandleWeightRawData(data);
						});

					}
				}
				});

				MessagingService.Current.Unsubscribe<MessagingServiceAskInput>("DisplayAskInput");
					MessagingService.Current.Subscribe<MessagingServiceAskInput>("DisplayAskInput", async (service, info) =>
					{
						Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Showing Dialog", new Dictionary<string, string> { { "Type", "Prompt" }, { "Question", info.Question } });
						
							Device.BeginInvokeOnMainThread(() => {

							
								// Prompt is callback based, so the answer arrives through OnAction
								// rather than an awaited result.
								UserDialogs.Instance.Prompt(new PromptConfig
								{
									InputType = info.InputType == Keyboard.Numeric ? InputType.Numeric : InputType.Default,
									CancelText = "Cancel",
									Message = info.Question,
									OkText = "OK",
									Placeholder = info.CurrentValue,
									Title = info.Title,
									IsCancellable = true,
									OnAction = (result) =>
									{
										if (result.Ok)
										{
											info?.OnCompleted?.Invoke(result.Value);
										}
										else {
											// A cancel reaches OnCompleted as an empty string, the
											// same as an OK with nothing typed.
											info?.OnCompleted?.Invoke("");
										}
									}
								});




							});
						

					});


				MessagingService.Current.Unsubscribe<SerialValidationRequest>("SerialValidationRequired");
				
					MessagingService.Current.Subscribe<SerialValidationRequest>("SerialValidationRequired", async (service, args) =>
					{
						try
						{
						//If 0 been passed in remove it so its treated as not having any
						if (args.AllocationIDs != null)
						{
							// For example, IDs [0, 12, -1] become [12].
							args.AllocationIDs = args.AllocationIDs.Where(c => c > 0);
						}
						//Serial Validation on Main UI Thread

						var showSerialScreenSetting = await LocalRepo?.SingleOrDefault<Setting>(c => c.Key == "ShowSerialListOnPick");
						var ShowSerialScreen = false;
						if (showSerialScreenSetting != null)
						{
							// A missing setting or text that does not parse leaves
							// ShowSerialScreen false, so validation runs.
							bool.TryParse(showSerialScreenSetting.Value, out ShowSerialScreen);
						}
						if (!ShowSerialScreen)
						{
							// Called on the main thread, validation runs on a worker, and that
							// worker also waits for the TaskCompletionSource to complete before
							// finishing.
							if (MainThread.IsMainThread)
							{
								await Task.Run(async () =>
								{
									await StockItemCoordinator.ValidateSerial(args);
									await args.TaskCompletionSource.Task;
								});
							}
							else
							{
								await StockItemCoordinator.ValidateSerial(args);
							}
						}
						else
						{
							// When the serial list is shown on pick, validation is skipped and the
							// request is completed as valid at once.
							args.TaskCompletionSource.TrySetResult(true);
						}

						}
						catch(Exception ex)
						{
							// Errors are handed to ErrorHandler and not rethrown; a failure here
							// completes the TaskCompletionSource as not valid.
							ErrorHandler.HandleError(ex);
							// The null-conditional operators keep the recovery path from throwing
							// when args or its TaskCompletionSource is null.
							args?.TaskCompletionSource?.TrySetResult(false);
						}
					});


				MessagingService.Current.Unsubscribe<MultipleSerialsValidationRequest>("MultiSerialValidationRequired");
					// Works like the single-serial handler, except that ValidateSerials is always
					// awaited on the current thread.
					MessagingService.Current.Subscribe<MultipleSerialsValidationRequest>("MultiSerialValidationRequired", async (service, args) =>
					{
						try
						{

						//If 0 been passed in remove it so its treated as not having any
						if (args.AllocationIDs != null)
						{
							args.AllocationIDs = args.AllocationIDs.Where(c => c > 0);
						}
							//Serial Validation on Main UI Thread 

							var ShowSerialScreenSetting = await LocalRepo?.SingleOrDefault<Setting>(c => c.Key == "ShowSerialListOnPick");
							var ShowSerialScreen = false;
							if (ShowSerialScreenSetting != null)
							{
								bool.TryParse(ShowSerialScreenSetting.Value, out ShowSerialScreen);
							}
							if (!ShowSerialScreen)
							{
								await StockItemCoordinator.ValidateSerials(args);
							}
							else
							{
								args.TaskCompletionSource.TrySetResult(true);
							}
						}
						catch (Exception ex)
						{
							ErrorHandler.HandleError(ex);
							args?.TaskCompletionSource?.TrySetResult(false);
						}

					});

				MessagingService.Current.Unsubscribe<SerialsRequiredArgs>("SerialsRequired");
					MessagingService.Current.Subscribe<SerialsRequiredArgs>("SerialsRequired", async (service, args) =>
					{
					

							// A new factory is resolved for each message; the popup is built off
							// the UI thread and only the push is marshalled.
							var factory = AppContainer.Container.Resolve<SerialPopupFactory>();
							var popup = await factory.GetPopup(args);
							Device.BeginInvokeOnMainThread(async () =>
							{				  
							
								// Pushes onto MainPage's own navigation stack, not onto the
								// current modal page.
								await Application.Current.MainPage.Navigation.PushAsync(popup); 

							});
					




					});
				MessagingService.Current.Unsubscribe("BTConnectionRequested");
				MessagingService.Current.Subscribe("BTConnectionRequested", async (service) =>
				{
					Analytics.TrackEvent("Bluetooth Connection Requested");
					// Reconnects to the last saved device; with no LastBTDevice setting nothing
					// happens.
					var LastBTDeviceSetting = await LocalRepo?.SingleOrDefault<Setting>(c => c.Key == "LastBTDevice");
					if (LastBTDeviceSetting != null)
					{
						Xamarin.Forms.DependencyService.Get<IBluetoothHandler>().Start(LastBTDeviceSetting.Value);
					}



					

				});
				// The models send these on WeakReferenceMessenger; each goes on under the key and payload
				// its subscriber above listens for.
				WeakReferenceMessenger.Default.UnregisterAll(Bridge);
				// The Messaging-namespace message is copied into the MessagingService type of the
				// same name, field by field, OnCompleted included, so the callback still reaches
				// the original sender.
				WeakReferenceMessenger.Default.Register<M.MessagingServiceAlert>(Bridge, (r, m) => MessagingService.Current.SendMessage("DisplayAlert", new MessagingServiceAlert { Title = m.Title, Message = m.Message, Cancel = m.Cancel, OnCompleted = m.OnCompleted }));
				WeakReferenceMessenger.Default.Register<M.MessagingServiceQuestion>(Bridge, (r, m) => MessagingService.Current.SendMessage("DisplayQuestion", new MessagingServiceQuestion { Title = m.Title, Question = m.Question, Positive = m.Positive, Negative = m.Negative, OnCompleted = m.OnCompleted }));
				WeakReferenceMessenger.Default.Register<M.MessagingServiceChoice>(Bridge, (r, m) => MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice { Title = m.Title, Cancel = m.Cancel, Items = m.Items, OnCompleted = m.OnCompleted }));
				// Forwarded as the same object, so the handler's OnCompleted call goes straight
				// back to the sender.
				WeakReferenceMessenger.Default.Register<MessagingServiceAskInput>(Bridge, (r, m) => MessagingService.Current.SendMessage("DisplayAskInput", m));
				// The same request object travels on, so the sender can await its
				// TaskCompletionSource.
				WeakReferenceMessenger.Default.Register<SerialValidationRequest>(Bridge, (r, m) => MessagingService.Current.SendMessage("SerialValidationRequired", m));
				WeakReferenceMessenger.Default.Register<MultipleSerialsValidationRequest>(Bridge, (r, m) => MessagingService.Current.SendMessage("MultiSerialValidationRequired", m));
				WeakReferenceMessenger.Default.Register<SerialsRequiredArgs>(Bridge, (r, m) => MessagingService.Current.SendMessage("SerialsRequired", m));
				// Only the number or text payload is forwarded, matching the decimal and string
				// subscriptions above.
				WeakReferenceMessenger.Default.Register<M.QuantityWeighed>(Bridge, (r, m) => MessagingService.Current.SendMessage("QuantityWeighed", m.Quantity));
				WeakReferenceMessenger.Default.Register<M.QuantityWeighedRawData>(Bridge, (r, m) => MessagingService.Current.SendMessage("QuantityWeighedRawData", m.Data));
				// Goes to Xamarin's MessagingCenter instead, with a new object as sender, so
				// subscribers cannot filter on a particular source.
				WeakReferenceMessenger.Default.Register<CommonMessageKeys.BackgroundDataLoading>(Bridge, (r, m) => MessagingCenter.Send(new object(), "BackgroundDataLoading"));

				MessagingService.Current.Unsubscribe<string>("PlaySound");
				MessagingService.Current.Subscribe<string>("PlaySound", (service,sound) =>
				{
					// The sound key is passed through unchanged to the resolved ISoundPlayer.
					SoundPlayer.PlaySound(sound);




				});

		}


    }

}
