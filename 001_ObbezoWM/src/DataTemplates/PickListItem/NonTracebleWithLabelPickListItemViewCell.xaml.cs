/*
 * Code-behind for a BaseViewCell subclass whose layout is declared in XAML.
 */
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.PickListItem
{
    public partial class NonTraceableWithLabelPickListItemViewCell : BaseViewCell
    {
        public NonTraceableWithLabelPickListItemViewCell ()
        {
            // Builds the layout declared in XAML for this cell.
            this.InitializeComponent ();
        }
    }
}
