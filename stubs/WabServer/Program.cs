// Stands in for the WAB web API server that the app's REST client (003_ObbezoWMModels/src/Web/RestService*.cs) calls:
// /api/{Controller}/{Action} on JSON rows in the client's wire names, loaded from data/*.json (one file per table) at
// start and kept in memory. Options (command line --key value, or environment WAB_KEY): data (seed folder),
// apiVersion and isRelease (the login reply; they must match the client build), appUpdateUrl.
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Configuration.AddEnvironmentVariables("WAB_");
var cfg = builder.Configuration;
var app = builder.Build();

var dir = cfg["data"] ?? Path.Combine(AppContext.BaseDirectory, "data");
var db = Directory.GetFiles(dir, "*.json").ToDictionary(f => Path.GetFileNameWithoutExtension(f), f => JsonNode.Parse(File.ReadAllText(f)), StringComparer.OrdinalIgnoreCase);
var apiVersion = int.Parse(cfg["apiVersion"] ?? "63");
var isRelease = bool.Parse(cfg["isRelease"] ?? "true");
var sessions = new Dictionary<long, JsonObject>();   // user id -> { DeviceID, WarehouseID, AppVersionNo }
var routes = new Dictionary<string, (bool Anon, Func<Req, IResult> Run)>(StringComparer.OrdinalIgnoreCase);
var jsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

IEnumerable<JsonObject> Rows(string table) => db.TryGetValue(table, out var t) ? t.AsArray().Select(r => r.AsObject()) : [];
IResult Json(JsonNode n, int status = 200) => Results.Text(n?.ToJsonString(jsonOut) ?? "null", "application/json", Encoding.UTF8, status);
IResult List(IEnumerable<JsonNode> rows) => Json(new JsonArray(rows.Select(Pub).ToArray()));
IResult Err(int status, string message) => Json(new JsonObject { ["Message"] = message }, status);
void Get(string path, Func<Req, IResult> run, bool anon = false) => routes["GET " + path] = (anon, run);
void Post(string path, Func<Req, IResult> run) => routes["POST " + path] = (false, run);

// Basic credentials: a user by name and password (in the company sent), or by its integrated name with no password
// (WorksOrderAPI calls). "Basic Og==" (no name, no password) gives an empty object: allowed only on anonymous routes.
JsonObject Auth(HttpRequest r)
{
    var h = r.Headers.Authorization.ToString();
    if (!h.StartsWith("Basic ")) return null;
    string up;
    try { up = Encoding.Latin1.GetString(Convert.FromBase64String(h[6..].Trim())); } catch (FormatException) { return null; }
    var i = up.IndexOf(':');
    var (u, p) = i < 0 ? (up, "") : (up[..i], up[(i + 1)..]);
    if (u == "" && p == "") return new JsonObject();
    var co = long.TryParse(r.Query["companyID"], out var c) ? c : 0;
    return Rows("users").FirstOrDefault(x => (co == 0 || L(x, "CompanyID") == co)
        && (string.Equals(S(x, "Username"), u, StringComparison.OrdinalIgnoreCase) && S(x, "Password") == p
            || p == "" && S(x, "IntegratedUserNameEncrypted") == u));
}

app.Map("/api/{controller}/{action}", async (HttpContext http, string controller, string action) =>
{
    if (!routes.TryGetValue($"{http.Request.Method} {controller}/{action}", out var route))
        return Err(404, $"No HTTP resource was found that matches the request URI '{http.Request.Path}'.");
    var user = Auth(http.Request) ?? (route.Anon ? new JsonObject() : null);
    if (user == null || user.Count == 0 && !route.Anon)
        return Err(401, "Authorization has been denied for this request.");
    var text = await new StreamReader(http.Request.Body).ReadToEndAsync();
    lock (db)
    {
        try { return route.Run(new Req(http, user, text.Trim() == "" ? null : JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }))); }
        catch (Exception ex) { return Err(500, ex.Message); }
    }
});
app.MapFallback((HttpContext http) => Err(404, $"No HTTP resource was found that matches the request URI '{http.Request.Path}'."));

