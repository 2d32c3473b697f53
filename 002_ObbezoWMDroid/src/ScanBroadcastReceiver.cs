/*
 * Turns barcode broadcasts from several scanner intent formats into one "BarcodeScanned" message.
 * Each known action reads the value from its own extra key. Any unrecognised or empty result is
 * replaced by an error text, which is then sent like a scan. The value is published, and shown in
 * a toast, only when no EditText has focus or a ScanContentPage is on top of the modal stack.
 */
using System.Linq;

using Android.Content;
using Android.Widget;
using Android;
using FormsToolkit;
using Obbezo.WM;
using Obbezo.WM.Controls;
using Xamarin.Forms;

namespace Obbezo.WM.Droid
{
    public class ScanBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // The value starts empty, so an action that matches no block falls through to the
            // error text.
            string scannedValue = "";

            if (intent.Action == "com.se4500.onDecodeComplete")
            {
                try
                {
                    scannedValue = intent.GetStringExtra("se4500");
                }
                catch { }
            }
            if (intent.Action == "com.android.server.scannerservice.broadcast")
            {
                try
                {
                    scannedValue = intent.GetStringExtra("scannerdata");
                }
                catch { }
            }
            if (intent.Action == "com.obbezo.barcoding")
            {
                try
                {
                    scannedValue = intent.GetStringExtra("com.symbol.datawedge.data_string");
                }
                catch { }
            }
            if (intent.Action == "obbezo")
            {
                try
                {
                    scannedValue = intent.GetStringExtra("com.symbol.datawedge.data_string");
                    // For the "obbezo" action, the "barcode" extra is read when the DataWedge key
                    // is missing or empty.
                    if (string.IsNullOrEmpty(scannedValue))
                    {
                        scannedValue = intent.GetStringExtra("barcode");
                    }
                }
                catch { }
            }
            if (intent.Action == "com.datalogic.decodewedge.decode_action")
            {
                try
                {
                    scannedValue = intent.GetStringExtra("com.datalogic.decode.intentwedge.barcode_string");
                }
                catch { }
            }
            if (intent.Action == "unitech.scanservice.data")
            {
                try
                {
                    scannedValue = intent.GetStringExtra("text");
                }
                catch { }
            }
            if (intent.Action == "scan.rcv.message")
            {
                try
                {
                    scannedValue = intent.GetStringExtra("barcodeData");
                }
                catch { }
            }

            if (string.IsNullOrEmpty(scannedValue))
            {
                // For example, an unmatched action "x" gives "Intent x unknown. Setup
                // configurations incorrect."
                scannedValue = "Intent " + intent.Action + " unknown. Setup configurations incorrect.";
            }

            if (!string.IsNullOrEmpty(scannedValue))
            {
                // With no modal pages, LastOrDefault returns null and the ScanContentPage test is
                // false. In that case the value is sent only if the focused view is not an
                // EditText.
                if (!(MainActivity.ThisActivity.CurrentFocus is EditText) || Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is ScanContentPage)
                {

                    // Only carriage returns and line feeds are trimmed from both ends, so
                    // "123\r\n" becomes "123" and any spaces are kept.
                    scannedValue = scannedValue.Trim(new char[] { '\r', '\n' });
                    MessagingService.Current.SendMessage("BarcodeScanned", scannedValue);
                    Toast toast = Toast.MakeText(Forms.Context, "Scanned Code " + scannedValue, ToastLength.Short);
                    // The toast sits at the bottom of the screen, 250 pixels up from the edge.
                    toast.SetGravity(Android.Views.GravityFlags.Bottom, 0, 250);
                    toast.Show();
                }
            }

        }
    }
}
