/*
 * Connects to a USB serial weighing scale and passes the bytes it receives to a
 * WeighingScaleCoordinator. FindPortAndConnect probes for drivers, adds Prolific and FTDI devices
 * to the probe table, takes the first port of the first driver and asks for permission. Connect
 * then reads the baud rate, read mode, read interval and weighing mask from SQLite settings before
 * opening the port. Connect stores the USB manager and port so that RefreshUSBSerialConnection can
 * close the connection and reopen the same port later.
 */
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Hoho.Android.UsbSerial.Driver;
using Hoho.Android.UsbSerial.Extensions;
using Hoho.Android.UsbSerial.Util;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes.Messaging;
using Obbezo.WM.Models.Classes.Messaging.MessageKeys;
using Obbezo.WM.Models.Coordinators;
using Obbezo.WM.SQLite;
using System.Text;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Dependency;
using CommunityToolkit.Mvvm.Messaging;

namespace Obbezo.WM.Droid.Dependencies
{
   public class SerialPortManager : ISerialPortManager
   {
        /// <summary>
        /// Created once per SerialPortManager in the constructor. It receives the settings from
        /// Connect and all received data.
        /// </summary>
        private WeighingScaleCoordinator _WeighingScaleCoordinator;
        #region Serial Port

        private static SerialPortManager instance;

        private UsbManager usbManager = null;
       
		/// <summary>
		/// Created on first access. The public constructor still allows other instances, each with
		/// its own coordinator and connection state.
		/// </summary>
		public static SerialPortManager Instance
		{
			get
			{
				if (instance == null)
					instance = new SerialPortManager();

				return instance;
			}
		}

        private UsbSerialPort usbSerialPort = null;
        
        SerialInputOutputManager serialIoManager = null;

		public SerialPortManager()
		{
            try
            {
                _WeighingScaleCoordinator = new WeighingScaleCoordinator();
            }
            catch
            {
                throw;
            }
		}

