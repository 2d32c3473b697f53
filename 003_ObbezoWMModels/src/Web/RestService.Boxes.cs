/*
 * Sends warehouse stock, box and bin operations to server endpoints under WABStockItem, WABPick,
 * WABWarehouse and StockItemImages. Most methods build a request object or a string dictionary of
 * query values, pass it with an endpoint path to CreatePostRequest or CreateGetRequest, then await
 * either PostData, which yields an HttpResponse, or RequestData<T>, which yields a typed result. A
 * few methods do more: PostTransferStock builds its source selection through
 * CreateBinSelectionRequest and changes the caller's selection after the call, and the public
 * CreateBinLocation overloads read the new bin ID from the response body. ConvertToPickItemRequest
 * spreads a pick line's selected quantity and traceable items over its child lines, producing one
 * PickItemRequest per child. Several methods read the current user's warehouse ID or username from
 * the shared AppContext.Instance.
 */
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Stock.Requests;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;
using AppContext = Obbezo.WM.Models.Context.AppContext;

namespace Obbezo.WM.Models.Web
{
    public partial class RestService : BaseRestService, IWABDataService
    {
        #region Service methods

        /// <summary>
        /// Transfer's stock to another bin by selecting everything from 
        /// the current bin items structure
        /// </summary>
        public async Task<TransferModel> PostTransferStock(BinItemSelection FromBin, string ToBin, TransferModel transferModel, StockListReason reasonForTransfer)
        {
            // The transfer type is picked in two steps: a selection that is not an allocation or
            // free-stock quantity is BinQuantity; otherwise it is Allocation when AllocationIDs
            // holds any entry and FreeStock when it is null or empty. A null transferModel sends
            // an empty transfer number and target warehouse 0.
            var lstpick = new PostTransferStockRequest
            {
                FromBin = CreateBinSelectionRequest(FromBin),
                ToBin = ToBin,
                Type = ((!FromBin.IsAllocationOrFreeStockQuantity) ? PostTransferStockRequest.StockTransferType.BinQuantity : ((FromBin.AllocationIDs?.Any() == true) ? PostTransferStockRequest.StockTransferType.Allocation : PostTransferStockRequest.StockTransferType.FreeStock)),
                TransferItemID = FromBin.ObbezoWABTransferItemID,
                TransferNumber = transferModel?.TransferNumber ?? "",
                TargetWarehouseID = transferModel?.TargetWarehouseID ?? 0,
                ReasonForTransfer = reasonForTransfer,
                ObbezoWABCachedPickListItemID = FromBin.ObbezoWABCachedPickListItemID,
                WorksOrderLineID = FromBin.WorksOrderLineID,
            };
            // Child selections add their allocation IDs to the parent's. Distinct drops
            // duplicates, and the zero filter below drops the ID 0. For example, parent {5} and
            // child {5, 0, 7} become {5, 7}. When there are no child selections, the list from
            // CreateBinSelectionRequest is sent unchanged, zeros included.
            if (FromBin.ChildBinItemSelections != null)
            {
                foreach (var childbin in FromBin.ChildBinItemSelections)
                {
                    lstpick.FromBin.AllocationIDs = lstpick.FromBin.AllocationIDs.Concat(childbin.AllocationIDs).Distinct();
                }
                lstpick.FromBin.AllocationIDs = lstpick.FromBin.AllocationIDs.Where(w => w != 0);
            }
            // The target container comes from the source selection's own package, so a transfer
            // out of a package names that package and its container type as the target.
            lstpick.TargetShippingContainerID = FromBin.PackageID;
            lstpick.TargetShippingContainerType = FromBin.ShippingContainerType;

            // A plain stock transfer always goes as BinQuantity, whatever type the initializer
            // above chose.
            if (reasonForTransfer == StockListReason.StockTransfer)
            {
                lstpick.Type = PostTransferStockRequest.StockTransferType.BinQuantity;
            }

            var request = CreatePostRequest("WABStockItem/TransferStock", lstpick);
            var ret = await RequestData<TransferModel>(request);

            // This runs only after the awaited request returns, so if RequestData throws, the
            // caller's selection keeps its quantities. On success the transferred amount comes off
            // the outstanding request and the selection resets: requested 10 with 4 selected
            // leaves 6 requested and 0 selected.
            FromBin.StockUnitQuantityRequested = FromBin.StockUnitQuantityRequested - FromBin.StockUnitQuantitySelected;
            FromBin.QuantitySelected = 0;
            return ret;
        }

