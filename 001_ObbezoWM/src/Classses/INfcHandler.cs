using System.Threading.Tasks;

namespace Obbezo.WM.Classses
{
    /// <summary>
    /// HandleNfc is used by the Nfc interface to get and handle the scanned Nfc Tag.
    /// </summary>
    public interface INfcHandler
    {
        /// <summary>
        /// Handels the scanned NFC message.
        /// </summary>
        /// <returns>A void.</returns>
        Task HandleNfc(string data);
    }
}
