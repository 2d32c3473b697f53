/*
 * Lets the grouped stock-transfer page take barcode scans and builds the list cell that shows each
 * bin item group. Scans arrive through ProcessScan and go to HandleScannedContent, which parses
 * them as a number. The first scan becomes the shipping container ID while the view model has
 * none, and later scans go to ProcessBinScan. BinItemTemplate lazily builds one DataTemplate whose
 * factory, CreateBinItemCell, lays out a five-row grid bound to a BinItemSelectionGroup item, with
 * one icon whose visibility also depends on the page's own view model.
 */
using System;
using Acr.UserDialogs;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Stock;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Obbezo.WM.ViewModels.Stock;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferStockGrouped : ViewPage<TransferStockGroupedVM>, IScanHandler, IShippingContainer
    {
        /// <summary>
        /// Scans are taken from the warehouse data collection endpoint of the scan manager.
        /// </summary>
        public override BaseScanManager.DataCollectionEndpoints ScannerSource => BaseScanManager.DataCollectionEndpoints.Warehouse;
        /// <summary>
        /// Scans are accepted in every page state, so each one reaches HandleScannedContent.
        /// </summary>
        protected override bool CanProcessScans() => true;
        protected override void ProcessScan(string scannedContent) => HandleScannedContent(scannedContent);

        /// <summary>
        /// Blank or whitespace content is ignored. The content is parsed with Convert.ToInt64
        /// before either branch runs, so a non-numeric scan such as "AB12" throws. The catch below
        /// swallows that exception, and the scan neither sets a container nor reaches
        /// ProcessBinScan.
        /// </summary>
        protected void HandleScannedContent(string scannedContent)
        {
            if (!string.IsNullOrWhiteSpace(scannedContent))
            {
                try
                {
                    long scannedId = Convert.ToInt64(scannedContent);

                    // Null and zero both count as no container yet. A scan of "0" stores zero, so
                    // the next scan is again taken as a container.
                    if (ViewModel.ShippingContainerID == null || ViewModel.ShippingContainerID == 0)
                    {
                        // The ID is stored before BarcodeScan is called, and .Value cannot be null
                        // here because it was just assigned.
                        ViewModel.ShippingContainerID = scannedId;
                        ShippingContainerManager.BarcodeScan(ViewModel.ShippingContainerID.Value);
                        ShowShippingContainerBarcodeEntry();
                        EntryShippingContainer.Unfocus();
                    }
                    else
                    {
                        // Once a container is set, every further numeric scan comes here, and the
                        // parsed value is not passed on.
                        ProcessBinScan(new object(), false);
                    }
                }
                catch (Exception)
                {
                    //Nothing
                }
            }
        }

        private DataTemplate _binItemTemplate;

        /// <summary>
        /// The template is built on first access and reused afterwards, so all cells come from one
        /// template and CreateBinItemCell runs for each cell the list creates.
        /// </summary>
        protected DataTemplate BinItemTemplate => _binItemTemplate ?? (_binItemTemplate = new DataTemplate(CreateBinItemCell));

        private BaseViewCell CreateBinItemCell()
        {
            var grid = new Grid
            {
                Margin = new Thickness(0d, 10d)
            };
            // Row 0 is fixed at 25 units for the code and quantity. Rows 1 and 2 share the
            // remaining height equally for the name and allocation types. Rows 3 and 4 size to the
            // catch-weight icon and the box details. Column 0 takes the free width and column 1
            // sizes to the quantity.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var itemCodeLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Accent
            };
            itemCodeLabel.SetBinding(Label.TextProperty, nameof(BinItemSelectionGroup.ItemCode));
            Grid.SetRow(itemCodeLabel, 0);
            Grid.SetColumn(itemCodeLabel, 0);
            grid.Children.Add(itemCodeLabel);

            var quantityLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End
            };
            // The format drops trailing zeros and keeps at most five decimals, so 3.0 shows "3",
            // 12.50 shows "12.5" and 1.1234567 shows "1.12346".
            quantityLabel.SetBinding(Label.TextProperty, new Binding(nameof(BinItemSelectionGroup.QuantityRequested), stringFormat: "{0:0.#####}"));
            Grid.SetRow(quantityLabel, 0);
            Grid.SetColumn(quantityLabel, 1);
            grid.Children.Add(quantityLabel);

            var itemNameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            itemNameLabel.SetBinding(Label.TextProperty, nameof(BinItemSelectionGroup.ItemName));
            Grid.SetRow(itemNameLabel, 1);
            Grid.SetColumn(itemNameLabel, 0);
            Grid.SetColumnSpan(itemNameLabel, 2);
            grid.Children.Add(itemNameLabel);

            var allocationTypesLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            // This label spans both columns of row 2 and is right-aligned, so the inspection icon
            // placed in column 0 of the same row sits at its left without a row of its own.
            allocationTypesLabel.SetBinding(Label.TextProperty, nameof(BinItemSelectionGroup.AllocationTypes));
            Grid.SetRow(allocationTypesLabel, 2);
            Grid.SetColumn(allocationTypesLabel, 0);
            Grid.SetColumnSpan(allocationTypesLabel, 2);
            grid.Children.Add(allocationTypesLabel);

            var inspectionIcon = new IconLabel
            {
                HeightRequest = 28d,
                WidthRequest = 28d,
                HorizontalOptions = LayoutOptions.Start,
                IsEnabled = false,
                TextColor = Color.White,
                FontSize = 26d
            };
            inspectionIcon.SetBinding(IsVisibleProperty, nameof(BinItemSelectionGroup.InspectionRequiredBin));
            // The glyph comes from the shared MaterialIcons instance rather than the row item, so
            // every cell shows the same icon.
            inspectionIcon.SetBinding(Label.TextProperty, new Binding(nameof(MaterialIcons.ClipboardCheckOutline), source: MaterialIcons.Instance));

            var inspectionView = new ContentView
            {
                Content = inspectionIcon
            };
            // The source is the page, so the path reads the page's view model rather than the row
            // item. The icon shows only when both this page-level flag and the item's
            // InspectionRequiredBin are true, because a hidden wrapper hides its child.
            inspectionView.SetBinding(IsVisibleProperty, new Binding("BindingContext.InspectionRequiredIconVisible", source: this));
            Grid.SetRow(inspectionView, 2);
            Grid.SetColumn(inspectionView, 0);
            grid.Children.Add(inspectionView);

            var catchWeightIcon = new IconLabel
            {
                HeightRequest = 28d,
                WidthRequest = 28d,
                HorizontalOptions = LayoutOptions.Start,
                IsEnabled = false,
                InputTransparent = true,
                TextColor = Color.White,
                FontSize = 28d
            };
            // InputTransparent lets taps on the icon pass through to the cell.
            catchWeightIcon.SetBinding(IsVisibleProperty, nameof(BinItemSelectionGroup.CatchWeightEnabled));
            catchWeightIcon.SetBinding(Label.TextProperty, new Binding(nameof(MaterialIcons.ScaleBalance), source: MaterialIcons.Instance));
            Grid.SetRow(catchWeightIcon, 3);
            Grid.SetColumn(catchWeightIcon, 0);
            grid.Children.Add(catchWeightIcon);

            var boxLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            // The whole box row, holding the container icon and box number, is hidden when the
            // item's BoxVisible is false.
            boxLayout.SetBinding(IsVisibleProperty, nameof(BinItemSelectionGroup.BoxVisible));
            Grid.SetRow(boxLayout, 4);
            Grid.SetColumn(boxLayout, 0);

            var shippingContainerIcon = new IconLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Start
            };
            // The font size is computed for this element after construction, unlike the labels,
            // which use the Label type.
            shippingContainerIcon.FontSize = Device.GetNamedSize(NamedSize.Small, shippingContainerIcon);
            shippingContainerIcon.SetBinding(Label.TextProperty, nameof(BinItemSelectionGroup.ShippingContainerIcon));
            boxLayout.Children.Add(shippingContainerIcon);

            var boxNumberLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Start
            };
            boxNumberLabel.SetBinding(Label.TextProperty, nameof(BinItemSelectionGroup.BoxNumber));
            boxLayout.Children.Add(boxNumberLabel);

            grid.Children.Add(boxLayout);

            var viewCell = new BaseViewCell
            {
                StyleId = "viewCell",
                View = grid
            };

            return viewCell;
        }
    }
}
