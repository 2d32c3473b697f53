/*
 * Builds, in code, the layout of one order-line cell: a header label bound to DocumentNo above
 * five caption/value rows, each bound to a property of the cell's binding context.
 * CreateOrderLineCell composes the cell and calls CreateDetailRow once per row. Neither method
 * keeps state, so each call yields a new, independent cell.
 */
using FFImageLoading.Forms;
using Plugin.Badge;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.Views.Stock
{
    public partial class StockItemEnquiry : TabbedPage, IScanHandler
    {
        public StockItemEnquiry ()
        {
            // Loads the XAML half of this partial class; elements named in that markup stay null
            // until it runs.
            InitializeComponent ();
        }

        private static ViewCell CreateOrderLineCell()
        {
            var documentNoLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.Accent,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Binding paths are strings resolved against the cell's BindingContext at run time, so
            // a misspelt name shows an empty label rather than failing to compile.
            documentNoLabel.SetBinding(Label.TextProperty, "DocumentNo");

            var content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 0, 0, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = { documentNoLabel }
                    },
                    CreateDetailRow("Document Date:", "DocumentDate", "{0:dd/MM/yyyy}"),
                    CreateDetailRow("Supplier Name:", "SupplierAccountName"),
                    CreateDetailRow("Supplier Document No:", "SupplierDocumentNo"),
                    CreateDetailRow("Order Quantity:", "LineQuantity", "{0:0.00000}"),
                    CreateDetailRow("Outstanding Quantity:", "OutstandingQuantity", "{0:0.00000}")
                }
            };

            return new ViewCell { View = content };
        }

        private static StackLayout CreateDetailRow(string caption, string path, string stringFormat = null)
        {
            double smallFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            var captionLabel = new Label
            {
                Text = caption,
                FontSize = smallFontSize,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };

            var valueLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = smallFontSize,
                HorizontalOptions = LayoutOptions.End
            };
            // With stringFormat left null, the bound value is shown through its default string
            // conversion.
            valueLabel.SetBinding(Label.TextProperty, path, stringFormat: stringFormat);

            // Caption starts and expands while the value sits at the end, so each value is
            // right-aligned opposite its caption.
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { captionLabel, valueLabel }
            };
        }
    }
}
