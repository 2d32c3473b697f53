/*
 * Defines a list cell whose whole layout comes from its compiled XAML markup.
 */
using Xamarin.Forms.Xaml;
using Obbezo.WM.Models.Classes;
using Xamarin.Forms;

namespace Obbezo.WM.DataTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StandardItemLineViewCell : Controls.BaseViewCell
    {
        public StandardItemLineViewCell ()
        {
            // Builds the child views declared in XAML; without this call the cell stays empty.
            InitializeComponent ();
        }
    }
}
