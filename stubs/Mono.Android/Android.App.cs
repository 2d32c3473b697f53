// Stands in for Android.App of Mono.Android: the activity with its lifecycle, the application context, pending intents
// and dialogs. The Android system's part (launching, pausing, resuming, delivering intents and keys) is the public
// Perform*/Launch driver below, which the device host calls; each step runs on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Activity : Context
    {
        static int lastTaskId;

        public Activity()
        {
            Window = new Window(this);
        }

        public Intent Intent { get; set; }
        public Resources.Theme Theme { get; } = new Resources.Theme();
        public Window Window { get; }
        public int TaskId { get; private set; }
        public ComponentName CallingActivity { get; private set; }
        public string Title { get; set; }
        public bool IsFinishing { get; private set; }
        /// <summary>
        /// This throws NameNotFoundException when the package is not installed, and is null when no
        /// Application is set; a real activity always has its ApplicationInfo.
        /// </summary>
        public ApplicationInfo ApplicationInfo => PackageManager?.GetPackageInfo(PackageName, 0).ApplicationInfo;

        /// <summary>The focused view (an entry the user tapped); the host sets it.</summary>
        public View CurrentFocus { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back) return false;
            OnBackPressed();
            return true;
        }

        /// <summary>The focused view gets the key first; otherwise it goes to OnKeyDown/OnKeyUp.</summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (CurrentFocus != null && CurrentFocus.DispatchKeyEvent(e)) return true;
            switch (e.Action)
            {
                case KeyEventActions.Down: return OnKeyDown(e.KeyCode, e);
                case KeyEventActions.Up: return OnKeyUp(e.KeyCode, e);
                default: return false;
            }
        }

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById(id) as T;

        public void RunOnUiThread(Action action)
        {
            if (MainLooper.IsMainThread) action();
            else MainLooper.Post(action);
        }

        /// <summary>
        /// This only marks the activity as finishing; on Android it would then be paused, stopped
        /// and destroyed, but here that happens only if the host calls the Perform methods.
        /// </summary>
        public void Finish() => IsFinishing = true;

        // ---- the Android system's side (device host) ----

        /// <summary>Starts the activity as the launcher does: create, start, post-create, resume.</summary>
        public static T Launch<T>(Intent intent = null) where T : Activity, new() => MainLooper.Invoke(() =>
        {
            if (!(Application.Context is Application)) Application.Context = new Application(typeof(T).Assembly);
            var a = new T();
            a.Intent = intent ?? new Intent(Application.Context, typeof(T)) { Action = "android.intent.action.MAIN" }.AddCategory("android.intent.category.LAUNCHER");
            a.TaskId = ++lastTaskId;
            a.Title = typeof(T).GetCustomAttribute<ActivityAttribute>()?.Label;
            a.OnCreate(null);
            a.OnStart();
            a.OnPostCreate(null);
            a.OnResume();
            return a;
        });

        public void PerformCreate(Bundle savedInstanceState) => MainLooper.Invoke(() => OnCreate(savedInstanceState));
        public void PerformStart() => MainLooper.Invoke(OnStart);
        public void PerformRestart() => MainLooper.Invoke(OnRestart);
        public void PerformPostCreate(Bundle savedInstanceState) => MainLooper.Invoke(() => OnPostCreate(savedInstanceState));
        public void PerformResume() => MainLooper.Invoke(OnResume);
        public void PerformPause() => MainLooper.Invoke(OnPause);
        public void PerformStop() => MainLooper.Invoke(OnStop);
        public void PerformDestroy() => MainLooper.Invoke(OnDestroy);
        public void PerformNewIntent(Intent intent) => MainLooper.Invoke(() => OnNewIntent(intent));
        public bool PerformKeyEvent(KeyEvent e) => MainLooper.Invoke(() => DispatchKeyEvent(e));
        public void PerformBackPressed() => MainLooper.Invoke(OnBackPressed);

        /// <summary>The user leaves the app (home key, screen off): pause, then stop.</summary>
        public void MoveToBackground() => MainLooper.Invoke(() => { OnPause(); OnStop(); });

        /// <summary>The user comes back to the app: restart, start, resume.</summary>
        public void MoveToForeground() => MainLooper.Invoke(() => { OnRestart(); OnStart(); OnResume(); });
    }

    /// <summary>The app process: its package (name and version from the app's assembly) installed on the device.</summary>
    public class Application : Context
    {
        static int lastUid = 9999;
        readonly string packageName;

        public Application(Assembly app)
        {
            packageName = app.GetName().Name.ToLowerInvariant();
            var info = new ApplicationInfo { Uid = ++lastUid, PackageName = packageName, ProcessName = packageName, TaskAffinity = packageName };
            var version = app.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0] ?? app.GetName().Version?.ToString();
            Packages.Installed[packageName] = new PackageInfo { PackageName = packageName, VersionName = version, ApplicationInfo = info };
        }

        public static Context Context { get; set; }
        internal PackageManager Packages { get; } = new PackageManager();
        public override string PackageName => packageName;
        public override Context ApplicationContext => this;
    }

    [Flags]
    public enum PendingIntentFlags { None = 0, UpdateCurrent = 0x8000000, Immutable = 0x4000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Context context, Intent intent, bool broadcast) { Context = context; Intent = intent; IsBroadcast = broadcast; }
        public Context Context { get; }
        public Intent Intent { get; }
        public bool IsBroadcast { get; }

        /// <summary>
        /// The request code and flags are ignored, so every call gives a new object; Android
        /// returns the existing matching pending intent, and UpdateCurrent replaces its extras.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, false);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent, true);

        /// <summary>Sends a broadcast pending intent, with the extras of <paramref name="fillIn"/> added.</summary>
        public void Send(Context context, int code, Intent fillIn)
        {
            var i = new Intent(Intent.Action) { Component = Intent.Component };
            foreach (var c in Intent.Categories) i.AddCategory(c);
            foreach (var k in Intent.Extras.KeySet()) i.Extras.Values[k] = Intent.Extras.Values[k];
            if (fillIn != null) foreach (var k in fillIn.Extras.KeySet()) i.Extras.Values[k] = fillIn.Extras.Values[k];
            // The context argument is ignored, and an activity pending intent does nothing when
            // sent, where Android would start that activity.
            if (IsBroadcast) Context.SendBroadcast(i);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Resource { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A dialog window; the ones showing are in <see cref="Showing"/> for the device's screen.</summary>
    public class Dialog : Java.Lang.Object
    {
        static readonly List<Dialog> showing = new List<Dialog>();

        public Dialog(Context context) { Context = context; Window = new Window(context); }
        public Context Context { get; }
        public Window Window { get; }
        public bool IsShowing { get { lock (showing) return showing.Contains(this); } }
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;

        public static IReadOnlyList<Dialog> Showing { get { lock (showing) return showing.ToList(); } }

        public virtual void Show() { lock (showing) if (!showing.Contains(this)) showing.Add(this); }

        public virtual void Dismiss()
        {
            bool removed;
            lock (showing) removed = showing.Remove(this);
            if (removed) DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The user backs out of the dialog.</summary>
        public void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();
        EventHandler<DialogClickEventArgs> itemsHandler;

        public AlertDialog(Context context) : base(context) { }
        public string Title { get; set; }
        public string Message { get; set; }
        public IList<string> Items { get; private set; } = new List<string>();
        public View View { get; private set; }

        public void SetView(View view) => View = view;
        public Button GetButton(int whichButton) => buttons.TryGetValue(whichButton, out var b) ? b : null;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var b = new Button(Context) { Text = text };
            b.Click += (s, e) =>
            {
                handler?.Invoke(this, new DialogClickEventArgs(whichButton));
                Dismiss();
            };
            buttons[whichButton] = b;
        }

        /// <summary>The user taps list item <paramref name="which"/>.</summary>
        public void ClickItem(int which)
        {
            itemsHandler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public class Builder
        {
            readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetView(View view) { dialog.SetView(view); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton((int)DialogButtonType.Positive, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton((int)DialogButtonType.Negative, text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton((int)DialogButtonType.Neutral, text, handler); return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { dialog.Items = items; dialog.itemsHandler = handler; return this; }
            /// <summary>
            /// Create returns the same dialog every time; Android's builder makes a new dialog on
            /// each call.
            /// </summary>
            public AlertDialog Create() => dialog;
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            SetView(DatePicker);
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) => callBack?.Invoke(this, new DateSetEventArgs(DatePicker.DateTime)));
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }

        public DatePicker DatePicker { get; }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date) { Date = date; }
            public DateTime Date { get; }
            public int Year => Date.Year;
            public int MonthOfYear => Date.Month - 1;
            public int DayOfMonth => Date.Day;
        }
    }
}