// ---- Login, version, log out (server.md §5) ----

// Failures go back as a JSON string: TryLogin shows the body with its quotes trimmed.
IResult LoginFailed(int status, string message) => Results.Text(JsonValue.Create(message).ToJsonString(jsonOut), "application/json", Encoding.UTF8, status);

Get("WAB/Login", q =>
{
    if (q.User.Count == 0) return LoginFailed(401, "Invalid username or password.");
    var device = q.Q("deviceID") ?? "";
    var uid = L(q.User, "UserID");
    if (sessions.TryGetValue(uid, out var s) && S(s, "DeviceID") != device && !q.B("isOverrideAlreadyLoggedIn"))
        return LoginFailed(409, $"Already logged-in to device {S(s, "DeviceID")}.");
    sessions[uid] = new JsonObject { ["DeviceID"] = device, ["WarehouseID"] = 0 };
    return Json(new JsonObject
    {
        ["APIVersionNumber"] = apiVersion,
        ["APPUpdateURL"] = cfg["appUpdateUrl"] ?? $"{q.Http.Request.Scheme}://{q.Http.Request.Host}/",
        ["IsRelease"] = isRelease,
        ["ModuleExpiryDate"] = null,
        ["SessionOptions"] = S(q.User, "SessionOptions") ?? ""
    });
}, anon: true);

Get("WAB/QueryLogin", q =>
{
    var wid = q.L("warehouseID");
    var wh = Rows("warehouses").FirstOrDefault(w => L(w, "WarehouseID") == wid);
    if (wh == null || !Rows("userWarehouses").Any(w => L(w, "uid") == L(q.User, "UserID") && L(w, "wid") == wid && B(w, "en")))
        return Results.Text($"User {S(q.User, "Username")} has no access to warehouse {wid}.", "text/plain", Encoding.UTF8, 422);
    if (sessions.TryGetValue(L(q.User, "UserID"), out var s)) { s["WarehouseID"] = wid; s["AppVersionNo"] = q.Q("appVersionNo"); }
    var company = Rows("companies").FirstOrDefault(c => L(c, "CompanyID") == L(q.User, "CompanyID"));
    return Json(new JsonObject
    {
        ["UserID"] = L(q.User, "UserID"), ["Username"] = S(q.User, "Username"),
        ["CompanyID"] = L(q.User, "CompanyID"), ["CompanyName"] = S(company, "CompanyName"),
        ["WarehouseID"] = wid, ["WarehouseName"] = S(wh, "Name"),
        ["IntegratedUserNameEncrypted"] = S(q.User, "IntegratedUserNameEncrypted"),
        ["SessionOptions"] = S(q.User, "SessionOptions") ?? "", ["IsLoginSuccess"] = true
    });
});

// Ends the user's login unless another device has taken it over since.
Post("WAB/LogoutCurrentUser", q =>
{
    var uid = L(q.User, "UserID");
    var device = q.Http.Request.Headers["DeviceID"].ToString();
    if (sessions.TryGetValue(uid, out var s) && (device == "" || S(s, "DeviceID") == device)) sessions.Remove(uid);
    return Results.Ok();
});

// The server's own assemblies (those in its folder).
Get("WAB/GetServerAssemblies", q => List(AppDomain.CurrentDomain.GetAssemblies()
    .Where(a => !a.IsDynamic && a.Location != "" && Path.GetDirectoryName(a.Location) == Path.GetDirectoryName(AppContext.BaseDirectory + "x"))
    .Select(a => new JsonObject
    {
        ["AssemblyName"] = a.GetName().Name, ["AssemblyVersion"] = a.GetName().Version?.ToString(),
        ["LastWriteDateTime"] = File.GetLastWriteTime(a.Location).ToString("yyyy-MM-dd HH:mm:ss")
    })), anon: true);

