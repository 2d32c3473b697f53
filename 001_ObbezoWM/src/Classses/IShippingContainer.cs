using System.Threading.Tasks;

namespace Obbezo.WM.Classses
{
    /// <summary>
    /// HandleShippingContainer is used by the ScannerHelper to handle the Shipping Container.
    /// </summary>
    public interface IShippingContainer
    {
        /// <summary>
        /// Handles the shipping container.
        /// </summary>
        /// <returns>A task.</returns>
        Task HandleShippingContainer();

        /// <summary>
        /// Gets or sets a value indicating whether to show the shipping container icon.
        /// </summary>
        /// <value>
        /// <c>true</c> if [show shipping container icon]; otherwise, <c>false</c>.
        /// </value>
        bool ShowShippingContainerIcon { get; set; }
    }
}
