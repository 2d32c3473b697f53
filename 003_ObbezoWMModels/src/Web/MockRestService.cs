/*
 * Serves fixed, in-memory warehouse data through IWABDataService and never contacts a server. Each
 * method first awaits Task.Delay with the shared RequestDelay, then builds and returns a fresh
 * object graph. Callers therefore see a realistic pause, and they can change what they receive
 * without affecting later calls. The private constants at the top of the class give the product
 * group, stock item, warehouse, bin and customer identities that several methods reuse, so IDs and
 * codes stay consistent when one result is used to look up another. RequestDelay is the only state
 * the methods share, and no call order is required.
 */
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Constants;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Distribution;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Hire;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.JobCosting;
using Obbezo.WM.Models.Kitting;
using Obbezo.WM.Models.Objects.Courier;
using Obbezo.WM.Models.Objects.Infrastructure;
using Obbezo.WM.Models.Objects.Issue.Requests;
using Obbezo.WM.Models.Objects.Kitting.Requests;
using Obbezo.WM.Models.Objects.POP.Responses;
using Obbezo.WM.Models.Objects.SOP;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Objects.Transfer.Requests;
using Obbezo.WM.Models.Objects.WorksOrders.Requests;
using Obbezo.WM.Models.POP;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.TCM;
using Obbezo.WM.Models.WorksOrders;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace Obbezo.WM.Models.Web
{
    public partial class MockRestService : IWABDataService
    {
        /// <summary>
        /// The constants below form one consistent fixture. Stock item 2285 carries product group
        /// 1307 and reappears as StockItemID in stock levels, bin items, on-order lines, works
        /// orders, kits and label definitions, so a caller joining results on these IDs finds
        /// matches. Changing a value here changes it everywhere it is referenced.
        /// </summary>
        private const long _ProductGroupID1 = 1307;
        /// <summary>
        /// The product group code is returned as StockItem.ProductGroup beside _ProductGroupID1, so
        /// code and ID travel together in both stock item methods.
        /// </summary>
        private const string _ProducGroupCode1 = "BESPOKE";
        private const long _StockItemID1 = 2285;
        private const string _StockItemCode1 = "ACS/BLENDER";
        private const string _StockItemName1 = "Professional Blender 5 Speed";
        /// <summary>
        /// The warehouse ID and name appear together in on-order lines and in the mock login, and
        /// the ID alone appears on works order finished items. The logged-in user's warehouse
        /// therefore matches the warehouse on returned stock records.
        /// </summary>
        private const long _WarehouseID1 = 1296;
        private const string _WarehouseName1 = "Warehouse";
        /// <summary>
        /// _BinItemID1 is referenced only by GetWorksOrderFinishedItems; GetBinItems numbers its
        /// own bin 1. _BinName1 names that bin and also serves as the destination bin on pick lines
        /// and as the finished-item bin on kits.
        /// </summary>
        private const long _BinItemID1 = 2291;
        private const string _BinName1 = "Unspecified";
        /// <summary>
        /// The customer ID, account number and name are applied together on sales orders, SOP
        /// returns and order info. The name alone appears on preallocations, and the ID alone
        /// appears on the label definition.
        /// </summary>
        private const long _CustomerID1 = 1019;
        private const string _CustomerAccountNumber1 = "ABB001";
        private const string _CustomerName1 = "Abbey Retail Ltd";

        /// <summary>
        /// *Amendable* 
        /// How long you want your app to wait out the request in milliseconds 
        /// </summary>
        private int RequestDelay = 1000;

        /// <summary>
        /// Returns one internal area with IsDefault true and IsJCDefault false, so a caller picking
        /// the area flagged IsDefault gets ID 1.
        /// </summary>
        public async Task<List<InternalArea>> GetInternalAreasAsync()
        {
            // The same await opens every method in the class. With RequestDelay at 1000, each call
            // takes at least one second. At 0 the call finishes without pausing, and -1 makes it
            // wait indefinitely. Any other negative value makes Task.Delay throw
            // ArgumentOutOfRangeException before any data is built.
            await Task.Delay(RequestDelay);

            // Each call builds a new list, so a caller may add to it or change it without
            // affecting what the next call returns.
            return new List<InternalArea>
            {
                new InternalArea
                {
                    InternalAreaID = 1,
                    IsDefault = true,
                    IsJCDefault = false,
                    Name = "INTERNAL"
                }
            };
        }

        /// <summary>
        /// One category has IsDefault true, so a caller selecting the default write-off category
        /// finds exactly one match.
        /// </summary>
        public async Task<List<WriteOffCategory>> GetWriteOffCategoriesAsync()
        {
            await Task.Delay(RequestDelay);

            return new List<WriteOffCategory>
            {
                new WriteOffCategory
                {
                    WriteOffCategoryID = 1,
                    IsDefault = true,
                    Name = "Writeoff category one"
                }
            };
        }

        /// <summary>
        /// The single attribute is tied to _ProductGroupID1, the same group the mock stock items
        /// carry. Filtering attributes by a stock item's ProductGroupID therefore keeps it. It is
        /// optional, in use and has an empty default value.
        /// </summary>
        public async Task<List<ProductGroupBatchAttribute>> GetProductGroupAttributes()
        {
            await Task.Delay(RequestDelay);

            return new List<ProductGroupBatchAttribute>
            {
                new ProductGroupBatchAttribute
                {
                    ProductGroupBatchAttributeID = 1,
                    ProductGroupID = _ProductGroupID1,
                    Title = "Attribute one",
                    DefaultValue = "",
                    IsCompulsory = false,
                    IsInUse = true
                }
            };
        }

        /// <summary>
        /// The returned item echoes StockItemID, so any requested ID comes back with the same code,
        /// name and product group. TraceableType is NonTraceable, and every numbering, date and
        /// inspection flag is false.
        /// </summary>
        public async Task<StockItem> GetStockItem(long StockItemID)
        {
            await Task.Delay(RequestDelay);

            // The one-element list is built and First takes its only entry. The result is the same
            // object the initializer describes.
            return new List<StockItem> { new StockItem
            {
                StockItemID = StockItemID,
                ItemCode = _StockItemCode1,
                ItemName = _StockItemName1,
                TraceableType = TraceableType.NonTraceable,
                AllowDuplicateNumbers = false,
                RecordNosOnGoodsReceived = false,
                UsesSellByDate = false,
                UsesUseByDate = false,
                AutoGenerateNo = false,
                InspectionRequiredWhenReceive = false,
                ProductGroupID = _ProductGroupID1,
                ProductGroup = _ProducGroupCode1,
            } }.First();
        }

        /// <summary>
        /// Returns the same single stock item for any warehouse, carrying _StockItemID1 rather than
        /// an ID taken from the caller. Its flags match GetStockItem, so both methods describe the
        /// item the same way.
        /// </summary>
        public async Task<List<StockItem>> GetStockItems(long WarehouseID)
        {
            await Task.Delay(RequestDelay);
            return new List<StockItem>
            {
                new StockItem
                {
                    StockItemID = _StockItemID1,
                    ItemCode = _StockItemCode1,
                    ItemName = _StockItemName1,
                    TraceableType = TraceableType.NonTraceable,
                    AllowDuplicateNumbers = false,
                    RecordNosOnGoodsReceived = false,
                    UsesSellByDate = false,
                    UsesUseByDate = false,
                    AutoGenerateNo = false,
                    InspectionRequiredWhenReceive = false,
                    ProductGroupID = _ProductGroupID1,
                    ProductGroup = _ProducGroupCode1,
                }
            }; 
        }

        /// <summary>
        /// Returns one bin holding the shared stock item. CurrentQuantity 10 and AllocatedQuantity
        /// 0 leave 10 units free, which agrees with Quantity 10 in GetStockLevels and InStock 10 in
        /// GetStockItemBalancesByItem.
        /// </summary>
        public async Task<IEnumerable<BinItem>> GetBinItems(long stockItemID, long warehouseID)
        {
            // This local feeds only the bin's CurrentQuantity. The stock level and balance methods
            // keep their own literal 10s, so changing it here makes the views disagree.
            int quantity = 10;

            await Task.Delay(RequestDelay);

            return new List<BinItem>
            {
                new BinItem
                {
                    BinItemID = 1,
                    Barcode = "BAR00000001",
                    Name = _BinName1,
                    CurrentQuantity = quantity,
                    AllocatedQuantity = 0,
                    BinPriority = 8,
                    StockItemID = _StockItemID1
                }
            };
        }

        /// <summary>
        /// Returns one serial whose quantities are all zero, so nothing shows as available,
        /// allocated or reserved for the requested allocations. The sell-by and use-by dates are
        /// computed at call time as 90 and 180 days after today.
        /// </summary>
        public async Task<IEnumerable<TraceableItem>> GetAllocationTraceableItems(List<long> allocationIDs)
        {
            await Task.Delay(RequestDelay);
            return new List<TraceableItem>
            {
                new TraceableItem
                {
                    // (decimal)0.00 converts the double literal 0.00 to decimal zero, the same
                    // value a 0M literal gives.
                    TraceableBinItemID = 1,
                    TraceableItemID = 1,
                    IdentificationNo = "SN00000001",
                    QuantitySelected = (decimal)0.00,
                    TraceableTypeEnum = TraceableType.Serial,
                    QuantityAllocated = (decimal)0.00,
                    QuantityReserved = (decimal)0.00,
                    QuantityAvailable = (decimal)0.00,
                    SellByDate = DateTime.Today.AddDays(90),
                    UseByDate = DateTime.Today.AddDays(180),
                    Validated = false,
                }
            };
        }

        /// <summary>
        /// Returns two serials, SN00000001 and SN00000002, each with QuantityAvailable 10 and
        /// nothing allocated or reserved. A caller summing availability for the bin and item
        /// therefore gets 20.
        /// </summary>
        public async Task<IEnumerable<TraceableItem>> GetTraceableItems(string binName, long stockItemID)
        {
            await Task.Delay(RequestDelay);

            return new List<TraceableItem>
            {
                new TraceableItem
                {
                    // Within each record TraceableBinItemID equals TraceableItemID (1 and 1, then
                    // 2 and 2). StockQuantityRecord is null, so a caller reading it has to check
                    // for null first.
                    TraceableBinItemID = 1,
                    TraceableItemID = 1,
                    IdentificationNo = "SN00000001",
                    QuantitySelected = (decimal)0.00,
                    TraceableTypeEnum = TraceableType.Serial,
                    QuantityAllocated = 0,
                    QuantityReserved = 0,
                    QuantityAvailable = 10,
                    SellByDate = DateTime.Today.AddDays(90),
                    UseByDate = DateTime.Today.AddDays(180),
                    Validated = false,
                    ShowAttributesOverride = false,
                    StockQuantityRecord = null,
                },
                new TraceableItem
                {
                    TraceableBinItemID = 2,
                    TraceableItemID = 2,
                    IdentificationNo = "SN00000002",
                    QuantitySelected = (decimal)0.00,
                    TraceableTypeEnum = TraceableType.Serial,
                    QuantityAllocated = 0,
                    QuantityReserved = 0,
                    QuantityAvailable = 10,
                    SellByDate = DateTime.Today.AddDays(90),
                    UseByDate = DateTime.Today.AddDays(180),
                    Validated = false,
                    ShowAttributesOverride = false,
                    StockQuantityRecord = null,
                },
            };
        }
            
        /// <summary>
        /// Returns one level for _StockItemID1 with Quantity 10 and nothing allocated or reserved,
        /// whatever warehouse or bin name is passed.
        /// </summary>
        public async Task<List<WarehouseItemQuantity>> GetStockLevels(long WarehouseID, string BinName)
        {
            await Task.Delay(RequestDelay);

            return new List<WarehouseItemQuantity>
            {
                new WarehouseItemQuantity
                {
                    StockItemID = _StockItemID1,
                    Quantity = 10,
                    Allocated = 0,
                    Reserved = 0
                }
            };
        }

        /// <summary>
        /// The balance echoes StockItemID. FreeStock 10 equals InStock 10 minus Allocated 0 and
        /// Reserved 0, and every per-source allocation is 0. OnOrder 5 matches the
        /// OutstandingQuantity 5 from GetPOPOnOrder, so the two views agree on what is still
        /// expected.
        /// </summary>
        public async Task<List<WarehouseItemQuantity>> GetStockItemBalancesByItem(long StockItemID, long WarehouseID)
        {
            await Task.Delay(RequestDelay);

            return new List<WarehouseItemQuantity>
            {
                new WarehouseItemQuantity
                {
                  // Only WarehouseName ties this row to a warehouse; WarehouseItemID is left at 0.
                  StockItemID = StockItemID,
                  WarehouseItemID = 0,
                  WarehouseName = _WarehouseName1,
                  Quantity = 10,
                  Allocated = 0,
                  AllocatedBOM = 0,
                  AllocatedSOP = 0,
                  AllocatedStock = 0,
                  FreeStock = 10,
                  InStock = 10,
                  OnOrder = 5,
                  Reserved = 0
                }
            };
        }

        /// <summary>
        /// Returns one stocktake dated today. Its name is "Stocktake " followed by today's date
        /// formatted with the "MMMMM" custom pattern under the current culture, so the name changes
        /// with the month.
        /// </summary>
        public async Task<List<Stocktake>> GetActiveStocktakes(long warehouseID)
        {
            await Task.Delay(RequestDelay);

            return new List<Stocktake>
            {
                new Stocktake
                {
                    StocktakeID = 1,
                    Name = "Stocktake " + DateTime.Today.ToString("MMMMM"),
                    Date = DateTime.Today,
                }
            }; 
        }

        /// <summary>
        /// Returns one collection with ForeignID "1" and a null TraceableItems. A caller iterating
        /// the serials has to guard against null rather than expect an empty list.
        /// </summary>
        public async Task<IEnumerable<TraceableItemCollection>> GetStockTransferAvailableSerials(
            StockTransferModel stockTransfer, string BinNamePrefix)
        {
            await Task.Delay(RequestDelay);
            return new List<TraceableItemCollection>
            {
                new TraceableItemCollection
                {
                    ForeignID = "1",
                    TraceableItems = null
                }
            };
        }

        /// <summary>
        /// Returns one selection wrapping new, empty BinItem and Allocation objects with
        /// AllocationID 1. It requests 1.0 stock units with 0.0 selected and has null children,
        /// whatever bin name, container type or flags are passed.
        /// </summary>
        public async Task<List<BinItemSelection>> GetStockInBinsWithName(string binName, bool FreeStockOnly, ShippingContainerType ShippingContainerType = ShippingContainerType.None, bool IsHideBinsWithZeroStock = true)
        {
            await Task.Delay(RequestDelay);

            return new List<BinItemSelection>
            {
                new BinItemSelection
                {
                    BinItem = new BinItem(),
                    AllocationID = 1,
                    Allocation = new Allocation(),
                    StockUnitQuantityRequested = 1.0M,
                    QuantitySelected = 0.0M,
                    ChildBinItemSelections = null
                }
            };
        }

        /// <summary>
        /// Has the same shape as GetStockInBinsWithName: one selection with empty nested objects,
        /// 1.0 requested, nothing selected and null children, for any transfer ID.
        /// </summary>
        public async Task<List<BinItemSelection>> GetStockForWavePutAway(long ObbezoWABTransferID, bool FreeStockOnly)
        {
            await Task.Delay(RequestDelay);

            return new List<BinItemSelection>
            {
                new BinItemSelection
                {
                    BinItem = new BinItem(),
                    AllocationID = 1,
                    Allocation = new Allocation(),
                    StockUnitQuantityRequested = 1.0M,
                    QuantitySelected = 0.0M,
                    ChildBinItemSelections = null
                }
            };
        }

        public async Task<List<StocktakeBin>> GetStocktakeBins(long stocktakeID)
        {
            await Task.Delay(RequestDelay);

            return new List<StocktakeBin>
            {
                new StocktakeBin
                {
                    StocktakeID = 1,
                    Name = "Stocktake one",
                    Status = StocktakeBin.StocktakeBinStatus.ToDo
                }
            };
        }

        /// <summary>
        /// Returns one count item expecting a quantity of 1, the same for any stocktakeBin passed
        /// in.
        /// </summary>
        public async Task<List<StocktakeCountItem>> GetStocktakeItems(StocktakeBin stocktakeBin)
        {
            await Task.Delay(RequestDelay);

            return new List<StocktakeCountItem>
            {
                new StocktakeCountItem
                {
                    StocktakeCountItemID = 1,
                    QuantityExpected = 1
                }
            };
        }

        /// <summary>
        /// Returns one standard stock transfer line for the shared item, expecting 1 stock unit. It
        /// has no job (empty JobNumber, JobID 0), no printed labels and null Preallocations.
        /// StockItem is a new, empty object rather than the item from GetStockItem.
        /// </summary>
        public async Task<List<ReceiveListItem>> GetStockTransferLinesAsync(string TransferReference)
        {
            await Task.Delay(RequestDelay);

            return new List<ReceiveListItem>
            {
                new ReceiveListItem
                {
                    ForeignID = 1,
                    Code = _StockItemCode1,
                    Description = _StockItemName1,
                    ReceiptType = ReceiveListItem.ReceiptTypeEnum.StockTransfer,
                    Type = ReceiveListItem.LineType.Standard,
                    StockUnitExpectedQuantity = 1,
                    PrintLabels = false,
                    SingleLabel = false,
                    InspectionRequiredWhenReceive = false,
                    JobNumber = "",
                    JobID = 0,
                    Preallocations = null,
                    PrintedLabelQuantity = 0,
                    StockItem = new StockItem()
                }
            };
        }

        /// <summary>
        /// Returns one unpicked stock transfer pick line for the shared item, promised tomorrow and
        /// headed for the shared bin. BeingPickedBy is empty, and ChildPickListItems and Labels are
        /// null.
        /// </summary>
        public async Task<IEnumerable<PickListItem>> GetStockTransferPickList(string reference)
        {
            await Task.Delay(RequestDelay);

            return new List<PickListItem>
            {
                new PickListItem
                {
                    ForeignID = 1,
                    KitID = 1,
                    PickNotes = "Pick Notes",
                    BeingPickedBy = "",
                    DespatchNotes = "Despatch Notes",
                    DestinationBinName = _BinName1,
                    Code = _StockItemCode1,
                    Description = _StockItemName1,
                    PickType = PickListItem.PickTypeEnum.StockTransfer,
                    LineType = PickListItem.LineTypeEnum.Standard,
                    PrintLabels = false,
                    IsPicked = false,
                    PromisedDate = DateTime.Today.AddDays(1),
                    SingleLabel = false,
                    ChildPickListItems = null,
                    PrintedLabelQuantity = 0,
                    Labels = null
                }
            };
        }

        /// <summary>
        /// The despatch and receive lists each hold one transfer with StockTransferID 1, differing
        /// only in Reference. GetStockTransferLinesAsync and GetStockTransferPickList return the
        /// same lines for either reference.
        /// </summary>
        public async Task<IEnumerable<StockTransferModel>> GetStockTransfersToDespatch(long warehouseID)
        {
            await Task.Delay(RequestDelay);

            return new List<StockTransferModel>
            {
                new StockTransferModel
                {
                    StockTransferID = 1,
                    Reference = "StkTfr_ToDesp",
                    Destination = "PickNotes",
                    RequiredDate = DateTime.Today.AddDays(1),
                    DespatchDate = null,
                    Courier = "",
                    DelCode = "",
                    Status = StockTransferModel.PickStatus.None
                }
            };
        }

        /// <summary>
        /// Mirrors GetStockTransfersToDespatch: the record is required tomorrow, has a null
        /// DespatchDate and status None, and carries its own reference "StkTfr_ToRec".
        /// </summary>
        public async Task<IEnumerable<StockTransferModel>> GetStockTransfersToReceive(long warehouseID)
        {
            await Task.Delay(RequestDelay);

            return new List<StockTransferModel>
            {
                new StockTransferModel
                {
                    StockTransferID = 1,
                    Reference = "StkTfr_ToRec",
                    Destination = "PickNotes",
                    RequiredDate = DateTime.Today.AddDays(1),
                    DespatchDate = null,
                    Courier = "",
                    DelCode = "",
                    Status = StockTransferModel.PickStatus.None
                }
            };
        }

        /// <summary>
        /// Returns a new bin whose Barcode and Name both echo the barcode argument, with zero
        /// quantities and priority 8, the priority GetBinItems also reports. StockItemID is fixed
        /// at 1, and neither DespatchBin nor binAllocationPriority changes the result.
        /// </summary>
        public async Task<BinItem> CreateBinLocation(long stockItemID, string barcode, bool DespatchBin = false, BinAllocationPriority binAllocationPriority = BinAllocationPriority.BulkStorage)
        {
            await Task.Delay(RequestDelay);
            return new BinItem
            {
                BinItemID = 1,
                Barcode = barcode,
                Name = barcode,
                CurrentQuantity = 0,
                AllocatedQuantity = 0,
                BinPriority = 8,
                StockItemID = 1
            };
        }

        /// <summary>
        /// Four purchase orders together cover FullyReceived, PartReceived and NotReceived. Their
        /// requested delivery dates are today, 3 days out and 28 days out, each repeated as the
        /// only entry in RequestedDeliveryDates. Every order carries an empty, non-null line list.
        /// </summary>
        public async Task<List<POPOrderReturn>> GetPOsAsync(long WarehouseID)
        {
            await Task.Delay(RequestDelay);

            return new List<POPOrderReturn>
            {
                new POPOrderReturn
                {
                    // The first two supplier names end with a bracketed word matching their
                    // LinesStatus, which makes each status easy to spot in a list.
                    POPOrderReturnID = 1,
                    DocumentNo = "00000001",
                    SupplierName = "AB Cookers (Fully)",
                    LinesStatus = POPOrderReturn.ReceiveStatus.FullyReceived,
                    HeaderRequestedDeliveryDate = DateTime.Today,
                    RequestedDeliveryDates = new DateTime[] { DateTime.Today },
                    SupplierGRNNo = "GRN00000001",
                    POPOrderReturnLines = new List<POPOrderReturnLine>()
                },

                new POPOrderReturn
                {
                    POPOrderReturnID = 2,
                    DocumentNo = "00000002",
                    SupplierName = "Atlas Ranges Ltd (Part)",
                    LinesStatus = POPOrderReturn.ReceiveStatus.PartReceived,
                    HeaderRequestedDeliveryDate = DateTime.Today,
                    RequestedDeliveryDates = new DateTime[] { DateTime.Today },
                    SupplierGRNNo = "GRN00000002",
                    POPOrderReturnLines = new List<POPOrderReturnLine>()
                },

                new POPOrderReturn
                {
                    POPOrderReturnID = 3,
                    DocumentNo = "00000003",
                    SupplierName = "BGT Distribution Ltd",
                    LinesStatus = POPOrderReturn.ReceiveStatus.NotReceived,
                    HeaderRequestedDeliveryDate = DateTime.Today.AddDays(3),
                    RequestedDeliveryDates = new DateTime[] { DateTime.Today.AddDays(3) },
                    SupplierGRNNo = "GRN00000003",
                    POPOrderReturnLines = new List<POPOrderReturnLine>()
                },

                new POPOrderReturn
                {
                    POPOrderReturnID = 4,
                    DocumentNo = "00000004",
                    SupplierName = "Chrome Decor Wholesale",
                    LinesStatus = POPOrderReturn.ReceiveStatus.NotReceived,
                    HeaderRequestedDeliveryDate = DateTime.Today.AddDays(28),
                    RequestedDeliveryDates = new DateTime[] { DateTime.Today.AddDays(28) },
                    SupplierGRNNo = "GRN00000004",
                    POPOrderReturnLines = new List<POPOrderReturnLine>()
                },
            };
        }

        /// <summary>
        /// Returns two lines for the shared item for any order ID. ForeignID 1 expects 1 unit with
        /// no job, and ForeignID 2 expects 2 units against job number J000000001 with JobID 1. Both
        /// show one printed label and null Preallocations.
        /// </summary>
        public async Task<List<POPOrderReturnLine>> GetPOLinesAsync(long POPOrderReturnID)
        {
            await Task.Delay(RequestDelay);
            return new List<POPOrderReturnLine>
            {
                new POPOrderReturnLine
                {
                    ForeignID = 1,
                    Code = _StockItemCode1,
                    Description = _StockItemName1,
                    ReceiptType = ReceiveListItem.ReceiptTypeEnum.POP,
                    StockUnitExpectedQuantity = 1,
                    PrintLabels = false,
                    SingleLabel = false,
                    InspectionRequiredWhenReceive = false,
                    JobNumber = "",
                    JobID = 0,
                    Preallocations = null,
                    PrintedLabelQuantity = 1,
                    Labels = null
                },

                new POPOrderReturnLine
                {
                    ForeignID = 2,
                    Code = _StockItemCode1,
                    Description = _StockItemName1,
                    ReceiptType = ReceiveListItem.ReceiptTypeEnum.POP,
                    StockUnitExpectedQuantity = 2,
                    PrintLabels = false,
                    SingleLabel = false,
                    InspectionRequiredWhenReceive = false,
                    JobNumber = "J000000001",
                    JobID = 1,
                    Preallocations = null,
                    PrintedLabelQuantity = 1,
                    Labels = null
                }
            };
        }

        /// <summary>
        /// Returns the same two lines as GetPOLinesAsync for any container and supplier account, so
        /// receiving by container and by order see identical data.
        /// </summary>
        public async Task<List<POPOrderReturnLine>> GetPurchaseOrderLinesByContainerAsync(long ObbezoDistContainerID, long PLSupplierAccountID)
        {
            await Task.Delay(RequestDelay);
            return new List<POPOrderReturnLine>
            {
                new POPOrderReturnLine
                {
                    ForeignID = 1,
                    Code = _StockItemCode1,
                    Description = _StockItemName1,
                    ReceiptType = ReceiveListItem.ReceiptTypeEnum.POP,
                    StockUnitExpectedQuantity = 1,
                    PrintLabels = false,
                    SingleLabel = false,
                    InspectionRequiredWhenReceive = false,
                    JobNumber = "",
                    JobID = 0,
                    Preallocations = null,
                    PrintedLabelQuantity = 1,
                    Labels = null
                },

                new POPOrderReturnLine
                {
                    ForeignID = 2,
                    Code = _StockItemCode1,
                    Description = _StockItemName1,
                    ReceiptType = ReceiveListItem.ReceiptTypeEnum.POP,
                    StockUnitExpectedQuantity = 2,
                    PrintLabels = false,
                    SingleLabel = false,
                    InspectionRequiredWhenReceive = false,
                    JobNumber = "J000000001",
                    JobID = 1,
                    Preallocations = null,
                    PrintedLabelQuantity = 1,
                    Labels = null
                }
            };
        }

        /// <summary>
        /// Returns two return documents prefixed PR, both NotReceived and due today, with GRN
        /// numbers ending in R and empty line lists.
        /// </summary>
        public async Task<List<POPOrderReturn>> GetPOsReturnAsync(long WarehouseID)
        {
            await Task.Delay(RequestDelay);

            return new List<POPOrderReturn>
            {
                new POPOrderReturn
                {
                    POPOrderReturnID = 1,
                    DocumentNo = "PR00000001",
                    SupplierName = "AB Cookers",
                    LinesStatus = POPOrderReturn.ReceiveStatus.NotReceived,
                    HeaderRequestedDeliveryDate = DateTime.Today,
                    RequestedDeliveryDates = new DateTime[] { DateTime.Today },
                    SupplierGRNNo = "GRN0000001R",
                    POPOrderReturnLines = new List<POPOrderReturnLine>()
                },

                new POPOrderReturn
                {
                    POPOrderReturnID = 2,
                    DocumentNo = "PR00000002",
                    SupplierName = "Atlas Ranges Ltd",
                    LinesStatus = POPOrderReturn.ReceiveStatus.NotReceived,
                    HeaderRequestedDeliveryDate = DateTime.Today,
                    RequestedDeliveryDates = new DateTime[] { DateTime.Today },
                    SupplierGRNNo = "GRN0000002R",
                    POPOrderReturnLines = new List<POPOrderReturnLine>()
                }
            };
        }

        /// <summary>
        /// The single return line uses the shared item name with " (Return)" appended, which sets
        /// it apart from order lines in a list, while ReceiptType stays POP.
        /// </summary>
        public async Task<List<POPOrderReturnLine>> GetPOReturnLinesAsync(long POPOrderReturnID)
        {
            await Task.Delay(RequestDelay);

            return new List<POPOrderReturnLine>
            {
                new POPOrderReturnLine
                {
                    ForeignID = 1,
                    Code = _StockItemCode1,
                    Description = _StockItemName1 + " (Return)",
                    ReceiptType = ReceiveListItem.ReceiptTypeEnum.POP,
                    StockUnitExpectedQuantity = 1,
                    PrintLabels = false,
                    SingleLabel = false,
                    InspectionRequiredWhenReceive = false,
                    JobNumber = "",
                    JobID = 0,
                    Preallocations = null,
                    PrintedLabelQuantity = 1,
                    Labels = null

                },
            };
        }

        /// <summary>
        /// Returns one preallocation of 1 unit, fully allocated, for the shared customer name.
        /// DateRequired uses DateTime.Now rather than Today, so unlike the other dates here it
        /// carries the current time of day, 30 days ahead.
        /// </summary>
        public async Task<List<Preallocation>> GetPreAllocationsForPOLine(List<long> POPOrderReturnLineIDs)
        {
            await Task.Delay(RequestDelay);

            return new List<Preallocation>
            {
                new Preallocation
                {
                    // TargetType is held as the string "3" rather than a number, beside a readable
                    // TargetDescription.
                    PreallocationID = 1,
                    Quantity = 1,
                    TargetType = "3",
                    TargetDescription = "Sales Order Line",
                    AllocatedQuantity = 1,
                    DateRequired = DateTime.Now.AddDays(30),
                    OutDocumentNo = "0000005175",
                    Customer = _CustomerName1
                }
            };
        }

        /// <summary>
        /// Returns one on-order line for the shared item and warehouse, dated today. Of its
        /// LineQuantity of 10, 5 are still outstanding.
        /// </summary>
        public async Task<List<POPOnOrder>> GetPOPOnOrder(long StockItemID, long WarehouseID)
        {
            await Task.Delay(RequestDelay);

            return new List<POPOnOrder>
            {
                new POPOnOrder
                {
                    POPOrderReturnLineID = 1,
                    StockItemID = _StockItemID1,
                    WarehouseID = _WarehouseID1,
                    WarehouseName = _WarehouseName1,
                    DocumentNo = "PO00000001",
                    DocumentDate = DateTime.Today,
                    SupplierAccountName = "Atlas Ranges Ltd",
                    SupplierDocumentNo = "ATL00000123",
                    LineQuantity = 10,
                    OutstandingQuantity = 5
                }
            };
        }

        /// <summary>
        /// Returns one container with delivery requested today.
        /// </summary>
        public async Task<List<ObbezoDistContainer>> GetObbezoDistContainers()
        {
            await Task.Delay(RequestDelay);

            return new List<ObbezoDistContainer>
            {
                new ObbezoDistContainer
                {
                    // ContainerStatus 0 and its description "New" are set independently, so
                    // changing one here does not update the other.
                    ObbezoDistContainerID = 1,
                    InternalContainerNumber = "CON0000001",
                    ActualContainerNumber = "CAXU1234560",
                    RequestedDeliveryDate = DateTime.Today,
                    ContainerStatus = 0,
                    ContainerStatusDescription = "New"
                }
            };
        }

        /// <summary>
        /// Returns one unpicked sales order for the shared customer, promised today, with an empty
        /// country code and priority, whatever warehouse or delivery service is passed.
        /// </summary>
        public async Task<List<SOPOrderReturn>> GetSalesOrdersToDespatch(long WarehouseID, string DeliveryServiceDesc)
        {
            await Task.Delay(RequestDelay);

            return new List<SOPOrderReturn>
            {
                new SOPOrderReturn
                {
                    SOPOrderReturnID = 1,
                    DocumentNo = "00000001",
                    CustomerName = _CustomerName1,
                    CustomerID = _CustomerID1,
                    HeaderPromisedDate = DateTime.Today,
                    PromisedDates = new DateTime[] { DateTime.Today },
                    CustomerAccountNo = _CustomerAccountNumber1,
                    PickState = PickStates.Unpicked,
                    CountryCode = "",
                    Priority = "",
                }
            };
        }

        /// <summary>
        /// Same shape as GetSalesOrdersToDespatch but with document number SR00000001. It also uses
        /// SOPOrderReturnID 1, so both sales-side lists share that ID.
        /// </summary>
        public async Task<List<SOPOrderReturn>> GetSOPReturnsAsync(long warehouseID)
        {
            await Task.Delay(RequestDelay);

            return new List<SOPOrderReturn>
            {
                new SOPOrderReturn
                {
                    SOPOrderReturnID = 1,
                    DocumentNo = "SR00000001",
                    CustomerName = _CustomerName1,
                    CustomerID = _CustomerID1,
                    HeaderPromisedDate = DateTime.Today,
                    PromisedDates = new DateTime[] { DateTime.Today },
                    CustomerAccountNo = _CustomerAccountNumber1,
                    PickState = PickStates.Unpicked,
                    CountryCode = "",
                    Priority = "",
                }
            };
        }

        /// <summary>
        /// Returns two lines expecting 1 and 2 units of the shared item, with ReceiptType
        /// StockTransfer, no job, no preallocations and no printed labels.
        /// </summary>
        public async Task<List<ReceiveListItem>> GetSOPReturnLinesAsync(long sOPOrderReturnID)
        {
            await Task.Delay(RequestDelay);
            return new List<ReceiveListItem>
            {
                new ReceiveListItem
                {
                    ForeignID = 1,
                    Code = _StockItemCode1,
                    Description = _StockItemName1,
                    ReceiptType = ReceiveListItem.ReceiptTypeEnum.StockTransfer,
                    StockUnitExpectedQuantity = 1,
                    PrintLabels = false,
                    SingleLabel = false,
                    InspectionRequiredWhenReceive = false,
                    JobNumber = "",
                    JobID = 0,
                    Preallocations = null,
                    PrintedLabelQuantity = 0
                },

                new ReceiveListItem
                {
                    ForeignID = 2,
                    Code = _StockItemCode1,
                    Description = _StockItemName1,
                    ReceiptType = ReceiveListItem.ReceiptTypeEnum.StockTransfer,
                    StockUnitExpectedQuantity = 2,
                    PrintLabels = false,
                    SingleLabel = false,
                    InspectionRequiredWhenReceive = false,
                    JobNumber = "",
                    JobID = 0,
                    Preallocations = null,
                    PrintedLabelQuantity = 0
                }
            };
        }

        /// <summary>
        /// Returns one SOP pick line promised in two days. It sets StockItem and BinItem to new,
        /// empty objects, which the transfer pick line does not set.
        /// </summary>
        public async Task<List<PickListItem>> GetSOPPickListAsync(string SOPOrderNo, string Store)
        {
            await Task.Delay(RequestDelay);
            return new List<PickListItem>
            {
                new PickListItem
                {
                    ForeignID = 1,
                    KitID = 1,
                    PickNotes = "Pick Notes",
                    BeingPickedBy = "",
                    DespatchNotes = "Despatch Notes",
                    DestinationBinName = _BinName1,
                    Code = _StockItemCode1,
                    Description = _StockItemName1,
                    PickType = PickListItem.PickTypeEnum.SOP,
                    LineType = PickListItem.LineTypeEnum.Standard,
                    PrintLabels = false,
                    IsPicked = false,
                    PromisedDate = DateTime.Today.AddDays(2),
                    SingleLabel = false,
                    ChildPickListItems = null,
                    PrintedLabelQuantity = 0,
                    Labels = null,
                    StockItem = new StockItem(),
                    BinItem = new BinItem()
                }
            };
        }

        /// <summary>
        /// Builds the info through a one-element list and First, as GetStockItem does.
        /// SOPOrderReturnID is 1 whatever ID is requested. All twenty analysis codes are empty
        /// strings rather than null, so callers can compare or join them without null checks.
        /// </summary>
        public async Task<SOPOrderReturnInfo> GetSalesOrderInfo(long SOPOrderReturnID)
        {
            await Task.Delay(RequestDelay);
            return new List<SOPOrderReturnInfo>
            {
                new SOPOrderReturnInfo
                {
                    SOPOrderReturnID = 1,
                    DocumentNo = "00000001",
                    CustomerName = _CustomerName1,
                    CustomerID = _CustomerID1,
                    PromisedDeliveryDate = DateTime.Today.AddDays(2),
                    CustomerAccountNo = _CustomerAccountNumber1,
                    DeliveryAddress = "Delivery address",

                    AnalysisCode1 = "",
                    AnalysisCode2 = "",
                    AnalysisCode3 = "",

                    AnalysisCode4 = "",
                    AnalysisCode5 = "",
                    AnalysisCode6 = "",
                    AnalysisCode7 = "",
                    AnalysisCode8 = "",
                    AnalysisCode9 = "",
                    AnalysisCode10 = "",
                    AnalysisCode11 = "",
                    AnalysisCode12 = "",
                    AnalysisCode13 = "",
                    AnalysisCode14 = "",
                    AnalysisCode15 = "",
                    AnalysisCode16 = "",
                    AnalysisCode17 = "",
                    AnalysisCode18 = "",
                    AnalysisCode19 = "",
                    AnalysisCode20 = "",

                }
            }.First();
        }

        /// <summary>
        /// Returns one collection keyed "1" with null TraceableItems, the same shape the transfer
        /// and kit serial methods return.
        /// </summary>
        public async Task<IEnumerable<TraceableItemCollection>> GetSerialsForSOPDespatchConfirmation(
            SOPOrderReturn sOPOrderReturn)
        {
            await Task.Delay(RequestDelay);
            return new List<TraceableItemCollection>()
            {
                new TraceableItemCollection()
                { 
                    ForeignID = "1", 
                    TraceableItems = null
                }
            };

        }

        /// <summary>
        /// Returns two jobs with IDs 1 and 2 and sequential job numbers.
        /// </summary>
        public async Task<List<SiJcJob>> GetJobsAsync()
        {
            await Task.Delay(RequestDelay);
            return new List<SiJcJob>
            {
                new SiJcJob
                {
                    SIJCJOBID = 1,
                    JobNumber = "J00000001",
                    Description = "Job one"
                },
                new SiJcJob
                {
                    SIJCJOBID = 2,
                    JobNumber = "J00000002",
                    Description = "Job two"
                }
            };
        }

        /// <summary>
        /// Returns one live works order due today that is not being picked. Passing true for
        /// IncludeNewWorksOrders adds no further orders.
        /// </summary>
        public async Task<List<WorksOrderBasic>> GetWorksOrdersAsync(long WarehouseID, bool IncludeNewWorksOrders)
        {
            await Task.Delay(RequestDelay);

            return new List<WorksOrderBasic>
            {
                new WorksOrderBasic
                {
                    WorksOrderID = 1,
                    WONumber = "WO00000001",
                    WOStatus = "Live",
                    DueDate = DateTime.Today,
                    Picking = false
                }
            };
        }

        /// <summary>
        /// Returns one component line for works order 1 with nothing allocated or issued, a null
        /// IssueDate and AllocationID 0. BinItem and Warehouse are new, empty objects.
        /// </summary>
        public async Task<IEnumerable<WorksOrderAllocationLine>> GetWorksOrderLines(long WorksOrderID)
        {
            await Task.Delay(RequestDelay);

            return new List<WorksOrderAllocationLine>
            {
                new WorksOrderAllocationLine
                {
                    WorksOrderID = 1,
                    WorksOrderLineID = 1,
                    AllocatedQuantity = 0,
                    IssuedQuantity = 0,
                    IssueDate = null,
                    BinItem = new BinItem(),
                    StockItemID = _StockItemID1,
                    Warehouse = new Warehouse(),
                    AllocationID = 0,
                    LineType = WorksOrderLine.LineTypes.Component,
                }
            };

        }

        /// <summary>
        /// Returns one finished item whose total, booked and to-book quantities are all 0, so there
        /// is nothing left to book. Its warehouse, stock item and bin come from the shared
        /// constants.
        /// </summary>
        public async Task<IEnumerable<WorksOrderFinishedItem>> GetWorksOrderFinishedItems(long WorksOrderID)
        {
            await Task.Delay(RequestDelay);

            return new List<WorksOrderFinishedItem>
            {
                new WorksOrderFinishedItem
                {
                    WorksOrderFinishedItemID = 1,
                    SiWorksOrderID = 1,
                    TotalQuantity = 0,
                    BookedQuantity = 0,
                    QuantityToBook = 0, 
                    WarehouseID = _WarehouseID1,
                    StockItem = new StockItem(),
                    StockItemID = _StockItemID1,
                    BinItemID = _BinItemID1
                }
            };

        }

        public async Task<List<Models.WorksOrders.Operation>> GetOperations()
        {
            await Task.Delay(RequestDelay);

            return new List<Models.WorksOrders.Operation>
            {
                new Models.WorksOrders.Operation
                {
                    SiOperationID = 1,
                    SiWorksOrderID = 1,
                    SiWorksOrderLineID = 1,
                    ID = "1",
                    Name = "Live operation",
                    Description = "Live operation description",
                    OperationPhase = "Live phase",
                    WONumber = "WO000000001",
                    WOName = "WO Name",
                    OperationDate = DateTime.Today,
                    DueDate = DateTime.Today.AddDays(7),
                    Comment = "Live operation comment",
                    Status = "Live"
                }
            };
        }

        /// <summary>
        /// Returns the same record as GetOperations with name, description, phase, comment and
        /// status switched to their Active wording, for any userName.
        /// </summary>
        public async Task<List<Models.WorksOrders.Operation>> FindActiveOperation(string userName)
        {
            await Task.Delay(RequestDelay);

            return new List<Models.WorksOrders.Operation>
            {
                new Models.WorksOrders.Operation
                {
                    SiOperationID = 1,
                    SiWorksOrderID = 1,
                    SiWorksOrderLineID = 1,
                    ID = "1",
                    Name = "Active operation",
                    Description = "Active operation description",
                    OperationPhase = "Active phase",
                    WONumber = "WO000000001",
                    WOName = "WO Name",
                    OperationDate = DateTime.Today,
                    DueDate = DateTime.Today.AddDays(7),
                    Comment = "Active operation comment",
                    Status = "Active"
                }
            };
        }

        /// <summary>
        /// Returns one cost transaction that started 14 days ago and ended 12 days ago, with 5
        /// hours 20 minutes recorded. The recorded time is set on its own and is not derived from
        /// the two dates.
        /// </summary>
        public async Task<List<WorksOrderCostTransaction>> OperationTransactionHistory(long worksOrderLineID)
        {
            // This local feeds ActualQuantity, so the transaction reports a quantity of 1.
            int quantity = 1;

            await Task.Delay(RequestDelay);

            return new List<WorksOrderCostTransaction>
            {
                new WorksOrderCostTransaction
                {
                    SiWorksOrderCostTransactionID = 1,
                    SiWorksOrderLineID = 1,
                    ActualQuantity = quantity,
                    EmployeeName = "Employee one",
                    CostName = "Cost one",
                    CostDescription = "Cost description",
                    StartDate = DateTime.Today.AddDays(-14),
                    EndDate = DateTime.Today.AddDays(-12),
                    ActualHours = 5,    
                    ActualMinutes = 20,
                    ActualSeconds = 0,
                   
                }
            };

        }

        /// <summary>
        /// The single pick line sets only ForeignID 1. Every other property keeps whatever
        /// PickListItem initialises it to.
        /// </summary>
        public async Task<List<PickListItem>> GetKitLines(long WarehouseID, long KitID)
        {
            await Task.Delay(RequestDelay);

            return new List<PickListItem>
            {
                new PickListItem
                {
                    ForeignID = 1,
                }
            };
            
        }

        /// <summary>
        /// Returns one kit whose finished item is the shared stock item in the shared bin, quantity
        /// 1, required in 3 days. WarehouseID echoes the argument while WarehouseName stays the
        /// shared name, so any warehouse ID is shown with that name.
        /// </summary>
        public async Task<List<Kit>> GetAllocatedKits(long WarehouseID)
        {
            await Task.Delay(RequestDelay);

            return new List<Kit>
            {
                new Kit
                {
                    KitID = 1,
                    FinishedItemID = _StockItemID1,
                    FinishedItemName = _StockItemName1,
                    FinishedItemBin = _BinName1,
                    KitReference = "Kitref",
                    FinishedItemQuantity = 1,
                    DateRequired = DateTime.Today.AddDays(3),
                    WarehouseID = WarehouseID,
                    WarehouseName = _WarehouseName1,
                    Picking = false
                }
            };

        }

        /// <summary>
        /// Returns the same single collection with null TraceableItems for any set of kit lines.
        /// </summary>
        public async Task<IEnumerable<TraceableItemCollection>> GetKitBuildAvailableSerials(List<KitLine> kitLines)
        {
            await Task.Delay(RequestDelay);
            return new List<TraceableItemCollection>
            {
                new TraceableItemCollection
                {
                    ForeignID = "1",
                    TraceableItems = null
                }
            };
        }

        /// <summary>
        /// Returns one location barcode flagged as a despatch bin that also carries a stock code,
        /// serial, dates and quantity. ComplexBarcode and ProductGroupBatchAttributes are null.
        /// </summary>
        public async Task<List<Barcode>> GetBarcodes()
        {
            await Task.Delay(RequestDelay);

            return new List<Barcode>
            {
                new Barcode
                {
                    ID = 1,
                    Value = "BC00000001",
                    DisplayName = "Display Name",
                    DespatchBin = true,
                    Type = Infrastructure.BarcodeType.Location,
                    ForeignID = 1,
                    ComplexBarcode = null,
                    BarCodeStockCode = _StockItemCode1,
                    BarCodeBatchSerialNumber = "SN00000001",
                    BarCodeUseByDate = DateTime.Today.AddDays(180),
                    BarCodeSellByDate = DateTime.Today.AddDays(90),
                    BarCodeQuantity = 1,
                    ProductGroupBatchAttributes = null
                }
            };
        }

        /// <summary>
        /// For any scanned string, returns one StockItem-type barcode whose ID is _StockItemID1, so
        /// a caller resolving the scan by ID reaches the shared item. ForeignID stays 1, and Value
        /// and BarCodeBatchSerialNumber hold the same text.
        /// </summary>
        public async Task<List<Barcode>> GetStockBarcode(string barcode)
        {
            await Task.Delay(RequestDelay);

            return new List<Barcode> {
                new Barcode
                {
                    ID = _StockItemID1,
                    Value = "BC00000001",
                    DisplayName = "Display Name",
                    DespatchBin = true,
                    Type = Infrastructure.BarcodeType.StockItem,
                    ForeignID = 1,
                    BarCodeStockCode = _StockItemCode1,
                    BarCodeBatchSerialNumber = "BC00000001",
                    BarCodeUseByDate = DateTime.Today.AddDays(180),
                    BarCodeSellByDate = DateTime.Today.AddDays(90),
                    BarCodeQuantity = 1,
                    ProductGroupBatchAttributes = null
                }
            };
        }

        /// <summary>
        /// Returns one ad hoc label definition for non-traceable stock, tied to the shared
        /// customer, product group and stock item.
        /// </summary>
        public async Task<List<LabelDefinition>> GetLabelDefinitions()
        {
            await Task.Delay(RequestDelay);

            return new List<LabelDefinition>
            {
                new LabelDefinition { LabelDefinitionID = 1, LabelName = "00000001", Target = LabelTarget.NonTraceableStock, Context = LabelContext.AdHoc, CustomerID = _CustomerID1, ProductGroupID = _ProductGroupID1, StockItemID = _StockItemID1 } //non-traceable item
            };
        }

        /// <summary>
        /// Returns a new UserLogin with the same mock user, company 1 and the shared warehouse,
        /// whatever credentials are passed in.
        /// </summary>
        public async Task<UserLogin> QueryLogin(UserLogin UserLogin)
        {
            await Task.Delay(RequestDelay);

            return new UserLogin {Username = "mockuser", CompanyID = 1, CompanyName = "MockData", WarehouseID = _WarehouseID1, WarehouseName = _WarehouseName1 };
        }

        /// <summary>
        /// The login always succeeds. Item1 is true, Item2 is an informational version string and
        /// Item3 is empty, whatever device ID or override flag is passed.
        /// </summary>
        public async Task<Tuple<bool, string, string>> TryLogin(UserLogin UserLogin, string DeviceID, bool IsOverrideAlreadyLoggedIn)
        {
            await Task.Delay(RequestDelay);

            // The version comes from the AssemblyInformationalVersionAttribute on the assembly
            // that defines RestService, so it reports that assembly's build.
            var appVersion = typeof(RestService).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

            return new Tuple<bool, string, string>(true, appVersion, "");
        }

        /// <summary>
        /// Reports success without doing anything else. HttpStatusCode.OK.ToString() gives the enum
        /// name "OK", not "200", and that text is what HttpCode holds.
        /// </summary>
        public async Task<HttpResponse> LogoutCurrentUser()
        {
            await Task.Delay(RequestDelay);

            return new HttpResponse() { HttpCode = System.Net.HttpStatusCode.OK.ToString() };
        }

        /// <summary>
        /// Every permission listed is granted by giving its key the value bool.TrueString, which is
        /// "True". Keys are enum names from ToString, plus one literal key for container loading
        /// management. All values are strings: the quantity limit is "0", over-receive is "True"
        /// and the three default printers are empty.
        /// </summary>
        public async Task<IEnumerable<Setting>> GetSettings()
        {
            await Task.Delay(RequestDelay);

            return new List<Setting>
            {
                new Setting { Key = Permissions.AccessAddStock.ToString(), Value = bool.TrueString},
                new Setting { Key = Permissions.AccessWriteOffStock.ToString(), Value = bool.TrueString},
                new Setting { Key = Permissions.AccessInternalIssue.ToString(), Value = bool.TrueString},
                new Setting { Key = Permissions.AccessJobIssue.ToString(), Value = bool.TrueString},
                new Setting { Key = Permissions.AccessKitting.ToString() , Value = bool.TrueString},
                new Setting { Key = Permissions.AccessPOP.ToString(), Value = bool.TrueString},
                new Setting { Key = Permissions.AccessContainers.ToString(), Value = bool.TrueString},
                new Setting { Key = Permissions.AccessPutAway.ToString(), Value = bool.TrueString},
                new Setting { Key = Permissions.AccessSOP.ToString(), Value = bool.TrueString},
                new Setting { Key = Permissions.AccessStocktake.ToString(), Value = bool.TrueString},
                new Setting { Key = Permissions.AccessWOP.ToString(), Value = bool.TrueString},
                new Setting { Key = Permissions.AccessStockTransferDespatch.ToString(), Value = bool.TrueString},
                new Setting { Key = Permissions.AccessStockTransferReceipt.ToString(), Value = bool.TrueString},
                new Setting { Key = Permissions.InspectStock.ToString(), Value = bool.TrueString},
                new Setting { Key = Permissions.AccessSOPReturns.ToString(), Value = bool.TrueString},
                new Setting { Key = Permissions.AccessPOPDespatch.ToString(), Value = bool.TrueString},
                new Setting { Key = Permissions.AccessReplenishment.ToString() , Value = bool.TrueString},

                new Setting { Key = UserSettings.AllowQuantityTypeLimit.ToString(), Value = "0"},
                new Setting { Key = UserSettings.AllowOverReceive.ToString() , Value = bool.TrueString},
                new Setting { Key = UserSettings.DefaultUserLabelPrinter.ToString() , Value = ""},
                new Setting { Key = UserSettings.DefaultUserPackingListPrinter.ToString() , Value = ""},
                new Setting { Key = UserSettings.DefaultUserDespatchPrinter.ToString() , Value = ""},
                new Setting { Key = "IsEnableContainerLoadingManagement", Value = bool.TrueString},

            };
        }

        /// <summary>
        /// Returns two fixed printer names. Neither equals the empty default printer values from
        /// GetSettings.
        /// </summary>
        public async Task<List<string>> GetPrinterList()
        {
            await Task.Delay(RequestDelay);

            return new List<string>
            {
                "Printer one",
                "Printer two"
            };
        }

        /// <summary>
        /// Returns the same OK response as LogoutCurrentUser and clears nothing.
        /// </summary>
        public async Task<HttpResponse> ClearUserLock()
        {
            await Task.Delay(RequestDelay);

            return new HttpResponse() { HttpCode = System.Net.HttpStatusCode.OK.ToString() };
        }

        /// <summary>
        /// Returns one incomplete replenishment created today, for any warehouse.
        /// </summary>
        public async Task<List<ObbezoWABReplenish>> GetObbezoWABReplenishs(long WarehouseID)
        {
            await Task.Delay(RequestDelay);

            return new List<ObbezoWABReplenish>
            {
                new ObbezoWABReplenish
                {
                    ObbezoWABReplenishID = 1,
                    ReplenishmentRef = "R000001234",
                    CreatedDate = DateTime.Today,
                    Description = "Mock replenishment",
                    IsComplete = false
                }
            };
        }
    }
}
