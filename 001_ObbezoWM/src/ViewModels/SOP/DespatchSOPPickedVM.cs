/*
 * Shows the picked sales order lines that are ready to pack or despatch, and packs them. The lines
 * come from the parent DespatchSOPVM. FilterListInternal filters them by the parent's van-packer
 * and packing flags, reloads the despatch bins and updates the line count. Tapping or scanning a
 * line reaches PackItem, which either packs it straight away through DataService.WABPick_PackItem
 * or opens a PickItem page whose callback does the pack. Box commands open box selection and
 * despatch pages that add to the parent's shared Boxes list. The view model also sets the parent's
 * RequiresRefresh and SomethingProcessed flags. DespatchBins stays null until FilterListInternal
 * has run, and the bin-checking properties depend on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.SOP;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Infrastructure;
using Obbezo.WM.Views.SOP;
using Obbezo.WM.Views.Stock;

namespace Obbezo.WM.ViewModels.SOP
{
    public partial class DespatchSOPPickedVM : WHListVM<PickListItem>, IScanHandler
    {
        /// <summary>
        /// Parent view model. Its PickListItems, Boxes, date filter and packing flags are shared
        /// with this one and read by most members here.
        /// </summary>
        private DespatchSOPVM _despatchSOPVM;
        private IStockItemCoordinator _scc;
        private IPickCoordinator PickCoordinator;
        /// <summary>
        /// Upper-cased display names of the barcodes flagged as despatch bins, reloaded on each
        /// filter pass; comparisons upper-case the line's bin name to match.
        /// </summary>
        private List<string> DespatchBins;
        private string _listItemsCount;
        private bool _enableMoveToButtonOnSOPDespatch;
        private List<string> _binLocations;
        private bool _allowPrintPackingList = false;
        private bool _allowDespatchSalesOrderWave = false;
        private Dictionary<string, string> AdditionalInfoForDespatch;
        /// <summary>
        /// Box that packed items go into, and that is passed to the pick page when boxes are added
        /// at packing.
        /// </summary>
        private ShippingContainer _currentBox;
        private IEnumerable<TraceableItemCollection> ExpectedSerials = new List<TraceableItemCollection>();
        private string SelectedCourier = "";
        private const string PACK_SELECTED = "Pack All Picked Items";
        private const string DESPATCH_SELECTED = "Despatch Selected Items";
        private const string PRINT_LABELS = "Print Labels";
        private const string PRINT_ALL_LABELS = "Print Labels for All Picked Items";
        private const string MOVE_TO = "Move All Picked Items To";
        private const string PACKING_LIST = "Print Packing List";
        private const string DESPATCH_ALL = "Despatch All Picked Items";
        private const string PUT_ITEMS_BACK = "Put Items Back";
        private const string VANPACK_NEXTORDER = "Next Order";
        private const string CHANGE_COURIER = "Change Delivery Service";
        private const string CANCEL = "Cancel";
        /// <summary>
        /// Several computed properties read from the parent, so replacing it raises change notices
        /// for each of them.
        /// </summary>
        public DespatchSOPVM DespatchSOPVM
        {
            get
            {
                return _despatchSOPVM;
            }
            set
            {
                if (Equals(_despatchSOPVM, value))
                {
                    return;
                }

                _despatchSOPVM = value;
                OnPropertyChanged("ShowLineDates");
                OnPropertyChanged("AreAllItemsPicked");
                OnPropertyChanged("AreAllPickedItemsConfirmed");
                OnPropertyChanged("IsDMSAvailable");
                OnPropertyChanged("CurrentBoxVisibleAtPacking");
                OnPropertyChanged("ActionCompleteWavePick");
                OnPropertyChanged("DespatchSOPVM");
            }
        }
        IStockItemCoordinator StockItemCoordinator
        {
            get
            {
                return _scc;
            }
            set
            {
                if (Equals(_scc, value))
                {
                    return;
                }

                _scc = value;
                OnPropertyChanged("StockItemCoordinator");
            }
        }
        /// <summary>
        /// Materialised with ToList, so callers get a snapshot of the filtered lines with a
        /// positive requested quantity, not a live query.
        /// </summary>
        public IEnumerable<PickListItem> DespatchLines
        {
            get { return ListItems.Where(c => c.QuantityRequested > 0).ToList(); }
        }
        private IEnumerable<PickListItem> InvalidLines
        {
            get { return ListItems.Where(c => c.QuantityRequested != 0); }
        }
        public bool ShowLineDates
        {
            get
            {
                return DespatchSOPVM.HasMultipleDates && DespatchSOPVM.DateFilter == null;
            }
        }
        public string ListItemsCount
        {
            get
            {
                return _listItemsCount;
            }
            set
            {
                if (string.Equals(_listItemsCount, value, StringComparison.Ordinal))
                {
                    return;
                }

                _listItemsCount = value;
                OnPropertyChanged("ListItemsCount");
            }
        }
        /// <summary>
        /// True when every product line still requested sits in a pick bin or a despatch bin. A
        /// requested product line in any other bin, such as an ordinary stock location, makes it
        /// false. A line with no BinItem gives a null name, which is not found in DespatchBins.
        /// </summary>
        private bool AreAllItemsPicked
        {
            get
            {
                return !DespatchSOPVM.PickListItems.Any(c => c.LineType == PickListItem.LineTypeEnum.PRODUCT && c.QuantityRequested > 0 && !PickingTools.IsAPickBin(c.BinItem?.Name) && !DespatchBins.Contains(c.BinItem?.Name.ToUpper()));
            }
        }
        /// <summary>
        /// False if any product line in a pick or despatch bin has more requested than selected, or
        /// if any comment line does. For example, requested 5 and selected 3 in a pick bin gives
        /// false; once 5 are selected the line no longer blocks.
        /// </summary>
        private bool AreAllPickedItemsConfirmed
        {
            get
            {
                return !DespatchSOPVM.PickListItems.Any(c =>
                    (c.LineType == PickListItem.LineTypeEnum.PRODUCT
                    && c.QuantityRequested > c.QuantitySelected
                    && (PickingTools.IsAPickBin(c.BinItem.Name)
                    || DespatchBins.Contains(c.BinItem.Name.ToUpper())))
                  ||
                    (c.LineType == PickListItem.LineTypeEnum.COMMENT
                    && c.QuantityRequested > c.QuantitySelected));
            }
        }
        public bool EnableMoveToButtonOnSOPDespatch
        {
            get
            {
                return _enableMoveToButtonOnSOPDespatch;
            }
            set
            {
                if (_enableMoveToButtonOnSOPDespatch == value)
                {
                    return;
                }

                _enableMoveToButtonOnSOPDespatch = value;
                OnPropertyChanged("IsBinLocationsVisible");
                OnPropertyChanged("EnableMoveToButtonOnSOPDespatch");
            }
        }
        public List<string> BinLocations
        {
            get
            {
                return _binLocations;
            }
            set
            {
                if (Equals(_binLocations, value))
                {
                    return;
                }

                _binLocations = value;
                OnPropertyChanged("IsBinLocationsVisible");
                OnPropertyChanged("BinLocations");
            }
        }
        /// <summary>
        /// Hidden when the only location is the literal "Picked:SOP". For example, ["Picked:SOP"]
        /// gives false, while ["Picked:SOP","A1"] or ["A1"] give true, and only while moving is
        /// enabled.
        /// </summary>
        public bool IsBinLocationsVisible
        {
            get
            {
                return BinLocations != null &&
                    (BinLocations.Count > 1 ||
                    ((BinLocations.Count > 0) && (BinLocations[0] != ("Picked:SOP")) ))
                    && EnableMoveToButtonOnSOPDespatch;
            }
        }
        public bool AllowPrintPackingList
        {
            get
            {
                return _allowPrintPackingList;
            }
            set
            {
                if (_allowPrintPackingList == value)
                {
                    return;
                }

                _allowPrintPackingList = value;
                OnPropertyChanged("AllowPrintPackingList");
            }
        }
        public bool AllowDespatchSalesOrderWave
        {
            get
            {
                return _allowDespatchSalesOrderWave;
            }
            set
            {
                if (_allowDespatchSalesOrderWave == value)
                {
                    return;
                }

                _allowDespatchSalesOrderWave = value;
                OnPropertyChanged("ActionCompleteWavePick");
                OnPropertyChanged("AllowDespatchSalesOrderWave");
            }
        }
        public bool IsDMSAvailable
        {
            get { return DespatchSOPVM.IsDMSAvailable; }
        }
        /// <summary>
        /// Counts only lines with labels where fewer labels have been printed than items selected.
        /// CanPrintAllLabels below drops that condition, so it also covers lines already fully
        /// printed.
        /// </summary>
        private bool CanPrintLabels
        {
            get
            {
                return ListItems.Any(c => c.PrintLabels && c.Labels.Count > 0 && c.PrintedLabelQuantity < c.QuantitySelected);
            }
        }
        private bool CanPrintAllLabels
        {
            get
            {
                return ListItems.Any(c => c.PrintLabels && c.Labels.Count > 0);
            }
        }
        public ShippingContainer CurrentBox
        {
            get
            {
                return _currentBox;
            }

            set
            {
                if (Equals(_currentBox, value))
                {
                    return;
                }

                _currentBox = value;
                OnPropertyChanged("CurrentBoxDescription");
                OnPropertyChanged("CurrentBoxVisibleAtPacking");
                OnPropertyChanged("CurrentBox");
            }
        }
        public string CurrentBoxDescription
        {
            get
            {
                // Joins the container type and number with a colon and a space; gives an empty
                // string when no box is set.
                return CurrentBox == null ? "" : $"{CurrentBox.ShippingContainerType}: {CurrentBox.Number}";
            }
        }
        /// <summary>
        /// Depends on both CurrentBox and the parent's AddBoxAtPacking, which is why both setters
        /// raise it.
        /// </summary>
        public bool CurrentBoxVisibleAtPacking => CurrentBox != null && DespatchSOPVM.AddBoxAtPacking;

        public override string LoadingMessage => "Loading Picked Lines";
        public DespatchSOPPickedVM(
            IWABDataService ds, IAsyncLocalRepository repo, 
            IErrorHandler errorHandler, IPickCoordinator pickCoordinator, IStockItemCoordinator sic,
            DespatchSOPVM despatchSOPVM)
            : base(ds, repo, errorHandler)
        {
            DespatchSOPVM = despatchSOPVM;
            StockItemCoordinator = sic;
            PickCoordinator = pickCoordinator;
            // Read synchronously through Result, so the constructor blocks until the repository
            // answers. A missing setting, a null value or text that is not a boolean leaves result
            // false; bool.TryParse ignores case, so "True" counts.
            Setting enterNumberOfBoxes = LocalRepo.SingleOrDefault<Setting>(s => s.Key == "EnterNumberOfBoxesAtDespatch").Result;
            bool result;
            bool.TryParse(enterNumberOfBoxes?.Value, out result);
            DespatchSOPVM.IsEnterNumberOfBoxesAtDespatch = result;
        }
        public ICommand SelectBoxCommand
        {
            get
            {
                // Each read of the property builds a new Command instance.
                return new Command(async () =>
                {
                    try
                    {
                        // The callback makes the chosen box current and adds it to the parent's
                        // Boxes only if no box with the same Number is there, so selecting the
                        // same box twice does not duplicate it.
                        var selectBoxViewModel = new BoxSelection(BoxForeignType.SOP_RETURN, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, DespatchSOPVM.SOPOrderReturn.DocumentNo, true, DespatchSOPVM.Boxes, async item =>
                        {
                            CurrentBox = item;
                            if (!DespatchSOPVM.Boxes.Any(a => a.Number == item.Number))
                            {
                                DespatchSOPVM.Boxes.Add(item);
                            }

                            OnPropertyChanged("CurrentBoxVisibleAtPacking");
                        })
                        {
                            StoreID = DespatchSOPVM.Store
                        };

                        await PushAsync(selectBoxViewModel);
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.HandleError(e);
                    }
                });
            }
        }
        public ICommand DespatchBoxCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // Keeps despatch lines whose PackageID matches a known box's
                        // ShippingContainerID; the query is deferred and evaluated by the ToList
                        // in the next call.
                        var despatchBoxes = DespatchLines.Where(w => DespatchSOPVM.Boxes.Any(a => a.ShippingContainerID == w.PackageID));
                        var despatchBoxViewModel = new DespatchBox(BoxForeignType.SOP_RETURN, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, DespatchSOPVM.SOPOrderReturn.DocumentNo, DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc, true, DespatchSOPVM.Boxes, despatchBoxes.ToList(), async item =>
                        {
                            // After a box is despatched, the current box is cleared so later
                            // packing does not target it. The user lock is then released before
                            // the page is popped.
                            CurrentBox = null;
                            if (!DespatchSOPVM.Boxes.Any(a => a.Number == item.Number))
                            {
                                DespatchSOPVM.Boxes.Add(item);
                            }

                            OnPropertyChanged("CurrentBoxVisibleAtPacking");

                            await DataService.ClearUserLock();
                            await PopAsync();
                        });

                        await PushAsync(despatchBoxViewModel);
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.HandleError(e);
                    }
                });
            }
        }
        /// <summary>
        /// Because this override is async void, an exception rethrown here is raised on the
        /// synchronization context and does not reach the caller of FilterList.
        /// </summary>
        protected override async void FilterList()
        {
            try
            {
                await FilterListInternal();
            }
            catch
            {
                throw;
            }
        }
        public async System.Threading.Tasks.Task FilterListInternal()
        {
            try
            {
                if (DespatchBins == null)
                {
                    DespatchBins = new List<string>();
                }
                // Despatch bins are reloaded from the repository on every pass, so changes to bin
                // barcodes show up the next time the list is filtered.
                var binLocations = await LocalRepo.QueryList<Barcode>(c => c.DespatchBin);
                DespatchBins = binLocations.Select(s => s.DisplayName.ToUpper()).ToList();

                // Picks one of three filters. In the first, packing is off for the current role:
                // product lines in a pick or despatch bin show, along with picked comment lines.
                // In the second, van packing is on: requested product lines outside pack and
                // despatch bins show. In the third, packing is on: product lines in a pick bin but
                // not a pack or despatch bin show. In the first filter, comment lines still obey
                // Hide and the date filter.
                if ((DespatchSOPVM.IsVanPacker && !DespatchSOPVM.EnableVanPacking) || (!DespatchSOPVM.IsVanPacker && !DespatchSOPVM.EnablePacking))
                {
                    ListItems.Filter(c => !c.Hide &&
                    (!DespatchSOPVM.DateFilter.HasValue || DespatchSOPVM.DateFilter == c.PromisedDate) &&
                    ((c.LineType == PickListItem.LineTypeEnum.PRODUCT &&
                        (PickingTools.IsAPickBin(c.BinItem?.Name) || DespatchBins.Contains(c.BinItem?.Name.ToUpper())) &&
                         !PickingTools.IsAPackBin(c.BinItem?.Name)) ||
                        (c.LineType == PickListItem.LineTypeEnum.COMMENT && c.IsPicked)));
                }
                else if (DespatchSOPVM.IsVanPacker)
                {
                    ListItems.Filter(c => !c.Hide &&
                    (!DespatchSOPVM.DateFilter.HasValue || DespatchSOPVM.DateFilter == c.PromisedDate) &&
                    (c.LineType == PickListItem.LineTypeEnum.PRODUCT &&
                   !PickingTools.IsAPackBin(c.BinItem?.Name) &&
                   (c.QuantityRequested > 0) &&
                   !DespatchBins.Contains(c.BinItem?.Name.ToUpper())));
                }
                else 
                {
                    // In this filter the comment clause is ORed outside the Hide and date checks,
                    // so a picked comment line shows even when hidden or on another date.
                    ListItems.Filter(c => (!c.Hide &&
                    (!DespatchSOPVM.DateFilter.HasValue || DespatchSOPVM.DateFilter == c.PromisedDate) &&
                         c.LineType == PickListItem.LineTypeEnum.PRODUCT &&
                        PickingTools.IsAPickBin(c.BinItem?.Name) &&
                         !PickingTools.IsAPackBin(c.BinItem?.Name) &&
                         !DespatchBins.Contains(c.BinItem?.Name.ToUpper()))
                         || (c.LineType == PickListItem.LineTypeEnum.COMMENT && c.IsPicked));
                }

                // TRACKINGNEXT and COMMENT lines are not counted. A count of zero shows as an
                // empty string rather than "0".
                var count = ListItems.Where(l => l.LineType != PickListItem.LineTypeEnum.TRACKINGNEXT && l.LineType != PickListItem.LineTypeEnum.COMMENT).ToList().Count;
                ListItemsCount = count == 0 ? "" : count.ToString();

                // Raised after each pass so that bindings on the bin location list and its
                // visibility re-read the refiltered state.
                OnPropertyChanged("BinLocations");
                OnPropertyChanged("IsBinLocationsVisible");
            }
            catch
            {
                throw;
            }
        }
        List<long> HideForeignIDs = new List<long>();
        public override ICommand ItemSelectedCommand
        {
            get
            {
                return new Command<PickListItem>(async pickListItem =>
                {
                    // Packing on tap happens only when packing is enabled and the order is either
                    // not a wave pick or is a wave pack. PickCoordinator.CanTapSelection must also
                    // allow it. Otherwise the line's AmendSerials is called with false.
                    if (DespatchSOPVM.EnablePacking && (!DespatchSOPVM.IsWavePick || DespatchSOPVM.IsWavePack))
                    {
                        if (await PickCoordinator.CanTapSelection(pickListItem))
                        {
                            await PackItem(pickListItem, false);
                        }
                    }
                    else
                    {
                        await pickListItem.AmendSerials(false);
                    }
                });
            }
        }
        private async System.Threading.Tasks.Task PackItem(
          PickListItem oPickListItem,
          bool IsScanned,
          ShippingContainer FromBox = null)
        {
            try
            {
                PickItemResult result = null;

                // A scanned, non-traceable line for a van packer is packed at once with a fixed
                // quantity of 1, into CurrentBox, without opening a page.
                if (DespatchSOPVM.IsVanPacker && !oPickListItem.IsTraceable && IsScanned)
                {
                    oPickListItem.QuantitySelected = 1;

                    result = await DataService.WABPick_PackItem(oPickListItem, PickListItem.PickTypeEnum.PACK_SOP, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, DespatchSOPVM.IsVanPacker, CurrentBox);

                    DespatchSOPVM.RequiresRefresh = true;
                    DespatchSOPVM.SomethingProcessed = true;

                    // The pack call has taken the packed stock-unit quantity off the requested
                    // amount, so the line is marked packed only once the requested stock-unit
                    // quantity reaches exactly zero. If the amounts do not divide evenly, it can
                    // pass below zero and never be marked packed.
                    if (oPickListItem.StockUnitQuantityRequested == 0)
                    {
                        oPickListItem.IsPacked = true;
                    }

                    // Both the picked and packed lists of the parent are refiltered, so the line
                    // moves between them straight away.
                    await DespatchSOPVM.PickedVM.FilterListInternal();
                    await DespatchSOPVM.PackedVM.FilterListInternal();
                }
                else
                {
                    // Set before the early returns below, so a refresh is flagged even when the
                    // line turns out not to be packable here.
                    DespatchSOPVM.RequiresRefresh = true;

                    // Only product and comment lines can be packed; other line types, such as
                    // TRACKINGNEXT, are ignored.
                    if (oPickListItem.LineType != PickListItem.LineTypeEnum.PRODUCT && oPickListItem.LineType != PickListItem.LineTypeEnum.COMMENT)
                        return;
                    // When the stock item keeps order lines ungrouped and this line has more than
                    // one child line, an ItemsToPack page is opened instead.
                    if (oPickListItem.StockItem?.DontGroupSOLinesWhenPicking == true && (oPickListItem.ChildPickListItems?.Count ?? 0) > 1)
                    {
                        var page = new ItemsToPack(oPickListItem, DespatchSOPVM);
                        await PushAsync(page);
                        return;
                    }
                    decimal autoPopulateQty = 0;

                    // For a tapped traceable line whose stock item asks for it, the page starts
                    // with the full requested quantity.
                    if (oPickListItem.StockItem?.AutoSetPickQuantityToReqQty == true && oPickListItem.IsTraceable && !IsScanned)
                    {
                        autoPopulateQty = oPickListItem.QuantityRequested;
                    }

                    // The callback packs, then subtracts the stock-unit quantity just selected
                    // from the stock-unit quantity still requested. For example, requested 10 and
                    // selected 4 leaves 6 and the line unpacked; a later pack of 6 reaches exactly
                    // 0 and marks it packed.
                    var viewModel = new PickItem(oPickListItem, async Picked =>
                    {
                        result = await DataService.WABPick_PackItem(oPickListItem, PickListItem.PickTypeEnum.PACK_SOP, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, DespatchSOPVM.IsVanPacker, CurrentBox);

                        DespatchSOPVM.RequiresRefresh = true;
                        DespatchSOPVM.SomethingProcessed = true;

                        var thisStockUnitQuantitySelected = oPickListItem.StockUnitQuantitySelected;

                        oPickListItem.StockUnitQuantityRequested -= thisStockUnitQuantitySelected;

                        if (oPickListItem.StockUnitQuantityRequested == 0)
                        {
                            oPickListItem.IsPacked = true;
                        }
                    }, null, false, autoPopulateQty, false, async Picked =>
                    {
                        return true; // IanetCoordinator.CreatePickListItemByVendor exists nowhere
                    });

                    // The available boxes, current box and source box are given to the pick page
                    // only when boxes are added at packing; otherwise they are left as they are.
                    if (DespatchSOPVM.AddBoxAtPacking)
                    {
                        viewModel.ViewModel.AvailableBoxes = DespatchSOPVM.Boxes;
                        viewModel.ViewModel.CurrentBox = CurrentBox;
                        viewModel.ViewModel.FromBox = FromBox;
                    }
                    await PushAsync(viewModel);
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Returns the smaller of TotalPickedQuantity and RequestedQuantity and takes that amount
        /// off TotalPickedQuantity through the ref. For example, requested 5 with a total of 8
        /// returns 5 and leaves 3; requested 4 with 3 then returns 3 and leaves 0. When the two are
        /// equal, all of it is returned and the total becomes 0.
        /// </summary>
        private decimal QuantityToPick(decimal RequestedQuantity, ref decimal TotalPickedQuantity)
        {
            var requestAmount = TotalPickedQuantity;
            if (requestAmount <= RequestedQuantity)
            {
                TotalPickedQuantity = 0;
            }
            else
            {
                TotalPickedQuantity = TotalPickedQuantity - RequestedQuantity;
                requestAmount = RequestedQuantity;
            }

            return requestAmount;
        }
    }
}
