/*
 * Plain holder for a Bluetooth device's name, class, address and connection flag.
 */
namespace Obbezo.WM.Models.Objects.Infrastructure
{
    public class BluetoothDevice
    {
        public string Name { get; set; }
        public string BTClass { get; set; }
        public string Address { get; set; }
        public bool IsConnected { get; set; }
    }
}
