/*
 * Wraps the web server's login, warehouse, NC, purchase order receipt and purchase return calls
 * for the app, each method building an HTTP request through the inherited CreateRequest,
 * CreateGetRequest or CreatePostRequest helpers and then sending it through RequestData, PostData
 * or the shared client directly. TryLogin is the entry point: it compares the app's own assembly
 * version and release channel against the version the server reports, records the server version
 * in Preferences under "ServerAPIVersion", and can hold its result until the user answers a
 * dialog. QueryLogin and GetPreAllocationsForPOLine read the "SoftAPIVersionNumber" preference to
 * choose which query parameters to send. The order line lookups take the warehouse from the
 * current user login in AppContext, so they expect a logged-in user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes.Messaging;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Distribution;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Objects.POP.Requests;
using Obbezo.WM.Models.POP;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.TCM;
using Obbezo.WM.Models.Web;
using Xamarin.Essentials;
using SQLite;
using ModelsWeb = Obbezo.WM.Models.Web;


namespace Obbezo.WM.Models.Web;

public partial class RestService : BaseRestService, Interfaces.IWABDataService
{
    /// <summary>
    /// Client API number parsed from this assembly's informational version during TryLogin; it
    /// stays null until a successful login response reaches the parsing step, and it is the value
    /// compared against the server's APIVersionNumber.
    /// </summary>
    private int? ClientAPIVersion;

    /// <summary>
    /// Sends a request to login to the web server
    /// </summary>
    public async Task<System.Tuple<bool, string, string>> TryLogin(UserLogin UserLogin, string DeviceID, bool IsOverrideAlreadyLoggedIn)
    {
        try
        {
            // The result is delivered through a TaskCompletionSource because in the mismatch
            // branches it is only set inside the question's OnCompleted callback, so the awaited
            // task at the end completes when the user answers the dialog, not when the HTTP call
            // returns.
            var tcs = new TaskCompletionSource<System.Tuple<bool, string, string>>();
            // GET to WAB/Login with device, override flag and company as query parameters;
            // bool.ToString() sends "True" or "False". A null DeviceID throws here and is
            // rewrapped by the outer catch.
            var request = CreateRequest(HttpMethod.Get, "WAB/Login", new Dictionary<string, string>()
            {
                { "deviceID", DeviceID.ToString() },
                { "isOverrideAlreadyLoggedIn", IsOverrideAlreadyLoggedIn.ToString() },
                { "companyID", UserLogin.CompanyID.ToString() }
            },
            null,
            UserLogin,
            "1669");
            // Sent on the client directly rather than through RequestData so that both the success
            // body and the failure body can be read here.
            var response = await client.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                var m = await response.Content.ReadAsStringAsync();
                // The success body is the server's version and setup information, which drives
                // every check below.
                APIVersion apiInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<APIVersion>(m);

                //new system send module expiry date back instead of message, message is default on server app
                // if there is a message, send back a pop up
                if (!String.IsNullOrEmpty(apiInfo.ModuleExpiryDate))
                {
                    // The alert is only posted to the messenger; login continues without waiting
                    // for it to be dismissed.
                    WeakReferenceMessenger.Default.Send(new MessagingServiceAlert
                    {
                        Cancel = "OK",
                        Message = "Barcoding is due to expire on " + Environment.NewLine + apiInfo.ModuleExpiryDate,
                        Title = "Module Expiry"
                    });
                }

                // Release build unless the assembly description contains "Pre-Release" (ordinal,
                // case-sensitive match); a missing description or version attribute throws and
                // ends up in the outer catch.
                var isRelease = false;
                Assembly thisAssembly = typeof(RestService).GetTypeInfo().Assembly;
                string version = thisAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
                isRelease = (thisAssembly.GetCustomAttribute<System.Reflection.AssemblyDescriptionAttribute>().Description.Contains("Pre-Release") == false);
                try
                {
                    // With at least one dot, the second segment becomes the API number, e.g.
                    // "1.73.2" gives 73; with no dot the whole string is parsed, e.g. "73". A
                    // value such as "1.x" or "1." fails to parse and is rethrown with the version
                    // text.
                    if (version.Count(c => c == '.') > 0)
                    {
                        var truncatedVersion = version.Split('.')[1];
                        ClientAPIVersion = Int32.Parse(truncatedVersion);
                    }
                    else
                    {
                        ClientAPIVersion = Int32.Parse(version);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to parse version '" + version + "', error: " + ex.Message);
                }

                // Stored before any comparison, so the server version is saved even when the login
                // then fails on a mismatch.
                var ServerAPIVersion = apiInfo.APIVersionNumber;
                Preferences.Set("ServerAPIVersion", ServerAPIVersion);

                // Captured by each OnCompleted callback as the target of the Update button.
                var linkURL = apiInfo.APPUpdateURL;
                // Release channel mismatch is checked first and takes precedence over the numeric
                // comparison; the wording depends on which channel the server reports.
                if (isRelease != apiInfo.IsRelease)
                {
                    var MessageQuestion = (apiInfo.IsRelease) ?
                       $"The App is a pre release version and needs to be upgraded to a release version. Please upgrade your app to a version supporting API Version {ServerAPIVersion}." :
                       $"The App is a release version and needs to be upgraded to a pre release version. Please upgrade your app to a version supporting API Version {ServerAPIVersion}.";

                    // Whatever the user picks, the login result is false, carrying the question
                    // text and the server's session options.
                    WeakReferenceMessenger.Default.Send(new MessagingServiceQuestion()
                    {
                        Title = "Version Mismatch",
                        Question = MessageQuestion,
                        Positive = "Update",
                        Negative = "Cancel",
                        OnCompleted = async (bool result) =>
                        {
                            // Any exception from building the Uri or launching it is absorbed so
                            // that the TrySetResult below still runs and TryLogin can return.
                            try
                            {
                                if (result == true)
                                {
                                    await Launcher.OpenAsync(new Uri(linkURL));
                                }
                            }
                            catch (Exception)
                            {
                            }
                            // TrySetResult does not throw if the task already has a result.
                            tcs.TrySetResult(new Tuple<bool, string, string>(false, MessageQuestion, apiInfo.SessionOptions));
                        }
                    });
                }
                else if (ClientAPIVersion > ServerAPIVersion)
                {
                    var MessageQuestion = $"The App API Version ({ClientAPIVersion}) is higher than the Server API Version ({ServerAPIVersion}). Please downgrade your app to a version supporting API Version {ServerAPIVersion}.";
                    // Same dialog flow as the channel mismatch: the Update choice opens linkURL,
                    // and the result is false either way.
                    WeakReferenceMessenger.Default.Send(new MessagingServiceQuestion()
                    {
                        Title = "Version Mismatch",
                        Question = MessageQuestion,
                        Positive = "Update",
                        Negative = "Cancel",
                        OnCompleted = async (bool result) =>
                        {
                            try
                            {
                                if (result == true)
                                {
                                    await Launcher.OpenAsync(new Uri(linkURL));
                                }
                            }
                            catch (Exception)
                            {
                            }
                            tcs.TrySetResult(new Tuple<bool, string, string>(false, MessageQuestion, apiInfo.SessionOptions));
                        }
                    });
                }
                else if (ClientAPIVersion < ServerAPIVersion)
                {
                    // Client below server; the question asks the user to upgrade to a build
                    // supporting the server's API number.
                    var MessageQuestion = $"The App API Version ({ClientAPIVersion}) is below the Server API Version ({ServerAPIVersion}). Please upgrade your app to a version supporting API Version {ServerAPIVersion}. ";
                    WeakReferenceMessenger.Default.Send(new MessagingServiceQuestion()
                    {
                        Title = "Version Mismatch",
                        Question = MessageQuestion,
                        Positive = "Update",
                        Negative = "Cancel",
                        OnCompleted = async (bool result) =>
                        {
                            try
                            {
                                if (result == true)
                                {
                                    await Launcher.OpenAsync(new Uri(linkURL));
                                }
                            }
                            catch (Exception)
                            {
                            }
                            tcs.TrySetResult(new Tuple<bool, string, string>(false, MessageQuestion, apiInfo.SessionOptions));
                        }
                    });
                }
                else
                {
                    // Equal numbers and matching channel: success, with the server version as text
                    // in the second item, e.g. (true, "73", SessionOptions).
                    tcs.TrySetResult(new Tuple<bool, string, string>(true, ServerAPIVersion.ToString(), apiInfo.SessionOptions));
                }
            }
            else
            {
                // Failure body is used as the message; Trim strips every leading and trailing
                // double quote, so a JSON string body "\"abc\"" becomes abc.
                var message = await response.Content.ReadAsStringAsync();

                if (message != null)
                {
                    message = message.Trim('\"');
                }

                // No session options on failure, so the third item is an empty string.
                tcs.TrySetResult(new Tuple<bool, string, string>(false, message, ""));
            }

            return await tcs.Task;
        }
        catch (Exception ex)
        {
            // Every failure, including version parsing and network errors, reaches the caller as a
            // plain Exception whose message has the method name appended.
            throw new Exception(ex.Message + " in method Obbezo.WM.Models.Web.RestService.TryLogin()");
        }
    }

    /// <summary>
    /// Returns a list of ObbezoWABUserWarehouses based on the username
    /// </summary>
    public async Task<List<ObbezoWABUserWarehouse>> GetObbezoWABUserWarehouses(string Username)
    {
        // Username is the only filter; a null Username throws on ToString before any request is
        // made.
        var httpRequestMessage = CreateGetRequest("WAB/GetObbezoWABUserWarehouses",
            new Dictionary<string, string>() { { "username", Username.ToString() } });

        return await RequestData<List<ObbezoWABUserWarehouse>>(httpRequestMessage);
    }

    /// <summary>
    /// Returns a list of all ObbezoWABUserWarehouses based on the api setup settings
    /// </summary>
    public async Task<List<ObbezoWABUserWarehouse>> GetAllObbezoWABUserWarehouses()
    {
        // No parameters are sent, so which warehouses come back is decided on the server.
        var httpRequestMessage = CreateGetRequest("WAB/GetAllObbezoWABUserWarehouses");

        return await RequestData<List<ObbezoWABUserWarehouse>>(httpRequestMessage);
    }

    public async Task<HttpResponse> LogoutCurrentUser()
    {
        // POST with no body; the response wrapper is handed back to the caller to inspect.
        return await PostData(CreatePostRequest("WAB/LogoutCurrentUser"));
    }

    /// <summary>
    /// Queries the login details of the given user from the web server
    /// </summary>
    public async Task<UserLogin> QueryLogin(UserLogin UserLogin)
    {
        HttpRequestMessage httpRequestMessage = null;

        // Preferences.Get returns 0 when the key is unset, which selects the older two-parameter
        // form; a stored 63 or above selects the four-parameter form that adds username and app
        // version.
        if (Preferences.Get("SoftAPIVersionNumber", 0) > 62)
        {
            httpRequestMessage = CreateRequest(HttpMethod.Get, "WAB/QueryLogin", new Dictionary<string, string>() {
                    { "userName", UserLogin.Username.ToString() },
                    { "appVersionNo", UserLogin.AppVersionNo.ToString() },
                    { "warehouseID", UserLogin.WarehouseID.ToString() },
                    { "companyID", UserLogin.CompanyID.ToString() } },
                null,
                UserLogin,
                "1669");
        }
        else
        {
            httpRequestMessage = CreateRequest(HttpMethod.Get, "WAB/QueryLogin", new Dictionary<string, string>() {
                    { "warehouseID", UserLogin.WarehouseID.ToString() },
                    { "companyID", UserLogin.CompanyID.ToString() } },
                null,
                UserLogin,
                "1669");
        }

        // Sent directly so that a 422 response can be told apart from other failures.
        var response = await client.SendAsync(httpRequestMessage);
        if (response.IsSuccessStatusCode)
        {
            UserLogin ul = JsonConvert.DeserializeObject<UserLogin>(await response.Content.ReadAsStringAsync());
            // Overwrites whatever the response held with the API URL of the login that was passed
            // in.
            ul.WebAPIURL = UserLogin.WebAPIURL;
            return ul;
        }
        else if (response.StatusCode == HttpStatusCode.UnprocessableEntity)
        {
            // For 422 Unprocessable Entity the raw response body becomes the exception message.
            throw new Exception(await response.Content.ReadAsStringAsync());
        }
        else
        {
            // Other failures report the status code name, e.g. "NotFound".
            throw new Exception("QueryLogin failed, response http status code = " + response.StatusCode.ToString());
        }
    }

    /// <summary>
    /// Process a NC
    /// </summary>
    public async Task<Dictionary<string, string>> PostNC(NCTask NCTask)
    {
        // The NCTask is the POST body, with the same UserLogin-free options and "1669" argument
        // pattern as the login calls; the reply is read as a string dictionary.
        var request = CreatePostRequest("WABNC/PostNC", NCTask, null, null, "1669");

        return await RequestData<Dictionary<string, string>>(request);
    }

    /// <summary>
    /// Returns the list of attributes used by NC tasks
    /// </summary>
    public async Task<List<ObbezoTCMAttribute>> GetNCTaskData()
    {
        return await RequestData<List<ObbezoTCMAttribute>>(CreateGetRequest("WABNC/GetNCTaskData"));
    }

    #region POP    

    public async Task<List<POPOrderReturn>> GetPOsAsync(long WarehouseID)
    {
        // Warehouse is passed in by the caller here, unlike the line lookups below.
        var httpRequestMessage = CreateGetRequest("WABPOP/GetPurchaseOrders",
            new Dictionary<string, string>() { { "WarehouseID", WarehouseID.ToString() } }
            );

        return await RequestData<List<POPOrderReturn>>(httpRequestMessage);
    }

    /// <summary>
    /// Returns a list of POPOrder Lines based on a POPOrder Number
    /// </summary>
    public async Task<List<POPOrderReturnLine>> GetPOLinesAsync(long POPOrderReturnID)
    {
        Dictionary<string, string> getParams = new Dictionary<string, string>();
        getParams.Add("POPOrderReturnID", POPOrderReturnID.ToString());
        // Warehouse comes from the current user login, so this needs a user to be logged in.
        getParams.Add("WarehouseID", (await Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString());

        var httpRequestMessage = CreateGetRequest("WABPOP/GetPurchaseOrderLines",
            getParams
            );

        return await RequestData<List<POPOrderReturnLine>>(httpRequestMessage);
    }

    public async Task<List<POPOrderReturnLine>> GetPurchaseOrderLinesByContainerAsync(long ObbezoDistContainerID, long PLSupplierAccountID)
    {
        // Lines are selected by container and supplier account rather than by order.
        var httpRequestMessage = CreateGetRequest("WABPOP/GetPurchaseOrderLinesByContainer",
            new Dictionary<string, string>()
            {
                { "ObbezoDistContainerID", ObbezoDistContainerID.ToString() },
                { "PLSupplierAccountID", PLSupplierAccountID.ToString() }
            }
            );

        return await RequestData<List<POPOrderReturnLine>>(httpRequestMessage);
    }

    public async Task<Objects.POP.Responses.POReceiptResult> PostPurchaseOrderLines(POPOrderReturn POPOrderReturn,
        string binTarget)
    {
        // Only lines with QuantitySelected above zero are sent, e.g. lines selected 0 and 5 give
        // one request line, and each line's Quantity is its StockUnitQuantitySelected.
        // InspectionRequired follows the line's InspectionRequiredWhenReceive only when binTarget
        // is null or empty; any receipt bin forces false. Serials is null when a line has no
        // traceable items, and missing use-by or sell-by dates are sent as default DateTime.
        POPReceiptRequest receiptRequest = new POPReceiptRequest
        {
            DocumentNo = POPOrderReturn.DocumentNo,
            SupplierGRNNo = POPOrderReturn.SupplierGRNNo,
            ReceiptBin = binTarget,
            POPReceiptReturnNarrative = POPOrderReturn.POPReceiptReturnNarrative,
            Lines = POPOrderReturn.POPOrderReturnLines.Where(c => c.QuantitySelected > 0).Select(c =>
                                        new POPReceiptRequestLine
                                        {
                                            POPOrderReturnLineID = c.ForeignID,
                                            Quantity = c.StockUnitQuantitySelected,
                                            StockCode = c.StockItem?.ItemCode,
                                            PrintLabels = c.PrintLabels,
                                            InspectionRequired = string.IsNullOrEmpty(binTarget) ? c.InspectionRequiredWhenReceive : false,
                                            Serials = c.TraceableItems?.Select(d => new Objects.Stock.Requests.Serial()
                                                                                            { 
                                                                                                IdentificationNo = d.IdentificationNo, 
                                                                                                AlternateReference = d.AlternateReference,
                                                                                                QuantitySelected = d.StockUnitQuantitySelected,
                                                                                                UseByDate = d.UseByDate ?? new DateTime(),
                                                                                                SellByDate = d.SellByDate ?? new DateTime(),
                                                                                                BatchWeight = d.BatchWeight,
                                                                                                TraceableBinItemID = d.TraceableBinItemID,
                                                                                                TraceableItemID = d.TraceableItemID,
                                                                                                TraceItemBatchAttributes = d.TraceItemBatchAttributes.ToList()
                                                                                            }).ToList(),
                                        }).ToList()
        };

        // Posted as the JSON body; the reply is read as a receipt result.
        var request = CreatePostRequest("WABPOP/PostPurchaseOrderLines", receiptRequest);

        return await RequestData<Objects.POP.Responses.POReceiptResult>(request);
    }

    public async Task<Objects.POP.Responses.POReceiptResult> PostPOPContainerGoodsReceived(POPOrderReturn POPOrderReturn,
        string binTarget, ObbezoDistContainer ObbezoDistContainer, bool IsPartReceive)
    {
        // Container variant: the document number is the container's actual number, the request
        // carries the supplier account, container ID and part-receive flag, and each line sends
        // QuantityForContainer as Quantity and StockUnitQuantitySelected as
        // QuantityReceivedThisTime, along with its list of order line IDs.
        POPReceiptRequest receiptRequest = new POPReceiptRequest
        {
            DocumentNo = ObbezoDistContainer.ActualContainerNumber,
            SupplierGRNNo = POPOrderReturn.SupplierGRNNo,
            ReceiptBin = binTarget,
            POPReceiptReturnNarrative = POPOrderReturn.POPReceiptReturnNarrative,
            PLSupplierAccountID = ObbezoDistContainer.PLSupplierAccountID,
            ObbezoDistContainerID = ObbezoDistContainer.ObbezoDistContainerID,
            IsPartReceive = IsPartReceive,
            Lines = POPOrderReturn.POPOrderReturnLines.Where(c => c.QuantitySelected > 0).Select(c =>
                                        new POPReceiptRequestLine
                                        {
                                            POPOrderReturnLineID = c.ForeignID,
                                            POPOrderReturnLineIDs = c.POPOrderReturnLineIDs,
                                            Quantity = c.QuantityForContainer,
                                            QuantityReceivedThisTime = c.StockUnitQuantitySelected,
                                            StockCode = c.StockItem?.ItemCode,
                                            PrintLabels = c.PrintLabels,
                                            InspectionRequired = string.IsNullOrEmpty(binTarget) ? c.InspectionRequiredWhenReceive : false,
                                            Serials = c.TraceableItems?.Select(d => new Objects.Stock.Requests.Serial()
                                            {
                                                IdentificationNo = d.IdentificationNo,
                                                AlternateReference = d.AlternateReference,
                                                QuantitySelected = d.StockUnitQuantitySelected,
                                                UseByDate = d.UseByDate ?? new DateTime(),
                                                SellByDate = d.SellByDate ?? new DateTime(),
                                                TraceableBinItemID = d.TraceableBinItemID,
                                                TraceableItemID = d.TraceableItemID,
                                                TraceItemBatchAttributes = d.TraceItemBatchAttributes.ToList()
                                            }).ToList(),
                                        }).ToList()
        };

        // Same response handling as a standard purchase order receipt.
        var request = CreatePostRequest("WABPOP/PostPOPContainerGoodsReceived", receiptRequest);

        return await RequestData<Objects.POP.Responses.POReceiptResult>(request);
    }

    public async Task<HttpResponse> AddGoodsReceivedNote(POPOrderReturn POPOrderReturn, Stream stream, string POPReceiptReturnID)
    {
        // Identifiers travel as query parameters; the null body is replaced by the multipart
        // content below.
        var request = CreatePostRequest("WABPOP/AddGoodsReceivedNote", null, new Dictionary<string, string>()
        {
            { "POPID", POPOrderReturn.POPOrderReturnID.ToString() },
            { "GRN", POPOrderReturn.SupplierGRNNo },
            { "POPReceiptReturnID", POPReceiptReturnID },
        });

        // Boundary is made unique from the current tick count in hex, e.g. 255 ticks gives
        // "Upload----ff".
        var boundary = "Upload----" + DateTime.Now.Ticks.ToString("x");
        // Disposing the multipart content at the end of the method also disposes the nested
        // StreamContent and with it the caller's stream.
        using var content = new MultipartFormDataContent(boundary);
        content.Add(new StreamContent(stream), "file", "GoodsReceivedNote");
        // MultipartFormDataContent quotes its boundary in the Content-Type header; the header is
        // replaced without validation so the boundary is sent unquoted.
        content.Headers.Remove("Content-Type");
        content.Headers.TryAddWithoutValidation("Content-Type", "multipart/form-data; boundary=" + boundary); 
        request.Content = content;

        return await PostData(request);
    }

    public async Task<List<Preallocation>> GetPreAllocationsForPOLine(List<long> POPOrderReturnLineIDs)
    {
        try
        {
            HttpRequestMessage httpRequestMessage = null;
            // A stored value above 54 sends every line ID comma-joined, e.g. [10, 11] becomes
            // "10,11"; otherwise only the first ID is sent, and an empty list sends "0".
            if (Preferences.Get("SoftAPIVersionNumber", 0) > 54)
            {
                httpRequestMessage = CreateGetRequest("WABPOP/GetPreAllocationsForPOLine",
                new Dictionary<string, string>() { { "POPOrderReturnLineIDs", String.Join(",", POPOrderReturnLineIDs.ToArray()) } });
            }
            else
            {
                httpRequestMessage = CreateGetRequest("WABPOP/GetPreAllocationsForPOLine",
                new Dictionary<string, string>() { { "POPOrderReturnLineID", POPOrderReturnLineIDs.FirstOrDefault().ToString() } });
            }
            return await RequestData<List<Preallocation>>(httpRequestMessage);
        }
        catch (Exception)
        {
            // Rethrows unchanged, keeping the original stack trace.
            throw;
        }
    }

    public async Task CreateSupplierBarcode(long popLineID, string barcode)
    {
        // Links a new supplier barcode to one order line; the response is not returned.
        var request = CreatePostRequest("WABPOP/PostNewSupplierBarcode", new NewSupplierBarcodeRequest()
        {
            Barcode = barcode,
            POPOrderReturnLineID = popLineID,
        });

        await PostData(request);
    }

    #endregion

    #region POPReturn    

    public async Task<List<POPOrderReturn>> GetPOsReturnAsync(long WarehouseID)
    {
        // Same shape as GetPOsAsync, against the purchase return endpoint.
        var httpRequestMessage = CreateGetRequest("WABPOP/GetPurchaseOrderReturns",
            new Dictionary<string, string>() { { "WarehouseID", WarehouseID.ToString() } }
            );

        return await RequestData<List<POPOrderReturn>>(httpRequestMessage);
    }

    /// <summary>
    /// Returns a list of POPOrderReturn Lines based on a POPOrder Number
    /// </summary>
    public async Task<List<POPOrderReturnLine>> GetPOReturnLinesAsync(long POPOrderReturnID)
    {
        Dictionary<string, string> getParams = new Dictionary<string, string>();
        getParams.Add("POPOrderReturnID", POPOrderReturnID.ToString());
        // Warehouse again comes from the current user login, as in GetPOLinesAsync.
        getParams.Add("WarehouseID", (await Context.AppContext.Instance.GetCurrentUserLogin()).WarehouseID.ToString());

        var httpRequestMessage = CreateGetRequest("WABPOP/GetPurchaseOrderReturnLines",
            getParams
            );


        return await RequestData<List<POPOrderReturnLine>>(httpRequestMessage);
    }

    public async Task<Objects.POP.Responses.PODespatchResult> DespatchPOPReturnLines(POPOrderReturn POPOrderReturn, DateTime despatchDate)
    {
        // Only lines with QuantitySelected above zero are sent, and each line's Quantity is
        // QuantitySelected itself rather than a stock unit quantity. Each serial carries its
        // identification, quantity, use-by date (default DateTime when missing) and traceable IDs.
        Objects.POP.Requests.POPReturnReceiptRequest despatchRequest = new Objects.POP.Requests.POPReturnReceiptRequest
        {
            DocumentNo = POPOrderReturn.DocumentNo,
            Lines = POPOrderReturn.POPOrderReturnLines
                        .Where(c => c.QuantitySelected > 0)
                        .Select(c => new Objects.POP.Requests.POPReturnReceiptRequestLine
                        {
                            POPOrderReturnLineID = c.ForeignID,
                            Quantity = c.QuantitySelected,
                            StockCode = c.StockItem?.ItemCode,
                            Serials = c.TraceableItems?.Select(d => new Objects.Stock.Requests.Serial()
                            {
                                IdentificationNo = d.IdentificationNo,
                                QuantitySelected = d.QuantitySelected,
                                UseByDate = d.UseByDate ?? new DateTime(),
                                TraceableBinItemID = d.TraceableBinItemID,
                                TraceableItemID = d.TraceableItemID
                            }).ToList()
                        }).ToList()
        };

        // The despatch request is posted as JSON and read back as a despatch result.
        var request = CreatePostRequest("WABPOP/DespatchPOPReturnLines", despatchRequest);

        return await RequestData<Objects.POP.Responses.PODespatchResult>(request);
    }

    #endregion
}
