/*
 * Describes one bin within a stocktake: its bin item, its counting status and whether the expected
 * quantity is shown. A case-insensitive substring search over the bin name lets lists filter bins.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Interfaces;
using System;

namespace Obbezo.WM.Models.Stock
{
    public class StocktakeBin : ISearchable<StocktakeBin>
    {
        public long StocktakeID { get; set; }
        public string Name { get; set; }
        public bool ShowExpectedQuantity { get; set; } = false;
        public StocktakeBinStatus Status { get; set; } = StocktakeBinStatus.ToDo;

        public BinItem BinItem { get; set; }

        /// <summary>
        /// Because the aliases share numeric values, a status of 1 equals Processed, Checked and
        /// Complete alike.
        /// </summary>
        public enum StocktakeBinStatus
        {
            ToDo = 0,
            Processed = 1,
            RequiresChecking = 2,
            // the code's names for the server's values: a recorded (counted) bin, and one still to count
            Checked = Processed,
            Complete = Processed,
            Open = ToDo
        }

        [JsonIgnore]
        public Func<Models.Stock.StocktakeBin, string, bool> SearchFunction
            => (item, filter) => (item.Name ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
