/*
 * Code-behind for a pick-list view cell whose layout lives in build-compiled XAML.
 */
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.PickListItem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TraceableWithLabelPickListItemViewCell : BaseViewCell
    {
        public TraceableWithLabelPickListItemViewCell()
        {
            // Builds the controls declared in the paired XAML; without this call the cell shows
            // nothing.
            InitializeComponent();
        }
    }
}
