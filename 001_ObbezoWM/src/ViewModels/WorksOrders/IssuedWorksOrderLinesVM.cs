/*
 * Backs a list screen of the components already issued to one works order and lets the user issue
 * more stock to it or un-issue what is listed. To issue, the user is asked for a change reason,
 * which is stored in a field; then a bin-and-stock picker opens and hands its selection back to
 * IssueAction, which sends one add request per picked bin item and then announces
 * "WorksOrderIssued". That order matters: IssueAction reads the stored reason, so it must only run
 * after a reason has been chosen. Un-issuing turns every listed line into a selection for a
 * grouped transfer page, and scanning a barcode here only raises an alert.
 */
using SQLite;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Objects.WorksOrders.Requests;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using FormsToolkit;
using XModels = Obbezo.WM.Models.Objects.WorksOrders;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.ViewModels.Stock;
using Obbezo.WM.Views;
using Obbezo.WM.Views.Stock;

namespace Obbezo.WM.ViewModels.WorksOrders
{
    public class IssuedWorksOrderLinesVM : WHListVM<WorksOrderAllocationLine>
    {
        /// <summary>
        /// Backing field for WorksOrder; IssueAction reads its WorksOrderID for every request.
        /// </summary>
        WorksOrderBasic gmo;
        /// <summary>
        /// Set in the reason prompt's callback, before the picker opens, and read later by
        /// IssueAction for each request's ChangeReasonID.
        /// </summary>
        WorksOrderLineChangeReason WorksOrderLineChangeReason;

        public IssuedWorksOrderLinesVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) :
            base(ds, repo, errorHandler)
        {
        }

