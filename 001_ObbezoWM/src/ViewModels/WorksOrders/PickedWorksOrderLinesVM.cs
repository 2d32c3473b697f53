/*
 * Lists a works order's picked allocation lines and lets the user issue them or put them back. A
 * stock item scan and a row tap both go to IssuePickedItem, which wraps one line in a PickListItem
 * and pushes an IssueItem page. The actions menu issues every listed line in one service call, or
 * opens a put-back page for the lines of one bin. Both issue paths check a permission flag read
 * from preferences at construction. Other listeners learn of outcomes through the MessagingCenter
 * messages "WorksOrderIssued" and "WorksOrderPicked".
 */
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views;
using Obbezo.WM.Views.WorksOrders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.WorksOrders
{
    public class PickedWorksOrderLinesVM : WHListVM<WorksOrderAllocationLine>
    {
        /// <summary>
        /// Backing field for the issue permission; the setter raises change notification only when
        /// the value actually changes.
        /// </summary>
        bool accessWOPIssue;
        bool AccessWOPIssue
        {
            get { return accessWOPIssue; }
            set
            {
                if (accessWOPIssue == value)
                    return;
                accessWOPIssue = value;
                OnPropertyChanged("AccessWOPIssue");
            }
        }

        const string ISSUEPICKED = "Issue Picked Items";
        const string PUT_AWAY = "Put Items Back";
        const string CANCEL = "Cancel";

        public PickedWorksOrderLinesVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            // When the preference has never been stored, the default of true lets the user issue.
            AccessWOPIssue = Preferences.Get("AccessWOPIssue", true);

        }

        /// <summary>
        /// Only stock item barcodes are handled; other barcode types are ignored without any
        /// message. Exceptions, such as a matched line without a stock item, go to the error
        /// handler and are not rethrown.
        /// </summary>
        public async Task HandleScan(Barcode Barcode)
        {
            try
            {
                switch (Barcode.Type)
                {
                    case BarcodeType.StockItem:
                        // If several lines share the scanned stock item, the first one in list
                        // order is used.
                        var woline = ListItems.Where(w => w.StockItem.StockItemID == Barcode.ForeignID).FirstOrDefault();
                        if (woline != null && woline.StockItemID != 0)
                        {
                            // A BinItemID of 0 means no bin has been scanned for this line yet. A
                            // scan with a bin opens the issue page with 1 already selected.
                            if (woline.BinItem.BinItemID != 0){
                                await IssuePickedItem(woline, 1);
                            }
                            else {
                                RequestAlert("No Bin Selected", "You must scan the Bin before the Stock Item", "OK", WMSoundPlayer.Sounds.Error);
                            }
                        }
                        else {
                            RequestAlert("Error", "This stock item is not required to be issued", "OK", WMSoundPlayer.Sounds.Error);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e, "", false);
            }
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                // A new command is built on every read. A tap opens the issue page with 0
                // selected, unlike a scan, which starts at 1.
                return new Command<WorksOrderAllocationLine>(async (item) => {
                    await IssuePickedItem(item, 0);
                });
            }
        }

        public ICommand ActionPickedItems
        {
            get
            {
                // The menu lists only the commands whose CanExecute returns true at the moment the
                // menu opens, keyed by their labels.
                return new NoOverlapCommand(new Command(() => {
                    var actions = new Dictionary<string, ICommand>();

                    if (IssuePickedItemsCommand.CanExecute(null))
                    {
                        actions.Add(ISSUEPICKED, IssuePickedItemsCommand);
                    }

                    if (PutAwayPickedItemsCommand.CanExecute(null))
                    {
                        actions.Add(PUT_AWAY, PutAwayPickedItemsCommand);
                    }

                    MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice
                    {
                        Items = actions.Keys.ToArray(),
                        Title = "Actions",
                        Cancel = CANCEL,
                        OnCompleted = (result) =>
                        {
                            // Cancel or any label that is not a dictionary key runs nothing.
                            if (actions.Keys.Contains(result))
                                actions[result].Execute(null);
                        }
                    });

                }));
            }
        }

        public ICommand IssuePickedItemsCommand => new RelayCommand(IssuePickedItems);
        /// <summary>
        /// This is async void, so every exception must be caught here. The permission check comes
        /// before the confirmation, and declining the confirmation posts nothing.
        /// </summary>
        async void IssuePickedItems(object nothing)
        {
            try
            {
                if (!AccessWOPIssue)
                {
                    RequestAlert("Issue", "You do not have permission to issue works order components.", "OK", WMSoundPlayer.Sounds.None);
                    return;
                }
                if (await RequestYesNo("Confirm", "Are you sure you want to issue these Allocations?"))
                {

                    await LoadAction(async () =>
                    {
                        // All listed lines are posted together, not only a selected one.
                        await DataService.PostIssueWorksOrderAllocations(ListItems.ToList());
                    }, "Issuing Works Order Lines", null);

                    // Sent only after LoadAction has been awaited, so listeners refresh after the
                    // post.
                    MessagingCenter.Send(new object(),"WorksOrderIssued");

                    MessagingService.Current.SendMessage("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Success", "Works Order Allocations Issued Successfully", 3));
                }
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e, "", false);
            }
        }

        public ICommand PutAwayPickedItemsCommand => new RelayCommand(async () =>
        {
            await PutAwayPickedItems();
        });
        async Task PutAwayPickedItems()
        {
            try
            {
                // Each line becomes a BinItemSelection, and the selections are grouped by bin
                // name. Lines with no bin or an empty name are dropped. For example, lines in bins
                // A, A and B give two groups, while lines in A and A give one.
                var itemBinGroups = ListItems.Select(woline =>
                {
                    return new BinItemSelection(woline.StockItem, woline.BinItem)
                    {
                        AllocationID = woline.AllocationID,
                        StockUnitQuantityRequested = woline.AllocatedQuantity,
                        WorksOrderLineID = woline.WorksOrderLineID
                    };
                }).ToList().GroupBy(c => { return c.BinItem?.Name ?? ""; }).Where(c => !String.IsNullOrEmpty(c.Key));

                // One group opens its put-back page directly; several groups first ask which bin
                // to use.
                if (itemBinGroups.Count() == 1)
                {
                    // The page title is the bin name, and the page gets that group's selections
                    // with put-back mode set.
                    var page = new TransferStockGrouped(itemBinGroups.First().Key, itemBinGroups.First().Cast<BinItemSelection>().ToList(), "Put Back");
                    page.ViewModel.EnquiryMode = Obbezo.WM.Models.Classes.Enums.StockListReason.WorksOrderPutBack;

                    // Raises WorksOrderPicked again once the put-back page closes, so listeners
                    // refresh after the stock has moved.
                    page.Disappearing += async (s, e) =>
                    {
                        MessagingCenter.Send(new object(), "WorksOrderPicked");
                    };

                    await PushAsync(page);
                }
                else if (itemBinGroups.Count() > 1)
                {
                    MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice
                    {
                        Title = "Action",
                        Cancel = CANCEL,
                        Items = itemBinGroups.Select(c => c.Key).ToArray(),
                        OnCompleted = async (result) =>
                        {
                            // The choice is compared with the group keys, so Cancel or an unknown
                            // result pushes nothing.
                            if (result != CANCEL && itemBinGroups.Any(g => g.Key == result))
                            {
                                var itemBinGroup = itemBinGroups.Where(g => g.Key == result);

                                var page = new TransferStockGrouped(result, itemBinGroup.First().Cast<BinItemSelection>().ToList(), "Put Back");
                                page.ViewModel.EnquiryMode = Obbezo.WM.Models.Classes.Enums.StockListReason.WorksOrderPutBack;

                                page.Disappearing += async (s, e) =>
                                {
                                    MessagingCenter.Send(new object(), "WorksOrderPicked");
                                };

                                await PushAsync(page);
                            }
                        }
                    });
                }

                // Sent whichever branch ran, including when no line had a named bin and nothing
                // was shown.
                MessagingCenter.Send(new object(), "WorksOrderPicked");
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e, "", false);
            }
        }

        public override string LoadingMessage => "Loading Picked Works Order Lines";
        /// <summary>
        /// Returns a completed task whose result is null instead of a sequence of lines.
        /// </summary>
        protected override Task<IEnumerable<WorksOrderAllocationLine>> LoadDataInternal()
        {
            return Task.FromResult<IEnumerable<WorksOrderAllocationLine>>(null);
        }

        /// <summary>
        /// quantitySelected is 1 from a scan and 0 from a tap. The allocation id fills both
        /// ForeignID and AllocationID, and the requested quantity is the allocated quantity.
        /// </summary>
        public async Task IssuePickedItem(WorksOrderAllocationLine line, decimal quantitySelected)
        {
            try
            {
                if (!AccessWOPIssue)
                {
                    RequestAlert("Issue", "You do not have permission to issue works order components.", "OK", WMSoundPlayer.Sounds.None);
                    return;
                }
                // ItemCode and ItemDescription are read with ?. so a missing stock item leaves
                // Code and Description null here.
                PickListItem PickListItem = new PickListItem(line.StockItem, line.BinItem)
                {
                    ForeignID = line.AllocationID,
                    PickType = PickListItem.PickTypeEnum.WorksOrder,
                    StockUnitQuantityRequested = line.AllocatedQuantity,
                    QuantitySelected = quantitySelected,
                    AllocationID = line.AllocationID,
                    Code = line.StockItem?.ItemCode,
                    Description = line.StockItem?.ItemDescription,
                    WorksOrderLineID = line.WorksOrderLineID,
                    FunctionType = StockQuantityRecord.FunctionTypes.WorksOrderIssue
                };

                await PushAsync(new IssueItem(PickListItem, line));
            }
            catch (Exception e)
            {
                // The error handler is resolved from the Autofac container, not taken from the
                // ErrorHandler property used by the other methods.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e, "", false);
            }
        }
    }
}