Get("WAB/GetServiceStatus", q => Service(q.Q("ServiceName"), false));
Get("WAB/StartService", q => Service(q.Q("ServiceName"), true));
IResult Service(string name, bool start)
{
    var services = db["services"].AsObject();
    if (name == null || !services.ContainsKey(name)) return Err(422, $"Service '{name}' is not installed.");
    if (start) services[name] = "Running";
    return Json(JsonValue.Create(S(services, name)));
}

// ---- Users, warehouses, settings ----

JsonObject UserWarehouse(JsonObject row) => new()
{
    ["id"] = L(row, "id"), ["uid"] = L(row, "uid"), ["wid"] = L(row, "wid"), ["en"] = B(row, "en"), ["df"] = B(row, "df"),
    ["wn"] = S(Rows("warehouses").FirstOrDefault(w => L(w, "WarehouseID") == L(row, "wid")), "Name")
};
Get("WAB/GetObbezoWABUserWarehouses", q =>
{
    var user = Rows("users").FirstOrDefault(u => L(u, "CompanyID") == L(q.User, "CompanyID") && string.Equals(S(u, "Username"), q.Q("username"), StringComparison.OrdinalIgnoreCase));
    if (user == null) return Err(404, $"User '{q.Q("username")}' not found.");
    return List(Rows("userWarehouses").Where(w => L(w, "uid") == L(user, "UserID") && B(w, "en")).Select(UserWarehouse));
});
Get("WAB/GetAllObbezoWABUserWarehouses", q => List(Rows("warehouses").Select(w => UserWarehouse(new JsonObject
{
    ["uid"] = L(q.User, "UserID"), ["wid"] = L(w, "WarehouseID"), ["en"] = true,
    ["df"] = Rows("userWarehouses").Any(x => L(x, "uid") == L(q.User, "UserID") && L(x, "wid") == L(w, "WarehouseID") && B(x, "df"))
}))));

// Company settings, then the user's own (its permissions) and its default printers under the keys the app keeps them.
Get("WAB/GetSettings", q =>
{
    var values = Rows("settings").ToDictionary(s => S(s, "Key"), s => S(s, "Value"));
    foreach (var (k, v) in q.User["Settings"]?.AsObject() ?? []) values[k] = v?.ToString();
    var printers = q.User["DefaultPrinters"]?.AsObject() ?? [];
    foreach (var (k, p) in new[] { ("DefaultUserLabelPrinter", "DefaultLabelPrinter"), ("DefaultUserPackingListPrinter", "DefaultPackingListPrinter"),
                                   ("DefaultUserDespatchPrinter", "DefaultDespatchNotePrinter"), ("DefaultUserCourierLabelPrinter", "DefaultCourierLabelPrinter") })
        if (printers[p] != null) values[k] = S(printers, p);
    return List(values.Select(kv => new JsonObject { ["Key"] = kv.Key, ["Value"] = kv.Value }));
});

Get("WAB/GetPrinterList", q => List(Rows("printers").Select(p => JsonValue.Create(S(p, "Name")))));
Post("WAB/UpdateUserDefaultPrinters", q =>
{
    var names = new[] { "DefaultLabelPrinter", "DefaultPackingListPrinter", "DefaultDespatchNotePrinter", "DefaultCourierLabelPrinter" }.ToDictionary(p => p, p => S(q.Body, p));
    var unknown = names.Values.FirstOrDefault(n => !string.IsNullOrEmpty(n) && !Rows("printers").Any(x => S(x, "Name") == n));
    if (unknown != null) return Err(422, $"Printer '{unknown}' not found.");
    q.User["DefaultPrinters"] = new JsonObject(names.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode)kv.Value)));
    return Results.Ok();
});

// ---- Zones ----

