/*
 * Builds four tabs in code, binding their lists, labels and buttons to binding-context properties.
 */
using Obbezo.WM.Behaviors;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Classes;
using Xamarin.Forms;

namespace Obbezo.WM.Views.Stock
{
    public partial class StockItemEnquiry : TabbedPage, IScanHandler
    {
        /// <summary>
        /// Named elements are registered last, once every tab element exists.
        /// </summary>
        private void InitializeComponent()
        {
            StockItemEnquiryTabbedPage = this;
            SetBinding(Page.TitleProperty, new Binding("StockItem.ItemCode", stringFormat: "Item - {0}"));

            // Info tab
            Info = new ContentPage { Title = "Info" };
            var infoLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var infoView = new WMBaseView();

            infoListView = new ListView { IsPullToRefreshEnabled = true };
            infoListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("ListItems"));
            infoListView.SetBinding(ListView.RefreshCommandProperty, new Binding("RefreshCommand"));
            infoListView.SetBinding(ListView.IsRefreshingProperty, new Binding("IsBusy"));
            infoListView.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedItem", BindingMode.TwoWay));
            infoListView.HasUnevenRows = true;
            AbsoluteLayout.SetLayoutFlags(infoListView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(infoListView, new Rectangle(0.0, 0.0, 1.0, 1.0));
            infoListView.Behaviors.Add(new ListViewDeselectBehavior());
            var infoTemplateLoader = new InfoItemTemplate { root = this };
            var infoTemplate = new DataTemplate(infoTemplateLoader.LoadDataTemplate);
            infoTemplateLoader.parentValues = new object[] { infoTemplate, infoListView, infoLayout, infoView, Info, this };
            infoListView.ItemTemplate = infoTemplate;

            var infoEmptyLabel = new FillLabel();
            infoEmptyLabel.SetValue(Label.TextProperty, "No items to display.");
            infoEmptyLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsListEmpty"));
            var infoFooter = new StackLayout();
            infoFooter.Children.Add(infoEmptyLabel);
            infoFooter.Children.Add(new ContentView { HeightRequest = 70.0 });
            infoListView.Footer = infoFooter;
            infoLayout.Children.Add(infoListView);

            var imageLayout = new StackLayout();
            AbsoluteLayout.SetLayoutFlags(imageLayout, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(imageLayout, new Rectangle(0.0, 1.0, -1.0, -1.0));
            var stockImage = new Image();
            stockImage.SetBinding(Image.SourceProperty, new Binding("StockImage"));
            stockImage.HeightRequest = 50.0;
            stockImage.WidthRequest = 50.0;
            stockImage.Margin = new Thickness(20.0);
            stockImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("StockImageExists"));
            var imageTap = new TapGestureRecognizer();
            imageTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ViewImageCommand"));
            stockImage.GestureRecognizers.Add(imageTap);
            imageLayout.Children.Add(stockImage);
            infoLayout.Children.Add(imageLayout);

            var photoButton = new FAB();
            var invertConverter = (IValueConverter)Application.Current.Resources["cnvInvert"];
            photoButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("StockImageExists", converter: invertConverter));
            photoButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("EnablePhoto"));
            photoButton.SetBinding(FAB.CommandProperty, new Binding("ActionPhoto"));
            AbsoluteLayout.SetLayoutFlags(photoButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(photoButton, new Rectangle(0.0, 1.0, -1.0, -1.0));
            photoButton.SetBinding(FAB.TextProperty, new Binding("Camera", source: MaterialIcons.Instance));
            infoLayout.Children.Add(photoButton);

            var labelsButton = new FAB();
            labelsButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasLabelDefinitions"));
            labelsButton.SetBinding(FAB.CommandProperty, new Binding("ActionPickedItems"));
            AbsoluteLayout.SetLayoutFlags(labelsButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(labelsButton, new Rectangle(1.0, 1.0, -1.0, -1.0));
            labelsButton.SetBinding(FAB.TextProperty, new Binding("TagOutline", source: MaterialIcons.Instance));
            infoLayout.Children.Add(labelsButton);

            infoView.ContainerContent = infoLayout;
            Info.Content = infoView;
            Children.Add(Info);

            // Locations tab
            Locations = new ContentPage { Title = "Locations" };
            var locationsLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            var locationsView = new WMBaseView();
            var zeroStockLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var hideZeroStockSwitch = new Switch
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            hideZeroStockSwitch.SetBinding(Switch.IsToggledProperty, new Binding("HideBinsWithZeroStock"));
            zeroStockLayout.Children.Add(hideZeroStockSwitch);
            zeroStockLayout.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                Text = "Hide zero stock bins"
            });
            locationsLayout.Children.Add(zeroStockLayout);

