/*
 * Drives the "to pick" tab of a sales order despatch. It shows the parent DespatchSOPVM's pick
 * lines that still need picking, and turns taps and barcode scans into a pushed pick page. Bin,
 * stock item or value, tote or bag, and container scans each narrow the list or choose a line and
 * work out a starting quantity before calling PickItem. That page's confirm callback posts the
 * pick, and its close callback updates the parent's lists. Settings read from the local repository
 * in the constructor and LoadDataInternal decide which scans are allowed and how quantities are
 * prefilled. The parent's Boxes, PickListItems and refresh flags are shared and changed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FormsToolkit;
using MvvmHelpers;
using Obbezo.WM.Classses;
using static Obbezo.WM.Classses.WMSoundPlayer;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.SOP;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;
using static Obbezo.WM.Models.AppContainer;
using static Obbezo.WM.Models.Stock.PickListItem;
using Barcode = Obbezo.WM.Models.Infrastructure.Barcode;

namespace Obbezo.WM.ViewModels.SOP
{
    /// <summary>
    /// Depends on WHListVM for ListItems, IsLoading, LoadData and the Filter call, and implements
    /// IScanHandler so scanned barcodes arrive through HandleScan.
    /// </summary>
    public class DespatchSOPToPickVM : WHListVM<PickListItem>, IScanHandler
    {

        /// <summary>
        /// Parent despatch view model; most computed properties read from it, so it must be set
        /// before they are bound.
        /// </summary>
        private DespatchSOPVM _despatchSOPVM;

        /// <summary>
        /// Decides whether a tapped line may be selected and reports, after a pick is posted,
        /// whether bin data was refreshed.
        /// </summary>
        private IPickCoordinator PickCoordinator;

        /// <summary>
        /// Loaded from the "PickIntoToteCompulsory" setting on every LoadDataInternal; when true,
        /// PickItem refuses to open until CurrentBox is a tote.
        /// </summary>
        private bool PickIntoToteCompulsory;

        public DespatchSOPVM DespatchSOPVM
        {
            get => _despatchSOPVM;
            set
            {
                // Raising change notices for ShowLineDates, IsVanPickerOrPacker,
                // CurrentBoxVisibleAtPicking, IsDMSAvailable and ActionPrintSOPLabels makes
                // bindings re-read values derived from the new parent.
                if (Equals(_despatchSOPVM, value)) return;

                _despatchSOPVM = value;
                OnPropertyChanged("ShowLineDates");
                OnPropertyChanged("IsVanPickerOrPacker");
                OnPropertyChanged("CurrentBoxVisibleAtPicking");
                OnPropertyChanged("IsDMSAvailable");
                OnPropertyChanged("ActionPrintSOPLabels");
                OnPropertyChanged("DespatchSOPVM");
            }
        }

        /// <summary>
        /// Read from the "AllowStockItemScanningOnPick" setting; HandleScan accepts stock item and
        /// value barcodes only while this or BinFilterVisible is true.
        /// </summary>
        private bool _AllowStockItemScanningOnPick;

        public bool AllowStockItemScanningOnPick
        {
            get => _AllowStockItemScanningOnPick;

            set
            {
                if (_AllowStockItemScanningOnPick == value) return;

                _AllowStockItemScanningOnPick = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Line dates are only worth showing when the order spans several dates and the user has
        /// not narrowed it to one date.
        /// </summary>
        public bool ShowLineDates => DespatchSOPVM.HasMultipleDates && !DespatchSOPVM.DateFilter.HasValue;

        private string _ListItemsCount;

        public string ListItemsCount
        {
            get => _ListItemsCount;

            set
            {
                if (string.Equals(_ListItemsCount, value, StringComparison.Ordinal)) return;

                _ListItemsCount = value;
                OnPropertyChanged();
            }

        }

        private bool _BinFilterVisible;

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
        /// Text typed or scanned to narrow the list to bins whose names contain it; changing it
        /// reruns FilterList.
        /// </summary>
        private string _BinFilter;

        public string BinFilter
        {
            get { return _BinFilter; }
            set
            {

                // The ordinal check stops a repeat assignment from refiltering; it also ends the
                // reset that FilterList makes when nothing is left.
                if (string.Equals(_BinFilter, value, StringComparison.Ordinal))
                    return;

                // The bin filter bar shows for any non-empty value. HandleScan also treats a
                // visible filter as "a bin has been chosen".
                BinFilterVisible = !string.IsNullOrEmpty(value);

                if (value != _BinFilter)
                {
                    _BinFilter = value;
                    OnPropertyChanged();
                    FilterList();
                }
            }
        }

        /// <summary>
        /// Upper-cased display names of barcodes flagged as despatch bins; FilterList hides lines
        /// whose bin is in this list.
        /// </summary>
        private List<string> _DespatchBins;

        private List<string> DespatchBins
        {
            get => _DespatchBins;

            set
            {
                if (Equals(_DespatchBins, value)) return;
                _DespatchBins = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Van packers cannot tap or scan lines on this tab; the flag combines both van roles for
        /// binding.
        /// </summary>
        public bool IsVanPickerOrPacker => DespatchSOPVM.IsVanPicker || DespatchSOPVM.IsVanPacker;


        private bool _IsPromptBoxEntrySelectionAtDespatch;

        public bool IsPromptBoxEntrySelectionAtDespatch
        {
            get => _IsPromptBoxEntrySelectionAtDespatch;

            set
            {
                if (_IsPromptBoxEntrySelectionAtDespatch == value) return;
                _IsPromptBoxEntrySelectionAtDespatch = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Tote or container the picker is currently filling; it is handed to each pick page and
        /// set by box selection or container and tote scans.
        /// </summary>
        private ShippingContainer _CurrentBox;
        public ShippingContainer CurrentBox
        {
            get { return _CurrentBox; }
            set
            {
                if (Equals(_CurrentBox, value)) return;

                _CurrentBox = value;
                OnPropertyChanged("CurrentBoxDescription");
                OnPropertyChanged("CurrentBoxVisibleAtPicking");
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Renders as "type: number", for example a container of type Tote numbered 17 shows "Tote:
        /// 17"; empty when no box is chosen.
        /// </summary>
        public string CurrentBoxDescription => CurrentBox == null ? "" : $"{CurrentBox.ShippingContainerType}: {CurrentBox.Number}";
        /// <summary>
        /// Visible only when a box is chosen and the parent order allows boxes to be added while
        /// picking.
        /// </summary>
        public bool CurrentBoxVisibleAtPicking => (CurrentBox != null) && DespatchSOPVM.AddBoxAtPicking;

        /// <summary>
        /// Autofac delegate factory signature: callers supply only the parent view model and the
        /// container resolves the other constructor arguments.
        /// </summary>
        public delegate DespatchSOPToPickVM Factory(DespatchSOPVM despatchSOPVM);
        public DespatchSOPToPickVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IPickCoordinator pickCoordinator, DespatchSOPVM despatchSOPVM) : base(ds, repo, errorHandler)
        {
            try
            {
                DespatchSOPVM = despatchSOPVM;
                PickCoordinator = pickCoordinator;

                // The setting is read synchronously with .Result. A missing setting or unparsable
                // text leaves the flag false, because TryParse outputs false on failure.
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(s => s.Key == "PromptBoxEntrySelectionAtDespatch").Result?.Value, out bool promptBoxEntrySelctionAtDespatch);
                IsPromptBoxEntrySelectionAtDespatch = promptBoxEntrySelctionAtDespatch;
            }
            catch (Exception exception)
            {
                // Errors are routed to a freshly resolved error handler rather than the injected
                // one, so a failed setting read still leaves a usable view model.
                Container.Resolve<IErrorHandler>().HandleError(exception);
            }

        }

        /// <summary>
        /// Each get builds a new command. LoadDataInternal also executes it directly to prompt for
        /// a box when the tab first loads.
        /// </summary>
        public ICommand SelectBoxCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // The selection page lists the order's existing boxes. Its callback makes
                        // the chosen box current and adds it to the shared Boxes list if no box
                        // with that number is already there.
                        var selectiobBoxView = new BoxSelection(Models.Classes.Enums.BoxForeignType.SalesOrder,
                            DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID,
                            DespatchSOPVM.SOPOrderReturn.DocumentNo,
                            true,
                            DespatchSOPVM.Boxes,
                            async item =>
                            {
                                CurrentBox = item;
                                if (DespatchSOPVM.Boxes.Any(a => a.Number == item.Number) == false)
                                {
                                    DespatchSOPVM.Boxes.Add(item);
                                }

                                OnPropertyChanged("CurrentBoxVisibleAtPicking");

                            })
                        {
                            StoreID = DespatchSOPVM.Store
                        };

                        await PushAsync(selectiobBoxView);
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.HandleError(e);
                    }
                });
            }
        }

        /// <summary>
        /// NoOverlapCommand wraps the tap handler so a second tap while a pick is in progress does
        /// not open another pick page.
        /// </summary>
        public override ICommand ItemSelectedCommand =>
            new NoOverlapCommand(new Command<PickListItem>(async item =>
            {
                // Lines already selected, and every tap by a van packer, are ignored.
                if (!item.ItemSelectedToPick && !DespatchSOPVM.IsVanPacker)
                {
                    // A visible bin filter means a bin was scanned, so the coordinator's tap check
                    // is skipped.
                    if (BinFilterVisible || await PickCoordinator.CanTapSelection(item))
                    {
                        if (item?.StockItem != null)
                        {
                            // With no bin scan enforcement, the stock item's own tap handler can
                            // still veto the tap, for example when the item must be scanned
                            // instead.
                            if (await PickCoordinator.BinScanEnforcement() == BarcodeScanEnforcementOptions.NoEnforcement
                                && !(await item?.StockItem.ItemCanTapHandler.CanTapSelection(item?.StockItem)))
                            {
                                return;
                            }

                        }

                            decimal prepopulatedQuantity = 0;
                            // The required quantity is prefilled only for traceable lines, and
                            // only when the global auto-set setting, the item's auto-set flag or
                            // catch weight applies; otherwise the page starts at zero.
                            if ((AutoSetPickQuantityToRequiredQuantity || (item.StockItem?.AutoSetPickQuantityToReqQty ?? false)
                                || (item.StockItem?.IsEnableCatchWeight ?? false))
                                        && item.IsTraceable)
                            {
                                prepopulatedQuantity = item.QuantityRequested;
                            }

                            // Marked as selected before the page opens, so a second tap on the
                            // same line is ignored by the check above.
                            item.ItemSelectedToPick = true;
                            await PickItem(item, prepopulateQuantity: prepopulatedQuantity);
                    }
                }
            }));

        public override string LoadingMessage => "Loading Items To Pick";

        private bool _AutoSelectBinAfterStockItemScanOnPick;

        public bool AutoSelectBinAfterStockItemScanOnPick
        {
            get => _AutoSelectBinAfterStockItemScanOnPick;

            set
            {
                if (_AutoSelectBinAfterStockItemScanOnPick == value) return;

                _AutoSelectBinAfterStockItemScanOnPick = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Hides a line the picker cannot pick and reports why: the reason chosen in a blocking
        /// question is sent to the server as a bin scan failure against the line's bin and stock
        /// item.
        /// </summary>
        public ICommand HideItemCommand => new Command(async item =>
        {
            MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice
            {
                Items = new[] { "Damaged Stock", "Insufficient Stock", "Other" },
                Title = "Select Reason",
                Cancel = "Cancel",
                OnCompleted = async (result) =>
                {
                    // Cancelling the question leaves the line visible and posts nothing.
                    if (result != "Cancel")
                    {
                        var pickList = item as PickListItem;
                        pickList.Hide = true;
                        // Reloading after setting Hide removes the line from view, since
                        // FilterList excludes hidden lines.
                        await LoadData();
                        string optionalMessage = $"Sales order {DespatchSOPVM.SOPOrderReturn.DocumentNo}, {result}";
                        // The message carries the order's document number and the chosen reason,
                        // for example "Sales order X, Damaged Stock".
                        await DataService.PostBinScanFailure(pickList.BinName, optionalMessage, "Bin", pickList.StockItemID);
                    }
                }
            });
        });

        /// <summary>
        /// Read from the "AutoSetPickQuantityToRequiredQuantity" setting on every load; for
        /// traceable lines it makes taps and scans prefill the full requested quantity.
        /// </summary>
        private bool _AutoSetPickQuantityToRequiredQuantity;

        public bool AutoSetPickQuantityToRequiredQuantity
        {
            get => _AutoSetPickQuantityToRequiredQuantity;

            set
            {
                if (_AutoSetPickQuantityToRequiredQuantity == value) return;

                _AutoSetPickQuantityToRequiredQuantity = value;
                OnPropertyChanged();
            }
        }

        public bool IsDMSAvailable => DespatchSOPVM.IsDMSAvailable;

        /// <summary>
        /// Rebuilds the visible lines and the tab's count badge. Lines stay visible when they are
        /// not hidden, picked or packed, have a positive requested quantity, are not in a pick,
        /// pack or despatch bin, and match the parent's date filter if one is set.
        /// </summary>
        protected override async void FilterList()
        {
            // Non-stock lines pass this first predicate whatever their other fields say, so they
            // always show when no bin filter is set.
            ListItems.Filter(c => (!c.Hide && c.QuantityRequested > decimal.Zero && !c.IsPicked && !c.IsPacked
                                            && !PickingTools.IsAPickBin(c.BinItem?.Name) && !PickingTools.IsAPackBin(c.BinItem?.Name)
                                            && !DespatchBins.Contains(c.BinItem?.Name.ToUpper())
                                            && ((DespatchSOPVM.DateFilter == null)
                                            || (DespatchSOPVM.DateFilter != null && c.PromisedDate != null && c.PromisedDate == DespatchSOPVM.DateFilter)))
                                            || (c.LineType == LineTypeEnum.NonStockItem));


            // With a bin filter, the predicate repeats the same tests and adds a case-insensitive
            // substring match on the bin name. Typing "a1" keeps a line in bin "RACK-A12". This
            // predicate has no exception for non-stock lines.
            if (!string.IsNullOrEmpty(BinFilter))
            {
                ListItems.Filter(c => (!c.Hide && c.QuantityRequested > decimal.Zero && !c.IsPicked && !c.IsPacked
                                            && !PickingTools.IsAPickBin(c.BinItem?.Name) && !PickingTools.IsAPackBin(c.BinItem?.Name)
                                            && !DespatchBins.Contains(c.BinItem?.Name.ToUpper())
                                            && ((DespatchSOPVM.DateFilter == null)
                                            || (DespatchSOPVM.DateFilter != null
                                            && c.PromisedDate != null && c.PromisedDate == DespatchSOPVM.DateFilter))) && c.BinItem?.Name.IndexOf(BinFilter, StringComparison.OrdinalIgnoreCase) >= 0);
            }

           

            // The count ignores non-stock lines, so an order with only non-stock lines left shows
            // an empty badge rather than a number.
            var countvis = ListItems.Where(l => l.LineType != LineTypeEnum.NonStockItem).ToList().Count;

            ListItemsCount = countvis == 0 ? "" : countvis.ToString();

            // When nothing stock-related is left, clearing the filter runs FilterList once more
            // through the BinFilter setter. A second empty result stops there, because the setter
            // returns early on an unchanged value.
            if (countvis == 0)
            {
                BinFilter = "";
            }
        }



        /// <summary>
        /// Clearing the filter through the property also hides the filter bar and refilters the
        /// list.
        /// </summary>
        public ICommand BinFilterCommand => new Command(() =>
        {
            BinFilter = "";
        });

        /// <summary>
        /// Entry point for scanner input; the barcode type decides whether the scan filters by bin,
        /// picks a stock line, chooses a box or loads a shipping container's contents.
        /// </summary>
        public async Task HandleScan(Barcode Barcode)
        {            
               
            try
            {
                // Van packers get a warning and nothing else happens, matching the tap rule in
                // ItemSelectedCommand.
                if (DespatchSOPVM.IsVanPacker)
                {
                    RequestAlert(Title, "Scan not allowed on this tab.", "OK", WMSoundPlayer.Sounds.Warning);
                    return;
                }

                // Waits in 500 ms steps while the list is loading, so the lookups below search the
                // reloaded ListItems.
                while (IsLoading) //to ensure the stockitem is located LoadData cool 500 ms as we are pulling cached value if loading delay
                {
                    await Task.Delay(500);
                }
                switch (Barcode.Type) 
                {
                    // Bin barcode scanned
                    case BarcodeType.Location:
                        {
                            // Bin barcodes are matched on exact display name, unlike the substring
                            // match of BinFilter.
                            var binItems = ListItems.Where(c => c.BinItem?.Name == Barcode.DisplayName).ToList();

                            if (binItems.Count == 0)
                            {
                                RequestAlert("Not Required.", "No Items in this bin are required.", "OK", WMSoundPlayer.Sounds.Error);
                                break;
                            }

                            // Several lines in one bin cannot be resolved from a bin scan alone,
                            // so the list is narrowed to that bin. This also makes
                            // BinFilterVisible true, which then allows stock item scans.
                            if (binItems.Count > 1)
                            {
                                BinFilter = Barcode.DisplayName;
                                break;
                            }

                            PickListItem SelectedLine = null;
                            // Prefers a line whose requested quantity exceeds what has been
                            // selected. If every line in the bin is covered, the first line is
                            // reopened.
                            var binItems2 = binItems.Where(c => (c.QuantityRequested > c.QuantitySelected));
                            if (binItems2.Count() > 0)
                            {
                                SelectedLine = binItems2.First();
                            }
                            else
                            {
                                SelectedLine = binItems.First();
                            }

                            decimal prepopulatedQuantity = 0;
                            // Prefill uses the same rule as a tap but without the catch weight
                            // case: the full requested quantity, and only for traceable lines.
                            if (AutoSetPickQuantityToRequiredQuantity || (SelectedLine.StockItem?.AutoSetPickQuantityToReqQty ?? false))
                            {
                                if (SelectedLine.IsTraceable)
                                {
                                    prepopulatedQuantity = SelectedLine.QuantityRequested;
                                }
                            }
                            await PickItem(SelectedLine, prepopulateQuantity: prepopulatedQuantity);
                            break;
                        }

                    // Value item (mostly from 2D barcodes) scanned
                    case BarcodeType.StockItem:
                    case BarcodeType.Value:
                        // Stock item and value scans are accepted when the setting allows them or
                        // a bin was scanned first to set a filter.
                        if (AllowStockItemScanningOnPick || BinFilterVisible)
                        {
                            // Lines are matched on stock item ID from the barcode's ForeignID;
                            // when a filter is active this searches ListItems as filtered.
                            var itemsToScan = ListItems.Where(c => c.StockItem?.StockItemID == Barcode.ForeignID).ToList();

                            if (itemsToScan.Count == 0)
                            {
                                RequestAlert("Not Required.", "This item is not required.", "OK", WMSoundPlayer.Sounds.Warning);
                                break;
                            }

                            PickListItem SelectedLine = null;

                            // Prefers a line with quantity still outstanding; otherwise the first
                            // matching line is reopened.
                            var result2 = itemsToScan.Where(c => (c.QuantityRequested > c.QuantitySelected));
                            if (result2.Count() > 0)
                            {
                                SelectedLine = result2.First();
                            }
                            else
                            {
                                SelectedLine = itemsToScan.First();
                            }

                            decimal prepopulatedQuantity = 0;
                            // A visible bin filter forces auto bin selection on, whatever the
                            // setting; the string round trip through Convert.ToBoolean yields the
                            // same true or false.
                            string autoBinSelect = BinFilterVisible == true ? "true" : AutoSelectBinAfterStockItemScanOnPick.ToString();

                            if (Convert.ToBoolean(autoBinSelect))
                            {
                                // Value barcodes carry their own quantity, used unless the item
                                // ignores quantity on complex barcodes; a plain stock item scan
                                // counts as one unit.
                                if (Barcode.Type == BarcodeType.Value && !SelectedLine.StockItem.IgnoreQtyForComplexBarcode)
                                {
                                    prepopulatedQuantity = Barcode.BarCodeQuantity;
                                }
                                else
                                {
                                    prepopulatedQuantity = 1;
                                }

                                // For traceable lines the auto-set rule replaces the scanned
                                // quantity with the full requested quantity. A batch or serial
                                // number on the barcode is then recorded against the line with
                                // that quantity.
                                if (AutoSetPickQuantityToRequiredQuantity || (SelectedLine.StockItem?.AutoSetPickQuantityToReqQty ?? false))
                                {
                                    if (SelectedLine.IsTraceable)
                                    {
                                        prepopulatedQuantity = SelectedLine.QuantityRequested;
                                        // Barcode.BarCodeQuantity is overwritten before recording,
                                        // so the traceable record matches the prefilled quantity
                                        // rather than the printed one.
                                        if (!string.IsNullOrEmpty(Barcode.BarCodeBatchSerialNumber))
                                        {
                                            Barcode.BarCodeQuantity = prepopulatedQuantity;
                                            await SelectedLine.AddComplexTraceableToStockQuantityRecord(Barcode);
                                        }
                                    }
                                }
                                else
                                {
                                    // Without auto-set, a traceable batch or serial barcode is
                                    // recorded with the scanned quantity or one.
                                    if (SelectedLine.IsTraceable && !string.IsNullOrEmpty(Barcode.BarCodeBatchSerialNumber))
                                    {
                                        Barcode.BarCodeQuantity = prepopulatedQuantity;
                                        await SelectedLine.AddComplexTraceableToStockQuantityRecord(Barcode);
                                    }
                                }
                            }

                            SelectedLine.BarcodeScanned = Barcode.Value;
                            // When bin selection is not automatic, the line's bin is cleared, so
                            // the pick page starts without a bin.
                            await PickItem(SelectedLine, !Convert.ToBoolean(autoBinSelect),
                                prepopulateQuantity: prepopulatedQuantity);
                            // Marks the item as already scanned on its tap handler after the pick
                            // page has been pushed.
                            SelectedLine.StockItem.ItemCanTapHandler.AlreadyScanned = true;
                        }
                        else
                        {
                            RequestAlert("No Bin Selected", "You must scan the bin before the Stock Item", "OK", WMSoundPlayer.Sounds.Error);
                        }
                        break;
                    case BarcodeType.Tote:
                    case BarcodeType.Bag:
                        {

                            // A tote or bag is accepted only if it is already one of the order's
                            // boxes and the order allows adding boxes at picking; it then becomes
                            // the current box.
                            if (this.DespatchSOPVM.Boxes.Select(s => s.Number).Contains(Barcode.DisplayName) && DespatchSOPVM.AddBoxAtPicking)
                            {
                                CurrentBox = this.DespatchSOPVM.Boxes.Where(w => w.Number == Barcode.DisplayName).FirstOrDefault();
                                OnPropertyChanged("CurrentBoxVisible");
                                break;
                            }
                            RequestAlert("Not recognised", "This barcode was not recognised for this order.", "OK", WMSoundPlayer.Sounds.Error);
                        }
                        break;
                    case BarcodeType.Pallet:
                    case BarcodeType.Box:
                    case BarcodeType.Carton:
                    case BarcodeType.Wrapper:
                    case BarcodeType.Case:
                        {

                            // A known container of the order is simply made current, as with
                            // totes. Otherwise its contents are looked up so the whole container
                            // can be picked in one step.
                            if (this.DespatchSOPVM.Boxes.Select(s => s.Number).Contains(Barcode.DisplayName) && DespatchSOPVM.AddBoxAtPicking)
                            {
                                CurrentBox = this.DespatchSOPVM.Boxes.Where(w => w.Number == Barcode.DisplayName).FirstOrDefault();
                                OnPropertyChanged("CurrentBoxVisible");

                                break;
                            }
                            // The shipping container type is derived by subtracting Bag's integer
                            // value from the barcode type's, so this relies on the two enums
                            // keeping matching order.
                            List<BinItemSelection> result = await DataService.GetShippingContainerDetails(Barcode.DisplayName, (ShippingContainerType)((int)Barcode.Type - (int)BarcodeType.Bag));


                            if (result.Count > 0)
                            {
                                // A container holding more than one stock item cannot map to a
                                // single pick line, so it is rejected.
                                if (result.GroupBy(g => g.StockItemID).Count() > 1)
                                {
                                    RequestAlert("Invalid", $"{Enum.GetName(typeof(BarcodeType), Barcode.Type)} '{Barcode.DisplayName}' has multiple items and therefore cannot be fully picked.", "OK", WMSoundPlayer.Sounds.Error);
                                    break;
                                }

                                // The line must match both the container's stock item and its bin.
                                // A container of a required item sitting in another bin reports
                                // "not required".
                                List<PickListItem> resultToPick = ListItems.Where(c => c.StockItem?.StockItemID == result.First().StockItemID && c.BinItemID == result.First().BinItemID).ToList();

                                if (resultToPick.Count == 0)
                                {
                                    RequestAlert("Not Required.", "This item is not required.", "OK", WMSoundPlayer.Sounds.Warning);
                                    break;
                                }

                                // The scanned container is built from the first detail row and
                                // added to the order's boxes if its number is new, so later picks
                                // go into it.
                                ShippingContainer oBox = new ShippingContainer();
                                oBox.Number = result.First().PackageNumber;
                                oBox.ShippingContainerID = result.First().PackageID;
                                oBox.ShippingContainerType = result.First().ShippingContainerType;
                                oBox.CurrentBinName = result.First().BinName;
                                if (this.DespatchSOPVM.Boxes.Any(a => a.Number == oBox.Number) == false)
                                {
                                    DespatchSOPVM.Boxes.Add(oBox);
                                }
                                CurrentBox = oBox;
                                MessagingService.Current.SendMessage("DisplayToast",
                                    new ToastRequest(ToastRequest.ToastType.Success,
                                        "Success",
                                        $"{Enum.GetName(typeof(BarcodeType), Barcode.Type)} {Barcode.DisplayName} selected",
                                        3));
                                WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                                var SelectedLine = null as PickListItem;
                                var result2 = resultToPick.Where(c => (c.QuantityRequested > c.QuantitySelected));
                                if (result2.Count() > 0)
                                {
                                    SelectedLine = result2.First();
                                }
                                else
                                {
                                    SelectedLine = resultToPick.First();
                                }
                                // Quantity prefilled is the sum of QuantityRequested over every
                                // detail row of the container, so the pick page starts with the
                                // container's whole quantity.
                                decimal prepopulatedQuantity = result.Sum(s => s.QuantityRequested);


                                SelectedLine.BarcodeScanned = Barcode.Value;

                                // For traceable lines, each traceable item on the first detail row
                                // is passed to TryAddSerial before the page opens.
                                if (SelectedLine.IsTraceable)
                                {
                                    foreach (TraceableItem ti in result.First().TraceableItems)
                                    {
                                        await SelectedLine.TryAddSerial(ti, true);

                                    }
                                }

                                // An empty container lookup falls through to the final break with
                                // no alert.
                                await PickItem(SelectedLine, prepopulateQuantity: prepopulatedQuantity);
                                SelectedLine.StockItem.ItemCanTapHandler.AlreadyScanned = true;
                                break;
                            }


                            break;
                        }

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }



        /// <summary>
        /// Reloads the parent order first, so PickListItems holds fresh data before the base
        /// refresh runs.
        /// </summary>
        protected override async Task BeforeRefresh()
        {
            await DespatchSOPVM.LoadData();
            await base.BeforeRefresh();
        }

        /// <summary>
        /// Loads despatch bins and settings from the local repository, may prompt once for a box,
        /// and returns the parent's pick lines as this tab's list; FilterList then decides which
        /// are shown.
        /// </summary>
        protected override async Task<IEnumerable<PickListItem>> LoadDataInternal()
        {
            try
            {
                // Names are upper-cased here to match the upper-cased bin names compared in
                // FilterList.
                DespatchBins = (await LocalRepo.QueryList<Barcode>(c => c.DespatchBin)).Select(s => s.DisplayName.ToUpper()).ToList();

                //only load the setting if we got it from the config
                if (!AllowStockItemScanningOnPick)
                {
                    var setting = await LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AllowStockItemScanningOnPick");
                    Boolean.TryParse(setting?.Value, out bool allowscanstock);
                    AllowStockItemScanningOnPick = allowscanstock;
                }

                // Like the stock scanning flag above, this is reread only while false. Once a load
                // sets it true it stays true for the life of this view model.
                if (!AutoSelectBinAfterStockItemScanOnPick)
                {
                    var setting = await LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AutoSelectBinAfterStockItemScanOnPick");
                    Boolean.TryParse(setting?.Value, out bool autoSelectBinAfterStockItemScan);
                    AutoSelectBinAfterStockItemScanOnPick = autoSelectBinAfterStockItemScan;
                }

                // Auto-set quantity and tote enforcement are reread on every load, so setting
                // changes apply on the next refresh.
                var autosetpicksetting = await LocalRepo.SingleOrDefault<Setting>(s => s.Key == "AutoSetPickQuantityToRequiredQuantity");
                Boolean.TryParse(autosetpicksetting?.Value, out bool autoSetPickQuantityToRequiredQuantity);
                AutoSetPickQuantityToRequiredQuantity = autoSetPickQuantityToRequiredQuantity;

                var pickIntoToteCompulsory = await LocalRepo.SingleOrDefault<Setting>(s => s.Key == "PickIntoToteCompulsory");
                Boolean.TryParse(pickIntoToteCompulsory?.Value, out bool tPickIntoToteCompulsory);
                PickIntoToteCompulsory = tPickIntoToteCompulsory;

                // The courier option is pushed onto the parent, which owns the despatch screen
                // that uses it.
                bool.TryParse(LocalRepo.SingleOrDefault<Setting>(c => c.Key == "ShowCourierOptionAtDespatch").Result?.Value, out bool isShowCourierOption);
                DespatchSOPVM.IsShowCourierOptionAtDespatch = isShowCourierOption;

                // The box prompt opens at most once per view model: only with no current box, not
                // for wave packs, and the flag is cleared right after.
                if (IsPromptBoxEntrySelectionAtDespatch
                    && CurrentBox == null && !DespatchSOPVM.IsWavePack)
                {
                    SelectBoxCommand.Execute(null);
                    IsPromptBoxEntrySelectionAtDespatch = false;
                }



                // The parent's list is returned as is, so this tab shows the same item objects the
                // parent and other tabs update.
                return await Task.FromResult(DespatchSOPVM.PickListItems);
            }
            catch (Exception e)
            {
                Container.Resolve<IErrorHandler>().HandleError(e);
                // Returning null after reporting the error leaves how an empty load is handled to
                // the base list view model.
                return null;
            }
        }

        /// <summary>
        /// Splits a picked total across order lines in order. Each call takes up to
        /// RequestedQuantity from the running total and lowers the total by what was taken.
        /// </summary>
        decimal QuantityToPick(decimal RequestedQuantity, ref decimal TotalPickedQuantity)
        {
            decimal ReturnValue = TotalPickedQuantity;
            // Worked example: total 7 across requests 4 then 6 gives 4, leaving 3, then 3, leaving
            // 0; any later request gets 0.
            if (RequestedQuantity >= TotalPickedQuantity)
            {
                TotalPickedQuantity = 0;
                return ReturnValue;
            }
            TotalPickedQuantity = TotalPickedQuantity - RequestedQuantity;

            return RequestedQuantity;

        }

        /// <summary>
        /// Opens the pick page for a line. Picks are posted only through this method's callbacks,
        /// which also keep the parent's lists and the Picked tab count in step.
        /// </summary>
        private async Task PickItem(PickListItem oPickListItem, bool nullBinItem = false, decimal prepopulateQuantity = 0)
        {
            // Flagged for refresh even if the page is never opened, for example because the line
            // type is rejected below.
            DespatchSOPVM.RequiresRefresh = true;

            // Only stock and text lines can be picked; other line types return silently.
            if (oPickListItem.LineType != LineTypeEnum.StockItem && oPickListItem.LineType != LineTypeEnum.TextItem) return;

            if (PickIntoToteCompulsory)
            {
                // If we're picking into a tote then make sure a tote was provided
               if (CurrentBox == null || CurrentBox.ShippingContainerType != ShippingContainerType.Tote)
               {
                   RequestAlert("Tote", "Please scan a tote before picking", "OK", WMSoundPlayer.Sounds.Attention);
                   return;
               }
            }

            PickItemResult result = null;

            // Clearing BinItem makes the pick page open without a bin for this line.
            if (nullBinItem) oPickListItem.BinItem = null;

            Page ItemView;

            // Items flagged not to group sales order lines, when this line groups more than one
            // child, get a page listing the children instead of one pick page.
            if ((oPickListItem.StockItem?.DontGroupSOLinesWhenPicking ?? false) && (oPickListItem.ChildPickListItems?.Count ?? 0) > 1)
            {
                ItemView = new ItemsToPick(oPickListItem, DespatchSOPVM);
                await PushAsync(ItemView);
            }
            else
            {
                // The first callback runs when the pick is confirmed and posts it to the server
                // against this order. The second runs when the page closes and only acts if a pick
                // was posted.
                var oView = new PickItem(oPickListItem, async item =>
                {
                    result = await DataService.WABPick_PickItem(item, PickListItem.PickTypeEnum.Normal, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID);
                    // The coordinator updates the shared pick list and reports whether it
                    // refreshed bins. If it did not, the result asks for a forced refresh, except
                    // on wave picks, where that request is cancelled.
                    var binRefresh = await PickCoordinator.HandleItemPick(DespatchSOPVM.PickListItems, item, result.BinItem);
                    result.ForceRefresh = !binRefresh;
                    DespatchSOPVM.RequiresRefresh = true;
                    DespatchSOPVM.SomethingProcessed = true;
                    if (DespatchSOPVM.IsWavePick)
                    {
                        if (result.ForceRefresh)
                        {
                            result.ForceRefresh = false;
                        }
                    }

                }, async () =>
                {
                    // result stays null if the page closed without a confirmed pick, so nothing is
                    // counted or reloaded.
                    if (result != null)
                    {
                        // An empty Picked tab count is treated as "0" so the increment below can
                        // parse it; each posted pick adds one.
                        DespatchSOPVM.PickedVM.ListItemsCount = string.IsNullOrEmpty(DespatchSOPVM.PickedVM.ListItemsCount) ? "0" : DespatchSOPVM.PickedVM.ListItemsCount;
                        if (int.TryParse(DespatchSOPVM.PickedVM.ListItemsCount, out int ListItemsCount))
                        {
                            DespatchSOPVM.PickedVM.ListItemsCount = (++ListItemsCount).ToString();
                        }

                        await DespatchSOPVM.UpdateLists(result);
                    }

                }, false, prepopulateQuantity: prepopulateQuantity, canEditQuantity: true, BeforeConfirm: async (PickListItem item) =>
                {

                    bool canContinue = true;

                    // Wave picks not yet placed in a package must be assigned to the totes of the
                    // wave orders they serve, unless the order is a tilted pick.
                    if (String.IsNullOrEmpty(item.PackageNumber) && DespatchSOPVM.IsWavePick && !DespatchSOPVM.SOPOrderReturn.TiltedPdPick)
                    {

                        var oOrderLines = new List<Tuple<long, decimal>>();

                        // A line tied to one order contributes a single order line. A grouped line
                        // contributes one entry per child, each with its own requested quantity.
                        if (item.SOPOrderReturnID > 0)
                        {
                            oOrderLines.Add(new Tuple<long, decimal>(item.SOPOrderReturnID, item.QuantityRequested));
                        }
                        else
                        {
                            oOrderLines = item.ChildPickListItems.Select(s => new Tuple<long, decimal>(s.SOPOrderReturnID, s.QuantityRequested)).ToList();
                        }

                        // QuantityPicked is the running total that QuantityToPick reduces as each
                        // joined row is projected, so orders earlier in the join get their full
                        // quantity first.
                        decimal QuantityPicked = item.QuantitySelected;
                        // Only wave orders that already have box numbers take part. For example,
                        // with 7 picked across orders requesting 4 and 6, the totes receive 4 and
                        // 3.
                        var oCurrentTotes = DespatchSOPVM.WaveInfoVM.SOPOrderReturns.Join(oOrderLines,
                                SOP => SOP.SOPOrderReturnID,
                                kvp => kvp.Item1,
                                (SOP, kvp) => new { SOP, kvp }).Where(a => !string.IsNullOrEmpty(a.SOP.BoxNumbersFormatted)).Select(a => new ToteToSalesOrder
                                {
                                    SOPOrderReturnID = a.SOP.SOPOrderReturnID,
                                    DocumentNo = a.SOP.DocumentNo,
                                    BoxNumbersFormatted = a.SOP.BoxNumbersFormatted,
                                    QuantityRequested = QuantityToPick(a.kvp.Item2, ref QuantityPicked)
                                }).ToList();

                        // Orders left with nothing after the split are dropped, so the tote
                        // question lists only totes that receive stock.
                        oCurrentTotes = oCurrentTotes.Where(w => w.QuantityRequested > decimal.Zero).ToList();

                        if (oCurrentTotes.Count > 0)
                        {
                            // The package number is each order's formatted box numbers, and the
                            // container type is set to tote for the line or for every child line.
                            if (item.SOPOrderReturnID > 0)
                            {
                                item.PackageNumber = oCurrentTotes.Where(w => w.SOPOrderReturnID == item.SOPOrderReturnID).Select(s => s.BoxNumbersFormatted).FirstOrDefault();
                                
                                item.ShippingContainerType = ShippingContainerType.Tote;


                            }
                            else
                            {
                                foreach (var childItem in item.ChildPickListItems)
                                {
                                    childItem.PackageNumber = oCurrentTotes.Where(w => w.SOPOrderReturnID == childItem.SOPOrderReturnID).Select(s => s.BoxNumbersFormatted).FirstOrDefault();
                                    childItem.ShippingContainerType = ShippingContainerType.Tote;
                                }
                            }


                            // The confirm step waits until the tote question page calls back; a
                            // null answer means the user backed out, which returns false and stops
                            // the pick.
                            var tcs = new TaskCompletionSource<bool>();
                            SOPQuantityInWhichTotes oTotesToAsk = new SOPQuantityInWhichTotes(oCurrentTotes, async (oToteToSalesOrders) =>
                            {
                                tcs.TrySetResult(oToteToSalesOrders != null);
                            }, ShippingContainerType.Tote);
                            await PushAsync(oTotesToAsk);
                            canContinue = await tcs.Task;

                        }

                    }
                    return canContinue;

                });

                // The pick page gets the order's shared box list and the current box as its
                // starting choice.
                oView.ViewModel.AvailableBoxes = DespatchSOPVM.Boxes;
                oView.ViewModel.CurrentBox = CurrentBox;
                ItemView = oView;

                await PushAsync(ItemView);
            }
        }

        /// <summary>
        /// Runs the label printing command of the parent's order info view model so labels can be
        /// printed from this tab.
        /// </summary>
        public ICommand ActionPrintSOPLabels => new Xamarin.Forms.Command(() =>
        {
            try
            {
                DespatchSOPVM.SOPInfoVM.ActionPrintSOPLabels.Execute(null);
            }
            catch (Exception e)
            {

                Container.Resolve<IErrorHandler>().HandleError(e);
            }
        });



    }



}
