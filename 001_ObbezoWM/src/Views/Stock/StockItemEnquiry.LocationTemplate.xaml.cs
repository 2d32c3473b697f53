/*
 * Builds, in code, the row template for the stock item's location list: a cell with its own name
 * scope, three long-press menu actions and a four-row grid showing the location name, free stock,
 * allocated quantity and bin priority. Row labels bind to the row's item. Menu commands and the
 * priority row's visibility bind through the BindingContext of the page element named "Locations",
 * so they reach the list's view model rather than the row. Each call returns a new cell with new
 * controls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Obbezo.WM.Views.Stock
{
    public partial class StockItemEnquiry
    {
        internal object LoadDataTemplate()
        {
            var locationViewCell = new ViewCell { StyleId = "LocationViewCell" };
            // The cell gets a name scope separate from the page's, and the cell and its menu items
            // are registered in it under the same names as their StyleIds.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(locationViewCell, nameScope);
            nameScope.RegisterName("LocationViewCell", locationViewCell);

            var viewTraceableItemsMenuItem = new MenuItem { StyleId = "MenuItemViewTraceableItems" };
            nameScope.RegisterName("MenuItemViewTraceableItems", viewTraceableItemsMenuItem);
            var changeBinMenuItem = new MenuItem { StyleId = "MenuItemChangeBin" };
            nameScope.RegisterName("MenuItemChangeBin", changeBinMenuItem);
            var cancelMenuItem = new MenuItem { StyleId = "MenuItemCancel" };
            nameScope.RegisterName("MenuItemCancel", cancelMenuItem);

            // The handler is attached to each new cell and runs whenever that cell is given a row
            // item.
            locationViewCell.BindingContextChanged += LocationViewCell_BindingContextChanged;

            // The lookup runs on every call, and the result becomes the explicit source of the
            // command and visibility bindings below.
            var locations = this.FindByName<Element>("Locations");

            // The command path starts at the list element's BindingContext, so the command comes
            // from the list's context and not from the row item.
            viewTraceableItemsMenuItem.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.ViewTraceableItemsCommand", source: locations));
            // Binding "." with no source resolves to the cell's own BindingContext, so the command
            // receives the row item it was invoked on.
            viewTraceableItemsMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            viewTraceableItemsMenuItem.Text = "View Batch/Serials";
            locationViewCell.ContextActions.Add(viewTraceableItemsMenuItem);

            changeBinMenuItem.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.ChangeBinCommand", source: locations));
            changeBinMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            changeBinMenuItem.Text = "Change Bin Priority";
            locationViewCell.ContextActions.Add(changeBinMenuItem);

            // This action has no command or parameter bound, unlike the other two.
            cancelMenuItem.Text = "Cancel";
            locationViewCell.ContextActions.Add(cancelMenuItem);

            // Row 0 is a fixed 25 units for the name, and rows 1 to 3 size to their content.
            // Column 0 takes the remaining width and column 1 fits the numeric values.
            var grid = new Grid { Margin = new Thickness(0, 10) };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var nameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Accent
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            // The name spans both columns, so it can use the full row width.
            Grid.SetColumnSpan(nameLabel, 2);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            grid.Children.Add(nameLabel);

            var freeStockCaptionLabel = new Label
            {
                Text = "Free Stock:",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.LightGray
            };
            Grid.SetRow(freeStockCaptionLabel, 1);
            Grid.SetColumn(freeStockCaptionLabel, 0);
            grid.Children.Add(freeStockCaptionLabel);

            var currentQuantityLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.LightGray
            };
            Grid.SetRow(currentQuantityLabel, 1);
            Grid.SetColumn(currentQuantityLabel, 1);
            // The format always shows five decimal places, so 12.5 displays as "12.50000".
            currentQuantityLabel.SetBinding(Label.TextProperty, new Binding("CurrentQuantity", stringFormat: "{0:0.00000}"));
            grid.Children.Add(currentQuantityLabel);

            var allocatedCaptionLabel = new Label
            {
                Text = "Allocated:",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.LightGray
            };
            Grid.SetRow(allocatedCaptionLabel, 2);
            Grid.SetColumn(allocatedCaptionLabel, 0);
            grid.Children.Add(allocatedCaptionLabel);

            var allocatedQuantityLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.LightGray
            };
            Grid.SetRow(allocatedQuantityLabel, 2);
            Grid.SetColumn(allocatedQuantityLabel, 1);
            // Uses the same five-decimal format as free stock, so the two values line up in column
            // 1.
            allocatedQuantityLabel.SetBinding(Label.TextProperty, new Binding("AllocatedQuantity", stringFormat: "{0:0.00000}"));
            grid.Children.Add(allocatedQuantityLabel);

            var priorityStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(priorityStack, 3);
            Grid.SetColumn(priorityStack, 0);
            Grid.SetColumnSpan(priorityStack, 2);
            // The whole priority row is shown only when the list's context reports
            // IsAllowChangeBin as true. This is bound per cell but reads the same page-level value
            // for every row.
            priorityStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsAllowChangeBin", source: locations));

            var priorityCaptionLabel = new Label
            {
                Text = "Allocation Priority:",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.LightGray
            };
            priorityStack.Children.Add(priorityCaptionLabel);

            var binPriorityLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.LightGray
            };
            // The "0" format shows no decimals and rounds, so a value of 2.6 would show as 3.
            binPriorityLabel.SetBinding(Label.TextProperty, new Binding("BinPriority", stringFormat: "{0:0}"));
            priorityStack.Children.Add(binPriorityLabel);

            // The stack is added only after its own children, and it spans both grid columns in
            // row 3.
            grid.Children.Add(priorityStack);

            // The grid becomes the cell's content, and the finished cell is returned as an object.
            locationViewCell.View = grid;
            return locationViewCell;
        }
    }
}
