/*
 * A list cell whose layout is declared in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.ReceiptItem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NonTraceableTemplate : BaseViewCell
    {
        public NonTraceableTemplate()
        {
            // Builds the XAML-declared layout; without it the cell shows no content.
            InitializeComponent();
        }
    }
}
