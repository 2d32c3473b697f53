/*
 * Code-behind for a compiled XAML view that derives from BaseContentView and only loads its
 * markup.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Obbezo.WM;
using Obbezo.WM.Controls;

namespace Obbezo.WM.DataTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StandardItemLineContentView : BaseContentView
    {
        public StandardItemLineContentView()
        {
            // Builds the controls declared in the paired XAML file; without this call the view
            // shows nothing.
            InitializeComponent();
        }
    }
}
