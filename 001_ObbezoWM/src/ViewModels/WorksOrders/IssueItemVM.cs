/*
 * Drives issuing one pick-list item against a works order allocation line. Setup must run first:
 * it stores the PickListItem and WorksOrderAllocationLine and, for stock lines whose item is
 * missing or traceable, creates a SelectSerialsVM. HandleScan sends matching stock barcodes into
 * the pick item's quantity handling and passes other barcode types to that serial selector.
 * ConfirmIssueCommand validates the selection, copies the selected quantity and traceable items
 * onto the allocation line, posts it through the data service, broadcasts "WorksOrderIssued" and
 * pops the page. Setup, HandleScan and the command each report exceptions to the resolved
 * IErrorHandler instead of throwing them.
 */
using System;
using System.Collections.Generic;
using FormsToolkit;
using Xamarin.Forms;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.ViewModels.Stock;
using System.Threading.Tasks;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Interfaces;
using System.Windows.Input;
using Obbezo.WM.Models.WorksOrders;
using System.Linq;
using Obbezo.WM.Classses;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Classes;
using MessagingServiceAskInput = Obbezo.WM.Models.Classes.Messaging.MessagingServiceAskInput;

namespace Obbezo.WM.ViewModels.WorksOrders
{
    public class IssueItemVM : WHNavigationViewModel, IScanHandler
    {
        #region Properties
        /// <summary>
        /// Only Setup assigns these private setters, and each setter raises PropertyChanged only
        /// when Equals reports a different value.
        /// </summary>
        private PickListItem _PickListItem;
        public PickListItem PickListItem
        {
            get { return _PickListItem; }
            private set { if (Equals(_PickListItem, value)) return; _PickListItem = value; OnPropertyChanged("PickListItem"); }
        }
        
        private WorksOrderAllocationLine _WorksOrderAllocationLine;
        public WorksOrderAllocationLine WorksOrderAllocationLine
        {
            get { return _WorksOrderAllocationLine; }
            private set { if (Equals(_WorksOrderAllocationLine, value)) return; _WorksOrderAllocationLine = value; OnPropertyChanged("WorksOrderAllocationLine"); }
        }

        /// <summary>
        /// Stays null unless Setup's traceable condition holds, and HandleScan's default branch
        /// relies on that null to ignore non-stock barcode types.
        /// </summary>
        private SelectSerialsVM _SelectSerialsVM;
        public SelectSerialsVM SelectSerialsVM 
        {
            get { return _SelectSerialsVM; }
            private set { if (Equals(_SelectSerialsVM, value)) return; _SelectSerialsVM = value; OnPropertyChanged("SelectSerialsVM"); }
        }

        #endregion

        #region Constructor and Setup

        public IssueItemVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        { }

