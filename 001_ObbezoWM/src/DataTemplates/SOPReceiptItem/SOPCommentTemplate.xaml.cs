/*
 * View cell whose layout is declared in its paired XAML file, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.SOPReceiptItem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SOPCommentTemplate : Controls.BaseViewCell
    {
        public SOPCommentTemplate()
        {
            // Builds this cell's child views from that compiled XAML.
            InitializeComponent();
        }
    }
}
