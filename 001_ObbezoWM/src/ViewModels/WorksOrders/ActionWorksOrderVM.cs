/*
 * Drives a works order screen made of four child lists: allocated, picked, issued and finished
 * items. LoadData fetches the order's lines once and splits them among the child lists. Allocated
 * lines that share a bin, stock item and picking attributes are merged into one line first. Any of
 * five broadcast messages reruns the whole load. HandleScan passes a barcode to the child list
 * chosen by Context. WorksOrder must be set before LoadData runs, because its WorksOrderID is read
 * inside the load.
 */
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Obbezo.WM.ViewModels.WorksOrders
{
    public class ActionWorksOrderVM : WHNavigationViewModel
    {
        private WorksOrderBasic _worksOrder;
        public WorksOrderBasic WorksOrder
        {
            get => _worksOrder;
            set
            {
                if (Equals(_worksOrder, value))
                    return;
                _worksOrder = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Selects which child list receives a scanned barcode in HandleScan.
        /// </summary>
        public enum Context { Allocated, Picked, Issued, FinishedItems }
        private WorksOrderFinishedItemsVM _finishedItems;

        public WorksOrderFinishedItemsVM FinishedItems
        {
            get => _finishedItems;
            set
            {
                if (Equals(_finishedItems, value))
                    return;
                _finishedItems = value;
                OnPropertyChanged();
            }
        }
        readonly IStockItemCoordinator StockCoordinator;

        /// <summary>
        /// Each child list is resolved from the container once, when this object is created, and is
        /// kept for the object's lifetime.
        /// </summary>
        public AllocatedWorksOrderLinesVM Allocated { get; } = AppContainer.Container.Resolve<AllocatedWorksOrderLinesVM>();
        public PickedWorksOrderLinesVM Picked { get; } = AppContainer.Container.Resolve<PickedWorksOrderLinesVM>();
        public IssuedWorksOrderLinesVM Issued { get; } = AppContainer.Container.Resolve<IssuedWorksOrderLinesVM>();

        public ActionWorksOrderVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler,IStockItemCoordinator stockCoord) : base(ds,repo, errorHandler)
        {
            try
            {
                StockCoordinator = stockCoord;
                // FinishedItems is built directly rather than resolved, and it receives this
                // instance as its owner.
                FinishedItems = new WorksOrderFinishedItemsVM(ds, repo, errorHandler,this);
                // Each of these messages reloads all four lists, whichever list raised it.
                this.AddSubscription("WorksOrderRefresh", async (service) => { await LoadData(); });
                this.AddSubscription("WorksOrderPicked", async (service) => { await LoadData(); });
                this.AddSubscription("WorksOrderIssued", async (service) => { await LoadData(); });
                this.AddSubscription("WorksOrderUnIssued", async (service) => { await LoadData(); });
                this.AddSubscription("WorksOrderFinishedItems", async (service) => { await LoadData(); });
            }
            catch (Exception ex)
            {
                // Uses a handler resolved from the container, not the errorHandler passed in.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public async Task LoadData()
        {
            try
            {
                // Each child's LoadAction wraps the next, with Picked outermost and FinishedItems
                // innermost. The innermost lambda does all fetching and pushes data to every list.
                await Picked.LoadAction(async () =>
                {
                    await Allocated.LoadAction(async () =>
                    {
                        await Issued.LoadAction(async () =>
                        {
                            await FinishedItems.LoadAction(async () =>
                            {
                                var data = await DataService.GetWorksOrderLines(WorksOrder.WorksOrderID);
                                // Allocated takes lines that have a positive allocated quantity
                                // and a bin that is not a pick bin. Allocated lines already
                                // sitting in a pick bin go to Picked instead.
                                var toPush = data.Where(c => c.AllocatedQuantity > 0 && c.BinItem != null && !PickingTools.IsAPickBin(c.BinItem?.Name)).ToList();
                                // Example: three lines where two share bin, stock item, line type,
                                // both priority overrides and location sequence give two groups.
                                var tempGroup = toPush.GroupBy(g => new { g.WorksOrderID, g.BinItem.BinItemID, g.StockItemID, g.LineType, g.PickingPriorityOverride1, g.PickingPriorityOverride2, g.ObbezoWABLocationSequence }).Select(s => new WorksOrderAllocationLineGroup(s.ToList()));
                                // Merging happens only when at least one group holds more than one
                                // line. In that case every group becomes a merged line, including
                                // groups with a single member. Otherwise the original lines are
                                // pushed and WorksOrderAllocationLineList stays unset on them.
                                if (tempGroup.Count() < toPush.Count())
                                {
                                    // A merged line copies its shared fields from the first member
                                    // and sums the allocated and issued quantities. It does not
                                    // set AllocationID or WorksOrderLineID. The members are kept
                                    // in WorksOrderAllocationLineList so that a pick can be split
                                    // back per allocation.
                                    toPush = tempGroup.Select(g => new WorksOrderAllocationLine()
                                    {
                                        WorksOrderID = g.WorksOrderAllocationGroup.First().WorksOrderID,
                                        BinItem = g.WorksOrderAllocationGroup.First().BinItem,
                                        StockItemID = g.WorksOrderAllocationGroup.First().StockItemID,
                                        StockItem = g.WorksOrderAllocationGroup.First().StockItem,
                                        Warehouse = g.WorksOrderAllocationGroup.First().Warehouse,
                                        LineType = g.WorksOrderAllocationGroup.First().LineType,
                                        PickingPriorityOverride1 = g.WorksOrderAllocationGroup.First().PickingPriorityOverride1,
                                        PickingPriorityOverride2 = g.WorksOrderAllocationGroup.First().PickingPriorityOverride2,
                                        ObbezoWABLocationSequence = g.WorksOrderAllocationGroup.First().ObbezoWABLocationSequence,
                                        IssueDate = g.WorksOrderAllocationGroup.First().IssueDate,
                                        AllocatedQuantity = g.WorksOrderAllocationGroup.Select(s => s.AllocatedQuantity).Sum(),
                                        IssuedQuantity = g.WorksOrderAllocationGroup.Select(s => s.IssuedQuantity).Sum(),
                                        WorksOrderAllocationLineList = g.WorksOrderAllocationGroup
                                    }).ToList();
                                }
                                await Allocated.PushData(toPush, true);
                                // BinItem may be null here; the null name is passed to IsAPickBin.
                                await Picked.PushData(data.Where(c => c.AllocatedQuantity > 0 && PickingTools.IsAPickBin(c.BinItem?.Name)), true);
                                // Issued ignores bins, so a line with both issued and allocated
                                // quantity appears in Issued as well as in Allocated or Picked.
                                await Issued.PushData(data.Where(c => c.IssuedQuantity > 0), true);
                                var finisheditems = await DataService.GetWorksOrderFinishedItems(WorksOrder.WorksOrderID);
                                // Finished items come from a separate call, and only those with a
                                // positive QuantityToBook are pushed.
                                await FinishedItems.PushData(finisheditems.Where(c => c.QuantityToBook > 0), true);
                                Issued.WorksOrder = WorksOrder;
                            }, "Loading Finished Items");
                        }, "Loading Issued Items");
                    }, "Loading Allocated Items");
                }, "Loading Picked Items");
            }
            catch (Exception ex)
            {
                // A load failure is shown to the user as an alert message rather than sent to the
                // error handler.
                MessagingService.Current.SendMessage("DisplayAlert", new MessagingServiceAlert { Title = "Error", Message = ex.Message, Cancel = "OK" });
            }
        }

        /// <summary>
        /// A context outside the four listed cases is ignored.
        /// </summary>
        public async Task HandleScan(Barcode Barcode,Context context)
        {
            switch (context)
            {
                case Context.Allocated:
                    await Allocated.HandleScan(Barcode);
                    break;
                case Context.Picked:
                    await Picked.HandleScan(Barcode);
                    break;
                case Context.Issued:
                    await Issued.HandleScan(Barcode);
                    break;
                case Context.FinishedItems:
                    await FinishedItems.HandleScan(Barcode);
                    break;
            }
        }


    }


}
