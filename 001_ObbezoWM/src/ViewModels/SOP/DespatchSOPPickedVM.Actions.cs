using Autofac;
using FormsToolkit;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Courier;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.SOP;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.SOP
{
    public partial class DespatchSOPPickedVM : WHListVM<PickListItem>, IScanHandler
    {
        /// <summary>
        /// Any despatch line with a selected quantity above zero or at least one traceable item
        /// counts as unsaved work. An empty DespatchLines means nothing is unsaved.
        /// </summary>
        protected override bool HasUnsavedChanged => DespatchLines.Where(c => c.QuantitySelected > 0 || c.TraceableItems.Count > 0).Count() > 0;

        /// <summary>
        /// Handles a scan on the picked list. The scan's Field1ID is looked up as a local
        /// OrderItem, and the matching despatch line is found by ForeignID equal to that
        /// OrderItemID. A null barcode shows an error and stops without touching any line.
        /// </summary>
        public async Task HandleScan(Barcode barcode)
        {
#if OTHER_VERSION // built on OrderItem, SOPStatus, BinScan and others that exist nowhere (README); .DespatchScan holds this version's handler
            await LoadAction(async () =>
            {
                if (barcode == null)
                {
                    FormsToolkit.MessagingService.Current.SendMessage(MessageKeys.ShowErrorDialog, new DialogMessageArgs("Scan", $"Cannot read barcode. Please scan again. Note: This exception has been logged."));
                    return;
                }
                // When no OrderItem has this ObjectID, the barcode is reported as not part of
                // these items.
                var orderItem = LocalRepo.Query<OrderItem>(t => t.ObjectID == barcode.Field1ID).FirstOrDefault();
                if (orderItem != null)
                {
                    // Lines are matched on ForeignID, not on stock item. A scanned order item with
                    // no line in DespatchLines drops to the "already scanned" alert below.
                    var matchingItem = this.DespatchLines.FirstOrDefault(x => x.ForeignID == orderItem.OrderItemID);

                    if (matchingItem != null)
                    {
                        // With configurable warnings off, the scan is accepted straight away, with
                        // no stock item comparison and no BinScan warning check.
                        if (Settings.EnableConfigurableWarnings)
                        {
                            // The scanned code is resolved to its stored barcode records. The one
                            // whose StockItemID matches the first availability row for the current
                            // warehouse is used. barcodeToUse stays the scanned barcode if the code is unknown.
                            var itemBarcode = DataService.GetBarcodeByCode(barcode.ScanCode);
                            Barcode barcodeToUse = barcode;
                            if (itemBarcode != null)
                            {
                                // Where() returns a sequence, never null, so this check always
                                // passes. First() throws when the current warehouse has no
                                // availability row, and the outer LoadAction receives the
                                // exception.
                                var warehouseItem = this.DespatchSOPVM.warehouseAvailabilities.Where(x => x.WarehouseID == Settings.CurrentWarehouse.WarehouseID);
                                if (warehouseItem != null)
                                {
                                    barcodeToUse = itemBarcode.Where(x => x.StockItemID == warehouseItem.First().StockItem.StockItemID).First();
                                }
                            }
                            // The PickItem carries only the resolved barcode's ObjectID. Its
                            // BinName is left unset when passed to BinScan.
                            PickItem pickItem = new PickItem
                            {
                                Barcode = barcodeToUse.ObjectID
                            };

                            // BinScan returns the configured warnings for this bin, stock item and
                            // allocation on the sales picking screen. A non-empty result sends the
                            // scan through the blocking-confirmation path. Otherwise the plain
                            // yes/no path is used.
                            var scanWarnings = DataService.BinScan(matchingItem.BinName, matchingItem.StockItemID, matchingItem.AllocationID, (int)WarningScreenTypes.PickingSales, pickItem.BinName, pickItem.Barcode, 0);
                            
                            if (scanWarnings?.Count > 0)
                            {
                                var oScanRecord = barcodeToUse;
                                // When a warning exists but the resolved barcode's stock item
                                // matches the line, the scan is accepted with the matched flag
                                // true.
                                if (oScanRecord.StockItemID == matchingItem.StockItemID)
                                {
                                    matchingItem.IsScanned = true;
                                    await PostBinScanSuccess(matchingItem.BinName, matchingItem.StockItemID, (int)SOPStatus.POSTBK, true);
                                }
                                else if (oScanRecord.ObjectID != matchingItem.StockItemID)
                                {
                                    // This is a blocking confirmation. Only an explicit true
                                    // accepts the mismatched item; false or null leaves the line
                                    // unscanned. On acceptance the PickItem is resubmitted and the
                                    // scan is posted with the matched flag false.
                                    bool? result = await ConfigurableErrorMessage.RequestBlockingConfigurationConfirmation("Incorrect stock item. Do you want to continue and allow to allocate this anyway?",
                                        pickItem);

                                    if (result == true)
                                    {
                                        matchingItem.IsScanned = true;
                                        DataService.ConfigurableFeatureReSubmitTriggered(pickItem);
                                        await PostBinScanSuccess(matchingItem.BinName, matchingItem.StockItemID, (int)SOPStatus.POSTBK, false);
                                    }
                                }
                                else
                                {
                                    RequestAlert("Invalid Stock Scanned", $"You have scanned an invalid barcode, please print a new barcode and use this for this stock item.", "ok", WMSoundPlayer.Sounds.Warning);
                                }
                            }
                            else
                            {
                                // This branch compares the resolved barcodeToUse's StockItemID with
                                // the line's StockItemID.
                                if(barcodeToUse.StockItemID == matchingItem.StockItemID)
                                {
                                    matchingItem.IsScanned = true;
                                    await PostBinScanSuccess(matchingItem.BinName, matchingItem.StockItemID, (int)SOPStatus.POSTBK, true);
                                }
                                else if (barcodeToUse.StockItemID != matchingItem.StockItemID)
                                {
                                    // The mismatch is only a warning. Answering Yes still marks
                                    // the line scanned and posts it with the matched flag false.
                                    bool response = await RequestYesNo("Invalid Stock Scanned", "This barcode does not match the stock that is in this pick position. Do you still want to use this barcode", "Yes", "No", WMSoundPlayer.Sounds.Warning);

                                    if (response)
                                    {
                                        matchingItem.IsScanned = true;
                                        await PostBinScanSuccess(matchingItem.BinName, matchingItem.StockItemID, (int)SOPStatus.POSTBK, false);
                                    }
                                }
                                else
                                {
                                    RequestAlert("Invalid Stock Scanned", $"You have scanned an invalid barcode, please print a new barcode and use this for this stock item.", "ok", WMSoundPlayer.Sounds.Warning);
                                }
                            }
                        }
                        else
                        {
                            matchingItem.IsScanned = true;
                            await PostBinScanSuccess(matchingItem.BinName, matchingItem.StockItemID, (int)SOPStatus.POSTBK, true);
                        }

                        // The label confirmation is replayed with the line's current selected
                        // quantity. This keeps label state aligned with the scan before the
                        // selection-changed notification runs.
                        if (matchingItem.HasLabels)
                            matchingItem.OnConfirmLabel(new WPListItem() { QuantitySelected = matchingItem.QuantitySelected });

                        // Raised after every matched scan, even if the user declined a mismatch,
                        // so the totals and UI for that line refresh.
                        matchingItem.OnQuantitySelectionChanged();
                    }
                    else
                    {
                        // If an item is scanned more than once, handle the scan error.

                        RequestAlert(Title = SOPType.ToString("G"), $"Item {barcode.ScanCode} is on {BinName} but it has already been scanned in, please go to picked tab to edit.");
                    }
                }
                else
                {
                    // Title is assigned as a side effect inside the argument list, so the page
                    // title changes to the SOP type on this alert.
                    RequestAlert(Title = SOPType.ToString("G"), $"Barcode {barcode.ScanCode} is not part of these items.");
                }
            }, ListItems.Any() ? "Updating" : "Loading"); // Condition determines if loading/updating text appears.   
#else
            await HandleDespatchScan(barcode);
#endif

        }

        /// <summary>
        /// Each read returns a new command. Hiding asks for a reason first, and CANCEL leaves the
        /// item untouched.
        /// </summary>
        public ICommand HideItemCommand
        {
            get
            {
                return new Command(async item =>
                {
                    MessagingService.Current.SendMessage("DisplayBlockingQuestion",
                        new MessagingServiceChoice()
                        {
                            Items = new string[] { "Damaged Stock", "Insufficient Stock", "Other" },
                            Title = "Select Reason",
                            Cancel = CANCEL,
                            OnCompleted = async (result) =>
                            {
                                if (result != CANCEL)
                                {
                                    var pickItem = (PickListItem)item;
                                    // The line is flagged hidden and the list reloaded before its
                                    // ForeignID is recorded. A bin scan failure is then posted
                                    // with the sales order number and chosen reason, for example
                                    // "Sales order SO1, Damaged Stock".
                                    pickItem.Hide = true;
                                    await LoadData(false);

                                    HideForeignIDs.Add(pickItem.ForeignID);

                                    var bil = $"{$"Sales order {DespatchSOPVM.SOPOrderReturn.DocumentNo}"}, {result}";
                                    await DataService.PostBinScanFailure(pickItem.BinName, bil, "Bin", pickItem.StockItemID);
                                }
                            }
                        });
                });
            }
        }

        /// <summary>
        /// The parent order view is reloaded first, so the base refresh rebuilds this list from
        /// current order data.
        /// </summary>
        protected async override Task BeforeRefresh()
        {
            await DespatchSOPVM.LoadData(false);
            await base.BeforeRefresh();
        }

        /// <summary>
        /// Builds the wave action list from the current settings. NoOverlapCommand keeps a second
        /// tap from running while the first is still active.
        /// </summary>
        public ICommand ActionCompleteWavePick
        {
            get
            {
                return new NoOverlapCommand(new Command(() =>
                {
                    try
                    {
                        // The "PickingSplitQuantityInUse" preference decides between finishing the
                        // pick or pack and leaving it open, or completing the whole wave.
                        var partial = Preferences.Get("PickingSplitQuantityInUse", false);

                        List<string> actions = new List<string>();

                        if (AllowDespatchSalesOrderWave)
                        {
                            actions.Add("Despatch Wave");
                        }

                        if (DespatchSOPVM.AllowPacking &&
                           DespatchSOPVM.EnablePacking &&
                           DespatchSOPVM.IsWavePack)
                        {
                            actions.Add(PACK_SELECTED);
                        }

                        if (partial)
                        {
                            if (DespatchSOPVM.IsWavePack == false)
                            {
                                actions.Add("Wave Pick Finished");
                            }
                            else
                            {
                                actions.Add("Wave Pack Complete");
                            }
                        }
                        else
                        {
                            actions.Add("Complete Wave");
                        }

                        if (DespatchSOPVM.IsShowCourierOptionAtDespatch)
                        {
                            actions.Add(CHANGE_COURIER);
                        }

                        MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice()
                        {
                            Items = actions.ToArray(),
                            Title = "Actions",
                            Cancel = CANCEL,
                            OnCompleted = async (result) =>
                            {
                                // Results are checked against the built list, so CANCEL or any
                                // label not offered does nothing.
                                if (actions.Contains(result))
                                {
                                    switch (result)
                                    {
                                        case PACK_SELECTED:
                                            await OnPackAll();
                                            break;
                                        case "Wave Pick Finished":
                                        case "Wave Pack Complete":
                                            // Finishing a split pick or pack releases the group
                                            // picking lock by document number. It then clears the
                                            // user lock, leaves the page and tells the sales order
                                            // list to refresh.
                                            try
                                            {
                                                await DataService.ReleaseGroupPickingLock(DespatchSOPVM.SOPOrderReturn.DocumentNo);
                                                await DataService.ClearUserLock();
                                                await PopAsync();
                                                MessagingCenter.Send(new object(), MessageKeys.SalesOrdersListRefresh);
                                            }
                                            catch (Exception ex)
                                            {
                                                ErrorHandler.HandleError(ex, "", false);
                                            }
                                            break;
                                        case "Despatch Wave":
                                            await DespatchWave();
                                            break;
                                        case "Complete Wave":

                                            // Completing the wave uses its own try/catch inside
                                            // LoadAction. A failure is reported through the
                                            // container's error handler, and the page stays open
                                            // with the lock still held.
                                            await LoadAction(async () =>
                                           {
                                               try
                                               {
                                                   await DataService.CompleteWave(DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID);
                                                   await DataService.ClearUserLock();
                                                   await PopAsync();
                                                   MessagingCenter.Send(new object(), MessageKeys.SalesOrdersListRefresh);
                                               }
                                               catch (Exception ex)
                                               {
                                                   AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                                               }
                                           }, "Completing Wave");
                                            break;
                                        case CHANGE_COURIER:
                                            await ChangeDeliveryService();
                                            break;
                                    }
                                }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.HandleError(ex);
                    }
                }));
            }
        }

        public async Task DespatchWave()
        {
            try
            {
                // Everything is despatched only when every pick list item is in DespatchLines. Any
                // line missing from this list makes it a partial despatch.
                var despatchAll = DespatchLines.Count() == DespatchSOPVM.PickListItems.Count();

                // The courier is reset from the order every time, so an earlier choice in
                // SelectedCourier is not carried into the despatch page.
                SelectedCourier = DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc;

                await PushAsync(new SOPsToDespatch(DespatchLines, DespatchSOPVM.WaveInfoVM.ObbezoWABWaveID, despatchAll, SelectedCourier, false));
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Each action is offered only when the order settings allow it. "Put items back" is always
        /// offered.
        /// </summary>
        public ICommand ActionPickedItems
        {
            get
            {
                return new NoOverlapCommand(new Command(async () =>
                {
                    List<string> actions = new List<string>();

                    if (DespatchSOPVM.HasSOPLabels && CanPrintLabels)
                    {
                        actions.Add(PRINT_LABELS);
                    }

                    if (DespatchSOPVM.AllowConfirmationSkip && CanPrintAllLabels)
                    {
                        actions.Add(PRINT_ALL_LABELS);
                    }

                    // Move-to is offered only when packing, or van packing for van packers, is off
                    // and bin locations are hidden.
                    if (EnableMoveToButtonOnSOPDespatch)
                    {
                        if (DespatchSOPVM.IsVanPacker)
                        {
                            if (DespatchSOPVM.EnableVanPacking == false && IsBinLocationsVisible == false)
                            {
                                actions.Add(MOVE_TO);
                            }
                        }
                        else
                        {
                            if (DespatchSOPVM.EnablePacking == false && IsBinLocationsVisible == false)
                            {
                                actions.Add(MOVE_TO);
                            }
                        }
                    }

                    if (AllowPrintPackingList)
                    {
                        actions.Add(PACKING_LIST);
                    }

                    if (DespatchSOPVM.AllowPacking && DespatchSOPVM.EnablePacking)
                    {
                        actions.Add(PACK_SELECTED);
                    }

                    if (DespatchSOPVM.AllowDespatching && DespatchSOPVM.EnablePacking == false)
                    {
                        actions.Add(DESPATCH_SELECTED);
                    }

                    if (DespatchSOPVM.AllowDespatching && DespatchSOPVM.AllowConfirmationSkip)
                    {
                        actions.Add(DESPATCH_ALL);
                    }

                    actions.Add(PUT_ITEMS_BACK);

                    // Moving to the next van pack order is offered only once both the to-pick and
                    // picked lists are empty.
                    if (DespatchSOPVM.IsVanPacker && DespatchSOPVM.ToPickVM.IsListEmpty && DespatchSOPVM.PickedVM.IsListEmpty)
                    {
                        actions.Add(VANPACK_NEXTORDER);
                    }

                    // The courier can only be changed when the order already has a delivery
                    // service description.
                    if (!String.IsNullOrWhiteSpace(DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc))
                    {
                        actions.Add(CHANGE_COURIER);
                    }

                    MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice()
                    {
                        Items = actions.ToArray(),
                        Title = "Actions",
                        Cancel = CANCEL,
                        OnCompleted = async (result) =>
                        {
                            if (actions.Contains(result))
                            {
                                switch (result)
                                {
                                    case DESPATCH_SELECTED:
                                        await OnConfirm(false);
                                        break;
                                    case DESPATCH_ALL:
                                        await OnConfirm(true);
                                        break;
                                    case PACK_SELECTED:
                                        await OnPackAll();
                                        break;
                                    case MOVE_TO:
                                        await DespatchSOPVM.OnMoveTo(ListItems);
                                        break;
                                    case PACKING_LIST:
                                        await OnPrintPackingList();
                                        break;
                                    case PRINT_LABELS:
                                        await OnPrintLabels();
                                        break;
                                    case PRINT_ALL_LABELS:
                                        await OnPrintAllLabels();
                                        break;
                                    case PUT_ITEMS_BACK:
                                        await PutBackItems();
                                        break;
                                    case VANPACK_NEXTORDER:
                                        await VanPack_NextOrder();
                                        break;
                                    case CHANGE_COURIER:
                                        await ChangeDeliveryService();
                                        break;
                                }
                            }
                        }
                    });
                }));
            }
        }

        public ICommand MoveToBinSelectedCommand { get { return new Command<string>(async (binName) =>
        {
            try
            {
                if (EnableMoveToButtonOnSOPDespatch)
                {
                    var page = new MoveToSummary(new ObservableCollection<PickListItem>(ListItems.Where(w => w.BinName == binName)), binName, async (pickResult) =>
                    {
                        await DespatchSOPVM.UpdateLists(pickResult);
                    });
                    await PushAsync(page);
                }
            } catch(Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }); } }

        /// <summary>
        /// Lets the user pick a courier from the local list, with "No Courier" added at the end.
        /// Nothing is shown when no couriers are stored. Choosing CANCEL clears the order's courier
        /// description to an empty string rather than leaving it unchanged.
        /// </summary>
        async Task ChangeDeliveryService()
        {
            var couriers = (await LocalRepo.QueryList<Courier>()).Select(s => s).ToList();
            var courierDescriptions = couriers.Select(s => s.Description).ToList();
            if (couriers.Count > 0)
            {
                courierDescriptions.Add("No Courier");
                var tcs = new TaskCompletionSource<bool>();
                MessagingService.Current.SendMessage("DisplayBlockingQuestion",
                    new MessagingServiceChoice()
                    {
                        Title = "Select Courier",
                        Cancel = CANCEL,
                        Items = courierDescriptions.ToArray(),
                        OnCompleted = async (result) =>
                        {
                            if (result != CANCEL)
                            {
                                DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc = SelectedCourier = result;
                                tcs.TrySetResult(true);
                            }
                            else
                            {
                                DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc = SelectedCourier = "";
                                tcs.TrySetResult(false);
                            }
                        }
                    });

                // Waits until the user answers, so callers see the updated courier once this
                // returns.
                await tcs.Task;
            }
        }

        /// <summary>
        /// Lines with no bin name are treated as free text items and put back through a separate
        /// call after a yes/no confirmation. Binned lines are grouped by bin name.
        /// </summary>
        async Task PutBackItems()
        {
            try
            {
                var byBin = ListItems.GroupBy(c => c.BinItem?.Name ?? "");
                var itemBinGroups = byBin.Where(c => !String.IsNullOrEmpty(c.Key));
                var freeTextItems = byBin.FirstOrDefault(c => String.IsNullOrEmpty(c.Key));
                if (freeTextItems != null && await RequestYesNo("Confirm", "Do you want to put back your free text items?"))
                {
                    await LoadAction(async () =>
                    {
                        await DataService.UnPickFreeTextItems(freeTextItems.ToList());
                    }, "Putting back Free Text Items");
                    await DespatchSOPVM.LoadData(true);
                }
                // A single bin goes straight to the grouped transfer page. With several bins, the
                // user picks one bin per run of this action.
                if (itemBinGroups.Count() == 1)
                {
                    foreach (var thisItemBinGroup in itemBinGroups.First().Cast<BinItemSelection>().ToList())
                    {
                        // The whole requested quantity is put back. For traceable stock, the
                        // traceable items are reloaded for this allocation and the full quantity
                        // is set on the first one.
                        thisItemBinGroup.QuantitySelected = thisItemBinGroup.QuantityRequested;
                        if (thisItemBinGroup.StockItem.IsTraceable)
                        {
                            var allocationIDs = new List<long>();
                            allocationIDs.Add(thisItemBinGroup.AllocationID);
                            var items = await DataService.GetTraceableItems(thisItemBinGroup.BinName, thisItemBinGroup.StockItemID, allocationIDs);
                            thisItemBinGroup.TraceableItems = new ObservableCollection<TraceableItem>(items);
                            thisItemBinGroup.TraceableItems[0].QuantitySelected = thisItemBinGroup.QuantitySelected;
                        }
                    }
                    var view = new TransferStockGrouped(itemBinGroups.First().Key, itemBinGroups.First().Cast<PickListItem>().Cast<BinItemSelection>().ToList(), "Put Back");
                    view.ViewModel.EnquiryMode = StockListReason.PutAway;
                    // The order is reloaded when the transfer page closes, so quantities put back
                    // there show on return.
                    view.Disappearing += async (s, e) => await DespatchSOPVM.LoadData(true);
                    await PushAsync(view);
                }
                else if (itemBinGroups.Count() > 1)
                {
                    MessagingService.Current.SendMessage("DisplayBlockingQuestion",
                        new MessagingServiceChoice()
                        {
                            Title = "Action",
                            Cancel = CANCEL,
                            Items = itemBinGroups.Select(c => c.Key).ToArray(),
                            OnCompleted = async (result) =>
                            {
                                if (result != CANCEL)
                                {
                                    var allItems = ListItems.Where(w => (w.BinItem?.Name ?? "") == result);
                                    var view = new TransferStockGrouped(result, allItems.Cast<BinItemSelection>().ToList(), "Put Back");
                                    view.ViewModel.EnquiryMode = StockListReason.PutAway;
                                    view.Disappearing += async (s, e) => await DespatchSOPVM.LoadData(true);
                                    await PushAsync(view);
                                }
                            }
                        });
                }
                // This reload runs straight after the transfer page is pushed, not after it
                // closes. The Disappearing handler covers the later reload.
                await DespatchSOPVM.LoadData(true);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Only lines marked for printing that have at least one label are sent. When none qualify,
        /// an alert is shown instead of the print page.
        /// </summary>
        async Task OnPrintAllLabels()
        {
            try
            {
                var labelsRequired = ListItems.Where(c => c.PrintLabels && c.Labels.Count > 0);

                if (labelsRequired.Count() == 0)
                {
                    RequestAlert(PRINT_LABELS, "No items require labels.", "OK", WMSoundPlayer.Sounds.Attention);
                }
                else
                {
                    var DefaultUserLabelPrinter = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "DefaultUserLabelPrinter");

                    // Quantity is the count of distinct identification numbers for single-label
                    // lines. Otherwise it is the unprinted quantity rounded down, for example 5.5
                    // selected with 2 printed gives 3.
                    var req = labelsRequired.Select(c => new PrintLabelRequest
                    {
                        Description = c.Code,
                        Detail = c.Description,
                        IsTraceable = c.IsTraceable,
                        TraceableType = c.StockItem?.TraceableType ?? 0,
                        ForeignID = c.ForeignID,
                        Quantity = c.SingleLabel == true ? c.TraceableItems.GroupBy(g => g.IdentificationNo).Count() : (int)System.Math.Floor(c.QuantitySelected - c.PrintedLabelQuantity),
                        QuantityMultiple = (int)System.Math.Floor(c.QuantitySelected - c.PrintedLabelQuantity),
                        StockItemCode = c.StockItem?.ItemCode ?? "",
                        CustomerID = DespatchSOPVM.SOPOrderReturn.CustomerID,
                        WarehouseID = Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID,
                        Labels = c.Labels,
                        Serials = c.TraceableItems.Select(d => new PrintLabelRequest.LabelTraceInfo
                        {
                            IdentificationNo = d.IdentificationNo,
                            Quantity = d.QuantitySelected,
                            TraceableType = d.TraceableTypeEnum
                        }).ToList(),
                        IsLabelRequiredPerBatch = c.StockItem?.IsLabelRequiredPerBatch == true,
                        OverrideLabel = c.Labels.First(),
                        PrinterName = DefaultUserLabelPrinter?.Value,
                        Source = PrintLabelRequest.SourceType.Orders,
                    }).ToList();

                    await PushAsync(new ConfirmLabelPrinting(req, () =>
                    {

                        // After confirmation, every line, not only those printed, is marked with
                        // its requested quantity rounded up as printed. For example, 2.5 becomes
                        // 3.
                        foreach (var item in ListItems)
                        {
                            item.PrintedLabelQuantity = (int)System.Math.Ceiling(item.QuantityRequested);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }
    }
}
