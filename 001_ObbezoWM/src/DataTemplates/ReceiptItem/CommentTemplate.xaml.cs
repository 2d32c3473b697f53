/*
 * Code-behind for a compiled-XAML cell deriving from BaseViewCell; it only loads its markup.
 */
using Obbezo.WM.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.ReceiptItem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentTemplate : BaseViewCell
    {
        public CommentTemplate()
        {
            // Builds the cell's controls from its XAML; without this call the cell shows nothing.
            InitializeComponent();
        }
    }
}
