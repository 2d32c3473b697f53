/*
 * Builds, in code, a four-tab page for despatching a stock transfer: Info, To Pick, To Pack and
 * Picked. The constructor runs InitializeComponent, which sets the title binding, registers a
 * shared template selector, calls the four Build methods and then adds their pages as children.
 * Each Build method places a header, an empty-list label and a pull-to-refresh list in a
 * StackLayout that fills an AbsoluteLayout, with floating buttons pinned bottom-right over it by
 * FillLayout and PlaceBottomRight. Lists, visibility and commands are wired only by binding path
 * names: the Info tab reads box properties directly, while the other tabs reach them through a
 * DespatchStockTransferVM path next to their own ListItems.
 */
using System.Collections.Generic;
using System.Linq;
using Plugin.Badge.Abstractions;
using Obbezo.WM.Behaviors;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.DataTemplates;
using Obbezo.WM.DataTemplates.PickedOnWave;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.ViewModels.StockTransfer;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.WM.Views.StockTransfer
{
    public partial class DespatchStockTransfer : TabbedPage, IScanHandler
    {
        private TabbedPage TabbedPage;
        /// <summary>
        /// The tab pages and two of the lists are created by the Build methods and stay null until
        /// InitializeComponent has run them.
        /// </summary>
        private ContentPage InfoPage;
        private ListView infoListView;
        private ContentPage ToPickPage;
        private ContentPage ToPackPage;
        private ContentPage PickedPage;
        private ListView despatchListView;

        public DespatchStockTransfer()
        {
            // Calls the private InitializeComponent below, which creates every tab in code.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // OnAppearing runs each time the page appears, not only the first time. So
            // Presenter.SetActive is handed this page, an IScanHandler, again whenever the user
            // comes back to it.
            Presenter.SetActive(this);
        }

        public void Scan(IList<Barcode> scanBarcodes)
        {
        }

        /// <summary>
        /// Order matters here. The selector goes into a fresh ResourceDictionary, replacing any
        /// earlier one, before BuildPickedPage gets the same instance as its list template. Each
        /// Build call must also finish before Children.Add, because the page fields are null until
        /// then. Tabs appear in Add order. The title formats StockTransfer.Reference, so a
        /// reference of ST-42 gives "Transfer - ST-42".
        /// </summary>
        private void InitializeComponent()
        {
            TabbedPage = this;

            var pickConfirmSerialsDataTemplateSelector = new PickConfirmSerialsDataTemplateSelector();
            Resources = new ResourceDictionary();
            Resources.Add("PickConfirmSerialsDataTemplateSelector", pickConfirmSerialsDataTemplateSelector);

            SetBinding(Page.TitleProperty, new Binding("StockTransfer.Reference", stringFormat: "Transfer - {0}"));

            BuildInfoPage();
            BuildToPickPage();
            BuildToPackPage();
            BuildPickedPage(pickConfirmSerialsDataTemplateSelector);

            Children.Add(InfoPage);
            Children.Add(ToPickPage);
            Children.Add(ToPackPage);
            Children.Add(PickedPage);
        }

        private void BuildInfoPage()
        {
            InfoPage = new ContentPage { Title = "Info" };

            var currentBoxLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // A CurrentBoxDescription of "Box 3" shows as "Current Box 3".
            currentBoxLabel.SetBinding(Label.TextProperty, new Binding("CurrentBoxDescription", stringFormat: "Current {0}"));

            var currentBoxLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start
            };
            // The visibility flag is on the wrapper layout, so it hides the label and its row
            // together.
            currentBoxLayout.SetBinding(VisualElement.IsVisibleProperty, "CurrentBoxVisibleAtPicking");
            currentBoxLayout.Children.Add(currentBoxLabel);

            var emptyLabel = new FillLabel { Text = "No items to display." };
            // The empty label sits above the list and shows only while IsListEmpty is true.
            emptyLabel.SetBinding(VisualElement.IsVisibleProperty, "IsListEmpty");

            infoListView = new ListView
            {
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true
            };
            // IsRefreshing follows IsBusy, so the pull-to-refresh spinner stays up while the view
            // model is busy and clears when IsBusy goes back to false.
            infoListView.SetBinding(ListView.IsRefreshingProperty, "IsBusy");
            infoListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ListItems");
            infoListView.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            // TwoWay writes a tapped row back to the view model's SelectedItem; the deselect
            // behavior is attached right after.
            infoListView.SetBinding(ListView.SelectedItemProperty, "SelectedItem", BindingMode.TwoWay);
            infoListView.Behaviors.Add(new ListViewDeselectBehavior());
            // The DataTemplate is built from the LoadInfoItemTemplate factory, which is called to
            // create each row's content.
            infoListView.ItemTemplate = new DataTemplate(LoadInfoItemTemplate);

            var content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 15,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // FillLayout makes the content cover the whole AbsoluteLayout, so the buttons added
            // later float over it.
            FillLayout(content);
            content.Children.Add(currentBoxLayout);
            content.Children.Add(emptyLabel);
            content.Children.Add(infoListView);

            var selectBoxButton = new FAB();
            selectBoxButton.SetBinding(FAB.CommandProperty, "SelectBoxCommand");
            PlaceBottomRight(selectBoxButton);
            selectBoxButton.SetBinding(VisualElement.IsVisibleProperty, "AddBoxAtPicking");
            // Both buttons on this tab are anchored bottom-right. The 60-unit bottom margin lifts
            // this one above addItemButton, so they stack instead of overlapping.
            selectBoxButton.Margin = new Thickness(0, 0, 0, 60);
            // The icon text uses MaterialIcons.Instance as its explicit source, so it does not
            // depend on the page's binding context.
            selectBoxButton.SetBinding(FAB.TextProperty, new Binding("PackageVariant", source: MaterialIcons.Instance));

            var addItemButton = new FAB();
            addItemButton.SetBinding(FAB.CommandProperty, "OnAddTransferItemCommand");
            PlaceBottomRight(addItemButton);
            addItemButton.SetBinding(FAB.TextProperty, new Binding("Plus", source: MaterialIcons.Instance));
            // AutomationId gives UI tests a stable handle for finding this button.
            addItemButton.AutomationId = "AddNewItem";

            var layout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Later children draw on top, so the content is added first and the buttons after it.
            layout.Children.Add(content);
            layout.Children.Add(selectBoxButton);
            layout.Children.Add(addItemButton);

            InfoPage.Content = new WMBaseView { ContainerContent = layout };
        }

        private void BuildToPickPage()
        {
            ToPickPage = new ContentPage();
            // The tab badge shows ListItems.VisibleItemsCountText from this tab's own list, not
            // from the Info list.
            ToPickPage.SetBinding(TabBadge.BadgeTextProperty, "ListItems.VisibleItemsCountText");
            ToPickPage.Title = "To Pick   ";

            var currentBoxLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            // Box details come through the DespatchStockTransferVM path, while ListItems, IsBusy
            // and the filter bind directly. These bindings resolve only when this tab's context
            // exposes both.
            currentBoxLabel.SetBinding(Label.TextProperty, new Binding("DespatchStockTransferVM.CurrentBoxDescription", stringFormat: "Current {0}"));

            var currentBoxLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start
            };
            currentBoxLayout.SetBinding(VisualElement.IsVisibleProperty, "DespatchStockTransferVM.CurrentBoxVisibleAtPicking");
            currentBoxLayout.Children.Add(currentBoxLabel);

            var binFilterButton = new Button
            {
                CornerRadius = 1,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                Image = "smallcross.png",
                HeightRequest = 30,
                Margin = new Thickness(5),
                Padding = new Thickness(5),
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Right, 5)
            };
            binFilterButton.SetBinding(Button.CommandProperty, "BinFilterCommand");
            // The button shows the current BinFilter value with its image on the right, 5 units
            // apart. Pressing it runs BinFilterCommand.
            binFilterButton.SetBinding(Button.TextProperty, "BinFilter");

            var binFilterLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start
            };
            // The whole filter row is shown or hidden by BinFilterVisible.
            binFilterLayout.SetBinding(VisualElement.IsVisibleProperty, "BinFilterVisible");
            binFilterLayout.Children.Add(binFilterButton);

            var emptyLabel = new FillLabel { Text = "No items to pick." };
            emptyLabel.SetBinding(VisualElement.IsVisibleProperty, "IsListEmpty");

            // Rows here have a fixed height of 65, while the other tabs' lists size rows by their
            // content.
            var toPickListView = new ListView
            {
                IsPullToRefreshEnabled = true,
                RowHeight = 65
            };
            toPickListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ListItems");
            toPickListView.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            toPickListView.SetBinding(ListView.IsRefreshingProperty, "IsBusy");
            toPickListView.SetBinding(ListView.SelectedItemProperty, "SelectedItem", BindingMode.TwoWay);
            toPickListView.Behaviors.Add(new ListViewDeselectBehavior());
            // Each row's content comes from the LoadToPickItemTemplate factory.
            toPickListView.ItemTemplate = new DataTemplate(LoadToPickItemTemplate);

            var content = new StackLayout();
            FillLayout(content);
            content.Children.Add(currentBoxLayout);
            content.Children.Add(binFilterLayout);
            content.Children.Add(emptyLabel);
            content.Children.Add(toPickListView);

            var selectBoxButton = new FAB();
            selectBoxButton.SetBinding(FAB.CommandProperty, "DespatchStockTransferVM.SelectBoxCommand");
            // This is the only button on the tab, so it sits at the bottom-right corner with no
            // lifting margin.
            PlaceBottomRight(selectBoxButton);
            selectBoxButton.SetBinding(VisualElement.IsVisibleProperty, "DespatchStockTransferVM.AddBoxAtPicking");
            selectBoxButton.SetBinding(FAB.TextProperty, new Binding("PackageVariant", source: MaterialIcons.Instance));

            var layout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            layout.Children.Add(content);
            layout.Children.Add(selectBoxButton);

            ToPickPage.Content = new WMBaseView { ContainerContent = layout };
        }

        private void BuildToPackPage()
        {
            // One selector instance serves as the list's ItemTemplate and is also stored in this
            // page's Resources under its key.
            var pickedOnWaveDataTemplateSelector = new PickedOnWaveDataTemplateSelector();

            ToPackPage = new ContentPage { Title = "To Pack" };
            // The whole To Pack tab is shown or hidden by ShowPackedList.
            ToPackPage.SetBinding(VisualElement.IsVisibleProperty, "DespatchStockTransferVM.ShowPackedList");
            ToPackPage.SetBinding(TabBadge.BadgeTextProperty, "ListItems.VisibleItemsCountText");
            ToPackPage.Resources = new ResourceDictionary();
            ToPackPage.Resources.Add("pickedOnWaveDataTemplateSelector", pickedOnWaveDataTemplateSelector);

            var currentBoxLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            currentBoxLabel.SetBinding(Label.TextProperty, new Binding("DespatchStockTransferVM.CurrentBoxDescription", stringFormat: "Current {0}"));

            var currentBoxLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start
            };
            // Unlike the To Pick tab, this tab uses the packing flags for the box row and the box
            // button.
            currentBoxLayout.SetBinding(VisualElement.IsVisibleProperty, "DespatchStockTransferVM.CurrentBoxVisibleAtPacking");
            currentBoxLayout.Children.Add(currentBoxLabel);

            // No selection binding is made on this list, unlike the other tabs.
            var toPackListView = new SiListView
            {
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                ItemTemplate = pickedOnWaveDataTemplateSelector
            };
            toPackListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ListItems");
            toPackListView.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            toPackListView.SetBinding(ListView.IsRefreshingProperty, "IsBusy");
            toPackListView.Behaviors.Add(new ListViewDeselectBehavior());

            var content = new StackLayout();
            FillLayout(content);
            content.Children.Add(currentBoxLayout);
            content.Children.Add(toPackListView);

            var selectBoxButton = new FAB();
            selectBoxButton.SetBinding(FAB.CommandProperty, "DespatchStockTransferVM.SelectBoxCommand");
            PlaceBottomRight(selectBoxButton);
            selectBoxButton.SetBinding(VisualElement.IsVisibleProperty, "DespatchStockTransferVM.AddBoxAtPacking");
            // The 60-unit bottom margin stacks this button above the confirm button, which shares
            // the same corner.
            selectBoxButton.Margin = new Thickness(0, 0, 0, 60);
            selectBoxButton.SetBinding(FAB.TextProperty, new Binding("PackageVariant", source: MaterialIcons.Instance));

            var confirmButton = new FAB();
            // The confirm button runs ActionPackedItems. It has no visibility binding, unlike the
            // Picked tab's confirm button, which depends on CanDespatch.
            confirmButton.SetBinding(FAB.CommandProperty, "ActionPackedItems");
            PlaceBottomRight(confirmButton);
            confirmButton.SetBinding(FAB.TextProperty, new Binding("ExitToApp", source: MaterialIcons.Instance));
            confirmButton.AutomationId = "ConfirmButton";

            var layout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            layout.Children.Add(content);
            layout.Children.Add(selectBoxButton);
            layout.Children.Add(confirmButton);

            ToPackPage.Content = new WMBaseView { ContainerContent = layout };
        }

        /// <summary>
        /// The parameter is the selector created in InitializeComponent, passed as a DataTemplate.
        /// This works because a DataTemplateSelector derives from DataTemplate.
        /// </summary>
        private void BuildPickedPage(DataTemplate pickConfirmSerialsDataTemplateSelector)
        {
            PickedPage = new ContentPage();
            PickedPage.SetBinding(TabBadge.BadgeTextProperty, "ListItems.VisibleItemsCountText");
            // The tab label comes from PickedTabText rather than a fixed string, so it can change
            // at run time.
            PickedPage.SetBinding(Page.TitleProperty, "DespatchStockTransferVM.PickedTabText");

            var emptyLabel = new FillLabel { Text = "No items ready for despatch." };
            emptyLabel.SetBinding(VisualElement.IsVisibleProperty, "IsListEmpty");

            despatchListView = new ListView
            {
                IsPullToRefreshEnabled = true,
                HasUnevenRows = true,
                ItemTemplate = pickConfirmSerialsDataTemplateSelector
            };
            despatchListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ListItems");
            despatchListView.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            despatchListView.SetBinding(ListView.IsRefreshingProperty, "IsBusy");
            // TwoWay selection writes a tapped row back to SelectedItem, as on the Info and To
            // Pick tabs.
            despatchListView.SetBinding(ListView.SelectedItemProperty, "SelectedItem", BindingMode.TwoWay);
            despatchListView.Behaviors.Add(new ListViewDeselectBehavior());

            var content = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 15
            };
            FillLayout(content);
            content.Children.Add(emptyLabel);
            content.Children.Add(despatchListView);

            var confirmButton = new FAB();
            confirmButton.SetBinding(FAB.CommandProperty, "ActionPickedItems");
            PlaceBottomRight(confirmButton);
            // The confirm button is shown only while CanDespatch is true. When tapped, it runs
            // ActionPickedItems.
            confirmButton.SetBinding(VisualElement.IsVisibleProperty, "CanDespatch");
            confirmButton.SetBinding(FAB.TextProperty, new Binding("ExitToApp", source: MaterialIcons.Instance));
            confirmButton.AutomationId = "ConfirmButton";

            var layout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            layout.Children.Add(content);
            layout.Children.Add(confirmButton);

            PickedPage.Content = new WMBaseView { ContainerContent = layout };
        }

        private static void FillLayout(View view)
        {
            // With every flag proportional, bounds (0, 0, 1, 1) put x and y at 0 and width and
            // height at 100% of the parent. The view therefore fills the AbsoluteLayout.
            AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
        }

        private static void PlaceBottomRight(View view)
        {
            // Only position is proportional here. An x and y of 1 align the view's right and
            // bottom edges with the parent's, while AutoSize keeps its measured size. A bottom
            // Margin then raises it from the corner.
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(view, new Rectangle(1, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
        }
    }
}