        /// <summary>
        /// Sends the request object as the body unchanged and returns the server's ReceiptResult.
        /// </summary>
        public async Task<ReceiptResult> TransferShippingContainer(TransferShippingContainerRequest TransferShippingContainerRequest)
        {
            var request = CreatePostRequest("WABStockItem/TransferShippingContainer", TransferShippingContainerRequest);
            var response = await RequestData<ReceiptResult>(request);
            return response;
        }

        /// <summary>
        /// The username is read from the cached CurrentUserLogin, and the warehouse ID from the
        /// awaited GetCurrentUserLogin. The scanned barcode, reason, type and stock item go with
        /// them so the server can log the failed bin scan.
        /// </summary>
        public async Task<HttpResponse> PostBinScanFailure(string item, string reason, string type, long SelectedStockItemID)
        {
            var Content = new PostBinScanFailureRequest
            {
                Barcode = item,
                Reason = reason,
                Type = type,
                User = AppContext.Instance.CurrentUserLogin.Username,
                WarehouseID = (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID,
                StockItemID = SelectedStockItemID
            };
            
            var request = CreatePostRequest("WABPick/BinScanFailure", Content);
            return await PostData(request);
        }

        /// <summary>
        /// Sends the request object as given, with no changes, and returns the raw response.
        /// </summary>
        public async Task<HttpResponse> AssignTraceableNumber(AssignTraceableNumberRequest assignTraceableNumberRequest)
        {
            var request = CreatePostRequest("WABStockItem/AssignTraceableNumber", assignTraceableNumberRequest);
            return await PostData(request);
        }

        /// <summary>
        /// Posts the shipping item details to the WM API.
        /// </summary>
        /// <param name="ShippingContainers"></param>
        public async Task<HttpResponse> PostShippingItemDetails(ObservableCollection<ShippingContainer> ShippingContainers)
        {
            // The whole collection is sent as the request body. The caller gets the HttpResponse,
            // not any changed containers.
            HttpRequestMessage request = CreatePostRequest("WABStockItem/PostShippingItemDetails", ShippingContainers);
            return await PostData(request);
        }

        /// <summary>
        /// Creates new boxes for shipping containers.
        /// </summary>
        /// <param name="ShippingContainers"></param>
        /// <returns> returns an observablecollection of shipping containers that were created</returns>
        public async Task<ObservableCollection<ShippingContainer>> CreateNewBoxes(ObservableCollection<ShippingContainer> ShippingContainers)
        {
            // Sends the containers to create, and returns the collection the server sends back as
            // the created containers.
            HttpRequestMessage request = CreatePostRequest("WABStockItem/CreateNewBoxes", ShippingContainers);
            var response = await RequestData<ObservableCollection<ShippingContainer>>(request);
            return response;
        }

        /// <summary>
        /// Links a package to a sales order.
        /// </summary>
        /// <param name="Reference"></param>
        /// <param name="BarcodeValue"></param>
        /// <param name="ShippingContainerType"></param>
        /// <param name="SOPOrderReturnID"></param>
        /// <returns> returns a shippingcontainer object </returns>
        public async Task<ShippingContainer> LinkPackageToSalesOrder(string Reference, string BarcodeValue, ShippingContainerType ShippingContainerType, long SOPOrderReturnID)
        {
            // All values go as query strings and the body is null. The container type is sent by
            // its enum name through ToString, and the order ID as its decimal text.
            var dictionary = new Dictionary<string, string>
            {
                { "Reference", Reference },
                { "BarcodeValue", BarcodeValue },
                { "ShippingContainerType", ShippingContainerType.ToString() },
                { "SOPOrderReturnID", SOPOrderReturnID.ToString() }
            };
            HttpRequestMessage request = CreatePostRequest("WABStockItem/LinkPackageToSalesOrder", null, dictionary);
            var response = await RequestData<ShippingContainer>(request);
            return response;
        }


        /// <summary>
        /// Creates a single new box for a sales order.
        /// </summary>
        /// <param name="Reference"></param>
        /// <param name="BarcodeValue"></param>
        /// <param name="ShippingContainerType"></param>
        /// <param name="StoreID"></param>
        /// <returns> returns a shippingcontainer object that was created </returns>
        public async Task<ShippingContainer> CreateNewBox(string Reference, string BarcodeValue, ShippingContainerType ShippingContainerType, string StoreID = "", long SOPOrderReturnID = 0)
        {
            // Same shape as LinkPackageToSalesOrder, plus StoreID. When the optional arguments are
            // left out, StoreID goes as an empty string and SOPOrderReturnID as "0".
            var dictionary = new Dictionary<string, string>
            {
                { "Reference", Reference },
                { "BarcodeValue", BarcodeValue },
                { "ShippingContainerType", ShippingContainerType.ToString() },
                { "StoreID", StoreID },
                { "SOPOrderReturnID", SOPOrderReturnID.ToString() },
            };
            HttpRequestMessage request = CreatePostRequest("WABStockItem/CreateNewBox", null, dictionary);
            var response = await RequestData<ShippingContainer>(request);
            return response;
        }



        /// <summary>
        /// Loads a shipping container onto another shipping container.
        /// </summary>
        /// <param name="SelectedShippingContainer"></param>
        /// <param name="ShippingContainerOnto"></param>
        public async Task<HttpResponse> LoadShippingContainerOnTo(ShippingContainer SelectedShippingContainer, ShippingContainer ShippingContainerOnto)
        {
            // Both containers travel whole in one PackageLoadingRequest. The first is the one
            // being loaded, the second the one it goes onto.
            var Content = new PackageLoadingRequest
            {

                SelectedShippingContainer = SelectedShippingContainer,
                ShippingContainerOnTo = ShippingContainerOnto
            };

            HttpRequestMessage request = CreatePostRequest("WABStockItem/LoadShippingContainerOnTo", Content);
            return await PostData(request);
        }

        /// <summary>
        /// Closes all boxes for a sales order.
        /// </summary>
        /// <param name="CreateCourierLabels"> sends true/false value to indicate wether we should
        /// create a courier label for each box </param>
        public async Task<HttpResponse> CloseBoxes(List<ShippingContainer> ShippingContainers, bool CreateCourierLabels, List<DespatchResult> despatchResults, string selectedCourier)
        {
            // One call closes every container in the list. The courier-label flag, despatch
            // results and chosen courier travel in the same CloseBoxesRequest body.
            HttpRequestMessage request = CreatePostRequest("WABStockItem/CloseBoxes", new CloseBoxesRequest
            {
                CreateCourierLabels = CreateCourierLabels,
                ShippingContainers = ShippingContainers,
                DespatchResults = despatchResults,
                SelectedCourier = selectedCourier,
            });
            return await PostData(request);
        }

        /// <summary>
        /// Prints the labels for the boxes based on the request
        /// </summary>
        /// <param name="PrintBoxLabelsRequest"></param>
        public async Task<PrintBoxLabelsRequest> PrintBoxLabels(PrintBoxLabelsRequest PrintBoxLabelsRequest)
        {
            // The warehouse ID is taken from the current login and sent as a query value next to
            // the request body. The response is read back as a PrintBoxLabelsRequest.
            var dictionary = new Dictionary<string, string>
            {
                { "WarehouseID", AppContext.Instance.CurrentUserLogin.WarehouseID.ToString() },
            };

            HttpRequestMessage request = CreatePostRequest("WABStockItem/PrintBoxLabels",
                PrintBoxLabelsRequest, dictionary);
            return await RequestData<PrintBoxLabelsRequest>(request);
        }

        /// <summary>
        /// Prints all the out package content labels for the boxes based on the request
        /// </summary>
        /// <param name="PrintBoxLabelsRequest"></param>
        public async Task<PrintBoxLabelsRequest> PrintPackageContentLabels(PrintBoxLabelsRequest PrintBoxLabelsRequest)
        {
            // Same pattern as PrintBoxLabels against the package-content endpoint, with the
            // warehouse again taken from the current login.
            var dictionary = new Dictionary<string, string>
            {
                { "WarehouseID", AppContext.Instance.CurrentUserLogin.WarehouseID.ToString() },
            };

            HttpRequestMessage request = CreatePostRequest("WABStockItem/PrintPackageContentLabels",
                PrintBoxLabelsRequest, dictionary);
            return await RequestData<PrintBoxLabelsRequest>(request);
        }

        /// <summary>
        /// Unlike the two label methods above, the warehouse comes from the caller, not from
        /// AppContext. The list of package numbers is the body.
        /// </summary>
        public async Task<HttpResponse> PrintPackagePackingList(List<string> PackageNumbers, long WarehouseID)
        {
            var dictionary = new Dictionary<string, string>
            {
                { "WarehouseID", WarehouseID.ToString() },
            };

            HttpRequestMessage request = CreatePostRequest("WABStockItem/PrintPackagePackingList",
                PackageNumbers, dictionary);
            return await PostData(request);
        }

        /// <summary>
        /// Prints a single box label for a sales order.
        /// </summary>
        public async Task<HttpResponse> PrintBoxSingleLabel(long SOPOrderReturnID, long ObbezoWABBoxID, string IdentificationNo)
        {
            // The order ID, box ID and identification number are sent as query values with no
            // body.
            var dictionary = new Dictionary<string, string>
            {
                { "SOPOrderReturnID", SOPOrderReturnID.ToString() },
                { "ObbezoWABBoxID", ObbezoWABBoxID.ToString() },
                { "IdentificationNo", IdentificationNo.ToString() },
            };

            HttpRequestMessage request = CreatePostRequest("WABStockItem/PrintBoxSingleLabel", null, dictionary);
            return await PostData(request);
        }

        public async Task<byte[]> GetStockItemImage(string StockCode)
        {
            // The stock code is escaped with Uri.EscapeDataString before it goes into the query,
            // so reserved characters such as '/' become percent-encoded ("AB/1" becomes "AB%2F1").
            // The response is read as a byte array.
            var dictionary = new Dictionary<string, string>
            {
                { "itemCode", Uri.EscapeDataString(StockCode) },
            };

            var request = CreateGetRequest("StockItemImages/GetDefaultImageByteArray", dictionary, null, null, "1669");
            return await RequestData<byte[]>(request);
        }
        /// <summary>
        /// Same as GetStockItemImage but against the thumbnail endpoint, with the same escaping and
        /// extra argument.
        /// </summary>
        public async Task<byte[]> GetStockItemThumbnailImage(string StockCode)
        {
            var dictionary = new Dictionary<string, string>
            {
                { "itemCode", Uri.EscapeDataString(StockCode) },
            };

            var request = CreateGetRequest("StockItemImages/GetDefaultThumbnailImageByteArray", dictionary, null, null, "1669");
            return await RequestData<byte[]>(request);
        }

        /// <summary>
        /// Uploads the caller's stream as a multipart form. The item code goes as an escaped query
        /// value, and the request starts with a null body that is replaced below.
        /// </summary>
        public async Task<HttpResponse> AddDefaultImage(string ItemCode, Stream stream)
        {
            var dictionary = new Dictionary<string, string>
            {
                { "ItemCode", Uri.EscapeDataString(ItemCode) },
            };

            var request = CreatePostRequest("StockItemImages/AddDefaultImage", null, dictionary, null, "1669");

            // The boundary is built from the current tick count in hex, so each upload gets its
            // own separator text.
            String boundary = "Upload----" + DateTime.Now.Ticks.ToString("x");
            using (var content = new MultipartFormDataContent(boundary))
            {
                // The stream is sent as form field "file" with the file name "DefaultImage".
                content.Add(new StreamContent(stream), "file", "DefaultImage");
                // The default multipart Content-Type is swapped for a hand-written one.
                // TryAddWithoutValidation lets the header carry the boundary exactly as built,
                // without the quotes the default header puts around it.
                content.Headers.Remove("Content-Type");
                content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary);

                // The multipart content replaces whatever body the request was created with.
                request.Content = content;

                // PostData is awaited inside the using block so the content is still alive while
                // it is sent. Disposing the multipart content afterwards also disposes the
                // StreamContent wrapping the caller's stream.
                return await PostData(request);
            }
        }

