/*
 * Builds and sends web API requests for stocktake counts, stock transfers, general transfers and
 * works orders, as one part of RestService. Each method turns IDs or domain objects into either a
 * request body or name/value parameters. It builds a GET or POST with CreateGetRequest or
 * CreatePostRequest, then awaits RequestData<T> for a typed result or PostData for a raw
 * HttpResponse. Many calls read the warehouse ID from the current user login held by
 * AppContext.Instance, awaiting it before the request is built, so that login must be available.
 * The methods here keep no fields of their own; they share only that context and the base class
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Objects.WorksOrders.Requests;
using System.Net.Http;
using Obbezo.WM.Models.Objects.Stock.Requests;
using static Obbezo.WM.Models.Stock.PickListItem;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.Models.Objects.StockTransfer.Requests;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Stock.Requests;
using Obbezo.WM.Models.Objects.Transfer.Requests;

namespace Obbezo.WM.Models.Web
{
    public partial class RestService : BaseRestService, IWABDataService
    {
        #region StockTake

        /// <summary>
        /// Sends the counted quantities of one stocktake bin; only the StocktakeID is taken from
        /// stocktakeBin, and the item detail comes from listItems.
        /// </summary>
        public async Task<HttpResponse> PostStocktakeBinValues(StocktakeBin stocktakeBin, IEnumerable<StocktakeCountItem> listItems)
        {
            // Copies each count item and every one of its traceable items into request objects,
            // calling ToList at both levels. The nested lists are therefore fixed before the
            // request is built, and a later change to listItems does not alter what is sent.
            var countItems = listItems.Select(c => new Objects.Stock.Requests.PostStocktakeCountItem { QuantitySelected = c.QuantitySelected, StocktakeCountItemID = c.StocktakeCountItemID, TraceableItems = c.TraceableItems.Select(d => new Objects.Stock.Requests.PostStocktakeTraceItem { TraceableItemID = d.TraceableItemID, IdentificationNo = d.IdentificationNo, QuantitySelected = d.QuantitySelected, IsUnAssigned = d.IsUnAssigned, SellByDate = d.SellByDate, UseByDate = d.UseByDate, TraceItemBatchAttributes = d.TraceItemBatchAttributes }).ToList() }).ToList();
            var httpRequestMessage = CreatePostRequest("WABStocktake/PostStocktakeBinValues", new Objects.Stock.Requests.PostStocktakeBinValuesRequest() { CountItems = countItems, StocktakeID = stocktakeBin.StocktakeID });
            return await PostData(httpRequestMessage);
        }

        #endregion

        #region Stock Transfer

        // Stock Transfer
        public async Task<IEnumerable<Objects.StockTransferModel>> GetStockTransfersToDespatch(long warehouseID)
        {
            // The warehouse ID is passed as a parameter named "warehouseID"; the typed list
            // returned by RequestData is exposed as IEnumerable.
            var httpRequestMessage = CreateGetRequest("WABStockTransfer/GetStockTransfersToDespatch", new Dictionary<string, string> { { "warehouseID", warehouseID.ToString() } });
            return await RequestData<List<Objects.StockTransferModel>>(httpRequestMessage);
        }

        public async Task<IEnumerable<Objects.StockTransferModel>> GetStockTransfersToReceive(long warehouseID)
        {
            // Same shape as GetStockTransfersToDespatch; only the endpoint differs, returning
            // transfers waiting to be received at that warehouse.
            var httpRequestMessage = CreateGetRequest("WABStockTransfer/GetStockTransfersToReceive", new Dictionary<string, string> { { "warehouseID", warehouseID.ToString() } });
            return await RequestData<List<Objects.StockTransferModel>>(httpRequestMessage);
        }

        /// <summary>
        /// Despatches picked transfer lines. despatchAllPicked drives two things: the per-item
        /// conversion and the AutoSerials flag sent to the server.
        /// </summary>
        public async Task<DespatchResult> DespatchStockTransferLines(IEnumerable<PickListItem> transferItems, bool despatchAllPicked, Objects.StockTransferModel stockTransfer)
        {
            // Lines with QuantitySelected of zero or less are dropped before conversion.
            // ConvertToPickItemRequest returns a sequence per item, and SelectMany flattens them.
            // For example, items picked 3 and 0 send only the first; if its conversion yields two
            // requests, the list holds two. DespatchDate is the device's local time at the call.
            var httpRequestMessage = CreatePostRequest("WABStockTransfer/DespatchStockTransferLines", new DespatchRequest()
            {
                PickListItems = transferItems.Where(c => c.QuantitySelected > 0).Select(c => ConvertToPickItemRequest(c, despatchAllPicked)).SelectMany(d => d).ToList(),
                DespatchDate = DateTime.Now,
                HeaderForeignID = stockTransfer.StockTransferID,
                AutoSerials = despatchAllPicked,
                SignedBy = stockTransfer.SignedBy,
                SignatureJson = stockTransfer.SignatureJson
            });
            // The despatch is sent as a POST, but its result is read through RequestData as a
            // DespatchResult rather than through PostData.
            return await RequestData<DespatchResult>(httpRequestMessage);
        }

        public async Task<ReceiptResult> PostStockTransferReceipt(Objects.StockTransferModel stockTransferModel, List<ReceiveListItem> receiptItems, string binTargetOverride)
        {
            // The receipt request carries only the transfer's Reference and the bin override. It
            // is identified by reference, not by StockTransferID.
            var requestLines = new StockTransferReceiptRequest()
            {
                Reference = stockTransferModel.Reference,
                BinTargetOverride = binTargetOverride
            };

            var httpRequestMessage = CreatePostRequest("WABStockTransfer/StockTransferReceipt", requestLines);
            return await RequestData<ReceiptResult>(httpRequestMessage);
        }

        public async Task<IEnumerable<PickListItem>> GetStockTransferPickList(string reference)
        {
            // The warehouse comes from the current user login, awaited inside the dictionary
            // initialiser. The reference is sent under the name "transferRef".
            var httpRequestMessage = CreateGetRequest("WABStockTransfer/GetStockTransferPickList", new Dictionary<string, string> { { "transferRef", reference }, { "warehouseID", (await Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString() } });
            return await RequestData<List<PickListItem>>(httpRequestMessage);
        }

        public async Task<IEnumerable<TraceableItemCollection>> GetStockTransferAvailableSerials(Objects.StockTransferModel stockTransfer, string BinNamePrefix)
        {
            // Lists serials available for the transfer from the WABPick path, keyed by
            // StockTransferID and narrowed by the bin name prefix given.
            var httpRequestMessage = CreateGetRequest("WABPick/GetStockTransferAvailableSerials", new Dictionary<string, string> { { "stockTransferID", stockTransfer.StockTransferID.ToString() }, { "binNamePrefix", BinNamePrefix } });
            return await RequestData<IEnumerable<TraceableItemCollection>>(httpRequestMessage);
        }

        /// <summary>
        /// Method to call service and get Receive Lines for selected Stock Transfer
        /// </summary>
        /// <param name="TransferReference">Stock transfer reference</param>
        /// <returns></returns>
        public async Task<List<ReceiveListItem>> GetStockTransferLinesAsync(string TransferReference)
        {
            // The catch block only rethrows with "throw;", which keeps the original stack trace.
            // The same pattern recurs below, so any failure reaches the caller unchanged.
            try
            {
                // Calling ToString on TransferReference means a null reference throws before any
                // request is built.
                var httpRequestMessage = CreateGetRequest("WABStockTransfer/GetStockTransferLines", new Dictionary<string, string> { { "TransferReference", TransferReference.ToString() }, { "WarehouseID", (await Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString() } });
                return await RequestData<List<ReceiveListItem>>(httpRequestMessage);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Creates a new transfer from chosen bin stock and returns the transfer model from the
        /// server. PostNewLinesToStockTransfer builds the same shape, except it omits
        /// WorksOrderLineID and returns a DespatchResult.
        /// </summary>
        public async Task<Objects.StockTransferModel> PostNewStockTransfer(Objects.StockTransferModel stockTransfer, IEnumerable<BinItemSelection> binItemSelections)
        {
            // TransferItems is left as a deferred Select, not a list, so binItemSelections is
            // enumerated when the request object is read, not here. Quantity takes
            // QuantitySelected, while each serial carries StockUnitQuantitySelected. When an item
            // has no TraceableItems, the ?. chain leaves Serials null rather than empty. Every
            // line is typed BinQuantity with reason StockTransfer.
            var requestObj = new Objects.StockTransfer.Requests.StockTransferDespatchRequest()
            {
                StockTransfer = stockTransfer,
                TransferItems = binItemSelections.Select(s => new PostTransferStockRequest()
                {
                    FromBin = new BinSelectionRequest()
                    {
                        StockItemID = s.StockItemID,
                        BinItemID = s.BinItemID,
                        Quantity = s.QuantitySelected,
                        PackageID = s.PackageID,
                        BoxItemID = s.BoxItemID,
                        PackageNumber = s.PackageNumber,
                        WorksOrderLineID = s.WorksOrderLineID,
                        Serials = s.TraceableItems?.Select(c => new Obbezo.WM.Models.Objects.Stock.Requests.Serial
                        {
                            IdentificationNo = c.IdentificationNo,
                            QuantitySelected = c.StockUnitQuantitySelected,
                            TraceableBinItemID = c.TraceableBinItemID,
                            TraceableItemID = c.TraceableItemID
                        })?.ToList()
                    },
                    TargetShippingContainerType = s.ShippingContainerType,
                    Type = PostTransferStockRequest.StockTransferType.BinQuantity,
                    ReasonForTransfer = StockListReason.StockTransfer
                })
            };

            // The new transfer is posted and the server's StockTransferModel is returned; the
            // caller's stockTransfer object is not updated by this method.
            var httpRequestMessage = CreatePostRequest("WABStockTransfer/PostNewStockTransfer", requestObj);
            return await RequestData<Objects.StockTransferModel>(httpRequestMessage);
        }

        /// <summary>
        /// Adds lines to an existing transfer passed in stockTransfer. The mapping matches
        /// PostNewStockTransfer apart from the missing WorksOrderLineID, so selections here are not
        /// tied to a works order line.
        /// </summary>
        public async Task<DespatchResult> PostNewLinesToStockTransfer(Objects.StockTransferModel stockTransfer, IEnumerable<BinItemSelection> binItemSelections)
        {
            var requestObj = new Objects.StockTransfer.Requests.StockTransferDespatchRequest()
            {
                StockTransfer = stockTransfer,
                TransferItems = binItemSelections.Select(s => new PostTransferStockRequest()
                {
                    FromBin = new BinSelectionRequest()
                    {
                        StockItemID = s.StockItemID,
                        BinItemID = s.BinItemID,
                        Quantity = s.QuantitySelected,
                        PackageID = s.PackageID,
                        BoxItemID = s.BoxItemID,
                        PackageNumber = s.PackageNumber,
                        Serials = s.TraceableItems?.Select(c => new Obbezo.WM.Models.Objects.Stock.Requests.Serial
                        {
                            IdentificationNo = c.IdentificationNo,
                            QuantitySelected = c.StockUnitQuantitySelected,
                            TraceableBinItemID = c.TraceableBinItemID,
                            TraceableItemID = c.TraceableItemID
                        })?.ToList()
                    },
                    TargetShippingContainerType = s.ShippingContainerType,
                    Type = PostTransferStockRequest.StockTransferType.BinQuantity,
                    ReasonForTransfer = StockListReason.StockTransfer
                })
            };

            // Posts to the endpoint for appending lines, and reads the reply as a DespatchResult.
            var httpRequestMessage = CreatePostRequest("WABStockTransfer/PostNewLinesToStockTransfer", requestObj);
            return await RequestData<DespatchResult>(httpRequestMessage);
        }

        // Get the Sage user that has the given stock transfer open
        public async Task<string> GetSageUserWithStockTransferOpen(long stockTransferID)
        {
            // The result is read as a plain string.
            var httpRequestMessage = CreateGetRequest("WABStockTransfer/GetSageUserWithStockTransferOpen", new Dictionary<string, string> { { "stockTransferID", stockTransferID.ToString() } });
            return await RequestData<string>(httpRequestMessage);
        }

        #endregion

        #region General Transfers

        /// <summary>
        /// Method to get transfers filtered by warehouse
        /// </summary>
        /// <param name="warehouseID">Sage Warehouse ID</param>
        /// <param name="StockListReason">Sage reason for stock list</param>
        /// <returns>TransferModel</returns>
        public async Task<IEnumerable<TransferModel>> GetTransfers(long warehouseID, StockListReason StockListReason)
        {
            // StockListReason is an enum, so ToString sends the member name, not its numeric
            // value.
            var httpRequestMessage = CreateGetRequest("WABTransfer/GetTransfers", new Dictionary<string, string> { { "warehouseID", warehouseID.ToString() }, { "StockListReason", (StockListReason).ToString() } });
            return await RequestData<List<TransferModel>>(httpRequestMessage);
        }

        /// <summary>
        /// Method to get Transfer Items to receive
        /// </summary>
        /// <param name="TransferNumber">Sage Transfer Number</param>
        /// <returns>BinItemSelection Object</returns>
        public async Task<List<BinItemSelection>> GetTransferItems(string TransferNumber)
        {
            // Both the transfer number and the user's warehouse are sent. Calling ToString on
            // TransferNumber throws on a null number before the login is awaited.
            var httpRequestMessage = CreateGetRequest("WABTransfer/GetTransferItems", new Dictionary<string, string> { { "TransferNumber", TransferNumber.ToString() },
                                                                                       { "WarehouseID", (await Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString() } });
            return await RequestData<List<BinItemSelection>>(httpRequestMessage);
        }

        /// <summary>
        /// Method to process transfer items receipt
        /// </summary>
        /// <param name="TransferReceiptRequest">Transfer receipt request</param>
        /// <returns></returns>
        public async Task<ReceiptResult> ReceiveTransferItems(TransferReceiptRequest TransferReceiptRequest)
        {
            // The caller's request is posted as given, with no mapping or filtering.
            var httpRequestMessage = CreatePostRequest("WABTransfer/ReceiveTransferItems", TransferReceiptRequest);
            return await RequestData<ReceiptResult>(httpRequestMessage);
        }

        /// <summary>
        /// Uses the same request type and result as ReceiveTransferItems but a different endpoint;
        /// the request is again posted unchanged.
        /// </summary>
        public async Task<ReceiptResult> PickUpAllItemsInBin(TransferReceiptRequest TransferReceiptRequest)
        {
            var httpRequestMessage = CreatePostRequest("WABTransfer/PickUpAllItemsInBin", TransferReceiptRequest);
            return await RequestData<ReceiptResult>(httpRequestMessage);

        }

        #endregion

        #region Works Orders

        // Works Order Issues
        public async Task<List<WorksOrderBasic>> GetWorksOrdersAsync(long WarehouseID, bool Backflushing)
        {
            try
            {
                // Backflushing is sent through bool.ToString, so the value is "True" or "False".
                var httpRequestMessage = CreateGetRequest("WABWorksOrder/GetWorksOrdersToAction", new Dictionary<string, string> { { "WarehouseID", WarehouseID.ToString() }, { "Backflushing", (Backflushing).ToString() } });
                return await RequestData<List<WorksOrderBasic>>(httpRequestMessage);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Get the lines for the given works order
        /// </summary>
        /// <param name="WorksOrderID">Sage Objects.WorksOrder ID</param>
        /// <returns></returns>
        public async Task<IEnumerable<WorksOrderAllocationLine>> GetWorksOrderLines(long WorksOrderID)
        {
            try
            {
                // Lines are fetched for one works order within the user's current warehouse.
                var httpRequestMessage = CreateGetRequest("WABWorksOrder/GetWorksOrderLinesToAction", new Dictionary<string, string> { { "WorksOrderID", WorksOrderID.ToString() }, { "WarehouseID", (await Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString() } });
                return await RequestData<List<WorksOrderAllocationLine>>(httpRequestMessage);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Both filters are optional. The warehouse goes into the path, and each filter becomes a
        /// parameter only when it has a value. For example, WorksOrderID 5 with no stockItemID
        /// sends only worksorderid=5; with neither, the parameter set is empty, and lines for the
        /// whole warehouse are requested.
        /// </summary>
        public async Task<IEnumerable<WorksOrderLine>> WorksOrderLines(long? WorksOrderID = null, long? stockItemID = null)
        {
            try
            {
                var warehouseid = ((await Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID).ToString();
                var pars = new Dictionary<string, string>();

                if (WorksOrderID != null)
                {
                    pars.Add("worksorderid", WorksOrderID.Value.ToString());
                }

                if (stockItemID != null)
                {
                    pars.Add("stockitemid", stockItemID?.ToString());
                }

                // The warehouse ID is built into the URL path rather than passed as a parameter
                // like the filters.
                var httpRequestMessage = CreateGetRequest($"WABWorksOrder/WorksOrderLines/warehouse/{warehouseid}", pars);
                return await RequestData<List<WorksOrderLine>>(httpRequestMessage);
            }
            catch
            {
                throw;
            }
        }

        public async Task<WorksOrderFinishedItem> GetWorksOrderFinishedStockItem(long WorksOrderID, long StockItemID)
        {
            try
            {
                // Looks up one finished item by works order and stock item, with no warehouse
                // filter.
                var httpRequestMessage = CreateGetRequest("WABWorksOrder/GetWorksOrderFinishedStockItem", new Dictionary<string, string> { { "WorksOrderID", WorksOrderID.ToString() }, { "StockItemID", StockItemID.ToString() } });
                return await RequestData<WorksOrderFinishedItem>(httpRequestMessage);
            }
            catch
            {
                throw;
            }
        }

        public async Task<IEnumerable<WorksOrderFinishedItem>> GetWorksOrderFinishedItems(long WorksOrderID)
        {
            try
            {
                // Unlike the backflush variant below, this call adds the user's warehouse.
                var httpRequestMessage = CreateGetRequest("WABWorksOrder/GetWorksOrderFinishedItems", new Dictionary<string, string> { { "WorksOrderID", WorksOrderID.ToString() }, { "WarehouseID", (await Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString() } });
                return await RequestData<List<WorksOrderFinishedItem>>(httpRequestMessage);
            }
            catch
            {
                throw;
            }
        }

        public async Task<IEnumerable<WorksOrderFinishedItem>> GetWorksOrderFinishedItemsForBackflush(long WorksOrderID)
        {
            try
            {
                // Only the works order ID is sent here; no warehouse is included.
                var httpRequestMessage = CreateGetRequest("WABWorksOrder/GetWorksOrderFinishedItemsForBackflush", new Dictionary<string, string> { { "WorksOrderID", WorksOrderID.ToString() } });
                return await RequestData<List<WorksOrderFinishedItem>>(httpRequestMessage);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Takes a list of allocations and sends them to the server to be issued from stock
        /// </summary>
        /// <param name="reqObjs">Objects.WorksOrder Issue List</param>
        /// <returns></returns>
        public async Task<HttpResponse> PostIssueWorksOrderAllocations(List<PostWorksOrderIssueRequest> reqObjs)
        {
            try
            {
                var httpRequestMessage = CreatePostRequest("WABWorksOrder/IssueWorksOrderAllocations", reqObjs);
                return await PostData(httpRequestMessage);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The PickListItem itself is posted as the body, with no mapping to a request type.
        /// </summary>
        public async Task<HttpResponse> IssueWorksOrderLine(PickListItem reqObjs)
        {
            try
            {
                var httpRequestMessage = CreatePostRequest("WABWorksOrder/IssueWorksOrderLine", reqObjs);
                return await PostData(httpRequestMessage);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same as IssueWorksOrderLine, but posts to the allocation endpoint instead of the issue
        /// endpoint.
        /// </summary>
        public async Task<HttpResponse> AllocateWorksOrderLine(PickListItem reqObjs)
        {
            try
            {
                var httpRequestMessage = CreatePostRequest("WABWorksOrder/AllocateWorksOrderLine", reqObjs);
                return await PostData(httpRequestMessage);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Takes a list of allocations in pick bins and sends them to the server to be issued
        /// </summary>
        /// <param name="WorksOrderAllocationLines"></param>
        /// <returns></returns>
        public async Task<HttpResponse> PostIssueWorksOrderAllocations(List<WorksOrderAllocationLine> WorksOrderAllocationLines)
        {
            try
            {
                // Only allocations whose bin name passes PickingTools.IsAPickBin are sent; a
                // missing BinItem passes a null name. Each allocation is issued in full, because
                // PickedQuantity takes AllocatedQuantity. For example, 4 allocated in a pick bin
                // and 2 elsewhere send a single request for 4. If nothing qualifies, an empty list
                // is still posted.
                var pickItems = WorksOrderAllocationLines.Where(c=> PickingTools.IsAPickBin(c.BinItem?.Name)).Select(c => new PostWorksOrderIssueRequest { WorksOrderLineID = c.WorksOrderLineID, AllocationID = c.AllocationID, PickedQuantity = c.AllocatedQuantity, TraceableItems = c.TraceableItems }).ToList();
                var httpRequestMessage = CreatePostRequest("WABWorksOrder/IssueWorksOrderAllocations", pickItems);
                return await PostData(httpRequestMessage);
            }
            catch
            {
                throw;
            }
        }

        public async Task<HttpResponse> UnIssueWorksOrderItems(List<WorksOrderAllocationLine> WorksOrderAllocationLines)
        {
            try
            {
                // Only lines with something issued are reversed, each for its whole
                // IssuedQuantity. AllocationID is fixed at 0, and no traceable items are sent. For
                // example, lines issued 3 and 0 send one request for 3.
                var pickItems = WorksOrderAllocationLines.Where(w=> w.IssuedQuantity > 0)
                    .Select(c => new PostWorksOrderIssueRequest { WorksOrderLineID = c.WorksOrderLineID, AllocationID = 0, PickedQuantity = c.IssuedQuantity }).ToList();
                var httpRequestMessage = CreatePostRequest("WABWorksOrder/UnIssueWorksOrderItems", pickItems);
                return await PostData(httpRequestMessage);
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
