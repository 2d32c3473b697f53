/*
 * Shows a stock item enquiry as a tabbed page that passes scans, menu taps and filter resets to a
 * view model, which it keeps both as binding context and in _vm. OnAppearing sets LoadStock and
 * calls LoadData every time the page shows, so data is reloaded on each return to it. A scan goes
 * to GetSelectedItem, and the list selection is cleared when that reports no match.
 * CreateBatchItemCell builds a list cell in code, with labels bound to the properties of a batch
 * item.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Obbezo.WM.Classses;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StockItemEnquiry : TabbedPage, IScanHandler
	{
		//Declare ViewModel
		private StockItemEnquiryViewModel _vm;

		public StockItemEnquiry()
		{
			InitializeComponent();
			// The object from StockItemEnquiryViewModel.I becomes the binding context, and the
			// cast on the next line throws if it is not a StockItemEnquiryViewModel.
			BindingContext = StockItemEnquiryViewModel.I(Navigation);
			_vm = (StockItemEnquiryViewModel)BindingContext;
		}

		/// <summary>
		/// Runs on each layout pass, including after rotation, so the tab font size is recomputed
		/// from the current width and height.
		/// </summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			//Amend tab width based on device screen width
			tbcTabs.FontSize = Tools.GetTabFontSize(width, height);
		}

		protected override void OnAppearing()
		{
			//Call base
			base.OnAppearing();

			//Update ViewModel LoadStock with value passed from main menu
			_vm.LoadStock = true;

			//Load data from database
			_vm.LoadData();
		}
	

		/// <summary>
		/// Scanner callback from IScanHandler. A false result from GetSelectedItem means no match,
		/// so the stale list selection is dropped. Scan is cleared in both cases, so the next scan
		/// starts from an empty value.
		/// </summary>
		public void HandleScan(string result) {
			//Pass to correct record selection method
			if (!_vm.GetSelectedItem(result)) {
				//No data found, clear current selection
				lstData.SelectedItem = null;
			}

			//Clear scanned value
			_vm.Scan = "";
		}

		/// <summary>
		/// The selection is dropped as well, so no row stays highlighted from before the reset.
		/// </summary>
		private void Reset_Clicked(object sender, EventArgs e) {
			//Update ItemsMatching with complete list
			_vm.LoadResults(_vm.FltStock);

			//Clear ListView selected item
			lstData.SelectedItem = null;
		}

		/// <summary>
		/// The popup gets the ItemId of CurrentBatchItem, so a batch item must be current before
		/// this menu item is used. The push is not awaited, so the menu item is re-enabled as soon
		/// as the popup starts.
		/// </summary>
		private void MnuUseByDate_Clicked(object sender, EventArgs e) {
			//Display use by date menu item page
			Navigation.PushPopupAsync(
				new Tabbed.PopupPages.ProductUseByPage(
					_vm.CurrentBatchItem.ItemId
				)
			);

			((MenuItem)sender).IsEnabled = true;
		}

		/// <summary>
		/// Builds a two-row cell. Identification, weight and bin go on the top row, and quantity,
		/// use-by and sell-by go below it.
		/// </summary>
		private ViewCell CreateBatchItemCell() {
			//Grid holding the batch details
			var grid = new Grid { Margin = new Thickness(0, 10) };
			// Rows are fixed at 25 and 50 units. The middle column is fixed at 120, and the two
			// star columns share the rest of the width equally.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			//Identification number
			var lblIdentification = new Label {
				HorizontalOptions = LayoutOptions.StartAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				TextColor = Color.Accent
			};
			Grid.SetRow(lblIdentification, 0);
			Grid.SetColumn(lblIdentification, 0);
			Grid.SetColumnSpan(lblIdentification, 2);
			lblIdentification.SetBinding(Label.TextProperty, "IdentificationNo");
			grid.Children.Add(lblIdentification);

			//Batch weight, shown only when batch weights are enabled
			var lblWeight = new Label {
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Start
			};
			Grid.SetRow(lblWeight, 0);
			Grid.SetColumn(lblWeight, 1);
			// The format shows up to five decimals and drops trailing zeros, so 2.5 shows as "Wt:
			// 2.5" and 1.123456 as "Wt: 1.12346".
			lblWeight.SetBinding(Label.TextProperty, new Binding("BatchWeightAvailable", stringFormat: "Wt: {0:0.#####}"));
			// Visibility is read from the binding context of Info, not from the cell's item, so
			// one page-level setting shows or hides the weight on every row.
			lblWeight.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.IsItemBatchWeightsEnabled", source: Info));
			grid.Children.Add(lblWeight);

			//Bin name
			var lblBin = new Label {
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				TextColor = Color.Accent
			};
			Grid.SetRow(lblBin, 0);
			Grid.SetColumn(lblBin, 1);
			// Spanning columns 1 and 2 lets the bin name reach the right edge of the cell.
			Grid.SetColumnSpan(lblBin, 2);
			lblBin.SetBinding(Label.TextProperty, "CurrentBinItem.Name");
			grid.Children.Add(lblBin);

			//Quantity available
			var lblQuantity = new Label {
				HorizontalOptions = LayoutOptions.StartAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Start
			};
			Grid.SetRow(lblQuantity, 1);
			Grid.SetColumn(lblQuantity, 0);
			lblQuantity.SetBinding(Label.TextProperty, "QuantityAvailable");
			grid.Children.Add(lblQuantity);

			//Use by date
			var lblUseBy = new Label {
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Start
			};
			Grid.SetRow(lblUseBy, 1);
			Grid.SetColumn(lblUseBy, 1);
			// The date shows the day without a leading zero, a two-digit month and a two-digit
			// year, joined by the current culture's date separator. The label hides when
			// UseByDateVisible is false.
			lblUseBy.SetBinding(Label.TextProperty, new Binding("UseByDate", stringFormat: "Use by: {0:d/MM/yy}"));
			lblUseBy.SetBinding(VisualElement.IsVisibleProperty, "UseByDateVisible");
			grid.Children.Add(lblUseBy);

			//Sell by date
			var lblSellBy = new Label {
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				VerticalTextAlignment = TextAlignment.Start
			};
			Grid.SetRow(lblSellBy, 1);
			Grid.SetColumn(lblSellBy, 2);
			// Uses the same date format as use-by, with visibility driven by SellByDateVisible.
			lblSellBy.SetBinding(Label.TextProperty, new Binding("SellByDate", stringFormat: "Sell by: {0:d/MM/yy}"));
			lblSellBy.SetBinding(VisualElement.IsVisibleProperty, "SellByDateVisible");
			grid.Children.Add(lblSellBy);

			// The grid is wrapped in a vertical StackLayout, which becomes the cell's View.
			var stack = new StackLayout {
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Orientation = StackOrientation.Vertical
			};
			stack.Children.Add(grid);

			return new ViewCell { View = stack };
		}
	}
}
