/*
 * Code-behind for a compiled XAML view cell whose layout comes entirely from its paired markup.
 */
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
// ReSharper disable All
namespace Obbezo.WM.DataTemplates.PackedPickItem
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class NonTraceableWithLabelPickListItemViewCell
    {
        public NonTraceableWithLabelPickListItemViewCell()
        {
            // Builds the controls declared in the XAML; without this call the cell shows nothing.
            InitializeComponent();
        }
    }
}
