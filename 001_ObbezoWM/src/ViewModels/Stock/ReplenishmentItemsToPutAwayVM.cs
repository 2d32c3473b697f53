/*
 * Drives the list of a replenishment's lines waiting to be put away, loaded for the
 * ObbezoWABReplenish held by the parent ReplenishmentItemsVM. Each load resets BinFilter to empty
 * and fetches the lines from the data service. Setting BinFilter re-filters the in-memory list by
 * each line's target bin and decides whether a bin scan is still required. A Location scan sets
 * the bin and opens the transfer page when exactly one line remains. A stock item or alias scan
 * after that adds one to the first matching line's selected quantity and opens the transfer page
 * toward that line's target bin.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Factories;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using SuaveControls.FloatingActionButton;
using Obbezo.WM.Views.Stock;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Obbezo.WM.ViewModels.Stock
{
    public class ReplenishmentItemsToPutAwayVM : WHListVM<BinItemSelection>, IScanHandler
    {
        #region Fields

        /// <summary>
        /// Shared with the pick list; its ObbezoWABReplenish must be assigned before a load, since
        /// LoadDataInternal reads its ID without a null check.
        /// </summary>
        private ReplenishmentItemsVM _ReplenishmentItemsVM;
        private string _BinFilter;
        private bool _BinFilterVisible;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Target bin name from a Location scan; null or "" means unfiltered. Each real change
        /// notifies itself and IsScanTargetBinRequired and re-runs FilterList.
        /// </summary>
        public string BinFilter
        {
            get => _BinFilter;
            set
            {
                if (string.Equals(_BinFilter, value, StringComparison.Ordinal))
                    return;

                // A whitespace-only value shows the filter, yet IsScanTargetBinRequired still
                // treats it as no bin.
                BinFilterVisible = !string.IsNullOrEmpty(value);
                if (value != _BinFilter)
                {
                    _BinFilter = value;
                    OnPropertyChanged(nameof(IsScanTargetBinRequired));
                    OnPropertyChanged();

                    FilterList();
                }
            }
        }

        public bool BinFilterVisible
        {
            get => _BinFilterVisible;
            set
            {
                if (_BinFilterVisible == value) return;

                _BinFilterVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True for a null, empty or whitespace BinFilter; HandleScan refuses item scans while it
        /// holds. Its change notice comes from the BinFilter setter.
        /// </summary>
        public bool IsScanTargetBinRequired
        {
            get
            {
                // BinFilter is null until the first LoadDataInternal sets it to "".
                if (string.IsNullOrWhiteSpace(BinFilter))
                    return true;

                return false;
            }
        }

        #endregion Properties

        #region Constructors

        public ReplenishmentItemsToPutAwayVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, ReplenishmentItemsVM replenishmentItemsVM)
            : base(ds, repo, errorHandler)
        {
            try
            {
                _ReplenishmentItemsVM = replenishmentItemsVM;

                // Reloads through the base LoadData(true) whenever a message is published under
                // this key.
                AddSubscription("ReplenishmentToPutAwayRefresh", async service => await LoadData(true));
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "");
            }
        }

        #endregion Constructors

        #region Overrides

        public override string LoadingMessage => "Loading Replenishments To Put Away";

        protected async override Task<System.Collections.Generic.IEnumerable<BinItemSelection>> LoadDataInternal()
        {
            try
            {
                // Every reload starts unfiltered; the first load moves BinFilter from null to "",
                // which counts as a change and clears any list filter.
                BinFilter = "";

                // Unlike the pick list, no row count is kept for this list.
                return await DataService.GetObbezoWABReplenishToPutAway(_ReplenishmentItemsVM.ObbezoWABReplenish.ObbezoWABReplenishID);
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "");
            }
            // Reached only after an exception has gone to the error handler, so the caller
            // receives null.
            return null;
        }

        protected override void FilterList()
        {
            if (string.IsNullOrEmpty(BinFilter))
            {
                ListItems.ClearFilter();

                return;
            }

            Expression<Func<BinItemSelection, bool>> criteria = PredicateBuilder.True<BinItemSelection>();

            if (!string.IsNullOrEmpty(BinFilter))
            {
                // Matches on the line's target bin through SearchFunctionByTargetBinName, so a
                // scanned location selects the lines to be put into it, not taken from it.
                criteria = criteria.And(c => c.SearchFunctionByTargetBinName(c, BinFilter));
            }

            //Performance is really bad when using a query to expand and filter the list, so filter against in memory list.
            ListItems.Filter(criteria.Compile());
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                // A new command is built on each read; it opens the transfer page only when the
                // item's ItemCanTapHandler allows the tap.
                return new Command<BinItemSelection>(async item =>
                {
                    if (await item.StockItem.ItemCanTapHandler.CanTapSelection(item.StockItem))
                    {
                        // The tapped row's own TargetBinName goes in the place where the pick list
                        // passes "Picked:Replen", with its bin name and the Replenish reason.
                        var transferStockPage = await AppContainer.Container.Resolve<TransferStockPageFactory>().GetPage(new List<BinItemSelection> { item },
                        item.BinItem.Name, null, item.TargetBinName, null, StockListReason.Replenish);

                        await PushAsync(transferStockPage);
                    }
                });
            }
        }

        #endregion Overrides

        #region Commands

        public ICommand ActionReceiptItems => null;

        public ICommand BinFilterCommand
        {
            get
            {
                return new Command(() =>
                {
                    BinFilter = "";

                });
            }
        }

        #endregion Commands

        #region Methods

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.StockItem:
                    case BarcodeType.ProductAlias:
                        {

                            if (!IsScanTargetBinRequired) //Only scan items if the target bin has been chosen - list is filtered on the bin
                            {
                                //Check if the stock item scanned is in the list
                                var items = ListItems.Where(w => w.StockItemID == barcode.ForeignID).ToList();

                                if (items.Count > 0)
                                {
                                    // Each scan adds one to the first matching row before the page
                                    // opens; for example, a row at 0 that is scanned twice reaches
                                    // 2. When several rows share the StockItemID, only the first
                                    // is touched.
                                    items[0].QuantitySelected += 1;
                                    var page = await AppContainer.Container.Resolve<TransferStockPageFactory>().GetPage(new List<BinItemSelection> { items[0] },
                                   items[0].BinItem.Name, null, items[0].TargetBinName, null, StockListReason.Replenish);
                                    await PushAsync(page);
                                }
                                else
                                {
                                    // The item code is looked up only for the message; an item
                                    // missing from the local repository gives a null name and the
                                    // alert shows empty quotes.
                                    string name = (await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == barcode.ForeignID))?.ItemCode;

                                    if (string.IsNullOrEmpty(BinFilter))
                                        RequestAlert("Not Recognised", "Stock Item '" + name + "' not found on this replenishment.", "OK", WMSoundPlayer.Sounds.Attention);
                                    else
                                        RequestAlert("Not Recognised", "Stock Item '" + name + "' in bin '" + BinFilter + "' not found on this replenishment.", "OK", WMSoundPlayer.Sounds.Attention);
                                }

                            }
                            else
                            {
                                RequestAlert("No Bin Selected", "You must scan the bin before the Stock Item.", "OK", WMSoundPlayer.Sounds.Attention);

                            }
                            break;
                        }
                    case BarcodeType.Location:
                        {
                            //Scanned a bin - filter on it
                            BinFilter = barcode.DisplayName;
                            // The setter returns early when the same bin is scanned again, so this
                            // call makes sure the list is filtered before the count is checked.
                            FilterList();

                            //If there is only one location shown, just go into it
                            if (ListItems.Count == 1)
                            {
                                // Exactly one remaining row opens straight away, toward its own
                                // target bin; zero or several rows leave the filtered list for the
                                // user.
                                var page = await AppContainer.Container.Resolve<TransferStockPageFactory>().GetPage(new List<BinItemSelection> { ListItems[0] },
                                ListItems[0].BinItem.Name, null, ListItems[0].TargetBinName, null, StockListReason.Replenish);
                                await PushAsync(page);
                            }
                            break;
                        }
                    case BarcodeType.Unknown:
                    case BarcodeType.Supplier:
                        {
                            // Unknown and supplier barcodes get the error sound; types not listed
                            // fall to the default case and are ignored silently.
                            RequestAlert("Not Recognised", "Barcode '" + barcode.DisplayName + "' type not recognised for replenishment.", "OK", WMSoundPlayer.Sounds.Error);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                // Failures anywhere in scan handling, including building or pushing the page, go
                // to the error handler rather than back to the scanner.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "");
            }
        }

        #endregion Methods
    }
}
