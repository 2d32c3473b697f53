/*
 * Maps app operations onto web endpoints of the warehouse service: each method packs its arguments
 * into a string dictionary or a request object, builds an HttpRequestMessage through the base
 * class helpers CreateGetRequest or CreatePostRequest, and awaits either RequestData<T> for a
 * typed result or PostData for an HttpResponse. The methods keep no state of their own.
 * PostStockIssueAsync reads the logged-in user's warehouse from AppContext, and
 * CreateDynamicStocktakeItem reads a stored server API version from Preferences to choose how its
 * request is shaped. The stocktake calls chain by their inputs: a warehouse ID yields stocktakes,
 * a stocktake ID yields bins, and a bin's StocktakeID and Name yield count items.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Obbezo.WM.Models.Objects;
using System.Net.Http;
using Obbezo.WM.Models.Stock.Requests;
using System.Linq;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Hire;
using Obbezo.WM.Models.Objects.Hire.Requests;
using Obbezo.WM.Models.Objects.Infrastructure;
using Obbezo.WM.Models.JobCosting;
using Obbezo.WM.Models.Objects.Courier;
using Xamarin.Essentials;
using Obbezo.WM.Models.Kitting;
using Obbezo.WM.Models.Objects.Issue.Requests;
using Obbezo.WM.Models.Objects.Kitting.Requests;
using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.Models.Web
{
    public partial class RestService : BaseRestService, IWABDataService
    {

        #region Courier

        public async Task<List<Courier>> GetCouriers()
        {
            // Takes no parameters; the path is relative and is handed to the base helper as is,
            // and the reply is read as a list of couriers.
            HttpRequestMessage oHttpRequest = CreateGetRequest("WABCourier/GetCouriers");

            return await RequestData<List<Courier>>(oHttpRequest);
        }

        #endregion

        #region Stocktake

        public async Task<List<Stocktake>> GetActiveDynamicStocktakes(long warehouseID)
        {
            // Dictionary keys become the request parameter names exactly as spelled, and the ID is
            // sent in its default ToString text form.
            Dictionary<string, string> parameters = new Dictionary<string, string>()
                 {
                     { "WarehouseID",warehouseID.ToString()}
                 };

            HttpRequestMessage oHttpRequest = CreateGetRequest("WABDynamicStocktake/GetActiveDynamicStocktakes", parameters);

            return await RequestData<List<Stocktake>>(oHttpRequest);
        }

        /// <summary>
        /// Takes the ID of a stocktake returned by GetActiveDynamicStocktakes and asks for its
        /// bins.
        /// </summary>
        public async Task<List<StocktakeBin>> GetDynamicStocktakeBins(long stocktakeID)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
                 {
                     { "StocktakeID",stocktakeID.ToString()}
                 };

            HttpRequestMessage oHttpRequest = CreateGetRequest("WABDynamicStocktake/GetDynamicStocktakeBins", parameters);

            return await RequestData<List<StocktakeBin>>(oHttpRequest);
        }

        /// <summary>
        /// stocktakeBin must be non-null. Count items are looked up by the stocktake ID together
        /// with the bin's Name, not by any bin ID.
        /// </summary>
        public async Task<List<StocktakeCountItem>> GetDynamicStocktakeItems(StocktakeBin stocktakeBin)
        {
            // request
            Dictionary<string, string> parameters = new Dictionary<string, string>()
                 {
                     { "StocktakeID",stocktakeBin.StocktakeID.ToString()},
                     { "BinName",stocktakeBin.Name}
                 };

            HttpRequestMessage oHttpRequest = CreateGetRequest("WABDynamicStocktake/GetDynamicStocktakeItems", parameters);

            // return result
            return await RequestData<List<StocktakeCountItem>>(oHttpRequest);
        }

        /// <summary>
        /// Creates a new ObbezoStocktakeCountItem based on the provided BinItemID
        /// </summary>
        /// <param name="StockTakeID">Stock Take identifier</param>
        /// <param name="BinItemID">Bin Item identifier to create a ObbezoStocktakeCountItem against</param>
        /// <returns>ObbezoStocktakeCountItem for the Bin Item ID provided</returns>

        public async Task<StocktakeCountItem> CreateDynamicStocktakeItem(long StockTakeID, long BinItemID, decimal ItemQuantity, List<TraceableItem> oTraceableItems)
        {

            // The request shape depends on the stored "SoftAPIVersionNumber", which reads as 0
            // when unset. At 0 to 55 only the two IDs are posted as parameters. At 56 to 60 the
            // first serial's IdentificationNo is added. At 61 or above a JSON body carries the
            // quantity and every serial. For example, 58 takes the middle branch and 61 takes the
            // first.
            HttpRequestMessage oHttpRequest = null;
            // request
            if (Preferences.Get("SoftAPIVersionNumber", 0) > 55)
            {
                // The preference is read a second time here, so the outer and inner checks each
                // see the value stored at the moment they run.
                if (Preferences.Get("SoftAPIVersionNumber", 0) > 60)
                {
                    //get serial number list
                    var serials = new List<Obbezo.WM.Models.Objects.Stock.Requests.Serial>();
                    // A null oTraceableItems leaves Serials as an empty list rather than null.
                    if (oTraceableItems != null)
                    {
                        foreach (var serial in oTraceableItems)
                        {
                            serials.Add(new Obbezo.WM.Models.Objects.Stock.Requests.Serial()
                            {
                                IdentificationNo = serial.IdentificationNo,
                                QuantitySelected = serial.QuantitySelected

                            });
                        }
                    }

                    // This branch is the only one that sends ItemQuantity and the per-serial
                    // QuantitySelected. The two older shapes drop both values.
                    CreateDynamicStocktakeItemRequest createDynamicStocktakeItemRequestRequest = new CreateDynamicStocktakeItemRequest()
                    {
                        StockTakeID = StockTakeID,
                        BinItemID = BinItemID,
                        ItemQuantity = ItemQuantity,
                        Serials = serials
                    };

                    oHttpRequest = CreatePostRequest("WABDynamicStocktake/CreateDynamicStocktakeItem", createDynamicStocktakeItemRequestRequest);
                }
                else
                {
                    //service doesn't support serial quantity, just send first item in list
                    string strFristItem = "";
                    // Only the first traceable item's IdentificationNo is sent, and any others are
                    // ignored. For a null or empty list, the empty string initialised above is
                    // sent as IdentificationNo.
                    if (oTraceableItems != null && oTraceableItems.Count() > 0)
                    {
                        strFristItem = oTraceableItems.FirstOrDefault().IdentificationNo;  //serial number
                    }

                    Dictionary<string, string> parameters = new Dictionary<string, string>()
                                 {
                                     { "StockTakeID",StockTakeID.ToString()},
                                     { "BinItemID",BinItemID.ToString()},
                                     { "IdentificationNo", strFristItem.ToString() }
                                 };
                    // Null is passed as the body, so the values go as request parameters rather
                    // than JSON.
                    oHttpRequest = CreatePostRequest("WABDynamicStocktake/CreateDynamicStocktakeItem", null, parameters);
                }
            }
            else
            {
                // Oldest shape: only the stocktake and bin item IDs are posted, with no serial or
                // quantity.
                Dictionary<string, string> parameters = new Dictionary<string, string>()
                                 {
                                     { "StockTakeID",StockTakeID.ToString()},
                                     { "BinItemID",BinItemID.ToString()},
                                 };
                oHttpRequest = CreatePostRequest("WABDynamicStocktake/CreateDynamicStocktakeItem", null, parameters);
            }

            // return result
            return await RequestData<StocktakeCountItem>(oHttpRequest);
        }

        /// <summary>
        /// Only stocktakeBin.StocktakeID is sent; the bin's name is not part of the request. Each
        /// item's TraceableItems is mapped without a null check, so every item must carry a
        /// non-null collection (an empty one maps to an empty list). Both ToList calls copy the
        /// values into new objects before the request is built.
        /// </summary>
        public async Task<StocktakeResult> PostDynamicStocktakeBinValues(StocktakeBin stocktakeBin, IEnumerable<StocktakeCountItem> listItems)
        {
            // map list items
            var countItemsToPost = listItems.Select(c => new PostStocktakeCountItem()
            {
                QuantitySelected = c.QuantitySelected,
                StocktakeCountItemID = c.StocktakeCountItemID,
                IsDirectCountOnBatchItem = c.IsDirectCountOnBatchItem,
                TraceableItems = c.TraceableItems.Select(d => new PostStocktakeTraceItem()
                {
                    TraceableItemID = d.TraceableItemID,
                    UniqueDuplicateIDNo = d.UniqueDuplicateIDNo,
                    IdentificationNo = d.IdentificationNo,
                    QuantitySelected = d.QuantitySelected,
                    IsUnAssigned = d.IsUnAssigned,
                    SellByDate = d.SellByDate,
                    UseByDate = d.UseByDate,
                    TraceItemBatchAttributes = d.TraceItemBatchAttributes
                }).ToList()
            }).ToList();

            // request
            HttpRequestMessage oHttpRequest = CreatePostRequest("WABDynamicStocktake/PostDynamicStocktakeBinValues", new PostStocktakeBinValuesRequest()
            {
                CountItems = countItemsToPost,
                StocktakeID = stocktakeBin.StocktakeID
            });

            //  return result
            return await RequestData<StocktakeResult>(oHttpRequest);

        }

        /// <summary>
        /// Sends a POST with no body; the warehouse ID and stock code travel as parameters. The
        /// reply is read as the created Stocktake.
        /// </summary>
        public async Task<Stocktake> CreateDynamicStocktakeForStockItem(long WarehouseID, string StockCode)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
                 {
                     { "WarehouseID",WarehouseID.ToString()},
                     { "StockCode",StockCode}
                 };

            HttpRequestMessage oHttpRequest = CreatePostRequest("WABDynamicStocktake/CreateDynamicStocktakeForStockItem", null, parameters);

            return await RequestData<Stocktake>(oHttpRequest);
        }

        /// <summary>
        /// Same pattern as CreateDynamicStocktakeForStockItem, but the stocktake is keyed by bin
        /// name instead of stock code.
        /// </summary>
        public async Task<Stocktake> CreateDynamicStocktakeForBin(long WarehouseID, string BinName)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
                 {
                     { "WarehouseID",WarehouseID.ToString()},
                     { "BinName",BinName}
                 };

            HttpRequestMessage oHttpRequest = CreatePostRequest("WABDynamicStocktake/CreateDynamicStocktakeForBin", null, parameters);

            return await RequestData<Stocktake>(oHttpRequest);
        }

        #endregion

        #region HM Transfer
        /// <summary>
        /// The key here is spelled "warehouseID" with a lower-case w, while the stocktake and
        /// kitting calls use "WarehouseID".
        /// </summary>
        public async Task<List<ObbezoHMTransfer>> GetObbezoHMTransfersToDespatch(long WarehouseID)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
                 {
                     { "warehouseID",WarehouseID.ToString()},
                 };

            HttpRequestMessage oHttpRequest = CreateGetRequest("WABHire/GetObbezoHMTransfersToDespatch", parameters);

            return await RequestData<List<ObbezoHMTransfer>>(oHttpRequest);
        }

        /// <summary>
        /// Mirrors GetObbezoHMTransfersToDespatch against the receive endpoint, with the same
        /// lower-case key.
        /// </summary>
        public async Task<List<ObbezoHMTransfer>> GetObbezoHMTransfersToReceive(long WarehouseID)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
                 {
                     { "warehouseID",WarehouseID.ToString()},
                 };

            HttpRequestMessage oHttpRequest = CreateGetRequest("WABHire/GetObbezoHMTransfersToReceive", parameters);

            return await RequestData<List<ObbezoHMTransfer>>(oHttpRequest);
        }

        /// <summary>
        /// A fresh request object is posted that carries only Lines, taken from the argument by
        /// reference; any other property on the argument is not sent. One endpoint serves both
        /// despatch and receive, and the caller gets the raw HttpResponse back.
        /// </summary>
        public async Task<HttpResponse> DespatchReceiveObbezoHMTransfers(ObbezoHMTransferItemRequest ObbezoHMTransferItemRequest)
        {
            HttpRequestMessage oHttpRequest = CreatePostRequest("WABHire/DespatchReceiveObbezoHMTransfers",
                 new ObbezoHMTransferItemRequest()
                 {
                     Lines = (ObbezoHMTransferItemRequest.Lines)
                 });
            return await PostData(oHttpRequest);
        }

        #endregion

        #region WAB User

        // Get WAB zones
        public async Task<List<ObbezoWABZone>> GetObbezoWABZones()
        {
            // Returns every zone, with no user or warehouse filter sent.
            HttpRequestMessage oHttpRequest = CreateGetRequest("WAB/GetObbezoWABZones");

            return await RequestData<List<ObbezoWABZone>>(oHttpRequest);
        }

        // Get WAB User zones
        public async Task<List<ObbezoWABZone>> GetObbezoWABZoneUsers()
        {
            // The reply is read into the same List<ObbezoWABZone> type as GetObbezoWABZones.
            HttpRequestMessage oHttpRequest = CreateGetRequest("WAB/GetObbezoWABZoneUsers");

            return await RequestData<List<ObbezoWABZone>>(oHttpRequest);
        }

        #endregion

        #region Inspection
        /// <summary>
        /// The source bin is converted with a null mapping list, and the analysis code mappings are
        /// attached to the transfer request itself. The transfer is typed BinQuantity with reason
        /// Inspection and goes to the named ToBin.
        /// </summary>
        public async Task<HttpResponse> PassInspectedStock(BinItemSelection FromBin, string ToBin, List<AnalysisCodeMapping> AnalysisCodeMapping)
        {
            try
            {
                PostTransferStockRequest request = new PostTransferStockRequest()
                {
                    FromBin = CreateBinSelectionRequest(FromBin, null),
                    ToBin = ToBin,
                    Type = PostTransferStockRequest.StockTransferType.BinQuantity,
                    ReasonForTransfer = StockListReason.Inspection,
                    AnalysisCodeMappingList = AnalysisCodeMapping
                };

                // send requests
                HttpRequestMessage oHttpRequestMessage = CreatePostRequest("WABInspection/PassInspectedStock", request);
                return await PostData(oHttpRequestMessage);
            }
            catch
            {

                // A bare throw rethrows the original exception with its stack trace, so failures
                // reach the caller exactly as if there were no try block.
                throw;
            }
        }

        /// <summary>
        /// Unlike PassInspectedStock, no destination bin is given. The mappings go into
        /// CreateBinSelectionRequest, and that bin selection request alone is posted as the body.
        /// </summary>
        public async Task<HttpResponse> FailInspectedStock(BinItemSelection FromBin, List<AnalysisCodeMapping> AnalysisCodeMapping)
        {
            try
            {
                // create request
                var request = CreateBinSelectionRequest(FromBin, AnalysisCodeMapping);

                // send requests
                HttpRequestMessage oHttpRequestMessage = CreatePostRequest("WABInspection/FailInspectedStock", request);
                return await PostData(oHttpRequestMessage);
            }
            catch
            {

                // Rethrows unchanged, as in PassInspectedStock.
                throw;
            }
        }

       

        #endregion

        /// <summary>
        /// ignoreIdenticalNominalWarning defaults to false and is passed through to the request
        /// unchanged. The argument itself is modified, because its WarehouseID is overwritten
        /// before the request is built.
        /// </summary>
        public async Task<HttpResponse> PostStockIssueAsync(InternalIssue InternalIssue, bool ignoreIdenticalNominalWarning = false)
        {
            // Whatever warehouse the caller set is replaced with the logged-in user's warehouse.
            // AppContext.Instance.CurrentUserLogin must therefore be set before this runs.
            InternalIssue.WarehouseID = Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID;

            // IssueDate is cut to its Date part, so any time of day is dropped. Serials is null
            // when TraceableItems is null, because of the ?. operator, and an empty list when
            // TraceableItems is empty.
            PostInternalIssueRequest request = new PostInternalIssueRequest()
            {
                Action = InternalIssue.Action,
                BinItemID = InternalIssue.BinItemID,
                IssueDate = InternalIssue.IssueDate.Date,
                InternalAreaID = InternalIssue.InternalAreaID,
                QuantitySelected = InternalIssue.QuantitySelected,
                Reference = InternalIssue.Reference,
                SecondReference = InternalIssue.SecondReference,
                SiJcJobID = InternalIssue.SiJcJobID,
                SiJcChdID = InternalIssue.SiJcChdID,
                SiJcPhaseID = InternalIssue.SiJcPhaseID,
                SiJcStageID = InternalIssue.SiJcStageID,
                SiJcActivityID = InternalIssue.SiJcActivityID,
                StockItemID = InternalIssue.StockItemID,
                WarehouseID = InternalIssue.WarehouseID,
                IgnoreIdenticalNominalWarning = ignoreIdenticalNominalWarning,
                Serials = InternalIssue.TraceableItems?.Select(d => new Obbezo.WM.Models.Objects.Stock.Requests.Serial()
                {
                    IdentificationNo = d.IdentificationNo,
                    QuantitySelected = d.QuantitySelected,
                    TraceableBinItemID = d.TraceableBinItemID,
                    TraceableItemID = d.TraceableItemID
                }).ToList()
            };

            // The endpoint is PostInternalIssue; the reply is returned as an HttpResponse, not as
            // a typed object.
            HttpRequestMessage oHttpRequestMessage = CreatePostRequest("WABIssue/PostInternalIssue", request);
            return await PostData(oHttpRequestMessage);
        }
        #region Job
        public async Task<List<SiJcJob>> GetJobsAsync()
        {
            // The endpoint name is GetBasicJobSheets, and its reply is read as a list of SiJcJob.
            HttpRequestMessage oHttpRequest = CreateGetRequest("WABJob/GetBasicJobSheets");

            return await RequestData<List<SiJcJob>>(oHttpRequest);
        }
        public async Task<List<SiJcChd>> GetProjectHeaders()
        {
            HttpRequestMessage oHttpRequest = CreateGetRequest("WABJob/GetProjectHeaders");

            return await RequestData<List<SiJcChd>>(oHttpRequest);
        }

        /// <summary>
        /// Phases, stages and activities for one job come back together in a single
        /// PhasesStagesActivities object.
        /// </summary>
        public async Task<PhasesStagesActivities> GetPhasesStagesActivities(long SiJcJobID)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
                 {
                     { "SiJcJobID",SiJcJobID.ToString()}
                 };

            HttpRequestMessage oHttpRequest = CreateGetRequest("WABJob/GetPhasesStagesActivities", parameters);

            return await RequestData<PhasesStagesActivities>(oHttpRequest);
        }
        #endregion

        #region Kitting
        /// <summary>
        /// Kit is written with its full namespace to pick the Kitting type.
        /// </summary>
        public async Task<List<Obbezo.WM.Models.Kitting.Kit>> GetAllocatedKits(long WarehouseID)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                 { "WarehouseID",WarehouseID.ToString()}
            };
            HttpRequestMessage oHttpRequest = CreateGetRequest("WABKitting/GetAllocatedKits", parameters);

            return await RequestData<List<Obbezo.WM.Models.Kitting.Kit>>(oHttpRequest);
        }

        /// <summary>
        /// Same call shape as GetAllocatedKits; the list is held in a local and then returned
        /// unchanged.
        /// </summary>
        public async Task<List<Obbezo.WM.Models.Kitting.Kit>> GetBuiltKits(long WarehouseID)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                 { "WarehouseID",WarehouseID.ToString()}
            };
            HttpRequestMessage oHttpRequest = CreateGetRequest("WABKitting/GetBuiltKits", parameters);

            List<Obbezo.WM.Models.Kitting.Kit> kitList = await RequestData<List<Obbezo.WM.Models.Kitting.Kit>>(oHttpRequest);
            return kitList;
        }

        /// <summary>
        /// The endpoint called is GetKitLinesWithSmartPicking, and its lines are read as
        /// PickListItem rather than KitLine.
        /// </summary>
        public async Task<List<PickListItem>> GetKitLines(long WarehouseID, long KitID)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                 { "WarehouseID",WarehouseID.ToString()},
                 { "KitID",KitID.ToString()}
            };
            HttpRequestMessage oHttpRequest = CreateGetRequest("WABKitting/GetKitLinesWithSmartPicking", parameters);

            return await RequestData<List<PickListItem>>(oHttpRequest);
        }

        public async Task<IEnumerable<TraceableItemCollection>> GetKitBuildAvailableSerials(List<KitLine> kitLines)
        {

            // Null parameters and a null third argument are passed, and the KitLineIDs go as the
            // fourth argument. kitLines must be non-null. The reply is read as a List but exposed
            // to the caller as IEnumerable.
            HttpRequestMessage oHttpRequest = CreateGetRequest("WABKitting/GetKitLines", null, null, kitLines.Select(c => c.KitLineID).ToList());

            return await RequestData<List<TraceableItemCollection>>(oHttpRequest);
        }

        /// <summary>
        /// Both the warehouse and the stock item ID are sent, so the same stock item can yield a
        /// different result in each warehouse.
        /// </summary>
        public async Task<KitStockItem> GetKitStockItem(long WarehouseID, long StockItemID)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                { "WarehouseID",WarehouseID.ToString()},
                { "StockItemID", StockItemID.ToString()}
            };

            HttpRequestMessage oHttpRequest = CreateGetRequest("WABKitting/GetKitStockItem", parameters);

            return await RequestData<KitStockItem>(oHttpRequest);
        }

        /// <summary>
        /// Returns the raw HttpResponse from PostData, so the caller must inspect it to learn
        /// whether the build succeeded.
        /// </summary>
        public async Task<HttpResponse> BuildKit(BuildKitRequest kit)
        {
            // Copies only KitID, TraceableItems, BinItemID, BinName and QuantitySelected into a new
            // request; other fields on the argument are not posted. TraceableItems is passed on as
            // the same reference, not rebuilt.
            HttpRequestMessage oHttpRequest = CreatePostRequest("WABKitting/BuildKit", new BuildKitRequest()
            {
                KitID = kit.KitID,
                TraceableItems = kit.TraceableItems,
                BinItemID = kit.BinItemID,
                BinName = kit.BinName,
                QuantitySelected = kit.QuantitySelected
            });
            return await PostData(oHttpRequest);
        }

        public async Task<HttpResponse> DisassembleKit(Obbezo.WM.Models.Kitting.Kit oKit)
        {

            // The whole Kit object is posted as the body, with both trailing arguments null,
            // unlike BuildKit, which copies chosen fields first.
            HttpRequestMessage oHttpRequest = CreatePostRequest("WABKitting/DisassembleKit", oKit, null, null);

            return await PostData(oHttpRequest);
        }

        public async Task<HttpResponse> DisassembleKitStockItem(KitStockItem oKitStockItem)
        {

            // Posts the KitStockItem as is, in the same way as DisassembleKit.
            HttpRequestMessage oHttpRequest = CreatePostRequest("WABKitting/DisassembleKitStockItem", oKitStockItem, null, null);

            return await PostData(oHttpRequest);
        }

        #endregion

        public async Task<string> GetAppUpdateURL()
        {
            // Uses CreateGetRequestSimple instead of CreateGetRequest, and the reply is read as a
            // plain string.
            HttpRequestMessage oHttpRequest = CreateGetRequestSimple("WAB/GetAppUpdateURL");

            return await RequestData<string>(oHttpRequest);
        }

        public async Task<List<ServerAssembly>> GetServerAssemblies(UserLogin UserLogin)
        {
            // UserLogin is passed as the third argument, with null parameters, and the reply is
            // read as a list of ServerAssembly.
            HttpRequestMessage oHttpRequest = CreateGetRequest("WAB/GetServerAssemblies", null, UserLogin);

            return await RequestData<List<ServerAssembly>>(oHttpRequest);
        }
        /// <summary>
        /// ServiceName must be non-null, since ToString is called on it. The request is a GET, but
        /// it is sent through PostData, so the caller receives an HttpResponse and no typed status.
        /// </summary>
        public async Task<HttpResponse> GetServiceStatus(string ServiceName)
        {
            // request
            Dictionary<string, string> parameters = new Dictionary<string, string>()
                 {
                     { "ServiceName",ServiceName.ToString()}
                 };

            HttpRequestMessage oHttpRequest = CreateGetRequest("WAB/GetServiceStatus", parameters);

            return await PostData(oHttpRequest);
        }

        public async Task<HttpResponse> StartService(string ServiceName)
        {
            // request
            Dictionary<string, string> parameters = new Dictionary<string, string>()
                 {
                     { "ServiceName",ServiceName.ToString()}
                 };

            // Like GetServiceStatus, this builds a GET request and returns the HttpResponse from
            // PostData.
            HttpRequestMessage oHttpRequest = CreateGetRequest("WAB/StartService", parameters);
            return await PostData(oHttpRequest);
        }
    }
}
