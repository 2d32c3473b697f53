/*
 * View cell whose layout is declared in its paired XAML file, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.StockAttributes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockAttributeViewCell : Controls.BaseViewCell
    {
        public StockAttributeViewCell()
        {
            // Builds this cell's child views from that compiled XAML.
            InitializeComponent();
        }
    }
}
