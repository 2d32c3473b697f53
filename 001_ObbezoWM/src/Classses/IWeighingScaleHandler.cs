using System.Threading.Tasks;

namespace Obbezo.WM.Classses
{
    /// <summary>
    /// HandleWeight is used by the ScannerHelper to get and handle the scanned Weight of the WeighingScale.
    /// </summary>
    public interface IWeighingScaleHandler
    {
        /// <summary>
        /// Handel the weight.
        /// </summary>
        /// <param name="Quantity">The weight.</param>
        /// <returns>A void.</returns>
        Task HandleWeight(decimal Quantity);
    }
}
