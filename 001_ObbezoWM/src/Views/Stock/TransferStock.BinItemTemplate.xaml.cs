/*
 * Builds a list-item template in which each cell shows a bin's name and priority side by side,
 * with its stock quantity and maximum level stacked beneath. Each label binds by property name to
 * the item the cell displays.
 */
using Obbezo.WM.Classses;
using Xamarin.Forms;

namespace Obbezo.WM.Views.Stock
{
    public partial class TransferStock : ContentPage, IScanHandler, IShippingContainer, IWeighingScaleHandler
    {
        /// <summary>
        /// Expression-bodied, so every read of this property creates a new template; the factory
        /// lambda then runs once per cell, giving each cell its own controls.
        /// </summary>
        private static DataTemplate BinItemTemplate => new DataTemplate(() =>
        {
            var binGrid = new Grid();
            // The name column takes whatever width is left after the fixed 150-unit priority
            // column.
            binGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            binGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150) });

            var nameLabel = new Label
            {
                TextColor = Color.Accent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            binGrid.Children.Add(nameLabel);

            var priorityLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            // The priority sits in the fixed right column, so long names wrap or clip in column 0
            // rather than pushing it.
            priorityLabel.SetBinding(Label.TextProperty, "BinPriorityName");
            Grid.SetRow(priorityLabel, 0);
            Grid.SetColumn(priorityLabel, 1);
            binGrid.Children.Add(priorityLabel);

            var levelsStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            var inStockLabel = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // The format prints up to five decimals and drops trailing zeros, so 12.50 shows "In
            // Stock: 12.5" and 3 shows "In Stock: 3".
            inStockLabel.SetBinding(Label.TextProperty, "QuantityInStock", stringFormat: "In Stock: {0:0.#####}");
            levelsStack.Children.Add(inStockLabel);

            var maximumLabel = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // Uses the same format, so 40.000 shows "Maximum: 40".
            maximumLabel.SetBinding(Label.TextProperty, "MaxLevel", stringFormat: "Maximum: {0:0.#####}");
            levelsStack.Children.Add(maximumLabel);

            var rootStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(5)
            };
            // Children are added in order, so the name row sits above the stock levels.
            rootStack.Children.Add(binGrid);
            rootStack.Children.Add(levelsStack);

            return new ViewCell { View = rootStack };
        });
    }
}
