/*
 * Client-side calls to the warehouse server for van packing, van picking, pallet breakdown, start
 * of pick, and stock and traceability lookups. Each method makes one HTTP call. A GET method turns
 * its arguments into a string dictionary, passes it with a "Controller/Action" path to
 * CreateGetRequest, and awaits RequestData typed to the expected result. POST methods use
 * CreatePostRequest with a body object or parameters, then await PostData or RequestData. The
 * methods keep no state between calls; they read only the current user's warehouse ID from
 * AppContext.Instance and the stored server API version from Preferences, which decides which
 * parameters some calls send.
 */
using System.Collections.Generic;
using System.Net.Http;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Infrastructure.Requests;
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Obbezo.WM.Models.Infrastructure;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Stock.Requests;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Interfaces;
using AppContext = Obbezo.WM.Models.Context.AppContext;

namespace Obbezo.WM.Models.Web
{
    public partial class RestService : BaseRestService, IWABDataService
    {

        #region Van Packing



        /// <summary>
        /// Sends no parameters, so the server alone decides which van picks are returned; the
        /// result is awaited as a list of ObbezoWABVanPick.
        /// </summary>
        public async Task<List<ObbezoWABVanPick>> GetObbezoWABVanPicks()
        {
            var request = CreateGetRequest("WABSOP/GetObbezoWABVanPicks");
            return await RequestData<List<ObbezoWABVanPick>>(request);
        }

