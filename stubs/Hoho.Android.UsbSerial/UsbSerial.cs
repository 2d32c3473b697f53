// Stands in for Hoho.Android.UsbSerial: finding USB serial drivers by vendor/product id, asking the user for the device,
// and a serial port manager that reads the bytes the device sends (UsbDevice.Transmit on the Android stand-in) and raises them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Hoho.Android.UsbSerial.Driver;

namespace Hoho.Android.UsbSerial.Driver
{
    public enum StopBits { One = 1, Two = 2, OnePointFive = 3 }

    public enum Parity { None = 0, Odd = 1, Even = 2, Mark = 3, Space = 4 }

    public interface IUsbSerialDriver
    {
        UsbDevice Device { get; }
        List<UsbSerialPort> Ports { get; }
    }

    public class UsbSerialPort
    {
        UsbDeviceConnection connection;

        public UsbSerialPort(IUsbSerialDriver driver, int portNumber) { Driver = driver; PortNumber = portNumber; }
        public IUsbSerialDriver Driver { get; }
        public int PortNumber { get; }
        public int BaudRate { get; private set; }

        public void Open(UsbDeviceConnection connection)
        {
            if (this.connection != null) throw new Java.IO.IOException("Already open");
            this.connection = connection;
        }

        /// <summary>
        /// Only the baud rate is kept in this stub; dataBits, stopBits and parity are ignored and
        /// nothing is sent to the device, whereas the library's drivers configure the chip's line
        /// settings with these values.
        /// </summary>
        public void SetParameters(int baudRate, int dataBits, StopBits stopBits, Parity parity) => BaudRate = baudRate;

        /// <summary>The bytes read, 0 on timeout; IOException once the device is gone.</summary>
        public int Read(byte[] dest, int timeoutMillis)
        {
            var n = (connection ?? throw new Java.IO.IOException("Port not open")).BulkTransfer(dest, dest.Length, timeoutMillis);
            if (n < 0) throw new Java.IO.IOException("Connection lost");
            return n;
        }

        public void Close()
        {
            connection?.Close();
            connection = null;
        }
    }

    public abstract class UsbSerialDriver : IUsbSerialDriver
    {
        protected UsbSerialDriver(UsbDevice device)
        {
            Device = device;
            Ports = new List<UsbSerialPort> { new UsbSerialPort(this, 0) };
        }

        public UsbDevice Device { get; }
        public List<UsbSerialPort> Ports { get; }
    }

    public class FtdiSerialDriver : UsbSerialDriver
    {
        public FtdiSerialDriver(UsbDevice device) : base(device) { }
    }

    public class ProlificSerialDriver : UsbSerialDriver
    {
        public ProlificSerialDriver(UsbDevice device) : base(device) { }
    }

    public class ProbeTable
    {
        readonly Dictionary<(int, int), Type> products = new Dictionary<(int, int), Type>();

        public ProbeTable AddProduct(int vendorId, int productId, Type driverType)
        {
            products[(vendorId, productId)] = driverType;
            return this;
        }

        public Type FindDriver(int vendorId, int productId) => products.TryGetValue((vendorId, productId), out var t) ? t : null;
    }

    public class UsbSerialProber
    {
        readonly ProbeTable table;
        public UsbSerialProber(ProbeTable table) { this.table = table; }

        /// <summary>A new table with the FTDI and Prolific chips' ids.</summary>
        public static ProbeTable DefaultProbeTable
        {
            get
            {
                // This stub's default table knows only FTDI and Prolific chips, so any other USB
                // serial device gives no driver here; the library's default table also lists other
                // chip families, such as CP21xx and CH34x.
                var t = new ProbeTable();
                foreach (var pid in new[] { 0x6001, 0x6010, 0x6011, 0x6014, 0x6015 }) t.AddProduct(0x0403, pid, typeof(FtdiSerialDriver));
                return t.AddProduct(0x067B, 0x2303, typeof(ProlificSerialDriver));
            }
        }

        public Task<IList<IUsbSerialDriver>> FindAllDriversAsync(UsbManager usbManager) => Task.Run(() =>
            (IList<IUsbSerialDriver>)usbManager.DeviceList.Values
                .Select(d => (device: d, type: table.FindDriver(d.VendorId, d.ProductId)))
                .Where(x => x.type != null)
                .Select(x => (IUsbSerialDriver)Activator.CreateInstance(x.type, x.device))
                .ToList());
    }
}

namespace Hoho.Android.UsbSerial.Extensions
{
    public static class UsbManagerExtensions
    {
        const string ActionUsbPermission = "com.Hoho.Android.UsbSerial.Util.USB_PERMISSION";

        /// <summary>Asks the user for the device and completes with the answer (the permission broadcast).</summary>
        public static Task<bool> RequestPermissionAsync(this UsbManager manager, UsbDevice device, Context context)
        {
            var answer = new TaskCompletionSource<bool>();
            var receiver = new PermissionReceiver(answer);
            context.RegisterReceiver(receiver, new IntentFilter(ActionUsbPermission));
            manager.RequestPermission(device, PendingIntent.GetBroadcast(context, 0, new Intent(ActionUsbPermission), 0));
            return answer.Task;
        }

        class PermissionReceiver : BroadcastReceiver
        {
            readonly TaskCompletionSource<bool> answer;
            public PermissionReceiver(TaskCompletionSource<bool> answer) { this.answer = answer; }

            public override void OnReceive(Context context, Intent intent)
            {
                context.UnregisterReceiver(this);
                answer.TrySetResult(intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false));
            }
        }
    }
}

namespace Hoho.Android.UsbSerial.Util
{
    public class SerialDataReceivedArgs : EventArgs
    {
        public SerialDataReceivedArgs(byte[] data) { Data = data; }
        public byte[] Data { get; }
    }

    /// <summary>Opens the port and reads it on a background thread, raising DataReceived for each chunk read.</summary>
    public class SerialInputOutputManager
    {
        readonly UsbSerialPort port;
        CancellationTokenSource cancel;

        public SerialInputOutputManager(UsbSerialPort port) { this.port = port; }

        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public StopBits StopBits { get; set; }
        public Parity Parity { get; set; }
        public bool IsOpen => cancel != null;
        public event EventHandler<SerialDataReceivedArgs> DataReceived;
        public event EventHandler<UnhandledExceptionEventArgs> ErrorReceived;

        public void Open(UsbManager usbManager, int readBufferSize)
        {
            if (IsOpen) throw new InvalidOperationException("Already open");
            var connection = usbManager.OpenDevice(port.Driver.Device) ?? throw new Java.IO.IOException("Failed to open device");
            port.Open(connection);
            port.SetParameters(BaudRate, DataBits, StopBits, Parity);
            var token = (cancel = new CancellationTokenSource()).Token;
            Task.Run(() =>
            {
                var buffer = new byte[readBufferSize];
                try
                {
                    while (!token.IsCancellationRequested)
                    {
                        var n = port.Read(buffer, 100);
                        if (n > 0) DataReceived?.Invoke(this, new SerialDataReceivedArgs(buffer.Take(n).ToArray()));
                    }
                }
                catch (Exception ex)
                {
                    if (!token.IsCancellationRequested) ErrorReceived?.Invoke(this, new UnhandledExceptionEventArgs(ex, false));
                }
            });
        }

        public void Close()
        {
            if (!IsOpen) throw new InvalidOperationException("Not open");
            cancel.Cancel();
            cancel = null;
            port.Close();
        }
    }
}
