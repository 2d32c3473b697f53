/*
 * Builds and sends HTTP requests to a web API and turns the responses into objects, files or
 * exceptions. Subclasses create a request through one of the Create helpers. These pick a
 * credential (the current user, the default credential, or none), build the URI with query
 * parameters and a companyID, attach a JSON body, and set the Authorization and ModuleID headers.
 * The request then goes to RequestData, RequestStreamData or PostData. Each of these adds network,
 * app and device headers through PopulateHeaders and sends the request on the instance's
 * HttpClient. On a non-success status it hands the response to GenerateException, which always
 * throws. The device id hash is cached in a static field shared by every instance.
 */
using Autofac;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Dependency;
using Obbezo.WM.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Obbezo.WM.Models.Web
{
    /// <summary>
    /// Base for API services. A subclass supplies AppID and the two ways of getting the current
    /// user's credential, and calls the protected builders and executors.
    /// </summary>
    public abstract class BaseRestService
    {
        /// <summary>
        /// One HttpClient per service instance, created in the constructor and reused by every send
        /// in this class.
        /// </summary>
        protected HttpClient client;
        /// <summary>
        /// Cast to int for the AppID header, so the declared order fixes the values: None is 0,
        /// SMMobile 1, WAP 2, and so on up to CRM 7. Reordering or inserting members changes what
        /// the server receives.
        /// </summary>
        public enum Applications { None, SMMobile, WAP, SFDC, Barcoding, TDC, TCM, CRM }
        /// <summary>
        /// Static, so the hash is computed once and then shared by all services and requests.
        /// </summary>
        static string DeviceID;

        /// <summary>
        /// Its AuthToken is the Authorization value for the simple, no-login and DC requests,
        /// whatever user credential those requests use for the URI.
        /// </summary>
        protected IObbezoWebCredential DefaultCredential { get; private set; } = new IDefaultWebCredential();

        public abstract Applications AppID { get; }

        public BaseRestService()
        {
            client = new HttpClient();
        }

        /// <summary>
        /// Used by CreateRequest when no credential is passed.
        /// </summary>
        protected abstract IObbezoWebCredential GetCurrentUserLoginSync();
        /// <summary>
        /// Used by CreateDefaultCredentialRequest, which blocks on the returned task.
        /// </summary>
        protected abstract Task<IObbezoWebCredential> GetCurrentUserLogin();

        protected HttpRequestMessage CreateGetRequestSimple(string target)
        {
            return CreateSimpleRequest(HttpMethod.Get, target);
        }

        protected HttpRequestMessage CreatePostRequestSimple(string target, Dictionary<string, string> parameters = null)
        {
            if (target.EndsWith("/api/"))
            {
                target = target.Remove(target.Length - 4);
                target += "Home/Ping";
            }
            return CreateSimpleRequest(HttpMethod.Post, target, parameters);
        }

        protected HttpRequestMessage CreateGetRequestNoLogin(string target, Dictionary<string, string> parameters = null, object BodyObject = null, int companyID = 0)
        {
            // A companyID left at its default of 0 ends up as companyID=1 in BuildURINoLogin.
            return CreateRequestNoLogin(HttpMethod.Get, target, parameters, BodyObject, companyID);
        }

        protected HttpRequestMessage CreateGetRequest(string target, Dictionary<string, string> parameters = null, IObbezoWebCredential userLogin = null, object BodyObject = null, string ModuleID = null)
        {
            return CreateRequest(HttpMethod.Get, target, parameters, BodyObject, userLogin, ModuleID);
        }

        protected HttpRequestMessage CreatePostRequest(string target, object BodyObject = null, Dictionary<string, string> parameters = null, IObbezoWebCredential userLogin = null, string ModuleID = null)
        {
            return CreateRequest(HttpMethod.Post, target, parameters, BodyObject, userLogin, ModuleID);
        }

        protected HttpRequestMessage CreatePutRequest(string target, object BodyObject = null, Dictionary<string, string> parameters = null, IObbezoWebCredential userLogin = null, string ModuleID = null)
        {
            return CreateRequest(HttpMethod.Put, target, parameters, BodyObject, userLogin, ModuleID);
        }

        protected HttpRequestMessage CreateDeleteRequest(string target, object BodyObject = null, Dictionary<string, string> parameters = null, IObbezoWebCredential userLogin = null, string ModuleID = null)
        {
            return CreateRequest(HttpMethod.Delete, target, parameters, BodyObject, userLogin, ModuleID);
        }

        //Default Credential Requests

        protected HttpRequestMessage CreateDCGetRequest(string target, Dictionary<string, string> parameters = null, IObbezoWebCredential userLogin = null, object BodyObject = null,string ModuleID=null)
        {
            return CreateDefaultCredentialRequest(HttpMethod.Get, target, parameters, BodyObject,userLogin,ModuleID);
        }

        protected HttpRequestMessage CreateDCPostRequest(string target, object BodyObject = null, Dictionary<string, string> parameters = null, IObbezoWebCredential userLogin = null, string ModuleID = null)
        {
            return CreateDefaultCredentialRequest(HttpMethod.Post, target, parameters, BodyObject,userLogin,ModuleID);
        }

        protected HttpRequestMessage CreateDCPutRequest(string target, object BodyObject = null, Dictionary<string, string> parameters = null, IObbezoWebCredential userLogin = null, string ModuleID = null)
        {
            return CreateDefaultCredentialRequest(HttpMethod.Put, target, parameters, BodyObject, userLogin, ModuleID);
        }

        protected HttpRequestMessage CreateDCDeleteRequest(string target, object BodyObject = null, Dictionary<string, string> parameters = null, IObbezoWebCredential userLogin = null, string ModuleID = null)
        {
            return CreateDefaultCredentialRequest(HttpMethod.Delete, target, parameters, BodyObject,userLogin,ModuleID);
        }


        protected HttpRequestMessage CreateRequestNoLogin(HttpMethod method, string target, Dictionary<string, string> parameters, object BodyObject,  int companyID)
        {
            // The target is used as given, with no base URL from any credential prepended.
            var finalUri = BuildURINoLogin(target, parameters, companyID);
            var request = new HttpRequestMessage(method, finalUri);

            if (BodyObject != null)
            {
                var stopWatch = Stopwatch.StartNew();
                var content = JsonConvert.SerializeObject(BodyObject);
                stopWatch.Stop();
                request.Content = new StringContent(content, Encoding.UTF8, "application/json");
            }

            // Always sends the default credential, since there is no user login on this path.
            request.Headers.Add("Authorization", DefaultCredential.AuthToken);

            return request;
        }

        protected HttpRequestMessage CreateSimpleRequest(HttpMethod method, string target, Dictionary<string, string> parameters = null)
        {
            var finalUri = BuildURISimple(target, parameters);
            // Sends no body. A null parameter dictionary still yields a trailing "?" on the URI.
            var request = new HttpRequestMessage(method, finalUri)
            {
                Headers = { { "Authorization", DefaultCredential.AuthToken } }
            };
            return request;
        }



        protected HttpRequestMessage CreateRequest(HttpMethod method, string target, Dictionary<string, string> parameters, object BodyObject,IObbezoWebCredential userLogin,string ModuleID=null)
        {

            // An explicit credential wins. Otherwise the subclass supplies the current user
            // synchronously.
            if (userLogin == null)
            {
                userLogin = GetCurrentUserLoginSync();
            }
            // BuildURI reads WebAPIURL and CompanyID from the credential, so the credential is
            // dereferenced here before the later null check on it.
            var finalUri = BuildURI(target, userLogin, parameters);
            var request = new HttpRequestMessage(method, finalUri);

            if (BodyObject != null)
            {
                var stopWatch = Stopwatch.StartNew();
                var content = JsonConvert.SerializeObject(BodyObject);
                stopWatch.Stop();
                // The body is sent as UTF-8 JSON regardless of the HTTP method, including GET and
                // DELETE.
                request.Content = new StringContent(content, Encoding.UTF8, "application/json");
            }

            if (userLogin != null)
            {
                request.Headers.Add("Authorization", userLogin.AuthToken);
            }

            // ModuleID is sent only when non-empty. A null or "" value adds no header.
            if (!string.IsNullOrEmpty(ModuleID))
            {
                request.Headers.Add("ModuleID", ModuleID);
            }

            return request;
        }

        protected HttpRequestMessage CreateDefaultCredentialRequest(HttpMethod method, string target, Dictionary<string, string> parameters, object BodyObject, IObbezoWebCredential userLogin, string ModuleID = null)
        {
            // Waits synchronously on the async lookup. Any exception from it surfaces from Wait
            // wrapped in an AggregateException.
            if (userLogin == null)
            {
                    var task = GetCurrentUserLogin();
                    task.Wait();
                    userLogin = task.Result;
            }
            // The URI (base URL and companyID) comes from the user credential, while the
            // Authorization header below uses the default credential.
            var finalUri = BuildURI(target, userLogin, parameters);
            var request = new HttpRequestMessage(method, finalUri);

            if (BodyObject != null)
            {
                var content = JsonConvert.SerializeObject(BodyObject);
                request.Content = new StringContent(content, Encoding.UTF8, "application/json");
            }

            // The default token is added only when a user credential was obtained. A null user
            // credential would already have been dereferenced by BuildURI above.
            if (userLogin != null)
            {
                request.Headers.Add("Authorization", DefaultCredential.AuthToken);
            }

            if (!string.IsNullOrEmpty(ModuleID))
            {
                request.Headers.Add("ModuleID", ModuleID);
            }

            return request;
        }

        //Builders
        protected Uri BuildURISimple(String target, Dictionary<string, string> parameters = null)
        {
            string fUri = target;

            var sParams = new List<string>();

            if (parameters != null)
            {
                foreach (var param in parameters)
                {
                    // Values are appended as given, without URL encoding, unlike BuildURINoLogin
                    // and BuildURI.
                    sParams.Add(param.Key + "=" + param.Value);
                }
            }
            // The "?" is always appended, so no parameters gives "target?".
            fUri += "?" + string.Join("&", sParams);

            // string.Format fills any {0} placeholder in the target with an empty string. A brace
            // that is not a valid format item would make it throw.
            return new Uri(string.Format(fUri, string.Empty));
        }

        /// <summary>
        /// Parameter values are URL-encoded. A companyID of zero or less, including the
        /// int.MinValue default, becomes companyID=1.
        /// </summary>
        protected Uri BuildURINoLogin(String target, Dictionary<string, string> parameters = null, int companyID = int.MinValue)
        {
            string fUri = target;

            var sParams = new List<string>();

            if (parameters != null)
            {
                foreach (var param in parameters)
                {
                    sParams.Add(param.Key + "=" + HttpUtility.UrlEncode(param.Value));
                }
            }

            //companyID 
            if (parameters == null || !parameters.Keys.Contains("companyID"))
            {
                if (companyID > 0)
                {
                    sParams.Add("companyID=" + companyID);
                }
                else
                {
                    sParams.Add("companyID=1");
                }
            }


            fUri += "?" + string.Join("&", sParams);

            return new Uri(string.Format(fUri, string.Empty));

        }

        protected Uri BuildURI(String target, IObbezoWebCredential userLogin, Dictionary<string, string> parameters = null)
        {


            // The target is relative and is appended directly to the credential's base URL, so any
            // slash between them must come from one of the two strings.
            string fUri = userLogin.WebAPIURL + target;

            var sParams = new List<string>();

            if (parameters != null)
            {
                foreach (var param in parameters)
                {
                    sParams.Add(param.Key + "=" + HttpUtility.UrlEncode(param.Value));
                }
            }

                //companyID 
                if (parameters == null|| !parameters.Keys.Contains("companyID"))
            {
                // Unlike BuildURINoLogin, there is no fallback. A CompanyID of zero or less adds
                // no companyID at all.
                if (userLogin.CompanyID > 0)
                {
                    sParams.Add("companyID=" + userLogin.CompanyID);
                } 
            }


            fUri += "?" + string.Join("&", sParams);

            var test = string.Format(fUri, string.Empty);
            return new Uri(test);

        }


        //Executors

        protected async Task<T> RequestData<T>(HttpRequestMessage request, CancellationToken? token = null)
        {
            Stopwatch stopwatch;
            stopwatch = Stopwatch.StartNew();
            HttpResponseMessage response = null;
            // Runs before sending, so a device with no network throws FriendlyWebException and no
            // request goes out.
            PopulateHeaders(request, this.AppID);

            if (token != null)
            {
                response = await client.SendAsync(request, token.Value);
                // Also throws if cancellation was requested just as the send completed, so a
                // response that arrived too late is discarded.
                token.Value.ThrowIfCancellationRequested();
            }
            else
            {
                response = await client.SendAsync(request);
            }
            
            stopwatch.Stop();
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                stopwatch = Stopwatch.StartNew();
                // The body is deserialized into T with default Json.NET settings. An empty body
                // yields default(T).
                T items = JsonConvert.DeserializeObject<T>(content);
                stopwatch.Stop();
                return items;
            }
            // GenerateException throws on every path. The next line only keeps this method ending
            // in a return or throw.
            await GenerateException(response);
            throw new Exception("Exception not generated?");
        }

        protected async Task<string> RequestStreamData(HttpRequestMessage request, string path, CancellationToken? token = null)
        {
            HttpResponseMessage response = null;
            PopulateHeaders(request, AppID);

            if (token != null)
            {
                response = await client.SendAsync(request, token.Value);
                token.Value.ThrowIfCancellationRequested();
            }
            else
            {
                response = await client.SendAsync(request);
            }

            //File Extraction
            if (response.IsSuccessStatusCode)
            {
                // The file at path is created or overwritten (FileMode.Create), and the same path
                // is returned to the caller.
                var fileName = path;
                using (var contentStream = await response.Content.ReadAsStreamAsync())
                using (var fileStream = new FileStream(fileName, FileMode.Create))
                {
                    // The copy is synchronous and finishes before both streams are disposed.
                    contentStream.CopyTo(fileStream);
                }
                return fileName;
            }
            await GenerateException(response);
            throw new Exception("Exception not generated?");
        }

        protected async Task<HttpResponse> PostData(HttpRequestMessage request)
        {
            PopulateHeaders(request, AppID);

            // No cancellation token is accepted here, unlike the other executors.
            var response = await client.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                // HttpCode holds the enum name, such as "OK" or "Created", not the numeric code.
                return new HttpResponse()
                {
                    HttpCode = response.StatusCode.ToString(),
                    Content = await response.Content.ReadAsStringAsync()
                };
            }
            await GenerateException(response);
            throw new Exception("Exception not generated?");
        }

        /// <summary>
        /// Static, so callers outside the service can also stamp a request. Each call adds the
        /// headers, so applying it twice to one request would repeat their values.
        /// </summary>
        public static void PopulateHeaders(HttpRequestMessage request, Applications app)
        {
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                throw new FriendlyWebException("You are not currently connected to a network. Please reconnect.");
            }
            if (string.IsNullOrEmpty(DeviceID))
            {
                // Resolves the device info service from the app container. The hash of the device
                // id is what goes in the header.
                DeviceID = AppContainer.Container.Resolve<IDeviceInfo>().GetDeviceID().CalculateMD5Hash();
            }

            // Reports mobile data whenever no WiFi profile is active, which includes connections
            // of other kinds without WiFi. The header value is "True" or "False".
            var onMobile = !Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
            request.Headers.Add("MobileData", onMobile.ToString());
            // Sent as the enum's number, for example WAP gives "2".
            request.Headers.Add("AppID", ((int)app).ToString());
            request.Headers.Add("DeviceID", DeviceID);
        }

        /// <summary>
        /// Turns an error response into an exception and always throws. Precedence is: the subclass
        /// hook, then a "Obbezo..." type named by the server, then a status-based exception, then
        /// a raw status and body message.
        /// </summary>
        protected async Task GenerateException(HttpResponseMessage response)
        {
            // The whole body is read first so it can be used both for parsing and for the final
            // fallback message.
            var content = await response.Content.ReadAsStringAsync();
            Exception ex = null;
            try
            {
                // A body that parses to null becomes an empty ResponseError, so the code below
                // never dereferences null. A body that is not valid JSON throws, and the empty
                // catch below then leads to the raw status and body message.
                var exceptionResponse = JsonConvert.DeserializeObject<ResponseError>(content) ?? new ResponseError();

                ex = OnExceptionResponse(exceptionResponse, content);
                if (ex != null)
                {
                    // This throw is caught by the empty catch below. Since ex is already set, it
                    // is thrown again after the try block.
                    throw ex;
                }

                // The detailed ExceptionMessage wins over Message when both are present.
                var str = !string.IsNullOrEmpty(exceptionResponse.ExceptionMessage) ? exceptionResponse.ExceptionMessage : exceptionResponse.Message;
                // Only server types whose name starts with "Obbezo" are instantiated. They need
                // a public constructor taking one string.
                if (exceptionResponse.ExceptionType != null && exceptionResponse.ExceptionType.StartsWith("Obbezo"))
                {
                    try
                    {
                        // Type.GetType with a bare name only searches the calling assembly and
                        // mscorlib, hence the scan of every loaded assembly below.
                        var t = Type.GetType(exceptionResponse.ExceptionType);
                        if (t != null)
                        {
                            ex = (Exception)Activator.CreateInstance(t, str);
                        }

                        if (ex == null)
                        {
                            //check all assemblies loaded in this AppDomain
                            foreach (Assembly iAssembly in AppDomain.CurrentDomain.GetAssemblies())
                            {
                                t = iAssembly.GetType(exceptionResponse.ExceptionType);
                                if (t != null)//if found
                                {
                                    ex = (Exception)Activator.CreateInstance(t, str);
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception exe)
                    {
                        // This rethrow is also swallowed by the outer catch. If the type has no
                        // suitable constructor or is not an Exception, ex stays null and the raw
                        // status and body message is used.
                        throw exe;
                    }
                }

                if (ex == null)
                {
                    // 422 responses become FriendlyWebException, carrying the server text with the
                    // numeric code appended, for example "Bad input (Server 422)".
                    if (response.StatusCode == HttpStatusCode.UnprocessableEntity)
                    {
                        ex = new FriendlyWebException($"{str} (Server {(int)response.StatusCode})");
                    }
                    else if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        // For 404 the server text is ignored, and the message names the requested
                        // URI instead.
                        ex = new NotFound404Exception($"WebAPI Endpoint not found at '{response.RequestMessage.RequestUri}' ({(int)response.StatusCode})");
                    }
                    else
                    {
                        ex = new Exception($"{str} (Server {(int)response.StatusCode})");
                    }
                }
            }
            catch
            {
            }
            if (ex != null)
            {
                throw ex;
            }
            // Reached when no exception could be built, for example "InternalServerError -
            // <body>".
            throw new Exception(response.StatusCode.ToString() + " - " + content);
        }
        /// <summary>
        /// Hook for subclasses to map an error body to their own exception. Returning null falls
        /// through to the built-in mapping.
        /// </summary>
        protected virtual System.Exception OnExceptionResponse(ResponseError ex, string content) { return null; }

        public static string GetAuthToken(string username, string password)
        {
            // Builds a Basic authentication value from "user:password" encoded as ISO-8859-1
            // bytes. For example, "a" and "b" give "a:b", which encodes to "YTpi" and returns
            // "Basic YTpi".
            var authValue = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
            return "Basic " + authValue;
        }
    }

    /// <summary>
    /// Shape of the JSON error body the server returns. GenerateException reads ExceptionMessage,
    /// Message and ExceptionType.
    /// </summary>
    public class ResponseError
    {
        public string ExceptionMessage { get; set; }
        public string Message { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// An assembly-qualified or full type name. It is only instantiated when it starts with
        /// "Obbezo".
        /// </summary>
        public string ExceptionType { get; set; }
    }
}
