/*
 * Builds the pick and pack tab contents of a tabbed page in code and feeds barcode scans into the
 * pick view model. The constructor runs InitializeComponent first, because the handlers and
 * builders after it use infoListView, despatchListView, ToPickPage and ToPackPage. Each control is
 * bound by path to its own tab's binding context, so no view model is touched here except during a
 * scan. Both tabs bind the same current-box description and SelectBoxCommand paths, but each tab
 * has its own visibility and enable flags. A scan writes the barcode into the second tab's view
 * model and then clears the list selection.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Obbezo.WM.Classses;
using AppSync = Obbezo.WM.ViewModels.StockTransfer;
using Xamarin.Forms;

namespace Obbezo.WM.Views.StockTransfer
{
    public partial class DespatchStockTransfer : TabbedPage, IScanHandler
    {
        // pick
        private Label pickCountLabel;
        private StackLayout picklistLabelRow;
        private Label picklistBoxNameLabel;
        private StackLayout BinFilterRow;
        private SearchBar BinFilterSearchBar;
        private Label PickingNoItemsLabel;
        private Button cbAddBoxAtPicking;

        // pack
        private Switch showPackedListSwitch;
        private Label packCountLabel;
        private StackLayout pickedlistLabelRow;
        private Label pickedlistBoxNameLabel;
        private Button cbAddBoxAtPacking;
        private Button pickedActionButton;

        public DespatchStockTransfer()
        {
            InitializeComponent();

            infoListView.ItemSelected += infoListView_ItemSelected;
            // The title is the current user's name followed by " DST".
            this.Title = AppSettings.CurrentUser.Name + " DST";

            BuildToPickLayout();
            BuildToPackLayout();
        }

        private void BuildToPickLayout()
        {
            pickCountLabel = new Label();
            pickCountLabel.SetBinding(Label.TextProperty, "ListItems.VisibleItemsCountText");

            picklistBoxNameLabel = new Label();
            picklistLabelRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { picklistBoxNameLabel }
            };
            picklistLabelRow.SetBinding(VisualElement.IsVisibleProperty, "DespatchStockTransferVM.CurrentBoxVisibleAtPicking");
            picklistBoxNameLabel.SetBinding(Label.TextProperty, "DespatchStockTransferVM.CurrentBoxDescription");

            BinFilterSearchBar = new SearchBar();
            BinFilterRow = new StackLayout { Children = { BinFilterSearchBar } };
            // TwoWay lets a visibility change made on the row be written back to BinFilterVisible.
            BinFilterRow.SetBinding(VisualElement.IsVisibleProperty, "BinFilterVisible", BindingMode.TwoWay);
            BinFilterSearchBar.SetBinding(SearchBar.SearchCommandProperty, "BinFilterCommand");
            // TwoWay keeps BinFilter in step with each edit, and the search command fires when the
            // user submits.
            BinFilterSearchBar.SetBinding(SearchBar.TextProperty, "BinFilter", BindingMode.TwoWay);

            PickingNoItemsLabel = new Label();
            PickingNoItemsLabel.SetBinding(VisualElement.IsVisibleProperty, "IsListEmpty");

            // despatchListView is moved into this tab's stack at the end of this method, after
            // these bindings are set.
            despatchListView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ListItems");
            despatchListView.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            // TwoWay lets a pull-to-refresh gesture set IsBusy as well as show it.
            despatchListView.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
            // Because this is TwoWay, the handlers below that set SelectedItem to null also clear
            // the view model's SelectedItem.
            despatchListView.SetBinding(ListView.SelectedItemProperty, "SelectedItem", BindingMode.TwoWay);

            cbAddBoxAtPicking = new Button();
            cbAddBoxAtPicking.SetBinding(Button.CommandProperty, "DespatchStockTransferVM.SelectBoxCommand");
            cbAddBoxAtPicking.SetBinding(VisualElement.IsEnabledProperty, "DespatchStockTransferVM.AddBoxAtPicking");

            ToPickPage.Content = new StackLayout
            {
                Children =
                {
                    pickCountLabel,
                    picklistLabelRow,
                    cbAddBoxAtPicking,
                    BinFilterRow,
                    PickingNoItemsLabel,
                    despatchListView
                }
            };
        }

        private void BuildToPackLayout()
        {
            showPackedListSwitch = new Switch();
            showPackedListSwitch.SetBinding(Switch.IsToggledProperty, "DespatchStockTransferVM.ShowPackedList", BindingMode.TwoWay);

            packCountLabel = new Label();
            packCountLabel.SetBinding(Label.TextProperty, "ListItems.VisibleItemsCountText");

            pickedlistBoxNameLabel = new Label();
            pickedlistLabelRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { pickedlistBoxNameLabel }
            };
            pickedlistLabelRow.SetBinding(VisualElement.IsVisibleProperty, "DespatchStockTransferVM.CurrentBoxVisibleAtPacking");
            pickedlistBoxNameLabel.SetBinding(Label.TextProperty, "DespatchStockTransferVM.CurrentBoxDescription");

            cbAddBoxAtPacking = new Button();
            cbAddBoxAtPacking.SetBinding(Button.CommandProperty, "DespatchStockTransferVM.SelectBoxCommand");
            cbAddBoxAtPacking.SetBinding(VisualElement.IsEnabledProperty, "DespatchStockTransferVM.AddBoxAtPacking");

            pickedActionButton = new Button();
            // This path has no DespatchStockTransferVM prefix, so it resolves directly on the pack
            // tab's binding context, unlike the box bindings above.
            pickedActionButton.SetBinding(Button.CommandProperty, "ActionPackedItems");

            // Unlike the pick tab, this stack holds no list view, only the switch, count, box row
            // and buttons.
            ToPackPage.Content = new StackLayout
            {
                Children =
                {
                    showPackedListSwitch,
                    packCountLabel,
                    pickedlistLabelRow,
                    cbAddBoxAtPacking,
                    pickedActionButton
                }
            };
        }

        /* Information Tab */
        void infoListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection right away leaves no highlighted row, so tapping the same
            // entry again raises the event again.
            infoListView.SelectedItem = null;
        }

        public void HandleScan(string result)
        {
            var count = this.Children.Count;
            // Reads the second tab's binding context as the pick view model, whatever tab is
            // currently shown.
            var pickVm = Children[1].BindingContext as AppSync.DespatchStockTransferToPickVM;

            // The scan is only passed on when the page has more than one tab.
            if (count > 1)
            {
                pickVm.BarcodeText = result;

                // Reuses the tap handler to clear the list selection, and through the TwoWay
                // binding the view model's SelectedItem; the null event args are never read.
                ListViewItemTapped(despatchListView, null);
            }
        }

        private void DespatchListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null)
            {
                (sender as ListView).SelectedItem = null;
            }
        }

        void ListViewItemTapped(object sender, ItemTappedEventArgs e)
        {
            // This is an exact type match, so a subclass of ListView passed as sender is left
            // unchanged.
            if (sender.GetType() == typeof(ListView))
            {
                (sender as ListView).SelectedItem = null;
            }
        }
    }
}