JsonObject Zone(JsonObject zone, string user) => new() { ["id"] = L(zone, "id"), ["nm"] = S(zone, "nm"), ["unm"] = user };
Get("WAB/GetObbezoWABZones", q => List(Rows("zones").Select(z => Zone(z, null))));
Get("WAB/GetObbezoWABZoneUsers", q => List(Rows("zoneUsers").Select(zu => Zone(Rows("zones").First(z => L(z, "id") == L(zu, "id")), S(zu, "unm")))));
Get("WABSOP/GetUsersCurrentZones", q => List(Rows("zoneUsers").Where(zu => S(zu, "unm") == S(q.User, "Username"))
    .Select(zu => Zone(Rows("zones").First(z => L(z, "id") == L(zu, "id")), S(zu, "unm")))));
Post("WABSOP/PostUserCurrentZones", q =>
{
    var ids = q.Body?["ObbezoWABZoneIDs"]?.AsArray().Select(i => (long)i).ToList() ?? [];
    var missing = ids.FirstOrDefault(i => !Rows("zones").Any(z => L(z, "id") == i));
    if (missing != 0) return Err(404, $"Zone {missing} not found.");
    var zoneUsers = db["zoneUsers"].AsArray();
    foreach (var zu in zoneUsers.Where(zu => S(zu, "unm") == S(q.User, "Username")).ToList()) zoneUsers.Remove(zu);
    foreach (var i in ids) zoneUsers.Add(new JsonObject { ["id"] = i, ["unm"] = S(q.User, "Username") });
    return Results.Ok();
});

// ---- Reference data the app caches after login ----

Get("WAB/GetBarcodes", q => List(Rows("barcodes")));
Get("WAB/GetStockBarcode", q => List(Rows("barcodes").Where(b => string.Equals(S(b, "v"), q.Q("Barcode")?.Trim(), StringComparison.OrdinalIgnoreCase))));
Get("WAB/GetLabelDefinitions", q => List(Rows("labelDefinitions")));
Get("WABCourier/GetCouriers", q => List(Rows("couriers")));
Get("WABSOP/GetCountryCodes", q => List(Rows("countryCodes")));
Get("WABSOP/GetSOPAnalysisCodes", q => List(Rows("analysisCodes")));
Get("WABStockItem/GetProductGroupAttributes", q => List(Rows("productGroupAttributes")));
Get("WABInternalArea/GetInternalAreas", q => List(Rows("internalAreas")));
Get("WABWriteOffCategory/GetWriteOffCategories", q => List(Rows("writeOffCategories")));
// The stock items held in the warehouse (a stock item row lists its warehouses in "_wids").
Get("WABStockItem/GetStockItemsBasic", q =>
{
    var wid = q.L("WarehouseID");
    if (!Rows("warehouses").Any(w => L(w, "WarehouseID") == wid)) return Err(404, $"Warehouse {wid} not found.");
    return List(Rows("stockItems").Where(si => si["_wids"]?.AsArray().Any(w => (long)w == wid) == true));
});

app.Run();

// A row as sent: a copy without the server's own fields (names starting with "_").
static JsonNode Pub(JsonNode n)
{
    var c = n?.DeepClone();
    Strip(c);
    return c;
    static void Strip(JsonNode n)
    {
        if (n is JsonObject o)
        {
            foreach (var k in o.Select(p => p.Key).Where(k => k.StartsWith('_')).ToList()) o.Remove(k);
            foreach (var p in o) Strip(p.Value);
        }
        else if (n is JsonArray a) foreach (var x in a) Strip(x);
    }
}
static string S(JsonNode o, string k) => o?[k] is JsonValue v ? v.ToString() : null;
static long L(JsonNode o, string k) => long.TryParse(S(o, k), out var v) ? v : 0;
static bool B(JsonNode o, string k) => bool.TryParse(S(o, k), out var v) && v;

// One request: the query (keys matched without case, as the client's case varies), the user, the JSON body.
record Req(HttpContext Http, JsonObject User, JsonNode Body)
{
    public string Q(string key) => Http.Request.Query.TryGetValue(key, out var v) ? v.ToString() : null;
    public long L(string key) => long.TryParse(Q(key), out var v) ? v : 0;
    public bool B(string key) => bool.TryParse(Q(key), out var v) && v;
}
