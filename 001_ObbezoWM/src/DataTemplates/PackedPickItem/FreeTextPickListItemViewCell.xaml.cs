/*
 * Code-behind for a view cell whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.PackedPickItem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FreeTextPickListItemViewCell : Controls.BaseViewCell
    {
        public FreeTextPickListItemViewCell()
        {
            // Loads the paired XAML layout into this cell.
            this.InitializeComponent();
        }
    }
}
