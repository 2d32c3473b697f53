using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Distribution;
using Obbezo.WM.Models.Hire;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.JobCosting;
using Obbezo.WM.Models.Kitting;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Objects.Courier;
using Obbezo.WM.Models.Objects.Hire.Requests;
using Obbezo.WM.Models.Objects.Infrastructure;
using Obbezo.WM.Models.Objects.Issue.Requests;
using Obbezo.WM.Models.Objects.Kitting.Requests;
using Obbezo.WM.Models.Objects.POP.Responses;
using Obbezo.WM.Models.Objects.SOP;
using Obbezo.WM.Models.Objects.SOP.Requests;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Objects.Transfer.Requests;
using Obbezo.WM.Models.Objects.WorksOrders.Requests;
using Obbezo.WM.Models.Objects.WorksOrders.Responses;
using Obbezo.WM.Models.Objects.WriteOff.Requests;
using Obbezo.WM.Models.POP;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.TCM;
using Obbezo.WM.Models.Web;
using Obbezo.WM.Models.WorksOrders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Obbezo.WM.Models.Interfaces
{
    public interface IWABDataService
    {
        /// <summary>
        /// Build a kit - kit can be for an order or for stock
        /// </summary>
        /// <param name="kit"></param>
        /// <returns></returns>
        Task<HttpResponse> BuildKit(BuildKitRequest kit);

        /// <summary>
        /// Dissassemble a built order kit
        /// </summary>
        /// <param name="kit"></param>
        /// <returns></returns>
        Task<HttpResponse> DisassembleKit(Kit kit);

        /// <summary>
        /// Disassembles a built kit for stock only
        /// </summary>
        /// <param name="kitStockItem"></param>
        /// <returns></returns>
        Task<HttpResponse> DisassembleKitStockItem(KitStockItem kitStockItem);

        /// <summary>
        /// Creates a new bin item against a stock item
        /// </summary>
        /// <param name="stockItemID"></param>
        /// <param name="barcode"></param>
        /// <param name="DespatchBin"></param>
        /// <param name="binAllocationPriority"></param>
        /// <returns></returns>
        Task<BinItem> CreateBinLocation(long stockItemID, string barcode, bool DespatchBin = false, BinAllocationPriority binAllocationPriority = BinAllocationPriority.BulkStorage);

        /// <summary>
        /// Creates a new bin item against a stock item
        /// </summary>
        /// <param name="stockItemID"></param>
        /// <param name="barcode"></param>
        /// <param name="warehouseID"></param>
        /// <param name="DespatchBin"></param>
        /// <param name="binAllocationPriority"></param>
        /// <returns></returns>
        Task<BinItem> CreateBinLocation(long stockItemID, string barcode, long warehouseID, bool DespatchBin = false, BinAllocationPriority binAllocationPriority = BinAllocationPriority.BulkStorage);

        /// <summary>
        /// Posts the NC Task
        /// </summary>
        /// <param name="NCTask"></param>
        /// <returns></returns>
        Task<Dictionary<string, string>> PostNC(NCTask NCTask);

        /// <summary>
        /// Get the data to add NC Task
        /// </summary>
        /// <returns></returns>
        Task<List<ObbezoTCMAttribute>> GetNCTaskData();

        /// <summary>
        /// Mark as despatched the list of picked items sent
        /// </summary>
        /// <param name="SOPPickListItems">List of picked items that should be marked as despatched</param>
        /// <param name="despatchAllPicked">Despatch all Picked Items</param>
        /// <param name="DespatchDate">Despatch date</param>
        Task<DespatchResult> DespatchSOPLines(IEnumerable<Obbezo.WM.Models.Stock.PickListItem> SOPPickListItems, bool despatchAllPicked, DateTime DespatchDate, long WarehouseID, List<ShippingContainer> Boxes, int NumberOfBoxes, string SelectedCourier, IEnumerable<TraceableKitRequest> traceableKitRequests, Dictionary<string, string> AdditionalInfo = null);
        
        /// <summary>
        /// Mark as despatched the list of lines sent from a receipt
        /// </summary>
        /// <param name="POPOrderReturn"></param>
        /// <param name="DespatchDate"></param>
        /// <returns></returns>
        Task<PODespatchResult> DespatchPOPReturnLines(POPOrderReturn POPOrderReturn, DateTime DespatchDate);

        /// <summary>
        /// Returns a list of stock takes
        /// </summary>
        /// <returns></returns>
		Task<List<Stocktake>> GetActiveStocktakes(long warehouseID);

        /// <summary>
        /// Returns a list of stock takes for all bins in the current warehouse - no prestock level or filename 
        /// </summary>
        /// <param name="warehouseID"></param>
        /// <returns></returns>
        Task<List<Stocktake>> GetActiveDynamicStocktakes(long warehouseID);

        /// <summary>
        /// Get the list of the Allocated Kits
        /// </summary>
        /// <returns></returns>
        Task<List<Kit>> GetAllocatedKits(long WarehouseID);

        /// <summary>
        /// Gets the list of Built Kits
        /// </summary>
        /// <returns></returns>
        Task<List<Kit>> GetBuiltKits(long WarehouseID);

        /// <summary>
        /// Gets a list of the barcodes for stock items bin location
        /// </summary>
        /// <returns></returns>
        Task<List<Obbezo.WM.Models.Infrastructure.Barcode>> GetBarcodes();

        /// <summary>
        /// gets the Stock Item related to barcode
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        Task<List<Obbezo.WM.Models.Infrastructure.Barcode>> GetStockBarcode(string barcode);

        /// <summary>
        /// Links a container to a sales order
        /// </summary>
        /// <param name="Reference"></param>
        /// <param name="BarcodeValue"></param>
        /// <param name="ShippingContainerType"></param>
        /// <param name="SOPOrderReturnID">used when creating a new container</param>
        /// <returns>Shipping container that was linked</returns>
        Task<ShippingContainer> LinkPackageToSalesOrder(string Reference, string BarcodeValue, ShippingContainerType ShippingContainerType, long SOPOrderReturnID);

        /// <summary>
        /// Creates a new container
        /// </summary>
        /// <param name="Reference"></param>
        /// <param name="BarcodeValue"></param>
        /// <param name="ShippingContainerType"></param>
        /// <param name="StoreID"></param>
        /// <param name="SOPOrderReturnID">used when creating a new container</param>
        /// <returns></returns>
        Task<ShippingContainer> CreateNewBox(string Reference, string BarcodeValue, ShippingContainerType ShippingContainerType, string StoreID="", long SOPOrderReturnID=0);

        /// <summary>
        /// Save the details of the shipping container and list of Packages
        /// </summary>
        /// <param name="ShippingContainers"></param>
        /// <returns></returns>
        Task<HttpResponse> PostShippingItemDetails(System.Collections.ObjectModel.ObservableCollection<ShippingContainer> ShippingContainers);

        /// <summary>
        /// Creates new new shipping container and the packages within it
        /// </summary>
        /// <param name="ShippingContainers"></param>
        /// <returns></returns>
        Task<System.Collections.ObjectModel.ObservableCollection<ShippingContainer>> CreateNewBoxes(System.Collections.ObjectModel.ObservableCollection<ShippingContainer> ShippingContainers);

        /// <summary>
        /// return an array of image data from the item
        /// </summary>
        /// <param name="StockCode"></param>
        /// <returns></returns>
        Task<byte[]> GetStockItemImage(string StockCode);

        /// <summary>
        /// return an array of thumbnail image data from the item
        /// </summary>
        /// <param name="StockCode"></param>
        /// <returns></returns>
        Task<byte[]> GetStockItemThumbnailImage(string StockCode);

        /// <summary>
        /// Adds an image of an item
        /// </summary>
        /// <param name="ItemCode"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        Task<HttpResponse> AddDefaultImage(string ItemCode, Stream stream);

        /// <summary>
        /// Retrieve the list of BinItems for a stock item
        /// </summary>
        /// <param name="stockItemID"></param>
        /// <param name="warehouseID"></param>
        /// <returns></returns>
        Task<IEnumerable<BinItem>> GetBinItems(long stockItemID, long warehouseID = 0);

        /// <summary>
        /// Returns a list of internal areas
        /// </summary>
        /// <returns></returns>
        Task<List<InternalArea>> GetInternalAreasAsync();

        /// <summary>
        /// Get A list of printers that can be user during Wave Picking
        /// </summary>
        /// <returns></returns>
        Task<List<string>> GetPrinterList();

        /// <summary>
        /// Returns a list of Write Off Categories
        /// </summary>
        /// <returns></returns>
        Task<List<WriteOffCategory>> GetWriteOffCategoriesAsync();

        /// <summary>
        /// Get a list of Jobs
        /// </summary>
        /// <returns></returns>
        Task<List<SiJcJob>> GetJobsAsync();

        /// <summary>
        /// Gets a list of Project headers for Stock Issue main page
        /// </summary>
        /// <returns></returns>
        Task<List<SiJcChd>> GetProjectHeaders();

        /// <summary>
        /// Gets Each Phase, Activity and Task for the Specified Job
        /// </summary>
        /// <param name="SiJcJobID">Key to the Specified Job</param>
        Task<PhasesStagesActivities> GetPhasesStagesActivities(long SiJcJobID);

        /// <summary>
        /// Lists the stock allocations/serial or batch, 
        /// for a works order allocation line 
        /// </summary>
        /// <param name="kitLines">List of kit lines to get available serial numbers for</param>
        /// <returns></returns>
        Task<IEnumerable<TraceableItemCollection>> GetKitBuildAvailableSerials(List<KitLine> kitLines);

        /// <summary>
        /// Gets the list of the lines associated with the kit
        /// </summary>
        /// <param name="KitID">Kit ID</param>
        /// <returns>List of Kit Lines</returns>
        Task<List<PickListItem>> GetKitLines(long WarehouseID, long KitID);

        /// <summary>
        /// Gets the kitting item details for the stock item
        /// </summary>
        /// <param name="StockItemID">Stock Item to be build</param>
        /// <returns>Stock Item Kitting Details</returns>
        Task<KitStockItem> GetKitStockItem(long WarehouseID, long StockItemID);

        /// <summary>
        /// Gets the list of POLines for the PurchaseOrder 
        /// </summary>
        /// <param name="POPOrderReturnID">Purchase Order ID</param>
        /// <returns>List of POLines</returns>
        Task<List<POPOrderReturnLine>> GetPOLinesAsync(long POPOrderReturnID);

        /// <summary>
        /// Get a pre-filled container with po line items for a stock item and supplier based on container and supplier ids
        /// </summary>
        /// <param name="ObbezoDistContainerID">PO ContainerNoID</param>
        /// <param name="PLSupplierAccountID">Supplier AccountID</param>
        /// <returns>List of POLines</returns>
        Task<List<POPOrderReturnLine>> GetPurchaseOrderLinesByContainerAsync(long ObbezoDistContainerID, long PLSupplierAccountID);

        /// <summary>
        /// Gets a list of the POReturns Lines for the specifed POReturn
        /// </summary>
        /// <param name="POPOrderReturnID">POPOrderReturn ID</param>
        /// <returns></returns>
        Task<List<POPOrderReturnLine>> GetPOReturnLinesAsync(long POPOrderReturnID);

        /// <summary>
        /// Returns a list of lines that are related to the pre-allocation. 
        /// </summary>
        /// <param name="POPOrderReturnLineIDs">Return Line to be searched</param>
        /// <returns>List of lines associated with the PreAllocation</returns>
        Task<List<Preallocation>> GetPreAllocationsForPOLine(List<long> POPOrderReturnLineIDs);

        /// <summary>
        /// Retrieves the information about the traceable items from the allocations provided.
        /// </summary>
        /// <param name="allocationIDs">ObbezoWABWorksOrderLineAllocationID's  associated with current works order allocation line</param>
        /// <returns>Collection of TraceableItems</returns>
        Task<IEnumerable<TraceableItem>> GetAllocationTraceableItems(List<long> allocationIDs);
        
        /// <summary>
        /// Returns a list of Purchase Orders the warehouse
        /// </summary>
        /// <param name="WarehouseID">Warehouse to be searched</param>
        /// <returns>Purchase Orders</returns>
        Task<List<POPOrderReturn>> GetPOsAsync(long WarehouseID);

        /// <summary>
        /// Gets the Receipts that have yet to be performed
        /// </summary>
        /// <param name="WarehouseID">Warehouse to be searched</param>
        /// <returns>List of Receipts (POPOrderReturns)</returns>
        Task<List<POPOrderReturn>> GetPOsReturnAsync(long WarehouseID);

        /// <summary>
        /// This get the list of Traceable items for a bin item based on binname, stockItemID and the allocations provided
        /// </summary>
        /// <param name="binName"></param>
        /// <param name="stockItemID"></param>
        /// <param name="allocationIDs"></param>
        /// <returns></returns>
        Task<IEnumerable<TraceableItem>> GetTraceableItems(string binName, long stockItemID, IEnumerable<long> allocationIDs);

        /// <summary>
        /// Return a list of Traceable items based on Serial number or Batch 
        /// </summary>
        /// <param name="IdentificationNo">The Serial number or Batch number</param>
        /// <param name="StockItemID">The StockItem ID for the Serial/Batch</param>
        /// <returns></returns>
        Task<IEnumerable<TraceableItem>> GetTraceableItemsByIdentificationNo(string IdentificationNo, long StockItemID);

        /// <summary>
        /// This gets a trace items additional information which would include 
        /// Batch numbers, expiry dates etc
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<TraceItemBatchAttribute>> GetTraceItemBatchAttributes(long StockItemID, string IdentificationNo);

        /// <summary>
        /// Returns the inspection codes, 
        /// </summary>
        /// <param name="AnalysisCodeFriendlyClassName"></param>
        /// <returns></returns>
        Task<IEnumerable<AnalysisCodeMapping>> GetInspectionStockAnalysisCodes(string AnalysisCodeFriendlyClassName);

        /// <summary>
        /// Gets a collection of ObbezoWABTraceableItem for the TraceableItemID
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<ObbezoWABTraceableItem>> GetObbezoWABTraceableItem(long TraceableItemID);

        /// <summary>
        /// Gets a list of Traceable items which have been issued to a Works Order Line.
        /// </summary>
        /// <param name="WorksOrderLineID"> Works Order Line ID in question</param>
        /// <param name="BinItemID">Works Order issue was from this BinItem</param>
        /// <returns></returns>
        Task<IEnumerable<TraceableItem>> GetTraceableItemsFromWOIssueHistory(long WorksOrderLineID, long BinItemID);

        /// <summary>
        /// Gets the list of Works Order record settings which are applied for this stock item
        /// </summary>
        /// <param name="StockItemID">StockItemID Key</param>
        Task<WOPStockItemSettings> GetWOPStockItemSettings(long StockItemID);

        /// <summary>
        /// Gets a collection of TraceableItem containing the serial numbers 
        /// which remain to be despatched for the sales order
        /// </summary>
        /// <param name="sOPOrderReturn">Sales Order</param>
        /// <returns></returns>
        Task<IEnumerable<TraceableItemCollection>> GetSerialsForSOPDespatchConfirmation(SOPOrderReturn sOPOrderReturn);

        /// <summary>
        /// Gets the list of system settings from the Database
        /// </summary>
        Task<IEnumerable<Setting>> GetSettings();

        /// <summary>
        /// Gets the Sales Order as a Pick List for selecting stock for pickers
        /// </summary>
        Task<List<PickListItem>> GetSOPPickListAsync(string SOPOrderNo, string Store);

        /// <summary>
        /// Gets the PDPick order as a Pick List for selecting stock for pickers
        /// </summary>
        /// <param name="PickNumber"></param>
        /// <returns></returns>
        Task<List<PickListItem>> GetPDPickOrderList(string PickNumber);

        /// <summary>
        /// Get the Sales Order as a Pick List for selecting stock for pickers
        /// </summary>
        /// <param name="PickNumber"></param>
        /// <param name="IsWavePack"></param>
        /// <returns></returns>
        Task<List<PickListItem>> GetObbezoWABWaveOrderList(string PickNumber, bool IsWavePack);

 
        /// <summary>
        /// Gets the list of Sales Orders to despatch
        /// </summary>
        Task<List<SOPOrderReturn>> GetSalesOrdersToDespatch(long WarehouseID, string DeliveryServiceDesc);

        /// <summary>
        /// Gets the list of Sales Orders to despatch filtered by tote number
        /// </summary>
        Task<List<SOPOrderReturn>> GetSalesOrdersToDespatchByTote(long WarehouseID, string ToteNumber);

        /// <summary>
        /// Gets the list of Country codes
        /// </summary>
        Task<List<CountryCode>> GetCountryCodes();

        /// <summary>
        /// Gets the list of SOP analysis codes
        /// </summary>
        /// <returns></returns>
        Task<List<SOPAnalysisCode>> GetSOPAnalysisCodes();

        /// <summary>
        /// Check the sales order to make sure it exists
        /// </summary>
        /// <param name="DocumentNo"></param>
        /// <returns></returns>
        Task<SOPOrderReturn> CheckSalesOrderExists(string DocumentNo, long WarehouseID);

        /// <summary>
        /// Allocate the sales order to the warehouse
        /// </summary>
        /// <param name="SOPOrderReturn"></param>
        /// <returns></returns>
        Task<SOPOrderReturn> AllocateSalesOrder(SOPOrderReturn SOPOrderReturn);

        /// <summary>
        /// Gets the list of PDPicks to despatch
        /// </summary>
        Task<List<SOPOrderReturn>> GetPDPicksAsync(long WarehouseID);

        /// <summary>
        /// Gets the list of Waves to despatch
        /// </summary>
        Task<List<WavePick>> GetObbezoWABWavesToDespatch(long WarehouseID, bool IsPacking);

        /// <summary>
        /// Gets the list of Sales Order Returns to receive
        /// </summary>
        /// <returns></returns>
        Task<List<SOPOrderReturn>> GetSOPReturnsAsync(long warehouseID);

        /// <summary>
        /// Gets the infomation about the Sales Order
        /// </summary>
        /// <param name="SOPOrderReturnID"></param>
        /// <returns></returns>
        Task<SOPOrderReturnInfo> GetSalesOrderInfo(long SOPOrderReturnID);

        /// <summary>
        /// Gets the infomation about the Wave
        /// </summary>
        /// <param name="ObbezoWABWaveID"></param>
        /// <returns></returns>
        Task<WavePick> GetWaveInfo(long ObbezoWABWaveID);

        /// <summary>
        /// Gets the query list of bin items for a bin name
        /// </summary>
        Task<List<BinItemSelection>> GetStockInBinsWithName(string binName, bool FreeStockOnly, ShippingContainerType ShippingContainerType = ShippingContainerType.None, bool IsHideBinsWithZeroStock=true);

        /// <summary>
        /// Get the collection of packages stored in a box
        /// </summary>
        /// <param name="boxNumber"></param>
        /// <param name="ShippingContainerType"></param>
        /// <returns></returns>
        Task<List<BinItemSelection>> GetShippingContainerDetails(string boxNumber, ShippingContainerType ShippingContainerType = ShippingContainerType.None);

        /// <summary>
        /// Get the collection of packages stored in a shipping container
        /// </summary>
        /// <param name="boxNumber"></param>
        /// <param name="ShippingContainerType"></param>
        /// <param name="binItemID"></param>
        /// <param name="isIncludeUnallocated"></param>
        /// <returns></returns>
        Task<ShippingContainer> GetShippingContainer(string boxNumber, ShippingContainerType ShippingContainerType = ShippingContainerType.None, long binItemID = 0, bool isIncludeUnallocated = false);

        /// <summary>
        /// Gets the second reference of a box, stored against the box traceable item
        /// </summary>
        /// <param name="TraceableItemID"></param>
        /// <returns></returns>
        Task<string> GetBoxSecondReference(long TraceableItemID);

        /// <summary>
        /// Gets the list of bin items in the specifed transfer
        /// </summary>
        Task<List<BinItemSelection>> GetStockForWavePutAway(long ObbezoWABTransferID, bool FreeStockOnly);

        /// <summary>
        /// Creates a wave put away for the selected items and transfers them to the pick location
        /// </summary>
        /// <param name="TransferNumber"></param>
        /// <param name="SelectedItems"></param>
        /// <returns></returns>
        Task<TransferModel> CreatePutAwayWave(IEnumerable<BinItemSelectionGroup> SelectedItems, string TransferNumber = "");

        /// <summary>
        /// Gets the list of items for the allocations provided
        /// </summary>
        /// <param name="AllocationIDs"></param>
        /// <returns></returns>
        Task<List<BinItemSelection>> GetStockInfoForAllocations(IEnumerable<long> AllocationIDs);

        /// <summary>
        /// Gets the available operations for works orders
        /// </summary>
        /// <returns></returns>
        Task<List<Operation>> GetOperations();

        /// <summary>
        /// Gets a stock item for the chosen warehouse and item
        /// </summary>
        /// <param name="StockItemID"></param>
        /// <returns></returns>
        Task<StockItem> GetStockItem(long StockItemID);

        /// <summary>
        /// Gets the list of items associated with the sales order return provided
        /// </summary>
        /// <param name="sOPOrderReturnID">Sales Order Return to find Receipt Lines for</param>
        /// <returns>List of Receipt Lines</returns>
        Task<List<ReceiveListItem>> GetSOPReturnLinesAsync(long sOPOrderReturnID);

        /// <summary>
        /// Get the stock transfer lines for the provided transfer reference.
        /// </summary>
        /// <param name="TransferReference"></param>
        /// <returns>transfer lines</returns>
        Task<List<ReceiveListItem>> GetStockTransferLinesAsync(string TransferReference);
        
        /// <summary>
        /// Post a new StockTransfer order.
        /// </summary>
        /// <param name="stockTransferModel"></param>
        /// <param name="binItemSelections"></param>
        /// <returns></returns>
        Task<StockTransferModel> PostNewStockTransfer(StockTransferModel stockTransferModel, IEnumerable<BinItemSelection> binItemSelections);

        /// <summary>
        /// Post new lines to an exisitng stock transfer order
        /// </summary>
        /// <param name="stockTransfer"></param>
        /// <param name="binItemSelections"></param>
        /// <returns></returns>
        Task<DespatchResult> PostNewLinesToStockTransfer(StockTransferModel stockTransfer, IEnumerable<BinItemSelection> binItemSelections); 

        /// <summary>
        /// Gets all stock items associated with this warehouse
        /// </summary>
        /// <param name="WarehouseID">Warehouse Iem will be returned for</param>
        /// <returns>List of stock items for this warehouse</returns>
        Task<List<StockItem>> GetStockItems(long WarehouseID);

        /// <summary>
        /// Loads the list of product group attributes
        /// </summary>
        /// <returns></returns>
        Task<List<ProductGroupBatchAttribute>> GetProductGroupAttributes();

        /// <summary>
        /// Gets a list of Courier companies and tracking urls
        /// </summary>
        /// <returns></returns>
        Task<List<Courier>> GetCouriers();

        /// <summary>
        /// Gets the stock for the warehouse, either from the warehouse itself or for the bins instead
        /// </summary>
        /// <param name="WarehouseID"></param>
        /// <param name="BinName"></param>
        /// <returns></returns>
        Task<List<WarehouseItemQuantity>> GetStockLevels(long WarehouseID, string BinName);
        
        /// <summary>
        /// Gets the stock balances for the item in all warehouses, allocated and unallocated
        /// </summary>
        /// <param name="StockItemID"></param>
        /// <param name="WarehouseID"></param>
        /// <returns></returns>
        Task<List<WarehouseItemQuantity>> GetStockItemBalancesByItem(long StockItemID, long WarehouseID); 
        
        /// <summary>
        /// Gets a list of Bins with in a stocktake
        /// </summary>
        /// <param name="stocktakeID"></param>
        /// <returns></returns>
        Task<List<StocktakeBin>> GetStocktakeBins(long stocktakeID);

        /// <summary>
        /// Gets a list of Stock Items to be stocktaked associated withthe bin and tasktake
        /// </summary>
        /// <param name="stocktakeBin"></param>
        Task<List<StocktakeCountItem>> GetStocktakeItems(StocktakeBin stocktakeBin);

        /// <summary>
        /// Gets a list of dynamic Stock Take Bins, 
        /// created from PostDynamicStocktakeBinValues
        /// </summary>
        /// <param name="stocktakeID"></param>
        /// <returns></returns>
        Task<List<StocktakeBin>> GetDynamicStocktakeBins(long stocktakeID);

        /// <summary>
        /// Gets a list of Stock Items for a to be stocktaked dynamic bin
        /// </summary>
        /// <param name="stocktakeBin"></param>
        Task<List<StocktakeCountItem>> GetDynamicStocktakeItems(StocktakeBin stocktakeBin);

        /// <summary>
        /// Add a single StockItem to a dynamic Stock Take
        /// </summary>
        /// <param name="StockTakeID">Stock Take ID</param>
        /// <param name="BinItemID">Bin Item ID being Stock Taken</param>
        /// <param name="Quantity">Quanity of BinItem being Stock Taken</param>
        /// <param name="TraceableItems">List of the BinItemTraceableItems which have been scanned </param>
        Task<StocktakeCountItem> CreateDynamicStocktakeItem(long StockTakeID, long BinItemID, decimal Quantity, List<TraceableItem> TraceableItems);

        /// <summary>
        /// Gets the allocations for a Works Order
        /// </summary>
        /// <returns>collection of WorksOrderAllocationLine</returns>
        Task<IEnumerable<WorksOrderAllocationLine>> GetWorksOrderLines(long WorksOrderID);

        /// <summary>
        /// Gets the allocated Works Order finished items for the current works order
        /// </summary>
        Task<IEnumerable<WorksOrderLine>> WorksOrderLines(long? WorksOrderID = null, long? stockItemID = null);
        
        /// <summary>
        /// Gets a specific allocatted works order finished item
        /// </summary>
        /// <param name="WorksOrderID"></param>
        /// <param name="StockItemID"></param>
        /// <returns></returns>
        Task<WorksOrderFinishedItem> GetWorksOrderFinishedStockItem(long WorksOrderID, long StockItemID);

        /// <summary>
        /// This gets the works order finished items from the server
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<WorksOrderFinishedItem>> GetWorksOrderFinishedItems(long WorksOrderID);
       
        /// <summary>
        /// This gets the works order finished items from the server for backflushing
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<WorksOrderFinishedItem>> GetWorksOrderFinishedItemsForBackflush(long WorksOrderID);

        /// <summary>
        /// Gets a list of the Works Orders associated with the warehouse provided and the new works orders with in the warehouse.
        /// </summary>
        /// <param name="WarehouseID">The warehouse the works order are linked to</param>
        /// <param name="IncludeNewWorksOrders">Include the new works orders which are completed with a zero quantity to be completed</param>
        /// <returns>List of WorksOrders</returns>
        Task<List<WorksOrderBasic>> GetWorksOrdersAsync(long WarehouseID, bool IncludeNewWorksOrders); 
        
        /// <summary>
        /// Posts a failed bin scan to the server for review by the user
        /// </summary>
        /// <param name="item"></param>
        /// <param name="reason"></param>
        /// <param name="type"></param>
        /// <param name="SelectedStockItemID"></param>
        /// <returns></returns>
        Task<HttpResponse> PostBinScanFailure(string item, string reason, string type, long SelectedStockItemID);

        /// <summary>
        /// Add the traceable number to the current item
        /// </summary>
        /// <param name="assignTraceableNumberRequest"></param>
        /// <returns></returns>
        Task<HttpResponse> AssignTraceableNumber(AssignTraceableNumberRequest assignTraceableNumberRequest);

        /// <summary>
        /// posts the add stock results to the server
        /// </summary>
        /// <param name="Request"></param>
        /// <returns></returns>
        Task<AddStockResult> PostAddStock(PostAddStockRequestBuilder Request);

        /// <summary>
        /// Posts an amended works order allocations to the server for the works order
        /// </summary>
        /// <param name="Request"></param>
        /// <returns></returns>
        Task<HttpResponse> AddIssuedStockToWorksOrder(AddUpdateWorksOrderLineModel Request);

        /// <summary>
        /// Gets the works order line change reasons
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<WorksOrderLineChangeReason>> GetWorksOrderLineChangeReasons();

        /// <summary>
        /// Posts the data to the API with the PO item for the BinItem Allocation
        /// This includes any additional Issue details
        /// </summary>
        /// <param name="WorksOrderAllocationLines"></param>
        /// <returns></returns>
        Task<HttpResponse> PostIssueWorksOrderAllocations(List<WorksOrderAllocationLine> WorksOrderAllocationLines);

        /// <summary>
        /// Issues a works order line directly to the works order from the free stock in Sage
        /// </summary>
        /// <param name="reqObjs"></param>
        /// <returns></returns>
        Task<HttpResponse> IssueWorksOrderLine(PickListItem reqObjs);

        /// <summary>
        /// Allocates a works order line from the free stock in Sage
        /// </summary>
        /// <param name="reqObjs"></param>
        /// <returns></returns>
        Task<HttpResponse> AllocateWorksOrderLine(PickListItem reqObjs);

        /// <summary>
        /// Posts the traceable issue data to the API 
        /// </summary>
        /// <param name="reqObjs"></param>
        /// <returns></returns>
        Task<HttpResponse> PostIssueWorksOrderAllocations(List<PostWorksOrderIssueRequest> reqObjs);

        /// <summary>
        /// UnIssues works order lines
        /// </summary>
        /// <param name="WorksOrderAllocationLines"></param>
        /// <returns></returns>
        Task<HttpResponse> UnIssueWorksOrderItems(List<WorksOrderAllocationLine> WorksOrderAllocationLines);

        /// <summary>
        /// General Book in all items on a works order
        /// </summary>
        /// <param name="PostWOFinishedItemRequest"></param>
        /// <returns></returns>
        Task<WOBookInResult> PostBookWorksOrderFinishedItems(PostWOFinishedItemRequest PostWOFinishedItemRequest);

        /// <summary>
        /// Confirms a pick for the item
        /// </summary>
        /// <param name="oPickListItem"></param>
        /// <returns></returns>
        Task<PickItemResult> WABPick_PickItem(PickListItem oPickListItem, PickListItem.PickTypeEnum HeaderType, long HeaderID);
   
        /// <summary>
        /// Confirms a pack for the item
        /// </summary>
        /// <param name="oPickListItem"></param>
        /// <returns></returns>
        Task<PickItemResult> WABPick_PackItem(PickListItem oPickListItem, PickListItem.PickTypeEnum HeaderType, long HeaderID, bool IsZonePacker, ShippingContainer CurrentBox);

        /// <summary>
        /// Pack List Items
        /// </summary>
        /// <param name="oPackItems"></param>
        /// <returns></returns>
        Task<PickItemResult> PostPackListItems(List<PickListItem> oPackItems, PickListItem.PickTypeEnum HeaderType, long HeaderID);

        /// <summary>
        /// UnPack Free Text Item
        /// </summary>
        /// <param name="oPickListItems"></param>
        /// <returns></returns>
        Task<HttpResponse> UnPackFreeTextItems(List<PickListItem> oPickListItems);

        /// <summary>
        /// Posting the purchase order lines which are being receipted and place then in the receipting bin.
        /// </summary>
        /// <param name="POPOrderReturn">PurchaseOrderReceipt with the list of PO Lines to be receipted into the Purchase Order Return and forwarded to the bin.</param>
        /// <param name="targetBin">The specified bin to put the PO Lines into.</param>
        Task<POReceiptResult> PostPurchaseOrderLines(POPOrderReturn POPOrderReturn, string targetBin);

        /// <summary>
        /// Post a container with receipted recevied items
        /// </summary>
        /// <param name="POPOrderReturn">The information about the receipt</param>
        /// <param name="binTarget">The Bin the new items are to be placed into</param>
        /// <param name="ObbezoDistContainer">The container the PO has been added to</param>
        /// <param name="IsPartReceive">Whether the items are all being deliverd at once or in parts</param>
        /// <returns></returns>
        Task<POReceiptResult> PostPOPContainerGoodsReceived(POPOrderReturn POPOrderReturn, string binTarget, ObbezoDistContainer ObbezoDistContainer, bool IsPartReceive);

        /// <summary>
        /// Adds a delivery note for this receipt
        /// </summary>
        /// <param name="POPOrderReturn"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        Task<HttpResponse> AddGoodsReceivedNote(POPOrderReturn POPOrderReturn, Stream stream, string POPReceiptReturnID);

        /// <summary>
        /// Posting the images to the SalesOrder associated with it.
        /// </summary>
        /// <param name="SOPOrderReturn"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        Task<HttpResponse> AddSOPReturnImage(SOPOrderReturn SOPOrderReturn, Stream stream);

        /// <summary>
        /// Adds a photo of a return - SOP return
        /// </summary>
        /// <param name="SOPOrderReturn"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        Task<HttpResponse> AddSOPPhoto(SOPOrderReturn SOPOrderReturn, Stream stream);

        /// <summary>
        /// Post a stock issue to Sage
        /// </summary>
        /// <param name="InternalIssue"></param>
        /// <returns></returns>
        Task<HttpResponse> PostStockIssueAsync(InternalIssue InternalIssue, bool ignoreIdenticalNominalWarning);

        /// <summary>
        /// Post a stock write off to Sage
        /// </summary>
        /// <returns></returns>
        Task<HttpResponse> PostStockWriteOff(WriteOff WriteOff);

        /// <summary>
        /// Gets the list of stock transfer items from the warehouse queue to be downloaded
        /// </summary>
        /// <param name="reference">Stock Transfer reference to receive</param>
        /// <returns>A list of pick list items</returns>
        Task<IEnumerable<PickListItem>> GetStockTransferPickList(string reference);


        /// <summary>
        /// Get the list of label definitions available.
        /// </summary>
        /// <returns></returns>
        Task<List<LabelDefinition>> GetLabelDefinitions();

        /// <summary>
        /// Posts the stock take bin values 
        /// </summary>
        /// <param name="stocktakeBin"></param>
        /// <param name="listItems"></param>
        /// <returns></returns>
        Task<HttpResponse> PostStocktakeBinValues(StocktakeBin stocktakeBin, IEnumerable<StocktakeCountItem> listItems);

        /// <summary>
        /// Posts the stock take bin valuse dynamically without a pre-sage generated dynamic stock take set built in the past
        /// </summary>
        /// <param name="stocktakeBin"></param>
        /// <param name="listItems"></param>
        /// <returns>the result of the dynamic stock take</returns>
        Task<StocktakeResult> PostDynamicStocktakeBinValues(StocktakeBin stocktakeBin, IEnumerable<StocktakeCountItem> listItems);

        /// <summary>
        /// Does a dynamic Stock Take for a Stock Item Count All Bins Containing WarehouseID
        /// </summary>
        /// <param name="WarehouseID"></param>
        /// <param name="StockCode"></param>
        /// <returns></returns>
        Task<Stocktake> CreateDynamicStocktakeForStockItem(long WarehouseID, string StockCode);
        
        /// <summary>
        /// Does a dynamic Stock Take for for scanning all items related to a particular Bin. 
        /// </summary>
        /// <param name="WarehouseID"></param>
        /// <param name="BinName"></param>
        /// <returns></returns>
		Task<Stocktake> CreateDynamicStocktakeForBin(long WarehouseID, string BinName);

        /// <summary>
        /// Post the transfer model to the server creating a new transfer document and returning its information
        /// </summary>
        /// <param name="FromBin"></param>
        /// <param name="ToBin"></param>
        /// <param name="transferModel"></param>
        /// <param name="reasonForTransfer"></param>
        Task<TransferModel> PostTransferStock(BinItemSelection FromBin, string ToBin, TransferModel transferModel,
            StockListReason reasonForTransfer);

        /// <summary>
        /// Transfer Shipping Containers to a new bin or shipping container
        /// </summary>
        /// <param name="TransferReceiptRequest"></param>
        /// <returns></returns>
        Task<ReceiptResult> TransferShippingContainer(TransferShippingContainerRequest TransferReceiptRequest);

        /// <summary>
        /// Passes the stock from an inspection bin to a specifed target bin
        /// </summary>
        /// <param name="FromBin"></param>
        /// <param name="ToBin"></param>
        /// <param name="AnalysisCodeMapping"></param>
        /// <returns></returns>
        Task<HttpResponse> PassInspectedStock(BinItemSelection FromBin, string ToBin, List<AnalysisCodeMapping> AnalysisCodeMapping);

        /// <summary>
        /// Posts the sales order to an existing wave being created via the wave pick web app and returns the updated wave
        /// </summary>
        /// <param name="PDPickID"></param>
        /// <param name="SOPOrderNumber"></param>
        /// <returns></returns>
        Task<WavePick> AddSalesOrderToPDPick(long PDPickID, string SOPOrderNumber);

        /// <summary>
        /// Posts the sales order to an existing wave being created via the wave pick web app and returns the updated wave
        /// </summary>
        /// <param name="ObbezoWABWaveID"></param>
        /// <param name="SOPOrderNumber"></param>
        /// <returns></returns>
        Task<WavePick> AddSalesOrderToObbezoWABWave(long ObbezoWABWaveID, string SOPOrderNumber);

        /// <summary>
        /// Creates a wave for the sales orders provided and returns the wave
        /// </summary>
        /// <param name="OrderNumbers"></param>
        /// <returns></returns>
        Task<WavePick> CreateObbezoWABWaveForOrders(List<string> OrderNumbers);

        /// <summary>
        /// Creates the new wave with the name provided
        /// </summary>
        /// <param name="WaveNumber"></param>
        /// <returns></returns>
        Task<WavePick> CreateObbezoWABWave(string WaveNumber);

        /// <summary>
        /// Fails the stock from an inspection bin by allocating to opposite analysis code mapping
        /// </summary>
        /// <param name="FromBin"></param>
        /// <param name="AnalysisCodeMapping"></param>
        /// <returns></returns>
        Task<HttpResponse> FailInspectedStock(BinItemSelection FromBin, List<AnalysisCodeMapping> AnalysisCodeMapping);

        /// <summary>
        /// Print labels
        /// </summary>
        /// <param name="printLabelRequests"></param>
        /// <returns></returns>
        Task<HttpResponse> PrintLabels(List<PrintLabelRequest> printLabelRequests);

        /// <summary>
        /// Print  packing list for the return
        /// </summary>
        /// <param name="SOPOrderReturn"></param>
        /// <param name="WarehouseID"></param>
        /// <returns></returns>
        Task<HttpResponse> PrintPackingList(SOPOrderReturn SOPOrderReturn, long WarehouseID);

        /// <summary>
        /// Gets the print packing list for the packages listed
        /// </summary>
        /// <param name="PackageNumbers"></param>
        /// <param name="WarehouseID"></param>
        /// <returns></returns>
        Task<HttpResponse> PrintPackagePackingList(List<string> PackageNumbers, long WarehouseID); 
        
        /// <summary>
        /// Prints a label for the shipping container
        /// </summary>
        /// <param name="printLabelRequest"></param>
        /// <param name="WarehouseID"></param>
        /// <returns></returns>
        Task<HttpResponse> PrintSOBoxLabels(PrintLabelRequest printLabelRequest, long WarehouseID);

        /// <summary>
        /// Loads the shipping container in the the second shipping container
        /// </summary>
        /// <param name="SelectedShippingContainer"></param>
        /// <param name="ShippingContainerOnto"></param>
        Task<HttpResponse> LoadShippingContainerOnTo(ShippingContainer SelectedShippingContainer, ShippingContainer ShippingContainerOnto);

        /// <summary>
        /// Close the boxes
        /// </summary>
        /// <param name="ShippingContainers"></param>
        /// <param name="CreateCourierLabels"></param>
        /// <param name="despatchResults"></param>
        /// <param name="selectedCourier"></param>
        /// <returns></returns>
        Task<HttpResponse> CloseBoxes(List<ShippingContainer> ShippingContainers, bool CreateCourierLabels, List<DespatchResult> despatchResults, string selectedCourier); 
        
        /// <summary>
        /// Print the labels for the shipping container
        /// </summary>
        /// <param name="PrintBoxLabelsRequest"></param>
        /// <returns></returns>
        Task<PrintBoxLabelsRequest> PrintBoxLabels(PrintBoxLabelsRequest PrintBoxLabelsRequest); 
        
        /// <summary>
        /// Print the labels for the items in the shipping container
        /// </summary>
        /// <param name="PrintBoxLabelsRequest"></param>
        /// <returns></returns>
        Task<PrintBoxLabelsRequest> PrintPackageContentLabels(PrintBoxLabelsRequest PrintBoxLabelsRequest);

        /// <summary>
        /// Prints the labels for the box - used when we confirm despatch
        /// </summary>
        /// <param name="SOPOrderReturn"></param>
        /// <param name="ObbezoWABBoxID"></param>
        /// <param name="IdentificationNo"></param>
        /// <returns></returns>
        Task<HttpResponse> PrintBoxSingleLabel(long SOPOrderReturn, long ObbezoWABBoxID, string IdentificationNo);

        /// <summary>
        /// Update the user's default printers
        /// </summary>
        /// <param name="DefaultPrinters"></param>
        /// <returns></returns>
        Task<HttpResponse> UpdateUserDefaultPrinters(DefaultPrinters DefaultPrinters);

        /// <summary>
        /// Update the user's sales order filters
        /// </summary>
        /// <param name="SOPFilterRequest"></param>
        /// <returns></returns>
        Task<HttpResponse> UpdateUserSOPFilters(SOPFilterRequest SOPFilterRequest);

        /// <summary>
        /// Clear the user lock status on logout.
        /// </summary>
        /// <returns></returns>
        Task<HttpResponse> ClearUserLock();

        /// <summary>
        /// Checks the user trying to log into the web app against what has been returned from sage.
        /// </summary>
        /// <param name="UserLogin">the data  to find information sage database about this users,</param>
        /// <returns>
        /// </returns>
        Task<UserLogin> QueryLogin(UserLogin UserLogin);

        /// <summary>
        /// Gets the list of  stock transfers to despatch to another warehouse.
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<StockTransferModel>> GetStockTransfersToDespatch(long warehouseID);

        /// <summary>
        /// Gets the list of stock transfers for a the current user's warehouse.
        /// </summary>
        /// <param name="StockListReason"></param>
        /// <returns>Collection of TransferModel</returns>
        Task<IEnumerable<TransferModel>> GetTransfers(long warehouseID, StockListReason StockListReason);

        /// <summary>
        /// Get the list of Bin Items for a Transfer
        /// </summary>
        /// <param name="TransferNumber"></param>
        /// <returns></returns>
        Task<List<BinItemSelection>> GetTransferItems(string TransferNumber);

        /// <summary>
        /// Receive the transfer items
        /// </summary>
        /// <param name="TransferReceiptRequest"></param>
        /// <returns></returns>
        Task<ReceiptResult> ReceiveTransferItems(TransferReceiptRequest TransferReceiptRequest);

        /// <summary>
        /// Receives all the items from the specifed bin
        /// </summary>
        /// <param name="TransferReceiptRequest"></param>
        /// <returns></returns>
        Task<ReceiptResult> PickUpAllItemsInBin(TransferReceiptRequest TransferReceiptRequest);

        /// <summary>
        /// Gets the list of transfers to receive by warehouse.
        /// </summary>
        /// <param name="warehouseID"></param>
        /// <returns></returns>
        Task<IEnumerable<StockTransferModel>> GetStockTransfersToReceive(long warehouseID);

        /// <summary>
        /// Gets the url for the app update to determine if we have an update
        /// </summary>
        /// <returns></returns>
        Task<string> GetAppUpdateURL();

        /// <summary>
        /// Gets a list of the server assembly names so that they can be compared to the local assembly versions.
        /// </summary>
        /// <param name="UserLogin"></param>
        /// <returns></returns>
		Task<List<ServerAssembly>> GetServerAssemblies(UserLogin UserLogin);

        /// <summary>
        /// Get the status of the hangfire service
        /// </summary>
        /// <param name="ServiceName"></param>
        /// <returns></returns>
		Task<HttpResponse> GetServiceStatus(string ServiceName);

        /// <summary>
        /// Starts the service from data provided aka the hangfire service
        /// </summary>
        /// <param name="ServiceName"></param>
        /// <returns></returns>
		Task<HttpResponse> StartService(string ServiceName);
        
        /// <summary>
        /// Logs the user into the service api 
        /// </summary>
        /// <param name="UserLogin"></param>
        /// <returns></returns>
        Task<Tuple<bool, string, string>> TryLogin(UserLogin UserLogin, string DeviceID, bool IsOverrideAlreadyLoggedIn);

        /// <summary>
        /// Gets the warehouses for the user
        /// </summary>
        /// <param name="Username"></param>
        /// <returns></returns>
        Task<List<ObbezoWABUserWarehouse>> GetObbezoWABUserWarehouses(string Username);

        /// <summary>
        /// Gets the warehouses for all users
        /// </summary>
        /// <returns></returns>
        Task<List<ObbezoWABUserWarehouse>> GetAllObbezoWABUserWarehouses();
        
        /// <summary>
        /// Gets the store list for the SOPID 
        /// </summary>
        /// <param name="SOPOrderReturnID"></param>
        /// <returns></returns>
        Task<List<Store>> GetStoresForSalesOrder(long SOPOrderReturnID);

        /// <summary>
        /// Logout of the service for the logged in user
        /// </summary>
        /// <returns></returns>
        Task<HttpResponse> LogoutCurrentUser();

        /// <summary>
        /// Despatch stock transfer lines
        /// </summary>
        /// <param name="despatchLines"></param>
        /// <returns></returns>
		Task<DespatchResult> DespatchStockTransferLines(IEnumerable<PickListItem> despatchLines, bool despatchAllPicked, StockTransferModel stockTransfer);

        /// <summary>
        /// Gets serials associated to stock transfer for despatch confirmation
        /// </summary>
        /// <param name="stockTransfer"></param>
        /// <param name="BinNamePrefix"></param>
        /// <returns></returns>
		Task<IEnumerable<TraceableItemCollection>> GetStockTransferAvailableSerials(StockTransferModel stockTransfer, string BinNamePrefix);

        /// <summary>
        /// Created supplier barcode
        /// </summary>
        /// <param name="popLineID"></param>
        /// <param name="barcode"></param>
        /// <returns></returns>
        Task CreateSupplierBarcode(long popLineID, string barcode);

        /// <summary>
        /// Create the new stock item barcode
        /// </summary>
        /// <param name="barcode"></param>
        /// <param name="ItemID"></param>
        /// <returns></returns>
        Task CreateStockBarcode(string barcode, long ItemID);

        /// <summary>
        /// Report an issue with the the bin
        /// </summary>
        /// <param name="binItemID"></param>
        /// <param name="isProblem"></param>
        /// <param name="problemReason"></param>
        /// <returns></returns>
        Task ReportBinProblem(long binItemID, bool isProblem, string problemReason);

        /// <summary>
        /// Checks whether the user is still able to have the stock transfer open, returning the username of anyone else with the stock transfer lock if present
        /// </summary>
        /// <param name="stockTransferID"></param>
        /// <returns></returns>
        Task<string> GetSageUserWithStockTransferOpen(long stockTransferID); 
        
        /// <summary>
        /// Checks whether the sales order is open in Sage, returning the username of anyone else with the order open if present
        /// </summary>
        /// <param name="sopOrderReturnID"></param>
        /// <returns></returns>
        Task<string> CheckIfOrderIsOpenInSage(long sopOrderReturnID); 

        /// <summary>
        /// Un-Pick Free Text items from a Sales Order
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        Task UnPickFreeTextItems(List<PickListItem> list);

        /// <summary>
        /// Posts a received sales order return
        /// </summary>
        /// <param name="sopOrderReturn"></param>
        /// <param name="receiptItems"></param>
        /// <param name="binTargetOverride"></param>
        /// <param name="IsConfirmedAllowDuplicateNumbers"></param>
        /// <returns></returns>
        Task<ReceiptResult> PostSOPReturnReceipt(SOPOrderReturn sopOrderReturn, List<ReceiveListItem> receiptItems, string binTargetOverride, bool IsConfirmedAllowDuplicateNumbers);

        /// <summary>
        /// Completes a wave, releasing any boxes and setting the wave as completed to be packed.
        /// </summary>
        /// <param name="ObbezoWABWaveID"></param>
        /// <returns></returns>
        Task<HttpResponse> CompleteWave(long ObbezoWABWaveID);

        /// <summary>
        /// Release the group picking lock for the wave.
        /// </summary>
        /// <param name="PickNumber"></param>
        /// <returns></returns>
        Task<HttpResponse> ReleaseGroupPickingLock(string PickNumber);

        /// <summary>
        /// Posts a received stock transfer return
        /// </summary>
        /// <param name="stockTransferModel"></param>
        /// <param name="receiptItems"></param>
        /// <param name="binTargetOverride"></param>
        /// <returns></returns>
        Task<ReceiptResult> PostStockTransferReceipt(StockTransferModel stockTransferModel, List<ReceiveListItem> receiptItems, string binTargetOverride);

        /// <summary>
        /// Validates a barcoded item which is either an asset, which is validated against the mobile hire transfer,
        /// or if not an asset then it is validated against the works order requirements
        /// </summary>
        /// <returns></returns>
        Task<HttpResponse> ValidateSerial(SerialValidationRequest args);

        /// <summary>
        /// Validates the second pass for the serials
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        Task<HttpResponse> ValidateSerials(MultipleSerialsValidationRequest args);

        /// <summary>
        /// Posts the operations activity as a restation or completion of the operation task.
        /// </summary>
        /// <param name="activtyType"></param>
        /// <returns></returns>
        Task<HttpResponse> PostOperationActivity(Operation op, string username, string activtyType);

        /// <summary>
        /// Finds the active operation for the current user
        /// </summary>
        /// <returns></returns>
        Task<List<Operation>> FindActiveOperation(string userName);

        /// <summary>
        /// Gets the list of operation transactions for the current works order
        /// </summary>
        /// <returns></returns>
        Task<List<WorksOrderCostTransaction>> OperationTransactionHistory(long worksOrderLineID);

        /// <summary>
        /// Returns the list of purchase orders against the stock item passed to the service
        /// </summary>
        /// <param name="StockItemID"></param>
        /// <param name="WarehouseID"></param>
        /// <returns></returns>
        Task<List<POPOnOrder>> GetPOPOnOrder(long StockItemID, long WarehouseID);

        /// <summary>
        /// Posts a request to update the flags for a bin item
        /// </summary>
        /// <param name="BinItemID"></param>
        /// <param name="BinNameIfSetForAllStockItems"></param>
        /// <param name="AllocationPriority"></param>
        /// <returns></returns>
        Task<HttpResponse> SetBinItem(long BinItemID, string BinNameIfSetForAllStockItems, long AllocationPriority);


        /// <summary>
        /// Returns a list of all containers, no warehouse limitation
        /// </summary>
        /// <returns></returns>
        Task<List<ObbezoDistContainer>> GetObbezoDistContainers();

        /// <summary>
        /// Returns a list of the replenishments for a specifed warehouse
        /// </summary>
        /// <param name="WarehouseID"></param>
        /// <returns></returns>
        Task<List<ObbezoWABReplenish>> GetObbezoWABReplenishs(long WarehouseID);

        /// <summary>
        /// Returns the binlocations to be picked from for the replenishment
        /// </summary>
        /// <param name="ObbezoWABReplenishID"></param>
        /// <returns></returns>
        Task<List<BinItemSelection>> GetObbezoWABReplenishToPick(long ObbezoWABReplenishID);

        /// <summary>
        /// Confirms the picking of a replenishment
        /// </summary>
        /// <param name="oBinItemSelection"></param>
        /// <returns></returns>
        Task<HttpResponse> PostReplenishmentPicked(BinItemSelection oBinItemSelection);

        /// <summary>
        /// Returns the binlocations to be pickedto for the replenishment
        /// </summary>
        /// <param name="ObbezoWABReplenishID"></param>
        /// <returns></returns>
        Task<List<BinItemSelection>> GetObbezoWABReplenishToPutAway(long ObbezoWABReplenishID);

        /// <summary>
        /// Confirms the put away of a replenishment
        /// </summary>
        /// <param name="oBinItemSelection"></param>
        /// <returns></returns>
        Task<HttpResponse> PostReplenishmentPutAway(BinItemSelection oBinItemSelection);

        /// <summary>
        /// Returns a collection of shipping container packages which have not been despatched, where the IsAllocated flag is 0
        /// </summary>
        /// <param name="SOPOrderReturnID"></param>
        /// <returns></returns>
        Task<List<ShippingContainer>> GetBoxesNotDespatched(long SOPOrderReturnID);

		/// <summary>
		/// Clears the boxes provided from the wave provided, returns the items to the original bins and removes all packages from the box.
		/// </summary>
		/// <param name="SOPOrderReturnID"></param>
		/// <returns></returns>
		Task<HttpResponse> ClearBoxes(long SOPOrderReturnID);

        /// <summary>
        /// Clear a single box with the specified box id.
        /// </summary>
        /// <param name="ObbezoWABBoxID"></param>
        /// <returns></returns>
        Task<HttpResponse> ClearBox(long ObbezoWABBoxID);

        /// <summary>
        /// Gets a list of the Mobile Hire Transfers which can be despatched from this warehouse
        /// Includes Single and Multiple Transfers
        /// </summary>
        /// <returns></returns>
        Task<List<ObbezoHMTransfer>> GetObbezoHMTransfersToDespatch(long WarehouseID);

        /// <summary>
        /// Gets a list of the Mobile Hire Transfers which can be received into this warehouse
        /// Includes Single and Multiple Transfers
        /// </summary>
        /// <returns></returns>
        Task<List<ObbezoHMTransfer>> GetObbezoHMTransfersToReceive(long WarehouseID);

        /// <summary>
        /// Despatches the Mobile Hire Transfers which can be despatched from this warehouse
        /// Includes Single and Multiple Transfers
        /// </summary>
        /// <param name="ObbezoHMTransferItemRequest"></param>
        /// <returns></returns>
        Task<HttpResponse> DespatchReceiveObbezoHMTransfers(ObbezoHMTransferItemRequest ObbezoHMTransferItemRequest);

        /// <summary>
        /// Add a new SOP Line to a Sales Order for Stock Items Allowing to be a duplicate of a stock item
        /// </summary>
        /// <param name="PickItemRequest"></param>
        /// <returns></returns>
        Task<HttpResponse> AddSOPLine(PickItemRequest PickItemRequest);

        /// <summary>
        /// Get List of Sales Orders whose despatches can be amended
        /// </summary>
        /// <param name="WarehouseID"></param>
        /// <returns></returns>
        Task<List<SOPOrderReturn>> GetAmendDespatchList(long WarehouseID);

        /// <summary>
        /// Gets the Amended Despatch SOP lines
        /// </summary>
        /// <param name="SOPDespatchReceiptID"></param>
        /// <returns></returns>
        Task<List<ReceiveListItem>> GetAmendDespatchLines(long SOPDespatchReceiptID);
        /// <summary>
        /// Posts the Amended Sales Order Lines
        /// </summary>
        /// <param name="SOPOrderReturn"></param>
        /// <param name="ReceiptItems"></param>
        /// <returns></returns>
        Task<HttpResponse> PostAmendDespatchLines(SOPOrderReturn SOPOrderReturn, List<ReceiveListItem> ReceiptItems);

        /// <summary>
        /// Posts a works order issue back flush for the stock provided with the component stock and works order specific settings.
        /// </summary>
        /// <param name="Request"></param>
        /// <param name="ComponentBackFlushTraceableItems"></param>
        Task<AddStockResult> BackflushStockItem(PostAddStockRequestBuilder Request, List<BackFlushTraceableItem> ComponentBackFlushTraceableItems);

        /// <summary>
        /// Does a backflush on the entire works order from the component list it has when you backflush a stock item
        /// </summary>
        /// <param name="Request"></param>
        /// <param name="ComponentBackFlushTraceableItems"></param>
        Task<AddStockResult> BackflushWorksOrder(PostAddStockRequestBuilder Request, List<BackFlushTraceableItem> ComponentBackFlushTraceableItems);

        /// <summary>
        /// Gets the component stock for a specific item 
        /// </summary>
        /// <param name="StockItemID"></param>
        /// <param name="QuantitySelected"></param>
        /// <param name="SourceBinName"></param>
        /// <returns></returns>
        Task<List<BackFlushTraceableItem>> GetTraceableItemsFromBOM(long StockItemID, decimal QuantitySelected, string SourceBinName);

        /// <summary>
        /// Amends the quantity of the works order overall quantity
        /// </summary>
        /// <param name="Request"></param>
        /// <returns></returns>
        Task<HttpResponse> AmendWorksOrderQuantity(PostWOFinishedItemRequestBuilder Request);

        /// <summary>
        /// Returns the list of waves which have not started picking
        /// </summary>
        /// <returns></returns>
        Task<List<ObbezoWABWave>> GetObbezoWABWOWavesToPick();

        /// <summary>
        /// Returns the list of order numbers within a works order wave
        /// </summary>
        /// <param name="PickNumber"></param>
        /// <returns></returns>
        Task<List<PickListItem>> GetObbezoWABWOWavesToPickOrderList(long ObbezoWABWaveID, string PickNumber);

        /// <summary>
        /// Gets the list of zones
        /// </summary>
        /// <returns></returns>
        Task<List<ObbezoWABZone>> GetObbezoWABZones();

        /// <summary>
        /// Gets the list of people logged in to a zone
        /// </summary>
        /// <returns></returns>
        Task<List<ObbezoWABZone>> GetObbezoWABZoneUsers();

        /// <summary>
        /// Logs out the current user from the zones
        /// </summary>
        /// <returns></returns>
        Task<HttpResponse> PostVanPickerLogout(); 
        
        /// <summary>
        /// Gets the list of containers to pick for a pallet/van load
        /// </summary>
        /// <returns></returns>
        Task<List<ObbezoWABVanPick>> GetObbezoWABVanPicks(); 
        
        /// <summary>
        /// Gets the first sales order for the container that is ready to be picked.
        /// </summary>
        /// <returns></returns>
        Task<SOPOrderReturn> GetVanPackerFirstSalesOrder(long ObbezoWABVanPickID);
        
        /// <summary>
        /// Gets the next sales order for the container that is ready to be picked.
        /// </summary>
        /// <returns></returns>
        Task<SOPOrderReturn> GetVanPackerNextSalesOrder(long ObbezoWABVanPickLineID);

        /// <summary>
        /// Clears the ready to pick flag for the sales order in the pallet
        /// </summary>
        /// <param name="ObbezoWABVanPickLineID"></param>
        /// <returns></returns>
        Task<HttpResponse> PostVanPackerClearReadyToPick(long ObbezoWABVanPickLineID);

        /// <summary>
        /// Logs user into zones and gets sales orders from zones for van packing.
        /// </summary>
        /// <param name="ObbezoWABZones"></param>
        /// <returns></returns>
        Task<SOPOrderReturn> GetVanPickerSalesOrder(bool IsLogUserIntoZones, List<ObbezoWABZone> ObbezoWABZones);

        /// <summary>
        /// Takes a container barcode even though the method name speaks of a pallet number, so
        /// callers pass the scanned container barcode value. The result is plain text, not an order
        /// object, so callers must do any further lookup of the order themselves.
        /// </summary>
        Task<string> GetOrderReturnFromPalletNumber(string containerBarcode);

        /// <summary>
        /// apends zones current to the user against the ObbezoWABUser table
        /// </summary>
        /// <param name="ObbezoWABZones"></param>
        /// <returns></returns>
        Task<HttpResponse> PostUserCurrentZones(List<ObbezoWABZone> ObbezoWABZones);

        /// <summary>
        /// Gets the users current zones for van picking
        /// </summary>
        /// <returns></returns>
        Task<List<ObbezoWABZone>> GetUsersCurrentZones();

        /// <summary>
        /// Gets the list of Sales Orders To Pick by the Current Users Logged in Zones
        /// </summary>
        /// <param name="warehouseID"></param>
        /// <param name="SelectedDeliveryService"></param>
        /// <returns></returns>
        Task<List<SOPOrderReturn>> GetSalesOrdersByZones(long warehouseID, string SelectedDeliveryService);

        /// <summary>
        /// Gets the list of Waves To Pick by the Current Users Logged in Zones
        /// </summary> 
        /// <param name="warehouseID"></param>
        /// <param name="isPacking"></param>
        /// <returns></returns>
        Task<List<WavePick>> GetWavesByZones(long warehouseID, bool isPacking);
    }
}
