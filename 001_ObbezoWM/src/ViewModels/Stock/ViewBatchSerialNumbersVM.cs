/*
 * Shows the batches or serial numbers held in one bin for one stock item, with a free-text filter.
 * The caller must set StockItem and BinItem before loading. LoadDataInternal derives the page
 * title and bin label from them, then fetches the items through DataService.GetTraceableItems.
 * Changes to FilterText re-filter the list through the instance's own PropertyChanged
 * subscription. Scans and item taps are accepted but do nothing, and ConfirmOKCommand just closes
 * the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
    public class ViewBatchSerialNumbersVM : WHListWithSearchVM<TraceableItem>, IScanHandler
    {
        #region "Properties"

        private string _pageTitle;
        public string PageTitle
        {
            get { return _pageTitle; }
            set
            {
                if (string.Equals(_pageTitle, value, StringComparison.Ordinal))
                    return; _pageTitle = value;
                OnPropertyChanged(nameof(PageTitle));
            }
        }

        private string _binItemName;
        public string BinItemName
        {
            get { return _binItemName; }
            set
            {
                if (string.Equals(_binItemName, value, StringComparison.Ordinal))
                    return; _binItemName = value;
                OnPropertyChanged(nameof(BinItemName));
            }
        }

        /// <summary>
        /// Plain public fields with no change notification. Both must be assigned before loading,
        /// and IsItemBatchWeightsEnabled reads StockItem directly, so it needs StockItem to be set.
        /// </summary>
        public StockItem StockItem;
        public BinItem BinItem;
        public bool IsItemBatchWeightsEnabled => StockItem.IsBatchWeightsEnabled;

        #endregion

        public override string LoadingMessage => "Loading Traceable Items";

        public ViewBatchSerialNumbersVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
            : base(ds, repo, errorHandler)
        {
            try
            {
                // Subscribes to its own notifications so that every FilterText change re-applies
                // the filter.
                PropertyChanged += ViewBatchSerialNumbersVMContainerSelectionVM_PropertyChanged;
            }
            catch (Exception e) { Resolve<IErrorHandler>().HandleError(e); }
        }

        private void ViewBatchSerialNumbersVMContainerSelectionVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(FilterText))
                    FilterList();
            }
            catch (Exception exc) { Resolve<IErrorHandler>().HandleError(exc); }
        }
        /// <summary>
        /// A null or empty filter clears filtering. Otherwise a predicate starting from true is
        /// combined with the item's own SearchFunction, compiled, and applied to ListItems.
        /// </summary>
        protected override void FilterList()
        {
            try
            {
                if (string.IsNullOrEmpty(FilterText))
                {
                    ListItems.ClearFilter();
                    return;
                }
                var predicate = PredicateBuilder.True<TraceableItem>();
                if (!string.IsNullOrEmpty(FilterText)) predicate = predicate.And(c => c.SearchFunction(c, this.FilterText));
                ListItems.Filter(predicate.Compile());
            }
            catch (Exception e) { Resolve<IErrorHandler>().HandleError(e); }
        }

        public async Task HandleScan(Barcode barcode)
        {
        }

        protected override async Task<IEnumerable<TraceableItem>> LoadDataInternal()
        {
            try
            {
                // Batch items get "Batches - " and every other traceable type gets "Serials - ".
                // For example, a batch item with code A100 shows "Batches - A100".
                if (this.StockItem.TraceableType == TraceableType.Batch)
                {
                    PageTitle = "Batches - " + StockItem.ItemCode;
                }
                else
                {
                    PageTitle = "Serials - " + StockItem.ItemCode;
                }

                BinItemName = "Bin: " + BinItem.Name;

                // The empty notInTheseLocations list is passed as the third argument, and the
                // stock item ID comes from BinItem rather than StockItem.
                var notInTheseLocations = new List<long>();
                // On any failure the error handler is called and null is returned instead of a
                // list.
                return await DataService.GetTraceableItems(BinItem.Name, BinItem.StockItemID, notInTheseLocations);               
            }
            catch (Exception e) { Resolve<IErrorHandler>().HandleError(e); return null; }
        }
        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Command(() =>
                {

                });
            }
        }
        /// <summary>
        /// Only pops the page and returns no result to the caller.
        /// </summary>
        public ICommand ConfirmOKCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                       await PopAsync();
                    }
                    catch (Exception e) { Resolve<IErrorHandler>().HandleError(e); }
                });
            }
        }
    }
}
