/*
 * Starts the Xamarin.Forms app on Android and routes scanner, NFC and USB serial input into it.
 * OnCreate sets up the libraries and dependency services, copies the theme accent into
 * Color.Accent, adjusts the culture, gets the NFC adapter and loads App. Keyboard-wedge scanners
 * arrive as key events: either one multi-character event, or single characters collected in
 * barcodeBuilder until Enter; both send a "BarcodeScanned" message. OnResume registers the
 * broadcast receivers, NFC foreground dispatch and the serial connection, and OnPause and OnStop
 * tear them down, using per-receiver flags so nothing is unregistered twice. Exported methods let
 * Java-side callers inject barcodes, NFC data or setting changes.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Hardware.Usb;
using Android.Nfc;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Autofac;
using FFImageLoading.Forms.Platform;
using FormsToolkit;
using Microsoft.AppCenter.Crashes;
using Plugin.CurrentActivity;
using Poz1.NFCForms.Droid;
using Obbezo.WM;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Droid.Base;
using Obbezo.WM.Droid.Dependencies;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Nfc;
using Obbezo.WM.SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms.Android;

namespace Obbezo.WM.Droid
{
    /// <summary>
    /// The USB attach metadata points Android at the device_filter resource. Listing screen size
    /// and orientation in ConfigurationChanges means rotation does not recreate the activity, so
    /// OnCreate and its setup are not rerun.
    /// </summary>
    [MetaData("android.hardware.usb.action.USB_DEVICE_ATTACHED",
        Resource = "@xml/device_filter")]
    [Activity(Label = "Obbezo.WM", Theme = "@style/TCMSTheme",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Null on devices without NFC hardware; that null check gates enabling foreground dispatch
        /// in OnResume and disabling it in OnPause and OnStop.
        /// </summary>
        public NfcAdapter NFCdevice;
        /// <summary>
        /// NfcForms service resolved in OnCreate; OnNewIntent hands every new intent to it, which
        /// is how foreground-dispatched tag intents reach it.
        /// </summary>
        public NfcForms x;
        /// <summary>
        /// Refilled by OnSaveInstanceState on every pause and stop.
        /// </summary>
        private readonly Bundle oSavedBundle = new Bundle();
        /// <summary>
        /// Written into oPersistentBundleParcel on pause and stop; OnResume reads that parcel back
        /// and merges it into the Intent extras.
        /// </summary>
        private readonly PersistableBundle oSavedPersistantBundle = new PersistableBundle();
        /// <summary>
        /// Set to the current time on each pause and stop; stays MinValue until the first pause.
        /// </summary>
        private DateTime _LastPauseDateTime = DateTime.MinValue;
        /// <summary>
        /// Characters typed by a keyboard-wedge scanner, one key-up at a time; Enter flushes it and
        /// replaces it with a new builder.
        /// </summary>
        private volatile System.Text.StringBuilder barcodeBuilder = new System.Text.StringBuilder();

        private ScanBroadcastReceiver receiver;
        private UsbDeviceDetachedReceiver usbDeviceDetachedReceiver;
        private USBBroadcastReceiver usbBroadcastReceiver;
        private bool isInstanceStateSaved = false;
        /// <summary>
        /// Obtained on the first pause or stop and reused afterwards; null until then, which
        /// OnResume checks before reading.
        /// </summary>
        private Parcel oPersistentBundleParcel;
        private LogImplementation.ILogInterface logInterface;
        /// <summary>
        /// True only while NFC foreground dispatch is enabled, so it is disabled at most once per
        /// resume.
        /// </summary>
        private bool isActivityResumed;
        /// <summary>
        /// These three flags record which receivers are currently registered, so OnStop skips those
        /// OnPause already removed.
        /// </summary>
        private bool scanBroadcastReceiverRegistered;
        private bool usbDetachedReceiverRegistered;
        private bool usbBroadcastReceiverRegistered;
        /// <summary>
        /// Set by a left-shift key-up from an external device and used by the next character key to
        /// pick its shifted form; OnKeyUp clears it on most exits.
        /// </summary>
        private bool ShiftLeft;
        private UsbManager usbManager;
        /// <summary>
        /// Set at the start of OnCreate; read by the logging helper and the exported methods.
        /// </summary>
        public static Activity ThisActivity { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                // Assigned before base.OnCreate so the static is already set when the null checks
                // and the logging below read it.
                MainActivity.ThisActivity = this;
                base.OnCreate(bundle);
                receiver = new ScanBroadcastReceiver();
                usbDeviceDetachedReceiver = new UsbDeviceDetachedReceiver(this);
                usbBroadcastReceiver = new USBBroadcastReceiver();
                ZXing.Net.Mobile.Forms.Android.Platform.Init();
                Plugin.Toasts.ToastNotificatorImplementation.Init(this);
                Xamarin.Forms.DependencyService.Register<Plugin.Toasts.ToastNotificatorImplementation>();

                Acr.Support.Android.ActivityLifecycleCallbacks.Register(this);
                // Dialogs are shown on whatever activity is on top, tracked by the lifecycle
                // callbacks registered on the line above, so that registration must come first.
                Acr.UserDialogs.UserDialogs.Instance = new ObbezoUserDialogsImpl(() => Acr.Support.Android.ActivityLifecycleCallbacks.CurrentTopActivity);

                global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar; //- my toolbar layout file
                global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar; //- my tabbar layout file
                // The toolbar and tab layout resources are set before Forms.Init and
                // LoadApplication.
                Xamarin.Forms.Forms.Init(this, bundle);

                Xamarin.Forms.DependencyService.Register<LogImplementation.ILogInterface, LogImplementation>();
                // Later lifecycle callbacks and OnKeyUp log through this field.
                logInterface = Xamarin.Forms.DependencyService.Get<LogImplementation.ILogInterface>() as LogImplementation;
                logInterface.Verbose("---OBBEZO LOG---", "Main Activity OnCreate called");
                if (ThisActivity != null)
                {
                    LogApplicationInfoToLogcat();
                }
                else
                {
                    logInterface.Verbose("---OBBEZO LOG---", "ThisActivity equals null");
                }

                var aTypedValue = new Android.Util.TypedValue();
                // Reads the colorAccent attribute of the current theme as a packed ARGB integer.
                Theme.ResolveAttribute(Resource.Attribute.colorAccent, aTypedValue, true);
                var clr = new Android.Graphics.Color(aTypedValue.Data);
                var accent = typeof(Xamarin.Forms.Color).GetProperty("Accent", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                // Android channels run 0 to 255 and Forms colors 0 to 1. For example, R = 255
                // gives 1.0 and R = 128 gives about 0.502.
                var xfClr = new Xamarin.Forms.Color(clr.R / 255.0, clr.G / 255.0, clr.B / 255.0, clr.A / 255.0);
                // Color.Accent has no public setter, so reflection writes the static property.
                // Forms controls that use Color.Accent then show the theme's accent.
                accent.SetValue(null, xfClr, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null, null, System.Globalization.CultureInfo.CurrentCulture);

                // The cloned culture is assigned both to the current thread and to
                // DefaultThreadCurrentCulture, so threads started later share the same date
                // settings; its DateTimeFormat is what the next lines adjust.
                var dFormatInfo = (System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CurrentCulture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.CurrentCulture.Clone()).DateTimeFormat;
                // Two-digit years parsed with the app's culture (a writable copy of the device's, as .NET
                // keeps the invariant culture read-only) are placed in the window that ends 55 years
                // from now. A two-digit value up to that year's last two digits maps into the upper
                // century and anything above maps to the century before.
                dFormatInfo.Calendar.TwoDigitYearMax = DateTime.Now.AddYears(55).Year;

                var manager = (NfcManager)Android.App.Application.Context.GetSystemService(Context.NfcService);
                // DefaultAdapter is null when the device has no NFC.
                NFCdevice = manager.DefaultAdapter;
                CrossCurrentActivity.Current.Init(this, bundle);

                Xamarin.Forms.DependencyService.Register<INfcForms, NfcForms>();

#pragma warning disable CS0618 // Type or member is obsolete
                // The obsolete-member warning is suppressed only around this lookup of the
                // NfcForms registered above.
                x = Xamarin.Forms.DependencyService.Get<INfcForms>() as NfcForms;
#pragma warning restore CS0618 // Type or member is obsolete

                CachedImageRenderer.Init(true);

                // App is built with the Android-specific DroidSetup and then handed to Forms.
                var app = new App(new DroidSetup());

				LoadApplication(app);

                // Crash reports sent through App Center get their attachments from
                // App.GetErrorAttachs.
                Crashes.GetErrorAttachments = App.GetErrorAttachs;

                CheckForUpdates();

                // Used by the serial-port connection in OnResume and OnUsbAttached; OnResume
                // always follows OnCreate, so it is set by then.
                usbManager = GetSystemService(Context.UsbService) as UsbManager;
            }
            catch (Exception ex)
            {
                // Any failure in the setup above goes to the IErrorHandler from the app container
                // instead of crashing the activity.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }

            
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            // Runs after OnCreate, so the toolbar view from the layout loaded by LoadApplication
            // can be found and made the support action bar.
            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            base.OnPostCreate(savedInstanceState);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The action bar's up arrow is handled as a back press.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // Some scanners deliver a whole code as one Multiple event with the text in
            // Characters. This applies only when no EditText has focus, so typing into fields is
            // left alone; the event still goes on to base.
            if (e.Action == KeyEventActions.Multiple && this.CurrentFocus is EditText == false)
            {
                MessagingService.Current.SendMessage("BarcodeScanned", e.Characters);

                Toast toast = Android.Widget.Toast.MakeText(this, "Scanned Code " + e.Characters, Android.Widget.ToastLength.Short);
                toast.Show();
            }
            return base.DispatchKeyEvent(e);
        }

        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            // Every key-up is logged, including keys that later go to base.
            logInterface.Verbose("---OBBEZO LOG---", $"Key pressed, keycode - {keyCode}");
            // In a focused EditText the key goes straight to base, so keys such as Delete and
            // Enter keep their editing behaviour.
            if (this.CurrentFocus is EditText == true)
            {
                //maintain special function keys in edit text controls
                return base.OnKeyUp(keyCode, e);
            }

            // Soft-keyboard keys and Delete skip the scanner logic and fall through to the final
            // return true, which consumes them.
            if (!e.Flags.HasFlag(KeyEventFlags.SoftKeyboard) && keyCode != Keycode.Del)
            {
                int nKeyCode = (int)keyCode;
                // A positive DeviceId is treated as an external device such as a keyboard-wedge
                // scanner.
                bool isExternalDeviceEvent = (e.DeviceId > 0 ? true : false);
                if (keyCode == Keycode.ShiftLeft && isExternalDeviceEvent)
                {
                    ShiftLeft = true;
                    // Returns before the reset at the end, so ShiftLeft stays set for the next
                    // key.
                    return true;
                }

                else if (keyCode == Keycode.Enter)
                {
                    string scanValue = barcodeBuilder.ToString();
                    barcodeBuilder = new System.Text.StringBuilder();
                    if (scanValue != "")
                    {
                        MessagingService.Current.SendMessage("BarcodeScanned", scanValue);

                        Toast toast = Android.Widget.Toast.MakeText(this, "Scanned Code " + scanValue, Android.Widget.ToastLength.Short);
                        toast.Show();
                    }
                }
                else
                {
                    try
                    {
                        string chrValue = "";
                        // For external devices the key's number character is used first; Number is
                        // '\0' when the key has none.
                        if (isExternalDeviceEvent && e.Number.ToString() != "\0")
                        {
                            chrValue = e.Number.ToString();
                        }
                        else
                        {
                            // Otherwise the Unicode character is used, shifted when a left shift
                            // came just before from an external device. A zero code point becomes
                            // "\0".
                            chrValue = ShiftLeft && isExternalDeviceEvent ? System.Char.ConvertFromUtf32(e.GetUnicodeChar(MetaKeyStates.ShiftLeftOn)) : System.Char.ConvertFromUtf32(e.UnicodeChar);
                        }
                        if (chrValue != "\0")
                        {
                            barcodeBuilder.Append(chrValue);
                        }
                        else
                        {
                            // Keys with no character, such as function keys, go to base; this
                            // returns before ShiftLeft is reset.
                            return base.OnKeyUp(keyCode, e);
                        }
                        
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Clears the shift state after the character it applied to.
            ShiftLeft = false;
            return true;
        }

        protected override async void OnResume()
        {
            try
            {
                // Runs on every resume; the serial connect at the end is awaited after everything
                // else here is registered.
                logInterface.Verbose("---OBBEZO LOG---", "OnResume called");
                if (ThisActivity != null)
                {
                    LogApplicationInfoToLogcat();
                }
                else
                {
                    logInterface.Verbose("---OBBEZO LOG---", "ThisActivity equals null");
                }
                if (oPersistentBundleParcel != null)
                {
                    // Writing left the parcel position at its end, so it is rewound to 0 before
                    // ReadBundle.
                    oPersistentBundleParcel.SetDataPosition(0);
                    var oRestoredBundle = oPersistentBundleParcel.ReadBundle();
                    if (oRestoredBundle != null)
                    {
                        // Restored values are merged into the current Intent's extras.
                        Intent.PutExtras(oRestoredBundle);
                    }
                }
                base.OnResume();
                // The same receiver is registered once for each scanner broadcast action; the
                // single flag below covers all of these registrations.
                RegisterReceiver(receiver, new IntentFilter("com.android.server.scannerservice.broadcast"));
                RegisterReceiver(receiver, new IntentFilter("com.geomobile.se4500barcode"));
                RegisterReceiver(receiver, new IntentFilter("com.se4500.onDecodeComplete"));
                RegisterReceiver(receiver, new IntentFilter("com.se4500.opencamera"));
                RegisterReceiver(receiver, new IntentFilter("com.se4500.closecamera"));
                RegisterReceiver(receiver, new IntentFilter("keycode.f4.down"));
                RegisterReceiver(receiver, new IntentFilter("com.scan.onEndScan"));
                RegisterReceiver(receiver, new IntentFilter("com.scan.onStartScan"));
                RegisterReceiver(receiver, new IntentFilter("com.obbezo.barcoding"));
                RegisterReceiver(receiver, new IntentFilter("unitech.scanservice.data"));
                RegisterReceiver(receiver, new IntentFilter("scan.rcv.message"));
                RegisterReceiver(receiver, new IntentFilter("obbezo"));

                // This filter needs both the Datalogic action and its category to match.
                var filter = new IntentFilter();
                filter.AddAction("com.datalogic.decodewedge.decode_action");
                filter.AddCategory("com.datalogic.decodewedge.decode_category");
                RegisterReceiver(receiver, filter);
                scanBroadcastReceiverRegistered = true;

                RegisterReceiver(usbDeviceDetachedReceiver, new IntentFilter("android.hardware.usb.action.USB_DEVICE_DETACHED"));
                usbDetachedReceiverRegistered = true;

                RegisterReceiver(usbBroadcastReceiver, new IntentFilter(UsbManager.ActionUsbDeviceAttached));
                usbBroadcastReceiverRegistered = true;

                if (NFCdevice != null)
                {
                    // Foreground dispatch sends matching tag intents to this activity while it is
                    // in front.
                    var tagDetected = new IntentFilter(NfcAdapter.ActionTechDiscovered);
                    var tagDetected2 = new IntentFilter(NfcAdapter.ActionTagDiscovered);
                    var filters = new[] { tagDetected, tagDetected2 };

                    // SingleTop delivers the tag intent to this running instance through
                    // OnNewIntent instead of starting a new activity.
                    var intent = new Intent(this, GetType()).AddFlags(ActivityFlags.SingleTop);
                    var pendingNfcIntent = PendingIntent.GetActivity(this, 0, intent, 0);

                    // Each inner array is a set of techs that must all be present, and a tag may
                    // match any of the arrays, so a tag with either Ndef or MifareClassic matches.
                    NFCdevice.EnableForegroundDispatch(this, pendingNfcIntent, filters, new string[][] { new string[] { "android.nfc.tech.Ndef" }, new string[] { "android.nfc.tech.MifareClassic" } });
                    isActivityResumed = true;
                }

                // Removing first keeps repeated resumes from attaching the handler more than once;
                // removing a handler that is not attached does nothing.
                usbBroadcastReceiver.usbAttached -= OnUsbAttached;
                usbBroadcastReceiver.usbAttached += OnUsbAttached;

                // Tries to open the USB serial port each time the activity resumes; OnPause and
                // OnStop close it again.
                await SerialPortManager.Instance.FindPortAndConnect(usbManager, this);

            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// Receives the NFC intents from foreground dispatch and passes them on to NfcForms.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            x.OnNewIntent(this, intent);
        }

        /// <summary>
        /// Reconnects the serial port whenever the USB receiver reports a newly attached device.
        /// </summary>
        private async void OnUsbAttached(object sender, EventArgs args)
        {
            await SerialPortManager.Instance.FindPortAndConnect(usbManager, this);
        }

        private void CheckForUpdates()
        {

        }

        private void UnregisterManagers()
        {

        }
        protected override void OnPause()
        {
            // Teardown mirrors OnResume: receivers, serial port, then NFC dispatch after
            // base.OnPause.
            logInterface.Verbose("---OBBEZO LOG---", "OnPause called");
            if (ThisActivity != null)
            {
                LogApplicationInfoToLogcat();
            }
            else
            {
                logInterface.Verbose("---OBBEZO LOG---", "ThisActivity equals null");
            }
            _LastPauseDateTime = DateTime.Now;
            UnregisterReceiver(receiver);
            scanBroadcastReceiverRegistered = false;
            // Each USB receiver is unregistered only if it exists and its flag shows it is still
            // registered, and the flag is cleared afterwards.
            var usbDeviceDetachedReceiver = this.usbDeviceDetachedReceiver;
            if (usbDeviceDetachedReceiver != null && usbDetachedReceiverRegistered)
            {
                UnregisterReceiver(usbDeviceDetachedReceiver);
                usbDetachedReceiverRegistered = false;
            }
            var usbBroadcastReceiver = this.usbBroadcastReceiver;
            if (usbBroadcastReceiver != null && usbBroadcastReceiverRegistered)
            {
                UnregisterReceiver(usbBroadcastReceiver);
                usbBroadcastReceiverRegistered = false;
            }
            // The serial port is closed here and reopened by OnResume.
            SerialPortManager.Instance.Close();

            OnSaveInstanceState(oSavedBundle);
            _ = oSavedPersistantBundle.Clone();
            // save instance data in permanent form to device memory
            if (oPersistentBundleParcel == null)
            {
                // The parcel is created once and reused on later pauses.
                oPersistentBundleParcel = Parcel.Obtain();
            }
            // Stores the persistable bundle in the parcel that OnResume rewinds and reads.
            oSavedPersistantBundle.WriteToParcel(oPersistentBundleParcel, ParcelableWriteFlags.ReturnValue);
            base.OnPause();
            UnregisterManagers();
            // Disables dispatch only if OnResume enabled it, then clears the flag so OnStop does
            // not repeat it.
            if (NFCdevice != null && isActivityResumed)
            {
                NFCdevice.DisableForegroundDispatch(this);
                isActivityResumed = false;
            }
        }
        protected override void OnStop()
        {
            // Repeats the pause teardown. The flags make each unregister run only if OnPause has
            // not already done it.
            logInterface.Verbose("---OBBEZO LOG---", "OnStop called");
            if (ThisActivity != null)
            {
                LogApplicationInfoToLogcat();
            }
            else
            {
                logInterface.Verbose("---OBBEZO LOG---", "ThisActivity equals null");
            }
            _LastPauseDateTime = DateTime.Now;
            if (scanBroadcastReceiverRegistered)
            {
                UnregisterReceiver(receiver);
                scanBroadcastReceiverRegistered = false;
            }
            var usbDeviceDetachedReceiver = this.usbDeviceDetachedReceiver;
            if (usbDeviceDetachedReceiver != null && usbDetachedReceiverRegistered)
            {
                UnregisterReceiver(usbDeviceDetachedReceiver);
                usbDetachedReceiverRegistered = false;
            }
            var usbBroadcastReceiver = this.usbBroadcastReceiver;
            if (usbBroadcastReceiver != null && usbBroadcastReceiverRegistered)
            {
                UnregisterReceiver(usbBroadcastReceiver);
                usbBroadcastReceiverRegistered = false;
            }
            SerialPortManager.Instance.Close();

            OnSaveInstanceState(oSavedBundle);
            _ = oSavedPersistantBundle.Clone();
            // save instance data in permanent form to device memory
            if (oPersistentBundleParcel == null)
            {
                oPersistentBundleParcel = Parcel.Obtain();
            }
            oSavedPersistantBundle.WriteToParcel(oPersistentBundleParcel, ParcelableWriteFlags.ReturnValue);
            base.OnStop();
            UnregisterManagers();
            if (NFCdevice != null && isActivityResumed)
            {
                NFCdevice.DisableForegroundDispatch(this);
                isActivityResumed = false;
            }
        }
        protected override void OnDestroy()
        {
            // Logs and calls base; receivers and NFC dispatch are already released by OnPause and
            // OnStop.
            logInterface.Verbose("---OBBEZO LOG---", "OnDestroy called");
            if (ThisActivity != null)
            {
                LogApplicationInfoToLogcat();
            }
            else
            {
                logInterface.Verbose("---OBBEZO LOG---", "ThisActivity equals null");
            }
            base.OnDestroy();
            UnregisterManagers();
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Permission results go to the Permissions plugin before base, so pending plugin
            // requests complete.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        /// <summary>
        /// Writes activity and application details between START and END markers. Null strings are
        /// logged as the text "null", and ThisActivity must be set, which every caller checks.
        /// </summary>
        private void LogApplicationInfoToLogcat()
        {
            logInterface.Verbose("START", "--------------------------------------OBBEZO LOG--------------------------------------");
            logInterface.Verbose("Application UID", ThisActivity.ApplicationInfo.Uid.ToString());
            logInterface.Verbose("TaskID", ThisActivity.TaskId.ToString());
            logInterface.Verbose("Activity Task ID", ThisActivity.TaskId.ToString());
            if (ThisActivity.ApplicationInfo.Name != null)
            {
                logInterface.Verbose("Application Name", ThisActivity.ApplicationInfo.Name);
            }
            else
            {
                logInterface.Verbose("Application Name", "null");
            }
            if (ThisActivity.ApplicationInfo.PackageName != null)
            {
                logInterface.Verbose("Application Package Name", ThisActivity.ApplicationInfo.PackageName);
            }
            else
            {
                logInterface.Verbose("Application Package Name", "null");
            }
            if (ThisActivity.ApplicationInfo.ProcessName != null)
            {
                logInterface.Verbose("Application Process Name", ThisActivity.ApplicationInfo.ProcessName);
            }
            else
            {
                logInterface.Verbose("Application Process Name", "null");
            }
            if (ThisActivity.ApplicationInfo.TaskAffinity != null)
            {
                logInterface.Verbose("Application Task Affinity", ThisActivity.ApplicationInfo.TaskAffinity);
            }
            else
            {
                logInterface.Verbose("Application Task Affinity", "null");
            }
            if (ThisActivity.CallingActivity != null && ThisActivity.CallingActivity.PackageName != null)
            {
                logInterface.Verbose("Activity Calling Activity Package Name", ThisActivity.CallingActivity.PackageName);
            }
            else
            {
                logInterface.Verbose("Activity Calling Activity Package Name", "null");
            }
            if (ThisActivity.PackageName != null)
            {
                logInterface.Verbose("Activity Package Name", ThisActivity.PackageName);
            }
            else
            {
                logInterface.Verbose("Activity Package Name", "null");
            }
            if (ThisActivity.Title != null)
            {
                logInterface.Verbose("Activity Title", ThisActivity.Title);
            }
            else
            {
                logInterface.Verbose("Activity Title", "null");
            }
            logInterface.Verbose("END", "--------------------------------------OBBEZO LOG--------------------------------------");
        }

        /// <summary>
        /// Export makes the method callable by this name from the Java side of the app.
        /// </summary>
        [Java.Interop.Export("GoToViewBackdoor")]
        public void GoToViewBackdoor(string UserName, string Password, string WebAPIURL, int CompanyID, int WarehouseID)
        {
        }
        /// <summary>
        /// Lets Java-side callers inject a barcode that goes the same way as a scanned one. Null or
        /// empty input is ignored.
        /// </summary>
        [Java.Interop.Export("BarcodeScannedBackdoor")]
        public void BarcodeScannedBackdoor(string barcode)
        {
            if (!string.IsNullOrEmpty(barcode))
            {
                // Accepted when no EditText has focus, or when the top modal page is a
                // ScanContentPage even if a field has focus. An empty modal stack gives null,
                // which fails the type test.
                if (ThisActivity.CurrentFocus is EditText == false || Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is ScanContentPage)
                {
                    // Only CR and LF at either end are removed; for example, "ABC\r\n" becomes
                    // "ABC".
                    barcode = barcode.Trim(new char[] { '\r', '\n' });
                    MessagingService.Current.SendMessage("BarcodeScanned", barcode);
                    Toast toast = Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "Scanned Code " + barcode, Android.Widget.ToastLength.Short);

                    // Raises the toast 250 pixels above the bottom edge.
                    toast.SetGravity(GravityFlags.Bottom, 0, 250);
                    toast.Show();
                }
            }

        }

        /// <summary>
        /// Like BarcodeScannedBackdoor, but sends "NfcTagRead"; the focus rule is relaxed when the
        /// top modal page implements INfcHandler.
        /// </summary>
        [Java.Interop.Export("NFCBackdoor")]
        public void NFCBackdoor(string NfcData)
        {
            if (!string.IsNullOrEmpty(NfcData))
            {
                if (ThisActivity.CurrentFocus is EditText == false || Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is INfcHandler)
                {
                    MessagingService.Current.SendMessage("NfcTagRead", NfcData);
                    Toast toast = Android.Widget.Toast.MakeText(Xamarin.Forms.Forms.Context, "NFC: " + NfcData, Android.Widget.ToastLength.Short);
                    toast.SetGravity(GravityFlags.Bottom, 0, 250);
                    toast.Show();
                }
            }
        }

        [Java.Interop.Export("ChangeSettingBackdoor")]
        public void ChangeSettingBackdoor(string SettingName, string SettingValue)
        {
            // Blocks on the asynchronous lookup through Result, then writes the changed value back
            // through a repository resolved from the same container.
            Setting setting = AppContainer.Container.Resolve<IWHM_Repository>().SingleOrDefault<Setting>(c => c.Key == SettingName).Result;
            setting.Value = SettingValue;
            AppContainer.Container.Resolve<IWHM_Repository>().Update(setting, true);
        }
    }

}
