/*
 * Defines a view cell whose constructor only loads the layout declared in its XAML file.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.PickListItem
{
    public partial class NonTraceablePickListItemViewCell : Controls.BaseViewCell
    {
        public NonTraceablePickListItemViewCell()
        {
            // Builds the child views from the paired XAML; without this call the cell shows
            // nothing.
            InitializeComponent();
        }
    }
}
