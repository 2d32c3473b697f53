/*
 * Connects the app to a USB serial weighing scale and passes each block of received bytes to a
 * WeighingScaleCoordinator. FindPortAndConnect probes the attached USB devices, takes a port, asks
 * the user for permission and then calls Connect. Connect loads the baud rate and reading settings
 * from SQLite into the coordinator, then opens a SerialInputOutputManager whose DataReceived
 * events flow through UpdateReceivedData. Connect also stores the manager and port, so
 * RefreshUSBSerialConnection can close the connection and reopen the same port later.
 */
using Android.Content;
using Android.Hardware.Usb;
using Hoho.Android.UsbSerial.Driver;
using Hoho.Android.UsbSerial.Extensions;
using Hoho.Android.UsbSerial.Util;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Coordinators;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace Obbezo.WM.Droid.Dependencies
{
    public class SerialPortManager : ISerialPortManager
    {
        /// <summary>
        /// Created on the first read of Instance; the public constructor can still create separate
        /// objects with their own coordinator.
        /// </summary>
        private static SerialPortManager instance;
        /// <summary>
        /// Created once per object, so each Connect overwrites its mode, interval and mask with the
        /// values currently stored in settings.
        /// </summary>
        private Models.Coordinators.WeighingScaleCoordinator _WeighingScaleCoordinator;
        /// <summary>
        /// Set only by Connect; RefreshUSBSerialConnection needs both this and usbSerialPort to be
        /// non-null before it reconnects.
        /// </summary>
        private UsbManager usbManager;
        private UsbSerialPort usbSerialPort;
        private SerialInputOutputManager serialIoManager;

        public static SerialPortManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SerialPortManager();
                }

                return instance;
            }
        }

        public SerialPortManager()
        {
            _WeighingScaleCoordinator = new Models.Coordinators.WeighingScaleCoordinator();
        }

        public async Task FindPortAndConnect(UsbManager usbManager, Context context)
        {            
            try
            {
                var availableDrivers = await FindAllDriversAsync(usbManager);

                UsbSerialPort oUsbSerialPort = null;
                // The loop breaks after its first pass, so only the first port of the first driver
                // is used. With no drivers, or a driver with no ports, oUsbSerialPort stays null
                // and the method returns without an alert.
                foreach (var driver in availableDrivers)
                {
                    List<UsbSerialPort> ports = driver.Ports;
                    oUsbSerialPort = ports.FirstOrDefault();
                    break;
                }

                if (oUsbSerialPort != null)
                {
                    // If the user refuses the permission prompt, no connection is made and a
                    // DisplayAlert message is sent instead.
                    var permi = await usbManager.RequestPermissionAsync(oUsbSerialPort.Driver.Device, context);
                    if (permi)
                    {
                        await Connect(usbManager, oUsbSerialPort);
                    }
                    else
                    {
                        FormsToolkit.MessagingService.Current.SendMessage("DisplayAlert", new FormsToolkit.MessagingServiceAlert { Title = $"USB Connection", Message = "Permission to USB device not granted.", Cancel = "OK" });
                    }
                }
               
            }
            catch (Exception)
            {
                throw;
            }
            

        }


        public async Task RefreshUSBSerialConnection()
        {
            try
            {
                // Works on the shared instance rather than this. Closing first shuts down the old
                // manager before Connect builds a new one.
                instance.Close();
                
                if (instance.usbManager != null && instance.usbSerialPort != null)
                {
                    await instance.Connect(instance.usbManager, instance.usbSerialPort);
                }


            }
            catch (Exception)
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

                var sQLLiteRepository = new WHM_SQLLiteRepository();
                
                // Settings are looked up by key, and a missing row falls back to a default. For
                // example, with no BaudRate row, baudRateValue becomes "9600" and int.Parse gives
                // 9600. A stored value that is not an integer makes int.Parse throw
                // FormatException, which the outer catch rethrows.
                var baudRate = await sQLLiteRepository.SingleOrDefault<Models.Infrastructure.Setting>(c => c.Key == "BaudRate");
                var baudRateValue = baudRate?.Value ?? "9600";

                var ContinuousManual = await sQLLiteRepository.SingleOrDefault<Models.Infrastructure.Setting>(c => c.Key == "ContinuousManual");
                _WeighingScaleCoordinator.ContinuousManual = ContinuousManual?.Value ?? "Continuous";


                var ContinuousReadInteral = await sQLLiteRepository.SingleOrDefault<Models.Infrastructure.Setting>(c => c.Key == "ContinuousReadInteval");
                _WeighingScaleCoordinator.ContinuousReadInteval = ContinuousReadInteral?.Value ?? "200";


                var mask = await sQLLiteRepository.SingleOrDefault<Models.Infrastructure.Setting>(c => c.Key == "WeighingMask");
                _WeighingScaleCoordinator.Mask =  mask?.Value ?? "Gross Wt * kg";

                // Only the baud rate is configurable; the frame is fixed at 8 data bits, one stop
                // bit and no parity.
                serialIoManager = new SerialInputOutputManager(oUsbSerialPort)
                {
                    BaudRate = int.Parse(baudRateValue),

                    DataBits = 8,
                    StopBits = StopBits.One,
                    Parity = Parity.None,
                };

                // The handler is attached to the newly created manager, so every Connect call
                // routes received bytes through UpdateReceivedData.
                serialIoManager.DataReceived += (object sender, SerialDataReceivedArgs e) => {
                    UpdateReceivedData(e.Data);

                };
                serialIoManager.ErrorReceived += (object sender, UnhandledExceptionEventArgs e) => {
                }; try
                {
                    // An IOException while opening is shown as an alert and is not thrown. Connect
                    // then completes normally, with the manager and port still stored for a later
                    // refresh.
                    serialIoManager.Open(this.usbManager, 4096); ;
                }
                
                catch (Java.IO.IOException e)
                {
                    FormsToolkit.MessagingService.Current.SendMessage("DisplayAlert", new FormsToolkit.MessagingServiceAlert { Title = $"USB Connection", Message = e.Message, Cancel = "OK" });
                }
            }
            catch (Exception)
            {

                throw;
            }
            


        }
        
        private void UpdateReceivedData(byte[] data)
        {
            try

            {
                var receivedDataStr = _WeighingScaleCoordinator.StringBuilder.ToString();
                var dataParts = receivedDataStr.Split("\r\n");

                // The coordinator reads the raw bytes using the mask and mode that Connect stored
                // on it.
                _WeighingScaleCoordinator.ResolveReceivedData(data);

            }
            catch (Exception)
            {

                throw;
            }
            
        }

        public void Close()
        {

            // Does nothing unless a manager exists and is open. An IOException during close is
            // swallowed, so a refresh still goes on to reconnect.
            if (serialIoManager != null &&  serialIoManager.IsOpen)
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

        internal static Task<IList<IUsbSerialDriver>> FindAllDriversAsync(UsbManager usbManager)
        {
            var probeTable = UsbSerialProber.DefaultProbeTable;

            // For a device with a manufacturer name, its vendor and product IDs are registered
            // under a driver chosen by a word in the uppercased name. For example, "FTDI Ltd"
            // becomes "FTDI LTD" and maps to FtdiSerialDriver. Devices with no name rely on the
            // table's existing entries.
            foreach (var item in usbManager.DeviceList.Values)
            {
                if (!String.IsNullOrEmpty(item.ManufacturerName))
                {
                    var vendorId = item.VendorId;
                    var productId = item.ProductId;

                    if (item.ManufacturerName.ToUpper().Contains("PROLIFIC"))
                    {
                        // Add support for a new Product/Vendor.
                        probeTable.AddProduct(vendorId, productId, typeof(ProlificSerialDriver));
                    }

                    if (item.ManufacturerName.ToUpper().Contains("FTDI"))
                    {
                        // Add support for a new Product/Vendor.
                        probeTable.AddProduct(vendorId, productId, typeof(FtdiSerialDriver));
                    }
                }


            }

            // The prober's task is returned without being awaited, so the caller awaits the driver
            // search.
            var availableDrivers = new UsbSerialProber(probeTable)
                     .FindAllDriversAsync(usbManager);

            return availableDrivers;


        }

        private void OnDataReceived(object sender, SerialDataReceivedArgs e) => this.UpdateReceivedData(e.Data);
    }
}
