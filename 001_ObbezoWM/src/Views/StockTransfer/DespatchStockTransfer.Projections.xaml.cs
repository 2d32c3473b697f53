/*
 * Nested helpers inside the despatch stock-transfer page that read a pick-list item's requested
 * quantity, paired with a presence flag, or return the item as a plain object.
 */
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.Views.StockTransfer
{
    public partial class DespatchStockTransfer : TabbedPage, IScanHandler
    {
        private sealed class PickListItemProjections
        {
            private static (decimal Quantity, bool HasItem) GetQuantityRequested(PickListItem item)
            {
                if (item != null)
                    return (item.QuantityRequested, true);

                // A null item yields quantity 0 with HasItem false, so callers must check the flag
                // to tell a missing item from a zero request.
                return default((decimal, bool));
            }

            private static object AsObject(PickListItem item)
            {
                return item;
            }
        }
    }
}
