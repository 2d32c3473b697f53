/*
 * View model for the bin list of a dynamic stocktake, with text search, a switch that hides
 * completed bins, bin scanning and adding new bins. LoadDataInternal fetches the bins for the
 * current Stocktake, and FilterList builds a combined predicate over them. A scanned location is
 * matched by name and opened through BinSelected. AddNewBinCommand checks the scan-enforcement
 * setting, opens a bin picker, and hands the chosen name to InvokeAddSelectedBin, which creates
 * the location and stocktake item and then reloads. Stocktake must be assigned before any load,
 * and the list also reloads whenever a "BinStocktakeComplete" message arrives.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Views.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;

using Xamarin.Forms;
using Obbezo.WM.Classses;

namespace Obbezo.WM.ViewModels.Stock
{
    /// <summary>
    /// Shows StocktakeBin rows through the base list-with-search view model and receives barcode
    /// scans through IScanHandler.HandleScan.
    /// </summary>
    public class DynamicStocktakeBinListVM : WHListWithSearchVM<StocktakeBin>, IScanHandler
    {
        private IPickCoordinator pickingCoordinator;
        /// <summary>
        /// Read only by AddNewBinCommand, to ask whether a bin must be scanned rather than picked
        /// by hand.
        /// </summary>
        private IPickCoordinator PickingCoordinator
        {
            get => pickingCoordinator;

            set
            {
                if (Equals(pickingCoordinator, value))
                {
                    return;
                }

                pickingCoordinator = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Starts as true, so completed bins are hidden from the first filter. Changing it
        /// refilters through the PropertyChanged handler rather than from this setter.
        /// </summary>
        public bool HideRecorded
        {
            get => hideRecorded;

            set
            {
                if (hideRecorded == value)
                {
                    return;
                }

                hideRecorded = value;
                OnPropertyChanged();
            }
        }
        private bool hideRecorded = true;

        private Stocktake stocktake;
        /// <summary>
        /// Must be set before loading: LoadDataInternal reads StocktakeID and StockItemID from it,
        /// and InvokeAddSelectedBin uses both ids to create records.
        /// </summary>
        public Stocktake Stocktake
        {
            get => stocktake;

            set
            {
                if (Equals(stocktake, value))
                {
                    return;
                }

                stocktake = value;
                OnPropertyChanged();
            }
        }

        private bool isAddNewBinVisible;
        /// <summary>
        /// Set on each load from Stocktake.StockItemID, the id that InvokeAddSelectedBin passes to
        /// CreateBinLocation.
        /// </summary>
        public bool IsAddNewBinVisible
        {
            get => isAddNewBinVisible;

            set
            {
                if (isAddNewBinVisible == value)
                {
                    return;
                }

                isAddNewBinVisible = value;
                OnPropertyChanged();
            }
        }

        public override string LoadingMessage => "Loading Stocktake Bins";

        public DynamicStocktakeBinListVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IPickCoordinator pickCoordinator)
            : base(ds, repo, errorHandler)
        {
            try
            {
                PickingCoordinator = pickCoordinator;

                // Listening to its own PropertyChanged lets a HideRecorded change reach FilterList
                // without the setter calling it.
                PropertyChanged += DynamicStocktakeBinListVM_PropertyChanged;

                // Reloads the bins when a bin stocktake is reported complete, so changed statuses
                // show and, with HideRecorded on, the finished bin drops out.
                AddSubscription("BinStocktakeComplete", async service =>
                {
                    await LoadData(true);
                });
            }
            catch (Exception e)
            {
                // Errors are reported through an IErrorHandler resolved from the app container,
                // not the one passed in; every catch below follows the same pattern.
                var errHandler = AppContainer.Container.Resolve<IErrorHandler>();
                errHandler.HandleError(e);
            }
        }

        private void DynamicStocktakeBinListVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "HideRecorded")
                {
                    FilterList();
                }
            }
            catch (Exception ex)
            {

                var errHandler = AppContainer.Container.Resolve<IErrorHandler>();
                errHandler.HandleError(ex);
            }
        }

        protected async override Task<IEnumerable<StocktakeBin>> LoadDataInternal()
        {
            try
            {
                // For example, a StockItemID of 0 hides the add-bin button, and any other value
                // shows it.
                if (Stocktake.StockItemID != 0)
                { IsAddNewBinVisible = true; }
                else { IsAddNewBinVisible = false; }

                return await DataService.GetDynamicStocktakeBins(Stocktake.StocktakeID);
            }
            catch (Exception ex)
            {
                var errHandler = AppContainer.Container.Resolve<IErrorHandler>();
                errHandler.HandleError(ex);

                // On failure the error is reported and null is returned instead of a list.
                return null;
            }
        }

        protected override void FilterList()
        {
            try
            {
                // With no search text and HideRecorded off, no condition applies, so the filter is
                // removed and every bin shows.
                if (string.IsNullOrEmpty(FilterText) && !HideRecorded)
                {
                    ListItems.ClearFilter();
                }
                else
                {
                    // Starts from an always-true predicate and adds each active condition with
                    // And. With FilterText "A1" and HideRecorded on, a bin shows only if
                    // SearchFunction matches "A1" and its status is not Complete.
                    var filter = PredicateBuilder.True<StocktakeBin>();

                    if (!string.IsNullOrEmpty(FilterText))
                    {
                        filter = filter.And(c => c.SearchFunction(c, FilterText));
                    }

                    if (HideRecorded)
                    {
                        filter = filter.And(c => c.Status != StocktakeBin.StocktakeBinStatus.Complete);
                    }

                    // The combined expression is compiled into a delegate that the list applies to
                    // its items.
                    ListItems.Filter(filter.Compile());
                }
            }
            catch (Exception ex)
            {
                var errHandler = AppContainer.Container.Resolve<IErrorHandler>();
                errHandler.HandleError(ex);
            }
        }
        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                if (barcode.Type == Obbezo.WM.Models.Infrastructure.BarcodeType.Location)
                {
                    // The search runs over ListItems, so a bin hidden by the current filter, such
                    // as a completed bin while HideRecorded is on, is reported as not found.
                    var selectedBin = ListItems.FirstOrDefault(c => c.Name == barcode.DisplayName);

                    if (selectedBin == null)
                    {
                        // Count differs from AllItemsCount only while a filter hides rows, so the
                        // message tells the user the bin may be filtered out.
                        string strMessage = ListItems.Count != ListItems.AllItemsCount ? "Bin not found in the current filtered stocktake list." : "Bin not found in the current stocktake list.";

                        // Bin not found
                        RequestAlert("Not found", strMessage, "OK", WMSoundPlayer.Sounds.Error);
                        return;
                    }

                    await BinSelected(selectedBin);
                }
                else
                {
                    // Unexpected barcode
                    RequestAlert("Unexpected input", "Please scan a bin you want to Stocktake.", "OK", WMSoundPlayer.Sounds.Error);
                }
            }
            catch (Exception ex)
            {
                var errHandler = AppContainer.Container.Resolve<IErrorHandler>();
                errHandler.HandleError(ex);

                return;
            }
        }

        /// <summary>
        /// A new Command is built on each read of this property.
        /// </summary>
        public override ICommand ItemSelectedCommand
        {
            get
            {
                try
                {
                    return new Command<StocktakeBin>(async item =>
                    {
                        try
                        {
                            // A bin with a BinItem opens only if that item's tap handler allows
                            // the selection; a bin without one opens at once.
                            if (item?.BinItem != null)
                            {
                                if (await item.BinItem.ItemCanTapHandler.CanTapSelection(item.BinItem))
                                {
                                    await PushAsync(new DynamicStocktakeItemList(item));
                                }
                            }
                            else
                            {
                                await PushAsync(new DynamicStocktakeItemList(item));
                            }
                        }
                        catch (Exception e)
                        {
                            var errHandler = AppContainer.Container.Resolve<IErrorHandler>();
                            errHandler.HandleError(e);
                        }
                    });
                }
                catch (Exception e)
                {
                    var errHandler = AppContainer.Container.Resolve<IErrorHandler>();
                    errHandler.HandleError(e);

                    return null;
                }
            }
        }

        /// <summary>
        /// Used by the scan path. It pushes the item list inside LoadAction with the "Loading
        /// Items" message, whereas a tap pushes directly.
        /// </summary>
        private async Task BinSelected(StocktakeBin oBin)
        {
            try
            {
                await LoadAction(async () =>
                {
                    try
                    {
                        await PushAsync(new DynamicStocktakeItemList(oBin));
                    }
                    catch (Exception e)
                    {
                        var errHandler = AppContainer.Container.Resolve<IErrorHandler>();
                        errHandler.HandleError(e);
                    }
                }, "Loading Items");
            }
            catch (Exception e)
            {
                var errHandler = AppContainer.Container.Resolve<IErrorHandler>();
                errHandler.HandleError(e);
            }
        }

        public ICommand AddNewBinCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        IsProcessing = true; //turn off event - better UX

                        // When bin scanning is Enforced, manual picking is refused and the user is
                        // told to scan; for any other setting the bin picker opens.
                        BarcodeScanEnforcementOptions bScanOption = await PickingCoordinator.BinScanEnforcement();

                        if (bScanOption == BarcodeScanEnforcementOptions.Enforced)
                        {
                            RequestAlert("Scan Required", "Please scan a bin to create a location for this item.", "OK", WMSoundPlayer.Sounds.None);
                            return;
                        }

                        // The picked bin name is wrapped in a Barcode's DisplayName and passed
                        // with IsAddWithoutConfirm false, so the user confirms before anything is
                        // created.
                        await PushAsync(new SelectSingleBin(async binName =>
                        {
                            await InvokeAddSelectedBin(null, new Barcode() { DisplayName = binName.BinName }, false);

                        }, false, true, false, 0L, "", 0L, "", "Select Target Bin", "Scan a Bin Location"));
                    }
                    catch (Exception e)
                    {
                        var errHandler = AppContainer.Container.Resolve<IErrorHandler>();
                        errHandler.HandleError(e);
                    }
                    finally
                    {
                        IsProcessing = false; //turn on event - better UX
                    }
                });
            }
        }

        private async Task InvokeAddSelectedBin(BinItem bin, Barcode barcode,bool IsAddWithoutConfirm)
        {
            try
            {
                if (barcode != null && !string.IsNullOrEmpty(barcode.DisplayName))
                {
                    // The filter is cleared for the lookup so that bins it hides still count as
                    // existing; FilterList then restores it. Without this step, a completed bin
                    // hidden by HideRecorded would look missing and a second location with the
                    // same name would be created.
                    ListItems.ClearFilter();
                    StocktakeBin oResult = ListItems.Where(w => w.Name == barcode.DisplayName).FirstOrDefault();
                    FilterList();
                    if (oResult == null)
                    {
                        bool isContinue = false;
                        // When confirmation is required, a No answer leaves isContinue false and
                        // nothing is created.
                        if (!IsAddWithoutConfirm)
                        { isContinue = await RequestYesNo("Not Found", "This item does not exist at " + barcode.DisplayName + " - do you want to create a location for it?"); }
                        else
                        { isContinue = true; }

                        if (isContinue)
                        {
                            // A new bin location for the stocktake's item is created first,
                            // because its BinItemID is needed for the stocktake item. That item
                            // starts with a quantity of 0 and no traceable items, and the reload
                            // then shows it in the list.
                            BinItem oBinLocation = await DataService.CreateBinLocation(Stocktake.StockItemID, barcode.DisplayName, false, BinAllocationPriority.Tomorrow);
                            await DataService.CreateDynamicStocktakeItem(Stocktake.StocktakeID, oBinLocation.BinItemID, 0, new List<TraceableItem>());
                            await LoadData(true);
                        }
                    }
                    else
                    {
                        // The name already exists among all bins, including filtered ones, so
                        // nothing is created.
                        RequestAlert("Add New Bin", "A bin with this name already exists.", "OK", WMSoundPlayer.Sounds.None);
                    }
                }
            }
            catch (Exception e)
            {
                var errHandler = AppContainer.Container.Resolve<IErrorHandler>();
                errHandler.HandleError(e);
            }
        }
    }
}
