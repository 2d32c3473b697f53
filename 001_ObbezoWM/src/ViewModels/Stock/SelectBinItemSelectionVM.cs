/*
 * Lets the user pick one stock row from the bin named SelectedBinName and passes the picked
 * BinItemSelection to the caller's SuccessHandler. SelectedBinName must be set before loading,
 * because LoadDataInternal passes it to GetStockInBinsWithName. Rows are sorted by ItemCode. They
 * are filtered by the search text and, if set, by a list of allowed stock item IDs. A tap or a
 * stock or pallet scan both end in SuccessHandler. The list reloads whenever a
 * "BinItemSelectionListRefresh" message arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using MvvmHelpers;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
    public class SelectBinItemSelectionVM : WHListWithSearchVM<BinItemSelection>, IScanHandler
    {
		/// <summary>
		/// The caller sets this callback, and it receives the chosen row; a scan that matches no
		/// row passes null.
		/// </summary>
		public Action<BinItemSelection> SuccessHandler;

		public SelectBinItemSelectionVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator sic) : base(ds, repo, errorHandler)
		{
			StockItemCoordinator = sic;

            // Another screen can send this message to force a full reload of the bin contents.
            AddSubscription("BinItemSelectionListRefresh",async service =>
            {
                await LoadData(true);
            });
		}

		private IStockItemCoordinator stockItemCoordinator;
		private IStockItemCoordinator StockItemCoordinator
		{
			get => stockItemCoordinator;
			set
			{
				if (Equals(stockItemCoordinator, value))
				{
					return;
				}

				stockItemCoordinator = value;
				OnPropertyChanged();
			}
		}

		private List<long> stockItemsToFilter;
		/// <summary>
		/// Null means no restriction; a list keeps only rows whose StockItem.StockItemID it
		/// contains, so an empty list hides every row.
		/// </summary>
		public List<long> StockItemsToFilter
		{
			get => stockItemsToFilter;
			set
			{
				// Equals compares the list references, so a new list with the same IDs still
				// notifies, while changes made to the same list in place do not.
				if (Equals(stockItemsToFilter, value))
				{
					return;
				}

				stockItemsToFilter = value;
				OnPropertyChanged();
			}
		}

		private bool isShowFreeStockQuantity;
		public bool IsShowFreeStockQuantity
		{
			get => isShowFreeStockQuantity;
			set
			{
				if (isShowFreeStockQuantity == value)
				{
					return;
				}

				isShowFreeStockQuantity = value;
				OnPropertyChanged();
			}
		}

		private String selectedBinName;
		public string SelectedBinName
		{
			get => selectedBinName;
			set
			{
				// The ordinal comparison is case-sensitive, so "A1" replacing "a1" counts as a
				// change and notifies.
				if (String.Equals(selectedBinName, value, StringComparison.Ordinal))
				{
					return;
				}

				selectedBinName = value;
				OnPropertyChanged();
			}
		}

        /// <summary>
        /// The list starts hidden until HideList is set to false.
        /// </summary>
        bool _HideList = true;

        public bool HideList
        {
            get
            {
                return _HideList;
            }
            set
            {
                if (value != _HideList)
                {
                    _HideList = value;
                    OnPropertyChanged(nameof(HideList));
                }
            }
        }




		public override string LoadingMessage => "Loading Stock Items";

		protected override async Task<IEnumerable<BinItemSelection>> LoadDataInternal()
		{
			// The Pallet container type and the two true flags are passed unchanged, and only
			// SelectedBinName varies between loads.
			var stockInBin = await DataService.GetStockInBinsWithName(this.SelectedBinName, true, ShippingContainerType.Pallet, true);

			return stockInBin.OrderBy(o => o.ItemCode);
		}

		public override System.Windows.Input.ICommand ItemSelectedCommand
		{
			get
			{
				return new Command<BinItemSelection>(async (item) =>
				{
					this.SuccessHandler.Invoke(item);
				});
			}
		}

        public async Task HandleScan(Barcode barcode)
		{
			try
			{
				switch (barcode.Type)
				{
	            
					case BarcodeType.StockItem:
					case BarcodeType.Pallet:
						// Matches on the row's StockItemID against the barcode's ForeignID;
						// barcode types other than stock item and pallet fall through the switch
						// and are ignored.
						var found = this.ListItems.Where(c => c.StockItemID == barcode.ForeignID);
						this.SuccessHandler.Invoke(found.FirstOrDefault());
						break;
				}
			}
			catch (Exception ex)
			{
				Models.AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
			}
		}

	

		protected override void FilterList()
        {
            // Both conditions are ANDed. For example, text "abc" with the list [5] keeps only rows
            // that pass SearchFunction for "abc" and whose StockItem.StockItemID is 5.
            var predicate = PredicateBuilder.True<BinItemSelection>();

            if (!String.IsNullOrEmpty(FilterText))
            {
                predicate = predicate.And(c => c.SearchFunction(c, FilterText));
            }
			if(StockItemsToFilter != null)
			{
				predicate = predicate.And(c => this.StockItemsToFilter.Contains(c.StockItem.StockItemID));
			}

			ListItems.Filter(predicate.Compile());
        }

		
    }
}
