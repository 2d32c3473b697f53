using CommunityToolkit.Mvvm.ComponentModel;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Stock;
#if MAUI
using NotifyPropertyChanged = CommunityToolkit.Mvvm.ComponentModel.ObservableObject;
#endif

namespace Obbezo.WM.Models.Stock
{
    public class FreeTextItemSelection : BinItemSelection
    {
        string ItemTitle;
        string ItemSubText;

        public FreeTextItemSelection(string itemTitle, string itemSubText, decimal quantity, long foreignID)
            : base(null, null)
        {
            ItemTitle = itemTitle;
            ItemSubText = itemSubText;
            QuantitySelected = quantity;
            ForeignID = foreignID;
        }

        public override string ItemCode => ItemTitle;

        public override string ItemName => ItemSubText;

        long _ForeignID;
        public long ForeignID
        {
            get => _ForeignID;
            set
            {
                if (_ForeignID == value) return;
                _ForeignID = value;
                OnPropertyChanged(nameof(ForeignID));
            }
        }

    }
}
