/*
 * A XAML-compiled view cell based on BaseViewCell, whose constructor only loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.PackedPickItem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TraceableWithLabelPickListItemViewCell : Obbezo.WM.Controls.BaseViewCell
    {
        public TraceableWithLabelPickListItemViewCell()
        {
            // Builds the XAML-declared content; without this call the cell shows nothing.
            InitializeComponent();
        }
    }
}
