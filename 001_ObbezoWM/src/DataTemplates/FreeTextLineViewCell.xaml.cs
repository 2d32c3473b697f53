/*
 * Code-behind for a XAML-defined cell whose markup is compiled at build time.
 */
namespace Obbezo.WM.DataTemplates {
    using Obbezo.WM.Controls;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FreeTextLineViewCell : BaseViewCell {

        public FreeTextLineViewCell() {
            // Creates the controls declared in the paired XAML markup.
            this.InitializeComponent();
        }
    }
}
