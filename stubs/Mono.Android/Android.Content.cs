// Stands in for Android.Content (with .PM and .Res) of Mono.Android: contexts, intents, broadcast receivers and their
// registration, package and asset access, as the Android head uses them. Broadcasts go to every matching registered
// receiver on the main thread, as on a device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Bluetooth;
using Android.Content.PM;
using Android.Content.Res;
using Android.Hardware.Usb;
using Android.Host;
using Android.Nfc;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NfcService = "nfc";
        public const string UsbService = "usb";
        public const string BluetoothService = "bluetooth";

        static readonly List<(Context context, BroadcastReceiver receiver, IntentFilter filter)> registrations = new List<(Context, BroadcastReceiver, IntentFilter)>();
        static readonly Dictionary<string, object> services = new Dictionary<string, object>
        {
            [NfcService] = new NfcManager(),
            [UsbService] = new UsbManager(),
            [BluetoothService] = new BluetoothManager(),
        };

        public virtual string PackageName => App?.PackageName;
        public virtual Context ApplicationContext => App;
        public PackageManager PackageManager => App?.Packages;
        public ContentResolver ContentResolver => ContentResolver.Device;
        public AssetManager Assets => AssetManager.Device;
        public virtual Resources Resources => Resources.Device;
        Android.App.Application App => Android.App.Application.Context as Android.App.Application;

        public object GetSystemService(string name) => services.TryGetValue(name, out var s) ? s : null;

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (registrations) registrations.Add((this, receiver, filter));
            // This is always null because the stub keeps no sticky broadcasts; Android returns the
            // current sticky intent that matches the filter, if there is one.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (registrations)
                if (registrations.RemoveAll(r => r.receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
        }

        /// <summary>Delivers the intent, on the main thread, to each registration whose filter matches it.</summary>
        public void SendBroadcast(Intent intent)
        {
            List<(Context context, BroadcastReceiver receiver, IntentFilter filter)> matches;
            lock (registrations) matches = registrations.Where(r => r.filter.Matches(intent)).ToList();
            foreach (var m in matches)
                MainLooper.Post(() =>
                {
                    bool still;
                    lock (registrations) still = registrations.Contains(m);
                    if (still) m.receiver.OnReceive(m.context, intent);
                });
        }

        /// <summary>The receivers registered now, with their filters (host and tests read it).</summary>
        public static IReadOnlyList<(BroadcastReceiver Receiver, IntentFilter Filter)> Registrations
        {
            get { lock (registrations) return registrations.Select(r => (r.receiver, r.filter)).ToList(); }
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        readonly List<string> categories = new List<string>();

        public IntentFilter() { }
        public IntentFilter(string action) { AddAction(action); }
        public void AddAction(string action) => actions.Add(action);
        public void AddCategory(string category) => categories.Add(category);
        public IReadOnlyList<string> Actions => actions;
        public IReadOnlyList<string> Categories => categories;

        /// <summary>Android's rule: the action is one of the filter's, and every category of the intent is in the filter.</summary>
        public bool Matches(Intent intent) =>
            (intent.Action == null ? actions.Count > 0 : actions.Contains(intent.Action))
            && intent.Categories.All(categories.Contains);
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000, SingleTop = 0x20000000 }

    public class Intent : Java.Lang.Object, IParcelable
    {
        readonly Bundle extras = new Bundle();
        readonly List<string> categories = new List<string>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext?.PackageName, type.FullName); }

        public string Action { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        public ICollection<string> Categories => categories;
        public Bundle Extras => extras;

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { categories.Add(category); return this; }
        public Intent PutExtra(string name, string value) { extras.Values[name] = value; return this; }
        public Intent PutExtra(string name, int value) { extras.Values[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { extras.Values[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable value) { extras.Values[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable[] value) { extras.Values[name] = value; return this; }
        public Intent PutExtras(Bundle src) { foreach (var kv in src.Values) extras.Values[kv.Key] = kv.Value; return this; }

        public string GetStringExtra(string name) => extras.Get(name) as string;
        public int GetIntExtra(string name, int defaultValue) => extras.Get(name) is int i ? i : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => extras.Get(name) is bool b ? b : defaultValue;
        public Java.Lang.Object GetParcelableExtra(string name) => extras.Get(name) as Java.Lang.Object;
        public IParcelable[] GetParcelableArrayExtra(string name) => extras.Get(name) as IParcelable[];

        /// <summary>Reads an intent written to the parcel at its current position; anything else leaves this intent as it is.</summary>
        public void ReadFromParcel(Parcel parcel)
        {
            if (!(parcel.Read() is Intent from)) return;
            Action = from.Action;
            Flags = from.Flags;
            Component = from.Component;
            categories.Clear();
            categories.AddRange(from.categories);
            extras.Values.Clear();
            foreach (var kv in from.extras.Values) extras.Values[kv.Key] = kv.Value;
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    /// <summary>The device's settings provider (Settings.Secure reads it).</summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Device = new ContentResolver();
        internal readonly Dictionary<string, string> Secure = new Dictionary<string, string>();
    }

    public enum DialogButtonType { Neutral = -3, Negative = -2, Positive = -1 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum PackageInfoFlags { None = 0, Activities = 1 }

    public class ApplicationInfo : Java.Lang.Object
    {
        public int Uid { get; internal set; }
        public string Name { get; internal set; }
        public string PackageName { get; internal set; }
        public string ProcessName { get; internal set; }
        public string TaskAffinity { get; internal set; }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public ApplicationInfo ApplicationInfo { get; internal set; }
    }

    /// <summary>The packages installed on the device.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal readonly Dictionary<string, PackageInfo> Installed = new Dictionary<string, PackageInfo>();

        /// <summary>
        /// The flags are ignored, so passing Activities adds no activity list, unlike Android.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            packageName != null && Installed.TryGetValue(packageName, out var p) ? p : throw new NameNotFoundException(packageName);

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's assets: files under "Assets" beside the program.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Device = new AssetManager();

        /// <summary>
        /// This reads a loose file under Assets beside the program, so StartOffset is always 0 and
        /// Length is the whole file; on Android the descriptor points into the APK at the asset's
        /// offset.
        /// </summary>
        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
            if (!File.Exists(path)) throw new Java.IO.FileNotFoundException(fileName);
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(path), 0, new FileInfo(path).Length);
        }
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        public AssetFileDescriptor(Java.IO.FileDescriptor fd, long startOffset, long length) { FileDescriptor = fd; StartOffset = startOffset; Length = length; }
        public Java.IO.FileDescriptor FileDescriptor { get; }
        public long StartOffset { get; }
        public long Length { get; }
        /// <summary>
        /// This does nothing here; on Android, Close releases the underlying file descriptor.
        /// </summary>
        public void Close() { }
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Device = new Resources();

        public class Theme : Java.Lang.Object
        {
            /// <summary>The theme's attribute values by attribute id; the host may fill it.</summary>
            public Dictionary<int, int> Attributes { get; } = new Dictionary<int, int>();

            /// <summary>
            /// This only looks up Attributes, ignores resolveRefs and sets only Data; Android
            /// resolves the attribute through the theme and its parents and also sets the value's
            /// type.
            /// </summary>
            public bool ResolveAttribute(int resid, Android.Util.TypedValue outValue, bool resolveRefs)
            {
                if (!Attributes.TryGetValue(resid, out var data)) return false;
                outValue.Data = data;
                return true;
            }
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
        ColorStateList(Android.Graphics.Color color) { DefaultColor = color.ToArgb(); }
        public int DefaultColor { get; }
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
    }
}
