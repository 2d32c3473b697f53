/*
 * Returns the Android ID from the device's secure settings, read through the application context's
 * content resolver.
 */
using Android.Content;
using Obbezo.WM.Models.Dependency;

namespace Obbezo.WM.Droid.Dependencies
{
    public class DeviceInfo : IDeviceInfo
    {
        public string GetDeviceID()
        {
            return Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        }
    }

}
