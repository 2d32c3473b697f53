// Stands in for Acr.Support.Android's ActivityLifecycleCallbacks: it keeps the activity on top, for the dialogs to show on.
// The app has one activity, the one that registers.
using Android.App;

namespace Acr.Support.Android
{
    public static class ActivityLifecycleCallbacks
    {
        public static Activity CurrentTopActivity { get; private set; }

        public static void Register(Activity activity) => CurrentTopActivity = activity;
    }
}
