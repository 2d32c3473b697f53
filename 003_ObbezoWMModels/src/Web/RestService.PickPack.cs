/*
 * Client-side calls for picking, packing, adding stock, write-offs, replenishment, shipping boxes
 * and stocktakes, each sent to a web API. Every method builds a request with CreateGetRequest or
 * CreatePostRequest, using either a body object or a dictionary of query parameters. It then
 * awaits RequestData for a typed result or PostData for a raw HttpResponse. Pick and pack calls
 * first turn a PickListItem into PickItemRequest objects, and works-order wave picks share the
 * parent line's selected quantity out across its child lines. After a pick or pack reply, the
 * line's requested quantity is reduced and its selection cleared on the main thread. Some methods
 * change the objects they are given before sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using System.Threading.Tasks;

using Obbezo.WM.Models.Interfaces;
using AppContext = Obbezo.WM.Models.Context.AppContext;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.WriteOff.Requests;

namespace Obbezo.WM.Models.Web
{
    public partial class RestService : BaseRestService, IWABDataService
    {
        /// <summary>
        /// Builds the pick requests for one line. If the line has child lines, its selected
        /// quantity is shared out over the children in list order, and each child is filled up to
        /// its own requested quantity. One request is then made per child that ended with a
        /// quantity, or per child when despatchAllPicked is set. Bin, warehouse, tote, barcode and
        /// allocation fields come from the parent line; package and box come from the child when it
        /// has them. A line without children gives a single request that mirrors it. The catch
        /// rethrows the exception unchanged.
        /// </summary>
        private List<PickItemRequest> ConvertToWorksOrderPickItemRequest(PickListItem oPickListItem, bool despatchAllPicked, bool IsZonePacker, PickListItem.PickTypeEnum? headerType = null, long? headerID = null)
        {
            try
            {
                if (oPickListItem.ChildPickListItems != null && oPickListItem.ChildPickListItems.Count > 0)
                {
                    // Running balance still to hand out. For example, a parent selected 10 with
                    // children requesting 4 and 8 gives the first child 4, leaving 6 for the
                    // second.
                    decimal oChildQuantitySelected = oPickListItem.QuantitySelected;

                    // Pool of the parent's traceable lines that still hold a selected quantity.
                    // The decrements below are made on the objects Copy() returns, not on the
                    // entries in the parent's list.
                    var oChildPickListTraceableItems = oPickListItem.TraceableItems?.Where(w => w.QuantitySelected > 0)
                                                                                    ?.Select(c => c.Copy())
                                                                                    .ToList();
                    // Children are served in list order, so earlier children are filled first and
                    // later ones may get less or nothing.
                    foreach (PickListItem childPickListItem in oPickListItem.ChildPickListItems)
                    {
                        //If there's stock left over then put it into pick quantity;
                        if (oChildQuantitySelected > 0)
                        {
                            //Pick all picked
                            if (childPickListItem.TraceableItems != null && childPickListItem.TraceableItems.Count > 0)
                            {
                                // Each of the child's traceable lines draws from the pool entry
                                // with the same TraceableBinItemID. A child traceable with no
                                // matching pool entry keeps whatever QuantitySelected it already
                                // had.
                                foreach (TraceableItem thisTraceableItem in childPickListItem.TraceableItems)
                                {
                                    // Only the first pool entry with a matching bin item and stock
                                    // left is used.
                                    var oChildPickListTraceableItem = oChildPickListTraceableItems.Where(w => w.TraceableBinItemID == thisTraceableItem.TraceableBinItemID
                                                                                                         && w.QuantitySelected > 0).FirstOrDefault();

                                    if (oChildPickListTraceableItem != null)
                                    {
                                        //Only pick up to the quantity requested for each line
                                        thisTraceableItem.QuantitySelected = Math.Min(Math.Min(oChildQuantitySelected,
                                                                                      childPickListItem.QuantityRequested),
                                                                                      oChildPickListTraceableItem.QuantitySelected);

                                        // Adds rather than assigns, so a child with several
                                        // traceable lines totals all of them. For example, balance
                                        // 5, child requested 3 and pool entry 2 gives min(5, 3, 2)
                                        // = 2. The child's total rises by 2, the pool entry drops
                                        // to 0 and the balance falls to 3.
                                        childPickListItem.QuantitySelected += thisTraceableItem.QuantitySelected;
                                        oChildPickListTraceableItem.QuantitySelected -= thisTraceableItem.QuantitySelected;
                                        // The cap also includes what is left on the matched parent
                                        // traceable line, so neither it nor the balance goes below
                                        // zero here.
                                        oChildQuantitySelected -= thisTraceableItem.QuantitySelected;
                                    }
                                }
                            }
                            else
                            {
                                //Only pick up to the quantity remaining for each line
                                childPickListItem.QuantitySelected = Math.Min(oChildQuantitySelected,
                                                                              childPickListItem.QuantityRequested);
                                // For the non-traceable child the selected quantity is assigned,
                                // replacing any earlier value. With a balance of 6 and 8
                                // requested, the child gets 6 and the balance becomes 0.
                                oChildQuantitySelected -= childPickListItem.QuantitySelected;
                            }

                            //If we've gone below zero then stop now
                            if (oChildQuantitySelected <= 0)
                            {
                                // Children after this point are not touched, so their existing
                                // QuantitySelected decides whether they pass the filter below.
                                break;
                            }
                        }
                    }

                    // With despatchAllPicked every child is sent and Quantity is its requested
                    // stock-unit amount. Otherwise only children holding a selected quantity are
                    // sent, each with its selected stock-unit amount. ShippingContainerType
                    // follows the child only when the child has a PackageNumber, so number and
                    // type come from the same line.
                    return oPickListItem.ChildPickListItems.Where(w => w.QuantitySelected > 0 || despatchAllPicked).Select(c => new PickItemRequest
                    {
                        ObbezoWABCachedPickListItemID = c.ObbezoWABCachedPickListItemID,

                        //Pick Header (if ad hoc move or similar)
                        HeaderID = headerID,
                        HeaderType = headerType,

                        BinItemID = oPickListItem.BinItemID,
                        WarehouseID = oPickListItem.WarehouseID,
                        DestinationBinName = oPickListItem.DestinationBinName,
                        BarcodeScanned = oPickListItem.BarcodeScanned,
                        CatchWeightPartPick = oPickListItem.CatchWeightPartPick,
                        ForeignID = c.ForeignID,
                        Quantity = despatchAllPicked ? c.StockUnitQuantityRequested : c.StockUnitQuantitySelected,
                        StockItemID = c.StockItemID,
                        OriginalPackageID = oPickListItem.OriginalPackageID,
                        PackageID = c.PackageID > 0 ? c.PackageID : oPickListItem.PackageID,
                        BoxItemID = c.BoxItemID > 0 ? c.BoxItemID : oPickListItem.BoxItemID,
                        PackageNumber = !string.IsNullOrEmpty(c.PackageNumber) ? c.PackageNumber : oPickListItem.PackageNumber,
                        ShippingContainerType = !string.IsNullOrEmpty(c.PackageNumber) ? c.ShippingContainerType : oPickListItem.ShippingContainerType,
                        ToteID = oPickListItem.ToteID,
                        ToteNumber = oPickListItem.ToteNumber,
                        Type =  c.PickType,
                        LineType = c.LineType,
                        IsZonePacker = IsZonePacker,
                        AllocationID = oPickListItem.AllocationID,
                        AllocationIDs = oPickListItem.AllocationIDs.ToList(),
                        Serials = c.TraceableItems.Select(d => new Serial
                        {
                            IdentificationNo = d.IdentificationNo,
                            QuantitySelected = d.StockUnitQuantitySelected,
                            TraceableBinItemID = d.TraceableBinItemID,
                            TraceableItemID = d.TraceableItemID
                        }).ToList()
                    }).ToList();
                }
                else
                {
                    // A line with no child lines is sent as a single request, using the same
                    // despatchAllPicked choice between requested and selected stock-unit
                    // quantities. Its serials carry the stock-unit selected quantity of every
                    // traceable line.
                    return new List<PickItemRequest>
                            {
                                 new PickItemRequest
                                {
                                    ObbezoWABCachedPickListItemID = oPickListItem.ObbezoWABCachedPickListItemID,

                                    //Pick Header (if ad hoc move or similar)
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
                                    AllocationIDs = oPickListItem.AllocationIDs.ToList(),
                                    Serials = oPickListItem.TraceableItems.Select(d => new Serial
                                    {
                                        IdentificationNo = d.IdentificationNo,
                                        QuantitySelected = d.StockUnitQuantitySelected,
                                        TraceableBinItemID = d.TraceableBinItemID,
                                        TraceableItemID = d.TraceableItemID
                                    }).ToList()
                                }
                            };
                }
            }
            catch { throw; }
        }
        /// <summary>
        /// Sends the barcode and item ID as query parameters with no body, and the HttpResponse
        /// from PostData is discarded.
        /// </summary>
        public async Task CreateStockBarcode(string barcode, long ItemID)
        {
            HttpRequestMessage httpMessage = CreatePostRequest("WABPick/CreateStockBarcode", null, new Dictionary<string, string>()
            {
                { "barcode", barcode },
                { "ItemID", ItemID.ToString() }
            });

            await PostData(httpMessage);
            return;
        }
        /// <summary>
        /// Packs one line into the given box. The conversion receives the header, the van-packer
        /// flag and CurrentBox, and the resulting requests go to the PackItem endpoint. Once the
        /// reply arrives, the line is updated in the same way as after a pick.
        /// </summary>
        public async Task<PickItemResult> WABPick_PackItem(PickListItem oPickListItem, PickListItem.PickTypeEnum headerType, long headerID, bool IsVanPacker, Objects.Stock.ShippingContainer CurrentBox)
        {
            var picksDTO = ConvertToPickItemRequest(oPickListItem, false, IsVanPacker, headerType, headerID, true, CurrentBox);
            HttpRequestMessage httpMessage = CreatePostRequest("WABPick/PackItem", picksDTO);
            PickItemResult oResult = await base.RequestData<PickItemResult>(httpMessage);

            //Update the Line
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The update is queued only after the awaited request returns, so a failed request
                // leaves the line unchanged. For every header type except SOPMoveTo, the selected
                // amount is subtracted from the requested amount. This is read before
                // ClearSelected runs in the same queued action. For example, requested 10 and
                // selected 4 leaves 6. The method does not wait for this queued action.
                if (headerType != PickListItem.PickTypeEnum.SOPMoveTo)
                {
                    oPickListItem.StockUnitQuantityRequested -= oPickListItem.StockUnitQuantitySelected;
                }

                //Clear Zone Select
                oPickListItem.ClearSelected();
            });

            // IsTraceable is copied from the line on the calling thread, not inside the queued
            // action.
            oResult.IsTraceable = oPickListItem.IsTraceable;

            return oResult;
        }
        /// <summary>
        /// Packs several lines in one request to the same PackItem endpoint. Unlike
        /// WABPick_PackItem, it leaves the given lines unchanged after the reply.
        /// </summary>
        public async Task<PickItemResult> PostPackListItems(List<PickListItem> oPackItems, PickListItem.PickTypeEnum headerType, long headerID)
        {
            List<PickItemRequest> picksDTO = new List<PickItemRequest>();

            foreach (PickListItem oPickListItem in oPackItems)
            {
                // Only the first request produced for each line is kept, and its quantity,
                // destination and serials are replaced below.
                PickItemRequest oPickItemRequest = ConvertToPickItemRequest(oPickListItem, false, false, headerType, headerID, true).First();
                // Overrides the selected quantity with the requested one, in stock units like
                // every other request.
                oPickItemRequest.Quantity = oPickListItem.StockUnitQuantityRequested;
                // The destination bin is the line's bin name with "Picked" replaced by "Packed".
                // For example, "Picked:Replen" becomes "Packed:Replen".
                oPickItemRequest.DestinationBinName = oPickListItem.BinName.Replace("Picked", "Packed");
                // Serials are rebuilt from every traceable line on the item, including any with no
                // selected quantity.
                oPickItemRequest.Serials = oPickListItem.TraceableItems.Select(d => new Serial
                {
                    IdentificationNo = d.IdentificationNo,
                    QuantitySelected = d.StockUnitQuantitySelected,
                    TraceableBinItemID = d.TraceableBinItemID,
                    TraceableItemID = d.TraceableItemID
                }).ToList();

                picksDTO.Add(oPickItemRequest);
            }
            // All lines are posted together, so the result returned covers the whole list.
            HttpRequestMessage httpMessage = CreatePostRequest("WABPick/PackItem", picksDTO);
            return await base.RequestData<PickItemResult>(httpMessage);
        }
        /// <summary>
        /// The PickListItem objects themselves are posted as the request body, with no conversion.
        /// </summary>
        public async Task<HttpResponse> UnPackFreeTextItems(List<PickListItem> oPickListItems)
        {
            HttpRequestMessage httpMessage = CreatePostRequest("WABPick/UnPackFreeTextItems", oPickListItems);
            return await PostData(httpMessage);
        }
        /// <summary>
        /// Picks one line and then updates it locally in the same way as WABPick_PackItem.
        /// </summary>
        public async Task<PickItemResult> WABPick_PickItem(PickListItem oPickListItem, PickListItem.PickTypeEnum headerType, long headerID)
        {
            List<PickItemRequest> oPickItems = null;

            // A works-order wave line is split across its child lines by
            // ConvertToWorksOrderPickItemRequest. Each of the resulting requests is sent with
            // header type WorksOrder rather than WorksOrderWave.
            if (headerType == PickListItem.PickTypeEnum.WorksOrderWave)
            {
                oPickItems = ConvertToWorksOrderPickItemRequest(oPickListItem, false, false, PickListItem.PickTypeEnum.WorksOrder, headerID);
            }
            else
            {
                oPickItems = ConvertToPickItemRequest(oPickListItem, false, false, headerType, headerID);
            }

            HttpRequestMessage httpMessage = CreatePostRequest("WABPick/PickItem", oPickItems);

            PickItemResult oResult = await base.RequestData<PickItemResult>(httpMessage);

            // Runs after a successful reply. Except for SOPMoveTo, the requested stock-unit
            // quantity is reduced by the selected amount before the selection is cleared.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (headerType != PickListItem.PickTypeEnum.SOPMoveTo)
                {
                    oPickListItem.StockUnitQuantityRequested -= oPickListItem.StockUnitQuantitySelected;
                }

                //Clear Zone Select
                oPickListItem.ClearSelected();
            });

            oResult.IsTraceable = oPickListItem.IsTraceable;
            return oResult;
        }
        /// <summary>
        /// The pick number is sent as a query parameter and the raw response is returned.
        /// </summary>
        public async Task<HttpResponse> ReleaseGroupPickingLock(string PickNumber)
        {
            HttpRequestMessage httpMessage = CreatePostRequest("WABSOP/ReleaseGroupPickingLock", null,
                                                                 new Dictionary<string, string>()
                                                                 {
                                                                {"PickNumber", PickNumber}
                                                                 });
            return await PostData(httpMessage);
        }
        /// <summary>
        /// The wave ID is sent as a query parameter and the raw response is returned.
        /// </summary>
        public async Task<HttpResponse> CompleteWave(long ObbezoWABWaveID)
        {
            HttpRequestMessage httpMessage = CreatePostRequest("WABPick/CompleteWave", null,
                                                                 new Dictionary<string, string>()
                                                                 {
                                                                {"ObbezoWABWaveID", ObbezoWABWaveID.ToString()}
                                                                 });
            return await PostData(httpMessage);
        }
        /// <summary>
        /// All label requests go in one body.
        /// </summary>
        public async Task<HttpResponse> PrintLabels(List<PrintLabelRequest> printLabelRequests)
        {
            HttpRequestMessage httpMessage = CreatePostRequest("WABLabel/PrintLabels", printLabelRequests);
            return await PostData(httpMessage);
        }
        /// <summary>
        /// Returns the raw response, so the caller must read the validation outcome from it.
        /// </summary>
        public async Task<HttpResponse> ValidateSerial(SerialValidationRequest args)
        {
            HttpRequestMessage httpMessage = CreatePostRequest("WABStockItem/ValidateSerial", args);

            return await PostData(httpMessage);
        }
        /// <summary>
        /// Sends several serials in one body and returns the raw response.
        /// </summary>
        public async Task<HttpResponse> ValidateSerials(MultipleSerialsValidationRequest args)
        {
            HttpRequestMessage httpMessage = CreatePostRequest("WABStockItem/ValidateSerials", args);

            return await PostData(httpMessage);
        }
        /// <summary>
        /// Projects the builder's full traceable items into TraceableItemBasics before the request
        /// is built. TraceableItems is then emptied, so the given builder is changed. Calling this
        /// again with the same builder would set TraceableItemBasics to an empty list.
        /// </summary>
        public async Task<AddStockResult> PostAddStock(PostAddStockRequestBuilder Request)
        {
            if (Request.TraceableItems != null)
            {
                Request.TraceableItemBasics = Request.TraceableItems.Select(s => new TraceableItemBasic
                {
                    TraceableBinItemID = s.TraceableBinItemID,
                    QuantitySelected = s.QuantitySelected,
                    IdentificationNo = s.IdentificationNo,
                    TraceableItemID = s.TraceableItemID,
                    TraceItemBatchAttributes = s.TraceItemBatchAttributes,
                    UseByDate = s.UseByDate,
                    SellByDate = s.SellByDate,
                    AlternateReference = s.AlternateReference
                }).ToList();

                Request.TraceableItems.Clear();
            }

            PostAddStockRequest oRequest = Request.CreateRequest();
            // The warehouse is set after CreateRequest, so the current user's login warehouse
            // replaces any warehouse the builder supplied.
            oRequest.WarehouseID = AppContext.Instance.CurrentUserLogin.WarehouseID;

            HttpRequestMessage httpMessage = CreatePostRequest("WABStockItem/PostAddStock", oRequest);

            return await base.RequestData<AddStockResult>(httpMessage);
        }
        /// <summary>
        /// Writes the login warehouse back onto the given WriteOff before copying it. Only the date
        /// part of WriteOffDate is sent. Serials stay null when TraceableItems is null, and they
        /// use QuantitySelected rather than a stock-unit quantity.
        /// </summary>
        public async Task<HttpResponse> PostStockWriteOff(WriteOff WriteOff)
        {
            WriteOff.WarehouseID = AppContext.Instance.CurrentUserLogin.WarehouseID;

            PostWriteOffRequest oRequest = new PostWriteOffRequest()
            {
                BinItemID = WriteOff.BinItemID,
                WriteOffDate = WriteOff.WriteOffDate.Date,
                WriteOffCategoryID = WriteOff.WriteOffCategoryID,
                QuantitySelected = WriteOff.QuantitySelected,
                Reference = WriteOff.Reference,
                SecondReference = WriteOff.SecondReference,
                StockItemID = WriteOff.StockItemID,
                WarehouseID = WriteOff.WarehouseID,
                ObbezoWABBoxItemID = WriteOff.BoxItemID,
                Serials = WriteOff.TraceableItems?.Select(d => new Serial
                {
                    IdentificationNo = d.IdentificationNo,
                    QuantitySelected = d.QuantitySelected,
                    TraceableBinItemID = d.TraceableBinItemID,
                    TraceableItemID = d.TraceableItemID
                }).ToList()
            };
            HttpRequestMessage httpMessage = CreatePostRequest("WABWriteOffCategory/PostWriteOff", oRequest);

            return await PostData(httpMessage);
        }
        /// <summary>
        /// Both IDs are sent as query parameters.
        /// </summary>
        public async Task<List<POP.POPOnOrder>> GetPOPOnOrder(long StockItemID, long WarehouseID)
        {
            HttpRequestMessage httpMessage = CreateGetRequest("WABPOP/GetPOPOnOrder", new Dictionary<string, string>()
            {
                { "StockItemID", StockItemID.ToString() },
                { "WarehouseID", WarehouseID.ToString() }
            });

            return await RequestData<List<POP.POPOnOrder>>(httpMessage);
        }
        /// <summary>
        /// The three values are sent as query parameters, and the bin name is passed exactly as
        /// given.
        /// </summary>
        public async Task<HttpResponse> SetBinItem(long BinItemID, string BinNameIfSetForAllStockItems, long AllocationPriority)
        {
            HttpRequestMessage httpMessage = CreatePostRequest("WABStockItem/SetBinItem", null, new Dictionary<string, string>(){
                { "BinItemID", BinItemID.ToString() },
                { "BinNameIfSetForAllStockItems", BinNameIfSetForAllStockItems},
                { "AllocationPriority", AllocationPriority.ToString() }
            });

            return await PostData(httpMessage);
        }
        /// <summary>
        /// The query key is lower camel case, unlike the parameter name.
        /// </summary>
        public async Task<List<ObbezoWABReplenish>> GetObbezoWABReplenishs(long WarehouseID)
        {
            HttpRequestMessage httpMessage = CreateGetRequest("WABStockItem/GetObbezoWABReplenishs", new Dictionary<string, string>()
            {
                { "warehouseID", WarehouseID.ToString() }
            });

            return await RequestData<List<ObbezoWABReplenish>>(httpMessage);
        }
        /// <summary>
        /// Returns the bin selections for one replenishment's pick step. These are what
        /// PostReplenishmentPicked takes.
        /// </summary>
        public async Task<List<BinItemSelection>> GetObbezoWABReplenishToPick(long ObbezoWABReplenishID)
        {
            HttpRequestMessage httpMessage = CreateGetRequest("WABStockItem/GetObbezoWABReplenishToPick", new Dictionary<string, string>()
            {
                { "obbezoWABReplenishID", ObbezoWABReplenishID.ToString() }
            });

            return await RequestData<List<BinItemSelection>>(httpMessage);
        }
        public async Task<HttpResponse> PostReplenishmentPicked(BinItemSelection oBinItemSelection)
        {
            // Moves the picked stock out of its source bin into the fixed bin "Picked:Replen" as a
            // free-stock transfer with reason Replenishment. The source bin comes from
            // CreateBinSelectionRequest with a null second argument.
            Models.Stock.Requests.PostTransferStockRequest oRequest
            = new Models.Stock.Requests.PostTransferStockRequest()
            {
                FromBin = CreateBinSelectionRequest(oBinItemSelection, null),
                ToBin = "Picked:Replen",
                Type = Models.Stock.Requests.PostTransferStockRequest.StockTransferType.FreeStock,
                TransferItemID = oBinItemSelection.ObbezoWABTransferItemID,
                ReasonForTransfer = Models.Classes.Enums.StockListReason.Replenishment
            };

            HttpRequestMessage httpMessage = CreatePostRequest("WABStockItem/PostReplenishmentPicked", oRequest);

            return await PostData(httpMessage);
        }
        /// <summary>
        /// Returns the bin selections for one replenishment's put-away step. These are what
        /// PostReplenishmentPutAway takes.
        /// </summary>
        public async Task<List<BinItemSelection>> GetObbezoWABReplenishToPutAway(long ObbezoWABReplenishID)
        {
            HttpRequestMessage httpMessage = CreateGetRequest("WABStockItem/GetObbezoWABReplenishToPutAway", new Dictionary<string, string>()
            {
                { "obbezoWABReplenishID", ObbezoWABReplenishID.ToString() }
            });

            return await RequestData<List<BinItemSelection>>(httpMessage);
        }
        public async Task<HttpResponse> PostReplenishmentPutAway(BinItemSelection oBinItemSelection)
        {
            // Same transfer shape as PostReplenishmentPicked, but the destination is the
            // selection's TargetBinName instead of the fixed picked bin.
            Models.Stock.Requests.PostTransferStockRequest oRequest
            = new Models.Stock.Requests.PostTransferStockRequest()
            {
                FromBin = CreateBinSelectionRequest(oBinItemSelection, null),
                ToBin = oBinItemSelection.TargetBinName,
                Type = Models.Stock.Requests.PostTransferStockRequest.StockTransferType.FreeStock,
                TransferItemID = oBinItemSelection.ObbezoWABTransferItemID,
                ReasonForTransfer = Models.Classes.Enums.StockListReason.Replenishment
            };

            HttpRequestMessage httpMessage = CreatePostRequest("WABStockItem/PostReplenishmentPutAway", oRequest);

            return await PostData(httpMessage);
        }
        /// <summary>
        /// Fetches the shipping containers for an order that are not yet despatched.
        /// </summary>
        public async Task<List<Objects.Stock.ShippingContainer>> GetBoxesNotDespatched(long SOPOrderReturnID)
        {
            HttpRequestMessage httpMessage = CreateGetRequest("WABStockItem/GetBoxesNotDespatched", new Dictionary<string, string>()
            {
                { "sopOrderReturnID", SOPOrderReturnID.ToString() }
            });

            return await RequestData<List<Objects.Stock.ShippingContainer>>(httpMessage);
        }
        /// <summary>
        /// Clears all boxes for an order, keyed by the order ID.
        /// </summary>
        public async Task<HttpResponse> ClearBoxes(long SOPOrderReturnID)
        {
            HttpRequestMessage httpMessage = CreatePostRequest("WABStockItem/ClearBoxes", null, new Dictionary<string, string>()
            {
                { "sopOrderReturnID", SOPOrderReturnID.ToString() }
            });

            return await PostData(httpMessage);
        }
        /// <summary>
        /// Clears one box, keyed by its own ID.
        /// </summary>
        public async Task<HttpResponse> ClearBox(long ObbezoWABBoxID)
        {
            HttpRequestMessage httpMessage = CreatePostRequest("WABStockItem/ClearBox", null, new Dictionary<string, string>()
            {
                { "ObbezoWABBoxID", ObbezoWABBoxID.ToString() }
            });

            return await PostData(httpMessage);
        }
        /// <summary>
        /// Fetches the active stocktakes for the given warehouse.
        /// </summary>
        public async Task<List<Models.Stock.Stocktake>> GetActiveStocktakes(long warehouseID)
        {
            HttpRequestMessage httpMessage = CreateGetRequest("WABStocktake/GetActiveStocktakes", new Dictionary<string, string>()
            {
                { "WarehouseID", warehouseID.ToString() }
            });

            return await RequestData<List<Models.Stock.Stocktake>>(httpMessage);
        }
        /// <summary>
        /// Fetches the bins belonging to one stocktake.
        /// </summary>
        public async Task<List<Models.Stock.StocktakeBin>> GetStocktakeBins(long stocktakeID)
        {
            HttpRequestMessage httpMessage = CreateGetRequest("WABStocktake/GetStocktakeBins", new Dictionary<string, string>()
            {
                { "StocktakeID", stocktakeID.ToString() }
            });

            return await RequestData<List<Models.Stock.StocktakeBin>>(httpMessage);
        }
        /// <summary>
        /// Items are requested by the bin's stocktake ID together with its name, not by a bin ID.
        /// </summary>
        public async Task<List<Models.Stock.StocktakeCountItem>> GetStocktakeItems(Models.Stock.StocktakeBin stocktakeBin)
        {
            HttpRequestMessage httpMessage = CreateGetRequest("WABStocktake/GetStocktakeItems", new Dictionary<string, string>()
            {
                { "StocktakeID", stocktakeBin.StocktakeID.ToString() },
                { "BinName", stocktakeBin.Name }
            });

            return await RequestData<List<Models.Stock.StocktakeCountItem>>(httpMessage);
        }
    }
}
