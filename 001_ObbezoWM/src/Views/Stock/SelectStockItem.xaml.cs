using System;
using System.Collections.Generic;
using Autofac;
using FormsToolkit;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels;
using Obbezo.WM.ViewModels.Stock;
using StockItemWarehouseQuantity = Obbezo.WM.Models.Stock.StockItemWarehouseQuantity;

namespace Obbezo.WM.Views.Stock
{
	public partial class SelectStockItem : ViewPage<SelectStockItemVM>
	{
		/// <summary>
		/// Sets every argument on the view model before the first load, so the filters, bin name
		/// and callback are ready when LoadData runs.
		/// </summary>
		public SelectStockItem(Action<StockItemWarehouseQuantity> SuccessHandler, string FilterText, bool HideList, List<long> StockItemsToFilter = null, bool IsShowFreeStockQuantity = false, string SelectedBinName = "", bool OnlyShowItemsWithFreeStock = false)
		{
			InitializeComponent();
			ViewModel.SuccessHandler = SuccessHandler;
			ViewModel.FilterText = FilterText;
			ViewModel.HideList = HideList;
			ViewModel.StockItemsToFilter = StockItemsToFilter;
			ViewModel.IsShowFreeStockQuantity = IsShowFreeStockQuantity;
			ViewModel.OnlyShowItemsWithFreeStock = OnlyShowItemsWithFreeStock;
			ViewModel.SelectedBinName = SelectedBinName;

			// Starts the load without waiting, so the constructor returns before the data arrives.
			LoadData();
		}

		private async void LoadData()
		{
			await ViewModel.LoadData(false);
		}

		public async void SearchButtonClick(Object sender, EventArgs args)
		{
			try
			{
				// Clearing HideList before reloading makes a search show the list even if the page
				// opened with it hidden.
				ViewModel.HideList = false;
				await ViewModel.LoadData(false);
			}
			catch (Exception ex)
			{
				// Errors from the reload go to the container's IErrorHandler instead of leaving
				// this async void handler.
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}
	}
}
