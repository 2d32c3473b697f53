/*
 * A bin item picker. The constructor copies the caller's handler, filter and display options onto
 * the view model and then starts a load. The search button clears the hidden list state and loads
 * again. Scans go straight to the view model, which passes the chosen line to the handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
	/// <summary>
	/// Lists the stock in one bin, like SelectStockItem; the tapped or scanned line goes to the
	/// caller's handler.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectBinItemSelection : ViewPage<SelectBinItemSelectionVM>, IScanHandler
	{
		/// <summary>
		/// Every option is set on the view model before LoadData runs, so the first load already
		/// uses the filter text, the item ID filter and the bin name.
		/// </summary>
		public SelectBinItemSelection(Action<BinItemSelection> SuccessHandler, string FilterText, bool HideList, List<long> StockItemsToFilter = null, bool IsShowFreeStockQuantity = false, string SelectedBinName = "", bool OnlyShowItemsWithFreeStock = false)
		{
			InitializeComponent();
			ViewModel.SuccessHandler = SuccessHandler;
			ViewModel.FilterText = FilterText;
			ViewModel.HideList = HideList;
			ViewModel.StockItemsToFilter = StockItemsToFilter;
			ViewModel.IsShowFreeStockQuantity = IsShowFreeStockQuantity;
			ViewModel.SelectedBinName = SelectedBinName;

			LoadData();
		}

		private async void LoadData()
		{
			try
			{
				await ViewModel.LoadData(false);
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}

		public async void SearchButtonClick(Object sender, EventArgs args)
		{
			try
			{
				// Searching always shows the list, even when the page was opened with HideList
				// set; the load then runs with the same argument as the first load.
				ViewModel.HideList = false;
				await ViewModel.LoadData(false);
			}
			catch (Exception ex)
			{
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}

		public async Task HandleScan(Barcode barcode)
		{
			await ViewModel.HandleScan(barcode);
		}
	}
}
