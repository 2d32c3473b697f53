/*
 * Code-behind for a view cell built on BaseViewCell, whose layout comes from the paired XAML
 * compiled at build time.
 */
using Obbezo.WM.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.ReceiptItem
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class FreeTextTemplate : BaseViewCell
    {
        
        public FreeTextTemplate ()
        {
            // Builds the layout from the XAML, so named elements are only usable after this call.
            InitializeComponent ();
        }
    }
}
