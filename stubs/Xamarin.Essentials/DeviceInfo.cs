// Stands in for Xamarin.Essentials.DeviceInfo: the app runs as on an Android handheld.
namespace Xamarin.Essentials
{
    public enum DevicePlatform { Unknown, Android, iOS, UWP }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }
}
