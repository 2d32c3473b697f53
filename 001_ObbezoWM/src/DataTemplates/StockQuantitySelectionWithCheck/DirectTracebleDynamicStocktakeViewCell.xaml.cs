/*
 * Code-behind for a list cell whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.StockQuantitySelectionWithCheck {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DirectTracebleDynamicStocktakeViewCell : Controls.BaseViewCell {

      public DirectTracebleDynamicStocktakeViewCell() {
        // Builds the XAML-defined controls; they are not available before this call.
        InitializeComponent();
      }
      
    }
}
