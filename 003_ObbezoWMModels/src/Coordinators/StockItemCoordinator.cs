/*
 * Reads stock items, bin locations, stock levels and purchase-on-order lines, combining a local
 * repository cache with calls to the remote data service. Lookups check LocalRepo first and fall
 * back to DataService, wrapping service calls in the caller's LoadActionHandler with a caption.
 * Fetched stock items and new location barcodes are written back to LocalRepo, so later lookups
 * can be served locally. Serial validation reports its outcome both by exception and through the
 * request's TaskCompletionSource. The CombineBinItemSelections overloads merge several bin
 * selections into one selection whose quantity is their sum.
 */
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.POP;
using Obbezo.WM.Models.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obbezo.WM.Models.Coordinators
{
    /// <summary>
    /// LocalRepo, DataService and the error handler used below come from the DataCoordinator base,
    /// which receives them through this constructor.
    /// </summary>
    public class StockItemCoordinator : DataCoordinator, IStockItemCoordinator
    {
        private IAppDataCoordinator AppDataCoordinator;

        public StockItemCoordinator(IWABDataService ds, IAsyncLocalRepository repo, IAppDataCoordinator appDataCoord, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            AppDataCoordinator = appDataCoord;
        }

        /// <summary>
        /// Returns null when neither LocalRepo nor the data service knows the ID. A stock item
        /// fetched from the service is cached locally, so the next call for the same ID skips the
        /// LoadAction.
        /// </summary>
        public async Task<StockItem> GetStockItem(long stockItemID, LoadActionHandler LoadAction)
        {
            var stockItem = await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == stockItemID);

            if (stockItem == null)
            {
                // The service fetch runs inside the caller's LoadAction, which receives the
                // caption shown with it. The closure assigns the outer stockItem variable, so the
                // result is visible after the await.
                await LoadAction(async () =>
                {
                    stockItem = await DataService.GetStockItem(stockItemID);
                    if (stockItem != null)
                    {
                        // Only a found item is inserted, so unknown IDs are not cached and each
                        // lookup for them goes back to the service.
                        await LocalRepo.Insert<StockItem>(stockItem);
                    }
                }, "Loading Stock Item");
            }

            // stockItem is still null here when neither the local repository nor the data service
            // found the item, so an unknown ID returns null.
            if (stockItem == null)
            {
                return null;
            }
            // Batch attributes come only from LocalRepo and are matched by product group. They are
            // reassigned on every call, including for items just fetched from the service.
            var groupBatchAttributes = await LocalRepo.QueryList<ProductGroupBatchAttribute>(c => c.ProductGroupID == stockItem.ProductGroupID);
            stockItem.ProductGroupBatchAttributes = groupBatchAttributes;

            return stockItem;
        }

        /// <summary>
        /// Gets the bin locations for a stock item, applies the requested exclusions, and returns
        /// them in allocation order.
        /// </summary>
        public async Task<IEnumerable<BinItem>> GetBins(StockItem item, LoadActionHandler LoadAction, long excludeBinItemID = 0, bool excludePicked = true, bool excludedPacked = true, long warehouseID = 0)
        {
            IEnumerable<BinItem> binItems = null;

            // Bin items already attached to the item are used as they are, with no service call.
            // In that case warehouseID has no effect.
            if (item.BinItems != null)
            {
                binItems = item.BinItems;
            }
            else
            {
                await LoadAction(async () => { binItems = await DataService.GetBinItems(item.StockItemID, warehouseID); }, "Loading Bin Locations");
            }

            if (excludePicked)
            {
                binItems = binItems.Where(c => !PickingTools.IsAPickBin(c.Name));
                // Bins whose BinPriority is 8 are also dropped whenever picked bins are excluded.
                binItems = binItems.Where(c => c.BinPriority != 8);
            }

            if (excludedPacked)
            {
                binItems = binItems.Where(c => !PickingTools.IsAPackBin(c.Name));
            }

            if (excludeBinItemID > 0)
            {
                // An excludeBinItemID of 0 or less turns this filter off.
                binItems = binItems.Where(c => c.BinItemID != excludeBinItemID);
            }

            // Lower BinPriority comes first, and ties go to the bin holding more stock. For
            // example, (priority 1, qty 5), (1, 20), (3, 50) come out as 1/20, 1/5, 3/50. The
            // filters are deferred and run only when the caller enumerates the result.
            return binItems.OrderBy(c => c.BinPriority).ThenByDescending(c => c.QuantityInStock);
        }

        public async Task<FilterableObservableCollection<StockItemWarehouseQuantity>> GetStockItemWarehouseQuantitiesToPopulate(long warehouseID)
        {
            // Builds one row per locally stored stock item, sorted by ItemCode, with no quantities
            // yet. PopulateStockItemWarehouseQuantities fills those in later.
            return new FilterableObservableCollection<StockItemWarehouseQuantity>((await LocalRepo.QueryList<StockItem>()).Select(c => new StockItemWarehouseQuantity { StockItem = c }).OrderBy(o => o.StockItem.ItemCode));
        }

        public async Task PopulateStockItemWarehouseQuantities(FilterableObservableCollection<StockItemWarehouseQuantity> stockItems, long warehouseID, string BinName)
        {
            var result = await DataService.GetStockLevels(warehouseID, BinName);

            // Each row is matched to the stock levels with the same StockItemID and takes the
            // single match, or null when there is none. SingleOrDefault throws if two level rows
            // share an ID. The assignment happens inside the projection, so rows are updated only
            // as Reset enumerates the join.
            stockItems.Reset(stockItems.GroupJoin(result, s => s.StockItem?.StockItemID, w => w.StockItemID, (s, w) => { s.WarehouseItemQuantity = w.SingleOrDefault(); return s; }), false);
        }

        public async Task<IEnumerable<WarehouseItemQuantity>> GetStockItemBalancesByItem(long stockItemID, long warehouseID)
        {
            return (await DataService.GetStockItemBalancesByItem(stockItemID, warehouseID)).OrderBy(c => c.WarehouseName);
        }

        public async Task<BinItem> CreateBinLocation(long stockItemID, string barcode, bool DespatchBin = false, BinAllocationPriority binAllocationPriority = BinAllocationPriority.BulkStorage)
        {
            var result = await DataService.CreateBinLocation(stockItemID, barcode, DespatchBin, binAllocationPriority);

            var local = await LocalRepo.SingleOrDefault<Barcode>(c => c.Type == BarcodeType.Location && c.DisplayName == barcode);
            if (local == null)
            {
                await LocalRepo.Insert(new Barcode { Type = BarcodeType.Location, Value = barcode, DisplayName = barcode, DespatchBin = DespatchBin });
            }

            return result;
        }

        public async Task<BinItem> CreateBinLocation(long stockItemID, string barcode, long warehouseID, bool DespatchBin = false, BinAllocationPriority binAllocationPriority = BinAllocationPriority.BulkStorage)
        {
            var result = await DataService.CreateBinLocation(stockItemID, barcode, warehouseID, DespatchBin, binAllocationPriority);

            var local = await LocalRepo.SingleOrDefault<Barcode>(c => c.Type == BarcodeType.Location && c.DisplayName == barcode);
            if (local == null)
            {
                await LocalRepo.Insert(new Barcode { Type = BarcodeType.Location, Value = barcode, DisplayName = barcode, DespatchBin = DespatchBin });
            }

            return result;
        }

        public async Task<FilterableObservableCollection<StockItemWarehouseQuantity>> GetStockItemWarehouseQuantities(long warehouseID)
        {
            List<WarehouseItemQuantity> warehouseItemQuantities = null;
            List<StockItem> stockItems = null;

            // The service stock-level call and the local stock-item query run concurrently. Each
            // continuation stores its result in a local, and both locals are read only after
            // WhenAll completes.
            Task WarehouseItemQuantitiesTask = DataService.GetStockLevels(warehouseID, "").ContinueWith((result) => { warehouseItemQuantities = result.Result; });
            Task StockItemsTask = LocalRepo.QueryList<StockItem>().ContinueWith((result) => { stockItems = result.Result; });
            await Task.WhenAll(WarehouseItemQuantitiesTask, StockItemsTask);

            // This is a left outer join. A stock item with no level row still yields one
            // StockItemWarehouseQuantity with a null quantity, and an item with several level rows
            // yields one entry per row.
            var stockItemWarehouseQuantities = stockItems.Cast<StockItem>().GroupJoin(warehouseItemQuantities.Cast<WarehouseItemQuantity>(), si => si.StockItemID, wiq => wiq.StockItemID, (si, gj) => new { si, gj })
                                                         .SelectMany(a => a.gj.DefaultIfEmpty(),
                                                                     (a, wiqgp) => new StockItemWarehouseQuantity(a.si, wiqgp));


            return new FilterableObservableCollection<StockItemWarehouseQuantity>(stockItemWarehouseQuantities);
        }

        /// <summary>
        /// Signals success through the request's TaskCompletionSource when the service call
        /// returns, and failure before rethrowing. Because TrySetResult is used, a source that was
        /// already completed is left unchanged rather than causing an exception.
        /// </summary>
        public async Task ValidateSerial(SerialValidationRequest args)
        {
            try
            {
                await DataService.ValidateSerial(args);

                if (args.TaskCompletionSource != null)
                {
                    args.TaskCompletionSource.TrySetResult(true);
                }
            }
            catch (Exception)
            {
                if (args.TaskCompletionSource != null)
                {
                    args.TaskCompletionSource.TrySetResult(false);
                }
                // The exception still reaches the caller after the waiting side has been released
                // with false.
                throw;
            }
        }
        public async Task ValidateSerials(MultipleSerialsValidationRequest args)
        {
            try
            {
                // Follows the same success and failure signalling as ValidateSerial, but for a
                // batch of serials.
                await DataService.ValidateSerials(args);

                if (args.TaskCompletionSource != null)
                {
                    args.TaskCompletionSource.TrySetResult(true);
                }
            }
            catch
            {
                if (args.TaskCompletionSource != null)
                {
                    args.TaskCompletionSource.TrySetResult(false);
                }
                throw;
            }
        }


        /// <summary>
        /// Takes the stock item, bin item and reference IDs from the first selection and sums
        /// StockUnitQuantityRequested across all of them. For example, requests of 2, 3 and 5 give
        /// 10. An empty list throws from First().
        /// </summary>
        public BinItemSelection CombineBinItemSelections(List<BinItemSelection> oBinItemSelections, StockListReason StockListReason)
        {
            try
            {
                var StockItem = oBinItemSelections.First();
                var SingleBinSelectedItem = new BinQuantitySelection(StockItem.StockItem, StockItem.BinItem)
                {
                    StockUnitQuantityRequested = oBinItemSelections.Sum(c => c.StockUnitQuantityRequested),
                    AllocationID = StockItem.AllocationID,
                    ObbezoWABTransferItemID = StockItem.ObbezoWABTransferItemID,
                    ObbezoWABCachedPickListItemID = StockItem.ObbezoWABCachedPickListItemID,
                    WorksOrderLineID = StockItem.WorksOrderLineID
                };

                // For single-item transfers and reconciliation, the originals are not attached as
                // children.
                if (StockListReason != StockListReason.SingleItemStockTransfer && StockListReason != StockListReason.Reconcile)
                {
                    SingleBinSelectedItem.ChildBinItemSelections = oBinItemSelections.ToList();
                }
                // The check compares the first element's exact runtime type name, so a subclass of
                // PickListItem does not match. Each element is then cast to PickListItem, and its
                // own child pick items are appended after the originals.
                if (oBinItemSelections.FirstOrDefault().GetType().FullName == "Obbezo.WM.Models.Stock.PickListItem")
                {
                    foreach (PickListItem pi in oBinItemSelections)
                    {
                        if (pi.ChildPickListItems != null)
                        {
                            SingleBinSelectedItem.ChildBinItemSelections.AddRange(pi.ChildPickListItems);
                        }

                    }
                }
                return SingleBinSelectedItem;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Builds a T of the caller's choosing. Compared with the non-generic overload, it also
        /// copies package, box and shipping-container details from the first selection.
        /// </summary>
        public T CombineBinItemSelections<T>(List<BinItemSelection> oBinItemSelections) where T : BinItemSelection
        {
            try
            {
                var StockItem = oBinItemSelections.First();

                // The combined item is made as a T through T's (stock item, bin item) constructor.
                var SingleBinSelectedItem = (T)Activator.CreateInstance(typeof(T), StockItem.StockItem, StockItem.BinItem);
                SingleBinSelectedItem.StockUnitQuantityRequested = oBinItemSelections.Sum(c => c.StockUnitQuantityRequested);
                SingleBinSelectedItem.AllocationID = StockItem.AllocationID;
                SingleBinSelectedItem.ObbezoWABTransferItemID = StockItem.ObbezoWABTransferItemID;
                SingleBinSelectedItem.PackageID = StockItem.PackageID;
                SingleBinSelectedItem.BoxItemID = StockItem.BoxItemID;
                SingleBinSelectedItem.PackageNumber = StockItem.PackageNumber;
                SingleBinSelectedItem.ShippingContainerType = StockItem.ShippingContainerType;
                SingleBinSelectedItem.ObbezoWABCachedPickListItemID = StockItem.ObbezoWABCachedPickListItemID;
                SingleBinSelectedItem.WorksOrderLineID = StockItem.WorksOrderLineID;
                // Here the originals are always attached as children, whatever the reason for the
                // stock list.
                SingleBinSelectedItem.ChildBinItemSelections = oBinItemSelections.ToList();
                if (oBinItemSelections.FirstOrDefault().GetType().FullName == "Obbezo.WM.Models.Stock.PickListItem")
                {
                    foreach (PickListItem pi in oBinItemSelections)
                    {
                        if (pi.ChildPickListItems != null)
                        {
                            SingleBinSelectedItem.ChildBinItemSelections.AddRange(pi.ChildPickListItems);
                        }

                    }
                }
                return SingleBinSelectedItem;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Behaves like the previous overload and also stamps the given warehouse onto the combined
        /// selection.
        /// </summary>
        public T CombineBinItemSelections<T>(List<BinItemSelection> oBinItemSelections, long warehouseID) where T : BinItemSelection
        {
            try
            {
                var StockItem = oBinItemSelections.First();

                // The combined item is made as a T through T's (stock item, bin item) constructor,
                // then given the warehouse.
                var SingleBinSelectedItem = (T)Activator.CreateInstance(typeof(T), StockItem.StockItem, StockItem.BinItem);
                SingleBinSelectedItem.StockUnitQuantityRequested = oBinItemSelections.Sum(c => c.StockUnitQuantityRequested);
                SingleBinSelectedItem.AllocationID = StockItem.AllocationID;
                SingleBinSelectedItem.ObbezoWABTransferItemID = StockItem.ObbezoWABTransferItemID;
                SingleBinSelectedItem.PackageID = StockItem.PackageID;
                SingleBinSelectedItem.BoxItemID = StockItem.BoxItemID;
                SingleBinSelectedItem.PackageNumber = StockItem.PackageNumber;
                SingleBinSelectedItem.ShippingContainerType = StockItem.ShippingContainerType;
                SingleBinSelectedItem.ObbezoWABCachedPickListItemID = StockItem.ObbezoWABCachedPickListItemID;
                SingleBinSelectedItem.WorksOrderLineID = StockItem.WorksOrderLineID;
                SingleBinSelectedItem.WarehouseID = warehouseID;
                SingleBinSelectedItem.ChildBinItemSelections = oBinItemSelections.ToList();
                if (oBinItemSelections.FirstOrDefault().GetType().FullName == "Obbezo.WM.Models.Stock.PickListItem")
                {
                    foreach (PickListItem pi in oBinItemSelections)
                    {
                        if (pi.ChildPickListItems != null)
                        {
                            SingleBinSelectedItem.ChildBinItemSelections.AddRange(pi.ChildPickListItems);
                        }

                    }
                }
                return SingleBinSelectedItem;
            }
            catch
            {
                throw;
            }
        }

        public async Task<IEnumerable<POPOnOrder>> GetPOPOnOrder(long stockItemID, long warehouseID)
        {
            // Purchase-on-order lines are returned oldest DocumentDate first.
            return (await DataService.GetPOPOnOrder(stockItemID, warehouseID)).OrderBy(c => c.DocumentDate);
        }
    }
}
