/*
 * Wraps the works-order, operation, wave-picking, backflush and barcode-app HTTP endpoints as
 * typed async calls. Every public method builds a request with CreateGetRequest (query dictionary)
 * or CreatePostRequest (body object). It then sends it through RequestData<T>, which yields a
 * deserialized result, or PostData, which yields the raw HttpResponse. Warehouse-scoped calls
 * first await the current login from AppContext to read its WarehouseID. Calls to the
 * WorksOrderAPI and WorksOrderLineAPI routes also pass through SetIntegratedAuthorisationAsync,
 * which rewrites the Authorization header and so must run after the request is built and before it
 * is sent.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Objects.Infrastructure;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Models.Objects.WorksOrders.Requests;
using Obbezo.WM.Models.Objects.WorksOrders.Responses;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.WorksOrders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using AppContext = Obbezo.WM.Models.Context.AppContext;

namespace Obbezo.WM.Models.Web
{
	public partial class RestService : BaseRestService, IWABDataService
	{
		/// <summary>
		/// Sends the whole request object as the POST body and reads the reply as a WOBookInResult.
		/// </summary>
		public async Task<WOBookInResult> PostBookWorksOrderFinishedItems(PostWOFinishedItemRequest oPostWOFinishedItemRequest)
		{
			// The catch { throw; } blocks here and below rethrow the same exception with its stack
			// intact, so callers see the same exceptions as if there were no try block.
			try
			{
				HttpRequestMessage oHttpRequestMessage = CreatePostRequest("WABWorksOrder/BookWorksOrderFinishedItems", oPostWOFinishedItemRequest);
				return await RequestData<WOBookInResult>(oHttpRequestMessage);
			}
			catch { throw; }
		}

		public async Task<List<Operation>> GetOperations()
		{
			try
			{
				HttpRequestMessage oHttpRequestMessage = CreateGetRequest("WABWorksOrder/GetOperations");
				return await RequestData<List<Operation>>(oHttpRequestMessage);
			}
			catch { throw; }
		}

		/// <summary>
		/// Every value goes into the form as a string, with the operation, works order and line IDs
		/// taken from op, so op must not be null; activityType is sent unchanged under the "at"
		/// key.
		/// </summary>
		public async Task<HttpResponse> PostOperationActivity(Operation op, string userName, string activityType)
		{
			try
			{
				var content = new Dictionary<string, string>()
							{
								{ "opid", op.SiOperationID.ToString() },
								{ "woid", op.SiWorksOrderID.ToString() },
								{ "wolid", op.SiWorksOrderLineID.ToString() },
								{ "user", userName },
								{ "at", activityType }
							};

				HttpRequestMessage oHttpRequestMessage = CreatePostRequest("WABWorksOrder/PostOperationActivity", content);
				return await PostData(oHttpRequestMessage);
			}
			catch { throw; }
		}

		/// <summary>
		/// The user name goes in the query string, and the reply is read as a list of operations.
		/// </summary>
		public async Task<List<Operation>> FindActiveOperation(string userName)
		{
			try
			{
				var content = new Dictionary<string, string>()
								{
									{ "userName", userName },
								};

				HttpRequestMessage oHttpRequestMessage = CreateGetRequest("WABWorksOrder/FindActiveOperation", content);
				return await RequestData<List<Operation>>(oHttpRequestMessage);
			}
			catch { throw; }
		}

		/// <summary>
		/// The line ID is converted to its decimal string form for the query, for example 1234
		/// becomes "1234".
		/// </summary>
		public async Task<List<WorksOrderCostTransaction>> OperationTransactionHistory(long worksOrderLineID)
		{
			try
			{
				var content = new Dictionary<string, string>()
							{
								{ "worksOrderLineID", worksOrderLineID.ToString() },
							};

				HttpRequestMessage oHttpRequestMessage = CreateGetRequest("WABWorksOrder/OperationTransactionHistory", content);
				return await RequestData<List<WorksOrderCostTransaction>>(oHttpRequestMessage);
			}
			catch { throw; }
		}

		public async Task<List<ObbezoWABWave>> GetObbezoWABWOWavesToPick()
		{
			try
			{
				// The warehouse comes from the current login, not from a parameter, so the login
				// must be available when this runs.
				var content = new Dictionary<string, string>()
				{
					{"WarehouseID", (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString() },
				};

				HttpRequestMessage oHttpRequestMessage = CreateGetRequest("WABWorksOrder/GetObbezoWABWOWavesToPick", content);
				return await RequestData<List<ObbezoWABWave>>(oHttpRequestMessage);
			}
			catch { throw; }
		}

		public async Task<List<PickListItem>> GetObbezoWABWOWavesToPickOrderList(long ObbezoWABWaveID, string PickNumber)
		{
			try
			{
				// PickNumber.ToString() returns the same string but throws NullReferenceException
				// when PickNumber is null, before any request is built.
				var content = new Dictionary<string, string>
				{
					{ "ObbezoWABWaveID", ObbezoWABWaveID.ToString() },
					{ "PickNumber", PickNumber.ToString() },
					{"WarehouseID", (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString() },
				};

				HttpRequestMessage oHttpRequestMessage = CreateGetRequest("WABWorksOrder/GetObbezoWABWOWavesToPickOrderList", content);
				return await RequestData<List<PickListItem>>(oHttpRequestMessage);
			}
			catch { throw; }
		}

		public async Task<List<BackFlushTraceableItem>> GetTraceableItemsFromBOM(long StockItemID, decimal QuantitySelected, string SourceBinName)
		{
			try
			{
				// QuantitySelected is formatted with decimal.ToString(), which follows the current
				// culture's decimal separator.
				var content = new Dictionary<string, string>()
				{
					{ "StockItemID", StockItemID.ToString() },
					{ "quantity", QuantitySelected.ToString() },
					{"WarehouseID", (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString() },
					{ "SourceBinName", SourceBinName}
				};

				HttpRequestMessage oHttpRequestMessage = CreateGetRequest("WABWorksOrder/GetTraceableItemsFromBOM", content);
				return await RequestData<List<BackFlushTraceableItem>>(oHttpRequestMessage);
			}
			catch { throw; }
		}

		/// <summary>
		/// Copies the builder into a BackflushRequest and fills defaults for missing values before
		/// posting. Unlike BackflushWorksOrder it tolerates a null BinItem, sends
		/// ComponentWarehouseID and leaves SiWorkOrderID unset.
		/// </summary>
		public async Task<AddStockResult> BackflushStockItem(PostAddStockRequestBuilder Request
															, List<BackFlushTraceableItem> ComponentBackFlushTraceableItems)
		{
			try
			{
				var oPostWOFinishedItemRequest = new BackflushRequest();

				oPostWOFinishedItemRequest.Quantity = Request.QuantitySelected;
				oPostWOFinishedItemRequest.StockItemID = Request.StockItemID;

				oPostWOFinishedItemRequest.FinishedGoodsWarehouseID = (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID;

				oPostWOFinishedItemRequest.TraceableItems = Request.TraceableItems.ToList();
				// An empty Reference defaults to "BF-" plus the stock item ID, for example
				// StockItemID 42 gives "BF-42"; an empty SecondReference becomes "BF " plus the
				// bin name, for example "BF A1".
				oPostWOFinishedItemRequest.Reference = string.IsNullOrEmpty(Request.Reference) ? $"BF-{Request.StockItemID}" : Request.Reference;
				oPostWOFinishedItemRequest.SecondReference = string.IsNullOrEmpty(Request.SecondReference) ? "BF " + Request.BinName : Request.SecondReference;
				// Without a BinItem the plain BinName is used and the bin item ID is sent as 0.
				oPostWOFinishedItemRequest.FinishedItemBinName = Request.BinItem == null ? Request.BinName : Request.BinItem.Name;
				oPostWOFinishedItemRequest.FinsihedItemBinItemID = Request.BinItem == null ? 0 : Request.BinItem.BinItemID;
				// With no CurrentBox the container fields fall back to 0,
				// ShippingContainerType.None and an empty number.
				oPostWOFinishedItemRequest.ShippingContainerID = Request.CurrentBox?.ShippingContainerID ?? 0;
				oPostWOFinishedItemRequest.ShippingContainerType = Request.CurrentBox?.ShippingContainerType ?? ShippingContainerType.None;
				oPostWOFinishedItemRequest.ShippingContainerNumber = Request.CurrentBox?.Number ?? "";
				// Each component becomes a one-element list that SelectMany flattens, giving one
				// request entry per component. A null component list stays null here and is not
				// turned into an empty list.
				oPostWOFinishedItemRequest.ComponentBackFlushTraceableItems = ComponentBackFlushTraceableItems?.Select(c => ConvertToBackFlushTraceableItemRequest(c)).SelectMany(d => d).ToList();
				oPostWOFinishedItemRequest.ComponentWarehouseID = Request.ComponentWarehouseID;

				HttpRequestMessage oHttpRequestMessage = CreatePostRequest("WABWorksOrder/BackflushStockItem", oPostWOFinishedItemRequest);
				return await RequestData<AddStockResult>(oHttpRequestMessage);
			}
			catch { throw; }
		}

		/// <summary>
		/// Same mapping as BackflushStockItem, but References are sent as given and ForeignID goes
		/// to SiWorkOrderID. ComponentWarehouseID is not set.
		/// </summary>
		public async Task<AddStockResult> BackflushWorksOrder(PostAddStockRequestBuilder Request
															, List<BackFlushTraceableItem> ComponentBackFlushTraceableItems)
		{
			try
			{
				var oPostWOFinishedItemRequest = new BackflushRequest();

				oPostWOFinishedItemRequest.Quantity = Request.QuantitySelected;
				oPostWOFinishedItemRequest.StockItemID = Request.StockItemID;

				oPostWOFinishedItemRequest.FinishedGoodsWarehouseID = (await AppContext.Instance.GetCurrentUserLogin()).WarehouseID;

				oPostWOFinishedItemRequest.TraceableItems = Request.TraceableItems.ToList();
				oPostWOFinishedItemRequest.Reference = Request.Reference;
				oPostWOFinishedItemRequest.SecondReference = Request.SecondReference;
				// BinItem is read directly, so a null BinItem throws NullReferenceException before
				// anything is sent.
				oPostWOFinishedItemRequest.FinishedItemBinName = Request.BinItem.Name;
				oPostWOFinishedItemRequest.FinsihedItemBinItemID = Request.BinItem.BinItemID;
				oPostWOFinishedItemRequest.SiWorkOrderID = Request.ForeignID;
				oPostWOFinishedItemRequest.ShippingContainerID = Request.CurrentBox?.ShippingContainerID ?? 0;
				oPostWOFinishedItemRequest.ShippingContainerType = Request.CurrentBox?.ShippingContainerType ?? ShippingContainerType.None;
				oPostWOFinishedItemRequest.ShippingContainerNumber = Request.CurrentBox?.Number ?? "";
				oPostWOFinishedItemRequest.ComponentBackFlushTraceableItems = ComponentBackFlushTraceableItems?.Select(c => ConvertToBackFlushTraceableItemRequest(c)).SelectMany(d => d).ToList();

				HttpRequestMessage oHttpRequestMessage = CreatePostRequest("WABWorksOrder/BackflushWorksOrder", oPostWOFinishedItemRequest);
				return await RequestData<AddStockResult>(oHttpRequestMessage);
			}
			catch { throw; }
		}


		/// <summary>
		/// Maps the builder onto a WorksOrderModel, using Reference as the works order number and
		/// the selected quantity as a string.
		/// </summary>
		public async Task<HttpResponse> AmendWorksOrderQuantity(PostWOFinishedItemRequestBuilder Request)
		{
			try
			{
				var oWorksOrderModel = new WorksOrderModel();
				oWorksOrderModel.SpecificWorksOrderNumber = Request.Reference;
				oWorksOrderModel.WOQuantity = Request.QuantitySelected.ToString();

				// Each traceable item takes its StockItemID from CurrentBinItem, so every selected
				// item needs a non-null CurrentBinItem.
				oWorksOrderModel.FinishedItemTraceableItems = Request.TraceableItems.Select(s =>
				{
					return new FinishedItemTraceableItem()
					{
						StockItemID = s.CurrentBinItem.StockItemID,
						TraceableItemID = s.TraceableItemID,
						Quantity = s.QuantitySelected,
						IdentificationNo = s.IdentificationNo,
					};
				})
				.ToList();

				HttpRequestMessage oHttpRequestMessage = CreatePostRequest("WorksOrderAPI/AmendWorksOrder", oWorksOrderModel);
				// The header swap has to follow request creation, because it edits that request's
				// headers, and come before PostData sends it.
				await SetIntegratedAuthorisationAsync(oHttpRequestMessage);

				return await PostData(oHttpRequestMessage);
			}
			catch { throw; }
		}

		public async Task<HttpResponse> AddIssuedStockToWorksOrder(AddUpdateWorksOrderLineModel Request)
		{
			try
			{
				// The model is posted unchanged as the body.
				HttpRequestMessage oHttpRequestMessage = CreatePostRequest("WorksOrderLineAPI/AddOrUpdateComponentWorksOrderLine", Request);
				await SetIntegratedAuthorisationAsync(oHttpRequestMessage);
				return await PostData(oHttpRequestMessage);
			}
			catch { throw; }
		}

		public async Task<IEnumerable<WorksOrderLineChangeReason>> GetWorksOrderLineChangeReasons()
		{
			try
			{
				// The reply is read as a List and returned through the IEnumerable return type.
				HttpRequestMessage oHttpRequestMessage = CreateGetRequest("WorksOrderLineAPI/GetWorksOrderLineChangeReasons");
				await SetIntegratedAuthorisationAsync(oHttpRequestMessage);
				return await RequestData<List<WorksOrderLineChangeReason>>(oHttpRequestMessage);
			}
			catch { throw; }
		}

		/// <summary>
		/// Replaces any Authorization header with a token built by GetAuthToken from the login's
		/// IntegratedUserNameEncrypted and an empty string.
		/// </summary>
		private async Task SetIntegratedAuthorisationAsync(HttpRequestMessage oHttpRequestMessage)
		{
			try
			{
				var oUserLogin = await AppContext.Instance.GetCurrentUserLogin();
				// Authorization takes a single value, so the old value is removed first to leave
				// only the new token on the request.
				if (oHttpRequestMessage.Headers.Contains("Authorization"))
				{
					oHttpRequestMessage.Headers.Remove("Authorization");
				}
				oHttpRequestMessage.Headers.Add("Authorization", GetAuthToken(oUserLogin.IntegratedUserNameEncrypted, ""));
			}
			catch { throw; }
		}

		/// <summary>
		/// Wraps one backflush item in a one-element list of request DTOs, the shape the SelectMany
		/// in the backflush methods expects.
		/// </summary>
		private List<BackFlushTraceableItemRequest> ConvertToBackFlushTraceableItemRequest(BackFlushTraceableItem oPickListItem)
		{
			try
			{
				return new List<BackFlushTraceableItemRequest>
				{
					new BackFlushTraceableItemRequest
					{
						// Quantities come from the stock-unit fields, both
						// StockUnitQuantitySelected for the line and for each serial. PickType is
						// carried across as Type.
						BackFlushLineType = oPickListItem.BackFlushLineType,
						BinItemID = oPickListItem.BinItemID,
						WarehouseID = oPickListItem.WarehouseID,
						DestinationBinName = oPickListItem.DestinationBinName,
						BarcodeScanned = oPickListItem.BarcodeScanned,
						CatchWeightPartPick = oPickListItem.CatchWeightPartPick,
						ForeignID = oPickListItem.ForeignID,
						Quantity = oPickListItem.StockUnitQuantitySelected,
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
						Serials = oPickListItem.TraceableItems.Select(d =>
										new Serial
										{
											IdentificationNo = d.IdentificationNo,
											QuantitySelected = d.StockUnitQuantitySelected,
											TraceableBinItemID = d.TraceableBinItemID,
											TraceableItemID = d.TraceableItemID
										}).ToList()
					}
				};
			}
			catch { throw; }
		}

		/// <summary>
		/// Tells the base service that these calls belong to the Barcoding application.
		/// </summary>
		public override Applications AppID => Applications.Barcoding;

		public async Task<List<Barcode>> GetBarcodes()
		{
			HttpRequestMessage oHttpRequestMessage = CreateGetRequest("WAB/GetBarcodes");
			return await RequestData<List<Barcode>>(oHttpRequestMessage);
		}
		
		/// <summary>
		/// The scanned barcode is sent as the single "Barcode" query value, and matches come back
		/// as a list.
		/// </summary>
		public async Task<List<Barcode>> GetStockBarcode(string barcode)
		{
			var content = new Dictionary<string, string>
			{
				{ "Barcode", barcode }
			};
			
			HttpRequestMessage oHttpRequestMessage = CreateGetRequest("WAB/GetStockBarcode", content);
			return await RequestData<List<Barcode>>(oHttpRequestMessage);
		}

		public async Task<List<LabelDefinition>> GetLabelDefinitions()
		{
			HttpRequestMessage oHttpRequestMessage = CreateGetRequest("WAB/GetLabelDefinitions");
			return await RequestData<List<LabelDefinition>>(oHttpRequestMessage);
		}

		public async Task<IEnumerable<Setting>> GetSettings()
		{
			HttpRequestMessage oHttpRequestMessage = CreateGetRequest("WAB/GetSettings");
			return await RequestData<List<Setting>>(oHttpRequestMessage);
		}

		/// <summary>
		/// Gives the base class the credential through an awaited AppContext lookup.
		/// </summary>
		protected override async Task<IObbezoWebCredential> GetCurrentUserLogin()
		{
			return await AppContext.Instance.GetCurrentUserLogin();
		}

		/// <summary>
		/// Synchronous path for the base class: reads the CurrentUserLogin property without
		/// awaiting, so it returns whatever login AppContext already holds.
		/// </summary>
		protected override IObbezoWebCredential GetCurrentUserLoginSync()
		{
			return AppContext.Instance.CurrentUserLogin;
		}

        public async Task<List<String>> GetPrinterList()
        {
			HttpRequestMessage oHttpRequestMessage = CreateGetRequest("WAB/GetPrinterList");
			return await RequestData<List<String>>(oHttpRequestMessage);
		}

        /// <summary>
        /// The DefaultPrinters object is posted as the body, and the raw HttpResponse is returned.
        /// </summary>
        public async Task<HttpResponse> UpdateUserDefaultPrinters(DefaultPrinters DefaultPrinters)
        {
			HttpRequestMessage oHttpRequestMessage = CreatePostRequest("WAB/UpdateUserDefaultPrinters", DefaultPrinters);
			return await PostData(oHttpRequestMessage);
		}

        public async Task<HttpResponse> ClearUserLock()
        {
			// Posts with no body; only the route is sent.
			HttpRequestMessage oHttpRequestMessage = CreatePostRequest($"WAB/ClearUserLock");
			return await PostData(oHttpRequestMessage);
		}

        /// <summary>
        /// Converts a "SerialSelection" error into a SerialSelectionExceptionShared by
        /// deserializing the full response content into its Details. Any other error type returns
        /// null.
        /// </summary>
        protected override System.Exception OnExceptionResponse(ResponseError ex, string content)
        {
			if (ex.Type == "SerialSelection")
			{
				return new SerialSelectionExceptionShared
				{
					Details = JsonConvert.DeserializeObject<SerialSelectionExceptionDetails>(content)
				};
			}
			return null;
		}
    }
}