        /// <summary>
        /// Call before HandleScan or ConfirmIssue, because both read PickListItem and
        /// WorksOrderAllocationLine directly.
        /// </summary>
        public void Setup(PickListItem oPickListItem, WorksOrderAllocationLine oWorksOrderAllocationLine)
        {
            try
            {
                PickListItem = oPickListItem;
                WorksOrderAllocationLine = oWorksOrderAllocationLine;
                // A null StockItem counts as traceable here, so a stock line with no item still
                // gets a serial selector. A stock line whose item has TraceableType.None gets
                // none, and non-stock lines never get one.
                if(oPickListItem.LineType == PickListItem.LineTypeEnum.StockLine && (oPickListItem.StockItem == null || oPickListItem.StockItem?.TraceableType != TraceableType.None))
                {
                    // Resolves the registered factory delegate from the Autofac container and
                    // calls it with the pick item and true.
                    SelectSerialsVM = AppContainer.Container.Resolve<SelectSerialsVM.Factory>()(PickListItem,true);
                }
            }
            catch (Exception ex)
            {
                // The failure is reported rather than thrown, so the caller continues with
                // whatever properties were assigned before it.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #endregion

        #region Methods

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.StockItem:
                    case BarcodeType.Complex:

                        // Only a barcode whose ForeignID matches the pick item's stock item
                        // changes the quantity. Any other ID falls to the lookup below, which only
                        // chooses the warning text.
                        if (barcode.ForeignID == PickListItem.StockItem?.StockItemID)
                        {
                            // CanExecute gates every matching scan. When it returns false the scan
                            // is reported as not required and nothing is changed.
                            if (PickListItem.IncreaseQuantityCommand.CanExecute(null))
                            {
                                if (barcode.Type == BarcodeType.Complex)
                                {
                                    // Complex barcodes first pass their traceable data to the pick
                                    // item, then still reach BarcodeScanned and the increase
                                    // command below.
                                    await PickListItem.AddComplexTraceableToStockQuantityRecord(barcode);
                                }
                                else
                                {
                                    // A fractional requested quantity triggers a typed entry: 2.5
                                    // % 1 is 0.5, so the user is asked, while 3 % 1 is 0, so the
                                    // scan just runs the increase command.
                                    if(PickListItem.QuantityRequested % 1 > 0)
                                    {
                                        // Bridges the dialog's OnCompleted callback to an
                                        // awaitable task, so the increase command runs only after
                                        // the user has answered.
                                        TaskCompletionSource<bool> TaskComplete = new TaskCompletionSource<bool>();

                                        MessagingService.Current.SendMessage("DisplayAskInput", new MessagingServiceAskInput {
                                            Title = "Enter Quantity",
                                            Question = $"Expected quantity: {PickListItem.QuantityRequested:G29}",
                                            CurrentValue = $"Current - {PickListItem.QuantitySelected}",
                                            InputType = Keyboard.Numeric,
                                            OnCompleted = (result) => {
                                                try
                                                {
                                                    // Stores one less than the entered value, so
                                                    // entering 5 sets QuantitySelected to 4 before
                                                    // IncreaseQuantityCommand runs. Non-numeric text
                                                    // makes decimal.Parse throw, which TrySetException
                                                    // passes to the await below, so the outer catch
                                                    // reports it and the command is skipped.
                                                    if (!string.IsNullOrEmpty(result))
                                                    {
                                                        PickListItem.QuantitySelected = decimal.Parse(result) - 1;
                                                    }
                                                    else
                                                    {
                                                        // An empty answer sets QuantitySelected to -1 before
                                                        // the increase command runs.
                                                        PickListItem.QuantitySelected = -1;
                                                    }

                                                    TaskComplete.TrySetResult(true);
                                                }
                                                catch (Exception ex)
                                                {
                                                    TaskComplete.TrySetException(ex);
                                                }
                                                }
                                        });
                                        
                                        // Scan handling waits here until the dialog calls
                                        // OnCompleted.
                                        await TaskComplete.Task;
                                    }                                    
                                }
   
                                // Records the raw value before the command executes, so the
                                // command can read it alongside the barcode parameter.
                                PickListItem.BarcodeScanned = barcode.Value;
                                PickListItem.IncreaseQuantityCommand.Execute(barcode);
                            }
                            else
                            {
                                this.RequestAlert("Attention", "The scanned item is not required.", "OK", WMSoundPlayer.Sounds.Warning);
                            }
                        }
                        else
                        {
                            // The local lookup only decides between two warnings: naming the wrong
                            // known item, or reporting an unknown one.
                            var di = await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == barcode.ForeignID);
                            if (di != null)
                            {
                                this.RequestAlert("Attention", $"Item {di.ItemCode} is not currently being issued, please select Item {PickListItem.StockItem?.ItemCode}", "Ok", WMSoundPlayer.Sounds.Warning);
                            }
                            else
                            {
                                 this.RequestAlert("Attention", $"Item not recognised, please select Item {PickListItem.StockItem?.ItemCode}", "Ok", WMSoundPlayer.Sounds.Error);
                            }
                        }
                        break;
                    default:
                        // Serial, location and other non-stock barcode types reach the selector
                        // only when one was created in Setup and the item's tap handler allows
                        // selection.
                        if (this.SelectSerialsVM != null)
                        {
                            if (await PickListItem.StockItem.ItemCanTapHandler.CanTapSelection(PickListItem.StockItem))
                            {
                                await SelectSerialsVM.HandleScan(barcode);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Each read builds a new Command that always confirms with messages shown.
        /// </summary>
        public ICommand ConfirmIssueCommand
        {
            get
            {
                return new Command(async () => {
                    try
                    {
                        await ConfirmIssue(true);
                    }
                    catch (Exception ex)
                    {
                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                    }
                });
            }
        }

        #endregion

        #region Async Methods

        /// <summary>
        /// Validates first, then asks before a short issue. For example, 3 selected of 5 requested
        /// prompts the user, and answering No leaves the allocation line untouched.
        /// </summary>
        private async Task ConfirmIssue(bool showMessages)
        {
            try
            {
                if(ValidateIssue(showMessages))
                {
                    bool DoIssue = true;
                    if(PickListItem.QuantitySelected < PickListItem.QuantityRequested)
                    {
                        DoIssue = await this.RequestYesNo("Pick", $"Quantity selected is less than the quantity to issue. {Environment.NewLine}{Environment.NewLine}Do you wish to continue?");
                    }
                    if (DoIssue)
                    {
                        // The allocation line is changed before posting, so these values stay on
                        // the shared object even if the post fails.
                        WorksOrderAllocationLine.AllocatedQuantity = PickListItem.QuantitySelected;
                        WorksOrderAllocationLine.TraceableItems = PickListItem.TraceableItems;
                        
                        // The data service takes a list, so the single line is wrapped in a
                        // one-element list.
                        var WorksOrderAllocationLines = new List<WorksOrderAllocationLine>();
                        WorksOrderAllocationLines.Add(WorksOrderAllocationLine);

                        await LoadAction(async () =>
                        {
                            await DataService.PostIssueWorksOrderAllocations(WorksOrderAllocationLines);
                        },
                       "Issuing Works Order Item");

                        // The sender type is inferred as object, so a subscriber must subscribe
                        // with object as its sender type to receive this message.
                        MessagingCenter.Send(new object(), "WorksOrderIssued");

                        MessagingService.Current.SendMessage<ToastRequest>("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", $"Item {PickListItem.Code} Issued", 3));
                        WMSoundPlayer.PlaySound(WMSoundPlayer.Sounds.Success);
                        // The page is popped only after the post, broadcast, toast and sound have
                        // run.
                        await PopAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #endregion

        #region Private Methods 
        /// <summary>
        /// Checks run in order and the first failure returns false. Selecting more than requested
        /// passes only when CatchWeightEnabled, for example 10.4 against 10.
        /// </summary>
        private bool ValidateIssue(bool showMessages)
        {
            try
            {
                if (PickListItem.QuantitySelected > PickListItem.QuantityRequested && !PickListItem.CatchWeightEnabled)
                {
                    if (showMessages)
                    {
                        this.RequestAlert("Validation Error", "Selected quantity exceeds quantity required.", "OK", WMSoundPlayer.Sounds.Attention);
                    }
                    return false;
                }
                if (PickListItem.InvalidSerials)
                {
                    if (showMessages)
                    {
                        this.RequestAlert("Validation Error", "Serial Number quantity does not match selected quantity.", "OK", WMSoundPlayer.Sounds.Attention);
                    }
                    return false;
                }
                // A null TraceableItems list passes this check. Unlike the other checks, its alert
                // is shown whatever showMessages is.
                if (PickListItem.TraceableItems?.Any(a => a.IdentificationNo == "Unassigned") == true)
                {
                    this.RequestAlert("Pick", "Cannot issue unassigned items", "OK", WMSoundPlayer.Sounds.Attention);
                    return false;
                }
                // Stock lines must have a bin chosen before they can be issued, while other line
                // types skip this check.
                if (PickListItem.LineType == PickListItem.LineTypeEnum.StockLine && PickListItem.BinItem == null)
                {
                    if (showMessages)
                    {
                        this.RequestAlert("Validation Error", "The bin has not been set.", "OK", WMSoundPlayer.Sounds.Attention);
                    }
                    return false;
                }

                return true;
            }
            catch
            {
                throw;
            }

        }
        #endregion
    }
}
