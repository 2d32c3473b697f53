/*
 * Code-behind for a list cell whose layout comes from XAML compiled at build time, built on
 * BaseViewCell.
 */
using Obbezo.WM.Controls;
using Xamarin.Forms.Xaml;


namespace Obbezo.WM.DataTemplates.PickListItem
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TraceablePickListItemViewCell : BaseViewCell
    {
        public TraceablePickListItemViewCell()
        {
            // Creates the controls declared in the paired XAML; without this call the cell shows
            // nothing.
            InitializeComponent();
        }
    }
}
