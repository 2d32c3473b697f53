using Obbezo.WM.ViewModels.Stock;
using Xamarin.Forms;
using Obbezo.WM.Classses;

namespace Obbezo.WM.Views.Stock
{
    public partial class StockItemEnquiry : TabbedPage, IScanHandler
    {
        /// <summary>
        /// Builds a detail row: the caption above its value.
        /// </summary>
        private static DataTemplate CreateInfoItemTemplate()
        {
            // The factory runs once per cell, so each row gets its own labels and layout rather
            // than sharing instances.
            return new DataTemplate(() =>
            {
                Label captionLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = Color.Accent
                };
                // Binds by name to the item's Item1 property, so each item must expose Item1 (such
                // as a Tuple) or the caption stays empty.
                captionLabel.SetBinding(Label.TextProperty, "Item1");

                Label valueLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                // Item2 supplies the value text; as with Item1, a misspelt name here leaves the
                // label blank without an error.
                valueLabel.SetBinding(Label.TextProperty, "Item2");

                StackLayout layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(0, 0, 0, 10)
                };
                // Caption is added first so it renders above the value in the vertical stack.
                layout.Children.Add(captionLabel);
                layout.Children.Add(valueLabel);

                return new ViewCell { View = layout };
            });
        }

        /// <summary>
        /// Binds a property of a locations tab control to the hide-empty-bins setting.
        /// </summary>
        private static void BindHideBinsWithZeroStock(BindableObject target, BindableProperty property)
        {
            // The path is relative to the target's BindingContext, which must be a
            // StockItemLocationsVM for this name to resolve.
            target.SetBinding(property, nameof(StockItemLocationsVM.HideBinsWithZeroStock));
        }

        /// <summary>
        /// Binds a command property of a locations tab control to the add bin command.
        /// </summary>
        private static void BindAddNewBinCommand(BindableObject target, BindableProperty property)
        {
            target.SetBinding(property, nameof(StockItemLocationsVM.AddNewBinCommand));
        }
    }
}
