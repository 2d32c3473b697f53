// Stands in for Xamarin.Essentials.Preferences: the values live in a JSON file under the app's data folder
// (LocalApplicationData/Obbezo.WM/preferences.json, or the file named by OBBEZO_WM_PREFERENCES).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();

        static string FilePath => Environment.GetEnvironmentVariable("OBBEZO_WM_PREFERENCES")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obbezo.WM", "preferences.json");

        internal static string SecureStoragePath => Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FilePath)), "secure-storage.json");

        public static string Get(string key, string defaultValue) => Read(key) ?? defaultValue;
        public static bool Get(string key, bool defaultValue) => Read(key) is string s ? bool.Parse(s) : defaultValue;
        public static int Get(string key, int defaultValue) => Read(key) is string s ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;

        public static void Set(string key, string value) => Write(key, value);
        public static void Set(string key, bool value) => Write(key, value.ToString());
        public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));

        static Dictionary<string, string> Load(string path) => File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
            : new Dictionary<string, string>();

        static string Read(string key)
        {
            lock (gate)
                return Load(FilePath).TryGetValue(key, out var v) ? v : null;
        }

        // As on the device, setting null removes the key.
        static void Write(string key, string value) => Write(FilePath, key, value);

        /// <summary>Sets a key in the JSON file at path; SecureStorage's file sits beside the preferences file.</summary>
        internal static void Write(string path, string key, string value)
        {
            lock (gate)
            {
                var values = Load(path);
                if (value == null) values.Remove(key); else values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
        }
    }
}
