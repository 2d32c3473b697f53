/*
 * Backs a searchable stock-item picker for the signed-in user's warehouse. LoadDataInternal
 * fetches item and quantity rows from the stock coordinator, optionally fills in quantities for
 * SelectedBinName, then narrows the rows by free stock and by an ID list. FilterList applies text,
 * in-stock and ID predicates over the loaded rows. The flags read during loading must be set
 * before loading, because changing them later does not reload. Tapping a row closes the page and
 * passes that row to SuccessHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Infrastructure;
using System.Windows.Input;
using Xamarin.Forms;
using System.Linq.Expressions;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Context;
using Acr.UserDialogs;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;


namespace Obbezo.WM.ViewModels.Stock
{
    public class SelectStockItemVM : WHListWithSearchVM<StockItemWarehouseQuantity>
    {
        IStockItemCoordinator stockItemCoordinator;
        /// <summary>
        /// Receives the chosen row after the page is popped; it is called without a null check, so
        /// it must be assigned before a row can be picked.
        /// </summary>
        public Action<StockItemWarehouseQuantity> SuccessHandler;

        /// <summary>
        /// When non-null, only rows whose StockItem.StockItemID is in this list are kept, both at
        /// load time and in FilterList; null means no ID restriction, while an empty list hides
        /// every row.
        /// </summary>
        List<long> _stockItemsToFilter;
        bool _isShowFreeStockQuantity;
        bool _onlyShowItemsWithFreeStock;
        private string _selectedBinName;
        bool _HideList = true;

        public SelectStockItemVM(
            IWABDataService ds,
            IAsyncLocalRepository repo,
            IErrorHandler errorHandler,
            IStockItemCoordinator sic) : base(ds, repo, errorHandler)
        {
            StockItemCoordinator = sic;
        }

        IStockItemCoordinator StockItemCoordinator
        {
            get
            {
                return stockItemCoordinator;
            }
            set
            {
                if (Equals(stockItemCoordinator, value)) return;
                stockItemCoordinator = value;
                OnPropertyChanged("StockItemCoordinator");
            }
        }

        public List<long> StockItemsToFilter
        {
            get
            {
                return _stockItemsToFilter;
            }
            set
            {
                if (Equals(_stockItemsToFilter, value)) return;
                _stockItemsToFilter = value;
                OnPropertyChanged();
            }
        }

        public bool IsShowFreeStockQuantity
        {
            get
            {
                return _isShowFreeStockQuantity;
            }
            set
            {
                if (_isShowFreeStockQuantity == value) return;
                _isShowFreeStockQuantity = value;
                OnPropertyChanged();
            }
        }

        public bool OnlyShowItemsWithFreeStock
        {
            get
            {
                return _onlyShowItemsWithFreeStock;
            }
            set
            {
                if (_onlyShowItemsWithFreeStock == value) return;
                _onlyShowItemsWithFreeStock = value;
                OnPropertyChanged();
            }
        }

        public string SelectedBinName
        {
            get
            {
                return _selectedBinName;
            }
            set
            {
                if (String.Equals(_selectedBinName, value)) return;
                _selectedBinName = value;
                OnPropertyChanged();
            }
        }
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



        bool _InStockOnly = false;
        public bool InStockOnly
        {
            get
            {
                return _InStockOnly;
            }
            set
            {
                if (value != _InStockOnly)
                {
                    _InStockOnly = value;

                    OnPropertyChanged(nameof(InStockOnly));
                    // Unlike the other flags, this one reapplies FilterList at once, so toggling
                    // it takes effect without a reload.
                    FilterList ();
                }
            }
        }


        public override string LoadingMessage
        {
            get { return "Loading Stock Items"; }
        }

        protected override async Task<IEnumerable<StockItemWarehouseQuantity>> LoadDataInternal()
        {
            // Rows always come from the current login's warehouse; the steps below only enrich or
            // narrow this set, in this order.
            var items = await StockItemCoordinator.GetStockItemWarehouseQuantitiesToPopulate(Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID);

            if (IsShowFreeStockQuantity)
            {
                // Quantities are filled in only when requested, and only for SelectedBinName; the
                // free-stock filter below drops any row whose WarehouseItemQuantity is null.
                await StockItemCoordinator.PopulateStockItemWarehouseQuantities(items, Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID, SelectedBinName);
            }

            if (OnlyShowItemsWithFreeStock)
            {
                // Example: rows with FreeStock 0, 3 and a null quantity leave only the row with 3.
                items = new FilterableObservableCollection<StockItemWarehouseQuantity>(items.Where(w => w.WarehouseItemQuantity != null && w.WarehouseItemQuantity.FreeStock > 0));
            }

            if (StockItemsToFilter != null)
            {
                // Each narrowing step builds a new collection rather than altering the fetched
                // one.
                items = new FilterableObservableCollection<StockItemWarehouseQuantity>(items.Where(w => StockItemsToFilter.Contains(w.StockItem.StockItemID)));
            }

            return items;
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                // A new command is built on each get, and the page is popped before SuccessHandler
                // runs.
                return new Command<StockItemWarehouseQuantity>(async item =>
                {
                    await PopAsync();
                    SuccessHandler(item);
                });
            }
        }

        protected override void FilterList()
        {
            // With no search text and the toggle off, the filter is cleared; the ID restriction
            // still holds because LoadDataInternal already applied it to the loaded rows.
            if (String.IsNullOrEmpty(FilterText) && !InStockOnly)
            {
                ListItems.ClearFilter();
                return;
            }

            // Predicates start from an always-true seed and are AND-combined, so each active
            // condition narrows further. Example: text "bolt" with InStockOnly on keeps only rows
            // that match the search and have Quantity > 0.
            Expression<Func<StockItemWarehouseQuantity, Boolean>> filter = PredicateBuilder.True<StockItemWarehouseQuantity>();

            if (!String.IsNullOrEmpty(FilterText))
            {
                filter = filter.And(c => c.SearchFunction(c, FilterText));
            }

            if (InStockOnly)
            {
                // This toggle tests Quantity, whereas OnlyShowItemsWithFreeStock tests FreeStock.
                filter = filter.And(c => c.WarehouseItemQuantity != null && c.WarehouseItemQuantity.Quantity > 0);
            }

            if (StockItemsToFilter != null)
            {
                filter = filter.And(c => StockItemsToFilter.Contains(c.StockItem.StockItemID));
            }

            // The combined expression is compiled on every call and handed to ListItems as a plain
            // delegate.
            ListItems.Filter(filter.Compile());
        }
    }
}
