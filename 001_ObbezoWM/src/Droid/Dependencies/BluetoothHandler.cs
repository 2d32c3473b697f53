/*
 * Runs a background read loop for each bonded Bluetooth device named in Start. Each loop finds a
 * bonded device whose name contains the given name, opens an RFCOMM socket and sends every
 * non-empty text line it reads as a BarcodeScanned message. ScannerAttached and ScannerDetatched
 * messages report connecting and disconnecting. All loops share the _ct source, so Cancel stops
 * all of them, then closes the socket held in BthSocket. GetDevices lists the bonded devices and
 * flags those whose exact name is a key in ConnectedDevices.
 */
using Android.Bluetooth;
using Java.Util;
using Java.IO;
using Android.OS;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes.Messaging;
using Obbezo.WM.Models.Classes.Messaging.MessageKeys;
using CommunityToolkit.Mvvm.Messaging;
using Obbezo.WM.Models.Objects.Infrastructure;
using BluetoothDevice = Obbezo.WM.Models.Objects.Infrastructure.BluetoothDevice;

namespace Obbezo.WM.Droid.Dependencies
{
    public class BluetoothHandler : IBluetoothHandler
    {
        #region 

        private CancellationTokenSource _ct { get; set; }
        
        /// <summary>
        /// Keyed by the name passed to Start, which can be only part of the device's real name, and
        /// holding that loop's task. The loop's finally block removes the entry.
        /// </summary>
        public Dictionary<string,Task> ConnectedDevices = new Dictionary<string,Task>();

        /// <summary>
        /// Holds the socket most recently created by any loop, so with several loops running,
        /// Cancel can reach only the latest one.
        /// </summary>
        private BluetoothSocket BthSocket;

        private const int RequestResolveError = 1000;

        private BluetoothAdapter adapter = BluetoothAdapter.DefaultAdapter;

        public BluetoothHandler()
        {
          
        }

        /// <summary>
        /// With the default suppressExceptions, a missing adapter gives an empty list and a
        /// disabled adapter still lists its bonded devices.
        /// </summary>
        public IEnumerable<BluetoothDevice> GetDevices(bool suppressExceptions = true)
        {
            EnsureAdapter(suppressExceptions);
            if(adapter != null)
            {
                return adapter.BondedDevices.Select(c => new BluetoothDevice() { Address = c.Address, BTClass = c.BluetoothClass.DeviceClass.ToString(), Name = c.Name, IsConnected = ConnectedDevices.ContainsKey(c.Name) }).ToList();
            }
            return new List<BluetoothDevice>();
        }

        public void Start(string name)
        {
            if (BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                // A name that is already a key gets an alert and no second loop. If Bluetooth is
                // off, Start does nothing at all.
                if (ConnectedDevices.ContainsKey(name))
                {
                    WeakReferenceMessenger.Default.Send(new MessagingServiceAlert() { Title = "Error", Message = "Bluetooth device '" + name + "'is already connected.", Cancel = "OK" });
                    return;
                }
                ConnectedDevices.Add(name,  Task.Run(async () => {
                    await loop(name);
                }));
                
            }
        }

