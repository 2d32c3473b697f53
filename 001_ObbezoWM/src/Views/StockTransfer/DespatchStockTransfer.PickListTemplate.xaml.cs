/*
 * Builds the row template for a pick list: each row shows the item code and bin name on a top
 * line, and the item name and requested quantity beneath. The bindings resolve against each row's
 * own list item.
 */
using Obbezo.WM.Classses;
using Obbezo.WM.ViewModels.StockTransfer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.StockTransfer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DespatchStockTransfer : TabbedPage, IScanHandler
    {
        /// <summary>
        /// The factory lambda runs once for each cell the list creates, so every row gets its own
        /// labels and none are shared between rows.
        /// </summary>
        private static DataTemplate CreatePickListItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // StartAndExpand lets the code label take the spare width, which pushes the bin
                // label to the right edge of the header row.
                var itemCodeLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.Accent
                };
                itemCodeLabel.SetBinding(Label.TextProperty, "StockItem.ItemCode");

                var binLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    TextColor = Color.Accent,
                    HorizontalOptions = LayoutOptions.End
                };
                binLabel.SetBinding(Label.TextProperty, "BinItem.Name");

                var headerLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { itemCodeLabel, binLabel }
                };

                var itemNameLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                itemNameLabel.SetBinding(Label.TextProperty, "StockItem.ItemName");

                var quantityLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.End
                };
                // The format shows at most five decimal places and drops trailing zeros: 2.50
                // shows as "2.5", 3 as "3", and 1.234567 as "1.23457".
                quantityLabel.SetBinding(Label.TextProperty, "QuantityRequested", stringFormat: "{0:0.#####}");

                var detailLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { itemNameLabel, quantityLabel }
                };

                // Stacks the header line above the detail line so each row has two lines.
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Children = { headerLayout, detailLayout }
                };

                return new ViewCell { View = layout };
            });
        }
    }
}
