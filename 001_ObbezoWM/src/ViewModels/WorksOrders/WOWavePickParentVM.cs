/*
 * Runs a works order wave pick screen with two tabs: it holds the wave and builds a to-pick child
 * view model and a picked child view model, each given a reference back to this parent. LoadData
 * reads three boolean settings from the local repository and fetches the wave's pick list from the
 * data service. It merges lines that share a grouping key into combined items with summed
 * quantities, then asks each child to reload inside nested loading wrappers. HandleScan passes
 * each scan to the child for the active tab. Going back may ask for confirmation, then clears the
 * user lock and pops the page; two flags let a load still in progress clear the lock again once it
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.ViewModels.WorksOrders
{
    public class WOWavePickParentVM : WHNavigationViewModel
    {
        /// <summary>
        /// Takes the same ObbezoWABWave as the constructor, so a delegate factory can supply the
        /// wave while the other constructor arguments come from elsewhere.
        /// </summary>
        public delegate WOWavePickParentVM Factory(ObbezoWABWave obbezoWABWave);
        /// <summary>
        /// Chooses which child view model HandleScan passes a barcode to.
        /// </summary>
        public enum Context { ToPickTab, PickedTab }

        IAppDataCoordinator AppDataCoordinator;

        ObbezoWABWave _ObbezoWABWave;
        public ObbezoWABWave ObbezoWABWave
        {
            get { return _ObbezoWABWave; }
            set
            {
                // Skips the change notification when the new wave equals the current one.
                if (Equals(_ObbezoWABWave, value))
                    return;
                _ObbezoWABWave = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set again from the Setting row with this key on every LoadData; it is false when the row
        /// is missing or its value is not a boolean.
        /// </summary>
        bool _AllowStockItemScanningOnPick;
        public bool AllowStockItemScanningOnPick
        {
            get { return _AllowStockItemScanningOnPick; }
            set
            {
                if (_AllowStockItemScanningOnPick == value)
                    return;
                _AllowStockItemScanningOnPick = value;
                OnPropertyChanged();
            }
        }

        bool _AutoSelectBinAfterStockItemScanOnPick;
        public bool AutoSelectBinAfterStockItemScanOnPick
        {
            get { return _AutoSelectBinAfterStockItemScanOnPick; }
            set
            {
                if (_AutoSelectBinAfterStockItemScanOnPick == value)
                    return;
                _AutoSelectBinAfterStockItemScanOnPick = value;
                OnPropertyChanged();
            }
        }

        bool _AutoSetPickQuantityToRequiredQuantity;
        public bool AutoSetPickQuantityToRequiredQuantity
        {
            get { return _AutoSetPickQuantityToRequiredQuantity; }
            set
            {
                if (_AutoSetPickQuantityToRequiredQuantity == value)
                    return;
                _AutoSetPickQuantityToRequiredQuantity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only read in OnBackButtonPressed here: when true and no quantities are entered, going
        /// back warns about items still to pick or waves still to confirm.
        /// </summary>
        bool _SomethingProcessed;
        public bool SomethingProcessed
        {
            get { return _SomethingProcessed; }
            set
            {
                if (_SomethingProcessed == value)
                    return;
                _SomethingProcessed = value;
                OnPropertyChanged();
            }
        }

        WOWaveToPickVM _ToPickVM;
        public WOWaveToPickVM ToPickVM
        {
            get { return _ToPickVM; }
            // The setter is private, so the child view model is only assigned in the constructor.
            private set
            {
                if (Equals(_ToPickVM, value))
                    return;
                _ToPickVM = value;
                OnPropertyChanged();
            }
        }

        WOWavePickedVM _PickedVM;
        public WOWavePickedVM PickedVM
        {
            get { return _PickedVM; }
            private set
            {
                if (Equals(_PickedVM, value))
                    return;
                _PickedVM = value;
                OnPropertyChanged();
            }
        }

        public string ToPickTabText { get { return "To Pick"; } }
        /// <summary>
        /// A plain public field with no change notification; LoadData replaces it with a new
        /// collection, so any code still holding the old collection keeps the old items.
        /// </summary>
        public ObservableCollection<PickListItem> PickListItems = new ObservableCollection<PickListItem>();

        public WOWavePickParentVM(IWABDataService oService, IAsyncLocalRepository repo, IErrorHandler errorHandler, IAppDataCoordinator appDataCoordinator, IPickCoordinator pickCoordinator, ObbezoWABWave obbezoWABWave, IStockItemCoordinator sic) : base(oService, repo, errorHandler)
        {
            try
            {
                AppDataCoordinator = appDataCoordinator;
                ObbezoWABWave = obbezoWABWave;
                // Both children receive this parent so they can reach its wave, settings and
                // merged PickListItems.
                ToPickVM = new WOWaveToPickVM(oService, repo, errorHandler, pickCoordinator, this);
                PickedVM = new WOWavePickedVM(oService, repo, errorHandler, pickCoordinator, sic, this);

                // A "WOWavePickItemsRefresh" message starts a full reload with push set to true.
                AddSubscription("WOWavePickItemsRefresh", async service => { await LoadData(true); });
            }
            catch (Exception ex)
            {
                // Errors are passed to the error handler and not rethrown, so the view model can
                // end up only partly set up.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        bool IsLoadDataRunning = false;
        bool IsBackButtonPressedDuringLoadData = false;
        public async Task LoadData(bool push = true)
        {
            try
            {
                IsLoadDataRunning = true;
                // Reset at the start of each load so that a back press during an earlier load does
                // not cause another lock clear.
                IsBackButtonPressedDuringLoadData = false;

                // Example: a stored value of "True" gives true, while a missing row (null value)
                // or "yes" fails TryParse and gives false.
                AllowStockItemScanningOnPick = bool.TryParse((await LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AllowStockItemScanningOnPick"))?.Value, out bool ASISOP) ? ASISOP : false;
                AutoSelectBinAfterStockItemScanOnPick = bool.TryParse((await LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AutoSelectBinAfterStockItemScanOnPick"))?.Value, out bool ASBASIOP) ? ASBASIOP : false;
                AutoSetPickQuantityToRequiredQuantity = bool.TryParse((await LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AutoSetPickQuantityToRequiredQuantity"))?.Value, out bool ASPQTRQ) ? ASPQTRQ : false;

                List<PickListItem> ListToBind = await DataService.GetObbezoWABWOWavesToPickOrderList(ObbezoWABWave.ObbezoWABWaveID, ObbezoWABWave.PickNumber);

                // DateFilter stays null, so the Date part of the grouping key is always null and
                // lines are never split by promised date; merged items also get a null
                // PromisedDate.
                DateTime? DateFilter = null;
                // Order lines keep their ForeignID in the key, so separate order lines stay apart,
                // while other line types use 0 and merge across foreign IDs. Example: two
                // non-order lines with the same bin item, package and unit, requesting 3 and 2,
                // become one item requesting 5 with both lines as children.
                List<PickListItem> GroupedListToBind = ListToBind.GroupBy(c =>
                new { c.PackageID, c.BinItemID, c.PickType, c.LineType, c.Description, c.PickNotes, c.IsPicked, c.IsPacked, c.SellingUnitName, c.BaseUnitMultiple, c.StockUnitMultiple, LookForThis = c.LineType == PickListItem.LineTypeEnum.OrderLine ? c.ForeignID : 0L, Date = DateFilter == null ? null : c.PromisedDate }).Select(c =>
                {
                    // A group with a single line is returned unchanged and has no
                    // ChildPickListItems.
                    if (c.Count() == 1)
                        return c.First();

                    // Fields that are not part of the key, such as Code, ForeignID and BoxItemID,
                    // come from the first line of the group only.
                    PickListItem x = c.First();
                    PickListItem pli = new PickListItem
                    {
                        Code = x.Code,
                        Description = x.Description,
                        BinItem = x?.BinItem,
                        StockItem = x?.StockItem,
                        ForeignID = x.ForeignID,
                        BoxItemID = x.BoxItemID,
                        PackageID = x.PackageID,
                        PackageNumber = x.PackageNumber,
                        ChildPickListItems = c.ToList(),
                        DespatchNotes = x.DespatchNotes,
                        PickNotes = x.PickNotes,
                        PickType = x.PickType,
                        IsPicked = x.IsPicked,
                        IsPacked = x.IsPacked,
                        PrintLabels = x.PrintLabels,
                        SellingUnitName = x.SellingUnitName,
                        BaseUnitMultiple = x.BaseUnitMultiple,
                        StockUnitMultiple = x.StockUnitMultiple,
                        StockUnitQuantityRequested = c.Sum(d => d.StockUnitQuantityRequested),
                        QuantitySelected = c.Sum(d => d.QuantitySelected),
                        LineType = x.LineType,
                        PromisedDate = DateFilter == null ? null : c.Key.Date,
                    };
                    // The merged item gets a new empty TraceableItems collection; it does not take
                    // the children's collections.
                    pli.TraceableItems = new ObservableCollection<TraceableItem>();
                    pli.CatchWeightEnabled = x.CatchWeightEnabled;
                    return pli;
                }).ToList();
                
                PickListItems = new ObservableCollection<PickListItem>(GroupedListToBind);

                // The wrappers are nested, so the picked wrapper runs inside the to-pick wrapper,
                // and the children load one after the other; with push false both wrappers run but
                // load nothing.
                await ToPickVM.LoadAction(async () =>
                {
                    await PickedVM.LoadAction(async () =>
                    {
                        if (push)
                        {
                            await ToPickVM.LoadData(true);
                            await PickedVM.LoadData(true);
                        }
                    }, "Loading Picked Items");
                }, "Loading Order Items");

                if (IsBackButtonPressedDuringLoadData)
                {
                    //if back button pressed during loaddata, this would start deadlocking waveno and binno on the aw side, as data load ends after stored proc completes setting  IBAS = -2,   So call this here, as stored proc now completed.
                    this.DataService.ClearUserLock();
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
            finally
            {
                // Cleared in finally so that later back presses do not set the deferred-clear flag
                // after an error or after the load is done.
                IsLoadDataRunning = false;
            }
        }

        public async Task HandleScan(Barcode Barcode, Context context)
        {
            try
            {
                // Any other context value is ignored.
                switch (context)
                {
                    case Context.ToPickTab:
                        {
                            await ToPickVM.HandleScan(Barcode);
                            break;
                        }
                    case Context.PickedTab:
                        {
                            await PickedVM.HandleScan(Barcode);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        /// <summary>
        /// OnSuccesAction runs only when leaving is confirmed or needs no prompt, and it runs
        /// before the lock is cleared and the page is popped.
        /// </summary>
        public void OnBackButtonPressed(Action OnSuccesAction)
        {
            try
            {
                bool ClearAndPOP = false;
                // The method returns at once; the prompts and navigation happen later on the main
                // thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {
                    // Entered quantities on either tab are checked first, so the data-loss warning
                    // takes priority over the "not picked" and "not confirmed" warnings.
                    if (PickedVM.ListItems.Any(a => a.QuantitySelected > 0) || ToPickVM.ListItems.Any(a => a.QuantitySelected > 0))
                    {
                        ClearAndPOP = await RequestYesNo("Works Order Wave Pick", "Going back will lose data entered. " + Environment.NewLine + Environment.NewLine + "Do you wish to continue?");
                    }
                    else if (SomethingProcessed)
                    {
                        // Items left on the to-pick tab are reported before unconfirmed items on
                        // the picked tab.
                        if (ToPickVM.ListItems.Count() > 0)
                        {
                            ClearAndPOP = await RequestYesNo("Works Order Wave Pick", "Not all items have been picked. " + Environment.NewLine + Environment.NewLine + "Do you wish to continue?");
                        }
                        else if (PickedVM.ListItems.Count() > 0)
                        {
                            ClearAndPOP = await RequestYesNo("Works Order Wave Pick", "Not all waves have been confirmed. " + Environment.NewLine + Environment.NewLine + "Do you wish to continue?");
                        }
                        else
                        {
                            // Nothing remains on either tab, so the user leaves without a prompt.
                            ClearAndPOP = true;
                        }
                    }
                    else
                    {
                        ClearAndPOP = true;
                    }
                    if (ClearAndPOP)
                    {
                        OnSuccesAction();
                        this.DataService.ClearUserLock();

                        if (IsLoadDataRunning)
                        {
                            //lets LoadData clear the user lock again once its stored proc has completed, avoiding the deadlock described there
                            IsBackButtonPressedDuringLoadData = true;
                        }

                        // The page is popped only after the lock has been cleared and the
                        // deferred-clear flag has been set.
                        await this.PopAsync();
                    }
                });
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
