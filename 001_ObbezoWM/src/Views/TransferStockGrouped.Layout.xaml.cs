/*
 * Builds the stock transfer page in code, binding each control to view-model properties by name,
 * and passes barcode scans to the view model's scan command.
 */
using Autofac;
using Obbezo.WM.Behaviors;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferStockGrouped : ViewPage<TransferStockGroupedVM>, IScanHandler, IShippingContainer
    {
        private TransferStockGrouped transferStockGrouped;
        private StackLayout stackPutAwayStock;
        private ListView listView;
        /// <summary>
        /// Shares ListItems and SelectedItem with listView; listView binds the same
        /// IsShippingContainerTypeSelected flag through cnvInvert, so the two lists swap on it.
        /// </summary>
        private ListView shippingContainerListView;

        public TransferStockGrouped()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            transferStockGrouped = this;
            StyleId = "transferStockGrouped";
            SetBinding(TitleProperty, new Binding("BinName", stringFormat: "Select from {0}"));

            var rootLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };

            stackPutAwayStock = new StackLayout
            {
                StyleId = "stackPutAwayStock",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };
            AbsoluteLayout.SetLayoutFlags(stackPutAwayStock, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(stackPutAwayStock, new Rectangle(0, 0, 1, 1));

            var searchEntry = new Entry { Placeholder = "Search..." };
            searchEntry.SetBinding(Entry.TextProperty, "FilterText");
            stackPutAwayStock.Children.Add(searchEntry);

            var zeroStockFilterLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            zeroStockFilterLayout.SetBinding(IsVisibleProperty, "HideBinsWithZeroStockFilterVisible");
            var zeroStockSwitch = new Switch
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            zeroStockSwitch.SetBinding(Switch.IsToggledProperty, "HideBinsWithZeroStock");
            zeroStockFilterLayout.Children.Add(zeroStockSwitch);
            zeroStockFilterLayout.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                Text = "Hide zero stock bins"
            });
            stackPutAwayStock.Children.Add(zeroStockFilterLayout);

            var inspectionFilterLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.End,
                AutomationId = "FilterIcon"
            };
            inspectionFilterLayout.SetBinding(IsVisibleProperty, "ItemsPassedInspectionFilterVisible");
            var inspectionFilterTap = new TapGestureRecognizer();
            inspectionFilterTap.SetBinding(TapGestureRecognizer.CommandProperty, "ChangeInspectionFilterCommand");
            inspectionFilterLayout.GestureRecognizers.Add(inspectionFilterTap);
            var inspectionFilterLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            inspectionFilterLabel.SetBinding(Label.TextProperty, "InspectionFilterText");
            inspectionFilterLayout.Children.Add(inspectionFilterLabel);
            var filterIcon = new IconLabel
            {
                HeightRequest = 28,
                WidthRequest = 28,
                HorizontalOptions = LayoutOptions.Start,
                IsEnabled = false,
                InputTransparent = true,
                TextColor = Color.White,
                FontSize = 26
            };
            filterIcon.SetBinding(Label.TextProperty, new Binding("FilterOutline", source: MaterialIcons.Instance));
            inspectionFilterLayout.Children.Add(filterIcon);
            stackPutAwayStock.Children.Add(inspectionFilterLayout);

            var emptyLabel = new FillLabel { Text = "No items to display." };
            emptyLabel.SetBinding(IsVisibleProperty, "IsListEmpty");
            stackPutAwayStock.Children.Add(emptyLabel);

            listView = new ListView(ListViewCachingStrategy.RecycleElementAndDataTemplate)
            {
                StyleId = "listView",
                AutomationId = "StockListView",
                IsPullToRefreshEnabled = true,
                HasUnevenRows = true,
                RowHeight = -1
            };
            listView.SetBinding(ListView.ItemsSourceProperty, "ListItems");
            listView.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            listView.SetBinding(ListView.IsRefreshingProperty, "IsBusy");
            listView.SetBinding(ListView.SelectedItemProperty, "SelectedItem", BindingMode.TwoWay);
            listView.SetBinding(IsVisibleProperty, new Binding("IsShippingContainerTypeSelected",
                converter: (IValueConverter)Application.Current?.Resources["cnvInvert"]));
            listView.Behaviors.Add(new ListViewDeselectBehavior());
            stackPutAwayStock.Children.Add(listView);

            shippingContainerListView = new ListView(ListViewCachingStrategy.RecycleElementAndDataTemplate)
            {
                StyleId = "shippingContainerListView",
                IsPullToRefreshEnabled = true,
                HasUnevenRows = true,
                RowHeight = -1
            };
            shippingContainerListView.SetBinding(ListView.ItemsSourceProperty, "ListItems");
            shippingContainerListView.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            shippingContainerListView.SetBinding(ListView.IsRefreshingProperty, "IsBusy");
            shippingContainerListView.SetBinding(ListView.SelectedItemProperty, "SelectedItem", BindingMode.TwoWay);
            shippingContainerListView.SetBinding(IsVisibleProperty, "IsShippingContainerTypeSelected");
            shippingContainerListView.Behaviors.Add(new ListViewDeselectBehavior());
            stackPutAwayStock.Children.Add(shippingContainerListView);

            rootLayout.Children.Add(stackPutAwayStock);

            var transferAllButton = new FAB { AutomationId = "ConfirmButton" };
            transferAllButton.SetBinding(IsVisibleProperty, "TransferAllIsVisible");
            transferAllButton.SetBinding(FAB.CommandProperty, "SelectAllToTransferCommand");
            AbsoluteLayout.SetLayoutFlags(transferAllButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(transferAllButton, new Rectangle(0.5, 1, -1, -1));
            transferAllButton.SetBinding(FAB.TextProperty, new Binding("ExitToApp", source: MaterialIcons.Instance));
            rootLayout.Children.Add(transferAllButton);

            var addShippingContainerButton = new FAB();
            addShippingContainerButton.SetBinding(IsVisibleProperty, "ShippingContainerOptionsAvailable");
            addShippingContainerButton.SetBinding(FAB.CommandProperty, "AddShippingContainerCommand");
            AbsoluteLayout.SetLayoutFlags(addShippingContainerButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(addShippingContainerButton, new Rectangle(0.5, 1, -1, -1));
            addShippingContainerButton.SetBinding(FAB.TextProperty, "SelectedShippingContainerTypeIcon");
            rootLayout.Children.Add(addShippingContainerButton);

            var baseView = new WMBaseView { ContainerContent = rootLayout };
            Content = baseView;
        }

        public virtual void HandleScan(string scanData)
        {
            // Scans are dropped when no view model is attached, while the page is hidden, or while
            // IsBusy (also the lists' refreshing flag) is set.
            if (ViewModel == null || !IsVisible || ViewModel.IsBusy)
                return;

            ViewModel.ProcessScanCommand.Execute(scanData);
        }
    }
}
