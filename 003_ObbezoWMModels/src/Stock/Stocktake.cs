/*
 * Holds one stocktake's header data (its IDs, name, status, warehouse, bin name, stock item and
 * optional date) and supplies a case-insensitive name search that treats a null name as empty.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Interfaces;
using System;

namespace Obbezo.WM.Models.Stock
{
    public class Stocktake : ISearchable<Stocktake>
    {
        public long StocktakeID { get; set; }
        public string Name { get; set; }
        public long StockTakeStatusID { get; set; }
        public long WarehouseID { get; set; }

        public string BinName { get; set; }

        public long StockItemID { get; set; }
        public DateTime? Date { get; set; }

        [JsonIgnore]
        public Func<Models.Stock.Stocktake, string, bool> SearchFunction
            => (c, filter) => (c.Name ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