        public WorksOrderBasic WorksOrder
        {
            get { return gmo; }
            set
            {
                // Skips the change notification when the same order is assigned again, so bound
                // views do not refresh for nothing.
                if (object.Equals(gmo, value))
                    return;

                gmo = value;
                OnPropertyChanged(nameof(WorksOrder));
            }
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                // Each read returns a new command that does nothing, so tapping a row here has no
                // effect.
                return new Command(() =>
                {
                });
            }
        }

        #region load data

        protected override Task<IEnumerable<WorksOrderAllocationLine>> LoadDataInternal()
        {
            // Returns an already completed task whose result is null instead of fetching lines.
            return Task.FromResult<IEnumerable<WorksOrderAllocationLine>>(null);
        }

        public override string LoadingMessage
        {
            get
            {
                return "Loading Issued Works Order Lines";
            }
        }

        #endregion

        #region Input Events

        public async Task HandleScan(Barcode Barcode)
        {
            // Any scan on this screen gets the same error alert, whatever the barcode holds.
            RequestAlert("No Stock Actions",
                "There are no actions to perform on Issued Items.",
                "OK",
                WMSoundPlayer.Sounds.Error);

        }

        public ICommand AddIssuedItems
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // The permission flag defaults to true when it was never stored, so access
                        // is granted unless the flag was saved as false.
                        if(!Preferences.Get("AccessWOPIssue", true))
                        {
                            RequestAlert("Add Issued Components",
                                "You do not have permission to add issued works order components.",
                                "OK",
                                WMSoundPlayer.Sounds.None);

                            return;
                        }
                    

                        // Reasons are fetched again on every run of the command, so the prompt
                        // lists the server's current set.
                        var WorksOrderLineChangeReasons = await DataService.GetWorksOrderLineChangeReasons();

                        MessagingService.Current.SendMessage("DisplayBlockingQuestion",
                                            new MessagingServiceChoice
                                            {
                                                Items = (from s in WorksOrderLineChangeReasons select s.ChangeReason).ToArray(),
                                                Title = "Select Reason",
                                                Cancel = CANCEL,
                                                OnCompleted = async (result) =>
                                                {
                                                    if (result != CANCEL)
                                                    {
                                                        // The reason is found again by matching its text, so
                                                        // if two reasons share the same text the first in
                                                        // the list is used.
                                                        WorksOrderLineChangeReason = (from w in WorksOrderLineChangeReasons
                                                                                      where w.ChangeReason == result
                                                                                      select w).FirstOrDefault();

                                                        // IssueAction is passed as the callback that
                                                        // receives the bin items the user picks.
                                                        await PushAsync(new BinAndStockSelection(IssueAction,
                                                            false,
                                                            null,
                                                            false,
                                                            Models.Stock.StockQuantityRecord.FunctionTypes.WorksOrderIssue));
                                                    }
                                                }
                                            });
                    }
                    catch (Exception ex)
                    {
                        // Errors from the fetch or the prompt are passed to the handler and the
                        // command ends quietly.
                        ErrorHandler.HandleError(ex, "", false);
                    }
                });
            }
        }

        const string UNISSUEITEMS = "Un-Issue Items";
        const string CANCEL = "Cancel";

        public ICommand ActionIssuedItems
        {
            get
            {
                // The action list is rebuilt on each run, so an action is offered only if its
                // command can run at that moment.
                return new NoOverlapCommand(new Command(() =>
                 {
                     var actions = new Dictionary<string, ICommand>();
                     if (UnIssueItemsCommand.CanExecute(null))
                     {
                         // With no action added, the prompt shows only Cancel.
                         actions.Add(UNISSUEITEMS, UnIssueItemsCommand);
                     }

                     MessagingService.Current.SendMessage("DisplayBlockingQuestion",
                                         new MessagingServiceChoice
                                         {
                                             Items = actions.Keys.ToArray(),
                                             Title = "Actions",
                                             Cancel = CANCEL,
                                             OnCompleted = (result) =>
                                             {
                                                 // Cancel and any text that is not a key match
                                                 // nothing, so nothing runs.
                                                 if (actions.Keys.Contains(result))
                                                 {
                                                     actions[result].Execute(null);
                                                 }
                                             }
                                         });
                 }));
            }
        }

        public async void IssueAction(List<BinItemSelection> items)
        {
            try
            {
                // All requests run inside LoadAction with the "Adding to works order" message; a
                // throw inside ends the loop, so items after a failing one are not sent.
                await LoadAction(async () =>
                {
                    foreach (var r in items)
                    {
                        // One request per picked bin item; for example, picking two bins sends two
                        // separate AddIssuedStockToWorksOrder calls.
                        var rt = new AddUpdateWorksOrderLineModel();
                        rt.WorksOrderID = this.WorksOrder.WorksOrderID;
                        rt.BinItemID = r.BinItem.BinItemID;
                        rt.Quantity = r.QuantitySelected;
                        rt.ChangeReasonID = WorksOrderLineChangeReason.ChangeReasonID;
                        // Each batch or serial item picked for the bin goes into the request with
                        // its own quantity and stock item.
                        rt.TraceableItems = r.TraceableItems.Select(ti => new TraceableItemToWorksOrderLineUpdate()
                        {
                            Quantity = ti.QuantitySelected,
                            TraceableItemID = ti.TraceableItemID,
                            IdentificationNo = ti.IdentificationNo,
                            StockItemID = ti.StockItem.StockItemID
                        }).ToList();

                        if (rt.TraceableItems.Select(w => w.TraceableItemID == 0).Count() > 0)
                        {
                            foreach (var ti in rt.TraceableItems)
                            {
                                // A picked batch or serial item with an ID of 0 raises an
                                // exception, which stops this item and any after it from being
                                // sent.
                                if (ti.TraceableItemID == 0)
                                {
                                    throw new Exception($"TraceableItemID for batch/serial item '{ti.IdentificationNo} is 0 in method Obbezo.WM.ViewModels.WorksOrders.ActionWorksOrderVM.IssueAction()");
                                }
                            }
                        }

                        await DataService.AddIssuedStockToWorksOrder(rt);
                    }
                }, "Adding to works order", null);


                // Other views listening for "WorksOrderIssued" can reload once the requests are
                // done.
                MessagingCenter.Send<object>(new object(), "WorksOrderIssued");

                MessagingService.Current.SendMessage("DisplayToast",
                    new ToastRequest(ToastRequest.ToastType.Success, "Success",
                        "Item added to works order.", 3));


            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, "", false);
            }
        }

        public ICommand UnIssueItemsCommand
            => new RelayCommand(() => UnIssueItems());

        private async void UnIssueItems()
        {
            try
            {
                // The same permission flag and default as for issuing.
                if (!Preferences.Get("AccessWOPIssue", true))
                {
                    RequestAlert("Un-Issue",
                        "You do not have permission to un-issue works order components.",
                        "OK",
                        WMSoundPlayer.Sounds.None);

                    return;
                }

                if (ListItems.Count() > 0)
                {
                    List<BinItemSelection> selection = new List<BinItemSelection>();
                    foreach (var i in ListItems)
                    {
                        // Every listed line becomes a selection, with its issued quantity as the
                        // amount requested; for example, a line with 5 issued asks for 5 to be
                        // returned.
                        var bin = new BinItemSelection(i.StockItem, i.BinItem);
                        bin.StockUnitQuantityRequested = i.IssuedQuantity;
                        // Keeps the works order line ID so the transfer page can tie each returned
                        // quantity to its line.
                        bin.WorksOrderLineID = i.WorksOrderLineID;
                        // Turns off the allocated and picked figures on the transfer page for
                        // these selections.
                        bin.ShowQuantityAllocatedFigure = false;
                        bin.ShowQuantityPickedFigure = false;
                        selection.Add(bin);
                    }

                    // The location shown comes from the first line's bin only, even when lines sit
                    // in different bins.
                    var location = ListItems.FirstOrDefault().BinItem.Name;

                    await PushAsync(new TransferStockGrouped(location,
                                                        selection,
                                                        "Un-Issue",
                                                        StockListReason.UnIssueWorksOrder));
                }
                else
                {
                    // Reached when the list is empty, so the transfer page is never opened without
                    // lines.
                    RequestAlert(UNISSUEITEMS,
                        "No issued stock is available to un-issue.",
                        "OK",
                        WMSoundPlayer.Sounds.Error);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex, "", false);
            }

        }

        #endregion
    }
}
