/*
 * Turns scanner broadcasts into app messages. ScanBroadcastReceiver reads the barcode text from
 * the extra that matches the intent action. Depending on focus and the top page, it then sends
 * BarcodeScanned and a success ToastRequest through WeakReferenceMessenger. USBBroadcastReceiver
 * relays each broadcast it gets as a usbAttached event.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using Android.Widget;
using CommunityToolkit.Mvvm.Messaging;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Classes.Messaging;
using Obbezo.WM.Views;
using Obbezo.WM.Views.Infrastructure;
using MessagingCategory = Obbezo.WM.Classses.ToastRequest.ToastType;

namespace Obbezo.WM;

//Receives the Barcode Scanned Values
public class ScanBroadcastReceiver : BroadcastReceiver
{
	public override void OnReceive(Context context, Intent intent)
	{
		// Starts empty, and an action block overwrites it only when its action matches. Action
		// equals at most one string, so at most one block runs, and a swallowed exception leaves
		// the value as it was.
		string barcodeValue = "";

		if (intent.Action == "com.se4500.onDecodeComplete")
		{
			try
			{
				barcodeValue = intent.GetStringExtra("se4500");
			}
			catch { }
		}

		if (intent.Action == "com.android.server.scannerservice.broadcast")
		{
			try
			{
				barcodeValue = intent.GetStringExtra("scannerdata");
			}
			catch { }
		}

		if (intent.Action == "com.obbezo.barcoding")
		{
			try
			{
				barcodeValue = intent.GetStringExtra("com.symbol.datawedge.data_string");
			}
			catch { }
		}

		if (intent.Action == "obbezo")
		{
			try
			{
				// Falls back to the "barcode" extra when the first key gives null or empty.
				barcodeValue = intent.GetStringExtra("com.symbol.datawedge.data_string");
				if (string.IsNullOrEmpty(barcodeValue))
				{
					barcodeValue = intent.GetStringExtra("barcode");
				}
			}
			catch { }
		}

		if (intent.Action == "com.datalogic.decodewedge.decode_action")
		{
			try
			{
				barcodeValue = intent.GetStringExtra("com.datalogic.decode.intentwedge.barcode_string");
			}
			catch { }
		}

		if (intent.Action == "unitech.scanservice.data")
		{
			try
			{
				barcodeValue = intent.GetStringExtra("text");
			}
			catch { }
		}

		if (intent.Action == "scan.rcv.message")
		{
			try
			{
				barcodeValue = intent.GetStringExtra("barcodeData");
			}
			catch { }
		}

		// An unmatched action or an empty extra becomes a message naming the action, and that text
		// is forwarded below like a scan.
		if (string.IsNullOrEmpty(barcodeValue))
		{
			barcodeValue = $"Intent {intent.Action} unknown. Setup configurations incorrect.";
		}

		if (!string.IsNullOrEmpty(barcodeValue))
		{
			// The value is forwarded when focus is off any EditText, or when the first window's
			// top page is one of the three listed pages; otherwise nothing is sent.
			if (!(MainActivity.ThisActivity.CurrentFocus is EditText) ||
				Microsoft.Maui.Controls.Application.Current.Windows[0].Page.Navigation.NavigationStack.LastOrDefault() is ScanContentPage ||
				Microsoft.Maui.Controls.Application.Current.Windows[0].Page.Navigation.NavigationStack.LastOrDefault() is LoginPage ||
				Microsoft.Maui.Controls.Application.Current.Windows[0].Page.Navigation.NavigationStack.LastOrDefault() is SelectServer
				)
			{
				// Only leading and trailing CR and LF are stripped, so "A1\r\n" becomes "A1".
				barcodeValue = barcodeValue.Trim(new[] { '\r', '\n' });
				WeakReferenceMessenger.Default.Send(new BarcodeScanned(barcodeValue));
				WeakReferenceMessenger.Default.Send(new ToastRequest(MessagingCategory.Success, "Success", "Scanned Code " + barcodeValue, 2));
			}
		}
	}
}

public class USBBroadcastReceiver : BroadcastReceiver
{
	public USBBroadcastReceiver()
	{


	}


	public event EventHandler usbAttached;

	/// <summary>
	/// Fires on every broadcast, whatever the intent; the null check skips the call when nobody has
	/// subscribed.
	/// </summary>
	public async override void OnReceive(Context c, Intent i)
	{
		if (usbAttached != null)
			usbAttached(this, EventArgs.Empty);
	}
}

class UsbDeviceDetachedReceiver : BroadcastReceiver
{
	readonly MainActivity activity;

	readonly string TAG = typeof(UsbDeviceDetachedReceiver).Name;


	public UsbDeviceDetachedReceiver(MainActivity activity)
	{
		this.activity = activity;
	}

	public async override void OnReceive(Context context, Intent intent)
	{
		var intentDevceProcess = intent.GetParcelableExtra(UsbManager.ExtraDevice);
	}
}
