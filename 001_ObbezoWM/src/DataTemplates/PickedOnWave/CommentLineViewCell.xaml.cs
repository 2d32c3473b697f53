/*
 * Code-behind whose visual content is defined entirely in its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.PickedOnWave
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentLineViewCell
    {
        public CommentLineViewCell()
        {
            // Builds the elements declared in the XAML; without this call none of them are
            // created.
            InitializeComponent();
        }
    }
}
