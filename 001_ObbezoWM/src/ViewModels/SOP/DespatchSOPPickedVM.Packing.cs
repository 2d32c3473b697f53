/*
 * Packs and despatches the picked lines of a sales order from the picked-items screen, working
 * through the parent DespatchSOPVM, which holds the order, its pick lines and the shared Boxes
 * list. OnPackAll sets every qualifying line to its full requested quantity and sends it to the
 * data service as packed, optionally into CurrentBox. It then stores the returned bin names as
 * local location barcodes and has the parent refresh its lists from the last result.
 * ValidateDespatch runs kit, serial and quantity checks and turns the user's answer to a question
 * message into a bool. OnSelectBox and OnDespatchBox push box pages whose callbacks update
 * CurrentBox and Boxes, and VanPack_NextOrder loads the next van-packer order or leaves the
 * screen.
 */
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Web;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.SOP
{
    public partial class DespatchSOPPickedVM : WHListVM<PickListItem>, IScanHandler
    {
        private async Task OnPackAll()
        {
            try
            {
                // A line qualifies if it is a stock line that has a bin, or an alias line, and in
                // both cases its requested quantity is above zero. The query is lazy, so it runs
                // once for Any and again for the loop.
                var packItems = this.ListItems.Where(c => (((c.StockItemID > 0 && c.BinItem != null) || c.LineType == PickListItem.LineTypeEnum.Alias) && (c.QuantityRequested > 0)));

                if (!packItems.Any())
                {
                    RequestAlert("No action taken", $"No applicable items to move", "OK", WMSoundPlayer.Sounds.Error);
                    return;
                }

                bool doit = false;
                // With a box selected, the prompt names the box's container type (via
                // Enum.GetName) and its number; otherwise it asks generically.
                if (CurrentBox != null)
                    doit = await RequestYesNo("Pack All Items", $"Are you sure you want to pack all picked items into {Enum.GetName(typeof(ShippingContainerType), CurrentBox.ShippingContainerType)} '{CurrentBox.Number}'?{Environment.NewLine}{Environment.NewLine}Items already in a {Enum.GetName(typeof(ShippingContainerType), CurrentBox.ShippingContainerType)} will not be re-packed");
                else
                    doit = await RequestYesNo("Pack All Items", $"Are you sure you want to pack all picked items?");

                if (doit)
                {
                    // Non-alias lines are moved to the bin named "Packed", and a line whose bin
                    // already has that name is skipped below.
                    var Binbarcode = "Packed";
                    if (!string.IsNullOrEmpty(Binbarcode))
                    {
                        // Each pack call overwrites pickResult, so only the last result reaches
                        // UpdateLists after loading ends.
                        PickItemResult pickResult = null;
                        await LoadAction(async () =>
                        {
                            var newBinNames = new List<string>();
                            foreach (var oPickListItem in packItems)
                            {
                                // The selected quantity is forced to the requested quantity before
                                // the pack call, so each line is packed in full.
                                oPickListItem.QuantitySelected = oPickListItem.QuantityRequested;

                                // Alias lines are packed directly: their bin, destination and box
                                // fields are not changed, and they add no bin name for the barcode
                                // step.
                                if (oPickListItem.LineType == PickListItem.LineTypeEnum.Alias)
                                {
                                    pickResult = await DataService.WABPick_PackItem(oPickListItem, PickListItem.PickTypeEnum.SOP, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, this.DespatchSOPVM.IsVanPacker, CurrentBox);
                                    pickResult.ForceRefresh = true;
                                    this.DespatchSOPVM.RequiresRefresh = true;
                                    this.DespatchSOPVM.SomethingProcessed = true;
                                }
                                else
                                {
                                    if (oPickListItem.BinItem.Name != Binbarcode)
                                    {
                                        oPickListItem.DestinationBinName = Binbarcode;

                                        // Parsed as (box selected and container type differs) or
                                        // (box selected and PackageID is 0). For example, a line
                                        // with PackageID 5 and the same container type as
                                        // CurrentBox keeps package 5. With no CurrentBox, the
                                        // line's box fields are left unchanged.
                                        if (oPickListItem.ShippingContainerType != CurrentBox?.ShippingContainerType && CurrentBox != null || (CurrentBox != null && oPickListItem.PackageID == 0))
                                        {
                                            oPickListItem.PackageID = CurrentBox?.ShippingContainerID ?? 0;
                                            oPickListItem.PackageNumber = CurrentBox?.Number ?? "";
                                            oPickListItem.ShippingContainerType = CurrentBox?.ShippingContainerType ?? ShippingContainerType.Unspecified;
                                        }

                                        pickResult = await DataService.WABPick_PackItem(oPickListItem, PickListItem.PickTypeEnum.SOP, DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, this.DespatchSOPVM.IsVanPacker, CurrentBox);
                                        pickResult.ForceRefresh = true;
                                        this.DespatchSOPVM.RequiresRefresh = true;
                                        this.DespatchSOPVM.SomethingProcessed = true;
                                        // BinItem is shown on screen, so the line's bin is
                                        // replaced on the main thread, while the returned bin name
                                        // is collected straight away.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            oPickListItem.BinItem = pickResult.BinItem;
                                        });
                                        newBinNames.Add(pickResult.BinItem.Name);
                                    }
                                }
                            }
                            // Barcodes are looked up by display name and inserted only when
                            // missing, and each is flagged as a despatch bin. Because every lookup
                            // and insert is awaited in turn, a name that appears twice in the list
                            // is inserted only once.
                            foreach (var binName in newBinNames)
                            {
                                var binBarcode = await LocalRepo.SingleOrDefault<Barcode>(c => c.Type == BarcodeType.Location && c.DisplayName == binName);
                                if (binBarcode == null)
                                {
                                    await LocalRepo.Insert(new Barcode
                                    {
                                        Type = BarcodeType.Location,
                                        Value = binName,
                                        DisplayName = binName,
                                        DespatchBin = true
                                    });
                                }
                            }
                        }, "Packing Stock");

                        // pickResult stays null when no pack call ran, for example when every
                        // qualifying line is a non-alias line already in the "Packed" bin.
                        if (pickResult != null)
                        {
                            await DespatchSOPVM.UpdateLists(pickResult);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere in the loop stops the remaining lines and skips the list
                // update.
                ErrorHandler.HandleError(ex);
            }
        }

        private async Task VanPack_NextOrder()
        {
            try
            {
                // The next order is requested using the current order's van pick line ID.
                var orderDetails = await DataService.GetVanPackerNextSalesOrder(DespatchSOPVM.SOPOrderReturn.ObbezoWABVanPickLineID);
                this.DespatchSOPVM.SOPOrderReturn = orderDetails;
                if (this.DespatchSOPVM.SOPOrderReturn != null)
                {
                    // SOPInfoVM gets the new order's ID before its LoadData so that it loads that
                    // order, and then the parent reloads.
                    DespatchSOPVM.SOPInfoVM.SOPOrderReturnID = this.DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID;
                    await DespatchSOPVM.SOPInfoVM.LoadData();
                    await DespatchSOPVM.LoadData();
                }
                else
                {
                    // With no order left, the user lock is cleared, this page is popped and
                    // "VanPicksListRefresh" is sent so subscribers reload the van picks list.
                    await DataService.ClearUserLock();
                    await PopAsync();
                    MessagingCenter.Send<object>(new { }, "VanPicksListRefresh");
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        private async Task<bool> ValidateDespatch(bool despatchAllPicked)
        {
            // Kit check: kit-type pick lines from the parent are grouped by KitID.
            foreach (var line in (from l in this.DespatchSOPVM.PickListItems
                                  where l.PickType == PickListItem.PickTypeEnum.Kit
                                  group l by l.KitID
                               into g
                                  select g).ToList())
            {
                // Each line maps to one bool: it is in a pick bin or a despatch bin (the bin name
                // is upper-cased before the DespatchBins lookup), and it is selected or
                // despatchAllPicked is set. More than one distinct value means the kit mixes
                // despatchable and non-despatchable lines. For example, a kit with selected
                // quantities 2 and 0, without despatchAllPicked, gives {true, false}, a count of
                // 2, and the error.
                var lineBins = (from l in line
                                select (PickingTools.IsAPickBin(l.BinItem.Name) || this.DespatchBins.Contains(l.BinItem.Name.ToUpper())) && (l.QuantitySelected > 0 || despatchAllPicked)).Distinct().ToList().Count();
                if (lineBins > 1)
                {
                    RequestAlert("Error", String.Format("Not all kit lines for a kit have been selected for despatch."), "OK", WMSoundPlayer.Sounds.Attention);
                    return false;
                }
            }

            // When any line has invalid serials, this branch only alerts, and the method then
            // falls through to return false.
            if (this.DespatchLines.Any(c => c.InvalidSerials))
            {
                var first = this.DespatchLines.Where(w => w.InvalidSerials)
                                              .FirstOrDefault();
                if (first != null)
                {
                    // The line number shown to the user is 1-based.
                    int index = this.DespatchLines.IndexOf(first) + 1;
                    var quantity = first.TraceableItems.Sum(c => c.QuantitySelected);
                    RequestAlert("Validation Error", $"Traceable quantity {quantity.ToString()} does not match selected quantity {first.QuantitySelected.ToString()} for item {first.ItemCode} at line {index.ToString("0")}.", "OK", WMSoundPlayer.Sounds.Attention);
                }
                else
                    RequestAlert("Validation Error", $"Traceable quantity does not match selected quantity for one or more line(s).", "OK", WMSoundPlayer.Sounds.Attention);
            }
            else
            {
                // Each branch sets this source: error branches set false at once, and question
                // branches set it from OnCompleted when the user answers, which is what the final
                // await waits for.
                var proceedTaskCompletion = new TaskCompletionSource<bool>();
                if (this.DespatchLines.Count() == 0)
                {
                    RequestAlert("Error", "No Pick Items Selected", "OK", WMSoundPlayer.Sounds.Attention);
                    proceedTaskCompletion.TrySetResult(false);
                }
                else if (!despatchAllPicked && !this.DespatchLines.Any(c => c.QuantitySelected > 0))
                {
                    RequestAlert("Error", "No Despatch Quantities Set", "OK", WMSoundPlayer.Sounds.Attention);
                    proceedTaskCompletion.TrySetResult(false);
                }
                else if (!AreAllItemsPicked)
                {
                    MessagingService.Current.SendMessage("DisplayQuestion", new MessagingServiceQuestion
                    {
                        Title = "Warning",
                        Question = "Not all lines are fully picked, are you sure you want to part-despatch this order?",
                        Positive = "Yes",
                        Negative = "No",
                        OnCompleted = new Action<bool>(proceed =>
                        {
                            proceedTaskCompletion.TrySetResult(proceed);
                        })
                    });
                }
                else if (!despatchAllPicked && !AreAllPickedItemsConfirmed)
                {
                    MessagingService.Current.SendMessage("DisplayQuestion", new MessagingServiceQuestion
                    {
                        Title = "Warning",
                        Question = "Not all picked lines are fully confirmed for despatch, are you sure you want to part-despatch this order?",
                        Positive = "Yes",
                        Negative = "No",
                        OnCompleted = new Action<bool>(proceed =>
                        {
                            proceedTaskCompletion.TrySetResult(proceed);
                        })
                    });
                }
                else
                {
                    MessagingService.Current.SendMessage("DisplayQuestion", new MessagingServiceQuestion
                    {
                        Title = "Confirm",
                        Question = "Would you like to despatch this order?",
                        Positive = "Yes",
                        Negative = "No",
                        OnCompleted = new Action<bool>(proceed =>
                        {
                            proceedTaskCompletion.TrySetResult(proceed);
                        })
                    });
                }
                return await proceedTaskCompletion.Task;
            }

            return false;
        }

        /// <summary>
        /// async void, so callers cannot await it, and failures while building or pushing the page
        /// are handled here.
        /// </summary>
        private async void OnSelectBox()
        {
            try
            {
                // The callback makes the chosen box current, adds it to the shared Boxes list
                // unless a box with the same Number is already there, and raises a change for
                // CurrentBoxVisibleAtPacking.
                var destinationPage = new BoxSelection(BoxForeignType.None, this.DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, this.DespatchSOPVM.SOPOrderReturn.DocumentNo, true, this.DespatchSOPVM.Boxes, async (item) =>
                {
                    this.CurrentBox = item;
                    if (!this.DespatchSOPVM.Boxes.Any(a => a.Number == item.Number))
                    {
                        this.DespatchSOPVM.Boxes.Add(item);
                    }
                    this.OnPropertyChanged(nameof(CurrentBoxVisibleAtPacking));
                })
                {
                    StoreID = this.DespatchSOPVM.Store
                };
                await this.PushAsync(destinationPage);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }

        private async void OnDespatchBox()
        {
            try
            {
                // Only despatch lines whose PackageID matches a ShippingContainerID in the order's
                // Boxes are passed. On completion, the callback clears CurrentBox, records the box
                // if its Number is new, clears the user lock and pops this page.
                var destinationPage = new DespatchBox(BoxForeignType.None, this.DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, this.DespatchSOPVM.SOPOrderReturn.DocumentNo, this.DespatchSOPVM.SOPOrderReturn.ObbezoCourierDelServiceDesc, true, DespatchSOPVM.Boxes, DespatchLines.Where(w => this.DespatchSOPVM.Boxes.Any(a=>a.ShippingContainerID == w.PackageID)).ToList(), async (item) =>
                {
                    this.CurrentBox = null;
                    if (!this.DespatchSOPVM.Boxes.Any(a => a.Number == item.Number))
                    {
                        this.DespatchSOPVM.Boxes.Add(item);
                    }
                    this.OnPropertyChanged(nameof(CurrentBoxVisibleAtPacking));
                    await DataService.ClearUserLock();
                    await PopAsync();
                });
                await this.PushAsync(destinationPage);
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }
    }
}
