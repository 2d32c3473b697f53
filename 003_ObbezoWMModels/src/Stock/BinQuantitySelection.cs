using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
#if MAUI
using NotifyPropertyChanged = CommunityToolkit.Mvvm.ComponentModel.ObservableObject;
#endif

namespace Obbezo.WM.Models.Stock
{
    public class BinQuantitySelection : BinItemSelection
    {
        public BinQuantitySelection(StockItem oStockitem, BinItem oBinItem, IEnumerable<TraceableItem> serials) 
            : base(oStockitem, oBinItem, serials)
        {
        }

        public BinQuantitySelection(StockItem oStockitem, BinItem oBinItem)
            : base(oStockitem, oBinItem)
        {
        }

        public override bool IsAllocationOrFreeStockQuantity => false;

    }
}
