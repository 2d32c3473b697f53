// Stands in for the AndroidX (AppCompat, Fragment, Core) and Material bindings that the Android head uses.
// Fragments added in a transaction are attached on the main thread; a dialog fragment's dialog is then shown.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using AndroidX.Fragment.App;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : FragmentActivity
    {
        public AndroidX.AppCompat.Widget.Toolbar SupportActionBar { get; private set; }
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => SupportActionBar = toolbar;
    }

    public class AppCompatDialogFragment : DialogFragment { }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
    }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity
    {
        FragmentManager fragments;
        public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this);
    }

    public class Fragment : Java.Lang.Object
    {
        public string Tag { get; internal set; }
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public FragmentManager FragmentManager { get; internal set; }
        public bool IsAdded => FragmentManager != null;
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnDestroy() { }
    }

    public class DialogFragment : Fragment
    {
        public Dialog Dialog { get; private set; }
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Context);

        public override void OnStart()
        {
            Dialog ??= OnCreateDialog(null);
            Dialog.DismissEvent += (s, e) => { if (IsAdded) FragmentManager.BeginTransaction().Remove(this).CommitAllowingStateLoss(); };
            Dialog.Show();
        }

        public void Dismiss() => Dialog?.Dismiss();
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly List<Fragment> fragments = new List<Fragment>();
        readonly FragmentActivity activity;
        internal FragmentManager(FragmentActivity activity) { this.activity = activity; }

        public IList<Fragment> Fragments => fragments.ToList();
        public Fragment FindFragmentByTag(string tag) => fragments.LastOrDefault(f => f.Tag == tag);
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        /// <summary>
        /// Only OnCreate, with no saved state, and OnStart run, both at once; Android also calls
        /// onAttach, onCreateView and onResume.
        /// </summary>
        internal void Add(Fragment f, string tag)
        {
            f.Tag = tag;
            f.Activity = activity;
            f.FragmentManager = this;
            fragments.Add(f);
            f.OnCreate(null);
            f.OnStart();
        }

        internal void Remove(Fragment f)
        {
            if (!fragments.Remove(f)) return;
            // Only OnDestroy runs; Android also calls onPause, onStop, onDestroyView and onDetach.
            f.OnDestroy();
            f.FragmentManager = null;
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<System.Action> ops = new List<System.Action>();
        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Add(Fragment fragment, string tag) { ops.Add(() => manager.Add(fragment, tag)); return this; }
        public FragmentTransaction Remove(Fragment fragment) { ops.Add(() => manager.Remove(fragment)); return this; }
        public int Commit() => CommitAllowingStateLoss();

        /// <summary>The operations run later on the main thread, as Android's commit does.</summary>
        public int CommitAllowingStateLoss()
        {
            var run = ops.ToList();
            MainLooper.Post(() => run.ForEach(op => op()));
            // Always 0, where Android returns a negative number for a transaction not added to the
            // back stack.
            return 0;
        }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat { }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat { }
}

namespace AndroidX.Core.View
{
    public static class ViewCompat
    {
        public static void SetBackgroundTintList(Android.Views.View view, ColorStateList tint)
        {
            if (view is Google.Android.Material.FloatingActionButton.FloatingActionButton fab) fab.BackgroundTintList = tint;
        }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : global::Android.Widget.ImageView
    {
        public FloatingActionButton(Context context) : base(context) { }
        public bool UseCompatPadding { get; set; }
        public ColorStateList BackgroundTintList { get; set; }
    }
}
