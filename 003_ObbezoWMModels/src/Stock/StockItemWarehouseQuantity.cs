/*
 * Pairs a stock item with its warehouse quantity so the pair can be filtered in searchable lists,
 * where the filter text matches the item code or name regardless of case.
 */
using Newtonsoft.Json;
using PropertyChanged;
using Obbezo.WM.Models.Interfaces;
using System;

namespace Obbezo.WM.Models.Stock
{
    public class StockItemWarehouseQuantity : ISearchable<StockItemWarehouseQuantity>
    {
        public StockItemWarehouseQuantity()
        {
        }

        public StockItemWarehouseQuantity(StockItem stockItem, WarehouseItemQuantity warehouseItemQuantity)
        {
            StockItem = stockItem;
            // Passing null gets a new empty quantity, so this constructor never leaves
            // WarehouseItemQuantity null, unlike the parameterless one.
            if (warehouseItemQuantity == null)
            {
                WarehouseItemQuantity = new WarehouseItemQuantity();
            }
            else
            {
                WarehouseItemQuantity = warehouseItemQuantity;
            }
        }

        [JsonIgnore]
        public Func<StockItemWarehouseQuantity, string, bool> SearchFunction
        {
            get
            {
                return (StockItemWarehouseQuantity item, string filter) =>
                {
                    // If StockItem is null, the lifted comparison null >= 0 is false and the row
                    // does not match. For example, the filter "bolt" matches the name "Hex Bolt"
                    // at index 4.
                    return item.StockItem?.ItemCode.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
                        || item.StockItem?.ItemName.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
                };
            }
        }

        public StockItem StockItem { get; set; }
        public WarehouseItemQuantity WarehouseItemQuantity { get; set; }
    }
}
