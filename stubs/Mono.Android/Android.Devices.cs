// Stands in for Android.Nfc, Android.Hardware.Usb and Android.Bluetooth of Mono.Android. The device's hardware is
// what the host puts there: a tag brought in range (NfcAdapter.Discover), USB devices plugged in (UsbManager.Attach)
// with the bytes they send (UsbDevice.Transmit), and bonded Bluetooth devices whose connection streams it provides.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Nfc
{
    public class NfcManager : Java.Lang.Object
    {
        /// <summary>Null on a device without NFC; the host may set one.</summary>
        public NfcAdapter DefaultAdapter { get; set; }
    }

    public class NfcAdapter : Java.Lang.Object
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";

        Activity dispatchActivity;
        IntentFilter[] dispatchFilters;
        string[][] dispatchTechLists;

        public bool IsEnabled { get; set; } = true;

        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists)
        {
            dispatchActivity = activity;
            dispatchFilters = filters;
            dispatchTechLists = techLists;
        }

        public void DisableForegroundDispatch(Activity activity)
        {
            if (dispatchActivity == activity) dispatchActivity = null;
        }

        /// <summary>
        /// A tag comes in range: with foreground dispatch on, the activity gets it through OnNewIntent, with the first action
        /// (NDEF, tech, tag) that one of its filters takes. False when nothing takes the tag.
        /// </summary>
        public bool Discover(Tag tag)
        {
            var activity = dispatchActivity;
            if (!IsEnabled || activity == null) return false;
            var techs = tag.GetTechList();
            foreach (var action in new[] { ActionNdefDiscovered, ActionTechDiscovered, ActionTagDiscovered })
            {
                if (action == ActionNdefDiscovered && tag.Message == null) continue;
                if (action == ActionTechDiscovered && !(dispatchTechLists ?? new string[0][]).Any(l => l.All(techs.Contains))) continue;
                var intent = new Intent(action).PutExtra(ExtraTag, tag);
                if (tag.Message != null) intent.PutExtra(ExtraNdefMessages, new IParcelable[] { tag.Message });
                if (dispatchFilters == null || dispatchFilters.Any(f => f.Matches(intent)))
                {
                    activity.PerformNewIntent(intent);
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>A tag: its id, its technologies and, for an NDEF tag, the message it holds (writable while in range).</summary>
    public class Tag : Java.Lang.Object, IParcelable
    {
        readonly string[] techList;

        public Tag(byte[] id, string[] techList, NdefMessage message)
        {
            Id = id;
            this.techList = techList;
            Message = message;
        }

        internal byte[] Id { get; }
        internal NdefMessage Message { get; set; }
        public bool InRange { get; set; } = true;
        public byte[] GetId() => Id;
        public string[] GetTechList() => techList.ToArray();
    }

    public class NdefMessage : Java.Lang.Object, IParcelable
    {
        readonly byte[] data;
        public NdefMessage(byte[] data) { this.data = data.ToArray(); }
        public byte[] ToByteArray() => data.ToArray();
    }
}

namespace Android.Nfc.Tech
{
    public sealed class Ndef : Java.Lang.Object
    {
        readonly Tag tag;
        Ndef(Tag tag) { this.tag = tag; }

        public static Ndef Get(Tag tag) => tag.GetTechList().Contains("android.nfc.tech.Ndef") ? new Ndef(tag) : null;

        public bool IsConnected { get; private set; }
        public bool IsWritable => true;
        public int MaxSize => 8192;
        public NdefMessage CachedNdefMessage => tag.Message;
        public Tag Tag => tag;

        public void Connect()
        {
            if (!tag.InRange) throw new Java.IO.IOException("Tag out of range");
            IsConnected = true;
        }

        public void Close() => IsConnected = false;

        public NdefMessage NdefMessage => Connected().Message;

        public void WriteNdefMessage(NdefMessage msg)
        {
            if (msg.ToByteArray().Length > MaxSize) throw new Java.IO.IOException("Message too large");
            Connected().Message = msg;
        }

        Tag Connected()
        {
            if (!IsConnected || !tag.InRange) throw new Java.IO.IOException("Not connected");
            return tag;
        }
    }
}

namespace Android.Hardware.Usb
{
    public class UsbManager : Java.Lang.Object
    {
        public const string ActionUsbDeviceAttached = "android.hardware.usb.action.USB_DEVICE_ATTACHED";
        public const string ActionUsbDeviceDetached = "android.hardware.usb.action.USB_DEVICE_DETACHED";
        public const string ExtraDevice = "device";
        public const string ExtraPermissionGranted = "permission";

        readonly Dictionary<string, UsbDevice> devices = new Dictionary<string, UsbDevice>();
        readonly HashSet<UsbDevice> granted = new HashSet<UsbDevice>();

        /// <summary>The answer the user gives to "allow the app to access the device?"; the host may replace it.</summary>
        public Func<UsbDevice, bool> PermissionPrompt { get; set; } = d => true;

        public IDictionary<string, UsbDevice> DeviceList { get { lock (devices) return new Dictionary<string, UsbDevice>(devices); } }

        public bool HasPermission(UsbDevice device) { lock (granted) return granted.Contains(device); }

        /// <summary>Asks the user, then sends the pending intent with the device and the answer.</summary>
        public void RequestPermission(UsbDevice device, PendingIntent pi)
        {
            var ok = HasPermission(device) || PermissionPrompt(device);
            if (ok) lock (granted) granted.Add(device);
            pi.Send(pi.Context, 0, new Intent().PutExtra(ExtraDevice, device).PutExtra(ExtraPermissionGranted, ok));
        }

        public UsbDeviceConnection OpenDevice(UsbDevice device) => HasPermission(device) && DeviceList.ContainsKey(device.DeviceName) ? new UsbDeviceConnection(device) : null;

        /// <summary>The host plugs a device in: it is listed and the attach broadcast goes out.</summary>
        public void Attach(UsbDevice device)
        {
            lock (devices) devices[device.DeviceName] = device;
            new Context().SendBroadcast(new Intent(ActionUsbDeviceAttached).PutExtra(ExtraDevice, device));
        }

        public void Detach(UsbDevice device)
        {
            lock (devices) devices.Remove(device.DeviceName);
            lock (granted) granted.Remove(device);
            device.Unplugged();
            new Context().SendBroadcast(new Intent(ActionUsbDeviceDetached).PutExtra(ExtraDevice, device));
        }
    }

    public class UsbDevice : Java.Lang.Object, IParcelable
    {
        readonly BlockingCollection<byte[]> incoming = new BlockingCollection<byte[]>();
        byte[] rest = new byte[0];

        public UsbDevice(string deviceName, int vendorId, int productId, string manufacturerName)
        {
            DeviceName = deviceName;
            VendorId = vendorId;
            ProductId = productId;
            ManufacturerName = manufacturerName;
        }

        public string DeviceName { get; }
        public int VendorId { get; }
        public int ProductId { get; }
        public string ManufacturerName { get; }
        internal bool Gone { get; private set; }

        /// <summary>The device sends these bytes to the host side (a scale's reading).</summary>
        public void Transmit(byte[] data) => incoming.Add(data.ToArray());

        internal void Unplugged() => Gone = true;

        internal int Receive(byte[] buffer, int length, int timeout)
        {
            if (rest.Length == 0 && !incoming.TryTake(out rest, timeout)) { rest = new byte[0]; return 0; }
            var n = Math.Min(length, rest.Length);
            Array.Copy(rest, buffer, n);
            rest = rest.Skip(n).ToArray();
            return n;
        }
    }

    public class UsbDeviceConnection : Java.Lang.Object
    {
        readonly UsbDevice device;
        internal UsbDeviceConnection(UsbDevice device) { this.device = device; }

        /// <summary>Reads what the device sent: the byte count, 0 on timeout, -1 once the device is gone or the connection closed.</summary>
        public int BulkTransfer(byte[] buffer, int length, int timeout) => Closed || device.Gone ? -1 : device.Receive(buffer, length, timeout);

        public bool Closed { get; private set; }
        public void Close() => Closed = true;
    }
}

namespace Android.Bluetooth
{
    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        /// <summary>Null on a device without Bluetooth; the host sets it.</summary>
        public static BluetoothAdapter DefaultAdapter { get; set; }
        public bool IsEnabled { get; set; } = true;
        /// <summary>The paired devices; the host adds them.</summary>
        public ICollection<BluetoothDevice> BondedDevices { get; } = new List<BluetoothDevice>();
    }

    public enum DeviceClass { Uncategorized = 7936, ComputerLaptop = 268, PhoneSmart = 524, PeripheralNonKeyboardNonPointing = 1280, PeripheralKeyboard = 1344 }

    public class BluetoothClass : Java.Lang.Object
    {
        public BluetoothClass(DeviceClass deviceClass) { DeviceClass = deviceClass; }
        public DeviceClass DeviceClass { get; }
    }

    /// <summary>A paired device; <see cref="Connector"/> (set by the host) gives the stream of a new connection, or throws when the device is out of reach.</summary>
    public class BluetoothDevice : Java.Lang.Object
    {
        public BluetoothDevice(string name, string address, DeviceClass deviceClass)
        {
            Name = name;
            Address = address;
            BluetoothClass = new BluetoothClass(deviceClass);
        }

        public string Name { get; }
        public string Address { get; }
        public BluetoothClass BluetoothClass { get; }
        public Func<Java.Util.UUID, Stream> Connector { get; set; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this, uuid);
        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this, uuid);
    }

    public class BluetoothSocket : Java.Lang.Object
    {
        readonly Java.Util.UUID uuid;
        internal BluetoothSocket(BluetoothDevice device, Java.Util.UUID uuid) { RemoteDevice = device; this.uuid = uuid; }

        public BluetoothDevice RemoteDevice { get; }
        public Stream InputStream { get; private set; }
        public Stream OutputStream => InputStream;
        public bool IsConnected { get; private set; }

        public Task ConnectAsync() => Task.Run(() =>
        {
            try { InputStream = RemoteDevice.Connector?.Invoke(uuid); }
            catch (Exception ex) { throw new Java.IO.IOException("read failed, socket might closed or timeout: " + ex.Message); }
            if (InputStream == null) throw new Java.IO.IOException("read failed, socket might closed or timeout");
            IsConnected = true;
        });

        public void Close()
        {
            IsConnected = false;
            InputStream?.Dispose();
        }
    }
}
