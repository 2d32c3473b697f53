/*
 * Code-behind for a list cell whose layout is defined in its paired XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates.SOPReceiptItem
{
    public partial class SOPFreeTextTemplate : BaseViewCell
    {
        public SOPFreeTextTemplate ()
        {
            // Builds the view from that XAML; named elements are unset before this call.
            InitializeComponent ();
        }
    }
}
