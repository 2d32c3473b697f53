// Stands in for Xamarin.Essentials.SecureStorage, which on the device keeps values encrypted under a key in the Android
// Keystore, apart from the preferences: here they live in a file of their own, secure-storage.json, beside the preferences file.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        public static Task SetAsync(string key, string value)
        {
            Preferences.Write(Preferences.SecureStoragePath, key, value);
            return Task.CompletedTask;
        }
    }
}
