// Stands in for Android.OS of Mono.Android: bundles, parcels and the build version, as the Android head uses them.
using System.Collections.Generic;

namespace Android.OS
{
    public interface IParcelable { }

    public abstract class BaseBundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public void PutString(string key, string value) => Values[key] = value;
        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
        public bool ContainsKey(string key) => Values.ContainsKey(key);
        public ICollection<string> KeySet() => Values.Keys;
    }

    public sealed class Bundle : BaseBundle
    {
        public Bundle() { }
        internal Bundle(BaseBundle from) { foreach (var kv in from.Values) Values[kv.Key] = kv.Value; }
        public void PutParcelable(string key, IParcelable value) => Values[key] = value;
        public object Get(string key) => Values.TryGetValue(key, out var v) ? v : null;
    }

    public sealed class PersistableBundle : BaseBundle, IParcelable
    {
        public object Clone()
        {
            var copy = new PersistableBundle();
            foreach (var kv in Values) copy.Values[kv.Key] = kv.Value;
            return copy;
        }

        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) => dest.Write(Clone());
    }

    public enum ParcelableWriteFlags { None = 0, ReturnValue = 1 }

    /// <summary>A container of written values read back in order from the current position.</summary>
    public sealed class Parcel : Java.Lang.Object
    {
        readonly List<object> items = new List<object>();
        int position;

        public static Parcel Obtain() => new Parcel();
        public int DataPosition() => position;
        public void SetDataPosition(int pos) => position = pos;

        internal void Write(object value)
        {
            items.Insert(position, value);
            position++;
            items.RemoveRange(position, items.Count - position);
        }

        internal object Read() => position < items.Count ? items[position++] : null;

        public Bundle ReadBundle()
        {
            if (position < items.Count && items[position] is BaseBundle b)
            {
                position++;
                // Values pass through the parcel as object references, so mutable values read back
                // are the very objects written, unlike Android, which flattens them to bytes and
                // rebuilds copies.
                return new Bundle(b);
            }
            return null;
        }
    }

    public enum BuildVersionCodes { Gingerbread = 9, GingerbreadMr1 = 10, Lollipop = 21, M = 23, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device's API level; the host may set it.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
        }
    }
}
