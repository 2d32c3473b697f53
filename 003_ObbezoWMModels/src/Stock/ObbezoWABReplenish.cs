/*
 * Holds one replenishment header for a warehouse under short JSON keys, and offers a search
 * predicate that takes a header and filter text and checks the replenishment reference and
 * description.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using System;
using System.ComponentModel;
namespace Obbezo.WM.Models.Stock
{
    public class ObbezoWABReplenish : ISearchable<ObbezoWABReplenish>
    {
        [JsonProperty("id")]
        public long ObbezoWABReplenishID { get; set; }
        [JsonProperty("wid")]
        public long WarehouseID { get; set; }
        [JsonProperty("ic")]
        public string ReplenishmentRef { get; set; }
        [JsonProperty("cd")]
        public DateTime CreatedDate { get; set; }
        [JsonProperty("des")]
        public string Description { get; set; }
        [JsonProperty("comp")]
        public bool IsComplete { get; set; }
        /// <summary>
        /// Excluded from JSON. Each read builds a new delegate that passes the filter text,
        /// ReplenishmentRef and Description to the shared case-insensitive helper, so a header is
        /// matched on those two fields only.
        /// </summary>
        [JsonIgnore]
        public Func<ObbezoWABReplenish, string, bool> SearchFunction
        {
            get
            {
                return new Func<ObbezoWABReplenish, string, bool>((c, filter) =>
                {
                    return Extensions.ContainedByCaseInsensitive(filter, c.ReplenishmentRef, c.Description);
                });
            }
        }
    }
}