        public async Task<SOPOrderReturn> GetVanPackerFirstSalesOrder(long ObbezoWABVanPickID)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // The pick ID travels as its decimal text from long.ToString, so an ID of 42 is sent
            // as "42" under the key ObbezoWABVanPickID.
            param.Add("ObbezoWABVanPickID", ObbezoWABVanPickID.ToString());
            var request = CreateGetRequest("WABSOP/GetVanPackerFirstSalesOrder", param);
            return await RequestData<SOPOrderReturn>(request);
        }
        /// <summary>
        /// Unlike GetVanPackerFirstSalesOrder, this is keyed on a van pick line ID rather than a
        /// van pick ID, and it returns the same SOPOrderReturn shape.
        /// </summary>
        public async Task<SOPOrderReturn> GetVanPackerNextSalesOrder(long ObbezoWABVanPickLineID)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("ObbezoWABVanPickLineID", ObbezoWABVanPickLineID.ToString());
            var request = CreateGetRequest("WABSOP/GetVanPackerNextSalesOrder", param);
            return await RequestData<SOPOrderReturn>(request);
        }
        public async Task<HttpResponse> PostVanPackerClearReadyToPick(long ObbezoWABVanPickLineID)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("ObbezoWABVanPickLineID", ObbezoWABVanPickLineID.ToString());
            // The POST is built with a null body and the line ID passed as a parameter; PostData
            // returns the raw HttpResponse rather than a typed object, so the caller must inspect
            // the response itself.
            var request = CreatePostRequest("WABSOP/PostVanPackerClearReadyToPick", null, param);
            return await PostData(request);
        }


        #endregion Van Packing
        #region VanPicker


        public async Task<SOPOrderReturn> GetVanPickerSalesOrder(bool IsLogUserIntoZones, List<ObbezoWABZone> ObbezoWABZones)
        {
            // Only the zone IDs are sent, projected from the zone objects; ObbezoWABZones must not
            // be null, because LINQ Select throws ArgumentNullException on a null source. An empty
            // list sends an empty ID list.
            var userLoginRequest = new UserZoneLoginRequest
            {
                IsLogUserIntoZones = IsLogUserIntoZones,
                ObbezoWABZoneIDs = ObbezoWABZones.Select(s => s.ObbezoWABZoneID).ToList()
            };

            // Although the method fetches an order, it is sent as a POST so that the zone request
            // object can travel as the body. The reply is read through RequestData as a single
            // SOPOrderReturn.
            var request = CreatePostRequest("WABSOP/GetVanPickerSalesOrder", userLoginRequest);
            return await RequestData<SOPOrderReturn>(request);
        }

        public async Task<HttpResponse> PostVanPickerLogout()
        {
            // The logout POST carries neither a body nor parameters; which user is logged out is
            // left to the request setup in CreatePostRequest.
            var request = CreatePostRequest("WABSOP/PostVanPickerLogout");
            return await PostData(request);
        }
        #endregion VanPicker



        #region BreakDown Pallet

        public async Task<string> GetOrderReturnFromPalletNumber(string containerBarcode)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // The scanned barcode is passed through unchanged under ContainerBarcode, and the
            // reply is read as a plain string rather than an order object.
            param.Add("ContainerBarcode", containerBarcode);
            var request = CreateGetRequest("WABSOP/GetOrderReturnFromPalletNumber", param);
            return await RequestData<string>(request);
        }

        #endregion BreakDown Pallet


        #region Start Of Pick


        public async Task<HttpResponse> PostUserCurrentZones(List<ObbezoWABZone> ObbezoWABZones)
        {
            // The flag is fixed to false here, so this call only records the current zones;
            // logging into zones is reached through GetVanPickerSalesOrder with IsLogUserIntoZones
            // true.
            var userLoginRequest = new UserZoneLoginRequest
            {
                IsLogUserIntoZones = false,
                ObbezoWABZoneIDs = ObbezoWABZones.Select(s => s.ObbezoWABZoneID).ToList()
            };

            var request = CreatePostRequest("WABSOP/PostUserCurrentZones", userLoginRequest);
            return await PostData(request);
        }


        public async Task<List<ObbezoWABZone>> GetUsersCurrentZones()
        {
            // Takes no arguments, so the zones returned are whatever the server associates with
            // the calling session.
            var request = CreateGetRequest("WABSOP/GetUsersCurrentZones");
            return await RequestData<List<ObbezoWABZone>>(request);
        }

        public async Task<List<SOPOrderReturn>> GetSalesOrdersByZones(long warehouseID, string SelectedDeliveryService)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("WarehouseID", warehouseID.ToString());
            // The delivery service description is passed as given, so the server matches on this
            // text and not on an ID.
            param.Add("DeliveryServiceDesc", SelectedDeliveryService);
            var request = CreateGetRequest("WABSOP/GetSalesOrdersByZones", param);
            return await RequestData<List<SOPOrderReturn>>(request);
        }

        public async Task<List<WavePick>> GetWavesByZones(long warehouseID,bool isPacking)
        {
            HttpRequestMessage request = null;
            // Preferences.Get returns 0 when no version was ever stored, so an unset version takes
            // the older branch. A stored 53 also takes the older branch, while 54 or higher adds
            // IsPacking.
            if (Preferences.Get("SoftAPIVersionNumber", 0) > 53)
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("WarehouseID", warehouseID.ToString());
                // bool.ToString produces "True" or "False", which is the text the server receives
                // for IsPacking.
                param.Add("IsPacking", isPacking.ToString());

                request = CreateGetRequest("WABSOP/GetWavesByZones", param);
            }
            else
            {
                // Older servers get only WarehouseID, so the isPacking argument has no effect on
                // this path.
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("WarehouseID", warehouseID.ToString());

                request = CreateGetRequest("WABSOP/GetWavesByZones", param);
            }
            return await RequestData<List<WavePick>>(request);
        }

        public async Task<string> CheckIfOrderIsOpenInSage(long sopOrderReturnID)
        {


            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("SOPOrderReturnID", sopOrderReturnID.ToString()); 
            // The result is a string rather than a bool, so callers must interpret the server's
            // text reply themselves.
            var request = CreateGetRequest("WABSOP/CheckIfOrderIsOpenInSage", param);
            return await RequestData<string>(request);
        }
        #endregion Start Of Pick

        #region Stock


        public async Task<List<StockItem>> GetStockItems(long WarehouseID)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("WarehouseID", WarehouseID.ToString());
            
            // The endpoint is GetStockItemsBasic, which differs from the method name, and the
            // result is a list filtered only by warehouse.
            var request = CreateGetRequest("WABStockItem/GetStockItemsBasic", param);
            
            return await RequestData<List<StockItem>>(request);
        }

        public async Task<StockItem> GetStockItem(long StockItemID)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("StockItemID", StockItemID.ToString());

            // The single-item lookup goes to GetStockItemBasic with just the stock item ID; no
            // warehouse is sent.
            var request = CreateGetRequest("WABStockItem/GetStockItemBasic", param);

            return await RequestData<StockItem>(request);
        }

        public async Task<List<WarehouseItemQuantity>> GetStockLevels(long WarehouseID, string BinName)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("WarehouseID", WarehouseID.ToString());
            // BinName must not be null: calling ToString on a null string throws
            // NullReferenceException before any request is built.
            param.Add("BinName", BinName.ToString());


            var request = CreateGetRequest("WABStockItem/GetStockItemBalancesBasic", param);


            return await RequestData<List<WarehouseItemQuantity>>(request);
        }

        public async Task<List<WarehouseItemQuantity>> GetStockItemBalancesByItem(long StockItemID, long WarehouseID)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // Both IDs are required; the result lists one WarehouseItemQuantity entry per balance
            // row the server returns for that item.
            param.Add("StockItemID", StockItemID.ToString());
            param.Add("WarehouseID", WarehouseID.ToString());


            var request = CreateGetRequest("WABStockItem/GetStockItemBalancesByItem", param);

            return await RequestData<List<WarehouseItemQuantity>>(request);
        }

        public async Task<List<WarehouseItemQuantity>> GetStockWarehouseBalances(long WarehouseID, string BinName)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("WarehouseID", WarehouseID.ToString());
            // This builds the same endpoint and the same two parameters as GetStockLevels, so the
            // two methods send identical requests for identical arguments.
            param.Add("BinName", BinName.ToString());


            var request = CreateGetRequest("WABStockItem/GetStockItemBalancesBasic", param);


            return await RequestData<List<WarehouseItemQuantity>>(request);
        }

        public async Task<List<ProductGroupBatchAttribute>> GetProductGroupAttributes()
        {
            // Sends no parameters; the batch attributes come back for all product groups in one
            // list.
            var request = CreateGetRequest("WABStockItem/GetProductGroupAttributes");
            return await RequestData<List<ProductGroupBatchAttribute>>(request);
        }

        public async Task<IEnumerable<TraceableItem>> GetTraceableItems(string binName, long stockItemID, IEnumerable<long> allocationIDs)
        {
            // The warehouse comes from the CurrentUserLogin property, read synchronously, rather
            // than from an argument.
            var param = new Dictionary<string, string> {
                    { "WarehouseID", AppContext.Instance.CurrentUserLogin.WarehouseID.ToString() },
                    { "BinName", binName },
                    { "StockItemID", stockItemID.ToString() },
                    { "AllocationIDs", String.Join(",", allocationIDs.ToArray()) }};
            var request = CreateGetRequest("WABStockItem/GetTraceableItems", param);
            // The list from RequestData is returned through the IEnumerable return type.
            return await RequestData<List<TraceableItem>>(request);
        }

        public async Task<IEnumerable<TraceableItem>> GetTraceableItemsByIdentificationNo(string IdentificationNo, long StockItemID)
        {
            // Servers whose stored version is above 49 also receive StockItemID. At 49 or below,
            // or when no version is stored (default 0), the else branch runs and the StockItemID
            // argument is not sent.
            if (Preferences.Get("SoftAPIVersionNumber", 0) > 49)
            {
                var param = new Dictionary<string, string> {
                    {"WarehouseID", AppContext.Instance.CurrentUserLogin.WarehouseID.ToString() },
                    {"IdentificationNo", IdentificationNo },
                    {"StockItemID", StockItemID.ToString() }
                };
                var request = CreateGetRequest("WABStockItem/GetTraceableItemsByIdentificationNo", param);
                return await RequestData<List<TraceableItem>>(request);
            }
            else
            {
                // The older request narrows only by warehouse and identification number, so
                // matches may span several stock items.
                var param = new Dictionary<string, string> {
                    { "WarehouseID", AppContext.Instance.CurrentUserLogin.WarehouseID.ToString() },
                    { "IdentificationNo", IdentificationNo }
                    };
                var request = CreateGetRequest("WABStockItem/GetTraceableItemsByIdentificationNo", param);
                return await RequestData<List<TraceableItem>>(request);
            }
        }

        public async Task<IEnumerable<TraceItemBatchAttribute>> GetTraceItemBatchAttributes(long StockItemID, string IdentificationNo)
        {
            // No warehouse is sent here; the lookup is keyed only on the item and its
            // identification number.
            var param = new Dictionary<string, string>
                    {
                        { "StockItemID", StockItemID.ToString() },
                        { "IdentificationNo", IdentificationNo }
                    };
            var request = CreateGetRequest("WABStockItem/GetTraceItemBatchAttributes", param);
            return await RequestData<List<TraceItemBatchAttribute>>(request);
        }

        public async Task<IEnumerable<AnalysisCodeMapping>> GetInspectionStockAnalysisCodes(string AnalysisCodeFriendlyClassName)
        {
            // ToString on a string returns the same text, but it still throws
            // NullReferenceException if the class name argument is null.
            var param = new Dictionary<string, string> { { "AnalysisCodeFriendlyClassName", AnalysisCodeFriendlyClassName.ToString() } };
            var request = CreateGetRequest("WABStockItem/GetInspectionStockAnalysisCodes", param);
            return await RequestData<List<AnalysisCodeMapping>>(request);
        }

        public async Task<IEnumerable<ObbezoWABTraceableItem>> GetObbezoWABTraceableItem(long TraceableItemID)
        {

            // Although it is keyed on one TraceableItemID, the reply is read as a list, so callers
            // should be ready for zero or several entries.
            var param = new Dictionary<string, string>
                    {
                    { "TraceableItemID", TraceableItemID.ToString() },
                    };
            var request = CreateGetRequest("WABStockItem/GetObbezoWABTraceableItem", param);
            return await RequestData<List<ObbezoWABTraceableItem>>(request);

        }

        public async Task<IEnumerable<TraceableItem>> GetTraceableItemsFromWOIssueHistory(long WorksOrderLineID, long BinItemID)
        {

            var param = new Dictionary<string, string>
                    {
                        { "WorksOrderLineID", WorksOrderLineID.ToString() },
                        { "BinItemID", BinItemID.ToString() },
                    };
            // This goes to the WABWorksOrder controller rather than WABStockItem, pairing a works
            // order line with the bin item it issued from.
            var request = CreateGetRequest("WABWorksOrder/GetTraceableItemsFromWOIssueHistory", param);
            return await RequestData<List<TraceableItem>>(request);

        }


        public async Task<WOPStockItemSettings> GetWOPStockItemSettings(long StockItemID)
        {

            var param = new Dictionary<string, string>
                    {
                        { "StockItemID", StockItemID.ToString() },
                    };
            // Also on the WABWorksOrder controller; returns a single settings object for the given
            // stock item.
            var request = CreateGetRequest("WABWorksOrder/GetWOPStockItemSettings", param);
            return await RequestData<WOPStockItemSettings>(request);

        }
        public async Task<IEnumerable<BinItem>> GetBinItems(long stockItemID, long warehouseID)
        {
            // A warehouse ID of 0 is replaced by the logged-in user's warehouse, so GetBinItems(7,
            // 0) for a user in warehouse 3 sends warehouseID "3", while GetBinItems(7, 12) keeps
            // 12.
            warehouseID = warehouseID == 0 ? AppContext.Instance.CurrentUserLogin.WarehouseID : warehouseID;
            var param = new Dictionary<string, string>
                  {
                      { "warehouseID", warehouseID.ToString() },
                      { "stockitemID", stockItemID.ToString() }
                  };
            var request = CreateGetRequest("WABStockItem/GetBinItems", param);
            return await RequestData<List<BinItem>>(request);
        }

        public async Task<IEnumerable<TraceableItem>> GetAllocationTraceableItems(List<long> allocationIDs)
        {

            // The only filter is the comma-joined allocation list; neither warehouse nor bin is
            // sent.
            var param = new Dictionary<string, string> {
                    { "AllocationIDs", String.Join(",", allocationIDs.ToArray()) }};
            var request = CreateGetRequest("WABStockItem/GetAllocationTraceableItems", param);
            return await RequestData<List<TraceableItem>>(request);
        }

        public async Task<List<InternalArea>> GetInternalAreasAsync()
        {
            // Sends no parameters and returns all internal areas the server provides.
            var request = CreateGetRequest("WABInternalArea/GetInternalAreas");

            return await RequestData<List<InternalArea>>(request);
        }

        public async Task<List<WriteOffCategory>> GetWriteOffCategoriesAsync()
        {
            // Sends no parameters; used to fetch the full list of write-off categories.
            var request = CreateGetRequest("WABWriteOffCategory/GetWriteOffCategories");

            return await RequestData<List<WriteOffCategory>>(request);
        }

        public async Task<List<BinItemSelection>> GetStockForWavePutAway(long ObbezoWABTransferID, bool FreeStockOnly)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // The current login is awaited through GetCurrentUserLogin here, rather than read from
            // the CurrentUserLogin property as the traceable-item lookups do.
            param.Add("warehouseID", (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString());
            param.Add("ObbezoWABTransferID", ObbezoWABTransferID.ToString());
            // FreeStockOnly is sent as "True" or "False", leaving it to the server how the stock
            // is filtered.
            param.Add("FreeStockOnly", FreeStockOnly.ToString());

            HttpRequestMessage request = CreateGetRequest("WABStockItem/GetStockForWavePutAway", param);
            return await RequestData<List<BinItemSelection>>(request);
        }

        public async Task<TransferModel> CreatePutAwayWave(IEnumerable<BinItemSelectionGroup> SelectedItems, string TransferNumber = "")
        {
            // The source warehouse is always the user's current one; callers cannot pick another.
            var warehouseID = (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID;

            // The transfer reason is fixed to WavePutAway, and TransferNumber defaults to an empty
            // string when the caller gives none.
            var request = CreatePostRequest("WABStockItem/CreatePutAwayWave",
                                            new CreateWavePutAwayRequest
                                            {
                                                TransferNumber = TransferNumber,
                                                SourceWarehouseID = warehouseID,
                                                ReasonForTransfer = StockListReason.WavePutAway,
                                                Items = SelectedItems.Select(item =>
                                                new PutAwayItem
                                                {
                                                    StockItemID = item.StockItemID,
                                                    TargetBinName = item.Selections.FirstOrDefault().BinName,
                                                    Quantity = item.QuantitySelected
                                                }).ToList()
                                            });

            return await RequestData<TransferModel>(request);
        }

        public async Task<List<BinItemSelection>> GetStockInBinsWithName(string binName, bool FreeStockOnly, ShippingContainerType ShippingContainerType = ShippingContainerType.None, bool IsHideBinsWithZeroStock = true)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("warehouseID", (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString());
            param.Add("binName", binName);
            param.Add("FreeStockOnly", FreeStockOnly.ToString());
            // The enum is sent by its member name, so the default is sent as "None".
            param.Add("ShippingContainerType", ShippingContainerType.ToString());
            // Bins with zero stock are hidden unless the caller passes false.
            param.Add("IsHideBinsWithZeroStock", IsHideBinsWithZeroStock.ToString());
            HttpRequestMessage request = CreateGetRequest("WABStockItem/GetStockInBinsWithName", param);
            return await RequestData<List<BinItemSelection>>(request);
        }

        public async Task<ShippingContainer> GetShippingContainer(string boxNumber, ShippingContainerType ShippingContainerType = ShippingContainerType.None, long binItemID = 0, bool isIncludeUnallocated = false)
        {
            HttpRequestMessage request = null;
            // A stored version above 61 adds isIncludeUnallocated. At 61 or below, or with no
            // stored version, that argument is not sent.
            if (Preferences.Get("SoftAPIVersionNumber", 0) > 61)
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("boxNumber", boxNumber);
                param.Add("warehouseID", (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString());
                param.Add("ShippingContainerType", ShippingContainerType.ToString());
                // A binItemID of 0 is sent as "0", which is the default when no bin item is given.
                param.Add("binItemID", binItemID.ToString());
                param.Add("isIncludeUnallocated", isIncludeUnallocated.ToString());
                request = CreateGetRequest("WABStockItem/GetShippingContainer", param);

            }
            else
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("boxNumber", boxNumber);
                param.Add("warehouseID", (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString());
                param.Add("binItemID", binItemID.ToString());
                // The older request sends the same fields as the newer one except
                // isIncludeUnallocated; parameter order in the dictionary does not change the
                // meaning.
                param.Add("ShippingContainerType", ShippingContainerType.ToString());
                request = CreateGetRequest("WABStockItem/GetShippingContainer", param);

            }
            return await RequestData<ShippingContainer>(request);
        }



        public async Task<List<BinItemSelection>> GetShippingContainerDetails(string boxNumber, ShippingContainerType ShippingContainerType = ShippingContainerType.None)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            // The box number is sent as given, scoped to the user's current warehouse and to the
            // container type, which defaults to None.
            param.Add("boxNumber", boxNumber);
            param.Add("warehouseID", (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString());
            param.Add("ShippingContainerType", ShippingContainerType.ToString());
            HttpRequestMessage request = CreateGetRequest("WABStockItem/GetShippingContainerDetails", param);
            return await RequestData<List<BinItemSelection>>(request);
        }
        public async Task<string> GetBoxSecondReference(long TraceableItemID)
        {
            Dictionary<string, string> param = new Dictionary<string, string> {
                                                                                    { "TraceableItemID", TraceableItemID.ToString() },
                                                                               };
             
            // Keyed only on the traceable item; the reference comes back as a plain string.
            HttpRequestMessage request = CreateGetRequest("WABStockItem/GetBoxSecondReference", param);
            return  await RequestData<string>(request);
        }


        public async Task<List<BinItemSelection>> GetStockInfoForAllocations(IEnumerable<long> AllocationIDs)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("warehouseID", (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString());
            // IDs are comma-joined, so {11, 12, 13} is sent as "11,12,13", and the call goes to
            // GetStockForAllocations, not to an endpoint matching the method name.
            param.Add("AllocationIDs", String.Join(",", AllocationIDs.ToArray()));
            HttpRequestMessage request = CreateGetRequest("WABStockItem/GetStockForAllocations", param);
            return await RequestData<List<BinItemSelection>>(request);
        }
        #endregion Stock
    }
}
