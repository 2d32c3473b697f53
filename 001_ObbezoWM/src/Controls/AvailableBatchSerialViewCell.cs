/*
 * A list cell built on BaseViewCell, with its layout defined in XAML that is compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Converters;

namespace Obbezo.WM.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AvailableBatchSerialViewCell : BaseViewCell
    {
        public AvailableBatchSerialViewCell()
        {
            // Builds the cell's layout from the XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
