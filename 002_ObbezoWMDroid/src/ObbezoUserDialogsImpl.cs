/*
 * Replaces how Acr.UserDialogs shows a dialog fragment on Android. The fragment is built by
 * reflection, given its config, and added to the activity's support fragment manager on the UI
 * thread. The call returns a disposable whose action is empty.
 */
using Acr.UserDialogs;

using Android.App;

using AndroidX.AppCompat.App;

using Xamarin.Forms;

namespace Obbezo.WM.Droid
{
    public class ObbezoUserDialogsImpl : UserDialogsImpl
    {
        public ObbezoUserDialogsImpl(System.Func<Activity> getTopActivity) : base(getTopActivity)
        {

        }

        protected override System.IDisposable ShowDialog<TFragment, TConfig>(AppCompatActivity activity, TConfig config)
        {
            // TFragment must have a public parameterless constructor, because
            // Activator.CreateInstance is called with only the type.
            var frag = (TFragment)System.Activator.CreateInstance(typeof(TFragment));

            try
            {
                activity.RunOnUiThread(() =>
                {
                    frag.Config = config;
                    var transaction = activity.SupportFragmentManager.BeginTransaction();
                    transaction.Add(frag, FragmentTag);
                    // CommitAllowingStateLoss still commits after the activity has saved its
                    // instance state, where a plain Commit would throw.
                    transaction.CommitAllowingStateLoss();
                });
            }
            catch { }
            return new DisposableAction(() =>
            {
            });
        }
    }
}
