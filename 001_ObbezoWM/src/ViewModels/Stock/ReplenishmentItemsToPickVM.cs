/*
 * Drives the list of a replenishment's lines still to be picked, loaded for the ObbezoWABReplenish
 * held by the parent ReplenishmentItemsVM. Each load resets BinFilter to empty and fetches the
 * lines from the data service. Setting BinFilter re-filters the in-memory list by bin name and
 * decides whether a bin scan is still required. A Location scan sets the bin and opens the
 * transfer page at once when exactly one line is left. A stock item or alias scan is accepted only
 * after that, and opens the transfer page for the first matching line, as tapping a line does.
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
    public class ReplenishmentItemsToPickVM : WHListVM<BinItemSelection>, IScanHandler
    {
        #region Fields

        /// <summary>
        /// Shared with the put-away list; its ObbezoWABReplenish must be assigned before a load,
        /// because LoadDataInternal reads its ID without a null check.
        /// </summary>
        private ReplenishmentItemsVM _ReplenishmentItemsVM;
        private string _BinFilter;
        /// <summary>
        /// Row count from the last load as text, empty rather than "0" when nothing came back.
        /// </summary>
        private string _ListItemsCount;
        private bool _BinFilterVisible = false;

        #endregion Fields

        #region Properties

        public string ListItemsCount
        {
            get => _ListItemsCount;
            set
            {
                if (string.Equals(_ListItemsCount, value, StringComparison.Ordinal))
                    return;

                _ListItemsCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bin name taken from a Location scan; null or "" means unfiltered. Each real change
        /// notifies itself and IsScanSourceBinRequired and re-runs FilterList, so assigning it is
        /// enough to filter or unfilter the list.
        /// </summary>
        public string BinFilter
        {
            get => _BinFilter;
            set
            {
                if (string.Equals(_BinFilter, value, StringComparison.Ordinal))
                    return;

                // Visibility follows IsNullOrEmpty, so a whitespace-only value shows the filter
                // while IsScanSourceBinRequired still reports true.
                BinFilterVisible = !string.IsNullOrEmpty(value);
                if (value != _BinFilter)
                {
                    _BinFilter = value;
                    OnPropertyChanged(nameof(IsScanSourceBinRequired));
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
        /// True while BinFilter is null, empty or whitespace; HandleScan rejects item scans until
        /// it turns false. It has no backing field, so its change notice is raised by the BinFilter
        /// setter.
        /// </summary>
        public bool IsScanSourceBinRequired
        {
            get
            {
                // BinFilter is null until the first LoadDataInternal initialises it to "";
                // null counts as no bin scanned.
                if (string.IsNullOrWhiteSpace(BinFilter))
                    return true;

                return false;
            }
        }

        #endregion Properties

        #region Constructors

        public ReplenishmentItemsToPickVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, ReplenishmentItemsVM replenishmentItemsVM)
            : base(ds, repo, errorHandler)
        {
            try
            {
                _ReplenishmentItemsVM = replenishmentItemsVM;

                // Reloads through the base LoadData(true) whenever a message is published under
                // this key.
                AddSubscription("ReplenishmentToPickRefresh", async service => await LoadData(true));
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "");
            }
        }

        #endregion Constructors

        #region Overrides

        public override string LoadingMessage => "Loading Replenishments To Pick";


        protected async override Task<IEnumerable<BinItemSelection>> LoadDataInternal()
        {
            try
            {
                // Every reload starts unfiltered; on the first load this moves BinFilter from null
                // to "", which passes the setter's change check and clears any list filter.
                BinFilter = "";

                var list = await DataService.GetObbezoWABReplenishToPick(_ReplenishmentItemsVM.ObbezoWABReplenish.ObbezoWABReplenishID);

                // For example, 3 rows give "3" and 0 rows give "".
                ListItemsCount = list.Count == 0 ? "" : list.Count.ToString();

                return list;
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "");
            }
            // Reached only after an exception has gone to the error handler, so the caller gets
            // null instead of a list.
            return null;
        }

        protected override void FilterList()
        {
            if (string.IsNullOrEmpty(BinFilter))
            {
                ListItems.ClearFilter();

                return;
            }

            // Starts from an always-true predicate and ANDs on the bin test, so the compiled
            // delegate keeps only rows that SearchFunctionByBinName accepts for the current
            // BinFilter.
            Expression<Func<BinItemSelection, bool>> criteria = PredicateBuilder.True<BinItemSelection>();

            if (!string.IsNullOrEmpty(BinFilter))
            {
                criteria = criteria.And(c => c.SearchFunctionByBinName(c, BinFilter));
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
                        // Passes the one tapped row, its bin name, the fixed "Picked:Replen" text
                        // where the put-away list passes a target bin, and the Replenish reason.
                        var transferStockPage = await AppContainer.Container.Resolve<TransferStockPageFactory>().GetPage(new List<BinItemSelection> { item },
                        item.BinItem.Name, null, "Picked:Replen", null, StockListReason.Replenish);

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
                            // An item or alias scan counts only once a bin has set BinFilter;
                            // otherwise the user is told to scan the bin first.
                            if (!IsScanSourceBinRequired)
                            {
                                //Check if the stock item scanned is in the list
                                var items = ListItems.Where(w => w.StockItemID == barcode.ForeignID).ToList();
                                
                                // When several rows share the scanned StockItemID, only the first
                                // opens; this path passes an extra true to GetPage that the tap
                                // path leaves out.
                                if (items.Count > 0)
                                {
                                    var page = await AppContainer.Container.Resolve<TransferStockPageFactory>().GetPage(new List<BinItemSelection> { items[0] },
                                   items[0].BinItem.Name, null, "Picked:Replen", null, StockListReason.Replenish, true);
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
                            // call makes sure the list is filtered on BinFilter before the count
                            // is checked.
                            FilterList();

                            //If there is only one location shown, just go into it
                            if (ListItems.Count == 1)
                            {
                                // Exactly one remaining row opens straight away; zero or several
                                // rows leave the filtered list for the user to choose from.
                                var page = await AppContainer.Container.Resolve<TransferStockPageFactory>().GetPage(new List<BinItemSelection> { ListItems[0] },
                                ListItems[0].BinItem.Name, null, "Picked:Replen", null, StockListReason.Replenish);
                                await PushAsync(page);
                            }
                            break;
                        }
                    case BarcodeType.Unknown:
                    case BarcodeType.Supplier:
                        {
                            // Unknown and supplier barcodes get the error sound; other barcode
                            // types fall to the default case and are ignored without an alert.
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
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "");
            }
        }

        #endregion Methods
    }
}
