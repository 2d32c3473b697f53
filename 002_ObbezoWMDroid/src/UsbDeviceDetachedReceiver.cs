/*
 * Keeps the MainActivity given at construction. On each broadcast it reads the UsbDevice from the
 * intent's ExtraDevice extra. The as-cast yields null when that extra is missing or is another
 * type.
 */
using Android.Content;
using Android.Hardware.Usb;

using Xamarin.Forms;

namespace Obbezo.WM.Droid
{
    class UsbDeviceDetachedReceiver : BroadcastReceiver
    {
        private readonly MainActivity activity;
        private readonly string TAG = typeof(UsbDeviceDetachedReceiver).Name;

        public UsbDeviceDetachedReceiver(MainActivity activity)
        {
            this.activity = activity;
        }
        public override async void OnReceive(Context context, Intent intent)
        {

            UsbDevice usbDevice = intent.GetParcelableExtra(UsbManager.ExtraDevice) as UsbDevice;
        }
    }
}
