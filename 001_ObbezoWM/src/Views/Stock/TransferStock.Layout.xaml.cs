/*
 * Builds the stock-transfer page in code, binding each control by path to the page's binding
 * context. The page shows the item and source bin, a quantity stepper, bin scan labels, a shipping
 * container, alternative bins, serials and floating sort and confirm buttons.
 */
using Obbezo.WM.Classses;
using ZXing.Net.Mobile.Forms;
using Obbezo.WM.ViewModels.Stock;
using System;
using System.Diagnostics.CodeAnalysis;
using Acr.UserDialogs;
using Xamarin.Forms.Xaml;
using Obbezo.WM.Behaviors;
using Obbezo.WM.Controls;
using Obbezo.WM.DataTemplates;
using Obbezo.WM.Models.Infrastructure;
using static Obbezo.WM.Views.Enums;

namespace Obbezo.WM.Views.Stock
{
    using Models.Classes;
    using Xamarin.Forms;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferStock : ContentPage, IScanHandler, IWeighingScaleHandler, IShippingContainer
    {
        private StackLayout stackSelectBins;
        private StackLayout stackOriginalInfoTop;
        private StackLayout stackOriginalInfoBottom;
        private StockQuantityEntry stockQuantityEntry;
        private ScanLabel BinSelectedScanLabel;
        private StackLayout SerialsView;

        public TransferStock()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The "cnvInvert" application resource must exist or the lookup throws. The plus tap area
        /// and the "Scan" label share column 2, and the entry's AllowEntry shows one or the other.
        /// </summary>
        private void InitializeComponent()
        {
            var invertConverter = (IValueConverter)Application.Current.Resources["cnvInvert"];

            var serialTemplateSelector = new ViewSerialDataTemplateSelector();
            Resources = new ResourceDictionary();
            Resources.Add("SerialTemplateSelector", serialTemplateSelector);

            SetBinding(TitleProperty, "TransferStockTitle");

            stackSelectBins = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Spacing = 10,
                Padding = new Thickness(5)
            };

            // Item code and source bin
            stackOriginalInfoTop = new StackLayout { Orientation = StackOrientation.Horizontal };

            var itemCodeLabel = new Label
            {
                TextColor = Color.Accent,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            itemCodeLabel.SetBinding(Label.TextProperty, "BinItemSelection.StockItem.ItemCode");
            stackOriginalInfoTop.Children.Add(itemCodeLabel);

            var binNameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End
            };
            binNameLabel.SetBinding(Label.TextProperty, "BinItemSelection.BinItem.Name");
            stackOriginalInfoTop.Children.Add(binNameLabel);

            stackSelectBins.Children.Add(stackOriginalInfoTop);

            // Item name and allocation type
            stackOriginalInfoBottom = new StackLayout { Orientation = StackOrientation.Horizontal };

            var itemNameLabel = new Label
            {
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            itemNameLabel.SetBinding(Label.TextProperty, "BinItemSelection.StockItem.ItemName");
            stackOriginalInfoBottom.Children.Add(itemNameLabel);

            var allocationTypeLabel = new Label
            {
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                MinimumWidthRequest = 100,
                VerticalTextAlignment = TextAlignment.Center
            };
            allocationTypeLabel.SetBinding(Label.TextProperty, "BinItemSelection.Allocation.Type");
            stackOriginalInfoBottom.Children.Add(allocationTypeLabel);

            stackSelectBins.Children.Add(stackOriginalInfoBottom);

            // Weighing scale indicator
            var scaleIcon = new IconLabel
            {
                HeightRequest = 32,
                WidthRequest = 32,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsEnabled = false,
                InputTransparent = true,
                TextColor = Color.White,
                FontSize = 32
            };
            scaleIcon.SetBinding(IsVisibleProperty, "BinItemSelection.StockItem.IsEnableCatchWeight");
            scaleIcon.SetBinding(Label.TextProperty, new Binding("ScaleBalance", source: MaterialIcons.Instance));
            stackSelectBins.Children.Add(scaleIcon);

            // Quantity selection
            var quantityStack = new StackLayout
            {
                Margin = new Thickness(10, 0),
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start
            };

            var quantityGrid = new Grid
            {
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            quantityGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(90) });
            quantityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            quantityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            quantityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });

            var decreaseStack = new StackLayout();
            Grid.SetColumn(decreaseStack, 0);
            Grid.SetRow(decreaseStack, 0);
            var decreaseTap = new TapGestureRecognizer();
            decreaseTap.SetBinding(TapGestureRecognizer.CommandProperty, "BinItemSelection.DecreaseQuantityCommand");
            decreaseStack.GestureRecognizers.Add(decreaseTap);

            var minusIcon = new IconLabel
            {
                HeightRequest = 90,
                WidthRequest = 90,
                VerticalOptions = LayoutOptions.Center,
                IsEnabled = false,
                InputTransparent = true,
                TextColor = Color.White,
                FontSize = 90,
                AutomationId = "Minus"
            };
            minusIcon.SetBinding(Label.TextProperty, new Binding("MinusCircleOutline", source: MaterialIcons.Instance));
            decreaseStack.Children.Add(minusIcon);
            quantityGrid.Children.Add(decreaseStack);

            stockQuantityEntry = new StockQuantityEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(stockQuantityEntry, 1);
            Grid.SetRow(stockQuantityEntry, 0);
            stockQuantityEntry.SetBinding(StockQuantityEntry.ExpectedQuantityProperty, "BinItemSelection.QuantityRequested");
            stockQuantityEntry.SetValue(StockQuantityEntry.FontSizeProperty, 40d);
            stockQuantityEntry.SetValue(StockQuantityEntry.ShowExpectedQuantityProperty, true);
            stockQuantityEntry.SetBinding(StockQuantityEntry.QuantityChangedCommandProperty, "BinItemSelection.ChangeQuantityCommand");
            stockQuantityEntry.SetBinding(StockQuantityEntry.QuantityProperty, "BinItemSelection.QuantitySelected");
            stockQuantityEntry.SetBinding(StockQuantityEntry.TapValidationItemProperty, "BinItemSelection.StockItem");
            quantityGrid.Children.Add(stockQuantityEntry);

            var increaseStack = new StackLayout();
            Grid.SetColumn(increaseStack, 2);
            Grid.SetRow(increaseStack, 0);
            increaseStack.SetBinding(IsVisibleProperty, new Binding("AllowEntry", source: stockQuantityEntry));
            var increaseTap = new TapGestureRecognizer();
            increaseTap.SetBinding(TapGestureRecognizer.CommandProperty, "BinItemSelection.IncreaseQuantityCommand");
            increaseStack.GestureRecognizers.Add(increaseTap);

            var plusIcon = new IconLabel
            {
                HeightRequest = 90,
                WidthRequest = 90,
                VerticalOptions = LayoutOptions.Center,
                IsEnabled = false,
                InputTransparent = true,
                TextColor = Color.White,
                FontSize = 90,
                AutomationId = "Plus"
            };
            plusIcon.SetBinding(Label.TextProperty, new Binding("PlusCircleOutline", source: MaterialIcons.Instance));
            increaseStack.Children.Add(plusIcon);
            quantityGrid.Children.Add(increaseStack);

            var scanLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Scan",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 65
            };
            Grid.SetColumn(scanLabel, 2);
            Grid.SetRow(scanLabel, 0);
            scanLabel.SetBinding(IsVisibleProperty, new Binding("AllowEntry", converter: invertConverter, source: stockQuantityEntry));
            quantityGrid.Children.Add(scanLabel);

            quantityStack.Children.Add(quantityGrid);
            stackSelectBins.Children.Add(quantityStack);

            // Target bin selection
            var absoluteLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var contentStack = new StackLayout { Orientation = StackOrientation.Vertical };
            AbsoluteLayout.SetLayoutBounds(contentStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(contentStack, AbsoluteLayoutFlags.All);

            var targetBinScanLabel = new ScanLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };
            targetBinScanLabel.SetBinding(IsVisibleProperty, "ShowStandardBinSelection");
            targetBinScanLabel.SetValue(ScanLabel.TextProperty, "Select Target Bin");
            targetBinScanLabel.SetValue(ScanLabel.BarcodeTypeProperty, BarcodeType.Location);
            contentStack.Children.Add(targetBinScanLabel);

            var inspectionBinScanLabel = new ScanLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };
            inspectionBinScanLabel.SetBinding(IsVisibleProperty, "ShowInspectionBinSelection");
            inspectionBinScanLabel.SetValue(ScanLabel.TextProperty, "Select Inspection Bin");
            inspectionBinScanLabel.SetValue(ScanLabel.TextColorProperty, Color.Orange);
            inspectionBinScanLabel.SetValue(ScanLabel.BarcodeTypeProperty, BarcodeType.Location);
            contentStack.Children.Add(inspectionBinScanLabel);

            var selectedBinStack = new StackLayout();
            selectedBinStack.SetBinding(IsVisibleProperty, "ShowSelectedBin");

            BinSelectedScanLabel = new ScanLabel
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };
            BinSelectedScanLabel.SetBinding(IsVisibleProperty, "BinSelected");
            BinSelectedScanLabel.SetBinding(ScanLabel.TextProperty, "BinMovementDescription");
            BinSelectedScanLabel.SetBinding(ScanLabel.DisableTapGestureProperty, "DisableSelectingTargetBin");
            selectedBinStack.Children.Add(BinSelectedScanLabel);
            contentStack.Children.Add(selectedBinStack);

            // Shipping container
            var boxArrowLabel = new Label
            {
                Text = "▼",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 20, 0, 0)
            };
            boxArrowLabel.SetBinding(IsVisibleProperty, "IsBoxSelected");
            contentStack.Children.Add(boxArrowLabel);

            var boxStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 20, 0, 0)
            };
            boxStack.SetBinding(IsVisibleProperty, "IsBoxSelected");
            var clearBoxTap = new TapGestureRecognizer();
            clearBoxTap.SetBinding(TapGestureRecognizer.CommandProperty, "ClearShippingContainerCommand");
            boxStack.GestureRecognizers.Add(clearBoxTap);

            var boxIcon = new IconLabel
            {
                HeightRequest = 50,
                WidthRequest = 50,
                HorizontalOptions = LayoutOptions.Center,
                IsEnabled = false,
                InputTransparent = true,
                TextColor = Color.White,
                FontSize = 50
            };
            boxIcon.SetBinding(IsVisibleProperty, "IsBoxSelected");
            boxIcon.SetBinding(Label.TextProperty, "ShippingContainerIcon");
            boxStack.Children.Add(boxIcon);

            var boxNumberLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            boxNumberLabel.SetBinding(Label.TextProperty, "CurrentBox.Number");
            boxStack.Children.Add(boxNumberLabel);

            var clearBoxIcon = new IconLabel
            {
                HeightRequest = 28,
                WidthRequest = 28,
                HorizontalOptions = LayoutOptions.Center,
                IsEnabled = false,
                InputTransparent = true,
                TextColor = Color.White,
                FontSize = 26
            };
            clearBoxIcon.SetBinding(IsVisibleProperty, "IsBoxSelected");
            clearBoxIcon.SetBinding(Label.TextProperty, new Binding("CloseCircle", source: MaterialIcons.Instance));
            boxStack.Children.Add(clearBoxIcon);
            contentStack.Children.Add(boxStack);

            // Alternative bins
            var binList = new ListView
            {
                IsPullToRefreshEnabled = true,
                HasUnevenRows = true,
                RowHeight = -1
            };
            binList.SetBinding(ListView.ItemsSourceProperty, "ListItems");
            binList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            binList.SetBinding(ListView.IsRefreshingProperty, "IsBusy");
            binList.SetBinding(IsVisibleProperty, new Binding("BinSelected", converter: invertConverter));
            binList.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedItem", BindingMode.TwoWay));
            binList.Behaviors.Add(new ListViewDeselectBehavior());
            var binListTemplate = new ListItemTemplate { root = this };
            binList.ItemTemplate = new DataTemplate(binListTemplate.LoadDataTemplate);
            contentStack.Children.Add(binList);

            var noLocationsLabel = new FillLabel { Text = "No alternative locations for this Item." };
            noLocationsLabel.SetBinding(IsVisibleProperty, "NoBinSelectedAndListEmpty");
            contentStack.Children.Add(noLocationsLabel);

            // Serials
            var serialsContent = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
            serialsContent.SetBinding(IsVisibleProperty, "ShowSerials");

            SerialsView = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };

            var serialList = new SiListView
            {
                ItemTemplate = serialTemplateSelector,
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            serialList.SetBinding(ListView.ItemsSourceProperty, "BinItemSelection.TraceableItems");
            serialList.SetValue(SiListView.NoItemsTextProperty, "");
            serialList.Behaviors.Add(new ListViewDeselectBehavior());
            SerialsView.Children.Add(serialList);

            serialsContent.Content = SerialsView;
            contentStack.Children.Add(serialsContent);

            var serialStatusStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            serialStatusStack.SetBinding(IsVisibleProperty, "ShowSerials");

            var barcodeContent = new ContentView { WidthRequest = 32 };
            var barcodeStack = new StackLayout();
            var barcodeTap = new TapGestureRecognizer();
            barcodeTap.SetBinding(TapGestureRecognizer.CommandProperty, "BinItemSelection.ChangeQuantityCommand");
            barcodeStack.GestureRecognizers.Add(barcodeTap);

            var barcodeIcon = new IconLabel
            {
                HeightRequest = 32,
                WidthRequest = 32,
                VerticalOptions = LayoutOptions.Center,
                IsEnabled = false,
                InputTransparent = true,
                TextColor = Color.White,
                FontSize = 32
            };
            barcodeIcon.SetBinding(Label.TextProperty, new Binding("Barcode", source: MaterialIcons.Instance));
            barcodeStack.Children.Add(barcodeIcon);
            barcodeContent.Content = barcodeStack;
            serialStatusStack.Children.Add(barcodeContent);

            var serialStatusLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            serialStatusLabel.SetBinding(Label.TextProperty, "BinItemSelection.SerialStatus");
            var serialStatusTap = new TapGestureRecognizer();
            serialStatusTap.SetBinding(TapGestureRecognizer.CommandProperty, "BinItemSelection.ChangeQuantityCommand");
            serialStatusLabel.GestureRecognizers.Add(serialStatusTap);
            serialStatusStack.Children.Add(serialStatusLabel);
            contentStack.Children.Add(serialStatusStack);

            absoluteLayout.Children.Add(contentStack);

            // Floating buttons
            var sortButton = new FAB();
            sortButton.SetBinding(FAB.CommandProperty, "SortCommand");
            AbsoluteLayout.SetLayoutFlags(sortButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(sortButton, new Rectangle(0.75, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            sortButton.SetBinding(FAB.TextProperty, new Binding("ArrowUpDown", source: MaterialIcons.Instance));
            absoluteLayout.Children.Add(sortButton);

            var confirmButton = new FAB { AutomationId = "ConfirmButton" };
            confirmButton.SetBinding(IsVisibleProperty, "CommandsAvailable");
            confirmButton.SetBinding(FAB.CommandProperty, "ContinueCommand");
            AbsoluteLayout.SetLayoutFlags(confirmButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(confirmButton, new Rectangle(1, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            confirmButton.SetBinding(FAB.TextProperty, new Binding("ExitToApp", source: MaterialIcons.Instance));
            absoluteLayout.Children.Add(confirmButton);

            stackSelectBins.Children.Add(absoluteLayout);

            var baseView = new WMBaseView { ContainerContent = stackSelectBins };
            Content = baseView;
        }
    }
}
