/*
 * Tracks whether background data or warehouse items are loading, and reports whether a connected
 * scanner device exists. The static constructor subscribes to load messages on
 * Application.Current, so the subscriptions begin on first access to any AppState member. Messages
 * sent before that first access are not seen. Start messages set the loading flag, and success or
 * failure messages clear it and request a toast. Each flag update is marshalled to the main
 * thread, and the setter broadcasts a change message.
 */
using FormsToolkit;
using Obbezo.WM.Models.Objects.Infrastructure;
using System;
using System.Linq;
using Xamarin.Forms;

namespace Obbezo.WM.Classses
{
    public static class AppState
    {

        static AppState()
        {
            MessagingCenter.Subscribe<object>(Application.Current, "BackgroundDataLoading", (service) =>
            {
                // Only the flag update goes through the main thread, so its change broadcast is
                // sent from there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBackgroundLoading = true;
                });
            });

            MessagingCenter.Subscribe<object>(Application.Current, "BackgroundDataLoadSuccess", (service) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBackgroundLoading = false;
                });
                // The toast request is sent directly from the message callback rather than from
                // the main thread.
                MessagingService.Current.SendMessage<ToastRequest>("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", "Application data loaded successfully", 2));
            });

            MessagingCenter.Subscribe<object>(Application.Current, "BackgroundDataLoadFailure", (service) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBackgroundLoading = false;
                });
                MessagingService.Current.SendMessage<ToastRequest>("DisplayToast", new ToastRequest(ToastRequest.ToastType.Error, "Error", "Application data failed to load", 3));
            });

            // This shares the one flag with background data loading, so either kind of completion
            // clears it.
            MessagingCenter.Subscribe<object>(Application.Current, "WarehouseItemsLoading", (service) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBackgroundLoading = true;
                });
            });

            MessagingCenter.Subscribe<object>(Application.Current, "WarehouseItemsLoadSuccess", (service) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBackgroundLoading = false;
                });
                MessagingService.Current.SendMessage<ToastRequest>("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", "Warehouse items loaded successfully", 2));
            });

            MessagingCenter.Subscribe<object>(Application.Current, "WarehouseItemsLoadFailure", (service) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsBackgroundLoading = false;
                });
                MessagingService.Current.SendMessage<ToastRequest>("DisplayToast", new ToastRequest(ToastRequest.ToastType.Error, "Error", "Warehouse items failed to load", 3));
            });
        }

        public static bool ScannerAttached
        {
            get
            {
                try
                {
                    // This is true when at least one device from GetDevices(true) reports
                    // IsConnected. Any exception, including a missing handler, yields false.
                    return DependencyService.Get<IBluetoothHandler>().GetDevices(true).Where(c => c.IsConnected).Count() > 0;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        static bool _IsBackgroundLoading;
        public static bool IsBackgroundLoading
        {
            get
            {
                return _IsBackgroundLoading;
            }
            private set
            {
                // A repeated start or finish message leaves the flag unchanged and sends no new
                // broadcast.
                if (value != _IsBackgroundLoading)
                {
                    _IsBackgroundLoading = value;
                    // The sender is a fresh object, so listeners must subscribe with sender type
                    // object to receive it.
                    MessagingCenter.Send(new object(), "BackgroundDataLoadStateChanged");
                }
            }
        }
    }
}
