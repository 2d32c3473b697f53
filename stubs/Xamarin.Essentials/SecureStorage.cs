// Stands in for Xamarin.Essentials.SecureStorage, which on the device keeps values encrypted under a key in the Android
// Keystore, apart from the preferences: here they live in a file of their own, secure-storage.json, beside the preferences file.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object gate = new object();

        public static Task SetAsync(string key, string value)
        {
            lock (gate)
            {
                var path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Preferences.FilePath)), "secure-storage.json");
                var values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
            return Task.CompletedTask;
        }
    }
}
