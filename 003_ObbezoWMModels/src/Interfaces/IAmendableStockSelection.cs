/*
 * Stock quantity record with increase and decrease commands and a flag reporting whether an
 * increase is possible.
 */
using System.Windows.Input;

namespace Obbezo.WM.Models.Interfaces
{
    public interface IAmendableStockSelection : IStockQuantityRecord
    {
        bool CanIncreaseQuantity { get; }
        ICommand IncreaseQuantityCommand { get; }
        ICommand DecreaseQuantityCommand { get; }
    }
}
