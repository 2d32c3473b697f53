/*
 * Plain data holder for one preallocation, with no logic: quantities, target, required date,
 * document, customer, and bin-and-stock selections held in an observable collection that raises
 * change events for bound lists.
 */
using System;
using System.Collections.ObjectModel;

namespace Obbezo.WM.Models.Stock
{
    public class Preallocation
    {
        public long PreallocationID { get; set; }
        public decimal Quantity { get; set; }
        public string TargetType { get; set; }
        public string TargetDescription { get; set; }
        public decimal AllocatedQuantity { get; set; }
        public DateTime? DateRequired { get; set; }
        public string OutDocumentNo { get; set; }
        public string Customer { get; set; }
        public ObservableCollection<BinItemSelection> BinItemSelections { get; set; }
    }
}
