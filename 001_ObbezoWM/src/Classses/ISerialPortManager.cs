/*
 * Contract for one awaitable operation that refreshes the USB serial connection.
 */
using System.Threading.Tasks;

namespace Obbezo.WM.Classses
{
    public interface ISerialPortManager 
    {
        Task RefreshUSBSerialConnection();
    }
}
