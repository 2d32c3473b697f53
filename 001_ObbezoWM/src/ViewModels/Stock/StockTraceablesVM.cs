/*
 * Shows the batch and serial (traceable) records for one stock item as a searchable list built on
 * WHListWithSearchVM. The item ID and stock-item coordinator come in through the constructor, or
 * through the Factory delegate, which needs only the item ID. LoadDataInternal fetches the
 * traceables for ItemID and drops those whose current bin is a pick bin, a pack bin or has bin
 * priority 8. FilterList then narrows the loaded list by the search text, which ApplyFilter can
 * set from outside.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obbezo.WM.ViewModels.Base;
using System.Linq;
using System.Linq.Expressions;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Classes;
using Xamarin.Forms;
using System.Windows.Input;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Autofac;
using Obbezo.WM.Classses;
using System.ComponentModel;

namespace Obbezo.WM.ViewModels.Stock
{
    public class StockTraceablesVM : WHListWithSearchVM<TraceableItem>, IScanHandler
    {
		/// <summary>
		/// Autofac delegate-factory signature, so callers supply only the item ID and the container
		/// fills in the service arguments.
		/// </summary>
		public delegate StockTraceablesVM Factory(long itemID);


		private long _itemID;
		/// <summary>
		/// Item whose traceables LoadDataInternal requests; change notification is raised only when
		/// the value actually differs.
		/// </summary>
		public long ItemID
		{
			get { return _itemID; }
			set
			{
				if (_itemID == value) return;
				_itemID = value;
				this.OnPropertyChanged("ItemID");
			}
		}


		private IStockItemCoordinator _StockItemCoordinator;
		private IStockItemCoordinator StockItemCoordinator
		{
			get { return _StockItemCoordinator; }
			set
			{
				if (object.Equals(_StockItemCoordinator, value)) return;
				_StockItemCoordinator = value;
				this.OnPropertyChanged("StockItemCoordinator");
			}
		}

        public override string LoadingMessage
        {
            get
            {
                return "Loading Batch/Serials";
            }
        }

        public StockTraceablesVM(IWABDataService oService, IAsyncLocalRepository repo, IErrorHandler errorHandler, 
								IStockItemCoordinator sic, 
								IPickCoordinator pickCoordinator,
								long itemID) : base(oService, repo, errorHandler)
        {
            try
            {
				StockItemCoordinator = sic;
				ItemID = itemID;

            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

		/// <summary>
		/// Stores the text in the base FilterText and reapplies the filter at once, so code outside
		/// the view can drive the search.
		/// </summary>
		public void ApplyFilter(string FilterText)
        {
            try
            {
                this.FilterText = FilterText;
                FilterList();
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }

        }

        /// <summary>
        /// Null or empty text clears the filter so every loaded item shows; otherwise an item stays
        /// when its own SearchFunction accepts the text.
        /// </summary>
        protected override void FilterList()
        {
            try
            {
                if (string.IsNullOrEmpty(FilterText))
                {
                    ListItems.ClearFilter();
                }
                else
                {
                    // Starting from an always-true predicate lets conditions be And-ed on before
                    // the expression is compiled into the delegate ListItems.Filter takes.
                    Expression<Func<TraceableItem, bool>> filter = PredicateBuilder.True<TraceableItem>();

                    if (!string.IsNullOrEmpty(FilterText))
                        filter = filter.And(c => c.SearchFunction(c, this.FilterText));

                    ListItems.Filter(filter.Compile());
                }
            }
            catch (System.Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }

        }

        /// <summary>
        /// Passes an empty string and an empty ID list as the other lookup arguments, so the result
        /// depends only on ItemID.
        /// </summary>
        protected override async Task<IEnumerable<TraceableItem>> LoadDataInternal()
        {
            try
            {
				var l = new List<long>();
                return
					(await DataService.GetTraceableItems("", ItemID, l))
					.Where(w => !PickingTools.IsAPickBin(w.CurrentBinItem?.Name))
					.Where(w => w.CurrentBinItem?.BinPriority != 8)
					.Where(w => !PickingTools.IsAPackBin(w.CurrentBinItem?.Name));
            }
            catch (Exception ex)
            {
                // Errors are reported through the container-resolved handler rather than rethrown,
                // and the caller gets null instead of a list.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                return null;
            }
        }

        public async Task HandleScan(Barcode barcode)
        {

        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Command(() =>
                {
                    return;
                });
            }
        }


    }
}
