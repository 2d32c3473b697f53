/*
 * Code-behind for a XAML view cell whose constructor only loads its compiled markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SerialViewCell : BaseViewCell
    {
        public SerialViewCell()
        {
            InitializeComponent();
        }
    }
}
