/*
 * Holds one serial's identification number and date, and lets lists filter serials by a
 * case-insensitive substring of that number, treating a null number as empty.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Interfaces;
using System;

namespace Obbezo.WM.Models.Stock
{
    public class StocktakeCountItemSerial : ISearchable<Models.Stock.StocktakeCountItemSerial>
    {
        #region  properties
        public string IdentificationNo { get; set; }
        public DateTime Date { get; set; }

        [JsonIgnore]
        public Func<Models.Stock.StocktakeCountItemSerial, string, bool> SearchFunction
            => (c, filter) => (c.IdentificationNo ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
        #endregion
    }
}