        private async Task loop(string name)
        {
            Android.Bluetooth.BluetoothDevice device = null;
            BluetoothSocket socket = null;

            // A single token source is shared by the handler so Cancel signals every loop; each
            // loop ends itself through its own linked source.
            if (_ct == null || _ct.IsCancellationRequested)
            {
                // A new source is created when none exists or the old one was cancelled, so Start
                // works again after Cancel.
                _ct = new CancellationTokenSource();
            }
            var ct = CancellationTokenSource.CreateLinkedTokenSource(_ct.Token);
            // On cancellation this closes whatever socket the loop holds at that moment, which
            // aborts a blocking connect or read.
            ct.Token.Register(() => socket?.Close());
            while (!ct.IsCancellationRequested)
            {
                try
                {

                    Thread.Sleep(200);
                    // Passing false makes a missing or disabled adapter throw; the catch below
                    // swallows it and the finally block ends the loop.
                    EnsureAdapter(false);
                    foreach (var oBluetoothDevice in adapter.BondedDevices)
                    {
                        // Case-insensitive substring match, and the first match wins: for example,
                        // "scan" matches "BT-SCANNER 01".
                        if (oBluetoothDevice.Name.ToUpper().IndexOf(name.ToUpper()) >= 0)
                        {
                            device = oBluetoothDevice;
                            break;
                        }
                    }
                    if (device != null)
                    {
                        var uuid = UUID.FromString("00001101-0000-1000-8000-00805f9b34fb");
                        // On API level 10 and above the insecure RFCOMM socket is used; below
                        // that, the secure one.
                        if ((int)Build.VERSION.SdkInt >= 10)
                        {
                            socket = device.CreateInsecureRfcommSocketToServiceRecord(uuid);
                        }
                        else
                        {
                            socket = device.CreateRfcommSocketToServiceRecord(uuid);
                        }
                        BthSocket = socket;
                        if (socket != null)
                        {
                            if (!socket.IsConnected)
                            {
                                await socket.ConnectAsync();
                            }
                            if (socket.IsConnected)
                            {
                                WeakReferenceMessenger.Default.Send(new ScannerAttached(socket.RemoteDevice.Name));
                                var isr = new InputStreamReader(socket.InputStream);
                                var buffer = new BufferedReader(isr);
                                while (!ct.IsCancellationRequested)
                                {
                                    string text = await buffer.ReadLineAsync();

                                    if (text.Length > 0)
                                    {
                                        WeakReferenceMessenger.Default.Send(new BarcodeScanned(text));
                                    }
                                    // After each line, a disconnected or unreadable socket throws,
                                    // so control goes through the catch to the finally block.
                                    Thread.Sleep(200);
                                    if (!socket.IsConnected || !socket.InputStream.CanRead)
                                    {
                                        throw new System.Exception();
                                    }
                                }
                            }
                        }
                    }

                }
                catch
                {

                }
                finally
                {
                    // The entry is removed by the name passed to Start. ScannerDetatched is sent
                    // only when a socket exists and that key was present.
                    if (socket != null)
                    {
                        socket.Close();
                    }
                    // Remove returns false when Cancel has already dropped the entry, which keeps
                    // ScannerDetatched from being sent twice.
                    if (ConnectedDevices.Remove(name) && socket != null)
                    {
                        WeakReferenceMessenger.Default.Send(new ScannerDetatched());
                    }
                    device = null;
                    // Cancelling the linked source ends the outer while, so each Start makes one
                    // connection attempt. If no device matched, the entry is removed without a
                    // ScannerDetatched message because socket is null.
                    ct.Cancel();
                }
            }
        }

        /// <summary>
        /// Re-reads the default adapter while the field is null, and throws only when
        /// suppressExceptions is false.
        /// </summary>
        private void EnsureAdapter(bool suppressExceptions = true)
        {
            if (adapter == null)
            {
                adapter = BluetoothAdapter.DefaultAdapter;
            }
            if (adapter == null)
            {
                if (!suppressExceptions)
                {
                    throw new Models.Classes.ExceptionNoExternalLogging("No Bluetooth adapter found.");
                }
            }
            else
            {
                if (!adapter.IsEnabled && !suppressExceptions)
                {
                    throw new Models.Classes.ExceptionNoExternalLogging("Bluetooth is not turned on.");
                }
            }
        }

        public async Task Cancel()
        {
            if (_ct != null)
            {
                _ct.Cancel();
                // The short delay gives the loops time to react to cancellation before the shared
                // socket is closed here.
                await Task.Delay(100);
                if (BthSocket != null)
                {
                    BthSocket.Close();
                    // Matches the remote device's name, so the entry is removed here only when the
                    // name given to Start equals that name exactly; otherwise the loop's finally
                    // removes it.
                    if (ConnectedDevices.ContainsKey(BthSocket.RemoteDevice.Name))
                    {
                        ConnectedDevices.Remove(BthSocket.RemoteDevice.Name);
                        WeakReferenceMessenger.Default.Send(new ScannerDetatched());
                    }
                }
            }
        }

        #endregion
    }
}