        /// <summary>
        /// Each pick line becomes a request holding only its PickType and ForeignID. The whole list
        /// goes in one call, and the caller receives no response.
        /// </summary>
        public async Task UnPickFreeTextItems(List<PickListItem> list)
        {
            var lstreq = list.Select(c => new UnPickFreeTextItemsRequest { PickType = c.PickType, ForeignID = c.ForeignID }).ToList();
            var request = CreatePostRequest("WABPick/UnpickFreeTextPickItems", lstreq);
            var ret = await PostData(request);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Copies a bin selection into the wire shape. Quantity is taken from
        /// StockUnitQuantitySelected. When TraceableItems is null, Serials is null too; otherwise
        /// each traceable item becomes a Serial, with missing use-by or sell-by dates sent as
        /// DateTime.MinValue and batch attributes copied into a new list when present.
        /// AnalysisCodeMappingList is null unless a mapping is passed.
        /// </summary>
        private BinSelectionRequest CreateBinSelectionRequest(BinItemSelection binItemSelection, List<AnalysisCodeMapping> AnalysisCodeMapping = null)
        {
            return new BinSelectionRequest
            {
                AllocationIDs = binItemSelection.AllocationIDs,
                AllocationID = binItemSelection.AllocationID,
                PackageID = binItemSelection.PackageID,
                BoxItemID = binItemSelection.BoxItemID,
                PackageNumber = binItemSelection.PackageNumber,
                BinItemID = binItemSelection.BinItemID,
                StockItemID = binItemSelection.StockItemID,
                ShippingContainerType = binItemSelection.ShippingContainerType,
                Quantity = binItemSelection.StockUnitQuantitySelected,
                WorksOrderLineID = binItemSelection.WorksOrderLineID,
                TargetBinItemID = binItemSelection.TargetBinItemID,
                AnalysisCodeMappingList = AnalysisCodeMapping, 
                Serials = binItemSelection.TraceableItems?.Select(c =>
                    new Serial
                    {
                        IdentificationNo = c.IdentificationNo,
                        QuantitySelected = c.StockUnitQuantitySelected,
                        TraceableBinItemID = c.TraceableBinItemID,
                        TraceableItemID = c.TraceableItemID,
                        AlternateReference = c.AlternateReference,
                        UseByDate = c.UseByDate ?? DateTime.MinValue,
                        SellByDate = c.SellByDate ?? DateTime.MinValue,
                        TraceItemBatchAttributes = c.TraceItemBatchAttributes!=null?c.TraceItemBatchAttributes.ToList() : null
                    }).ToList(),
            };
        }


        /// <summary>
        /// Sets or clears the problem flag on one bin. The reason text travels as given, and the
        /// response is awaited but not returned.
        /// </summary>
        public async Task ReportBinProblem(long binItemID, bool isProblem, string problemReason)
        {
            var req = new ReportBinProblemRequest()
            {
                BinItemID = binItemID,
                IsProblem = isProblem,
                ProblemReason = problemReason,
            };

            var request = CreatePostRequest("WABWarehouse/ReportBinProblem", req);
            await PostData(request);
        }

        /// <summary>
        /// A warehouse ID of 0 stands for the current user's warehouse.
        /// </summary>
        public async Task<BinItem> CreateBinLocation(long stockItemID, string barcode, long warehouseID, bool DespatchBin = false, BinAllocationPriority binAllocationPriority = BinAllocationPriority.BulkStorage)
        {
            var sqlResp = await CreateBinLocation(new CreateBinLocationRequest
            {
                BinName = barcode,
                StockItemID = stockItemID,
                WarehouseID = warehouseID == 0 ? AppContext.Instance.CurrentUserLogin.WarehouseID : warehouseID,
                DespatchBin = DespatchBin,
                BinAllocationPriority = binAllocationPriority
            });

            // The new bin's ID is parsed from the raw response text after trimming quotes,
            // backslashes and spaces from both ends, so a body of "\"123\"" gives 123. Text that
            // is still not a number makes long.Parse throw. The returned BinItem is built locally
            // from the arguments plus the parsed ID, with BinPriority fixed at 8.
            return new BinItem
            {
                BinItemID = long.Parse(sqlResp.Content.Trim(new char[] { '\"', '\\', ' ' })),
                Name = barcode,
                BinPriority = 8,
                StockItemID = stockItemID,
            };



        }

        /// <summary>
        /// Same as the overload above, but it always uses the current user's warehouse.
        /// </summary>
        public async Task<BinItem> CreateBinLocation(long stockItemID, string barcode, bool DespatchBin = false, BinAllocationPriority binAllocationPriority = BinAllocationPriority.BulkStorage)
        {
            var sqlResp = await CreateBinLocation(new CreateBinLocationRequest
            {
                BinName = barcode,
                StockItemID = stockItemID,
                WarehouseID = AppContext.Instance.CurrentUserLogin.WarehouseID,
                DespatchBin = DespatchBin,
                BinAllocationPriority = binAllocationPriority
            });

            return new BinItem
            {
                BinItemID = long.Parse(sqlResp.Content.Trim(new char[] { '\"', '\\', ' ' })),
                Name = barcode,
                BinPriority = 8,
                StockItemID = stockItemID,
            };



        }

        /// <summary>
        /// Shared by both public overloads: it posts the request and hands back the raw response,
        /// whose body they parse.
        /// </summary>
        private async Task<HttpResponse> CreateBinLocation(CreateBinLocationRequest createBinLocationRequest)
        {
            var request = CreatePostRequest("WABWarehouse/CreateBinLocation", createBinLocationRequest);
            return await PostData(request);
        }




        /// <summary>
        /// This will convert the individual lines as they are returned
        /// the WM.API returns the child items as list to create the parent child relationship
        /// of the items
        /// </summary>
        private List<PickItemRequest> ConvertToPickItemRequest(PickListItem oPickListItem, bool despatchAllPicked, bool IsZonePacker = false,
            PickListItem.PickTypeEnum? headerType = null, long? headerID = null, 
            bool IsPacking = false, ShippingContainer CurrentBox = null)
        {
            // Rethrows any exception unchanged, so callers see the original failure.
            try
            {
                // The "AllocateSerials" preference defaults to false when it has never been set,
                // which sends every line down the plain traceable split below.
                bool allowSerialAllocation = Preferences.Get("AllocateSerials", false);
                // Lines with children are split per child. A line without children maps straight
                // to a single request in the else branch.
                if (oPickListItem.ChildPickListItems != null && oPickListItem.ChildPickListItems.Count > 0)
                {
                    // The parent's selected quantity is handed out to the children in order, each
                    // taking at most its own QuantityRequested. For example, parent 7 with
                    // children requesting 5 and 4 gives 5 and 2. Once the remainder reaches 0,
                    // later children skip this block and keep their earlier QuantitySelected and
                    // TraceableItems.
                    var finalSelectedQty = oPickListItem.QuantitySelected;
                    // A new list holding the same traceable item objects. Quantities taken off
                    // them below therefore also change the parent's items, which stops a later
                    // child from reusing the same serial quantity.
                    var allTraceableItems = oPickListItem.TraceableItems?.Select(z => z)?.ToList();
                    foreach (var childItem in oPickListItem.ChildPickListItems)
                    {
                        if (finalSelectedQty > 0)
                        {
                            // Clears the child's old traceable items before they are rebuilt from
                            // the parent's pool, so repeated calls do not pile up serials.
                            childItem.TraceableItems?.Clear();
                            childItem.QuantitySelected = Math.Min(finalSelectedQty, childItem.QuantityRequested);
                            if (allTraceableItems != null && allTraceableItems.Count() > 0)
                            {
                                // The child may take traceable quantity up to its own selected
                                // quantity and no more.
                                decimal totalTraceableSelectedQty = childItem.QuantitySelected;
                                // The allocation-matched path is used only when the preference is
                                // on, at least one traceable item is marked for allocation, and
                                // the child has an allocation ID. In that case the child draws
                                // only from items with that same allocation ID.
                                if (allowSerialAllocation && allTraceableItems.Any(z => z.IsForAllocation) && childItem.AllocationID > 0)
                                {
                                    var traceableWithSameAllocationId = allTraceableItems.Where(z => z.AllocationID == childItem.AllocationID);
                                    foreach (var traceableItem in traceableWithSameAllocationId)
                                    {
                                        if (totalTraceableSelectedQty == 0)
                                        {
                                            break;
                                        }

                                        if (traceableItem.QuantitySelected > 0)
                                        {
                                            var cloned = traceableItem.Copy();
                                            // Each child gets a copy holding the portion it takes,
                                            // and the shared item keeps the rest. With a budget of
                                            // 3 and two items of 2 each, the child gets copies of
                                            // 2 and 1, and the second item keeps 1 for later
                                            // children.
                                            cloned.QuantitySelected = Math.Min(totalTraceableSelectedQty, traceableItem.QuantitySelected);
                                            traceableItem.QuantitySelected -= cloned.QuantitySelected;
                                            totalTraceableSelectedQty -= cloned.QuantitySelected;

                                            childItem.TraceableItems.Add(cloned);
                                        }
                                    }

                                }
                                else
                                {
                                    // Without allocation matching, traceable items are drawn in
                                    // list order regardless of their allocation.
                                    foreach (var traceableItem in allTraceableItems)
                                    {
                                        if (totalTraceableSelectedQty == 0)
                                        {
                                            break;
                                        }

                                        if (traceableItem.QuantitySelected > 0)
                                        {
                                            var cloned = traceableItem.Copy();
                                            cloned.QuantitySelected = Math.Min(totalTraceableSelectedQty, traceableItem.QuantitySelected);
                                            traceableItem.QuantitySelected -= cloned.QuantitySelected;
                                            totalTraceableSelectedQty -= cloned.QuantitySelected;

                                            childItem.TraceableItems.Add(cloned);
                                        }
                                    }
                                }
                            }
                            // Reduces the remaining parent quantity by what this child took, so
                            // the next child gets only what is left.
                            finalSelectedQty -= childItem.QuantitySelected;
                        }
                        // This runs for every child, including those skipped above. AllocationID
                        // is reset to the first entry of AllocationIDs, or 0 when the list is
                        // empty.
                        childItem.AllocationID = childItem.AllocationIDs.FirstOrDefault();

                        // When packing into a box that already exists (non-zero ID) and differs
                        // from the line's original package, each child is moved to that box,
                        // taking its ID, description and container type.
                        if (IsPacking && CurrentBox != null && CurrentBox.ShippingContainerID != 0 && CurrentBox.ShippingContainerID != oPickListItem.OriginalPackageID)
                        {
                            childItem.PackageID = CurrentBox.ShippingContainerID;
                            childItem.PackageNumber = CurrentBox.Description;
                            childItem.ShippingContainerType = CurrentBox.ShippingContainerType;
                        }
                    }

                    // Only children whose LineType is a defined enum value become requests. Bin,
                    // stock item, tote and pick-type details come from the parent; quantity,
                    // package, allocation and serials come from the child. When despatchAllPicked
                    // is true, the child's requested stock-unit quantity is sent instead of its
                    // selected one.
                    return oPickListItem.ChildPickListItems.Where(x => Enum.IsDefined(x.LineType)).Select(childItem =>
                        new PickItemRequest
                        {
                            ObbezoWABCachedPickListItemID = childItem.ObbezoWABCachedPickListItemID,
                            HeaderID = headerID,
                            HeaderType = headerType,
                            BinItemID = oPickListItem.BinItemID,
                            WarehouseID = oPickListItem.WarehouseID,
                            DestinationBinName = oPickListItem.DestinationBinName,
                            BarcodeScanned = oPickListItem.BarcodeScanned,
                            CatchWeightPartPick = oPickListItem.CatchWeightPartPick,
                            ForeignID = childItem.ForeignID,
                            Quantity = despatchAllPicked ? childItem.StockUnitQuantityRequested : childItem.StockUnitQuantitySelected,
                            StockItemID = oPickListItem.StockItemID,
                            OriginalPackageID = oPickListItem.OriginalPackageID,
                            PackageID = childItem.PackageID,
                            BoxItemID = oPickListItem.BoxItemID,
                            PackageNumber = childItem.PackageNumber,
                            ShippingContainerType = childItem.ShippingContainerType,
                            ToteID = oPickListItem.ToteID,
                            ToteNumber = oPickListItem.ToteNumber,
                            Type = oPickListItem.PickType,
                            LineType = oPickListItem.LineType,
                            IsZonePacker = IsZonePacker,
                            AllocationID = childItem.AllocationID,
                            AllocationIDs= childItem.AllocationIDs.Select(x => x).ToList(),
                            Serials = childItem.TraceableItems.Select(tracableItem => new Serial()
                            {
                                IdentificationNo = tracableItem.IdentificationNo,
                                QuantitySelected = tracableItem.StockUnitQuantitySelected,
                                AllocationID = tracableItem.AllocationID,
                                BatchIdentificationAttributeValues = tracableItem.BatchIdentificationAttributeValues,
                                storebyboxtype = tracableItem.StoreByBoxType,
                                ShippingContainerType = childItem.ShippingContainerType
                            }).ToList()
                        }).ToList();
                }
                else
                    return new List<PickItemRequest> {
                        new PickItemRequest
                    {
                        // Without children, the single line is mapped as it is: there is no
                        // quantity split, no LineType filter and no change of box. Serials are
                        // built directly from the line's own traceable items.
                        ObbezoWABCachedPickListItemID = oPickListItem.ObbezoWABCachedPickListItemID,
                        HeaderID = headerID,
                        HeaderType = headerType,
                        BinItemID = oPickListItem.BinItemID,
                        WarehouseID = oPickListItem.WarehouseID,
                        DestinationBinName = oPickListItem.DestinationBinName,
                        BarcodeScanned = oPickListItem.BarcodeScanned,
                        CatchWeightPartPick = oPickListItem.CatchWeightPartPick,
                        ForeignID = oPickListItem.ForeignID,
                        Quantity = despatchAllPicked ? oPickListItem.StockUnitQuantityRequested : oPickListItem.StockUnitQuantitySelected,
                        StockItemID = oPickListItem.StockItemID,
                        OriginalPackageID = oPickListItem.OriginalPackageID,
                        PackageID = oPickListItem.PackageID,
                        BoxItemID = oPickListItem.BoxItemID,
                        PackageNumber = oPickListItem.PackageNumber,
                        ShippingContainerType = oPickListItem.ShippingContainerType,
                        ToteID = oPickListItem.ToteID,
                        ToteNumber = oPickListItem.ToteNumber,
                        Type = oPickListItem.PickType,
                        LineType = oPickListItem.LineType,
                        IsZonePacker = IsZonePacker,
                        AllocationID = oPickListItem.AllocationID,
                        AllocationIDs= oPickListItem.AllocationIDs.Select(x => x).ToList(),
                        Serials = oPickListItem.TraceableItems.Select(tracableItem => new Serial()
                        {
                            IdentificationNo = tracableItem.IdentificationNo,
                            QuantitySelected = tracableItem.StockUnitQuantitySelected,
                            AllocationID = tracableItem.AllocationID,
                            BatchIdentificationAttributeValues = tracableItem.BatchIdentificationAttributeValues,
                            storebyboxtype = tracableItem.StoreByBoxType,
                            ShippingContainerType = oPickListItem.ShippingContainerType
                        }).ToList()
                    }};

            }
            catch
            {
                throw;
            }
        }


        #endregion

    }


}
