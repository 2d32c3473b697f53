/*
 * Shows the works-order wave pick lines that are still to be picked and turns bin scans,
 * stock-item scans and row taps into a pick page for one line. The lines, wave ID and scanning
 * settings all come from the shared parent wave view model. A refresh first reloads that parent
 * and then returns its unpicked lines. FilterList then hides lines that are already picked or
 * packed, or that sit in pick, pack or despatch bins, and can narrow the rest by a typed bin
 * filter. It keeps the visible count current and can close the page once nothing is left to pick.
 */
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.Resources;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using Obbezo.WM.Views.WorksOrders;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Obbezo.WM.ViewModels.WorksOrders
{
    public class WOWaveToPickVM : WHListVM<PickListItem>, IScanHandler
    {
        /// <summary>
        /// An Autofac delegate factory: the caller passes only the parent view model and the
        /// container supplies the other constructor arguments.
        /// </summary>
        public delegate WOWaveToPickVM Factory(WOWavePickParentVM woWavePickParentVM);

        #region Fields

        /// <summary>
        /// The parent holds the wave's PickListItems, the wave ID and the scan settings; this view
        /// model reads and refreshes that shared state rather than holding its own copy.
        /// </summary>
        private WOWavePickParentVM _WOWavePickParentVM;

        /// <summary>
        /// Used only by ItemSelectedCommand, to decide whether a tapped row may open a pick page.
        /// </summary>
        IPickCoordinator PickCoordinator;

        private bool _ShowLineDates = false;

        /// <summary>
        /// Set only when the parent already had a to-pick view model at construction; FilterList
        /// pops the page once when the list empties and clears this flag first.
        /// </summary>
        private bool _IsClosePageFollowingFinalPick = false;

        /// <summary>
        /// Shown as a string so that an empty list shows blank rather than "0".
        /// </summary>
        private string _ListItemsCount;

        /// <summary>
        /// Upper-cased names of despatch bins from the local repository, compared against
        /// upper-cased line bin names in FilterList; it is filled in LoadDataInternal.
        /// </summary>
        private List<string> _DespatchBins;
        private bool _BinFilterVisible;
        private string _BinFilter;

        #endregion

        #region Properties

        public WOWavePickParentVM WOWavePickParentVM
        {
            get
            {
                return this._WOWavePickParentVM;
            }

            set
            {
                if (Object.Equals(this._WOWavePickParentVM, value))
                {
                    return;
                }
                _WOWavePickParentVM = value;
                this.OnPropertyChanged("WOWavePickParentVM");
            }
        }

        public bool ShowLineDates
        {
            get { return this._ShowLineDates; }
            set
            {
                if (this._ShowLineDates == value)
                {
                    return;
                }

                this._ShowLineDates = value;
                this.OnPropertyChanged("ShowLineDates");
            }
        }

        private bool IsClosePageFollowingFinalPick
        {
            get { return this._IsClosePageFollowingFinalPick; }
            set
            {
                if (this._IsClosePageFollowingFinalPick == value)
                {
                    return;
                }

                this._IsClosePageFollowingFinalPick = value;
                this.OnPropertyChanged("IsClosePageFollowingFinalPick");
            }
        }


        public string ListItemsCount
        {
            get { return _ListItemsCount; }
            set
            {
                if (String.Equals(_ListItemsCount, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _ListItemsCount = value;
                OnPropertyChanged("ListItemsCount");
            }
        }

        public override string LoadingMessage => AppResources.Strings.LoadingItemsToPickMessage;

        private List<string> DespatchBins
        {
            get { return _DespatchBins; }
            set
            {
                if (Object.Equals(this._DespatchBins, value))
                {
                    return;
                }

                _DespatchBins = value;
                OnPropertyChanged("DespatchBins");
            }
        }

        public bool BinFilterVisible
        {
            get
            {
                return this._BinFilterVisible;
            }

            set
            {
                if (this._BinFilterVisible == value)
                {
                    return;
                }

                this._BinFilterVisible = value;


                this.OnPropertyChanged("BinFilterVisible");
            }
        }

        public string BinFilter
        {
            get { return _BinFilter; }
            set
            {
                if (String.Equals(_BinFilter, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                // Visibility follows the new value before it is stored, so clearing the filter to
                // null or "" hides the filter bar.
                this.BinFilterVisible = !String.IsNullOrEmpty(value);

                if (value != _BinFilter)
                {
                    _BinFilter = value;
                    OnPropertyChanged("BinFilter");

                    // FilterList is async void, so the setter does not wait for any page pop it
                    // starts.
                    this.FilterList();
                }
            }
        }

        #endregion

        #region Constructors

        public WOWaveToPickVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IPickCoordinator pickCoordinator, WOWavePickParentVM woWavePickParentVM)
            : base(ds, repo, errorHandler)
        {
            try
            {
                // Assigned before ToPickVM is read below, because that check goes through this
                // property.
                this.WOWavePickParentVM = woWavePickParentVM;

                this.PickCoordinator = pickCoordinator;
                // When the parent already references a to-pick view model, this instance is marked
                // to close itself after the final pick.
                if (this.WOWavePickParentVM.ToPickVM != null)
                {
                    this.IsClosePageFollowingFinalPick = true;
                }

            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }
        #endregion

        #region Methods
        protected override async Task BeforeRefresh()
        {
            try
            {
                // The parent's lines are reloaded before the base refresh runs, so
                // LoadDataInternal reads current pick state.
                await this.WOWavePickParentVM.LoadData(false);

                await base.BeforeRefresh();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        protected override async Task<IEnumerable<PickListItem>> LoadDataInternal()
        {
            try
            {
                var despatchBins = await this.LocalRepo.QueryList<Barcode>((c) => c.DespatchBin);

                // Names are upper-cased here and line bin names are upper-cased in FilterList, so
                // the despatch-bin test ignores case.
                this.DespatchBins = despatchBins.Select((s) => { return s.DisplayName.ToUpper(); }).ToList();


                // This is a deferred query over the parent's list, so IsPicked is evaluated again
                // each time the result is enumerated, including by the two Count() calls.
                IEnumerable<PickListItem> unpickedItems = this.WOWavePickParentVM.PickListItems.Where(w => w.IsPicked == false);

                // For example, 3 unpicked lines give "3", and none give "".
                this.ListItemsCount = unpickedItems.Count() == 0 ? "" : unpickedItems.Count().ToString();

                return unpickedItems;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
                return null;
            }
        }

        protected async override void FilterList()
        {
            try
            {
                // Because && binds tighter than ||, a NonItemLine row passes whatever its pick
                // state or bin; for example, a picked NonItemLine still shows.
                this.ListItems.Filter(c => c.Hide == false && c.QuantityRequested > 0 && c.IsPicked == false && c.IsPacked == false
                                                            && (PickingTools.IsAPickBin(c.BinItem?.Name) == false
                                                            && PickingTools.IsAPackBin(c.BinItem?.Name) == false
                                                            && this.DespatchBins.Contains(c.BinItem?.Name.ToUpper()) == false)
                                                            || c.LineType == PickListItem.LineTypeEnum.NonItemLine);

                // The bin-filter predicate repeats the item conditions without the NonItemLine
                // exemption and adds a case-insensitive substring test; for example, a filter of
                // "a1" keeps a line in bin "A12".
                if (!String.IsNullOrEmpty(this.BinFilter))
                {
                    this.ListItems.Filter(c => c.Hide == false && c.QuantityRequested > 0 && c.IsPicked == false && c.IsPacked == false
                                                                        && PickingTools.IsAPickBin(c.BinItem?.Name) == false
                                                                        && PickingTools.IsAPackBin(c.BinItem?.Name) == false
                                                                        && this.DespatchBins.Contains(c.BinItem?.Name.ToUpper()) == false
                                                                        && c.BinItem?.Name.IndexOf(this.BinFilter, System.StringComparison.OrdinalIgnoreCase) >= 0);
                }

                // Only item rows are counted, so NonItemLine rows alone never keep the count above
                // zero.
                Int32 count = this.ListItems.Where(l => l.LineType != PickListItem.LineTypeEnum.NonItemLine).ToList().Count;
                this.ListItemsCount = count == 0 ? "" : count.ToString();

                // With nothing visible, the bin filter is cleared. If it was non-empty, the setter
                // runs FilterList again with no filter. The count is then taken again to see
                // whether the full list is empty too.
                if (count == 0)
                {
                    this.BinFilter = "";
                    count = this.ListItems.Where(l => l.LineType != PickListItem.LineTypeEnum.NonItemLine).ToList().Count;

                    if (count == 0 && this.IsClosePageFollowingFinalPick)
                    {
                        // The flag is cleared before the await, so only one of this call and the
                        // nested call made by the BinFilter setter pops the page.
                        this.IsClosePageFollowingFinalPick = false;

                        await this.PopAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        public async Task HandleScan(Barcode Barcode)
        {
            try
            {

                // Scans that arrive during a load wait in 500 ms steps, so they are matched
                // against the loaded list and not a partial one.
                while (this.IsLoading == true)
                {
                    await Task.Delay(500);
                }

                switch (Barcode.Type)
                {
                    case BarcodeType.Location:


                        // The match is an exact, case-sensitive comparison of the line's bin name
                        // with the scanned display name; lines with no bin never match.
                        List<PickListItem> listItems = this.ListItems.Where(c => c.BinItem?.Name == Barcode.DisplayName).ToList();

                        if (listItems.Count == 0)
                        {

                            this.RequestAlert(AppResources.Strings.NotAllowedStr, AppResources.Strings.NoItemsInThisBinRequiredMessage, AppResources.Strings.OKBtn, WMSoundPlayer.Sounds.Error);

                            return;
                        }

                        // The permission preference defaults to true when unset. It is checked
                        // only after a bin match, so a bin with no lines reports that first.
                        Boolean l_AccessWOPPicking = Preferences.Get("AccessWOPPicking", true);
                        if (l_AccessWOPPicking == false)
                        {
                            this.RequestAlert(AppResources.Strings.PickTitle, AppResources.Strings.AccessDeniedStr, AppResources.Strings.OKBtn, WMSoundPlayer.Sounds.None);
                            return;
                        }

                        PickListItem item = null;
                        // The first line in the bin with quantity still outstanding is preferred;
                        // if all are fully selected, the first line still opens so it can be
                        // reviewed.
                        var incompleteItems = listItems.Where(c => c.QuantityRequested > c.QuantitySelected);
                        if (incompleteItems.Count() > 0)
                        {
                            item = incompleteItems.First();
                        }
                        else
                        {
                            item = listItems.First();
                        }


                        await this.PickItem(item);

                        break;

                    case BarcodeType.BarCode:
                    case BarcodeType.QRCode:
                    case BarcodeType.StockItem:

                        // Stock-item scans are matched only when the parent allows scanning on
                        // pick; otherwise the user is told to scan a bin first.
                        if (this.WOWavePickParentVM.AllowStockItemScanningOnPick)
                        {

                            // Lines are matched by comparing the stock item ID with the barcode's
                            // ForeignID, across all bins in the current list.
                            var stockItems = this.ListItems.Where((c) => c.StockItem?.StockItemID == Barcode.ForeignID).ToList();
                            if (stockItems.Count == 0)
                            {
                                this.RequestAlert(AppResources.Strings.NotAllowedStr, AppResources.Strings.ItemNotRequiredMessage, AppResources.Strings.OKBtn, WMSoundPlayer.Sounds.Warning);
                                return;
                            }

                            Boolean l_AccessWOPPickingStock = Preferences.Get("AccessWOPPicking", true);
                            if (l_AccessWOPPickingStock == false)
                            {
                                this.RequestAlert(AppResources.Strings.PickTitle, AppResources.Strings.AccessDeniedStr, AppResources.Strings.OKBtn, WMSoundPlayer.Sounds.None);
                                return;
                            }


                            PickListItem SelectedLine = null;
                            var incompleteStockItems = stockItems.Where(c => c.QuantityRequested > c.QuantitySelected);
                            if (incompleteStockItems.Count() > 0)
                            {
                                SelectedLine = incompleteStockItems.First();
                            }
                            else
                            {
                                SelectedLine = stockItems.First();
                            }

                            decimal qty = 0;

                            // With a bin filter set, the scan is always treated as a barcode;
                            // otherwise the parent's auto-select-bin setting decides. If the
                            // result is false, quantity stays 0 and the line's bin is cleared in
                            // PickItem. For example, with no filter and auto-select off, the pick
                            // page opens with no bin and no quantity.
                            var isActuallyAbarcode = string.IsNullOrEmpty(this.BinFilter) ? this.WOWavePickParentVM.AutoSelectBinAfterStockItemScanOnPick : true;


                            if (isActuallyAbarcode)
                            {
                                // A QR code carries its own quantity, which is used unless the
                                // stock item says to ignore it. Other barcode types prefill 1.
                                if (Barcode.Type == BarcodeType.QRCode)
                                {
                                    if (!SelectedLine.StockItem.IgnoreQtyForComplexBarcode)
                                        qty = Barcode.BarCodeQuantity;
                                    else
                                        qty = 1;
                                }
                                else
                                {
                                    qty = 1;
                                }
                            }

                            // The scanned value is stored on the line before the page opens, so
                            // the pick page can see which barcode was used.
                            SelectedLine.BarcodeScanned = Barcode.Value;

                            await this.PickItem(SelectedLine, !isActuallyAbarcode, qty);
                            // This is set only after PickItem returns, which happens once the page
                            // has been pushed.
                            SelectedLine.StockItem.ItemCanTapHandler.AlreadyScanned = true;
                        }
                        else
                        {
                            this.RequestAlert(AppResources.Strings.NoBinSelectedStr, AppResources.Strings.MustScanBinBeforeStockItem, AppResources.Strings.OKBtn, WMSoundPlayer.Sounds.Error);
                        }
                        break;
                    case BarcodeType.Unknown:
                    case BarcodeType.Unrecognised:
                        this.RequestAlert(AppResources.Strings.BarcodeNotRecognisedStr, AppResources.Strings.BarcodeNotRecognisedForOrderMessage, AppResources.Strings.OKBtn, WMSoundPlayer.Sounds.Error);
                        break;
                    default:
                        //There isn't/doesn't need to be anything for Pick types etc
                        break;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        /// <summary>
        /// A new Command is built on every read of this property.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Command<PickListItem>(async (PickListItem item) =>
                {
                    try
                    {
                        // When the coordinator refuses a tap, nothing is shown and no page opens.
                        var tapAllowed = await PickCoordinator.CanTapSelection(item);
                        if (tapAllowed)
                        {
                            Boolean l_AccessWOPPicking = Preferences.Get("AccessWOPPicking", true);
                            if (l_AccessWOPPicking == false)
                            {
                                this.RequestAlert(AppResources.Strings.PickTitle, AppResources.Strings.AccessDeniedStr, AppResources.Strings.OKBtn, WMSoundPlayer.Sounds.None);
                                return;
                            }

                            await this.PickItem(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
                    }
                });
            }
        }


        /// <summary>
        /// Opens the pick flow for one line. nullBinItem clears BinItem on the shared line object
        /// itself, not on a copy. prepopulateQuantity is passed through to the pick page, where 0
        /// means nothing is prefilled.
        /// </summary>
        private async Task PickItem(PickListItem oPickListItem, Boolean nullBinItem = false, decimal prepopulateQuantity = 0)
        {

            try
            {

                if (nullBinItem)
                {
                    oPickListItem.BinItem = null;
                }


                //Items To Pick supersedes that below.
                if ((oPickListItem.StockItem?.DontGroupSOLinesWhenPicking ?? false))
                {
                    // Lines with zero or one child fall through to the normal single-line pick
                    // page.
                    if ((oPickListItem.ChildPickListItems?.Count ?? 0) > 1)
                    {
                        // With more than one child line, a separate ItemsToPick page is opened for
                        // that line and the parent instead of a single pick page.
                        var itemsToPick = new ItemsToPick(oPickListItem, this.WOWavePickParentVM);
                        await this.PushAsync(itemsToPick);
                        return;
                    }
                }

                // The first callback posts the pick to the data service against the wave's ID,
                // marks the parent as having processed something, and then refreshes this list.
                // The second callback only broadcasts "WOWavePickItemsRefresh" with a new sender
                // object.
                PickItem oPickItem = new PickItem(oPickListItem, async (item1) =>
                {
                    await this.DataService.WABPick_PickItem(oPickListItem, PickListItem.PickTypeEnum.PickListItem, this.WOWavePickParentVM.ObbezoWABWave.ObbezoWABWaveID);

                    this.WOWavePickParentVM.SomethingProcessed = true;

                    await PushData(this.ListItems, true);

                }, async () =>
                {

                    MessagingCenter.Send(new Object(), "WOWavePickItemsRefresh");
                }, prepopulateQuantity: prepopulateQuantity, setBarcodeInRepo: true);

                await this.PushAsync(oPickItem);
            }
            catch
            {
                // Exceptions are rethrown to the caller, where the scan handler or tap command
                // reports them through the error handler.
                throw;
            }
        }

        #endregion
    }
}
