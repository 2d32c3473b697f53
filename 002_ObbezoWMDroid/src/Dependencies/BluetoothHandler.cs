/*
 * Connects to paired Bluetooth serial devices and passes the text lines they send to the forms
 * code as scanned barcodes. Start runs one background loop per requested name and records its task
 * in ConnectedDevices, which GetDevices reads to flag connected devices. A loop finds a bonded
 * device by name, opens an RFCOMM socket, sends ScannerAttached and relays lines until cancelled
 * or disconnected, then removes its entry. Cancel signals the shared token source to which every
 * loop's own source is linked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using Android.OS;
using FormsToolkit;
using Java.IO;
using Java.Lang;
using Java.Util;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Objects.Infrastructure;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Threading;
using System.Timers;
namespace Obbezo.WM.Droid.Dependencies
{
    public class BluetoothHandler : IBluetoothHandler
    {
        /// <summary>
        /// Holds the socket most recently created by any loop; Cancel closes only this one.
        /// </summary>
        private BluetoothSocket BthSocket;
        private BluetoothAdapter adapter = BluetoothAdapter.DefaultAdapter;
        const int RequestResolveError = 1000;

        private CancellationTokenSource _ct { get; set; }
        /// <summary>
        /// Keyed by the name passed to Start, not by the device's own name; an entry exists while
        /// its loop runs, so a second Start with the same name is refused.
        /// </summary>
        public Dictionary<string, Task> ConnectedDevices = new Dictionary<string, Task>();

        public BluetoothHandler()
        {
        }

        public IEnumerable<Obbezo.WM.Models.Objects.Infrastructure.BluetoothDevice> GetDevices(bool suppressExceptions = true)
        {
            EnsureAdapter(suppressExceptions);

            if (adapter != null)
            {
                // A device counts as connected only when its exact name is a key from Start,
                // though a loop may have matched it by a partial name.
                return adapter.BondedDevices.Select(c => new Obbezo.WM.Models.Objects.Infrastructure.BluetoothDevice()
                {
                    Address = c.Address,
                    BTClass = c.BluetoothClass.DeviceClass.ToString(),
                    Name = c.Name,
                    IsConnected = ConnectedDevices.ContainsKey(c.Name)
                }).ToList();
            }
            else
            {
                return new List<Obbezo.WM.Models.Objects.Infrastructure.BluetoothDevice>();
            }
        }

        public void Start(string name)
        {
            // When Bluetooth is off, Start returns without starting a loop or showing an alert.
            if (BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                if (ConnectedDevices.ContainsKey(name))
                {
                    MessagingService.Current.SendMessage("DisplayAlert",
                    new MessagingServiceAlert
                    {
                        Title = "Error",
                        Message = $"Bluetooth device '{name}'is already connected.",
                        Cancel = "OK"
                    });
                    return;
                }

                // The task is not awaited; the loop reports through messages and removes this
                // entry itself when it ends.
                ConnectedDevices.Add(name, Task.Run(async () =>
                {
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
                _ct = new CancellationTokenSource();
            }
            var ct = CancellationTokenSource.CreateLinkedTokenSource(_ct.Token);
            // The callback closes whichever socket the variable holds at cancellation time, which
            // unblocks a pending ReadLineAsync so the loop can exit.
            ct.Token.Register(() => socket?.Close());
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    System.Threading.Thread.Sleep(200);
                    // A failure on this pass, such as EnsureAdapter throwing for a missing or
                    // disabled adapter, goes to the catch and then the finally.
                    EnsureAdapter(false);
                    foreach (var p in adapter.BondedDevices)
                    {
                        // Case-insensitive substring match where the first bonded device wins: a
                        // name of "scan" matches "BT-SCANNER-01".
                        if (p.Name.ToUpper().IndexOf(name.ToUpper()) >= 0)
                        {
                            device = p;
                            break;
                        }
                    }

                    if (device != null)
                    {
                        UUID uuid = UUID.FromString("00001101-0000-1000-8000-00805f9b34fb"); // Standard SerialPortService ID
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
                                // So now we have a device listed has connected
                                MessagingCenter.Send<object>(socket.RemoteDevice.Name, "ScannerAttached");

                                InputStreamReader sr = new InputStreamReader(socket.InputStream);
                                BufferedReader buffer = new BufferedReader(sr);

                                // and we can read the data until we cancel it
                                while (!ct.IsCancellationRequested)
                                {
                                    // Each line arrives without its terminator; empty lines are
                                    // not forwarded.
                                    var read = await buffer.ReadLineAsync();

                                    string storedString = read;
                                    if (storedString.Length > 0)
                                    {
                                        // just pass it to the main forms code
                                        MessagingService.Current.SendMessage("BarcodeScanned", storedString);
                                    }

                                    System.Threading.Thread.Sleep(200);

                                    // The socket state is checked after each line; throwing here
                                    // routes through the catch to the finally, which closes the
                                    // socket and sends ScannerDetached.
                                    if (!socket.IsConnected || !socket.InputStream.CanRead)
                                    {
                                        //close if no longer connected
                                        throw new System.Exception();
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    continue;
                }
                finally
                {
                    //so we can try to reconnect... hopefully the device is properly disposed of
                    if (socket != null)
                    {
                        socket.Close();
                    }

                    // Removal uses the name passed to Start, which is the key of the Start entry.
                    if (ConnectedDevices.ContainsKey(name))
                    {
                        ConnectedDevices.Remove(name);
                        // ScannerDetached is sent only when a socket was created, so a pass that
                        // never found a device removes its entry silently.
                        if (socket != null)
                        {
                            MessagingCenter.Send<object>(new object(), "ScannerDetached");
                        }
                    }

                    device = null;
                    // Cancelling the linked source ends the outer while after this pass, whether
                    // it connected, found no device or threw; the shared source is not affected.
                    ct.Cancel();
                }
            }
        }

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
                    throw new DontLogWithAppCenterException("No Bluetooth adapter found.");
                }
            }
            else
            {
                if (!adapter.IsEnabled)
                {
                    if (!suppressExceptions)
                    {
                        throw new DontLogWithAppCenterException("Bluetooth is not turned on.");
                    }
                }
            }
        }

        public async Task Cancel()
        {
            // With no loop ever started there is no token source and Cancel does nothing.
            if (_ct != null)
            {
                // Cancelling the shared source cancels every linked loop source, whose callbacks
                // close their sockets; the short delay gives the loops time to leave before the
                // cleanup below.
                _ct.Cancel();
                await Task.Delay(100);

                if (BthSocket != null)
                {
                    BthSocket.Close();
                    // This removal keys by the remote device's full name, so it matches the Start
                    // key only when Start was given that exact name; otherwise the loop's finally
                    // removes the entry.
                    if (ConnectedDevices.ContainsKey(BthSocket.RemoteDevice.Name))
                    {
                        ConnectedDevices.Remove(BthSocket.RemoteDevice.Name);
                        MessagingCenter.Send<object>(new object(), "ScannerDetached");
                    }
                }
            }
        }
    }
}
