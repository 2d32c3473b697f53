// Stands in for Plugin.Toasts' Android notificator: each notification is an Android Toast on the activity given to Init.
// A toast can't be tapped, so Notify completes with false once the toast has left the screen.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;

namespace Plugin.Toasts
{
    public class ToastNotificatorImplementation : IToastNotificator
    {
        static Activity activity;

        public static void Init(Activity activity) => ToastNotificatorImplementation.activity = activity;

        public async Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration, object context = null, bool clickable = true)
        {
            var text = string.IsNullOrEmpty(description) ? title : string.IsNullOrEmpty(title) ? description : title + "\n" + description;
            var length = duration > TimeSpan.FromSeconds(2) ? ToastLength.Long : ToastLength.Short;
            activity.RunOnUiThread(() => Toast.MakeText(activity, text, length).Show());
            await Task.Delay(length == ToastLength.Long ? 3500 : 2000);
            return false;
        }
    }
}
