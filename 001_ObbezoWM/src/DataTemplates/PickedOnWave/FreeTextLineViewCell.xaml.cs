/*
 * A view cell derived from BaseViewCell, whose layout comes from XAML compiled at build time.
 */
using Obbezo.WM.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.PickedOnWave
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FreeTextLineViewCell : BaseViewCell
    {
        public FreeTextLineViewCell()
        {
            // Creates the XAML-declared views; they do not exist before this call.
            InitializeComponent();
        }
    }
}
