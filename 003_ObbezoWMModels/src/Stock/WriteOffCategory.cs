/*
 * Names a write-off category, flags the default, and through the attribute raises property-change
 * notifications.
 */
using PropertyChanged;

namespace Obbezo.WM.Models.Stock
{
    [AddINotifyPropertyChangedInterface]
    public class WriteOffCategory
    {
        public long WriteOffCategoryID { get; set; }
        public bool IsDefault { get; set; }
        public string Name { get; set; }
    }
}
