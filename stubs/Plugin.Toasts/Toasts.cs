// Stands in for Plugin.Toasts' notificator interface (the platform head implements it) and the Toasts.Forms.Plugin helper that shows an error toast through it.
using System;
using System.Threading.Tasks;
using Plugin.Toasts;
using Xamarin.Forms;

namespace Plugin.Toasts
{
    public enum ToastNotificationType { Info, Success, Warning, Error }

    public interface IToastNotificator
    {
        // Completes with true when the toast was tapped.
        Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true);
    }
}

namespace Toasts.Forms.Plugin.Abstractions
{
    public static class ToastNotification
    {
        public static Task<bool> ToastError(string title, string description, TimeSpan duration) =>
            DependencyService.Get<IToastNotificator>().Notify(ToastNotificationType.Error, title, description, duration);
    }
}
