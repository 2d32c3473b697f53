/*
 * Drives the scanning and packing of picked sales-order lines into shipping boxes, with CurrentBox
 * chosen from AllBoxes, on a warehouse list screen. Scans arrive at HandleReceivedScan or
 * AddScanItem. These choose the box and then raise QuantityScanned on the matching PickListItem,
 * or, when BinItemSelectionGroup holds rows, pass through dynamicUI_PickPack_AMS to a single
 * selection or a child popup. BinItemSelectionGroup is filled by AfterLoadRecordsCore for
 * van-packer orders, so that load decides whether scans take the selection path. For van packers,
 * LoadDataCore replaces the normal load with DispatchSOPVMItemsToPicked. That method reads the
 * open tote's items, rebuilds per-sales-order box rows, shows them in a popup and, once the popup
 * callback confirms, hands BinItemSelection rows to DespatchSOPVM.UpdateLists.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Stock.Responses;
using Obbezo.WM.Models.Stores;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.ComponentModel;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.ViewModels.SOP.Fragments;
using Obbezo.WM.Models.Printing;
using Autofac;
using Obbezo.WM.Cores.Classes.Enums;
using Obbezo.WM.Views.Fragments.Shared;
using Obbezo.WM.Commands;
using Obbezo.WM.Models.Packing;
using Obbezo.WM.DataServices;

namespace Obbezo.WM.ViewModels.SOP
{
    public class DespatchSOPPickedVM : WHListVM<PickListItem>, IScanHandler
    {
        /// <summary>
        /// Hides the base HandleReceivedScan with new, so it runs only when called through this
        /// type or the IScanHandler mapping. It picks the box, then takes one of three paths: bin
        /// selection, a box-to-box move, or raising the scanned quantity on a list item.
        /// </summary>
        public new void HandleReceivedScan(Barcode barcode)
        {
            // Ignores two kinds of scan: free text with no mask, no scroll box and no first text,
            // and pallet barcodes with no mask.
            if ((barcode.Type == Barcode.BarcodeType.FreeText && barcode.Mask == "" && string.IsNullOrEmpty(this.CurrentScrollBox) && string.IsNullOrEmpty(barcode.BarCodeText1)) || (barcode.Type == Barcode.BarcodeType.Pallet && barcode.Mask == ""))
                return;

            // The last list item is the reference for the box check below: item scans must belong
            // to the same container as this line.
            var lastPick = ListItems.LastOrDefault();

            // When no box is set, or the box list is empty, the first box is used. CurrentBox can
            // stay null when there are no boxes; the box test below is then skipped, and the scan
            // is asked for a valid box.
            if(this.CurrentBox == null || this.AllBoxes.Count == 0)
            {
                CurrentBox= AllBoxes.FirstOrDefault();
            }

            // Applies only to item-like scans (free text, pick item, stock item) when both a last
            // pick and a current box exist. Any other barcode type skips this test and goes to the
            // box lookup.
            if (lastPick != null && (barcode.Type == Barcode.BarcodeType.FreeText || barcode.Type == Barcode.BarcodeType.PickItem || barcode.Type == Barcode.BarcodeType.StockItem) && this.CurrentBox != null && this.CurrentBox.ShippingContainerID != lastPick.ShippingContainerID)
            {
                UserDialogs.Instance.Alert("Wrong Box for the Packed Item BarCode!", "Oops.....!!!", "Ok");
                return;
            }
            else
            {
                // The box is taken from the second barcode text first, then from the display name.
                // A lookup that finds nothing keeps the current box.
                if (barcode.BarCodeText2 != null)
                {
                    this.CurrentBox = this.AllBoxes.Where(w => w.Number == barcode.BarCodeText2).FirstOrDefault() ?? this.CurrentBox;
                }
                else if (barcode.DisplayName != null && this.AllBoxes.Any(w => w.Number == barcode.DisplayName))
                {
                    this.CurrentBox = this.AllBoxes.Where(w => w.Number == barcode.DisplayName).FirstOrDefault();

                    if (this.CurrentBox != null)
                        this.CurrentBox.Number = barcode.DisplayName;
                }

                // Reached only when no box could be set because AllBoxes is empty; the scan then
                // stops with a prompt.
                if(this.CurrentBox == null && AllBoxes.Count == 0)
                {
                    UserDialogs.Instance.Alert("Scan a valid box barcode", "Wrong Barcode!", "Ok");
                    return;
                }
            }


            // Fills TraceableItemCollection, which the next check reads.
            barcode.SetTraceableItems();

            // A barcode carrying more than one traceable item always ends the scan here with a
            // prompt to scan the product field. When exactly one list item shares its foreign ID,
            // that item's ID and name are copied onto the barcode first.
            if (barcode.TraceableItemCollection != null && barcode.TraceableItemCollection.Count > 1)
            {
                var match = this.ListItems.Where(c => c.ForeignID == barcode.ForeignIDString);
                if (match.Count() == 1)
                {
                    barcode.ForeignID = long.Parse(match.First().ForeignID);
                    barcode.DisplayName = match.First().DisplayName;
                    barcode.AlternativeDisplayName = match.First().DisplayName;
                    barcode.Value = match.First().DisplayName;
                }

                UserDialogs.Instance.Alert("You need to scan the Product Field on your Barcode!", "Oops.....!!!", "Ok");
                return;
            }

            // A non-empty BinItemSelectionGroup, as loaded for van-packer orders, sends every
            // remaining scan down the selection path, and the quantity code below is not reached.
            if (this.BinItemSelectionGroup?.Any() ==true)
            {
                // A row qualifies only if the scan does not push it past its request. Example:
                // requested 6, selected 4 and a scan of 3 gives 7 > 6, so the row is rejected; a
                // scan of 2 gives 6 and is accepted.
                var result = this.BinItemSelectionGroup.Where(i => i.StockItem.StockItemID == barcode.ForeignID && i.CanIncreaseQuantity && i.QuantitySelected + barcode.Quantity <=i.QuantityRequested).ToList();

                if (result.Any() == false)
                {
                    UserDialogs.Instance.Alert(StringResources.WIBTBinItemIncorrect, StringResources.Whoops, "OK");
                    return;
                }

                // The rows go on by count: one row is selected at once, while several open a child
                // popup for the user to choose.
                this.dynamicUI_PickPack_AMS(result, barcode);
                return;
            }

            var boxes = AllBoxes.Where(w => w.ShippingContainerID == CurrentBox.ShippingContainerID).ToList();
            boxes.OrderBy(o => o.ShippingContainerID).ToList();

            // A scan whose ID equals a box number moves CurrentBox to the container with the ID
            // one lower, using the first match when there are several. The step is skipped when
            // that would be ID 0, or when no box has that ID.
            var isPalletMatch = this.AllBoxes.Where(o => o.Number == barcode.ForeignID.ToString()).ToList();
            if (isPalletMatch.Count > 0)
            {
                if (isPalletMatch.Count > 1)
                {
                    isPalletMatch.Remove(isPalletMatch.Last());
                }

                long previousBoxId = isPalletMatch.FirstOrDefault().ShippingContainerID - 1;

                if (previousBoxId != 0)//Can't move before the first item
                {
                    ShippingContainer prevBox = this.AllBoxes.Where(w => w.ShippingContainerID == previousBoxId).FirstOrDefault();

                    if (prevBox != null)
                        this.CurrentBox = this.AllBoxes.Where(w => w.Number == prevBox.Number).FirstOrDefault();
                }

                return;
            }
            // Product-code masks are matched only inside the current box, so the same stock item
            // in another box is not found here. Other scans search every box, and the box then
            // follows the item.
            if (barcode.ProductIdentificationMask == "SKU" || barcode.ProductIdentificationMask == "PB" || barcode.ProductIdentificationMask == "EAN" || barcode.ProductIdentificationMask == "EAN14")
            {
                var match = this.ListItems.Where(c => c.ShippingContainerID == this.CurrentBox.ShippingContainerID && c.StockItem?.StockItemID == barcode.ForeignID&& c.CanIncreaseQuantity);
                
                if (match.Any() == false)
                {
                    UserDialogs.Instance.Alert("Item Does Not Exist In This Box!", "Oops.....!!!", "Ok");
                    return;
                }

                var item = match.First();

                // When the scan's unit equals the line's unit, the scanned quantity counts as
                // cases. Example with case quantity 12 and a scan of 2: the same unit adds 24 to
                // QuantityScanned and 2 to CaseQuantityScanned, while a different unit adds 2 and
                // 2/12, about 0.1667.
                item.QuantityScanned += (item.StockUnitID == barcode.StockUnitId) ? Convert.ToDecimal(barcode.Quantity * barcode.StockItem.CaseQuantity) : Convert.ToDecimal(barcode.Quantity);
                item.CaseQuantityScanned += (item.StockUnitID == barcode.StockUnitId) ? Convert.ToDecimal(barcode.Quantity) : Convert.ToDecimal(barcode.Quantity)/ Convert.ToDecimal(barcode.StockItem.CaseQuantity);
                // RequiresRefresh flags the row so its display is redrawn with the new totals.
                item.RequiresRefresh = true;
            }
            else
            {
                // With no product-code mask, the first line for the stock item in any box that can
                // still grow takes the scan.
                var match = this.ListItems.Where(c => c.StockItem?.StockItemID == barcode.ForeignID && c.CanIncreaseQuantity);

                if (match.Any() == false)
                {
                    UserDialogs.Instance.Alert("Item Does Not Exist!", "Oops.....!!!", "Ok");
                    return;
                }

                var item = match.First();

                item.QuantityScanned += (item.StockUnitID == barcode.StockUnitId) ? Convert.ToDecimal(barcode.Quantity * barcode.StockItem.CaseQuantity) : Convert.ToDecimal(barcode.Quantity);
                item.CaseQuantityScanned += (item.StockUnitID == barcode.StockUnitId) ? Convert.ToDecimal(barcode.Quantity) : Convert.ToDecimal(barcode.Quantity) / Convert.ToDecimal(barcode.StockItem.CaseQuantity);
                item.RequiresRefresh = true;

                // Moves CurrentBox to the container of the line that took the scan, so the next
                // scan is checked against that box.
                this.CurrentBox = this.AllBoxes.Where(w => w.ShippingContainerID == item.ShippingContainerID).FirstOrDefault();
            }
        }

        /// <summary>
        /// Declared async void, so HandleReceivedScan returns before this finishes and errors are
        /// not passed back to it. The result list is never empty here, because the caller returns
        /// when no row matched.
        /// </summary>
        private async void dynamicUI_PickPack_AMS(List<BinItemSelection> result, Barcode barcode)
        {
            if(result.Count == 1)
            {
                // With one matching row, its package number and stock item ID are copied onto the
                // view model and the barcode. dynamicUI_Selected_Clicked can then match the line
                // by package reference.
                PackageNumber = result.First().PackageNumber;
                barcode.ForeignID = result.First().StockItemID;
                barcode.ForeignIDString = result.First().StockItemID.ToString();

                await dynamicUI_Selected_Clicked(barcode);
            }
            else
            {
                // With several rows, a child popup opens for the first row's pick list item. Its
                // FinishCommand closes only that popup view.
                DespatchSOPPickedByItemMissingChildView despatchSOPPickedByItemMissingChildView = new DespatchSOPPickedByItemMissingChildView();

                DespatchSOPPickedByItemChildVM despatchSOPPickedByItemMissingChildVM = new DespatchSOPPickedByItemChildVM()
                {
                    ByScanOrUserSelect = "Scan",
                    DetectedBarcode = barcode,
                    PickListItemID=result.First().PickListItemID,
                    FinishCommand= new Xamarin.Forms.Command((obj) => { despatchSOPPickedByItemMissingChildView.Close(); })
                };

                despatchSOPPickedByItemMissingChildView.BindingContext = despatchSOPPickedByItemMissingChildVM;
                // Records are loaded into the child view model before the popup is pushed, so it
                // opens with data.
                await despatchSOPPickedByItemMissingChildVM.LoadRecords(IRequest.RequestType.GET);

                await Navigation.PushPopupAsync(despatchSOPPickedByItemMissingChildView);
            }
        }

        /// <summary>
        /// Sets PackageNumber from the clicked item's text.
        /// </summary>
        public void dynamicUI_AMS_Selected_Clicked(object obj)
        {
            PackageNumber = obj.ToString();
        }

        /// <summary>
        /// Takes the list items that own a package whose Reference equals the barcode's foreign ID
        /// text and whose stock item ID equals the barcode's foreign ID.
        /// </summary>
        private async Task dynamicUI_Selected_Clicked(Barcode barcode)
        {
            var items = ListItems.Where(i => i.Packages.Where(p => p.Reference == barcode.ForeignIDString &&
                                                              p.StockItem?.StockItemID == barcode.ForeignID).Any());

            // Only when ProductInformation.CheckPickList accepts the barcode for these items is
            // the first one switched to Picked through ChangeBinItemSelection with the barcode
            // value.
            if (ProductInformation.CheckPickList(barcode, items.ToList()))
            {
                var firstItem = items.FirstOrDefault();

                firstItem.RequiresRefresh = true;
                await firstItem.ChangeBinItemSelection(barcode.Value, PickListItem.PickTypeEnum.Picked, DataService);
            }
        }

        /// <summary>
        /// Every path returns a task already completed with true; the result carries no success or
        /// failure.
        /// </summary>
        public Task<bool> AddScanItem(Barcode barcode)
        {
            TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();

            // Fills the traceable items that decide whether this is an item scan or a box/tote
            // scan.
            barcode.GetTraceableItems();

            // An external or internal barcode with no traceable items, or a null collection, is
            // treated as a box or tote scan. The user is warned, and the box whose Number equals
            // the barcode value becomes current when one exists.
            if ((barcode.Type == Barcode.BarcodeType.ExternalBarcode || barcode.Type == Barcode.BarcodeType.InternalBarcode) && (barcode.TraceableItemCollection != null && barcode.TraceableItemCollection.TraceableItems.Count == 0 || barcode.TraceableItemCollection == null))
            {
                UserDialogs.Instance.Alert("Appears you might be scanning Tote barcode to Scan Goods into Box so this item will not be considered till you can select Box if its current BoxNumber or IF Tote scan again.", "Oops.....!!!", "Ok");


                ShippingContainer oBox = this.AllBoxes.Where(a => a.Number == barcode.Value).FirstOrDefault();

                if (oBox != null)
                {
                    this.CurrentBox = oBox;
                }

                return Task.FromResult(true);
            }

            // Finds the expected lines by the first traceable collection's foreign ID. Their
            // destination bin name is then matched against box numbers.
            var matchExpectation = ListItems.Where(c => c.ForeignID.ToString() == barcode.TraceableItemCollections.First().ForeignID);

            ShippingContainer Box = this.AllBoxes.Where(a => a.Number == matchExpectation.FirstOrDefault()?.DestinationBinName).FirstOrDefault();

            if (Box != null)
            {
                // Switches to the item's destination box when no box is set, the current box has
                // ID 0, or the current box ID is higher. Example: current box 5 and destination
                // box 3 moves to 3, while destination 7 leaves 5.
                if (CurrentBox == null || (CurrentBox.ShippingContainerID == 0) || (CurrentBox.ShippingContainerID > Box.ShippingContainerID))
                {
                    //some how user scanned a good which is set to be placed in Box whose BoxID is smaller than the current box so we need to change the current Box to this box

                    CurrentBox = Box;
                }
            }

            // The lines whose stock item ID equals the first barcode entry's foreign ID.
            var matchExists = ListItems.Where(c => c.StockItem?.StockItemID == barcode.BarCodes.First().ForeignID);

            // One expected line, an external or internal barcode, and no line yet for that stock
            // item: the line takes the barcode's display name as its package number and is marked
            // as needing one, and the scan ends.
            if ((matchExpectation.Count() == 1) && (barcode.Type == Barcode.BarcodeType.ExternalBarcode || barcode.Type == Barcode.BarcodeType.InternalBarcode) && (matchExists.Count() == 0))
            {
                var match = matchExpectation;

                match.First().PackageNumber = barcode.DisplayName;
                match.First().PackNumberRequired = true;

                return Task.FromResult(true);
            }


            // Only van packers add the scan to a pick line here. On success every row is flagged
            // for refresh, because AddBarcode may change the current box and scanned quantities.
            if (DespatchSOPVM.IsVanPacker)
            {
                bool result = this.AddBarcode(barcode);

                if (result)
                    ListItems.ForEach(li => li.RequiresRefresh = true);
            }

            // The box is then reset by the barcode's display name. When no box number matches,
            // CurrentBox becomes null.
            CurrentBox = AllBoxes.Where(w => w.Number == barcode.DisplayName).FirstOrDefault();

            taskCompletionSource.TrySetResult(true);

            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Only forwards to the base load.
        /// </summary>
        public override async Task LoadRecords(IRequest.RequestType requestType)
        {
            await base.LoadRecords(requestType);
        }

        public DespatchSOPPickedVM()
        {
        }
        /// <summary>
        /// Builds the summary text shown above the boxes. Van-packer orders also load
        /// BinItemSelectionGroup from the order's pick load, which switches HandleReceivedScan onto
        /// the selection path.
        /// </summary>
        public override void AfterLoadRecordsCore()
        {
            if (this.DespatchSOPVM.Params.PickListType == PickListType.VanPackerOrders)
            {
                this.BinItemSelectionGroup = this.DespatchSOPVM.SOPOrderReturn.Output_PickLoad;

                // Sums what is selected but not yet packed, never below zero per row. Example:
                // selected 5 and packed 2 gives 3, while selected 4 and packed 6 gives 0.
                var NonPackedQty = this.BinItemSelectionGroup.Select(p => p.QuantityPacked >= p.QuantitySelected ? 0 : p.QuantitySelected - p.QuantityPacked).Sum();

                // Nothing left unpacked shows the total selected; otherwise "Packed:0" is shown
                // against the remaining quantity.
                ReturnedBinItemValue = NonPackedQty != 0 ? "Available Boxes\nPacked:0 / To Pick:" + NonPackedQty : "Available Boxes\nPacked:" + BinItemSelectionGroup.Sum(s => s.QuantitySelected) + " / " + "Items Not Found:0";
            }
            else
            {
                // Example: two lines requesting 10 and 5 with 8 and 5 picked give "Picked:13 / To
                // Pick:15". The second form is used only when the requested total is zero.
                var RequestedQty = this.ListItems.Select(p => p.StockUnitQuantityRequested).Sum();
                var PickedQty = this.ListItems.Select(p => p.StockUnitQuantityPicked).Sum();

                this.ReturnedBinItemValue = RequestedQty != 0 ? "Available Boxes\nPicked:" + PickedQty + " / " + "To Pick:" + RequestedQty : "Available Boxes\nPicked:" + PickedQty + " / " + "Items Not Found:0";
            }
        }
        /// <summary>
        /// The getter builds a fresh toolbar from ToolBarItemsGenerator on every read. A value set
        /// is stored on the base property and is not what this getter returns.
        /// </summary>
        public override List<ToolbarItem> SupplementaryToolBarItems { get => ToolBarItemsGenerator.Menu_RemainingItems(this); set => base.SupplementaryToolBarItems = value; }

        /// <summary>
        /// Reloads with a GET request.
        /// </summary>
        public async Task InitialiseListItems(bool refresh = true)
        {
            await this.LoadRecords(IRequest.RequestType.GET);
        }

        private async Task Mark_PickListItem_AsPicked(PickListItem item, string barcode, decimal? reducedQuantity)
        {
            // Sends only the item ID and the Picked type to the data service; local quantities are
            // not changed.
            await DataService.WABPick_mPickListById(item.PickListItemID, PickListItem.PickTypeEnum.Picked);
        }

        /// <summary>
        /// Example: requested 10 and a scan of 3 leave 7 requested and set packed to 3, replacing
        /// any earlier packed value. The barcode value is sent with the pick.
        /// </summary>
        private async Task Mark_PickListItem_AsPicked(PickListItem item, Barcode barcode)
        {
            item.QuantityRequested = item.QuantityRequested - barcode.Quantity;
            item.QuantityPacked = barcode.Quantity;

            await DataService.WABPick_mPickListById(item.PickListItemID, PickListItem.PickTypeEnum.Picked, barcode.Value);
        }



        /// <summary>
        /// Hides the base LoadDataCore. Van packers get the tote-based load and never reach the
        /// base list load.
        /// </summary>
        public new async Task LoadDataCore(IRequest.RequestType requestType, bool isRefreshing = false)
        {
            if (DespatchSOPVM.IsVanPacker)
            {
                await DispatchSOPVMItemsToPicked(isRefreshing);
                return;
            }

            await base.LoadDataCore(requestType, isRefreshing);
        }

        decimal QuantityToPick(decimal quantityInSO, ref decimal QuantityPicked)
        {
            // True when the picked total already covers this line; only then is
            // any quantity carried over to the next call.
            bool pickedCoversLine = QuantityPicked >= quantityInSO;

            var ToPick = pickedCoversLine ? 0 : quantityInSO - QuantityPicked;

            if (pickedCoversLine)
                QuantityPicked -= quantityInSO;
            else
                QuantityPicked = 0;

            return ToPick;
        }

        /// <summary>
        /// The tote must exist before its ID is read, so the create call comes first. Only pick
        /// list items of that tote in Open status are loaded.
        /// </summary>
        private async Task DispatchSOPVMItemsToPicked(bool isRefreshing = false)
        {
            await this.DespatchSOPVM.Create_SOTote_IfItDoesnotExists();

            int tote_id = (int)this.DespatchSOPVM.Tote.ToteID;
            int status = (int)Tote.StatusEnum.Open;

            var items = await DataService.WABPick_mPickListByToteAndStatus(tote_id, status);

            // In the seal step, any sales order of the wave without a photo stops the load. The
            // user is alerted and DataService.WABPick_DTote is called with the tote ID.
            if(this.DespatchSOPVM.WaveInfoVM.SearchText =="Seal Shipping Container")
            {
                if(this.DespatchSOPVM.WaveInfoVM.SOPOrderReturns.Where(w=> string.IsNullOrEmpty(w.Photo)).FirstOrDefault()!=null)
                {
                    UserDialogs.Instance.Alert("First Take Care of Non Photo PickLoads", "Oops.....!!!", "Ok");
                    await DataService.WABPick_DTote(this.DespatchSOPVM.Tote.ToteID);

                    return;
                }
            }

            // An empty tote shows a notice, resets the search text and reports quick scan
            // completion. The method then carries on with the empty list and still builds and
            // shows the popup.
            if(items.Count  == 0)
            {
                UserDialogs.Instance.Alert(StringResources.PickSOItemBoxEmpty, StringResources.Whoops, StringResources.Ok);

                this.SearchText = StringResources.SearchText;

                OnQuickScanCompleted();
            }

            var result = new List<BinItemSelection>();

            // Built here but not read later in this method.
            Dictionary<StockQuantityRecord, StockQuantityRecord> LookUp = new Dictionary<StockQuantityRecord, StockQuantityRecord>();

            HashSet<ToteToSalesOrder> toteToSalesOrders = new HashSet<ToteToSalesOrder>();

            // The per-order box rows are built only when every sales order on the wave is sealed.
            // Otherwise toteToSalesOrders stays empty and the popup shows no rows.
            if (this.DespatchSOPVM.WaveInfoVM.SOPOrderReturns.Where(a => !a.IsSealed).FirstOrDefault() == null)/*All SOs are packed Seal COnsignmentNOte*/
            {
                // For each pick-load entry on the wave, every tote item of the same sales order
                // has that entry's shipping container quantity taken off its QuantityPacked.
                foreach (var packed_item in this.DespatchSOPVM.WaveInfoVM.SOPOrderReturns.SelectMany(se => se.Output_PickLoad))
                {
                    foreach (var item in items)
                    {
                        if (item == null) continue;

                        if (item.SOPOrderReturnID != packed_item.SOPOrderReturnID) continue;

                        if (string.IsNullOrEmpty(packed_item.PackageNumber))
                        {
                            item.QuantityPacked -= packed_item.ShippingContainerQuantity;
                        }
                        else
                            item.QuantityPacked -= packed_item.ShippingContainerQuantity;
                    }
                }

                // With split quantities on, each item's packed total is spread over its child
                // lines, or over the item itself, through QuantityToPick. Example: packed 8 with
                // children requesting 5 and 4 gives rows of 0 and 1.
                if (Preferences.Get("PickingSplitQuantityInUse", false))
                {
                    foreach (var itemm in items)
                    {
                        // Starts each item's running total from its packed quantity;
                        // QuantityToPick then draws it down child by child.
                        decimal QuantityPicked = itemm.QuantityPacked;

                        if (itemm.ChildPickListItems != null)
                        {
                            foreach (var child in itemm.ChildPickListItems)
                            {
                                toteToSalesOrders.Add(new ToteToSalesOrder()
                                {
                                    SOPOrderReturnID = child.SOPOrderReturnID,
                                    DocumentNo = child.DocumentNo,
                                    BoxNumbersFormatted = child.BoxNumbers.LastOrDefault(),
                                    QuantityRequested = this.QuantityToPick(child.StockUnitQuantityRequested, ref QuantityPicked)
                                });
                            }
                        }
                        else
                        {
                            toteToSalesOrders.Add(new ToteToSalesOrder()
                            {
                                SOPOrderReturnID = itemm.SOPOrderReturnID,
                                DocumentNo = itemm.DocumentNo,
                                BoxNumbersFormatted = itemm.BoxNumbers.LastOrDefault(),
                                QuantityRequested = this.QuantityToPick(itemm.StockUnitQuantityRequested, ref QuantityPicked)
                            });
                        }
                    }

                    //Get Available Summary
                    foreach (var kvp in from w in toteToSalesOrders
                                        group w by w.SOPOrderReturnID into g
                                        select Tuple.Create(g.Key, g.Sum(a => a.QuantityRequested)))
                    {
                        decimal QuantityPicked = kvp.Item2;

                        toteToSalesOrders = new HashSet<ToteToSalesOrder>(toteToSalesOrders.Where(w => w.SOPOrderReturnID != kvp.Item1));

                        var Q = from SOP in this.DespatchSOPVM.WaveInfoVM.SOPOrderReturns.Where(w => w.SOPOrderReturnID == kvp.Item1)
                                select new ToteToSalesOrder()
                                {
                                    SOPOrderReturnID = SOP.SOPOrderReturnID,
                                    DocumentNo = SOP.DocumentNo,
                                    BoxNumbersFormatted = SOP.BoxNumbers.LastOrDefault(),
                                    QuantityRequested = this.QuantityToPick(kvp.Item2, ref QuantityPicked)
                                };

                        toteToSalesOrders.UnionWith(Q);
                    }
                }
                else
                {
                    // Without split quantities, there is one row per tote item, carrying its
                    // requested quantity and last box number.
                    toteToSalesOrders = new HashSet<ToteToSalesOrder>(from w in items
                                         select new ToteToSalesOrder()
                                         {
                                             SOPOrderReturnID = w.SOPOrderReturnID,
                                             DocumentNo = w.DocumentNo,
                                             BoxNumbersFormatted = w.BoxNumbers.LastOrDefault(),
                                             QuantityRequested = w.QuantityRequested
                                         });
                }
            }

            // The popup's content. Its rows come from a bindable item template set on the main
            // thread below, one row per ToteToSalesOrder.
            var summary = new Grid()
            {
                BackgroundColor = Color.LemonChiffon,
                Margin = new Thickness(10, 5, 10, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = {
                    new ColumnDefinition  { Width = new GridLength(60, GridUnitType.Star) },
                    new ColumnDefinition  { Width = new GridLength(20, GridUnitType.Star) },
                    new ColumnDefinition  { Width = new GridLength(20, GridUnitType.Star) }
                },
                Padding = 5
            };

            foreach (var pli in items)
            {
                // Each line takes its mixed-destination flag from instanceOfWHListVM when that is
                // set, otherwise from this view model.
                if (this.instanceOfWHListVM == null)
                    pli.IsMixedDestinations = this.IsMixedDestinations;
                else
                    pli.IsMixedDestinations = this.instanceOfWHListVM.IsMixedDestinations;

                // Lines not generated by the system must have a package number entered.
                if (pli.IsSystemGenerated == false)
                    pli.PackNumberRequired = true;

                // Counts at least one package, so a line with no packages is still shown as one.
                int pkgscount = pli.Packages.Count() == 0 ? 1 : pli.Packages.Count();

                if(pli.NumberPackages ==0)
                    pli.NumberPackages = pkgscount;

                // NumberPackagesFMT is rewritten for each package, so the last package decides the
                // text. Example: 3 packages of 6 in the line's unit gives "3 x 6". In another
                // unit, requesting 10 with a package quantity of 4 gives "3/2.5 x " and the unit
                // abbreviation.
                foreach (var pkg in pli.Packages)
                {
                    if (pkg.StockUnitID == pli.StockUnitID)
                        pli.NumberPackagesFMT = pkgscount + " x " + pkg.StockUnitQuantity;
                    else
                        pli.NumberPackagesFMT = pkgscount + "/" + Math.Round(pli.StockUnitQuantityRequested / pkg.StockUnitQuantity, 3) + " x " + pkg.StockUnit.Abbreviation;
                }

                // With no packages the loop above did not run. Here the requested text reuses the
                // unit after "x" from an existing NumberPackagesFMT, which must have the
                // "count/ratio x unit" shape. Example: 2 packages, 12 requested and a case
                // quantity of 6 give "2/2 x unit".
                if (pli.Packages.Count() == 0)
                {
                    if(pli.NumberPackagesFMT !="" && pli.NumberPackagesFMT != null)
                    {
                        var vals = pli.NumberPackagesFMT.Split('/');
                        pli.StockUnitQuantityRequestedFMT = pli.NumberPackages + "/" + Math.Round(pli.StockUnitQuantityRequested / pli.StockItem.CaseQuantity, 3) + " x " + vals[1].Split('x')[1].Trim();
                    }
                    else
                        pli.StockUnitQuantityRequestedFMT = pli.NumberPackages + " x " + pli.StockUnitQuantityRequested;
                }



                // Mixed destinations, when not packing by box, show packed as zero against the
                // request and turn on box packing with a forced refresh.
                if (pli.IsMixedDestinations && !this.DespatchSOPVM.IsItReallyPackingByBox)
                {
                    pli.QuantityPackedFMT = "0 / " + pli.QuantityRequested;

                    pli.PackingByBox = true;

                    pli.ForceRefresh = true;
                }
                else
                {
                    pli.QuantityPackedFMT = pli.QuantityPacked + " / " + pli.QuantityRequested;
                }

                // Selection rows are produced only when not packing by box. They start with
                // nothing selected and are handed to UpdateLists after the popup confirms.
                if (!DespatchSOPVM.IsItReallyPackingByBox)
                {
                    result.Add(new BinItemSelection
                    {
                        BinItemID = pli.StockItem.StockItemID,
                        PackageNumber = pli.PackageNumber,
                        StockItemID = pli.StockItem.StockItemID,
                        QuantityRequested = pli.QuantityRequested,
                        StockCode = pli.StockCode,
                        StockDescription = pli.StockDescription,
                        QuantitySelected = 0,
                        StockUnit = pli.StockUnit,
                        Packages = pli.Packages,
                        StockUnitID = pli.StockUnitID,
                        PickListItemID = pli.PickListItemID,
                        SOPOrderReturnID = pli.SOPOrderReturnID,
                        DisplayTotalWeight = pli.DisplayTotalWeight,
                        ExternalDocumentNo = pli.ExternalDocumentNo
                    });
                }
            }

            // The template, popup and wait all run on the UI thread. This method returns as soon
            // as the work is queued, before the popup is answered.
            Device.BeginInvokeOnMainThread(async() =>
            {
                // Each row binds SalesOrderNumber, Box and Units by name against its row object,
                // in 60/20/20 star columns that match the summary grid.
                BindableLayout.SetItemTemplate(summary, new DataTemplate(()=> {

                    Label soNum = new Label()
                    {
                        TextColor = Color.Black,
                        FontSize = 20,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    soNum.SetBinding(Label.TextProperty, "SalesOrderNumber");

                    Label boxNum = new Label()
                    {
                        TextColor = Color.Blue,
                        FontSize = 20,
                        HorizontalOptions = LayoutOptions.Center
                    };
                    boxNum.SetBinding(Label.TextProperty, "Box");

                    Label unitsNum = new Label()
                    {
                        TextColor = Color.Red,
                        FontSize = 20,
                        HorizontalOptions = LayoutOptions.End
                    };
                    unitsNum.SetBinding(Label.TextProperty, "Units");

                    Grid.SetColumn(soNum, 0);
                    Grid.SetColumn(boxNum, 1);
                    Grid.SetColumn(unitsNum, 2);


                    Grid grid = new Grid()
                    {
                        BackgroundColor = Color.LemonChiffon,
                        Margin = new Thickness(10, 5, 10, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        ColumnDefinitions = {
                            new ColumnDefinition  { Width = new GridLength(60, GridUnitType.Star) },
                            new ColumnDefinition  { Width = new GridLength(20, GridUnitType.Star) },
                            new ColumnDefinition  { Width = new GridLength(20, GridUnitType.Star) }
                        },
                        Padding = 5
                    };

                    grid.Children.Add(soNum);
                    grid.Children.Add(boxNum);
                    grid.Children.Add(unitsNum);

                    return grid;
                }));
                // Binding the set after the template makes one templated row per element.
                BindableLayout.SetItemsSource(summary, toteToSalesOrders);                

                // Both footer buttons only close every open popup. The wait below is settled
                // through Callback, not by these commands.
                FragmentContainerPopupModel fragmentContainerPopupModel = new FragmentContainerPopupModel()
                {
                    Title = "Updating Boxes",
                    ContentFragment = summary,
                    FooterButton1Text = StringResources.Ok,
                    FooterButton1Command = new Command(async () => {
                        await PopupNavigation.Instance.PopAllAsync();
                    }),
                    FooterButton2Text = StringResources.Cancel,
                    FooterButton2Command = new Command(() => {
                        PopupNavigation.Instance.PopAllAsync();
                    })
                };

                FragmentContainerPopup popup = new FragmentContainerPopup(fragmentContainerPopupModel);

                var tcs = new TaskCompletionSource<bool>();
                
                // The callback decides the wait below. A null list means cancel and sets false,
                // and UpdateLists then does not run.
                async Task onListUpdated(List<ToteToSalesOrder> toteToSalesOrders)
                {
                    if (toteToSalesOrders != null)
                    {
                        // With split quantities, box numbers from the returned rows are written
                        // back. They go to the first item's matching child lines, or to the item
                        // itself when its order is the first row's order, and are appended to the
                        // wave order's BoxNumbers.
                        if (Preferences.Get("PickingSplitQuantityInUse", false))
                        {
                            if (items.First().ChildPickListItems != null)
                            {
                                foreach (var item in toteToSalesOrders)
                                {
                                    var childItem = items.First().ChildPickListItems.Where(w => w.SOPOrderReturnID == item.SOPOrderReturnID).FirstOrDefault();

                                    if (childItem != null)
                                        childItem.PackageNumber = item.BoxNumbersFormatted;

                                    var so = this.DespatchSOPVM.WaveInfoVM.SOPOrderReturns.Where(w => w.SOPOrderReturnID == item.SOPOrderReturnID).FirstOrDefault();

                                    if (so != null)
                                        so.BoxNumbers.Add(item.BoxNumbersFormatted);
                                }
                            }
                            else if (items.First().SOPOrderReturnID == toteToSalesOrders.FirstOrDefault().SOPOrderReturnID)
                            {
                                items.First().PackageNumber = toteToSalesOrders.FirstOrDefault().BoxNumbersFormatted;
                                // A single line taking its box from the row is marked with the OSD
                                // container type.
                                items.First().ShippingContainerType = ShippingContainerType.OSD;

                                var so = this.DespatchSOPVM.WaveInfoVM.SOPOrderReturns.Where(w => w.SOPOrderReturnID == toteToSalesOrders.FirstOrDefault().SOPOrderReturnID).FirstOrDefault();

                                if(so != null)
                                    so.BoxNumbers.Add(toteToSalesOrders.FirstOrDefault().BoxNumbersFormatted);
                            }

                            //Link new boxes to SalesOrders
                            tcs.TrySetResult(true);
                        }
                        else            
                        {
                            tcs.TrySetResult(true);
                        }
                    }
                    else
                    {
                        tcs.TrySetResult(false);
                    }
                };

                // The popup model calls this handler with the edited rows, or with null on cancel,
                // which settles tcs.
                fragmentContainerPopupModel.Callback += onListUpdated;

                await Navigation.PushPopupAsync(popup);
                try
                {
                    // Nothing after this line runs until the popup callback completes tcs. If the
                    // callback never fires, or the popup is cancelled, UpdateLists never runs.
                    if (await tcs.Task) // Wait until task is completed
                        await this.DespatchSOPVM.UpdateLists(result);
                }
                catch (Exception exception)
                {
                    // Any failure from UpdateLists is passed to the resolved IErrorHandler and not
                    // rethrown, since nothing above this UI-thread lambda awaits it.
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(exception, "", false);
                }

                return;
            });

            
        }

        /// <summary>
        /// Reads the cached barcode list stored under the wave's warehouse ID plus
        /// "_AllItemScanBarcodes". Returns null when no file is found.
        /// </summary>
        public async Task<List<Barcode>> Get_AllItemScanBarcodes()
        {
            var offlineFileData = await DataService.AMS_GetJsonToOfflineFileByTypeById(typeof(List<Barcode>), this.DespatchSOPVM.WaveInfoVM.Wave.WarehouseID.ToString() + "_AllItemScanBarcodes");

            if (offlineFileData != null)
            {
                return (List<Barcode>)offlineFileData;
            }

            return null;
        }

        /// <summary>
        /// Van-packer path for one scan: finds the open pick line, resolves the box, checks it
        /// against the last list line and adds the scanned quantity. It returns false after any
        /// alert and true otherwise.
        /// </summary>
        public bool AddBarcode(Barcode barcode)
        {
            var pickingSequence = 1;

            var firstItem = ListItems.LastOrDefault();

            // Candidates are lines of any sales order for this stock item with individual picking,
            // picking sequence at least 1 and quantity still to pick, taken in picking-sequence
            // order so the earliest line wins.
            var pickItemCollection = this.DespatchSOPVM.SOPs.Where(sop => sop.PickListItems.Where(
                pli => pli.StockItemID == barcode.ForeignID && pli.SOPOrderReturn.InvolvesIndividualPick && pli.PickingSequence >= pickingSequence &&
                       pli.StockUnitQuantityRequested > pli.StockUnitQuantityPicked).Any()).SelectMany(sop => sop.PickListItems.Where(
                pli => pli.StockItemID == barcode.ForeignID && pli.SOPOrderReturn.InvolvesIndividualPick && pli.PickingSequence >= pickingSequence &&
                       pli.StockUnitQuantityRequested > pli.StockUnitQuantityPicked)).OrderBy(pli => pli.PickingSequence);

            var pickItem = pickItemCollection.FirstOrDefault();

            if (pickItem == null)
            {
                pickItemCollection = this.DespatchSOPVM.SOPs.Where(sop => sop.PickListItems.Where(
                    pli => pli.StockItemID == barcode.ForeignID && pli.SOPOrderReturn.InvolvesIndividualPick && pli.PickingSequence >= pickingSequence &&
                           pli.StockUnitQuantityRequested >= pli.StockUnitQuantityPicked).Any()).SelectMany(sop => sop.PickListItems.Where(
                    pli => pli.StockItemID == barcode.ForeignID && pli.SOPOrderReturn.InvolvesIndividualPick && pli.PickingSequence >= pickingSequence &&
                           pli.StockUnitQuantityRequested >= pli.StockUnitQuantityPicked)).OrderBy(pli => pli.PickingSequence);

                pickItem = pickItemCollection.FirstOrDefault();
                if (pickItem == null)
                {
                    pickItemCollection = this.DespatchSOPVM.SOPs.Where(sop => sop.PickListItems.Where(
                        pli => pli.StockItemID == barcode.ForeignID && pli.SOPOrderReturn.InvolvesIndividualPick && pli.PickingSequence >= pickingSequence &&
                               pli.StockUnitQuantityRequested >= pli.StockUnitQuantityPicked).Any()).SelectMany(sop => sop.PickListItems.Where(
                        pli => pli.StockItemID == barcode.ForeignID && pli.SOPOrderReturn.InvolvesIndividualPick && pli.PickingSequence >= pickingSequence &&
                               pli.StockUnitQuantityRequested >= pli.StockUnitQuantityPicked)).OrderBy(pli => pli.PickingSequence);

                    pickItem = pickItemCollection.FirstOrDefault();
                    if (pickItem == null)
                    {
                        UserDialogs.Instance.Alert(StringResources.ScanAnotherItem, StringResources.Whoops, StringResources.Ok);
                        return false;
                    }
                }
            }

            // Passes only when at least one candidate still has quantity left to pick.
            if (!pickItemCollection.Where(x => x.StockUnitQuantityRequested > x.StockUnitQuantityPicked).Any())
            {
                UserDialogs.Instance.Alert(StringResources.ScanAnotherItem, StringResources.Whoops, StringResources.Ok);
                return false;
            }

            // The box comes from the second barcode text, then from the display name, which is
            // also kept as CurrentScrollBox, and otherwise from the existing CurrentBox. A named
            // box that does not exist stops the scan.
            if (barcode.BarCodeText2 != null)
            {
                var box = AllBoxes.Where(w => w.Number == barcode.BarCodeText2).FirstOrDefault();

                if (box == null)
                {
                    UserDialogs.Instance.Alert("Scan a valid box barcode", "Wrong Barcode!", "Ok");
                    return false;
                }

                this.CurrentBox = box;
            }
            else if (barcode.DisplayName != null)
            {
                this.CurrentScrollBox = barcode.DisplayName;
                var box = AllBoxes.Where(w => w.Number == CurrentScrollBox).FirstOrDefault();

                if (box == null)
                {
                    UserDialogs.Instance.Alert("Scan a valid box barcode", "Wrong Barcode!", "Ok");
                    return false;
                }

                this.CurrentBox = box;
            }
            else if (this.CurrentBox == null)
            {
                UserDialogs.Instance.Alert("Scan a valid box barcode", "Wrong Barcode!", "Ok");
                return false;
            }

            var oPickListItem = pickItem;

            // The barcode takes the resolved box number as its display name.
            barcode.DisplayName = this.CurrentBox.Number;

            decimal requiredQty = oPickListItem.StockUnitQuantityRequested - oPickListItem.StockUnitQuantityPicked;


            {
                // The box must be the container of the last list line, held in firstItem, so scans
                // cannot go to another box.
                if (this.CurrentBox?.ShippingContainerID != firstItem?.ShippingContainerID)
                {
                    UserDialogs.Instance.Alert("Sorry you are scanning wrong box or product into wrong box.", "Oops.....!!!", "Ok");
                    return false;
                }
            }

            var userSelectionQty = requiredQty;

            if (requiredQty > barcode.Quantity)
            {
                userSelectionQty = barcode.Quantity;
            }

            if (requiredQty == barcode.Quantity)
            {
                barcode.OverridePromptForQty = true;
            }

            if (userSelectionQty == 0)
                userSelectionQty = 1;

            barcode.OverridePromptForQty = true;

            // Whatever was worked out above, the final barcode carries the scanned quantity, and
            // OverridePromptForQty is always set.
            userSelectionQty = barcode.Quantity;

            // Case quantity comes from a stored string parsed as decimal (default "1"); whether it
            // is in use comes from a separate flag.
            CaseQuantity = decimal.Parse(Preferences.Get("OutgoingsCaseQuantityString", "1"));
            CaseQuantityInUse = Preferences.Get("OutgoingsCaseQuantityInUse", false);

            Barcode barcodefinal = barcode.Clone(userSelectionQty);

            // The clone drops its StockItem and is keyed to the pick line.
            barcodefinal.StockItem = null;

            // The formatted packed text is captured before Refresh(0) and reapplied afterwards, so
            // the reset does not lose it.
            var op = pickItem.RefreshQuantityPackedFormated();

            pickItem.Refresh(0);

            pickItem.RefreshQuantityPackedFormatedOnObjectCreated(op);

            // When the scan's unit matches the line's unit, the value becomes the pick line ID
            // text. Otherwise only external barcodes change it, to the stock item's external unit
            // code.
            if (oPickListItem.StockUnit.StockUnitID == barcode.StockUnitId)
            {
                barcodefinal.ForeignID = (long)oPickListItem.PickListItemID;
                barcodefinal.Quantity = barcode.Quantity;
                barcodefinal.Value= oPickListItem.PickListItemID.ToString();
            }
            else
            {
                barcodefinal.ForeignID = (long)oPickListItem.PickListItemID;
                barcodefinal.Quantity = barcode.Quantity;

                if (barcode.Type == Barcode.BarcodeType.ExternalBarcode)
                    barcodefinal.Value = barcode.StockItem.ExternalStockUnitCode;
            }



            // A positive quantity is added to the line's QuantityScanned and the row is flagged
            // for refresh.
            if (barcodefinal.Quantity > 0)
            {
                oPickListItem.QuantityScanned += barcodefinal.Quantity;

                barcodefinal.ForeignID = oPickListItem.PickListItemID;

                oPickListItem.RequiresRefresh = true;

                return true;
            }

            return true;
        }

        /// <summary>
        /// Replaces the packed quantity locally, then records the pick by item ID only.
        /// </summary>
        public async Task MarkPickListItemAsPicked(PickListItem item, decimal quantityPacked)
        {
            item.QuantityPacked = quantityPacked;

            await DataService.WABPick_mPickListById(item.PickListItemID, PickListItem.PickTypeEnum.Picked);
        }

        /// <summary>
        /// Sets both requested and packed locally before recording the pick by item ID.
        /// </summary>
        public async Task MarkPickListItemAsPicked(PickListItem item, decimal quantityRequested, decimal quantityPacked)
        {
            item.QuantityRequested = quantityRequested;
            item.QuantityPacked = quantityPacked;

            await DataService.WABPick_mPickListById(item.PickListItemID, PickListItem.PickTypeEnum.Picked);
        }

        /// <summary>
        /// Moves the scanned quantity from requested to packed, then records the pick with the
        /// barcode value. Example: requested 10, packed 2 and a scan of 3 give 7 and 5.
        /// </summary>
        public async Task MarkPickListItemAsPicked(PickListItem item, Barcode barcode)
        {
            item.QuantityRequested = item.QuantityRequested - barcode.Quantity;

            item.QuantityPacked = item.QuantityPacked + barcode.Quantity;

            await DataService.WABPick_mPickListById(item.PickListItemID, PickListItem.PickTypeEnum.Picked, barcode.Value);

        }

        /// <summary>
        /// Finds the stock pick line with the same package number and stock item that requests at
        /// least the selected quantity, and sets its packed quantity to the selection.
        /// </summary>
        public async Task MarkPickListItemAsPicked(BinItemSelection bis)
        {

            PickListItem oPickListItem = this.StockPickItems.Where(cbis => cbis.PackageNumber == bis.PackageNumber &&
                                                                        cbis.StockItemID == bis.StockItemID &&
                                                                        cbis.QuantityRequested >= bis.QuantitySelected).FirstOrDefault();

            oPickListItem.QuantityPacked = bis.QuantitySelected;

            PickListItem.PickTypeEnum pickTypeEnum;

            // The picking type is a stored integer preference, defaulting to Order. PackingByItem
            // records Packed; Order and any other value record Picked.
            OutgoingOrderByPickingType pickingType = (OutgoingOrderByPickingType)Preferences.Get("OutgoingOrderByPickingType", (int)OutgoingOrderByPickingType.Order);

            switch (pickingType)
            {
                case OutgoingOrderByPickingType.Order:
                    pickTypeEnum = PickListItem.PickTypeEnum.Picked;
                    break;
                case OutgoingOrderByPickingType.PackingByItem:
                    pickTypeEnum = PickListItem.PickTypeEnum.Packed;
                    break;
                default:
                    pickTypeEnum = PickListItem.PickTypeEnum.Picked;
                    break;
            }

            // Posts with the last scanned barcode value and the line's sales order ID.
            await DataService.WABPick_PackItem_ByOutGoingOrderByPickingType(oPickListItem, pickTypeEnum, this.ScannedBarcode.Value, oPickListItem.SOPOrderReturn.SOPOrderReturnID, null, pickingType);
        }
        /// <summary>
        /// Clears the requested quantity to zero, adds the scan to packed, and posts the pack with
        /// the current box and the van-packer flag. Example: requested 4, packed 1 and a scan of 3
        /// give 0 and 4.
        /// </summary>
        public async Task MarkPackedListItemAsPacked(PickListItem item, Barcode barcode)
        {
            item.QuantityRequested = item.QuantityRequested - item.QuantityRequested;
            item.QuantityPacked = item.QuantityPacked + barcode.Quantity;

            await DataService.WABPick_PackItem(item, PickListItem.PickTypeEnum.Packed, this.DespatchSOPVM.SOPOrderReturn.SOPOrderReturnID, this.DespatchSOPVM.IsVanPacker, this.CurrentBox);

        }

        /// <summary>
        /// Hides the base tap handler so tapping a row does nothing.
        /// </summary>
        public new Task ListItems_TapCommand(object obj)
        {
            return Task.Delay(1);
        }

        /// <summary>
        /// Adds a full-quantity selection row for the last list line of the scanned stock item to
        /// BinItemSelectionGroup and makes the given box current.
        /// </summary>
        public async Task AddItemToPackThatScanned(Barcode barcode, ShippingContainer box)
        {
            var op = CaseQuantity;

            // The saved case quantity is written back from a task started with
            // Task.Factory.StartNew and not awaited, so the value is 1 only until that task runs.
            this.CaseQuantity = 1;

            Task.Factory.StartNew(() => {
                this.CaseQuantity = op;
            });

            var oPickListItem = ListItems.Where(c => c.StockItem?.StockItemID == barcode.ForeignID).LastOrDefault();

            var item = new BinItemSelection
            {
                BinItemID = oPickListItem.StockItem.StockItemID,
                StockItemID = oPickListItem.StockItem.StockItemID,
                QuantityRequested = oPickListItem.QuantityRequested,
                StockCode = oPickListItem.StockCode,
                StockDescription = oPickListItem.StockDescription,
                QuantitySelected = oPickListItem.QuantityRequested,
                PackageNumber = box.Number,
                StockUnit = oPickListItem.StockUnit,
                StockUnitID = oPickListItem.StockUnitID,
                PickListItemID = oPickListItem.PickListItemID,
                SOPOrderReturnID = oPickListItem.SOPOrderReturnID,
                ExternalDocumentNo = oPickListItem.ExternalDocumentNo               
            };

            

            this.BinItemSelectionGroup.Add(item);

            CurrentBox = box;

            decimal quantity;
            decimal measurementQuantity;

            // Weigh-and-measure units work out their measured quantity from the scan. A result of
            // decimal.MinValue marks the unit as wrong, toggles barcode detection and stops
            // without updating the selection.
            if (item.StockUnit.IsWeighAndMeasureUOM)
            {
                measurementQuantity = await item.GetMeasurmentQuantityFromBarcode(barcode.Quantity);
                quantity = barcode.Quantity;

                if (measurementQuantity == decimal.MinValue)
                {
                    item.IncorrectAddUOM = true;

                    ToggleBarcodeDetected();
                    return;
                }
            }
            else
            {
                quantity = barcode.Quantity;
                measurementQuantity = barcode.Quantity;
            }

            // The scanned quantity becomes the selection text, and the row is then applied with
            // the barcode's stock item.
            item.QuantitySelectedString = barcode.Quantity.ToString();

            {
                item.ChangeBinItemSelection(barcode.StockItem);
            }
        }

        /// <summary>
        /// Reverses a scanned pack: restores the original packed and scanned quantities of the last
        /// line for the stock item and removes its first selection row.
        /// </summary>
        public async Task RemoveItemToPackThatScanned(Barcode barcode)
        {
            var oPickListItem = ListItems.Where(c => c.StockItem.StockItemID == barcode.ForeignID).LastOrDefault();

            oPickListItem.IsPacked = false;
            oPickListItem.QuantityPacked = oPickListItem.OriginalQuantityPacked;
            oPickListItem.QuantityScanned = oPickListItem.OriginalQuantityScanned;
            oPickListItem.RequiresRefresh = true;

            this.BinItemSelectionGroup.Remove(this.BinItemSelectionGroup.Where(bis => bis.PickListItemID == oPickListItem.PickListItemID).FirstOrDefault());
        }

    }
}
