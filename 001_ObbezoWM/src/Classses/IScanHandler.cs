using System.Threading.Tasks;
using Obbezo.WM.Models.Infrastructure;

namespace Obbezo.WM.Classses
{
    /// <summary>
    /// HandleScan is used by the ScannerHelper to get and handle the scanned Barcode.
    /// </summary>
    public interface IScanHandler
    {
        /// <summary>
        /// Handels the scanned barcode.
        /// </summary>
        /// <param name="barcode">The scanned barcode.</param>
        /// <returns>A void.</returns>
        Task HandleScan(Barcode barcode);
    }
}
