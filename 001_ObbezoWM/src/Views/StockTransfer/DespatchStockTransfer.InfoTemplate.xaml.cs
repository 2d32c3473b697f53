/*
 * Builds a two-line list row for the page: a view cell holding a vertical stack with an
 * accent-coloured medium title over a small detail line, bound to Item1 and Item2 of the row's
 * item.
 */
namespace Obbezo.WM.Views.StockTransfer {
    using Obbezo.WM.Controls;
    using Obbezo.WM.Classses;
    using Obbezo.WM.ViewModels.StockTransfer;
    using Obbezo.WM.Models.Stock;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class DespatchStockTransfer : global::Xamarin.Forms.TabbedPage, global::Obbezo.WM.Classses.IScanHandler {
        /// <summary>
        /// Creates new labels and a new cell on every call, so no view instance is shared between
        /// rows.
        /// </summary>
        private static object LoadDataTemplate() {
            var titleLabel = new global::Xamarin.Forms.Label() {
                FontSize = (double)new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("Medium"),
                HorizontalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand,
                TextColor = global::Xamarin.Forms.Color.Accent,
            };
            // Binds to Item1 of the row's binding context, so items need Item1 and Item2
            // properties, such as a tuple.
            titleLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Item1");

            var detailLabel = new global::Xamarin.Forms.Label() {
                FontSize = (double)new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("Small"),
                HorizontalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand,
            };
            detailLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Item2");

            return new global::Xamarin.Forms.ViewCell() {
                View = new global::Xamarin.Forms.StackLayout() {
                    // The bottom-only padding of 10 leaves a gap between consecutive rows.
                    Padding = new global::Xamarin.Forms.Thickness(0, 0, 0, 10),
                    Orientation = global::Xamarin.Forms.StackOrientation.Vertical,
                    Children =  {
                        titleLabel,
                        detailLabel,
                    },
                },
            };
        }
    }
}
