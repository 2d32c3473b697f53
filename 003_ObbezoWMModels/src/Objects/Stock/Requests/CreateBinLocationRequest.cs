/*
 * Request to create a bin location for a stock item in a warehouse, with a despatch-bin flag and
 * an allocation priority.
 */
using Obbezo.WM.Models.Classes.Enums;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    public class CreateBinLocationRequest
    {
        public long WarehouseID { get; set; }
        public long StockItemID { get; set; }
        public string BinName { get; set; }
        public bool DespatchBin { get; set; }
        /// <summary>
        /// Has no storage of its own: it casts to and from Priority, so setting either one changes
        /// both, and an int the enum does not define still casts without error.
        /// </summary>
        public BinAllocationPriority BinAllocationPriority { get => (BinAllocationPriority)Priority;
            set { Priority = (int)value; } }
        public int Priority { get; set; } = 9;
    }
}
