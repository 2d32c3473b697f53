/*
 * Describes a kit to build: its finished item with code, bin, batch or serial, reference and
 * quantity, plus date required and warehouse. It also holds two calculated values, whether
 * components need picking and the quantity free. Picking is set only by the constructor that takes
 * component bin names. SearchFunction matches a filter against five text fields, treating null
 * fields as empty.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Interfaces;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obbezo.WM.Models.Kitting
{
    public class Kit : ISearchable<Kit>
    {
        #region Constructors

        /// <summary>
        /// Leaves Picking false and every other member at its default.
        /// </summary>
        public Kit() { }

        #region Calculated Fields

        /// <summary>
        /// Picking is true if at least one bin name passes PickingTools.IsAPickBin; an empty
        /// sequence gives false. kitLineBins itself must be non-null because Any enumerates it.
        /// </summary>
        public Kit(IEnumerable<string> kitLineBins)
        {
            //determines if the Kit Requires Picking
            Picking = kitLineBins.Any(Classes.PickingTools.IsAPickBin);
        }

        #endregion
        #endregion
        public long KitID { get; set; }

        public long FinishedItemID { get; set; }

        public string FinishedItemName { get; set; }

        public string FinishedItemCode { get; set; }

        public string FinishedItemBin { get; set; }

        public string FinishedItemBatchSerial { get; set; }

        public string KitReference { get; set; }

        public decimal FinishedItemQuantity { get; set; }

        public DateTime? DateRequired { get; set; }

        public long? WarehouseID { get; set; }

        public string WarehouseName { get; set; }
        #region Calculated Fields

        public bool Picking { get; set; }

        public decimal QuantityFree { get; set; }
        #endregion


        /// <summary>
        /// Null fields are swapped for "" so they just fail to match instead of throwing. For
        /// example, filter "a12" matches a kit whose FinishedItemBin is "A12-3" even when its name
        /// is null.
        /// </summary>
        [JsonIgnore]
        public Func<Kit, string, bool> SearchFunction => (c, filter) =>
            (c.FinishedItemName ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
            || (c.KitReference ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
            || (c.FinishedItemBatchSerial ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
            || (c.FinishedItemCode ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0
            || (c.FinishedItemBin ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0;
    }

}
