/*
 * Pairs a write-only StockItem with a readable StockItemID, so the object exposes only the ID and
 * accepts the loaded item.
 */
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Interfaces
{
    public interface IStockHydration
    {
        StockItem StockItem { set; }
        long StockItemID { get; }
    }
}
