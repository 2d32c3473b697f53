using System.Threading.Tasks;

namespace Obbezo.WM.Classses
{
    /// <summary>
    /// HandleWeightRaw is used by the ScannerHelper to get and handle the scanned Raw data of the WeighingScale.
    /// </summary>
    public interface IWeighingScaleRawDataHandler
    {
        /// <summary>
        /// Handels the weight raw data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>A void.</returns>
        Task HandleWeightRawData(string data);
    }
}
