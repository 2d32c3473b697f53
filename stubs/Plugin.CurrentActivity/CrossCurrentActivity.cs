// Stands in for Plugin.CurrentActivity: keeps the activity the app runs in.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation : ICurrentActivity
    {
        public Activity Activity { get; set; }
        /// <summary>
        /// Only stores the activity; the plugin also follows later activities through lifecycle
        /// callbacks.
        /// </summary>
        public void Init(Activity activity, Bundle bundle) => Activity = activity;
    }
}
