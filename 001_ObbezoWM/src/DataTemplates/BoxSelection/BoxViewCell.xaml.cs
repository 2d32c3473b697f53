/*
 * Code-behind for a list cell whose layout comes from XAML compiled at build time.
 */
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.BoxSelection
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoxViewCell : BaseViewCell
    {
        public BoxViewCell()
        {
            // Builds the XAML-declared children; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
