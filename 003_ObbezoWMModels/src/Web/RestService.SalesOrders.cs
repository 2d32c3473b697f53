/*
 * Client-side calls to the warehouse server for sales order work: finding and allocating orders,
 * listing picks and waves, despatching picked lines, receiving returns, amending despatches,
 * printing, saving filters and uploading photos. Each method builds a GET or POST with the shared
 * CreateGetRequest or CreatePostRequest helpers and then sends it. Calls that expect a typed
 * answer go through RequestData<T>, and calls that only need the outcome go through PostData,
 * which returns an HttpResponse. Some methods take the warehouse as a parameter, while others read
 * it from the current user login at call time. Apart from that login and one stored preference,
 * the methods keep no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Stock;
using Newtonsoft.Json;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Objects.SOP.Requests;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Stock.Requests;
using Xamarin.Essentials;
using Obbezo.WM.Models.Distribution;

namespace Obbezo.WM.Models.Web
{
    public partial class RestService : BaseRestService, IWABDataService
    {
        public async Task<List<ObbezoDistContainer>> GetObbezoDistContainers()
        {
            var request = CreateGetRequest("WABDistribution/GetObbezoDistContainers");
            return await RequestData<List<ObbezoDistContainer>>(request);
        }

        public async Task<List<Objects.SOP.CountryCode>> GetCountryCodes()
        {
            var request = CreateGetRequest("WABSOP/GetCountryCodes");
            return await RequestData<List<Objects.SOP.CountryCode>>(request);
        }

        /// <summary>
        /// The query keys are built with nameof, so renaming WarehouseID or DeliveryServiceDesc
        /// also renames the parameter the server receives; the same holds for every method here
        /// that uses nameof for its keys.
        /// </summary>
        public async Task<List<SOPOrderReturn>> GetSalesOrdersToDespatch(long WarehouseID, string DeliveryServiceDesc)
        {
            var request = CreateGetRequest("WABSOP/GetSalesOrdersToDespatch", new Dictionary<string, string>() { { nameof(WarehouseID), WarehouseID.ToString() }, { nameof(DeliveryServiceDesc), DeliveryServiceDesc } });
            return await RequestData<List<SOPOrderReturn>>(request);
        }

        public async Task<List<SOPOrderReturn>> GetSalesOrdersToDespatchByTote(long WarehouseID, string ToteNumber)
        {
            var request = CreateGetRequest("WABSOP/GetSalesOrdersToDespatchByTote", new Dictionary<string, string>() { { nameof(WarehouseID), WarehouseID.ToString() }, { nameof(ToteNumber), ToteNumber } });
            return await RequestData<List<SOPOrderReturn>>(request);
        }

        public async Task<List<Objects.SOP.Store>> GetStoresForSalesOrder(long SOPOrderReturnID)
        {
            var request = CreateGetRequest("WABSOP/GetStoresForSalesOrder", new Dictionary<string, string>() { { nameof(SOPOrderReturnID), SOPOrderReturnID.ToString() } });
            return await RequestData<List<Objects.SOP.Store>>(request);
        }

        public async Task<List<SOPAnalysisCode>> GetSOPAnalysisCodes()
        {
            var request = CreateGetRequest("WABSOP/GetSOPAnalysisCodes");
            return await RequestData<List<SOPAnalysisCode>>(request);
        }

        public async Task<SOPOrderReturn> CheckSalesOrderExists(string DocumentNo, long WarehouseID)
        {
            var request = CreateGetRequest("WABSOP/CheckSalesOrderExists", new Dictionary<string, string>() { { nameof(DocumentNo), DocumentNo }, { nameof(WarehouseID), WarehouseID.ToString() } });
            return await RequestData<SOPOrderReturn>(request);
        }

        /// <summary>
        /// The whole order is posted as the JSON body, and the server's version of the order comes
        /// back, so callers should use the returned object rather than the one they passed in.
        /// </summary>
        public async Task<SOPOrderReturn> AllocateSalesOrder(SOPOrderReturn SOPOrderReturn)
        {
            var request = CreatePostRequest("WABSOP/AllocateSalesOrder", SOPOrderReturn);
            return await RequestData<SOPOrderReturn>(request);
        }
        /// <summary>
        /// The endpoint name differs from the method name. Only the warehouse is sent, as a query
        /// value.
        /// </summary>
        public async Task<List<SOPOrderReturn>> GetPDPicksAsync(long WarehouseID)
        {
            var request = CreateGetRequest("WABSOP/GetPDPicksToDespatch", new Dictionary<string, string>() { { nameof(WarehouseID), WarehouseID.ToString() } });
            return await RequestData<List<SOPOrderReturn>>(request);
        }

        public async Task<List<WavePick>> GetObbezoWABWavesToDespatch(long WarehouseID, bool IsPacking)
        {
            // The server version is read from stored preferences, and 0 is used when nothing has
            // been saved. With a stored 54 the IsPacking flag is sent. With 53, or with nothing
            // stored, only WarehouseID is sent and the server gets no packing flag.
            HttpRequestMessage request = null;
            
            if (Preferences.Get("SoftAPIVersionNumber", 0) > 53)
            {
                // bool.ToString produces "True" or "False", which is the text placed in the query.
                request = CreateGetRequest("WABSOP/GetObbezoWABWavesToDespatch", new Dictionary<string, string>() { { nameof(WarehouseID), WarehouseID.ToString() }, { nameof(IsPacking), IsPacking.ToString() } });
            }
            else
            {
                request = CreateGetRequest("WABSOP/GetObbezoWABWavesToDespatch", new Dictionary<string, string>() { { nameof(WarehouseID), WarehouseID.ToString() } });
            }
            
            return await RequestData<List<WavePick>>(request);
        }

        public async Task<List<SOPOrderReturn>> GetSOPReturnsAsync(long WarehouseID)
        {
            var request = CreateGetRequest("WABSOP/GetSalesOrderReturnsToReceive", new Dictionary<string, string>() { { nameof(WarehouseID), WarehouseID.ToString() } });
            return await RequestData<List<SOPOrderReturn>>(request);
        }

        public async Task<WavePick> GetWaveInfo(long ObbezoWABWaveID)
        {
            var request = CreateGetRequest("WABSOP/GetWaveInfo", new Dictionary<string, string>() { { nameof(ObbezoWABWaveID), ObbezoWABWaveID.ToString() } });
            return await RequestData<WavePick>(request);
        }

        public async Task<SOPOrderReturnInfo> GetSalesOrderInfo(long SOPOrderReturnID)
        {
            var request = CreateGetRequest("WABSOP/GetSalesOrderInfo", new Dictionary<string, string>() { { nameof(SOPOrderReturnID), SOPOrderReturnID.ToString() } });
            return await RequestData<SOPOrderReturnInfo>(request);
        }

        public async Task<List<PickListItem>> GetSOPPickListAsync(string SOPOrderNo, string Store)
        {
            // The warehouse is not a parameter; it is read from the current login while the query
            // is built. The query key is "SOPOrderNumber", not the parameter's name.
            var request = CreateGetRequest("WABSOP/GetSOPPickList", new Dictionary<string, string>() { { "SOPOrderNumber", SOPOrderNo }, { "WarehouseID", (await Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString() }, { "Store", Store } });
            return await RequestData<List<PickListItem>>(request);
        }

        public async Task<List<PickListItem>> GetPDPickOrderList(string PickNumber)
        {
            var request = CreateGetRequest("WABSOP/GetPDPickOrderList", new Dictionary<string, string>() { { "PickNumber", PickNumber }, { "WarehouseID", (await Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString() } });
            return await RequestData<List<PickListItem>>(request);
        }

        public async Task<List<PickListItem>> GetObbezoWABWaveOrderList(string PickNumber, bool IsWavePack)
        {
            // The query key "IsWavePacking" is written by hand and does not match the parameter
            // name IsWavePack, so renaming the parameter does not change the key.
            var request = CreateGetRequest("WABSOP/GetObbezoWABWaveOrderList", new Dictionary<string, string>() { { "PickNumber", PickNumber }, { "WarehouseID", (await Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString() }, { "IsWavePacking", IsWavePack.ToString() } });
            return await RequestData<List<PickListItem>>(request);
        }

        public async Task<List<ReceiveListItem>> GetSOPReturnLinesAsync(long sOPOrderReturnID)
        {
            var request = CreateGetRequest("WABSOP/GetSOPReturnReceiveList", new Dictionary<string, string>() { { "SOPOrderReturnID", sOPOrderReturnID.ToString() }, { "WarehouseID", (await Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString() } });
            return await RequestData<List<ReceiveListItem>>(request);
        }

        /// <summary>
        /// Builds one receipt line for each item with QuantitySelected above zero; for example, a
        /// list of three items where one has 0 selected sends two lines. Each line carries
        /// StockUnitQuantitySelected as its quantity, not QuantitySelected. When an item has no
        /// TraceableItems, its Serials stay null through the null-conditional operator. A missing
        /// UseByDate is sent as the default DateTime value. The duplicate-numbers confirmation flag
        /// is passed through unchanged, so the caller decides whether the server accepts repeated
        /// numbers.
        /// </summary>
        public async Task<ReceiptResult> PostSOPReturnReceipt(SOPOrderReturn sopOrderReturn, List<ReceiveListItem> receiptItems, string binTargetOverride, bool isConfirmedAllowDuplicateNumbers)
        {
            var receiptRequest = new SOPReturnReceiptRequest
            {
                DocumentNo = sopOrderReturn.DocumentNo,
                IsConfirmedAllowDuplicateNumbers = isConfirmedAllowDuplicateNumbers,
                Lines = receiptItems.Where(c => c.QuantitySelected > 0).Select(c => new SOPReturnReceiptRequestLine
                {
                    SOPOrderReturnLineID = c.ForeignID,
                    Quantity = c.StockUnitQuantitySelected,
                    StockCode = c.StockItem?.ItemCode,
                    ObbezoWABBoxIDs = c.ObbezoWABBoxIDs,
                    Serials = c.TraceableItems?.Select(d => new Obbezo.WM.Models.Objects.Stock.Requests.Serial()
                    {
                        IdentificationNo = d.IdentificationNo,
                        QuantitySelected = d.StockUnitQuantitySelected,
                        UseByDate = d.UseByDate ?? new DateTime(),
                        TraceableBinItemID = d.TraceableBinItemID,
                        TraceableItemID = d.TraceableItemID
                    }).ToList(),
                }).ToList()
            };

            var request = CreatePostRequest("WABSOP/SOPReturnReceipt", receiptRequest);
            return await RequestData<ReceiptResult>(request);
        }

        public async Task<IEnumerable<TraceableItemCollection>> GetSerialsForSOPDespatchConfirmation(SOPOrderReturn sOPOrderReturn)
        {
            // This calls a WABPick endpoint, not a WABSOP one.
            // nameof(SOPOrderReturn.SOPOrderReturnID) yields the key "SOPOrderReturnID".
            var request = CreateGetRequest("WABPick/GetSOPAvailableSerials", new Dictionary<string, string>() { { nameof(SOPOrderReturn.SOPOrderReturnID), sOPOrderReturn.SOPOrderReturnID.ToString() } });
            return await RequestData<IEnumerable<TraceableItemCollection>>(request);
        }

        /// <summary>
        /// Performs the Despatch of the SOP
        /// </summary>
        public async Task<DespatchResult> DespatchSOPLines(IEnumerable<Stock.PickListItem> SOPPickListItems, bool despatchAllPicked, DateTime DespatchDate, long WarehouseID, List<Obbezo.WM.Models.Objects.Stock.ShippingContainer> Boxes, int NumberOfBoxes, string SelectedCourier, IEnumerable<TraceableKitRequest> traceableKitRequests, Dictionary<string, string> AdditionalInfo = null)
        {
            // With despatchAllPicked set, every item is included whatever its selected quantity,
            // and AutoSerials is set to true. Otherwise only items with QuantitySelected above
            // zero are sent. ConvertToPickItemRequest turns each item into a sequence of requests,
            // and SelectMany flattens them into one list. When Boxes is given, its count replaces
            // the NumberOfBoxes argument; for example, 3 boxes with NumberOfBoxes 5 sends 3.
            var pickRequest = new Stock.Requests.DespatchRequest()
            {
                AutoSerials = despatchAllPicked,
                PickListItems = SOPPickListItems.Where(c => despatchAllPicked || c.QuantitySelected > 0).Select(c =>
                ConvertToPickItemRequest(c, despatchAllPicked)).SelectMany(d => d).ToList(),
                DespatchDate = DespatchDate,
                Boxes = Boxes != null ? Boxes : null,
                NumberOfBoxes = Boxes != null ? Boxes.Count() : NumberOfBoxes,
                SelectedCourier = SelectedCourier,
                AdditionalInfo = AdditionalInfo,
                TraceableKitRequests = traceableKitRequests
            };

            // The warehouse goes in the query string, while the despatch details go in the JSON
            // body.
            var request = CreatePostRequest("WABSOP/DespatchSOPLines", pickRequest, new Dictionary<string, string>() { { "WarehouseID", WarehouseID.ToString() } });
            return await RequestData<DespatchResult>(request);
        }

        /// <summary>
        /// Prints a packing list for a selected SO
        /// </summary>
        public async Task<HttpResponse> PrintPackingList(SOPOrderReturn SOPOrderReturn, long WarehouseID)
        {
            // No body is posted; the order is identified only by its DocumentNo under the key
            // "SODocumentNo", together with the warehouse.
            var request = CreatePostRequest("WABSOP/PrintPackingList", null, new Dictionary<string, string>() { { "SODocumentNo", SOPOrderReturn.DocumentNo }, { nameof(WarehouseID), WarehouseID.ToString() } });
            return await PostData(request);
        }

        public async Task<HttpResponse> PrintSOBoxLabels(PrintLabelRequest printLabelRequest, long WarehouseID)
        {
            // The label request is the body and the warehouse is a query value. Only the raw
            // response comes back.
            var request = CreatePostRequest("WABSOP/PrintSOBoxLabels", printLabelRequest, new Dictionary<string, string>() { { nameof(WarehouseID), WarehouseID.ToString() } });
            return await PostData(request);
        }

        public async Task<HttpResponse> UpdateUserSOPFilters(SOPFilterRequest SOPFilterRequest)
        {
            var request = CreatePostRequest("WABSOP/UpdateUserSOPFilters", SOPFilterRequest);
            return await PostData(request);
        }

        /// <summary>
        /// Both values travel in the query with no body. A null SOPOrderNumber throws
        /// NullReferenceException from the ToString call before any request is made. The same
        /// applies in AddSalesOrderToObbezoWABWave below.
        /// </summary>
        public async Task<WavePick> AddSalesOrderToPDPick(long PDPickID, string SOPOrderNumber)
        {
            var request = CreatePostRequest("WABSOP/AddSalesOrderToPDPick", null, new Dictionary<string, string>() { { nameof(PDPickID), PDPickID.ToString() }, { nameof(SOPOrderNumber), SOPOrderNumber.ToString() } });
            return await RequestData<WavePick>(request);
        }

        public async Task<WavePick> AddSalesOrderToObbezoWABWave(long ObbezoWABWaveID, string SOPOrderNumber)
        {
            var request = CreatePostRequest("WABSOP/AddSalesOrderToObbezoWABWave", null, new Dictionary<string, string>() { { nameof(ObbezoWABWaveID), ObbezoWABWaveID.ToString() }, { nameof(SOPOrderNumber), SOPOrderNumber.ToString() } });
            return await RequestData<WavePick>(request);
        }

        public async Task<WavePick> CreateObbezoWABWave(string WaveNumber)
        {
            var request = CreatePostRequest("WABSOP/CreateObbezoWABWave", null, new Dictionary<string, string>() { { nameof(WaveNumber), WaveNumber } });
            return await RequestData<WavePick>(request);
        }

        public async Task<WavePick> CreateObbezoWABWaveForOrders(List<string> SalesOrderNumbers)
        {
            // The list of order numbers is posted as the JSON body, and the server returns the new
            // wave.
            var request = CreatePostRequest("WABSOP/CreateObbezoWABWaveForOrders", SalesOrderNumbers);
            return await RequestData<WavePick>(request);
        }

        public async Task<HttpResponse> AddSOPReturnImage(SOPOrderReturn SOPOrderReturn, Stream stream)
        {
            // The request is created with no body, and the multipart content set below takes its
            // place. The key "SOPID" carries the return's SOPOrderReturnID.
            var request = CreatePostRequest("WABSOP/AddSOPReturnImage", null, new Dictionary<string, string>() { { "SOPID", SOPOrderReturn.SOPOrderReturnID.ToString() } });

            // The boundary is built from the current tick count in hex, giving text such as
            // "Upload----" followed by hex digits.
            var boundary = "Upload----" + DateTime.Now.Ticks.ToString("x");

            using (var content = new MultipartFormDataContent(boundary))
            {
                // The stream is wrapped as the single part named "file", with the fixed file name
                // "SalesReturn".
                content.Add(new StreamContent(stream), name: "file", fileName: "SalesReturn");

                // MultipartFormDataContent sets its own Content-Type with the boundary in quotes.
                // Removing it and adding the header without validation sends the boundary
                // unquoted, exactly as built above.
                content.Headers.Remove("Content-Type");

                content.Headers.TryAddWithoutValidation(
                  "Content-Type", "multipart/form-data; boundary=" + boundary);

                request.Content = content;
                // The await is inside the using block, so the content is disposed only after the
                // upload finishes. Disposing StreamContent also disposes the caller's stream, so
                // it cannot be reused afterwards.
                return await PostData(request);
            }
        }
        /// <summary>
        /// This follows the same multipart steps as AddSOPReturnImage but posts to AddSOPPhoto with
        /// the file name "SalesOrder". The caller's stream is disposed here as well.
        /// </summary>
        public async Task<HttpResponse> AddSOPPhoto(SOPOrderReturn SOPOrderReturn, Stream stream)
        {
            var request = CreatePostRequest("WABSOP/AddSOPPhoto", null, new Dictionary<string, string>() { { "SOPID", SOPOrderReturn.SOPOrderReturnID.ToString() } });

            var boundary = "Upload----" + DateTime.Now.Ticks.ToString("x");

            using (var content = new MultipartFormDataContent(boundary))
            {
                content.Add(new StreamContent(stream), name: "file", fileName: "SalesOrder");

                content.Headers.Remove("Content-Type");

                content.Headers.TryAddWithoutValidation(
                  "Content-Type", "multipart/form-data; boundary=" + boundary);

                request.Content = content;
                return await PostData(request);
            }
        }

        /// <summary>
        /// This is a WABPick endpoint. The pick item request is posted as the body, and only the
        /// raw response comes back.
        /// </summary>
        public async Task<HttpResponse> AddSOPLine(PickItemRequest PickItemRequest)
        {
            var request = CreatePostRequest("WABPick/AddSOPLine", PickItemRequest);
            return await PostData(request);
        }

        public async Task<List<SOPOrderReturn>> GetAmendDespatchList(long WarehouseID)
        {
            var request = CreateGetRequest("WABSOP/GetAmendDespatchList", new Dictionary<string, string>() { { nameof(WarehouseID), WarehouseID.ToString() } });
            return await RequestData<List<SOPOrderReturn>>(request);
        }

        public async Task<List<ReceiveListItem>> GetAmendDespatchLines(long SOPDespatchReceiptID)
        {
            // The receipt ID key comes from nameof, while the warehouse is read from the current
            // login, just as in the other list methods.
            var request = CreateGetRequest("WABSOP/GetAmendDespatchLines", new Dictionary<string, string>() { { nameof(SOPDespatchReceiptID), SOPDespatchReceiptID.ToString() }, { "WarehouseID", (await Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString() } });
            return await RequestData<List<ReceiveListItem>>(request);
        }

        public async Task<HttpResponse> PostAmendDespatchLines(SOPOrderReturn SOPOrderReturn, List<ReceiveListItem> ReceiptItems)
        {
            // This builds the same request shape and line filter as PostSOPReturnReceipt, but it
            // does not set IsConfirmedAllowDuplicateNumbers, so that flag keeps its default.
            // DateTime.MinValue is the same value as new DateTime(), so missing use-by dates are
            // sent the same way in both methods. The result is a raw HttpResponse, not a
            // ReceiptResult.
            var receiptRequest = new SOPReturnReceiptRequest
            {
                DocumentNo = SOPOrderReturn.DocumentNo,
                Lines = ReceiptItems.Where(c => c.QuantitySelected > 0).Select(c => new SOPReturnReceiptRequestLine
                {
                    SOPOrderReturnLineID = c.ForeignID,
                    Quantity = c.StockUnitQuantitySelected,
                    StockCode = c.StockItem?.ItemCode,
                    ObbezoWABBoxIDs = c.ObbezoWABBoxIDs,
                    Serials = c.TraceableItems?.Select(d => new Obbezo.WM.Models.Objects.Stock.Requests.Serial()
                    {
                        IdentificationNo = d.IdentificationNo,
                        QuantitySelected = d.StockUnitQuantitySelected,
                        UseByDate = d.UseByDate ?? DateTime.MinValue,
                        TraceableBinItemID = d.TraceableBinItemID,
                        TraceableItemID = d.TraceableItemID
                    }).ToList(),
                }).ToList()
            };

            var request = CreatePostRequest("WABSOP/PostAmendDespatchLines", receiptRequest);
            return await PostData(request);
        }
    }
}
