/*
 * Code-behind for a compiled-XAML view cell built on BaseViewCell; its constructor only loads the
 * cell's XAML layout.
 */
using Autofac;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.StockMovement
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TracebleStockQuantityViewCell : BaseViewCell
    {
        public TracebleStockQuantityViewCell()
        {
            // Creates the controls declared in the paired XAML file.
            InitializeComponent();
        }
    }
}
