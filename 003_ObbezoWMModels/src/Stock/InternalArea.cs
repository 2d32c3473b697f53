using PropertyChanged;
#if MAUI
using NotifyPropertyChanged = CommunityToolkit.Mvvm.ComponentModel.ObservableObject;
#endif

namespace Obbezo.WM.Models.Stock
{
    [AddINotifyPropertyChangedInterface]
    public class InternalArea
    {
        public long InternalAreaID { get; set; }
        public bool IsDefault { get; set; }
        public bool IsJCDefault { get; set; }

        public string Name { get; set; }
    }
}
