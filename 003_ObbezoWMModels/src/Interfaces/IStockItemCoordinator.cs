/*
 * Contract for stock item lookups and bin operations. It loads items, their bins, warehouse
 * quantities, balances and purchase orders on order. It also merges bin item selections, creates
 * bin locations and validates serial numbers. The three CombineBinItemSelections overloads are
 * synchronous, and every other member returns a task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Interfaces
{
    public interface IStockItemCoordinator
    {
        /// <summary>
        /// By default picked and packed stock are excluded, and 0 is passed for both the bin item
        /// to exclude and the warehouse. LoadAction has the LoadActionHandler signature.
        /// </summary>
        System.Threading.Tasks.Task<IEnumerable<BinItem>> GetBins(StockItem item, LoadActionHandler LoadAction, long excludeBinItemID = 0, bool excludePicked = true, bool excludePacked = true, long warehouseID = 0);
        Task<StockItem> GetStockItem(long stockItemID, LoadActionHandler LoadAction);
        /// <summary>
        /// Has the same signature as GetStockItemWarehouseQuantitiesToPopulate; both return a
        /// filterable collection for one warehouse.
        /// </summary>
        Task<FilterableObservableCollection<StockItemWarehouseQuantity>> GetStockItemWarehouseQuantities(long warehouseID);
        Task<FilterableObservableCollection<StockItemWarehouseQuantity>> GetStockItemWarehouseQuantitiesToPopulate(long warehouseID);
        Task<IEnumerable<WarehouseItemQuantity>> GetStockItemBalancesByItem(long stockItemID, long warehouseID);
        Task<IEnumerable<Obbezo.WM.Models.POP.POPOnOrder>> GetPOPOnOrder(long stockItemID, long warehouseID);
        /// <summary>
        /// This overload returns the base BinItemSelection and takes a StockListReason. The two
        /// generic overloads return any type derived from BinItemSelection, one of them scoped by
        /// warehouse ID.
        /// </summary>
        BinItemSelection CombineBinItemSelections(List<BinItemSelection> oBinItemSelections, StockListReason StockListReason);
        T CombineBinItemSelections<T>(List<BinItemSelection> oBinItemSelections) where T : BinItemSelection;
        T CombineBinItemSelections<T>(List<BinItemSelection> oBinItemSelections, long warehouseID) where T : BinItemSelection;
        /// <summary>
        /// Acts on the collection passed in for a warehouse and bin name and returns no value.
        /// </summary>
        Task PopulateStockItemWarehouseQuantities(FilterableObservableCollection<StockItemWarehouseQuantity> stockItems, long warehouseID, string SelectedBinName);
        /// <summary>
        /// Returns a nullable BinItem. DespatchBin defaults to false and the priority to
        /// BulkStorage; the next overload adds an explicit warehouse ID.
        /// </summary>
        Task<BinItem?> CreateBinLocation(long stockItemID, string barcode, bool DespatchBin = false, BinAllocationPriority binAllocationPriority = BinAllocationPriority.BulkStorage);
        Task<BinItem?> CreateBinLocation(long stockItemID, string barcode, long warehouseID, bool DespatchBin = false, BinAllocationPriority binAllocationPriority = BinAllocationPriority.BulkStorage);
        /// <summary>
        /// Neither validation method returns a value beyond task completion.
        /// </summary>
        Task ValidateSerial(SerialValidationRequest args);
        Task ValidateSerials(MultipleSerialsValidationRequest args);
    }
}