        public async Task FindPortAndConnect(UsbManager usbManager, Android.Content.Context context)
        {
            try
            {
                var availableDrivers = await SerialPortManager.FindAllDriversAsync(usbManager);
                UsbSerialPort oUsbSerialPort = null;
                // Only the first driver is examined: the loop breaks after it even when that
                // driver has no ports, and then nothing is connected.
                foreach (var availableDriver in availableDrivers)
                {
                    var ports = availableDriver.Ports;
                    oUsbSerialPort = ports.FirstOrDefault();
                    break;
                }
                if (oUsbSerialPort != null)
                {
                    // If permission is denied, an alert is sent. If no port was found at all, the
                    // method returns without any message.
                    if (await usbManager.RequestPermissionAsync(oUsbSerialPort.Driver.Device, context))
                    {
                        await Connect(usbManager, oUsbSerialPort);
                        return;
                    }
                    else
                    {
                        WeakReferenceMessenger.Default.Send(new MessagingServiceAlert() { Title = "USB Connection", Message = "Permission to USB device not granted.", Cancel = "OK" });
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        public async Task RefreshUSBSerialConnection()
        {
            try
            {
                // Works on the static instance rather than this, so Instance must have been read
                // at least once. The reconnect below runs only after an earlier Connect has stored
                // a manager and a port.
                instance.Close();
                if (instance.usbManager != null && instance.usbSerialPort != null)
                {
                    await instance.Connect(instance.usbManager, instance.usbSerialPort);
                }
            }
            catch
            {
                throw;
            }
        }

        public async Task Connect(UsbManager UsbManager, UsbSerialPort oUsbSerialPort)
        {
            try
            {
                this.usbManager = UsbManager;
                this.usbSerialPort = oUsbSerialPort;
                WHM_SQLLiteRepository oWHM_SQLLiteRepository = new Obbezo.WM.SQLite.WHM_SQLLiteRepository();
                // Settings are looked up by key. A missing BaudRate row gives "9600", and a row
                // with an empty value is reset to "9600" just below. A value that is not a number
                // makes int.Parse throw, and that exception is rethrown to the caller.
                Setting oSetting = await oWHM_SQLLiteRepository.SingleOrDefault<Setting>(obj => obj.Key == "BaudRate", false);
                string BaudRate = oSetting?.Value ??  "9600";
                if (string.IsNullOrEmpty(BaudRate))
                {
                    BaudRate = "9600";
                }
                Setting oSettingContinuousManual = await oWHM_SQLLiteRepository.SingleOrDefault<Setting>(obj => obj.Key == "ContinuousManual", false);
                // Missing settings fall back to "Continuous" mode, a "200" read interval and the
                // mask "Gross Wt * kg".
                _WeighingScaleCoordinator.ContinuousManual = oSettingContinuousManual?.Value ?? "Continuous";
                Setting oSettingContinuousReadInteval = await oWHM_SQLLiteRepository.SingleOrDefault<Setting>(obj => obj.Key == "ContinuousReadInteval", false);
                _WeighingScaleCoordinator.ContinuousReadInteval = oSettingContinuousReadInteval?.Value ?? "200";
                Setting oSettingWeighingMask = await oWHM_SQLLiteRepository.SingleOrDefault<Setting>(obj => obj.Key == "WeighingMask", false);
                _WeighingScaleCoordinator.Mask = oSettingWeighingMask?.Value ?? "Gross Wt * kg";
                // The line format is the configured baud rate, 8 data bits, one stop bit and no
                // parity.
                serialIoManager = new SerialInputOutputManager(oUsbSerialPort)
                {
                    // Values maybe provided into settings
                    BaudRate = int.Parse(BaudRate),
                    DataBits = 8,
                    StopBits = StopBits.One,
                    Parity = Parity.None
                };
                serialIoManager.DataReceived += (object sender, SerialDataReceivedArgs e) =>
                {
                    UpdateReceivedData(e.Data);
                };
                serialIoManager.ErrorReceived += (object sender, UnhandledExceptionEventArgs e) =>
                {
                  
                };
                try
                {
                    // Opens with a 4096-byte buffer. An IOException here becomes a user alert
                    // instead of an exception; any other error is rethrown.
                    serialIoManager.Open(usbManager, 4096);
                }
                catch (Java.IO.IOException e)
                {
                    WeakReferenceMessenger.Default.Send(new MessagingServiceAlert() { Title = "USB Connection", Message = e.Message, Cancel = "OK" });
                }
            }
            catch
            {
                throw;
            }
        }


        private void UpdateReceivedData(Byte[] data)
        {
            try
            {
                string[] SplitStringAtReturnCarriage = _WeighingScaleCoordinator.StringBuilder.ToString().Split("\r\n", StringSplitOptions.None);

                // Each received chunk goes to the coordinator, which handles parsing and
                // buffering.
                _WeighingScaleCoordinator.ResolveReceivedData(data);




            }
            catch
            {
                throw;
            }
        }

        public void Close()
        {
            try
            {
                // Only an open manager is closed. An IOException during close is ignored, so a
                // reconnect can go ahead afterwards.
                if (serialIoManager != null && serialIoManager.IsOpen)
                {
                    try
                    {
                        serialIoManager.Close();
                    }
                    catch (Java.IO.IOException)
                    {

                    }
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Adds every attached device whose manufacturer name contains PROLIFIC or FTDI, in any
        /// case, to the probe table under its vendor and product IDs with the matching driver. Such
        /// devices are then probed even when the table does not already list them.
        /// </summary>
        internal static async Task<IList<IUsbSerialDriver>> FindAllDriversAsync(UsbManager usbManager)
        {

            try
            {
                var table = UsbSerialProber.DefaultProbeTable;

                foreach (var d in usbManager.DeviceList.Values)
                {
                    if (!string.IsNullOrEmpty(d.ManufacturerName))
                    {
                        var vendorId = d.VendorId;
                        var productId = d.ProductId;

                        if (d.ManufacturerName.ToUpper().Contains("PROLIFIC"))
                            table.AddProduct(vendorId, productId, typeof(ProlificSerialDriver));
                        if (d.ManufacturerName.ToUpper().Contains("FTDI"))
                            table.AddProduct(vendorId, productId, typeof(FtdiSerialDriver));
                    }
                }

                var prober = new UsbSerialProber(table);
                return await prober.FindAllDriversAsync(usbManager);
            }
            catch
            {
                throw;
            }

        }

        #endregion
    }
}
