/*
 * Drives the screen for receiving one stock transfer: it loads the transfer's lines from the data
 * service, lets scans raise line quantities or select serial numbers, and posts the receipt.
 * LoadDataInternal fills ReceiptItems and hands the lines to the base list loader.
 * ActionReceiptItems offers only the print, confirm and confirm-into-bin actions whose CanExecute
 * holds. A confirm runs OnConfirm, which validates and asks the user. On Yes it calls
 * ConfirmReceipt, which picks the bin target, and then ConfirmReceiptInternal, which posts and
 * reacts to the result. Toggling HideFullyReceivedLines re-runs FilterList through the
 * PropertyChanged handler added in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.StockTransfer
{
    public class ReceiveStockTransferReceiveVM : WHListVM<ReceiveListItem>, IScanHandler
    {
        /// <summary>
        /// Autofac can supply this delegate, filling the constructor's other parameters from the
        /// container so a caller passes only the transfer.
        /// </summary>
        public delegate ReceiveStockTransferReceiveVM Factory(Models.Objects.StockTransferModel stockTransfer);

        #region Properties

        /// <summary>
        /// These strings are the menu labels in ActionReceiptItems and also the values its callback
        /// compares against, so one edit changes both sides; LABELS is also reused as an alert
        /// title in validation.
        /// </summary>
        private const string CANCEL = "Cancel";
        private const string LABELS = "Print Labels";
        private const string CONFIRM = "Confirm Receipt";
        private const string CONFIRM_INTO_BIN = "Confirm Receipt (Direct to Bin)";

        private Models.Objects.StockTransferModel stockTransfer;
        private List<ReceiveListItem> receiptItems;
        /// <summary>
        /// Starts true, so once FilterList runs, lines with no expected quantity are hidden.
        /// </summary>
        private bool hideFullyReceivedLines = true;

        public Models.Objects.StockTransferModel StockTransfer{get { return stockTransfer; }
            set
            {
                // Skips the change notification when the same reference is assigned again.
                if (Equals(stockTransfer, value))
                {
                    return;
                }

                stockTransfer = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the lines as returned by the data service; stock-item scans, validation and the
        /// posted receipt all read this list.
        /// </summary>
        private List<ReceiveListItem> ReceiptItems
        {
            get { return receiptItems; }
            set
            {
                if (Equals(receiptItems, value))
                {
                    return;
                }

                receiptItems = value;
                OnPropertyChanged();
            }
        }

        public bool HideFullyReceivedLines
        {
            get { return hideFullyReceivedLines; }
            set
            {
                // Because equal values return early, the handler re-filters only on a real toggle.
                if (hideFullyReceivedLines == value)
                {
                    return;
                }

                hideFullyReceivedLines = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True when any line flagged for labels has printed fewer than it has selected, e.g. 3
        /// selected and 2 printed; 3 selected and 4 printed gives false.
        /// </summary>
        public bool LabelsToPrint { get { return ListItems.Any(c => c.PrintLabels && c.PrintedLabelQuantity < c.QuantitySelected); } }

        public override string LoadingMessage => "Loading Transfer Items";

        #endregion

        #region Constructors

        public ReceiveStockTransferReceiveVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, Models.Objects.StockTransferModel stockTransfer) : base(ds, repo, errorHandler)
        {
            try
            {
                // The handler stays attached for the life of the instance and reacts only to
                // HideFullyReceivedLines.
                this.PropertyChanged += ReceiveTransferReceiveVM_PropertyChanged;
                StockTransfer = stockTransfer;
            }
            catch (Exception e)
            {
                // The error handler is resolved from the global container here, as in every catch
                // block of this class except the one inside ConfirmReceiptInternal's load action.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        void ReceiveTransferReceiveVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HideFullyReceivedLines))
            {
                FilterList();
            }
        }

        #endregion

        #region Overrides

        protected override void FilterList()
        {
            try
            {
                // Keeps only lines whose ExpectedQuantity is above zero; zero or negative lines
                // are hidden until the flag is cleared.
                if (HideFullyReceivedLines)
                {
                    ListItems.Filter(c => c.ExpectedQuantity > 0);
                }
                else
                {
                    ListItems.ClearFilter();
                }
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }
        protected override async Task<IEnumerable<ReceiveListItem>> LoadDataInternal()
        {
            try
            {
                // Every loaded line is set to select from the current items list and to limit
                // itself to its expected quantity before the list is returned.
                ReceiptItems = await DataService.GetStockTransferLinesAsync(StockTransfer.Reference);
                foreach (var item in ReceiptItems)
                {
                    item.SelectFromCurrentItemsList = true;
                    item.IsLimitToExpectedQuantity = true;
                }
                return ReceiptItems;
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
                // After the error is reported, null goes back to the base loader instead of a
                // list.
                return null;
            }
        }

        public virtual async Task HandleScan(Barcode Barcode)
        {
            try
            {
                switch (Barcode.Type)
                {
                    case BarcodeType.StockItem:
                    case BarcodeType.Gs1:
                        // Lines are matched by StockItemID against the barcode's ForeignID.
                        var potentialItems =
                           ReceiptItems
                             .Where(w => w.StockItemID == Barcode.ForeignID)
                             .ToList();

                        ReceiveListItem lineToUpdate = null;

                        // Prefers the first line still short of its expected quantity; if all
                        // matches are full, the first match takes the extra unit. Example: lines
                        // at 5 of 5 and 1 of 3 send the scan to the second; at 5 of 5 and 3 of 3
                        // it goes to the first, over-receiving it.
                        if (potentialItems.Count > 0)
                        {
                            var itemsRemaining = potentialItems.Where(c => c.ExpectedQuantity > c.QuantitySelected);
                            if (itemsRemaining.Count() > 0)
                            {
                                lineToUpdate = itemsRemaining.First();
                            }
                            else
                            {
                                lineToUpdate = potentialItems.First();
                            }
                        }

                        if (lineToUpdate != null)
                        {
                            // Traceable data from the barcode is recorded on the line before the
                            // quantity command runs with the same barcode.
                            await lineToUpdate.AddComplexTraceableToStockQuantityRecord(Barcode, false);
                            lineToUpdate.IncreaseQuantityCommand.Execute(Barcode);
                            WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                        }
                        else
                        {
                            // The item code is looked up only to name it in the message; if the
                            // local repository has no such item the code is null and the quotes
                            // print empty. The throw skips SetSelectedItem and lands in the catch
                            // below.
                            var code = (await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == Barcode.ForeignID))?.ItemCode;
                            throw new Exception("Stock Item '" + code + "' not found on this transfer.");
                        }

                        SetSelectedItem(lineToUpdate);
                        break;
                    case BarcodeType.Location:
                        // Location barcodes are rejected here through the same catch and error
                        // handler.
                        throw new Exception("Location " + Barcode.DisplayName + " is not a valid selection.");
                    case BarcodeType.TraceableItem:
                    case BarcodeType.ID:

                        // ID and traceable barcodes are matched against the serial numbers of
                        // serial-tracked lines, comparing trimmed text on both sides.
                        var exists = false;
                        foreach (var item in ListItems)
                        {
                            if (item.StockItem.TraceableType == TraceableType.Serial)
                            {
                                foreach (var traceableItem in item.TraceableItems)
                                {
                                    if (traceableItem.IdentificationNo.Trim() == Barcode.DisplayName.Trim())
                                    {
                                        exists = true;
                                        if (!traceableItem.SerialSelected)
                                        {
                                            // A free serial is taken only while the line can still
                                            // increase: its quantity is set to 1, it is marked
                                            // selected and the line's count rises by one.
                                            if (item.CanIncreaseQuantity)
                                            {
                                                traceableItem.QuantitySelected = 1;
                                                traceableItem.SerialSelected = true;
                                                item.QuantitySelected++;
                                                // This leaves only the serial loop; the outer loop
                                                // stops at the exists check below.
                                                break;
                                            }
                                            else
                                            {
                                                RequestAlert("Already Selected", "Expected quantity of '" + item.Code + "' already selected.", "OK", WMSoundPlayer.Sounds.Error);
                                            }
                                        }
                                        else
                                        {
                                            RequestAlert("Already Selected", "Serial number '" + Barcode.DisplayName + "' is already selected.", "OK", WMSoundPlayer.Sounds.Error);
                                        }
                                    }
                                }
                            }

                            // Any match sets exists, including the alert cases, so the first line
                            // holding the serial ends the search.
                            if (exists)
                            {
                                break;
                            }
                        }

                        // Reached only when no serial-tracked line holds the scanned number;
                        // barcode types not named in the switch fall through with no action.
                        if (!exists)
                        {
                            RequestAlert("Not Recognised", "Barcode '" + Barcode.DisplayName + "' not recognised for this transfer.", "OK", WMSoundPlayer.Sounds.Error);

                        }

                        break;
                }
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        public virtual ICommand ActionReceiptItems
        {
            get
            {
                // A fresh command is built on each read, and the menu is built from each action's
                // CanExecute at the moment it is tapped.
                return new Command(async () =>
                {
                    List<string> validActions = new List<string>();
                    if (PrintLabelsCommand.CanExecute(null))
                    {
                        validActions.Add(LABELS);
                    }

                    if (ConfirmCommand.CanExecute(null))
                    {
                        validActions.Add(CONFIRM);
                    }

                    if (ConfirmIntoBinCommand.CanExecute(null))
                    {
                        validActions.Add(CONFIRM_INTO_BIN);
                    }

                    if (validActions.Count > 0)
                    {
                        // In the callback, Cancel or any value other than the three labels does
                        // nothing, and each chosen command's CanExecute is checked again before it
                        // runs.
                        MessagingService.Current.SendMessage("DisplayBlockingQuestion",
                            new MessagingServiceChoice()
                            {
                                Title = "Action",
                                Cancel = CANCEL,
                                Items = validActions.ToArray(),
                                OnCompleted = result =>
                                {
                                    if (result == LABELS)
                                    {
                                        if (PrintLabelsCommand.CanExecute(null))
                                        {
                                            PrintLabelsCommand.Execute(null);
                                        }
                                    }
                                    else if (result == CONFIRM)
                                    {
                                        if (ConfirmCommand.CanExecute(null))
                                        {
                                            ConfirmCommand.Execute(null);
                                        }
                                    }
                                    else if (result == CONFIRM_INTO_BIN)
                                    {
                                        if (ConfirmIntoBinCommand.CanExecute(null))
                                        {
                                            ConfirmIntoBinCommand.Execute(null);
                                        }
                                    }
                                }
                            });
                    }
                    else
                    {
                        // Shown when no action qualifies, e.g. totals do not match and no labels
                        // are outstanding.
                        RequestAlert("Receive Stock Transfers", "All stock transfer items have not been received.", CANCEL, WMSoundPlayer.Sounds.Error);
                    }
                });
            }
        }

        /// <summary>
        /// Overrides the base selection command with one that does nothing, so tapping a row has no
        /// effect here.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command(() =>
        {
        });

        public virtual ICommand PrintLabelsCommand
        {
            get { return new RelayCommand(async () => await OnPrintLabels(), () => LabelsToPrint, this); }
        }

        public virtual ICommand ConfirmCommand
        {
            // Enabled only when total expected equals total selected across all lines, e.g. lines
            // expecting 5 and 3 with 6 and 2 selected give 8 and 8 and pass, though neither line
            // matches on its own.
            get { return new RelayCommand(async () => await OnConfirm(), () => ListItems.Sum(s => s.ExpectedQuantity) == ListItems.Sum(s => s.QuantitySelected), this); }
        }

        public virtual ICommand ConfirmIntoBinCommand
        {
            // Same totals rule as ConfirmCommand, but it passes true so ConfirmReceipt goes
            // through bin selection.
            get { return new RelayCommand(async () => await OnConfirm(true), () => ListItems.Sum(s => s.ExpectedQuantity) == ListItems.Sum(s => s.QuantitySelected), this); }
        }

        #endregion

        #region Command Action Methods

        public virtual async Task OnConfirm(bool intoSpecificBin = false)
        {
            try
            {
                // Validation shows its own alert, so a failure returns without further message.
                if (!await ValidateStockTransferReceive()) return;

                string message;
                // Example: a line with 4 selected against 3 expected switches the prompt to the
                // over-receipt warning.
                if (ReceiptItems.Any(c => c.QuantitySelected > c.ExpectedQuantity && c.QuantitySelected > 0))
                {
                    message = "Some items will be over-received, do you wish to proceed?";
                }
                else
                {
                    message = "Would you like to receive these items?";
                }

                // The question is sent and OnConfirm returns at once; the receipt runs later,
                // inside the callback, only if the user answers Yes.
                MessagingService.Current.SendMessage("DisplayQuestion", new MessagingServiceQuestion
                {
                    Title = "Confirm",
                    Question = message,
                    Positive = "Yes",
                    Negative = "No",
                    OnCompleted = async proceed =>
                    {
                        if (proceed)
                        {
                            await ConfirmReceipt(intoSpecificBin);
                        }
                    }
                });
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }
        
        async Task OnPrintLabels()
        {
            
        }

        async Task<bool> ValidateStockTransferReceive()
        {
            try
            {
                // Serial problems are checked before labels, and the first failure alerts and
                // returns false.
                if (ReceiptItems.Any(c => c.InvalidSerials))
                {
                    RequestAlert("Validation Error", "Some items require serial numbers.", "OK",
                        WMSoundPlayer.Sounds.Attention);
                    return false;
                }

                // Requires printed labels to equal the selected quantity exactly, which is
                // stricter than LabelsToPrint: 3 selected with 4 printed fails here while
                // LabelsToPrint is false.
                if (ReceiptItems.Any(c => c.PrintLabels && c.PrintedLabelQuantity != c.QuantitySelected))
                {
                    RequestAlert(LABELS, "Some items require label printing.", "OK", WMSoundPlayer.Sounds.Attention);
                    return false;
                }
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
                return false;
            }

            return true;
        }

        private async Task ConfirmReceipt(bool intoSpecificBin)
        {
            try
            {
                if (intoSpecificBin)
                {
                    // Only lines with a stock item and a selected quantity above zero decide which
                    // picker is shown.
                    var items = ReceiptItems.Where(c => c.StockItemID > 0 && c.QuantitySelected > 0);
                    if (items.Count() > 1)
                    {
                        // With more than one such line a single target bin is chosen for all of
                        // them, and its name is posted as the override.
                        await PushAsync(new SelectSingleBin(async result =>
                        {
                            await ConfirmReceiptInternal(result.BinName);
                        },false,true,false, 0, "", 0, "", "Select Target Bin", "Scan a Bin Location" ));
                    }
                    else
                    {
                        var item = items.FirstOrDefault();
                        if (item != null)
                        {
                            // With exactly one line, the enquiry screen for that item supplies the
                            // bin, and the returned result asks that screen to close.
                            await PushAsync(new StockItemEnquiry(async binItem =>
                            {
                                await ConfirmReceiptInternal(binItem.Name);
                                return new BinActionResult() { CloseForm = true };
                            }, "Confirming Receipt", item.StockItemID));
                        }
                        else
                        {
                            // If no line qualifies, the receipt is posted with no bin override.
                            await ConfirmReceiptInternal();
                        }
                    }
                }
                else
                {
                    await ConfirmReceiptInternal();
                }
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }


        /// <summary>
        /// An empty override means no specific bin, and it also decides below whether the page
        /// closes or reloads.
        /// </summary>
        async Task ConfirmReceiptInternal(string binTargetOverride = "")
        {
            try
            {
                await LoadAction(async () =>
                {
                    try
                    {
                        // The whole post runs inside LoadAction with the given busy message; the
                        // transfer, all loaded lines and the override are sent together.
                        var result = await DataService.PostStockTransferReceipt(StockTransfer, ReceiptItems, binTargetOverride);
                        switch (result.Result)
                        {
                            case Obbezo.WM.Models.Objects.Stock.Responses.ReceiptResult.SuccessResult.Success:
                                MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", "Transfer " + StockTransfer.Reference + " Received",3));
                                // Without an override the page is closed; with one the list is
                                // reloaded and the page stays open.
                                if (string.IsNullOrEmpty(binTargetOverride))
                                {
                                    await PopAsync();
                                }
                                else
                                {
                                    await this.LoadData(true);
                                }
                                
                                // Sent with a new plain object as sender, so subscribers must
                                // listen with sender type object to receive it.
                                MessagingCenter.Send(new object(), "StockTransferReceived");
                                break;
                            case Obbezo.WM.Models.Objects.Stock.Responses.ReceiptResult.SuccessResult.PartialReceipt:
                                RequestAlert("Partial Receipt", "Some items did could not be received, refreshing the list.", "Ok",  WMSoundPlayer.Sounds.Error);
                                // On a partial receipt the list is reloaded so the user sees what
                                // is still outstanding.
                                await this.LoadData(true);
                                break;
                            case Obbezo.WM.Models.Objects.Stock.Responses.ReceiptResult.SuccessResult.NoItemsReceived:
                                // Nothing was received, so the list is left as it is.
                                RequestAlert("Error", "No items were received.", "Ok", WMSoundPlayer.Sounds.Error);
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors from the post are handled here with the injected handler, so they
                        // do not reach the outer catch.
                        ErrorHandler.HandleError(e);
                    }
                }, "Receiving Stock Transfer");
            }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
            }
        }

        #endregion
    }
}
