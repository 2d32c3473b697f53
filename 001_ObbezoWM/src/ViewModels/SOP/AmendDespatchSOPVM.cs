/*
 * Backs a screen for amending what was despatched on a sales order. Loading fetches the order's
 * amend-despatch lines by order ID, keeps them in ReceiptItems and returns them as the list, so
 * SOPOrderReturn must be set first. Scans then raise quantities on those lines: a stock item or
 * UPC barcode adds to one matching line, while a pallet, container, vehicle, ULD or box barcode
 * spreads the container's stock across matching lines and records the box, package number and
 * traceable entries. Tapping a traceable line that has a quantity opens serial amendment, and
 * confirming validates the lines, asks the user, posts them and closes the page.
 */
using System;
using System.Threading.Tasks;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.ViewModels.Base;
using System.Collections.Generic;
using Obbezo.WM.Models.Stock;
using System.Windows.Input;
using Xamarin.Forms;
using FormsToolkit;
using System.Linq;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Classes.Enums;

namespace Obbezo.WM.ViewModels.SOP
{
    public class AmendDespatchSOPVM : WHListVM<ReceiveListItem>, IScanHandler
    {
        /// <summary>
        /// Delegate that Autofac can supply to create new instances.
        /// </summary>
        public delegate AmendDespatchSOPVM Factory();

        #region Properties

        private SOPOrderReturn _SOPOrderReturn;
        public SOPOrderReturn SOPOrderReturn
        {
            get
            {
                return _SOPOrderReturn;
            }
            set
            {
                if (Equals(_SOPOrderReturn, value))
                {
                    return;
                }
                _SOPOrderReturn = value;
                OnPropertyChanged("SOPOrderReturn");
            }
        }

        /// <summary>
        /// Kept as the loaded list so that scans and the confirm checks can reach the lines; the
        /// container branch of HandleScan reads ListItems instead.
        /// </summary>
        private List<ReceiveListItem> _ReceiptItems;
        public List<ReceiveListItem> ReceiptItems
        {
            get
            {
                return _ReceiptItems;
            }
            set
            {
                if (Equals(_ReceiptItems, value))
                {
                    return;
                }
                _ReceiptItems = value;
                OnPropertyChanged("ReceiptItems");
            }
        }

        public override string LoadingMessage
        {
            get
            {
                return "Loading Despatched Items";
            }
        }

        #endregion

        #region Constructors