            var locationsListLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            locationListView = new SiListView();
            AbsoluteLayout.SetLayoutFlags(locationListView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(locationListView, new Rectangle(0.0, 0.0, 1.0, 1.0));
            locationListView.SetValue(SiListView.NoItemsTextProperty, "No Locations to Display");
            locationListView.SetValue(SiListView.HasFABProperty, true);
            locationListView.SetValue(ListView.IsPullToRefreshEnabledProperty, true);
            locationListView.SetValue(ListView.HasUnevenRowsProperty, true);
            locationListView.Behaviors.Add(new ListViewDeselectBehavior());
            var locationTemplateLoader = new LocationItemTemplate { root = this };
            var locationTemplate = new DataTemplate(locationTemplateLoader.LoadDataTemplate);
            locationTemplateLoader.parentValues = new object[] { locationTemplate, locationListView, locationsListLayout, locationsLayout, locationsView, Locations, this };
            locationListView.SetValue(ItemsView<Cell>.ItemTemplateProperty, locationTemplate);
            locationsListLayout.Children.Add(locationListView);

            var addBinButton = new FAB();
            addBinButton.SetBinding(FAB.CommandProperty, new Binding("AddNewBinCommand"));
            AbsoluteLayout.SetLayoutFlags(addBinButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(addBinButton, new Rectangle(1.0, 1.0, -1.0, -1.0));
            addBinButton.SetBinding(FAB.TextProperty, new Binding("Plus", source: MaterialIcons.Instance));
            addBinButton.AutomationId = "Plus";
            locationsListLayout.Children.Add(addBinButton);
            locationsLayout.Children.Add(locationsListLayout);

            locationsView.ContainerContent = locationsLayout;
            Locations.Content = locationsView;
            Children.Add(Locations);

            // On order tab
            StockOnOrder = new ContentPage { Title = "On Order" };
            var onOrderLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            var onOrderView = new WMBaseView();
            var onOrderListLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            stockOnOrderListView = new SiListView();
            AbsoluteLayout.SetLayoutFlags(stockOnOrderListView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(stockOnOrderListView, new Rectangle(0.0, 0.0, 1.0, 1.0));
            stockOnOrderListView.SetValue(SiListView.NoItemsTextProperty, "No On Order to Display");
            stockOnOrderListView.SetValue(SiListView.HasFABProperty, true);
            stockOnOrderListView.SetValue(ListView.IsPullToRefreshEnabledProperty, true);
            stockOnOrderListView.SetValue(ListView.HasUnevenRowsProperty, true);
            stockOnOrderListView.Behaviors.Add(new ListViewDeselectBehavior());
            var onOrderTemplateLoader = new OnOrderItemTemplate { root = this };
            var onOrderTemplate = new DataTemplate(onOrderTemplateLoader.LoadDataTemplate);
            onOrderTemplateLoader.parentValues = new object[] { onOrderTemplate, stockOnOrderListView, onOrderListLayout, onOrderLayout, onOrderView, StockOnOrder, this };
            stockOnOrderListView.SetValue(ItemsView<Cell>.ItemTemplateProperty, onOrderTemplate);
            onOrderListLayout.Children.Add(stockOnOrderListView);
            onOrderLayout.Children.Add(onOrderListLayout);

            onOrderView.ContainerContent = onOrderLayout;
            StockOnOrder.Content = onOrderView;
            Children.Add(StockOnOrder);

            // Batches tab
            StockTraceables = new ContentPage { Title = "Batches" };
            var traceablesLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 15.0
            };
            var traceablesView = new WMBaseView();
            var searchLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var searchEntry = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Search..."
            };
            searchEntry.SetBinding(Entry.TextProperty, new Binding("TraceableFilterText"));
            searchLayout.Children.Add(searchEntry);
            traceablesLayout.Children.Add(searchLayout);

            stockTraceablesListView = new ListView();
            stockTraceablesListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("ListItems"));
            stockTraceablesListView.SetBinding(ListView.IsRefreshingProperty, new Binding("IsBusy"));
            stockTraceablesListView.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedItem", BindingMode.TwoWay));
            stockTraceablesListView.RowHeight = 65;
            stockTraceablesListView.Behaviors.Add(new ListViewDeselectBehavior());
            var traceableTemplateLoader = new TraceableItemTemplate { root = this };
            var traceableTemplate = new DataTemplate(traceableTemplateLoader.LoadDataTemplate);
            traceableTemplateLoader.parentValues = new object[] { traceableTemplate, stockTraceablesListView, traceablesLayout, traceablesView, StockTraceables, this };
            stockTraceablesListView.ItemTemplate = traceableTemplate;
            traceablesLayout.Children.Add(stockTraceablesListView);

            var traceablesEmptyLabel = new FillLabel();
            traceablesEmptyLabel.SetValue(Label.TextProperty, "No items to display.");
            traceablesEmptyLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsListEmpty"));
            traceablesLayout.Children.Add(traceablesEmptyLabel);

            traceablesView.ContainerContent = traceablesLayout;
            StockTraceables.Content = traceablesView;
            Children.Add(StockTraceables);

            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("StockItemEnquiryTabbedPage", this);
            if (StyleId == null)
                StyleId = "StockItemEnquiryTabbedPage";
            nameScope.RegisterName("Info", Info);
            if (Info.StyleId == null)
                Info.StyleId = "Info";
            nameScope.RegisterName("infoListView", infoListView);
            if (infoListView.StyleId == null)
                infoListView.StyleId = "infoListView";
            nameScope.RegisterName("Locations", Locations);
            if (Locations.StyleId == null)
                Locations.StyleId = "Locations";
            nameScope.RegisterName("locationListView", locationListView);
            if (locationListView.StyleId == null)
                locationListView.StyleId = "locationListView";
            nameScope.RegisterName("StockOnOrder", StockOnOrder);
            if (StockOnOrder.StyleId == null)
                StockOnOrder.StyleId = "StockOnOrder";
            nameScope.RegisterName("stockOnOrderListView", stockOnOrderListView);
            if (stockOnOrderListView.StyleId == null)
                stockOnOrderListView.StyleId = "stockOnOrderListView";
            nameScope.RegisterName("StockTraceables", StockTraceables);
            if (StockTraceables.StyleId == null)
                StockTraceables.StyleId = "StockTraceables";
            nameScope.RegisterName("stockTraceablesListView", stockTraceablesListView);
            if (stockTraceablesListView.StyleId == null)
                stockTraceablesListView.StyleId = "stockTraceablesListView";
        }
    }
}
