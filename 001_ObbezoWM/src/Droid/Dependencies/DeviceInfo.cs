/*
 * Returns the Android ID from Settings.Secure, read through the application context's content
 * resolver on each call, as the device identifier.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Dependency;
using Obbezo.WM.Models.Infrastructure;

namespace Obbezo.WM.Droid.Dependencies
{
    public class DeviceInfo : IDeviceInfo
    {
        #region IDeviceInfo

        public string GetDeviceID() { return Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId); }
        
        #endregion
    }
}