        public AmendDespatchSOPVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
            : base(ds, repo, errorHandler)
        {
            try
            {
                this.PropertyChanged += AmendDespatchSOPVM_PropertyChanged;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        #endregion

        #region Methods

        void AmendDespatchSOPVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        /// <summary>
        /// Filtering is overridden to clear any filter, so every loaded line stays visible.
        /// </summary>
        protected override void FilterList()
        {
            try
            {
                ListItems.ClearFilter();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        protected async override Task<IEnumerable<ReceiveListItem>> LoadDataInternal()
        {
            try
            {
                // ReceiptItems is assigned here so that later scans and the confirm checks can
                // reach the loaded lines.
                ReceiptItems = await DataService.GetAmendDespatchLines(SOPOrderReturn.SOPOrderReturnID);

                return ReceiptItems;
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");

                //for compiler                 
                return null;
            }
        }

        #endregion

        #region Barcode Scanning Action

        /// <summary>
        /// Every branch reports problems by throwing or alerting; exceptions thrown inside the
        /// switch are caught at the end and passed to the error handler, so a bad scan shows an
        /// error and does not propagate to the caller.
        /// </summary>
        public async Task HandleScan(Barcode Barcode)
        {
            try
            {
                switch (Barcode.Type)
                {
                    // Stock item and UPC barcodes take the same path, and both are matched on the
                    // barcode's ForeignID against StockItemID.
                    case BarcodeType.StockItem:
                    case BarcodeType.UPC:

                        // All lines for the scanned item are gathered first, because one item can
                        // appear on several lines.
                        var line = ReceiptItems.Where(w => w.StockItemID == Barcode.ForeignID).ToList();

                        ReceiveListItem lineToUpdate = null;
                        if (line.Count > 0)
                        {
                            // The first line still short of its expected quantity is preferred;
                            // when all are full, the first matching line is used anyway so the
                            // scan still lands on a line. Example: lines expecting 2 and 3 with 2
                            // and 1 selected pick the second line.
                            var lines = line.Where(c => c.ExpectedQuantity > c.QuantitySelected);
                            if (lines.Count() > 0)
                            {
                                lineToUpdate = lines.First();
                            }
                            else
                            {
                                lineToUpdate = line.First();
                            }
                        }

                        if (lineToUpdate != null)
                        {

                            // The barcode is passed to the line first to record any traceable
                            // detail, then used as the command parameter when raising its
                            // quantity.
                            await lineToUpdate.AddComplexTraceableToStockQuantityRecord(Barcode);
                            lineToUpdate.IncreaseQuantityCommand.Execute(Barcode);

                            WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                        }
                        else
                        {
                            // The local repository is used only to get an item code for the
                            // message; if the item is unknown locally, the code is blank.
                            StockItem item = await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == Barcode.ForeignID);
                            string itemCode = item?.ItemCode;
                            throw new DontLogWithAppCenterException("Stock Item '" + itemCode + "' not found on this order.");
                        }

                        // Only reached after a line was updated, because the not-found branch
                        // throws.
                        SetSelectedItem(lineToUpdate);

                        break;
                    case BarcodeType.Location:

                        // Locations and unrecognised barcodes are refused by throwing, and the
                        // catch below turns that into an error message.
                        throw new DontLogWithAppCenterException("Location " + Barcode.DisplayName + " is not a valid selection.");

                    case BarcodeType.Unknown:
                    case BarcodeType.All:

                        throw new DontLogWithAppCenterException("Barcode '" + Barcode.DisplayName + "' not recognised for this order return.");

                    case BarcodeType.Pallet:
                    case BarcodeType.Container:
                    case BarcodeType.Vehicle:
                    case BarcodeType.ULD:
                    case BarcodeType.Box:

                        // Pallet maps to 0 and each later case to its distance from Pallet before
                        // the cast to ShippingContainerType, so both enums must list these kinds
                        // in the same order.
                        var binItems = await DataService.GetShippingContainerDetails(Barcode.DisplayName, (ShippingContainerType)((int)Barcode.Type - (int)BarcodeType.Pallet));
                        // An empty result ends in the not-in-warehouse error at the bottom of this
                        // case.
                        if (binItems.Count > 0)
                        {
                            // A container already counted on a line of this despatch is refused
                            // before any of its entries is added again.
                            if (ListItems.Any(l => l.ObbezoWABBoxIDs.Contains(binItems.First().PackageID)))
                            {
                                RequestAlert("Invalid Entry", $"Shipping Container '{Barcode.Value}' has already been scanned.", "OK", WMSoundPlayer.Sounds.Error);
                                // This break leaves the whole switch, so no entry from the
                                // container is applied.
                                break;
                            }
                            foreach (var oPalletItem in binItems)
                            {
                                // Each entry's quantity is spread across the lines for its stock
                                // item in list order, and lines already at their expected quantity
                                // are skipped.
                                var lines1 = ListItems.Where(c => c.StockItem.StockItemID == oPalletItem.StockItemID).ToList();
                                decimal quantityToRemove = oPalletItem.QuantityRequested;
                                if (lines1.Count > 0)
                                {
                                    foreach (var item in lines1)
                                    {
                                        if (item.QuantitySelected < item.ExpectedQuantity)
                                        {
                                            decimal quantityDif = 0;
                                            // At most the line's outstanding quantity is added. For
                                            // example, with expected 5, already 2, and 10 in the
                                            // box, 3 is added, giving 5, and 7 is carried forward.
                                            if (item.ExpectedQuantity - item.QuantitySelected < quantityToRemove)
                                            {
                                                quantityDif = item.ExpectedQuantity - item.QuantitySelected;
                                            }
                                            else
                                            {
                                                quantityDif = quantityToRemove;
                                            }

                                            // A box already linked to this line is not added
                                            // again; the user is alerted instead and nothing is
                                            // added to this or later lines.
                                            if (!item.ObbezoWABBoxIDs.Contains(oPalletItem.PackageID))
                                            {
                                                item.QuantitySelected = item.QuantitySelected + quantityDif;

                                                item.ObbezoWABBoxIDs.Add(oPalletItem.PackageID);

                                                // A newline separates package numbers when the line
                                                // already lists one, so several boxes show on
                                                // separate lines.
                                                if (item.PackageNumber.Trim() != "")
                                                    item.PackageNumber += Environment.NewLine;

                                                item.PackageNumber += oPalletItem.PackageNumber;

                                                if (oPalletItem.IsTraceable)
                                                {
                                                    foreach (TraceableItem oTraceableItem in oPalletItem.TraceableItems)
                                                    {
                                                        // Each traceable entry is copied into a new
                                                        // line-level item marked validated, tied to this
                                                        // box, and carrying the box quantity as both
                                                        // expected and selected.
                                                        TraceableItem oLineTraceableItem = new TraceableItem();
                                                        oLineTraceableItem.TraceableTypeEnum = oTraceableItem.TraceableTypeEnum;

                                                        oLineTraceableItem.TraceableItemID = oTraceableItem.TraceableItemID;
                                                        oLineTraceableItem.TraceableBinItemID = oTraceableItem.TraceableBinItemID;
                                                        oLineTraceableItem.TraceableItemStatusID = oTraceableItem.TraceableItemStatusID;
                                                        oLineTraceableItem.TraceItemBatchAttributes = oTraceableItem.TraceItemBatchAttributes;
                                                        oLineTraceableItem.CurrentBinItem = oPalletItem.BinItem;
                                                        oLineTraceableItem.BoxID = oPalletItem.PackageID;
                                                        oLineTraceableItem.BoxNumber = oPalletItem.PackageNumber;
                                                        oLineTraceableItem.BoxQuantity = oTraceableItem.QuantitySelected;

                                                        oLineTraceableItem.ExpectedQuantity = oTraceableItem.QuantitySelected;
                                                        oLineTraceableItem.QuantitySelected = oTraceableItem.QuantitySelected;
                                                        oLineTraceableItem.IdentificationNo = oTraceableItem.IdentificationNo;
                                                        oLineTraceableItem.Validated = true;

                                                        item.TraceableItems.Add(oLineTraceableItem);
                                                    }

                                                    // The line's whole TraceableItems collection is
                                                    // handed on once this box's copies are in it.
                                                    item.AddValidatedSerialsToCollection(item.TraceableItems, true);
                                                }

                                                // This is the quantity still to place from this
                                                // entry; once none is left, the remaining lines are
                                                // skipped. If every matching line fills first, the
                                                // leftover is not added anywhere.
                                                quantityToRemove = quantityToRemove - quantityDif;

                                                if (quantityToRemove <= 0)
                                                {
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                RequestAlert("Invalid Entry", $"Shipping Container '{Barcode.Value}' has already been scanned.", "OK", WMSoundPlayer.Sounds.Error);
                                                // This break only ends the loop over lines for the
                                                // current entry; later container entries are still
                                                // processed.
                                                break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Thrown for an entry with no matching line; entries handled
                                    // before it in this loop have already been added to their
                                    // lines.
                                    throw new Exception(string.Format("{0} '{1}' does not contain stock on this despatch.", Barcode.Type, Barcode.DisplayName));
                                }
                            }
                        }
                        else
                        {
                            throw new Exception(string.Format("{0} '{1}' is not in this warehouse or does not exist.", Barcode.Type, Barcode.DisplayName));
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
            }
        }

        #endregion

        #region Commands

        public override ICommand ItemSelectedCommand
        {
            get
            {
                try
                {                    
                    return new Command(async (item) =>
                    {
                        // The tapped row is cast to ReceiveListItem, and only traceable lines with
                        // a non-zero quantity open serial amendment.
                        var item1 = (ReceiveListItem)item;
                        if (item1.IsTraceable && item1.QuantitySelected != 0)
                        {
                            await item1.AmendSerials(false);                            
                        }
                    });
                }
                catch (Exception ex)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
                    //for compiler
                    return null;
                }
            }
        }

        public ICommand ConfirmCommand
        {
            get
            {
                // A new command is built on each read of the property.
                return new Command(async () =>
                {
                    try
                    {
                        // Confirmation needs at least one line with a positive quantity and no
                        // line flagged for missing serials; either failure raises an alert and
                        // stops before the question.
                        if (ReceiptItems.Any(c => c.QuantitySelected > 0) == false)
                        {
                            RequestAlert("Validation Error", "No items selected for amend despatch.", "OK", WMSoundPlayer.Sounds.Attention);
                            return;
                        }
                        if (ReceiptItems.Any(c => c.InvalidSerials) == true)
                        {
                            RequestAlert("Validation Error", "Some items require serial numbers.", "OK", WMSoundPlayer.Sounds.Attention);
                            return;
                        }

                        MessagingService.Current.SendMessage("DisplayQuestion",
                            new MessagingServiceQuestion
                            {
                                Title = "Confirm",
                                Question = "Would you like to amend despatch of these items?",
                                Positive = "Yes",
                                Negative = "No",
                                OnCompleted = async (proceed) =>
                                {
                                    if (proceed)
                                    {
                                        // The answer callback is its own async delegate, so its
                                        // errors are handled here rather than by the outer catch.
                                        try
                                        {
                                            Func<Task> action = async () =>
                                            {
                                                // Posting comes first: if it throws, the page stays
                                                // open and no refresh message goes out; on success,
                                                // the sales order list is told to refresh after the
                                                // page closes.
                                                await DataService.PostAmendDespatchLines(SOPOrderReturn, ReceiptItems);
                                                await PopAsync();
                                                MessagingCenter.Send(new object(), "SalesOrdersListRefresh");
                                            };

                                            await LoadAction(action, "Amending Despatch");
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorHandler.HandleError(ex, "");
                                        }
                                    }
                                }
                            });
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "");
                    }
                });
            }
        }

        #endregion
    }
}
