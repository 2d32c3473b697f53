/*
 * Raises usbAttached for every broadcast it receives, without reading the intent. When nothing is
 * subscribed, it does nothing.
 */
using System;

using Android.Content;
using Android.Hardware.Usb;

using Xamarin.Forms;

namespace Obbezo.WM.Droid
{
    public class USBBroadcastReceiver : BroadcastReceiver
    {
        public event EventHandler usbAttached;

        public override async void OnReceive(Context c, Intent i)
        {
            if (usbAttached != null)
                usbAttached(this, EventArgs.Empty);
        }
    }
}
