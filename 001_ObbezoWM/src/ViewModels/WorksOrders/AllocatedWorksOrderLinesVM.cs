/*
 * Lists a works order's allocated lines and turns a selected or scanned line into a pick. The list
 * is filled by ActionWorksOrderVM through PushData, since LoadDataInternal supplies null.
 * PickBinItem builds a PickListItem and opens a PickItem page. That page's save callback posts the
 * pick, and its completion callback broadcasts "WorksOrderPicked", which reloads the parent's
 * lists. Picking is allowed or refused by a preference that is read once, in the constructor.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

using Obbezo.WM.Views.Stock;
using FFImageLoading.Forms;
using Obbezo.WM.Views.WorksOrders;

namespace Obbezo.WM.ViewModels.WorksOrders
{
    public class AllocatedWorksOrderLinesVM : WHListVM<WorksOrderAllocationLine>
    {

        /// <summary>
        /// Defaults to true when the preference is absent. It is read only in the constructor, so a
        /// later change takes effect only in a new instance.
        /// </summary>
        bool _AccessWOPPicking = false;
        bool AccessWOPPicking
        {
            get => _AccessWOPPicking;
            set
            {
                if (_AccessWOPPicking == value) return;
                _AccessWOPPicking = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The getter creates a new Command on every access; selecting a line starts a pick for it.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command<WorksOrderAllocationLine>(async (item) =>
        {
            await PickBinItem(item);
        });

        public override string LoadingMessage => "Loading Allocated Works Order Lines";

        readonly IPickCoordinator PickCoordinator;
        public AllocatedWorksOrderLinesVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IPickCoordinator pickCoordinator) : base(ds, repo, errorHandler)
        {
            PickCoordinator = pickCoordinator;
            AccessWOPPicking = Xamarin.Essentials.Preferences.Get("AccessWOPPicking", true);            
        }     
        public async Task PickBinItem(WorksOrderAllocationLine line)
        {
            try
            {
                if (!AccessWOPPicking)
                {
                    RequestAlert("Picking", "You do not have permission to pick a works order component.", "OK",WMSoundPlayer.Sounds.None);
                    return;
                }
                // The top item takes its IDs and quantity from the line itself. For a merged line
                // the IDs are unset, so the grouping below supplies them.
                var item = new PickListItem(line.StockItem,line.BinItem)
                {
                    ForeignID = line.AllocationID,
                    PickType = PickListItem.PickTypeEnum.WorksOrder,
                    StockUnitQuantityRequested = line.AllocatedQuantity,
                    AllocationID = line.AllocationID,
                    Code = line.StockItem?.ItemCode,
                    Description = line.StockItem?.ItemDescription,
                    WorksOrderLineID = line.WorksOrderLineID,
                    FunctionType = StockQuantityRecord.FunctionTypes.WorksOrderPick
                };
                // A null or empty list means an unmerged line, and the item keeps the line's own
                // IDs. A one-member list takes its IDs from that member. With several members, one
                // child item per allocation is built. Example: members allocated 3 and 5 give a
                // parent request of 8 and children requesting 3 and 5.
                if (line.WorksOrderAllocationLineList != null && line.WorksOrderAllocationLineList.Count > 0)
                {
                    if (line.WorksOrderAllocationLineList.Count == 1)
                    {
                        item.ForeignID = line.WorksOrderAllocationLineList.First().AllocationID;
                        item.WorksOrderLineID = line.WorksOrderAllocationLineList.First().WorksOrderLineID;
                    }
                    else
                    {
                        item.ChildPickListItems = line.WorksOrderAllocationLineList.Select(s => new PickListItem
                        {
                            ForeignID = s.AllocationID,
                            PickType = PickListItem.PickTypeEnum.WorksOrder,
                            StockUnitQuantityRequested = s.AllocatedQuantity,
                            AllocationID = s.AllocationID,
                            StockItem = s.StockItem,
                            Description = s.StockItem?.ItemDescription,
                            WorksOrderLineID = s.WorksOrderLineID,
                        }).ToList();
                    }
                }
                // The first callback posts the pick to the data service. The second broadcasts the
                // message that triggers the parent reload.
                await PushAsync(new PickItem(item, async (itm) =>
                {
                    await DataService.WABPick_PickItem(itm, PickListItem.PickTypeEnum.WorksOrder, 0);
                }, () =>
                {
                    MessagingCenter.Send<object>(new object(), "WorksOrderPicked");
                }));
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);

            }

        }
        public async Task HandleScan(Barcode Barcode)
        {
            if (Barcode.Type == BarcodeType.Location)
            {
                // Matches a location scan to lines by bin name. LoadData only pushes lines that
                // have a bin, so BinItem is set here.
                List<WorksOrderAllocationLine> ParentAllocations = ListItems.Where(c => c.BinItem.Name == Barcode.DisplayName).ToList();
                if (ParentAllocations.Count == 0)
                {
                    RequestAlert("Not Required.", "No Items in this Bin are Allocated.", "OK", WMSoundPlayer.Sounds.Error);
                }
                else
                {
                    WorksOrderAllocationLine ParentAllocation = null;
                    // Prefers the first matching line with a positive allocated quantity, and
                    // falls back to the first match.
                    var nonZero = ParentAllocations.Where(c => c.AllocatedQuantity > 0);
                    if (nonZero.Count() > 0)
                    {
                        ParentAllocation = nonZero.First();
                    }
                    else
                    {
                        ParentAllocation = ParentAllocations.First();
                    }
                    await PickBinItem(ParentAllocation);
                }
            }
            else if (Barcode.Type == BarcodeType.StockItem || Barcode.Type == BarcodeType.EANCode)
            {
                // A stock item or EAN scan with no bin scanned first only raises an alert; other
                // barcode types are ignored.
                RequestAlert("No Bin Selected", "You must scan the Bin before the Stock Item", "OK", WMSoundPlayer.Sounds.Attention);
            }
        }

        protected override Task<IEnumerable<WorksOrderAllocationLine>> LoadDataInternal()
        {
            // Supplies null because the parent pushes this list's data.
            return Task.FromResult<IEnumerable<WorksOrderAllocationLine>>(null);
        }
    }

}
