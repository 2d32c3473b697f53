/*
 * Code-behind for a Xamarin.Forms view cell whose layout is defined in XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Badge.Abstractions;
using FormsToolkit;
using Obbezo.WM.Models.Classes;

namespace Obbezo.WM.DataTemplates.StockMovement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NonTracebleStockQuantityViewCell : Controls.BaseViewCell
    {
        public NonTracebleStockQuantityViewCell()
        {
            // Builds the cell's controls from the XAML; named elements declared there stay null
            // until this call runs.
            InitializeComponent();
        }
    }
}
