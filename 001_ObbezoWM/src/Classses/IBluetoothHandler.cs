using System.Collections.Generic;
using System.Threading.Tasks;
using Obbezo.WM.Models.Objects.Infrastructure;

namespace Obbezo.WM.Classses
{
    /// <summary>
    /// Contract for a Bluetooth scanner connection; the paired scanner is tied to the display name,
    /// so changing the name passed to Start switches which pairing is reused.
    /// </summary>
    public interface IBluetoothHandler
    {
        /// <summary>
        /// Starts the scanner with the given display name.
        /// Using the same display name means the scanner will
        /// re-use his paired scanner.
        /// That means that setting the displayname back to what
        /// it used to be will enable the scanner again.
        /// </summary>
        /// <param name="name">The display name</param>
        void Start(string name);

        /// <summary>
        /// Cancels the connection with the currently connected
        /// scanner.
        /// </summary>
        Task Cancel();

        /// <summary>
        /// Gets an IEnumerable with all devices who the scanner
        /// will try to connect to.
        /// </summary>
        /// <param name="suppressExceptions">Determines if exceptions will be suppressed</param>
        /// <returns>An IEnumerable with <see cref="BluetoothDevice"/>> objects.</returns>
        IEnumerable<BluetoothDevice> GetDevices(bool suppressExceptions = true);
    }
}
