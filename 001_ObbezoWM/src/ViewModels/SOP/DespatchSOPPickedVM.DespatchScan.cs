/*
 * Handles one scanned barcode for the despatch screen's list of picked lines, in one of two modes
 * chosen by DespatchSOPVM.EnablePacking. In packing mode, an item barcode packs its matching line.
 * A container barcode selects or registers a box in DespatchSOPVM.Boxes, sets CurrentBox and packs
 * one line with the container's whole quantity. Outside packing, item, serial or batch, and
 * container barcodes raise the selected quantities of matching ListItems lines, with serials
 * checked against ExpectedSerials. Container contents come from
 * DataService.GetShippingContainerDetails, and every rejected scan is thrown and lands in the
 * single catch at the end.
 */
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using MessagingServiceAskInput = Obbezo.WM.Models.Classes.Messaging.MessagingServiceAskInput;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static Obbezo.WM.Classses.WMSoundPlayer;
using Autofac;

namespace Obbezo.WM.ViewModels.SOP
{
    public partial class DespatchSOPPickedVM : WHListVM<PickListItem>, IScanHandler
    {
        private async Task HandleDespatchScan(Barcode barcode)
        {
            try
            {
                // Reused by every branch; each case assigns it before use, and the container
                // branches null it again once they finish.
                PickListItem selectedItem = null;

                if (DespatchSOPVM.EnablePacking)
                {
                    switch (barcode.Type)
                    {
                        case BarcodeType.StockItem:
                        case BarcodeType.Complex:
                        case BarcodeType.ManufacturesItem:
                            // First tries the stock item ID carried by the barcode, then falls
                            // back to the item code printed in it, but only when that code is
                            // non-empty.
                            selectedItem = ListItems.FirstOrDefault(c => c.StockItem.StockItemID == barcode.ForeignID);
                            if (selectedItem == null && !string.IsNullOrEmpty(barcode.BarCodeStockCode))
                                selectedItem = ListItems.FirstOrDefault(c => c.StockItem.ItemCode == barcode.BarCodeStockCode);

                            if (selectedItem == null)
                                throw new DontLogWithAppCenterException($"Stock Item with barcode {barcode.Value} is not on the list for packing.");

                            // The scanned value is stored on the line before packing, so PackItem
                            // sees which barcode caused it.
                            selectedItem.BarcodeScanned = barcode.Value;

                            // PackItem runs before the over-scan check below, so an item is packed
                            // even when the alert then stops the quantity from being raised.
                            await PackItem(selectedItem, true);

                            // A line whose increase command cannot run takes no more scans; the
                            // break skips the stock quantity record and the increase.
                            if (!selectedItem.IncreaseQuantityCommand.CanExecute(null))
                            {
                                RequestAlert("Not Required", $"Too many items have been scanned, please check the quantity.", "OK", Sounds.Attention);
                                break;
                            }

                            // Either the pick screen setting or the item's own flag turns this on,
                            // but the barcode quantity is replaced only for a traceable line whose
                            // barcode carries a batch or serial number. For example, with 5
                            // requested, one batch scan records 5 instead of the barcode's own
                            // quantity.
                            if (DespatchSOPVM.ToPickVM.AutoSetPickQuantityToRequiredQuantity || (selectedItem.StockItem?.AutoSetPickQuantityToReqQty ?? false))
                            {
                                if (selectedItem.IsTraceable && !string.IsNullOrEmpty(barcode.BarCodeBatchSerialNumber))
                                    barcode.BarCodeQuantity = selectedItem.QuantityRequested;
                            }

                            // The quantity record is written before the increase command runs, and
                            // both get the same, possibly adjusted, barcode.
                            await selectedItem.AddComplexTraceableToStockQuantityRecord(barcode, false);
                            selectedItem.IncreaseQuantityCommand.Execute(barcode);
                            break;

                        case BarcodeType.TraceableItem:
                        // In packing mode, serial and batch barcodes are accepted but change
                        // nothing.
                        case BarcodeType.Batch:
                            break;

                        case BarcodeType.Location:
                            throw new DontLogWithAppCenterException("Please scan a serial or item barcode.");

                        case BarcodeType.Pallet:
                        case BarcodeType.Package:
                        case BarcodeType.Box:
                        case BarcodeType.Vehicle:
                        case BarcodeType.Container:
                            // The container type is the barcode type cast across, minus the
                            // numeric value of BarcodeType.Bag, so the two enums' container
                            // members must line up at the same offsets.
                            var itemsOnContainer = await DataService.GetShippingContainerDetails(barcode.DisplayName, (ShippingContainerType)barcode.Type - (int)BarcodeType.Bag);

                            // An empty container ends the scan silently, with no alert and no
                            // change to the current box.
                            if (itemsOnContainer.Count > 0)
                            {
                                ShippingContainer overridePackage = null;
                                // A box already known to the despatch is reused only when boxes
                                // are added at packing. If a box is already current, the scanned
                                // one is kept only as the target for this one pack, and CurrentBox
                                // stays unchanged.
                                if (DespatchSOPVM.Boxes.Select(s => s.Number).Contains(barcode.DisplayName) && DespatchSOPVM.AddBoxAtPacking)
                                {
                                    if (CurrentBox != null)
                                    {
                                        overridePackage = DespatchSOPVM.Boxes.Where(c => c.Number == barcode.DisplayName).FirstOrDefault();
                                    }
                                    else
                                    {
                                        CurrentBox = DespatchSOPVM.Boxes.Where(c => c.Number == barcode.DisplayName).FirstOrDefault();
                                        // The property name is raised by hand because
                                        // CurrentBoxVisible depends on CurrentBox.
                                        OnPropertyChanged("CurrentBoxVisible");
                                    }
                                }
                                else
                                {
                                    // Otherwise a box is built from the first content row, added
                                    // to Boxes only if no box has the same number, and made
                                    // current.
                                    var oBox = new ShippingContainer();
                                    oBox.Number = itemsOnContainer.First().PackageNumber;
                                    oBox.ShippingContainerID = itemsOnContainer.First().PackageID;
                                    oBox.ShippingContainerType = itemsOnContainer.First().ShippingContainerType;
                                    oBox.CurrentBinName = itemsOnContainer.First().BinName;

                                    if (!DespatchSOPVM.Boxes.Any(a => a.Number == oBox.Number))
                                    {
                                        DespatchSOPVM.Boxes.Add(oBox);
                                    }

                                    CurrentBox = oBox;
                                }

                                // The box selection above has already happened by this point, so a
                                // container holding more than one distinct stock item still
                                // changes CurrentBox before it is rejected.
                                if (itemsOnContainer.GroupBy(g => g.StockItemID).Count() > 1)
                                {
                                    RequestAlert("Invalid", $"{Enum.GetName(typeof(BarcodeType), barcode.Type)} '{barcode.DisplayName}' has multiple items and therefore cannot be fully picked.", "OK", Sounds.Error);
                                    break;
                                }

                                // These are the lines whose stock item appears anywhere on the
                                // container; after the check above, there is exactly one such
                                // stock item.
                                var clOnContainerPickList = ListItems.Where(i => itemsOnContainer.Select(s => s.StockItem.StockItemID).Contains(i.StockItem.StockItemID)).ToList();
                                if (clOnContainerPickList.Count == 0)
                                {
                                    RequestAlert("Not Required.", "This item is not required.", "OK", Sounds.Warning);
                                }
                                else
                                {
                                    MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", $"{Enum.GetName(typeof(BarcodeType), barcode.Type)} {barcode.DisplayName} selected", 3));

                                    PlaySound(Sounds.Success);
                                    selectedItem = null;
                                    // The first line still short of its requested quantity is
                                    // preferred, and the first matching line is the fallback when
                                    // every matching line is already fulfilled.
                                    var notFulfilledPickListItems = clOnContainerPickList.Where(c => c.QuantityRequested > c.QuantitySelected);
                                    if (notFulfilledPickListItems.Count() > 0)
                                    {
                                        selectedItem = notFulfilledPickListItems.First();
                                    }
                                    else
                                    {
                                        selectedItem = clOnContainerPickList.First();
                                    }

                                    decimal qtyToBeSelected = default(decimal);
                                    // The container's total is the sum of QuantityRequested over
                                    // all its rows. For example, rows of 4 and 6 give 10, and this
                                    // replaces the line's selected quantity rather than adding to
                                    // it.
                                    qtyToBeSelected = itemsOnContainer.Sum(s => s.QuantityRequested);

                                    selectedItem.BarcodeScanned = barcode.Value;
                                    selectedItem.QuantitySelected = qtyToBeSelected;

                                    if (selectedItem.IsTraceable)
                                    {
                                        // Only the first content row's serials are added, with the
                                        // second argument true as in the outside-packing container
                                        // branch.
                                        foreach (var pSerial in itemsOnContainer.First().TraceableItems)
                                        {
                                            await selectedItem.TryAddSerial(pSerial, true);
                                        }
                                    }

                                    // The package ID is copied only when it is non-zero; the
                                    // earlier count check makes FirstOrDefault non-null here.
                                    if (itemsOnContainer.FirstOrDefault().PackageID != 0)
                                    {
                                        selectedItem.OriginalPackageID = itemsOnContainer.FirstOrDefault().PackageID;
                                    }

                                    // When the scanned box was already known and another box was
                                    // current, overridePackage sends the pack to the scanned box
                                    // instead; otherwise it is null.
                                    await PackItem(selectedItem, false, overridePackage);
                                    // Marks the item so its tap handler treats it as already
                                    // scanned.
                                    selectedItem.StockItem.ItemCanTapHandler.AlreadyScanned = true;
                                    selectedItem = null;
                                }
                            }
                            break;

                        default:
                            throw new DontLogWithAppCenterException("Barcode not recognised");
                    }
                }
                else
                {
                    switch (barcode.Type)
                    {
                        case BarcodeType.Location:
                            throw new DontLogWithAppCenterException("Please scan a serial or item barcode.");

                        case BarcodeType.StockItem:
                        case BarcodeType.Complex:
                        case BarcodeType.ManufacturesItem:
                            // Outside packing, item barcodes are matched to a line by their stock
                            // item.
                            selectedItem = ListItems.FirstOrDefault(c => c.StockItem.StockItemID == barcode.ForeignID);
                            if (selectedItem == null)
                                selectedItem = ListItems.FirstOrDefault(c => c.StockItem.StockItemID == barcode.ForeignID);

                            if (selectedItem == null)
                                throw new DontLogWithAppCenterException($"Stock Item with barcode {barcode.Value} is not on the list for despatch.");

                            // When no more can be added, only an alert is shown, but the line is
                            // still selected below.
                            if (!selectedItem.IncreaseQuantityCommand.CanExecute(null))
                            {
                                RequestAlert("Not Required", $"Too many items have been scanned, please check the quantity.", "OK", Sounds.Attention);
                            }
                            else
                            {
                                // A fractional requested quantity with a barcode quantity of 1
                                // prompts for a quantity. For example, 2.5 % 1 is 0.5, so the
                                // prompt appears, while 3 % 1 is 0, so it does not.
                                if (selectedItem.QuantityRequested % 1 > 0 && barcode.BarCodeQuantity == 1)
                                {
                                    // The prompt reports back through OnCompleted, so the task
                                    // source lets this method await the user's answer before
                                    // recording the quantity.
                                    var taskCompletionSource = new TaskCompletionSource<bool>();

                                    MessagingService.Current.SendMessage("DisplayAskInput", new MessagingServiceAskInput()
                                    {
                                        Title = selectedItem.Code,
                                        Question = "Enter Quantity",
                                        InputType = Keyboard.Numeric,
                                        CurrentValue = $"Current - {selectedItem.QuantitySelected.ToString()}",
                                        OnCompleted = (input) =>
                                        {
                                            // An empty answer leaves the barcode quantity at 1,
                                            // but the task is still completed so the await ends.
                                            if (!string.IsNullOrEmpty(input))
                                                barcode.BarCodeQuantity = Convert.ToDecimal(input);

                                            taskCompletionSource.SetResult(true);
                                        }
                                    });

                                    await taskCompletionSource.Task;
                                }

                                await selectedItem.AddComplexTraceableToStockQuantityRecord(barcode, false);
                                selectedItem.IncreaseQuantityCommand.Execute(barcode);
                            }
                            // Selected whether or not the quantity was raised, so the scanned line
                            // is shown either way.
                            SetSelectedItem(selectedItem);
                            break;
                        case BarcodeType.TraceableItem:
                        case BarcodeType.Batch:
                            // Two checks apply in turn: the serial must be among the expected
                            // serials, and it must also already belong to a line in ListItems.
                            // Each check throws its own message.
                            var matchExpectation = ExpectedSerials.Where(c => c.TraceableItems.Any(t => t.IdentificationNo == barcode.Value));
                            if (!matchExpectation.Any())
                                throw new DontLogWithAppCenterException($"No Picked Items found with serial {barcode.Value}.");

                            var pickedDespatches = ListItems.Where(c => c.TraceableItems.Select(d => d.IdentificationNo).Contains(barcode.Value));

                            if (!pickedDespatches.Any())
                                throw new DontLogWithAppCenterException($"No Picked Items found with serial {barcode.Value}");

                            // When several lines hold the serial, the first one wins.
                            selectedItem = pickedDespatches.First();

                            var currentSerial = selectedItem.TraceableItems.Where(c => c.IdentificationNo == barcode.Value);

                            if (currentSerial.Any())
                            {
                                // A serial-type number can be chosen only once, while a batch
                                // already present has its own quantity raised instead. A plain
                                // Exception still ends in the catch below.
                                if (selectedItem.StockItem?.TraceableType == TraceableType.Serial)
                                {
                                    throw new Exception($"Serial Number {barcode.Value} has already been selected for despatch.");
                                }

                                currentSerial.First().IncreaseQuantityCommand.Execute(barcode);

                                // The line's total rises only while its increase command allows
                                // it, but the serial's own quantity was already raised.
                                if (selectedItem.IncreaseQuantityCommand.CanExecute(null))
                                {
                                    selectedItem.IncreaseQuantityCommand.Execute(barcode);
                                }
                            }
                            else
                            {
                                // A new traceable entry starts at quantity 1 and uses the item's
                                // traceable type, or None when the stock item is null.
                                await selectedItem.TryAddSerial(new TraceableItem
                                {
                                    TraceableTypeEnum = selectedItem.StockItem?.TraceableType ?? TraceableType.None,
                                    IdentificationNo = barcode.Value,
                                    QuantitySelected = 1
                                }, false);
                                if (selectedItem.IncreaseQuantityCommand.CanExecute(null))
                                {
                                    selectedItem.IncreaseQuantityCommand.Execute(barcode);
                                }
                            }

                            break;

                        case BarcodeType.Pallet:
                        case BarcodeType.Package:
                        case BarcodeType.Box:
                        case BarcodeType.Vehicle:
                        case BarcodeType.Container:
                            var itemsOnPallet = await DataService.GetShippingContainerDetails(barcode.DisplayName, (ShippingContainerType)barcode.Type - (int)BarcodeType.Bag);
                            // A row counts against the container only if one of its serials is
                            // missing from every expected serial, so rows with no traceable items
                            // never block it.
                            var nonDespItems = itemsOnPallet.Where(c => c.TraceableItems.Any(t => !ExpectedSerials.Any(e => e.TraceableItems.Any(x => x.IdentificationNo == t.IdentificationNo))));

                            if (nonDespItems != null && nonDespItems.Count() > 0)
                            {
                                RequestAlert($"{barcode.Type}", $"Not all items on {barcode.Type} {barcode.DisplayName} are in the list for despatch.", "OK", Sounds.Warning);
                            }
                            else
                            {
                                // This query is deferred, so it is evaluated again by the loop and
                                // by Last below.
                                var pickListItems = ListItems.Where(c => itemsOnPallet.Select(b => b.StockItem.StockItemID).Contains(c.StockItem.StockItemID));

                                foreach (var oPickListItem in pickListItems)
                                {
                                    // An over-scanned line raises its own alert, and the loop goes
                                    // on to the remaining lines, so one scan can show several
                                    // alerts.
                                    if (!oPickListItem.IncreaseQuantityCommand.CanExecute(null))
                                    {
                                        RequestAlert("Not Required", $"Too many items have been scanned, please check the quantity.", "OK", Sounds.Attention);
                                    }
                                    else
                                    {
                                        var oSelectedOnPallet = itemsOnPallet.Where(c => c.StockItem.StockItemID == oPickListItem.StockItem.StockItemID).FirstOrDefault();
                                        if (oPickListItem.IsTraceable)
                                        {
                                            // A traceable line takes the serials of the first
                                            // content row for its stock item.
                                            foreach (var ptraceable in oSelectedOnPallet.TraceableItems)
                                            {
                                                await oPickListItem.TryAddSerial(ptraceable, true);
                                            }
                                        }
                                        else
                                        {
                                            // The line is set to one below the container row's
                                            // quantity and then run through the increase command
                                            // with this barcode. For example, a row of 12 sets 11
                                            // before the command runs.
                                            oPickListItem.QuantitySelected = oSelectedOnPallet.QuantitySelected - 1;

                                            oPickListItem.IncreaseQuantityCommand.Execute(barcode);
                                        }
                                    }
                                }

                                // The last matching line is shown as selected. If no line matched,
                                // Last throws and the catch below reports it.
                                SetSelectedItem(pickListItems.Last());
                                MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", $"{barcode.Type} {barcode.DisplayName} added to items to despatch", 3));
                            }
                            break;

                        default:
                            throw new DontLogWithAppCenterException("Barcode not recognised");
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception, including each thrown rejection message, is handed to the
                // IErrorHandler resolved from the app container. Nothing is rethrown, so the
                // caller's await always completes normally.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
