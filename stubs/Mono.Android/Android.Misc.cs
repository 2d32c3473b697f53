// Stands in for the small parts of Mono.Android the Android head uses: Android.Resource, Android.Util (TypedValue, Log),
// Android.Graphics, Android.Provider.Settings, Android.Runtime and Android.Media.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Android.Content;
using Android.Host;

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }
    }
}

namespace Android.Util
{
    public class TypedValue : Java.Lang.Object
    {
        public int Data { get; set; }
    }

    public enum LogPriority { Verbose = 2, Debug = 3, Info = 4, Warn = 5, Error = 6 }

    /// <summary>The device log (logcat): the last 2000 lines are kept in <see cref="Lines"/>, and copied to <see cref="Out"/> when set.</summary>
    public static class Log
    {
        static readonly Queue<string> lines = new Queue<string>();
        public static TextWriter Out { get; set; }
        public static IReadOnlyList<string> Lines { get { lock (lines) return lines.ToList(); } }

        public static int Verbose(string tag, string msg) => WriteLine(LogPriority.Verbose, tag, msg);
        public static int Debug(string tag, string msg) => WriteLine(LogPriority.Debug, tag, msg);
        public static int Info(string tag, string msg) => WriteLine(LogPriority.Info, tag, msg);
        public static int Warn(string tag, string msg) => WriteLine(LogPriority.Warn, tag, msg);
        public static int Error(string tag, string msg) => WriteLine(LogPriority.Error, tag, msg);

        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            var line = $"{DateTime.Now:HH:mm:ss.fff} {priority.ToString()[0]}/{tag}: {msg}";
            lock (lines)
            {
                lines.Enqueue(line);
                if (lines.Count > 2000) lines.Dequeue();
            }
            Out?.WriteLine(line);
            return line.Length;
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(int r, int g, int b, int a) { argb = (a & 255) << 24 | (r & 255) << 16 | (g & 255) << 8 | (b & 255); }
        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => argb;
    }

    public class Bitmap : Java.Lang.Object
    {
        public enum CompressFormat { Jpeg, Png, Webp }
        /// <summary>
        /// Always returns false and writes nothing to the stream in this stub, unlike Android,
        /// where Compress encodes the bitmap into the stream and returns true on success.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream) => false;
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>A drawable named by its resource or file name.</summary>
    public class Drawable : Java.Lang.Object
    {
        public Drawable(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name)
            {
                lock (resolver.Secure)
                {
                    if (name == AndroidId && !resolver.Secure.ContainsKey(name))
                        resolver.Secure[name] = DeviceId();
                    return resolver.Secure.TryGetValue(name, out var v) ? v : null;
                }
            }

            /// <summary>
            /// Stores the value and returns true for any caller in this stub, unlike Android, where
            /// writing secure settings needs the WRITE_SECURE_SETTINGS permission that ordinary
            /// apps lack, and fails without it.
            /// </summary>
            public static bool PutString(ContentResolver resolver, string name, string value)
            {
                lock (resolver.Secure) resolver.Secure[name] = value;
                return true;
            }

            /// <summary>64 bits in hex, made once for this device and kept in its data folder, like Android's per-app device id.</summary>
            static string DeviceId()
            {
                var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "android_id");
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.WriteAllText(file, Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
                }
                return File.ReadAllText(file).Trim();
            }
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Media
{
    /// <summary>A player with no sound device: it completes, on the main thread, as soon as it starts.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        Java.IO.FileDescriptor source;
        public event EventHandler Prepared;
        public event EventHandler Completion;
        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// The offset and length are ignored in this stub, while Android plays only that slice of
        /// the file.
        /// </summary>
        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) => source = fd;

        public void Prepare()
        {
            if (source == null) throw new Java.Lang.Exception("no data source");
            Prepared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Completion is posted even after Release or without Prepare in this stub, unlike Android,
        /// where Start in those states is an illegal state.
        /// </summary>
        public void Start() => MainLooper.Post(() => Completion?.Invoke(this, EventArgs.Empty));

        public void Release() => source = null;

        public class ErrorEventArgs : EventArgs
        {
            public bool Handled { get; set; }
        }
    }
}
