using Obbezo.WM.ViewModels.Stock;
using ZXing.Mobile;
using Obbezo.WM.Helpers;
using Obbezo.WM.Classses;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Autofac;

namespace Obbezo.WM.Views.Stock
{
    public partial class PickItem: Obbezo.WM.Controls.ViewPage<PickItemVM>, IScanHandler, IWeighingScaleHandler
    {
        /// <summary>
        /// Builds the page from its XAML at runtime, then binds named elements to fields; the field
        /// lookups must follow loading because the names exist only afterwards.
        /// </summary>
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(PickItem));
            // FindByName returns null when no element carries this name, leaving the field unset.
            stockQuantityEntry = this.FindByName<global::Obbezo.WM.Controls.StockQuantityEntry>("stockQuantityEntry");
            SerialsView = this.FindByName<global::Xamarin.Forms.StackLayout>("SerialsView");
        }
    }
}
