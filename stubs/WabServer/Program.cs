// Stands in for the WAB web API server that the app's REST client (003_ObbezoWMModels/src/Web/RestService*.cs) calls:
// /api/{Controller}/{Action} on JSON rows in the client's wire names, loaded from data/*.json (one file per table) at
// start and kept in memory. Options (command line --key value, or environment WAB_KEY): data (seed folder),
// apiVersion and isRelease (the login reply; they must match the client build), appUpdateUrl.
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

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

// "{controller}/{action}", and "WABWorksOrder/WorksOrderLines/warehouse/{warehouseid}" (its id read as a query key).
app.Map("/api/{controller}/{action}/{*rest}", async (HttpContext http, string controller, string action, string rest) =>
{
    var key = rest?.StartsWith("warehouse/") == true ? $"{controller}/{action}/warehouse" : rest == null ? $"{controller}/{action}" : "";
    if (!routes.TryGetValue($"{http.Request.Method} {key}", out var route))
        return Err(404, $"No HTTP resource was found that matches the request URI '{http.Request.Path}'.");
    var user = Auth(http.Request) ?? (route.Anon ? new JsonObject() : null);
    if (user == null || user.Count == 0 && !route.Anon)
        return Err(401, "Authorization has been denied for this request.");
    var raw = new MemoryStream();
    await http.Request.Body.CopyToAsync(raw);
    var text = http.Request.ContentType?.StartsWith("multipart/") == true ? "" : Encoding.UTF8.GetString(raw.ToArray());
    lock (db)
    {
        try { return route.Run(new Req(http, user, text.Trim() == "" ? null : JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }), raw.ToArray())); }
        catch (Exception ex) { return Err(500, ex.Message); }
    }
});
app.MapFallback((HttpContext http) => Err(404, $"No HTTP resource was found that matches the request URI '{http.Request.Path}'."));

// ---- Login, version, log out ----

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

Get("WAB/GetAppUpdateURL", q => Json(JsonValue.Create(cfg["appUpdateUrl"] ?? $"{q.Http.Request.Scheme}://{q.Http.Request.Host}/")), anon: true);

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

// ---- Stock engine: bin items hold the stock of an item in a bin ("qis"), traceable bin items
// the batch/serial part of it ("_q"), allocations reserve part of a bin item (or of one traceable, "_tbiid"), box items
// put part of a bin item into a shipping container ("_pid"). Output adds what is derived: "aw", "qav", "qa", "cb". ----

string[] sctNames = ["Bag", "Box", "Pallet", "Container", "Vehicle", "Tote"];
int Sct(string name) => Array.FindIndex(sctNames, n => Same(n, name));   // -1: None or any other name (no filter)
JsonArray T(string table) => (db.TryGetValue(table, out var t) ? t : db[table] = new JsonArray()).AsArray();
long NextId(string table, string key) => Rows(table).Select(r => L(r, key)).DefaultIfEmpty().Max() + 1;
JsonObject Add(string table, JsonObject row) { T(table).Add(row); return row; }
void Drop(string table, Func<JsonObject, bool> where) { foreach (var r in Rows(table).Where(where).ToList()) T(table).Remove(r); }
JsonObject Find(string table, string key, long id) => Rows(table).FirstOrDefault(r => L(r, key) == id);
JsonObject Item(long siid) => Find("stockItems", "sid", siid);
string Setting(string key) => S(Rows("settings").FirstOrDefault(s => S(s, "Key") == key), "Value");
// The warehouse sent, else the login's (QueryLogin), else the user's default one.
long Wid(Req q) => q.L("warehouseID") is var w && w > 0 ? w : L(sessions.GetValueOrDefault(L(q.User, "UserID")), "WarehouseID") is var s && s > 0 ? s
    : L(Rows("userWarehouses").FirstOrDefault(x => L(x, "uid") == L(q.User, "UserID") && B(x, "df")), "wid");
IEnumerable<JsonObject> Traces(long biid) => Rows("traceableItems").Where(t => L(t, "_biid") == biid);
IEnumerable<JsonObject> Allocs(long biid, long tbiid = -1) => Rows("allocations").Where(a => L(a, "_biid") == biid && (tbiid < 0 || L(a, "_tbiid") == tbiid));
decimal Allocated(long biid, long tbiid = -1) => Allocs(biid, tbiid).Sum(a => D(a, "Quantity"));
JsonObject BinOut(JsonObject bi) { var o = Pub(bi).AsObject(); (o["aw"], o["cq"]) = (Allocated(L(bi, "biid")), D(bi, "qis")); return o; }
JsonObject TraceOut(JsonObject t, decimal? selected = null)
{
    var bi = Find("binItems", "biid", L(t, "_biid"));
    var o = Pub(t).AsObject();
    var a = Allocated(L(bi, "biid"), L(t, "tbiid"));
    (o["qav"], o["qa"], o["cb"], o["qs"]) = (D(t, "_q") - a, a, BinOut(bi), selected ?? 0);
    o["aidl"] = new JsonArray(Allocs(L(bi, "biid"), L(t, "tbiid")).Select(Pub).ToArray());
    o["Attr"] = new JsonArray(Rows("batchAttributes").Where(x => L(x, "tiid") == L(t, "tiid")).Select(Pub).ToArray());
    return o;
}
// A BinItemSelection row: stock of a bin item, "sqr" the quantity it offers.
JsonObject Sel(JsonObject bi, decimal qty, JsonObject extra = null)
{
    var o = new JsonObject
    {
        ["bi"] = BinOut(bi), ["wid"] = L(bi, "_wid"), ["StockItemID"] = L(bi, "siid"), ["StockItem"] = Pub(Item(L(bi, "siid"))),
        ["sqr"] = qty, ["sct"] = 99, ["irb"] = Same(S(bi, "n"), Setting("InspectionRequiredBin")), ["TraceableItems"] = new JsonArray()
    };
    foreach (var (k, v) in extra ?? []) o[k] = v?.DeepClone();
    return o;
}
JsonObject BoxSel(JsonObject b)
{
    var c = Find("shippingContainers", "pid", L(b, "_pid"));
    var t = Find("traceableItems", "tbiid", L(b, "_tbiid"));
    var a = Allocs(L(b, "_biid")).FirstOrDefault(x => L(x, "_pid") == L(b, "_pid"));   // what the box was packed for
    return Sel(Find("binItems", "biid", L(b, "_biid")), D(b, "q"), new()
    {
        ["fid"] = L(a, "_lid"), ["ar"] = S(a, "Reference"), ["biid"] = L(b, "id"), ["pid"] = L(c, "pid"), ["pno"] = S(c, "n"), ["bsr"] = S(c, "sr"), ["sct"] = L(c, "sc"), ["iplp"] = B(c, "islp"),
        ["TraceableItems"] = new JsonArray(t == null ? [] : [TraceOut(t, D(b, "q"))])
    });
}
IEnumerable<JsonObject> AllocSel(JsonObject a) => [Sel(Find("binItems", "biid", L(a, "_biid")), D(a, "Quantity"), new() { ["aid"] = L(a, "AllocationID"), ["a"] = Pub(a), ["ar"] = S(a, "Reference") })];
// The stock of a bin item as selections: its free part, each allocation, each box it is in.
IEnumerable<JsonObject> StockRows(JsonObject bi, bool freeOnly)
{
    var boxes = Rows("boxItems").Where(b => L(b, "_biid") == L(bi, "biid")).ToList();
    var free = D(bi, "qis") - boxes.Sum(b => D(b, "q")) - Allocated(L(bi, "biid"));
    var rows = free > 0 || D(bi, "qis") == 0 ? [Sel(bi, Math.Max(free, 0))] : new List<JsonObject>();
    return freeOnly ? rows : rows.Concat(Allocs(L(bi, "biid")).SelectMany(AllocSel)).Concat(boxes.Select(BoxSel));
}
// A container's contents: its box items, each selected in full ("QuantitySelected").
JsonObject Container(JsonObject c) { var o = Pub(c).AsObject(); o["its"] = new JsonArray(Rows("boxItems").Where(b => L(b, "_pid") == L(c, "pid")).Select(b => { var s = BoxSel(b); s["QuantitySelected"] = D(b, "q"); return s; }).ToArray()); return o; }
JsonObject FindContainer(Req q, string number, long wid) => Rows("shippingContainers").FirstOrDefault(c => (Same(S(c, "n"), number) || Same(S(c, "d"), number))
    && (wid == 0 || L(c, "_wid") == wid) && (Sct(q.Q("ShippingContainerType")) < 0 || L(c, "sc") == Sct(q.Q("ShippingContainerType"))));

// The bin item of an item in a named bin of a warehouse, made when the bin exists ("Picked…"/"Packed…" staging bins are made too).
JsonObject BinItemFor(long wid, string name, long siid)
{
    var bin = Rows("bins").FirstOrDefault(b => L(b, "WarehouseID") == wid && Same(S(b, "Name"), name));
    if (bin == null && (name?.StartsWith("Picked") == true || name?.StartsWith("Packed") == true)) bin = Add("bins", new() { ["BinID"] = NextId("bins", "BinID"), ["WarehouseID"] = wid, ["Name"] = name });
    if (bin == null) return null;
    var bi = Rows("binItems").FirstOrDefault(b => L(b, "_wid") == wid && L(b, "siid") == siid && Same(S(b, "n"), S(bin, "Name")));
    if (bi != null) return bi;
    var wids = Item(siid)["_wids"].AsArray();
    if (!wids.Any(w => (long)w == wid)) wids.Add(wid);
    return Add("binItems", new() { ["biid"] = NextId("binItems", "biid"), ["n"] = S(bin, "Name"), ["siid"] = siid, ["qis"] = 0, ["bp"] = 9, ["_wid"] = wid });
}

// Moves a bin selection (BinSelectionRequest: b, q, s serials, a/aids allocations, biid box item) to a bin item, or out of
// stock when "to" is null. type: 0 bin quantity (allocations follow where the rest can't hold them), 1 the given
// allocations, 2 free stock only. toBox: the container the moved stock goes into. Returns the refusal, or null.
string Move(JsonNode f, JsonObject to, int type, long toBox = 0)
{
    var from = Find("binItems", "biid", L(f, "b"));
    if (from == null) return $"Bin item {L(f, "b")} not found.";
    var (item, q, biid) = (Item(L(from, "siid")), D(f, "q"), L(from, "biid"));
    var aids = Ids(f["aids"]).Append(L(f, "a")).Where(i => i > 0).ToHashSet();
    var serials = (f["s"] as JsonArray ?? []).Select(s => s.AsObject()).ToList();
    var box = L(f, "biid") > 0 ? Rows("boxItems").FirstOrDefault(b => L(b, "id") == L(f, "biid") && L(b, "_biid") == biid) : null;
    var boxed = box != null ? 0 : Rows("boxItems").Where(b => L(b, "_biid") == biid).Sum(b => D(b, "q"));
    var free = D(from, "qis") - Allocated(biid) - boxed;
    if (to == from) return "The stock is already in that bin.";
    if (to != null && L(to, "siid") != L(from, "siid")) return $"Bin item {L(to, "biid")} holds another stock item.";
    if (q <= 0) return "Enter a quantity.";
    if (q > D(from, "qis")) return $"Only {D(from, "qis")} of {S(item, "c")} in bin {S(from, "n")}.";
    if (q > D(from, "qis") - boxed) return $"{boxed} of {S(item, "c")} in bin {S(from, "n")} is in containers: scan the container.";
    if (L(f, "biid") > 0 && (box == null || D(box, "q") < q)) return $"Only {D(box, "q")} of {S(item, "c")} in that container.";
    if (type == 2 && q > free) return $"Only {free} of {S(item, "c")} in bin {S(from, "n")} is free.";
    var moving = type == 1 ? Allocs(biid).Where(a => aids.Contains(L(a, "AllocationID"))).ToList() : [];
    if (type == 1 && q > moving.Sum(a => D(a, "Quantity"))) return $"Only {moving.Sum(a => D(a, "Quantity"))} of {S(item, "c")} is allocated to that selection.";
    var rows = new List<(JsonObject Row, decimal Q)>();
    if (L(item, "tt") != 0)
    {
        foreach (var s in serials)
        {
            var sq = D(s, "q");
            var row = Traces(biid).FirstOrDefault(t => L(s, "tbi") > 0 && L(t, "tbiid") == L(s, "tbi") || Same(S(t, "id"), S(s, "id")));
            if (row == null || D(row, "_q") < sq) return $"{S(s, "id")}: only {D(row, "_q")} in bin {S(from, "n")}.";
            var held = Allocs(biid, L(row, "tbiid")).Where(a => type == 2 || type == 1 && !aids.Contains(L(a, "AllocationID"))).Sum(a => D(a, "Quantity"));
            if (D(row, "_q") - held < sq) return $"{S(s, "id")} is allocated to {string.Join(", ", Allocs(biid, L(row, "tbiid")).Select(a => S(a, "Reference")))}.";
            rows.Add((row, sq));
        }
        if (rows.Sum(r => r.Q) != q) return $"Batch/serial quantities ({rows.Sum(r => r.Q)}) must make up the quantity ({q}) of {S(item, "c")}.";
    }
    from["qis"] = D(from, "qis") - q;
    if (to != null) to["qis"] = D(to, "qis") + q;
    var map = new Dictionary<long, JsonObject>();   // traceable bin item moved -> its twin in the target
    foreach (var (row, sq) in rows)
    {
        row["_q"] = D(row, "_q") - sq;
        if (to == null) continue;
        var twin = Traces(L(to, "biid")).FirstOrDefault(t => L(t, "tiid") == L(row, "tiid"));
        if (twin == null) { twin = (JsonObject)row.DeepClone(); (twin["tbiid"], twin["_biid"], twin["_q"]) = (NextId("traceableItems", "tbiid"), L(to, "biid"), 0); Add("traceableItems", twin); }
        twin["_q"] = D(twin, "_q") + sq;
        map[L(row, "tbiid")] = twin;
    }
    void Shift(JsonObject a, decimal m)
    {
        if (m < D(a, "Quantity"))
        {
            var part = (JsonObject)a.DeepClone();
            (a["Quantity"], part["AllocationID"], part["Quantity"]) = (D(a, "Quantity") - m, NextId("allocations", "AllocationID"), m);
            a = Add("allocations", part);
        }
        if (to == null) { T("allocations").Remove(a); return; }
        a["_biid"] = L(to, "biid");
        if (L(a, "_tbiid") > 0) a["_tbiid"] = map.TryGetValue(L(a, "_tbiid"), out var r) ? L(r, "tbiid") : 0;
    }
    var left = q;
    foreach (var a in moving) { var m = Math.Min(left, D(a, "Quantity")); if (m > 0) Shift(a, m); left -= m; }
    foreach (var (row, _) in rows) foreach (var a in Allocs(biid, L(row, "tbiid")).ToList()) if (Allocated(biid, L(row, "tbiid")) > D(row, "_q")) Shift(a, D(a, "Quantity"));
    foreach (var a in Allocs(biid).Reverse().ToList()) if (Allocated(biid) > D(from, "qis")) Shift(a, Math.Min(D(a, "Quantity"), Allocated(biid) - D(from, "qis")));
    if (box != null) { box["q"] = D(box, "q") - q; if (D(box, "q") == 0) T("boxItems").Remove(box); }
    if (to != null && toBox > 0 && Find("shippingContainers", "pid", toBox) is { } c)
    {
        var tb = map.Values.FirstOrDefault() is { } tw && L(item, "tt") == 2 ? L(tw, "tbiid") : 0;
        var into = Rows("boxItems").FirstOrDefault(b => L(b, "_pid") == toBox && L(b, "_biid") == L(to, "biid") && L(b, "_tbiid") == tb)
            ?? Add("boxItems", new() { ["id"] = NextId("boxItems", "id"), ["_pid"] = toBox, ["_biid"] = L(to, "biid"), ["q"] = 0, ["_tbiid"] = tb });
        into["q"] = D(into, "q") + q;
        c["cb"] = S(to, "n");
    }
    return null;
}

// Books stock into a bin item; serials: [{id, q or qs, ubd, sbd, ar, Attr}]; dupOk: a serial may be in stock twice. Returns the refusal, or null.
string Receive(JsonObject bi, decimal q, IEnumerable<JsonObject> serials, bool dupOk = false)
{
    var item = Item(L(bi, "siid"));
    var list = serials.Select(s => (S: s, Q: s["qs"] != null ? D(s, "qs") : D(s, "q"))).ToList();
    if (q <= 0) return "Enter a quantity.";
    if (L(item, "tt") != 0)
    {
        if (list.Sum(s => s.Q) != q) return $"Batch/serial quantities ({list.Sum(s => s.Q)}) must make up the quantity ({q}) of {S(item, "c")}.";
        foreach (var (s, sq) in list)
        {
            var held = Rows("traceableItems").FirstOrDefault(t => Same(S(t, "id"), S(s, "id")) && D(t, "_q") > 0 && L(Find("binItems", "biid", L(t, "_biid")), "siid") == L(item, "sid"));
            if (string.IsNullOrWhiteSpace(S(s, "id"))) return $"A batch/serial number is required for {S(item, "c")}.";
            if (L(item, "tt") == 1 && (sq != 1 || held != null && !B(item, "adn") && !dupOk)) return sq != 1 ? $"Serial {S(s, "id")}: quantity must be 1." : $"Serial {S(s, "id")} is already in stock in bin {S(Find("binItems", "biid", L(held, "_biid")), "n")}.";
        }
    }
    bi["qis"] = D(bi, "qis") + q;
    foreach (var (s, sq) in list.Where(_ => L(item, "tt") != 0))
    {
        var same = Rows("traceableItems").FirstOrDefault(t => Same(S(t, "id"), S(s, "id")) && L(Find("binItems", "biid", L(t, "_biid")), "siid") == L(item, "sid"));
        var row = Traces(L(bi, "biid")).FirstOrDefault(t => Same(S(t, "id"), S(s, "id"))) ?? Add("traceableItems", new()
        {
            ["tbiid"] = NextId("traceableItems", "tbiid"), ["tiid"] = same != null ? L(same, "tiid") : Rows("traceableItems").Max(t => L(t, "tiid")) + 1, ["id"] = S(s, "id"),
            ["tt"] = L(item, "tt"), ["_q"] = 0, ["boq"] = sq, ["ar"] = S(s, "ar"), ["rd"] = DateTime.Now.ToString("s"), ["_biid"] = L(bi, "biid"),
            ["ubd"] = Date(S(s, "ubd")), ["sbd"] = Date(S(s, "sbd"))
        });
        row["_q"] = D(row, "_q") + sq;
        foreach (var a in (s["Attr"] as JsonArray ?? []).Select(a => a.AsObject()).Where(a => S(a, "t") != null))
        {
            var at = Rows("batchAttributes").FirstOrDefault(x => L(x, "tiid") == L(row, "tiid") && S(x, "t") == S(a, "t"))
                ?? Add("batchAttributes", new() { ["stiba"] = NextId("batchAttributes", "stiba"), ["iid"] = L(item, "sid"), ["tiid"] = L(row, "tiid"), ["idno"] = S(row, "id"), ["t"] = S(a, "t"), ["dv"] = S(a, "dv"), ["ic"] = B(a, "ic") });
            at["v"] = S(a, "v");
        }
    }
    return null;
}
static string Date(string d) => DateTime.TryParse(d, out var v) && v.Year > 1 ? v.ToString("s") : null;
void Log(Req q, string table, JsonObject row) { (row["User"], row["Time"]) = (S(q.User, "Username"), DateTime.Now.ToString("s")); Add(table, row); }
// Read-only view of the print log, the uploads, the stock movements and the NC tasks for the tests (no client route shows them): WABLog/Get?table=printLog|uploads|movements|ncTasks.
Get("WABLog/Get", q => q.Q("table") is "printLog" or "uploads" or "movements" or "ncTasks" ? List(Rows(q.Q("table"))) : Err(404, $"No log '{q.Q("table")}'."));

// Print requests go to the print log (printer, label, quantity); the user's default printer of that kind when none is named.
string Print(Req q, string printer, string kind, string label, decimal qty, string reference)
{
    printer = string.IsNullOrEmpty(printer) ? S(q.User["DefaultPrinters"], kind) : printer;
    if (string.IsNullOrEmpty(printer)) return $"No default {Regex.Replace(kind[7..], "(?<!^)([A-Z])", " $1").ToLower()} is set for user {S(q.User, "Username")}.";
    if (!Rows("printers").Any(p => S(p, "Name") == printer)) return $"Printer '{printer}' not found.";
    Log(q, "printLog", new() { ["Printer"] = printer, ["Label"] = label, ["Quantity"] = qty, ["Reference"] = reference });
    return null;
}
// A PrintLabelRequest on the wire: p printer, psup suppress, oid/l label, q labels, sc stock code, d description.
string PrintLabel(Req q, JsonNode r) => B(r, "psup") ? null : Print(q, S(r, "p"), "DefaultLabelPrinter",
    S(Find("labelDefinitions", "LabelDefinitionID", L(r, "oid")), "LabelName") ?? S(r?["l"]?[0], "LabelName")
        ?? S(Rows("labelDefinitions").FirstOrDefault(), "LabelName"),
    L(r, "q"), S(r, "sc") ?? S(r, "d"));
IResult Done(string err) => err == null ? Results.Ok() : Err(422, err);

// ---- B. Stock items, enquiry, traceables, images, bins ----

Get("WABStockItem/GetStockItemBasic", q =>
{
    var si = Item(q.L("StockItemID"));
    if (si == null) return Err(404, $"Stock item {q.Q("StockItemID")} not found.");
    var o = Pub(si).AsObject();
    o["BinItems"] = new JsonArray(Rows("binItems").Where(b => L(b, "siid") == L(si, "sid") && L(b, "_wid") == Wid(q)).Select(BinOut).ToArray());
    return Json(o);
});
JsonObject Balance(JsonObject si, long wid, string bin)
{
    var bis = Rows("binItems").Where(b => L(b, "siid") == L(si, "sid") && L(b, "_wid") == wid && (string.IsNullOrEmpty(bin) || Same(S(b, "n"), bin))).ToList();
    var al = bis.SelectMany(b => Allocs(L(b, "biid"))).ToList();
    decimal Of(int type) => al.Where(a => L(a, "AllocationType") == type).Sum(a => D(a, "Quantity"));
    var (qis, alloc) = (bis.Sum(b => D(b, "qis")), al.Sum(a => D(a, "Quantity")));
    return new()
    {
        ["WarehouseItemID"] = wid * 100000 + L(si, "sid"), ["StockItemID"] = L(si, "sid"), ["WarehouseName"] = S(Find("warehouses", "WarehouseID", wid), "Name"),
        ["Quantity"] = qis, ["InStock"] = qis, ["Allocated"] = alloc, ["AllocatedSOP"] = Of(1), ["AllocatedBOM"] = Of(3), ["AllocatedStock"] = alloc - Of(1) - Of(3), ["FreeStock"] = qis - alloc,
        ["OnOrder"] = OnOrder(L(si, "sid"), wid).Sum(p => D(p, "OutstandingQuantity")), ["Reserved"] = 0
    };
}
Get("WABStockItem/GetStockItemBalancesBasic", q => List(Rows("stockItems").Where(si => si["_wids"].AsArray().Any(w => (long)w == Wid(q))
    && (string.IsNullOrEmpty(q.Q("BinName")) || Rows("binItems").Any(b => L(b, "siid") == L(si, "sid") && L(b, "_wid") == Wid(q) && Same(S(b, "n"), q.Q("BinName")))))
    .Select(si => Balance(si, Wid(q), q.Q("BinName")))));
Get("WABStockItem/GetStockItemBalancesByItem", q => Item(q.L("StockItemID")) is { } si
    ? List(si["_wids"].AsArray().Select(w => Balance(si, (long)w, null))) : Err(404, $"Stock item {q.Q("StockItemID")} not found."));
Get("WABStockItem/GetBinItems", q => List(Rows("binItems").Where(b => L(b, "siid") == q.L("stockitemID") && L(b, "_wid") == Wid(q)).Select(BinOut)));
// Purchase order lines (docLines "PO") still to receive.
IEnumerable<JsonObject> OnOrder(long siid, long wid) => Rows("docLines").Where(l => S(l, "_doc") == "PO" && L(l, "siid") == siid && D(l, "q") > D(l, "_qd"))
    .Select(l => (L: l, P: Find("purchaseOrders", "POPOrderReturnID", L(l, "_hid")))).Where(x => L(x.P, "_wid") == wid).Select(x => new JsonObject
    {
        ["POPOrderReturnLineID"] = L(x.L, "id"), ["StockItemID"] = siid, ["WarehouseID"] = wid, ["WarehouseName"] = S(Find("warehouses", "WarehouseID", wid), "Name"),
        ["DocumentNo"] = S(x.P, "DocumentNo"), ["SupplierAccountName"] = S(x.P, "SupplierName"), ["SupplierDocumentNo"] = S(x.P, "SupplierDocumentNo"),
        ["DocumentDate"] = S(x.P, "_date"), ["LineQuantity"] = D(x.L, "q"), ["OutstandingQuantity"] = D(x.L, "q") - D(x.L, "_qd")
    });
Get("WABPOP/GetPOPOnOrder", q => List(OnOrder(q.L("StockItemID"), Wid(q))));

IEnumerable<JsonObject> InWarehouse(IEnumerable<JsonObject> traces, long wid) => traces.Where(t => L(Find("binItems", "biid", L(t, "_biid")), "_wid") == wid);
long ItemOf(JsonObject t) => L(Find("binItems", "biid", L(t, "_biid")), "siid");
Get("WABStockItem/GetTraceableItems", q =>
{
    var aids = Ids(q.Q("AllocationIDs")).ToHashSet();
    return List(InWarehouse(Rows("traceableItems"), Wid(q)).Where(t => D(t, "_q") > 0 && ItemOf(t) == q.L("StockItemID")
        && (string.IsNullOrEmpty(q.Q("BinName")) || Same(S(Find("binItems", "biid", L(t, "_biid")), "n"), q.Q("BinName")))
        && (aids.Count == 0 || Allocs(L(t, "_biid"), L(t, "tbiid")).Any(a => aids.Contains(L(a, "AllocationID"))))).Select(t => TraceOut(t)));
});
Get("WABStockItem/GetTraceableItemsByIdentificationNo", q => List(InWarehouse(Rows("traceableItems"), Wid(q))
    .Where(t => Same(S(t, "id"), q.Q("IdentificationNo")) && D(t, "_q") > 0 && (q.L("StockItemID") == 0 || ItemOf(t) == q.L("StockItemID"))).Select(t => TraceOut(t))));
Get("WABStockItem/GetAllocationTraceableItems", q => List(Rows("allocations").Where(a => Ids(q.Q("AllocationIDs")).Contains(L(a, "AllocationID")) && L(a, "_tbiid") > 0)
    .Select(a => { var o = TraceOut(Find("traceableItems", "tbiid", L(a, "_tbiid"))); o["said"] = L(a, "AllocationID"); return o; })));
Get("WABStockItem/GetTraceItemBatchAttributes", q => List(Rows("batchAttributes").Where(a => L(a, "iid") == q.L("StockItemID") && Same(S(a, "idno"), q.Q("IdentificationNo")))));
Get("WABStockItem/GetObbezoWABTraceableItem", q => List(Rows("traceableItems").Where(t => L(t, "tiid") == q.L("TraceableItemID")).GroupBy(t => L(t, "tiid")).Select(g => new JsonObject
{
    ["stiid"] = g.Key, ["iid"] = ItemOf(g.First()), ["tiid"] = g.Key, ["idno"] = S(g.First(), "id"),
    ["oo"] = g.First()["boq"] != null ? D(g.First(), "boq") : g.Sum(t => D(t, "_q")), ["ow"] = D(g.First(), "bw")
})));
Get("WABStockItem/GetStockInBinsWithName", q =>
{
    var (wid, name, type) = (Wid(q), q.Q("binName") ?? "", Sct(q.Q("ShippingContainerType")));
    if (name != "" && !Rows("bins").Any(b => L(b, "WarehouseID") == wid && Same(S(b, "Name"), name))) return Err(404, $"Bin '{name}' not found.");
    return List(Rows("binItems").Where(b => L(b, "_wid") == wid && (name == "" || Same(S(b, "n"), name)) && !(q.B("IsHideBinsWithZeroStock") && D(b, "qis") == 0))
        .SelectMany(b => StockRows(b, q.B("FreeStockOnly"))).Where(s => type < 0 || L(s, "pid") == 0 || L(s, "sct") == type));
});
Get("WABStockItem/GetStockForAllocations", q => List(Rows("allocations").Where(a => Ids(q.Q("AllocationIDs")).Contains(L(a, "AllocationID"))
    && L(Find("binItems", "biid", L(a, "_biid")), "_wid") == Wid(q)).SelectMany(AllocSel)));

// Item codes arrive escaped twice (Uri.EscapeDataString, then the query encoding): one unescape here.
JsonObject Image(Req q) => Rows("stockItemImages").FirstOrDefault(i => S(i, "ItemCode") == Uri.UnescapeDataString(q.Q("itemCode") ?? ""));
IResult ImageOf(Req q) => Rows("stockItems").Any(s => S(s, "c") == Uri.UnescapeDataString(q.Q("itemCode") ?? ""))
    ? Json(Image(q)?["Image"]?.DeepClone()) : Err(404, $"Stock item '{Uri.UnescapeDataString(q.Q("itemCode") ?? "")}' not found.");
Get("StockItemImages/GetDefaultImageByteArray", ImageOf);
Get("StockItemImages/GetDefaultThumbnailImageByteArray", ImageOf);
Post("StockItemImages/AddDefaultImage", q =>
{
    var code = Uri.UnescapeDataString(q.Q("itemCode") ?? "");
    var si = Rows("stockItems").FirstOrDefault(s => S(s, "c") == code);
    if (si == null) return Err(404, $"Stock item '{code}' not found.");
    var boundary = Microsoft.Net.Http.Headers.MediaTypeHeaderValue.Parse(q.Http.Request.ContentType).Boundary.ToString().Trim('"');
    var section = new Microsoft.AspNetCore.WebUtilities.MultipartReader(boundary, new MemoryStream(q.Raw)).ReadNextSectionAsync().Result;
    if (section == null) return Err(422, "No image was sent.");
    var ms = new MemoryStream();
    section.Body.CopyTo(ms);
    (Image(q) ?? Add("stockItemImages", new() { ["ItemCode"] = code }))["Image"] = Convert.ToBase64String(ms.ToArray());
    si["sie"] = true;
    return Results.Ok();
});

Post("WABWarehouse/CreateBinLocation", q =>
{
    var (wid, name, siid) = (L(q.Body, "WarehouseID"), S(q.Body, "BinName")?.Trim(), L(q.Body, "StockItemID"));
    if (Item(siid) == null) return Err(404, $"Stock item {siid} not found.");
    if (string.IsNullOrEmpty(name)) return Err(422, "Enter a bin name.");
    if (!Rows("bins").Any(b => L(b, "WarehouseID") == wid && Same(S(b, "Name"), name)))
    {
        var bin = Add("bins", new() { ["BinID"] = NextId("bins", "BinID"), ["WarehouseID"] = wid, ["Name"] = name });
        Add("barcodes", new() { ["i"] = NextId("barcodes", "i"), ["v"] = name, ["d"] = name, ["db"] = B(q.Body, "DespatchBin"), ["t"] = 3, ["ft"] = null, ["f"] = L(bin, "BinID") });
    }
    var bi = BinItemFor(wid, name, siid);
    bi["bp"] = L(q.Body, "BinAllocationPriority");
    return Json(L(bi, "biid"));
});
Post("WABWarehouse/ReportBinProblem", q =>
{
    if (Find("binItems", "biid", L(q.Body, "BinItemID")) is not { } bi) return Err(404, $"Bin item {L(q.Body, "BinItemID")} not found.");
    (bi["p"], bi["pr"]) = (B(q.Body, "IsProblem"), B(q.Body, "IsProblem") ? S(q.Body, "ProblemReason") : null);
    return Results.Ok();
});
// The bin item's allocation priority; with a bin name, that of every item's bin item of that name in the warehouse.
Post("WABStockItem/SetBinItem", q =>
{
    var bi = Find("binItems", "biid", q.L("BinItemID"));
    if (bi == null) return Err(404, $"Bin item {q.Q("BinItemID")} not found.");
    var name = q.Q("BinNameIfSetForAllStockItems");
    foreach (var b in string.IsNullOrEmpty(name) ? [bi] : Rows("binItems").Where(b => L(b, "_wid") == L(bi, "_wid") && Same(S(b, "n"), name))) b["bp"] = q.L("AllocationPriority");
    return Results.Ok();
});
// Gives numbers to stock in a bin that has none yet (the part of the bin item not held by traceable bin items).
Post("WABStockItem/AssignTraceableNumber", q =>
{
    foreach (var tn in q.Body?["tn"]?.AsArray() ?? [])
    {
        var bi = Find("binItems", "biid", L(tn, "b"));
        if (bi == null) return Err(404, $"Bin item {L(tn, "b")} not found.");
        var ids = tn["i"]?.AsArray().Select(i => i.AsObject()).ToList() ?? [];
        var untraced = D(bi, "qis") - Traces(L(bi, "biid")).Sum(t => D(t, "_q"));
        if (ids.Sum(i => D(i, "q")) > untraced) return Err(422, $"Only {untraced} in bin {S(bi, "n")} has no batch/serial number.");
        bi["qis"] = D(bi, "qis") - ids.Sum(i => D(i, "q"));
        if (Receive(bi, ids.Sum(i => D(i, "q")), ids) is { } err) { bi["qis"] = D(bi, "qis") + ids.Sum(i => D(i, "q")); return Err(422, err); }
    }
    return Results.Ok();
});
// A serial/batch may be taken from the bin when it is there, in that quantity, and not allocated elsewhere
// (AllocatedSerialValidationType 0 MustBeFree: not allocated at all). Refusals go back as the SerialSelection error.
JsonObject SerialFailure(JsonNode r, string id, decimal q)
{
    var (siid, biid, aids, vt) = (L(r, "StockItemID"), L(r, "BinItemID"), Ids(r["AllocationIDs"]).ToHashSet(), L(r, "AllocatedSerialValidationType"));
    JsonObject Fail(int status, decimal missing, IEnumerable<JsonObject> at) => new() { ["QuantityMissing"] = missing, ["IdentificationNo"] = id, ["Status"] = status, ["ActualLocations"] = new JsonArray(at.ToArray()) };
    JsonObject Loc(JsonObject t, JsonObject a = null) => new()
    {
        ["BinName"] = S(Find("binItems", "biid", L(t, "_biid")), "n"), ["BinItemID"] = L(t, "_biid"), ["Quantity"] = a != null ? D(a, "Quantity") : D(t, "_q"), ["AllocReference"] = S(a, "Reference")
    };
    var rows = Rows("traceableItems").Where(t => Same(S(t, "id"), id) && ItemOf(t) == siid).ToList();
    var stocked = rows.Where(t => D(t, "_q") > 0).ToList();
    var here = stocked.FirstOrDefault(t => biid == 0 || L(t, "_biid") == biid);
    if (rows.Count == 0 || stocked.Count == 0) return Fail(rows.Count == 0 ? 0 : 2, q, []);
    if (here == null || D(here, "_q") < q) return Fail(1, q - D(here, "_q"), stocked.Where(t => t != here).Select(t => Loc(t)));
    var blocking = Allocs(L(here, "_biid"), L(here, "tbiid")).Where(a => vt == 0 || !aids.Contains(L(a, "AllocationID"))).ToList();
    return D(here, "_q") - blocking.Sum(a => D(a, "Quantity")) >= q ? null : Fail(3, q - D(here, "_q") + blocking.Sum(a => D(a, "Quantity")), blocking.Select(a => Loc(here, a)));
}
IResult Serials(JsonNode r, IEnumerable<(string Id, decimal Q)> serials)
{
    var fails = serials.Select(s => SerialFailure(r, s.Id, s.Q)).Where(f => f != null).ToArray();
    return fails.Length == 0 ? Results.Ok() : Json(new JsonObject
    {
        ["Type"] = "SerialSelection", ["Message"] = $"{string.Join(", ", fails.Select(f => S(f, "IdentificationNo")))} cannot be used.",
        ["ItemID"] = L(r, "StockItemID"), ["BinName"] = S(r, "BinName"), ["SerialSelectionFailures"] = new JsonArray(fails)
    }, 422);
}
Post("WABStockItem/ValidateSerial", q => Serials(q.Body, [(S(q.Body, "IdentificationNo"), D(q.Body, "Quantity"))]));
Post("WABStockItem/ValidateSerials", q => Serials(q.Body, (q.Body?["IdentificationNoAndQuantity"]?.AsObject() ?? []).Select(kv => (kv.Key, decimal.Parse(kv.Value.ToString(), CultureInfo.InvariantCulture)))));
Post("WABPick/CreateStockBarcode", q =>
{
    var si = Item(q.L("ItemID"));
    if (si == null) return Err(404, $"Stock item {q.Q("ItemID")} not found.");
    if (Rows("barcodes").FirstOrDefault(b => Same(S(b, "v"), q.Q("barcode"))) is { } used) return Err(422, $"Barcode {q.Q("barcode")} is already used for {S(used, "d")}.");
    Add("barcodes", new() { ["i"] = NextId("barcodes", "i"), ["v"] = q.Q("barcode"), ["d"] = S(si, "c"), ["db"] = false, ["t"] = 1, ["ft"] = null, ["f"] = L(si, "sid") });
    return Results.Ok();
});
Post("WABPick/BinScanFailure", q => { Log(q, "binScanFailures", q.Body.DeepClone().AsObject()); return Results.Ok(); });

// ---- C. Transfers between bins, put-away, inspection, replenishment, transfer documents ----

string[] reasons = ["Putaway", "Enquiry", "Inspection", "StockTransfer", "PutBack", "Replenishment", "WarehouseToWarehouseStockTransfer", "WavePutAway", "SingleItemStockTransfer", "WorksOrderUnissue"];
JsonObject TransferDoc(long wid, long target, string number, long reason, string user)
{
    return Rows("transfers").FirstOrDefault(t => !string.IsNullOrEmpty(number) && S(t, "TransferNumber") == number) ?? Add("transfers", new()
    {
        ["ObbezoWABTransferID"] = NextId("transfers", "ObbezoWABTransferID"), ["TransferNumber"] = string.IsNullOrEmpty(number) ? $"TR-{NextId("transfers", "ObbezoWABTransferID"):0000}" : number,
        ["TransferCreatedDate"] = DateTime.Now.ToString("s"), ["Username"] = user, ["StatusID"] = 0, ["Status"] = 0, ["TargetWarehouseID"] = target > 0 ? target : wid, ["_wid"] = wid, ["_reason"] = reason
    });
}
void Completed(JsonObject tr) { if (Rows("transferItems").Where(i => L(i, "_trid") == L(tr, "ObbezoWABTransferID")).All(i => D(i, "_q") == 0)) (tr["StatusID"], tr["Status"]) = (1, 1); }
// One PostTransferStockRequest: from the bin selection "f" to bin "t" (in warehouse "twid", else the source's).
// A transfer item ("tiid") is put away by it; a transfer number, or a "Picked…" target, records it on a transfer document.
(string Err, JsonObject Transfer) TransferStock(Req q, JsonNode r)
{
    if (L(r, "ReasonForTransfer") == 9) return (UnIssue(q, L(r, "wolid") > 0 ? L(r, "wolid") : L(r?["f"], "wolid"), L(r?["f"], "b"), S(r, "t"), D(r?["f"], "q"), r?["f"]?["s"]), null);
    var from = Find("binItems", "biid", L(r?["f"], "b"));
    if (from == null) return ($"Bin item {L(r?["f"], "b")} not found.", null);
    var ti = L(r, "tiid") > 0 ? Find("transferItems", "tiid", L(r, "tiid")) : null;
    if (L(r, "tiid") > 0 && ti == null) return ($"Transfer item {L(r, "tiid")} not found.", null);
    var tr = ti != null ? Find("transfers", "ObbezoWABTransferID", L(ti, "_trid")) : null;
    if (ti != null && D(r["f"], "q") > D(ti, "_q")) return ($"Only {D(ti, "_q")} left to put away on {S(tr, "TransferNumber")}.", null);
    var wid = L(r, "twid") > 0 ? L(r, "twid") : ti != null ? L(tr, "TargetWarehouseID") : L(from, "_wid");
    var toBin = string.IsNullOrEmpty(S(r, "t")) ? S(ti, "tbnm") : S(r, "t");
    var to = BinItemFor(wid, toBin, L(from, "siid"));
    if (string.IsNullOrEmpty(toBin)) return ("Choose a target bin.", null);
    if (to == null) return ($"Bin '{toBin}' not found in {S(Find("warehouses", "WarehouseID", wid), "Name")}.", null);
    if (Move(r["f"], to, (int)L(r, "Type"), L(r, "tsscc")) is { } err) return (err, null);
    if (ti != null) { ti["_q"] = D(ti, "_q") - D(r["f"], "q"); Completed(tr); return (null, tr); }
    if (string.IsNullOrEmpty(S(r, "tn")) && !toBin.StartsWith("Picked") && wid == L(from, "_wid")) return (null, null);
    tr = TransferDoc(L(from, "_wid"), wid, S(r, "tn"), L(r, "ReasonForTransfer"), S(q.User, "Username"));
    Add("transferItems", new() { ["tiid"] = NextId("transferItems", "tiid"), ["_trid"] = L(tr, "ObbezoWABTransferID"), ["_biid"] = L(to, "biid"), ["_q"] = toBin.StartsWith("Picked") ? D(r["f"], "q") : 0 });
    return (null, tr);
}
IResult Transferred((string Err, JsonObject Transfer) r) => r.Err != null ? Err(422, r.Err) : Json(r.Transfer == null ? null : Pub(r.Transfer));
Post("WABStockItem/TransferStock", q => Transferred(TransferStock(q, q.Body)));
// Receipt requests: each item's PostTransferStockRequest. codes: the ReceiptResult values the calling screen reads for all, some
// (the rest refused) and none received (ReceiveTransferItems: Processed, PartialReceipt, NoItemsReceived; PickUpAllItemsInBin:
// SuccessCompleted, SuccessPartial, Insuccessful; TransferShippingContainer: Success, PartialSuccess, Error).
IResult Receipt(Req q, JsonNode items, (int All, int Some, int None) codes, Func<JsonNode, JsonNode> adjust = null)
{
    var errs = (items as JsonArray ?? []).Select(i => TransferStock(q, adjust?.Invoke(i["PostTransferStockRequest"]) ?? i["PostTransferStockRequest"]).Err).ToList();
    return Json(new JsonObject { ["Result"] = errs.All(e => e != null) ? codes.None : errs.Any(e => e != null) ? codes.Some : codes.All, ["Message"] = string.Join(" ", errs.Where(e => e != null)) });
}
Post("WABTransfer/ReceiveTransferItems", q => Receipt(q, q.Body?["ReceiptItems"], (11, 9, 7)));
Post("WABTransfer/PickUpAllItemsInBin", q => Receipt(q, q.Body?["ReceiptItems"], (13, 14, 6), r => { if (string.IsNullOrEmpty(S(r, "t"))) r["t"] = "Picked:Transfer"; return r; }));
Get("WABTransfer/GetTransfers", q => List(Rows("transfers").Where(t => L(t, "Status") == 0 && (L(t, "_wid") == Wid(q) || L(t, "TargetWarehouseID") == Wid(q))
    && (Array.IndexOf(reasons, q.Q("StockListReason")) < 0 || L(t, "_reason") == Array.IndexOf(reasons, q.Q("StockListReason"))))));
IResult TransferItems(JsonObject tr) => tr == null ? Err(404, "Transfer not found.") : List(Rows("transferItems").Where(i => L(i, "_trid") == L(tr, "ObbezoWABTransferID") && D(i, "_q") > 0)
    .Select(i => Sel(Find("binItems", "biid", L(i, "_biid")), D(i, "_q"), new() { ["tiid"] = L(i, "tiid"), ["tbnm"] = S(i, "tbnm") })));
Get("WABTransfer/GetTransferItems", q => TransferItems(Rows("transfers").FirstOrDefault(t => S(t, "TransferNumber") == q.Q("TransferNumber"))));
Get("WABStockItem/GetStockForWavePutAway", q => TransferItems(Find("transfers", "ObbezoWABTransferID", q.L("ObbezoWABTransferID"))));
// A put-away wave: stock in the receiving bin (setting ReceivePOsIntoBin) to put away into the given bins.
Post("WABStockItem/CreatePutAwayWave", q =>
{
    var (wid, items) = (L(q.Body, "wid"), q.Body?["i"]?.AsArray().Select(i => i.AsObject()).ToList() ?? []);
    var src = items.Select(i => (I: i, B: Rows("binItems").FirstOrDefault(b => L(b, "_wid") == wid && L(b, "siid") == L(i, "s") && Same(S(b, "n"), Setting("ReceivePOsIntoBin"))))).ToList();
    if (items.Count == 0) return Err(422, "Nothing to put away.");
    if (src.FirstOrDefault(x => x.B == null || D(x.B, "qis") - Allocated(L(x.B, "biid")) < D(x.I, "q")) is { I: not null } bad)
        return Err(422, $"Not enough {S(Item(L(bad.I, "s")), "c")} in bin {Setting("ReceivePOsIntoBin")}.");
    var tr = TransferDoc(wid, wid, S(q.Body, "tn"), L(q.Body, "ReasonForTransfer"), S(q.User, "Username"));
    foreach (var (i, b) in src) Add("transferItems", new() { ["tiid"] = NextId("transferItems", "tiid"), ["_trid"] = L(tr, "ObbezoWABTransferID"), ["_biid"] = L(b, "biid"), ["_q"] = D(i, "q"), ["tbnm"] = S(i, "bn") });
    return Json(Pub(tr));
});

Get("WABStockItem/GetInspectionStockAnalysisCodes", q => List(Rows("inspectionAnalysisCodes").Where(a => Same(S(a, "fcn"), q.Q("AnalysisCodeFriendlyClassName")))));
string Codes(JsonNode acl) => (acl as JsonArray ?? []).FirstOrDefault(a => B(a, "ism") && string.IsNullOrWhiteSpace(S(a, "v"))) is { } m ? $"{S(m, "fpn")} is required." : null;
Post("WABInspection/PassInspectedStock", q =>
{
    if (Codes(q.Body?["acl"]) is { } missing) return Err(422, missing);
    var r = TransferStock(q, q.Body);
    if (r.Err == null) Log(q, "inspections", new() { ["Result"] = "Pass", ["BinItemID"] = L(q.Body?["f"], "b"), ["Quantity"] = D(q.Body?["f"], "q"), ["ToBin"] = S(q.Body, "t"), ["acl"] = q.Body?["acl"]?.DeepClone() });
    return Done(r.Err);
});
// A fail moves the stock to the chosen bin item ("tbid"), or takes it out of stock when none is chosen.
Post("WABInspection/FailInspectedStock", q =>
{
    if (Codes(q.Body?["acl"]) is { } missing) return Err(422, missing);
    var to = L(q.Body, "tbid") > 0 ? Find("binItems", "biid", L(q.Body, "tbid")) : null;
    if (L(q.Body, "tbid") > 0 && to == null) return Err(404, $"Bin item {L(q.Body, "tbid")} not found.");
    var err = Move(q.Body, to, 0);
    if (err == null) Log(q, "inspections", new() { ["Result"] = "Fail", ["BinItemID"] = L(q.Body, "b"), ["Quantity"] = D(q.Body, "q"), ["ToBin"] = S(to, "n"), ["acl"] = q.Body?["acl"]?.DeepClone() });
    return Done(err);
});

// Replenishment: lines are picked from their bulk bin into "Picked:Replen", then put away into the replenished bin.
Get("WABStockItem/GetObbezoWABReplenishs", q => List(Rows("replenishments").Where(r => L(r, "wid") == Wid(q) && !B(r, "comp"))));
IEnumerable<JsonObject> Lines(Req q) => Rows("replenishmentLines").Where(l => L(l, "rid") == q.L("obbezoWABReplenishID"));
JsonObject LineSel(JsonObject l, JsonObject bi, decimal qty) => Sel(bi, qty, new() { ["tiid"] = L(l, "id"), ["tbnm"] = S(l, "rpbin"), ["tbid"] = L(l, "rpbid") });
Get("WABStockItem/GetObbezoWABReplenishToPick", q => List(Lines(q).Where(l => D(l, "qr") > D(l, "qp")).Select(l => LineSel(l, Find("binItems", "biid", L(l, "bkbid")), D(l, "qr") - D(l, "qp")))));
Get("WABStockItem/GetObbezoWABReplenishToPutAway", q => List(Lines(q).Where(l => D(l, "qp") > D(l, "_qa")).Select(l =>
{
    var rp = Find("binItems", "biid", L(l, "rpbid"));
    return LineSel(l, BinItemFor(L(rp, "_wid"), "Picked:Replen", L(l, "sid")), D(l, "qp") - D(l, "_qa"));
})));
IResult Replenish(Req q, string done, bool pick)
{
    var l = Find("replenishmentLines", "id", L(q.Body, "tiid"));
    if (l == null) return Err(404, $"Replenishment line {L(q.Body, "tiid")} not found.");
    var qty = D(q.Body?["f"], "q");
    var open = pick ? D(l, "qr") - D(l, "qp") : D(l, "qp") - D(l, "_qa");
    if (qty > open) return Err(422, $"Only {open} of {S(Item(L(l, "sid")), "c")} left to {(pick ? "pick" : "put away")}.");
    var from = Find("binItems", "biid", L(q.Body?["f"], "b"));
    var to = BinItemFor(L(from, "_wid"), pick ? "Picked:Replen" : S(q.Body, "t") ?? S(l, "rpbin"), L(l, "sid"));
    if (to == null) return Err(422, $"Bin '{S(q.Body, "t")}' not found.");
    if (Move(q.Body["f"], to, (int)L(q.Body, "Type")) is { } err) return Err(422, err);
    l[done] = D(l, done) + qty;
    var rep = Find("replenishments", "id", L(l, "rid"));
    rep["comp"] = Rows("replenishmentLines").Where(x => L(x, "rid") == L(rep, "id")).All(x => D(x, "_qa") >= D(x, "qr"));
    return Results.Ok();
}
Post("WABStockItem/PostReplenishmentPicked", q => Replenish(q, "qp", true));
Post("WABStockItem/PostReplenishmentPutAway", q => Replenish(q, "_qa", false));

// ---- D. Packages, boxes, shipping containers, labels ----

Get("WABStockItem/GetShippingContainer", q =>
{
    if (FindContainer(q, q.Q("boxNumber"), Wid(q)) is not { } c) return Err(404, $"{q.Q("ShippingContainerType")} {q.Q("boxNumber")} not found.");
    var o = Container(c);
    if (q.L("binItemID") > 0) o["its"] = new JsonArray(o["its"].AsArray().Where(i => L(i?["bi"], "biid") == q.L("binItemID")).Select(i => i.DeepClone()).ToArray());
    return Json(o);
});
Get("WABStockItem/GetShippingContainerDetails", q => FindContainer(q, q.Q("boxNumber"), Wid(q)) is { } c
    ? Json(Container(c)["its"]) : Err(404, $"{q.Q("ShippingContainerType")} {q.Q("boxNumber")} not found."));
// The highest numeric second reference among the containers that hold the batch/serial.
Get("WABStockItem/GetBoxSecondReference", q => Json(Rows("boxItems").Where(b => L(Find("traceableItems", "tbiid", L(b, "_tbiid")), "tiid") == q.L("TraceableItemID"))
    .Select(b => L(Find("shippingContainers", "pid", L(b, "_pid")), "sr")).DefaultIfEmpty().Max().ToString()));
Get("WABStockItem/GetBoxesNotDespatched", q => List(Rows("shippingContainers").Where(c => L(c, "soid") == q.L("sopOrderReturnID") && L(c, "drid") == 0).Select(Container)));
JsonObject NewContainer(Req q, string number, long type, long wid)
{
    var pid = NextId("shippingContainers", "pid");
    number = string.IsNullOrWhiteSpace(number) ? $"{(type is >= 0 and < 6 ? sctNames[type].ToUpper()[..3] : "BOX")}-{pid:0000}" : number;
    Add("barcodes", new() { ["i"] = NextId("barcodes", "i"), ["v"] = number, ["d"] = number, ["db"] = false, ["t"] = 5 + Math.Clamp(type, 0, 5), ["ft"] = null, ["f"] = pid });
    return Add("shippingContainers", new() { ["pid"] = pid, ["n"] = number, ["d"] = number, ["sr"] = "", ["sc"] = type, ["is"] = true, ["ic"] = false, ["islp"] = false, ["_wid"] = wid });
}
string Used(string number) => Rows("shippingContainers").Any(c => Same(S(c, "n"), number)) || Rows("barcodes").Any(b => Same(S(b, "v"), number)) ? $"Barcode {number} is already in use." : null;
Post("WABStockItem/CreateNewBox", q =>
{
    // The number of a container of that type gives that container (a scanned box or pallet); any other use refuses it.
    if (Rows("shippingContainers").FirstOrDefault(c => Same(S(c, "n"), q.Q("BarcodeValue")) && L(c, "sc") == Sct(q.Q("ShippingContainerType"))) is { } held) return Json(Container(held));
    if (!string.IsNullOrEmpty(q.Q("BarcodeValue")) && Used(q.Q("BarcodeValue")) is { } used) return Err(422, used);
    var c = NewContainer(q, q.Q("BarcodeValue"), Sct(q.Q("ShippingContainerType")), Wid(q));
    (c["sr"], c["soid"], c["_store"]) = (q.Q("Reference") ?? "", q.L("SOPOrderReturnID"), q.Q("StoreID"));
    return Json(Container(c));
});
Post("WABStockItem/CreateNewBoxes", q =>
{
    var list = q.Body?.AsArray().Select(c => c.DeepClone().AsObject()).ToList() ?? [];
    foreach (var c in list.Where(c => !B(c, "is") || L(c, "pid") == 0))
    {
        var made = NewContainer(q, B(c, "is") ? S(c, "n") : null, L(c, "sc"), Wid(q));
        (c["pid"], c["n"], c["d"], c["is"]) = (L(made, "pid"), S(made, "n"), S(made, "n"), true);
    }
    return Json(new JsonArray(list.ToArray()));
});
Post("WABStockItem/LinkPackageToSalesOrder", q =>
{
    var c = FindContainer(q, q.Q("BarcodeValue"), 0);
    if (c == null) return Err(404, $"{q.Q("ShippingContainerType")} {q.Q("BarcodeValue")} not found.");
    if (L(c, "soid") > 0 && L(c, "soid") != q.L("SOPOrderReturnID")) return Err(422, $"{S(c, "n")} is already linked to another sales order.");
    (c["soid"], c["sr"]) = (q.L("SOPOrderReturnID"), q.Q("Reference") ?? S(c, "sr"));
    return Json(Container(c));
});
// Saves containers' contents: one entry per line (container "pid" or number "n", bin item "bin", traceable "ti", quantity "q");
// the lines sent for a container replace what it held; dimensions and references are kept when sent (a zero is not sent).
Post("WABStockItem/PostShippingItemDetails", q =>
{
    foreach (var g in (q.Body?.AsArray() ?? []).Select(c => c.AsObject()).GroupBy(c => L(c, "pid") > 0 ? L(c, "pid").ToString() : S(c, "n")))
    {
        var first = g.First();
        var c = Find("shippingContainers", "pid", L(first, "pid")) ?? Rows("shippingContainers").FirstOrDefault(x => Same(S(x, "n"), S(first, "n")))
            ?? NewContainer(q, S(first, "n"), L(first, "sc"), Wid(q));
        foreach (var k in new[] { "sr", "h", "l", "wi", "we", "u", "d" }) if (first[k] != null && S(first, k) != "" && !(first[k] is JsonValue v && decimal.TryParse(v.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var z) && z == 0)) c[k] = first[k].DeepClone();
        var lines = g.Where(x => L(x, "bin") > 0 && D(x, "q") > 0).ToList();
        if (lines.Count == 0 && g.All(x => L(x, "bin") == 0)) continue;
        foreach (var x in lines)
        {
            var bi = Find("binItems", "biid", L(x, "bin"));
            if (bi == null) return Err(404, $"Bin item {L(x, "bin")} not found.");
            var elsewhere = Rows("boxItems").Where(b => L(b, "_biid") == L(bi, "biid") && L(b, "_pid") != L(c, "pid")).Sum(b => D(b, "q"));
            if (D(bi, "qis") - elsewhere < lines.Where(y => L(y, "bin") == L(x, "bin")).Sum(y => D(y, "q"))) return Err(422, $"Only {D(bi, "qis") - elsewhere} of {S(Item(L(bi, "siid")), "c")} in bin {S(bi, "n")} can go into {S(c, "n")}.");
        }
        var kept = Rows("boxItems").Where(b => L(b, "_pid") == L(c, "pid")).ToList();   // an amended line keeps its id (screens hold it), any other line gets its own
        var ids = kept.ToList();
        foreach (var x in lines) Add("boxItems", new()
        {
            ["id"] = ids.FirstOrDefault(b => L(b, "_biid") == L(x, "bin")) is { } k && ids.Remove(k) ? L(k, "id") : NextId("boxItems", "id"), ["_pid"] = L(c, "pid"), ["_biid"] = L(x, "bin"), ["q"] = D(x, "q"),
            ["_tbiid"] = L(Traces(L(x, "bin")).FirstOrDefault(t => L(t, "tiid") == L(x, "ti")), "tbiid")
        });
        foreach (var b in kept) T("boxItems").Remove(b);
        if (lines.Count > 0) c["cb"] = S(Find("binItems", "biid", L(lines[0], "bin")), "n");
    }
    return Results.Ok();
});
// Moves a container's contents into the bin that holds the container it is loaded onto.
Post("WABStockItem/LoadShippingContainerOnTo", q =>
{
    var (c, onto) = (Find("shippingContainers", "pid", L(q.Body, "sscid")), Find("shippingContainers", "pid", L(q.Body, "scotid")));
    if (c == null || onto == null) return Err(404, $"Shipping container {(c == null ? L(q.Body, "sscid") : L(q.Body, "scotid"))} not found.");
    if (c == onto) return Err(422, $"{S(c, "n")} cannot be loaded onto itself.");
    if (!B(c, "ic")) return Err(422, $"{S(c, "n")} is not closed.");
    foreach (var b in Rows("boxItems").Where(b => L(b, "_pid") == L(c, "pid")).ToList())
    {
        var bi = Find("binItems", "biid", L(b, "_biid"));
        if (string.IsNullOrEmpty(S(onto, "cb")) || Same(S(bi, "n"), S(onto, "cb"))) continue;
        var t = Find("traceableItems", "tbiid", L(b, "_tbiid"));
        var f = new JsonObject { ["b"] = L(bi, "biid"), ["q"] = D(b, "q"), ["biid"] = L(b, "id"), ["s"] = new JsonArray(t == null ? [] : [new JsonObject { ["tbi"] = L(t, "tbiid"), ["id"] = S(t, "id"), ["q"] = D(b, "q") }]) };
        if (Move(f, BinItemFor(L(bi, "_wid"), S(onto, "cb"), L(bi, "siid")), 0, L(c, "pid")) is { } err) return Err(422, err);
    }
    (c["_on"], c["cb"]) = (L(onto, "pid"), S(onto, "cb") ?? S(c, "cb"));
    return Results.Ok();
});
// A line of the container sent without its box item (one added on the amend page) is taken from the container's line of that bin item.
Post("WABStockItem/TransferShippingContainer", q => Find("shippingContainers", "pid", L(q.Body, "scid")) is null ? Err(404, $"Shipping container {L(q.Body, "scid")} not found.")
    : Receipt(q, q.Body?["ReceiptItems"], (12, 10, 4), r =>
    {
        if (L(r, "tsscc") == 0 && L(r?["f"], "pid") is var p && (p == 0 || p == L(q.Body, "scid"))) r["tsscc"] = L(q.Body, "scid");
        if (L(r?["f"], "biid") == 0 && L(r?["f"], "pid") == L(q.Body, "scid") && Rows("boxItems").FirstOrDefault(b => L(b, "_pid") == L(q.Body, "scid") && L(b, "_biid") == L(r["f"], "b")) is { } box) r["f"]["biid"] = L(box, "id");
        return r;
    }));
IResult Clear(IEnumerable<JsonObject> cs) { foreach (var c in cs.ToList()) { Drop("boxItems", b => L(b, "_pid") == L(c, "pid")); c["ic"] = false; } return Results.Ok(); }
Post("WABStockItem/ClearBox", q => Find("shippingContainers", "pid", q.L("ObbezoWABBoxID")) is { } c ? Clear([c]) : Err(404, $"Shipping container {q.Q("ObbezoWABBoxID")} not found."));
Post("WABStockItem/ClearBoxes", q => Clear(Rows("shippingContainers").Where(c => L(c, "soid") == q.L("sopOrderReturnID") && L(c, "drid") == 0)));
Post("WABStockItem/CloseBoxes", q =>
{
    foreach (var sc in q.Body?["ShippingContainers"]?.AsArray() ?? [])
    {
        var c = Find("shippingContainers", "pid", L(sc, "pid"));
        if (c == null) return Err(404, $"Shipping container {L(sc, "pid")} not found.");
        if (B(q.Body, "CreateCourierLabels") && Print(q, null, "DefaultCourierLabelPrinter", $"Courier Label {S(q.Body, "SelectedCourier")}", 1, S(c, "n")) is { } err) return Err(422, err);
        c["ic"] = true;
    }
    return Results.Ok();
});
Post("WABLabel/PrintLabels", q => Done((q.Body as JsonArray ?? []).Select(r => PrintLabel(q, r)).FirstOrDefault(e => e != null)));
IResult BoxLabels(Req q, Func<JsonNode, string> reference)
{
    var back = q.Body?.DeepClone() ?? new JsonObject();
    foreach (var r in back["bl"]?.AsArray() ?? [])
        if (!B(back, "psup") && !B(r, "psup") && Print(q, S(r, "p"), "DefaultLabelPrinter", S(Find("labelDefinitions", "LabelDefinitionID", L(r, "oid")), "LabelName") ?? "Box Label",
                Math.Max(1, L(r, "q")), reference(r)) is { } err) return Err(422, err);
    return Json(back);
}
Post("WABStockItem/PrintBoxLabels", q => BoxLabels(q, r => S(r, "d")));
Post("WABStockItem/PrintPackageContentLabels", q => BoxLabels(q, r => S(r, "d") ?? S(r, "sc")));
Post("WABStockItem/PrintPackagePackingList", q => Done((q.Body as JsonArray ?? []).Select(n => Print(q, null, "DefaultPackingListPrinter", "Packing List", 1, n?.ToString())).FirstOrDefault(e => e != null)));
Post("WABStockItem/PrintBoxSingleLabel", q => Find("shippingContainers", "pid", q.L("ObbezoWABBoxID")) is { } c
    ? Done(Print(q, null, "DefaultLabelPrinter", "Box Label", 1, $"{S(c, "n")} {q.Q("IdentificationNo")}".Trim())) : Err(404, $"Shipping container {q.Q("ObbezoWABBoxID")} not found."));

// ---- M. Add stock, internal issues and returns, write-offs, job costing ----

Post("WABStockItem/PostAddStock", q =>
{
    var (wid, siid) = (L(q.Body, "WarehouseID"), L(q.Body, "StockItemID"));
    if (Item(siid) == null) return Err(404, $"Stock item {siid} not found.");
    var bi = L(q.Body, "BinItemID") > 0 ? Find("binItems", "biid", L(q.Body, "BinItemID")) : BinItemFor(wid, S(q.Body, "BinName"), siid);
    if (bi == null) return Err(422, $"Bin '{S(q.Body, "BinName")}' not found.");
    var serials = (q.Body["TraceableItemBasics"] as JsonArray is { Count: > 0 } tb ? tb : q.Body["TraceableItems"] as JsonArray ?? []).Select(s => s.AsObject());
    if (Receive(bi, D(q.Body, "QuantitySelected"), serials) is { } err) return Err(422, err);
    if (L(q.Body?["Box"], "pid") is > 0 and var pid && Find("shippingContainers", "pid", pid) is { } c)
    {
        var one = serials.Count() == 1 ? Traces(L(bi, "biid")).FirstOrDefault(t => Same(S(t, "id"), S(serials.First(), "id"))) : null;
        Add("boxItems", new() { ["id"] = NextId("boxItems", "id"), ["_pid"] = pid, ["_biid"] = L(bi, "biid"), ["q"] = D(q.Body, "QuantitySelected"), ["_tbiid"] = L(one, "tbiid") });
        c["cb"] = S(bi, "n");
    }
    var guid = Guid.NewGuid().ToString();
    Log(q, "movements", new() { ["Type"] = "AddStock", ["BinItemID"] = L(bi, "biid"), ["Quantity"] = D(q.Body, "QuantitySelected"), ["Reference"] = S(q.Body, "Reference"), ["SecondReference"] = S(q.Body, "SecondReference"), ["SessionGuid"] = guid });
    return Json(new JsonObject { ["Result"] = 2, ["SessionGuid"] = guid, ["ForeignID"] = L(bi, "biid") });
});
// Issue (a 0) takes free stock out of the bin; return (a 1) books it back, to the job/project/area it went to.
Post("WABIssue/PostInternalIssue", q =>
{
    var b = q.Body;
    var bi = Find("binItems", "biid", L(b, "bid"));
    if (bi == null || L(bi, "siid") != L(b, "sid")) return Err(404, $"Bin item {L(b, "bid")} not found.");
    if (L(b, "iaid") > 0 && Find("internalAreas", "InternalAreaID", L(b, "iaid")) == null) return Err(404, $"Internal area {L(b, "iaid")} not found.");
    if (L(b, "jid") > 0 && Find("jobs", "SIJCJOBID", L(b, "jid")) == null) return Err(404, $"Job {L(b, "jid")} not found.");
    if (L(b, "chid") > 0 && Find("projectHeaders", "SIJCCHDID", L(b, "chid")) == null) return Err(404, $"Project header {L(b, "chid")} not found.");
    foreach (var (key, table, id, name) in new[] { ("pid", "jobPhases", "pid", "Phase"), ("stid", "jobStages", "sid", "Stage"), ("aid", "jobActivities", "aid", "Activity") })
        if (L(b, key) > 0 && L(Rows(table).FirstOrDefault(r => L(r, id) == L(b, key)), "jid") != L(b, "jid")) return Err(422, $"{name} {L(b, key)} is not part of job {L(b, "jid")}.");
    if (L(b, "iaid") == 0 && L(b, "jid") == 0 && L(b, "chid") == 0) return Err(422, "Choose an internal area, job or project header.");
    var serials = b["s"]?.AsArray() ?? [];
    var err = L(b, "a") == 1 ? Receive(bi, D(b, "q"), serials.Select(s => s.AsObject()))
        : Move(new JsonObject { ["b"] = L(bi, "biid"), ["q"] = D(b, "q"), ["s"] = serials.DeepClone() }, null, 2);
    if (err != null) return Err(422, err);
    var log = Pub(b).AsObject();
    log.Remove("s");
    log["Type"] = L(b, "a") == 1 ? "InternalReturn" : "InternalIssue";
    Log(q, "movements", log);
    return Results.Ok();
});
// Serials travel under "biid" and the box item under "s" (PostWriteOffRequest's wire names).
Post("WABWriteOffCategory/PostWriteOff", q =>
{
    var b = q.Body;
    if (Find("writeOffCategories", "WriteOffCategoryID", L(b, "wcid")) is not { } cat) return Err(422, "Choose a write-off category.");
    if (Find("binItems", "biid", L(b, "bid")) is not { } bi || L(bi, "siid") != L(b, "sid")) return Err(404, $"Bin item {L(b, "bid")} not found.");
    // Sent without a box item, stock held in a container in the bin is taken from the container's line when the loose stock is short.
    var box = L(b, "s") > 0 || Free(bi) >= D(b, "q") ? L(b, "s") : L(Rows("boxItems").FirstOrDefault(x => L(x, "_biid") == L(bi, "biid") && D(x, "q") >= D(b, "q")
        && (L(x, "_tbiid") == 0 || (b["biid"] as JsonArray ?? []).Any(s => Same(S(s, "id"), S(Find("traceableItems", "tbiid", L(x, "_tbiid")), "id"))))), "id");
    if (Move(new JsonObject { ["b"] = L(bi, "biid"), ["q"] = D(b, "q"), ["s"] = b["biid"]?.DeepClone(), ["biid"] = box }, null, 2) is { } err) return Err(422, err);
    Log(q, "movements", new() { ["Type"] = "WriteOff", ["Category"] = S(cat, "Name"), ["BinItemID"] = L(bi, "biid"), ["Quantity"] = D(b, "q"), ["Reference"] = S(b, "r"), ["SecondReference"] = S(b, "sr"), ["Date"] = S(b, "d") });
    return Results.Ok();
});
Get("WABJob/GetBasicJobSheets", q => List(Rows("jobs")));
Get("WABJob/GetProjectHeaders", q => List(Rows("projectHeaders")));
Get("WABJob/GetPhasesStagesActivities", q => Find("jobs", "SIJCJOBID", q.L("SiJcJobID")) is null ? Err(404, $"Job {q.Q("SiJcJobID")} not found.") : Json(new JsonObject
{
    ["p"] = new JsonArray(Rows("jobPhases").Where(r => L(r, "jid") == q.L("SiJcJobID")).Select(Pub).ToArray()),
    ["s"] = new JsonArray(Rows("jobStages").Where(r => L(r, "jid") == q.L("SiJcJobID")).Select(Pub).ToArray()),
    ["a"] = new JsonArray(Rows("jobActivities").Where(r => L(r, "jid") == q.L("SiJcJobID")).Select(Pub).ToArray())
}));

// ---- Documents. Headers live in their own tables; the lines of every kind in "docLines": _doc (SO sales
// order, SR sales return, PO purchase order, PR purchase return, ST stock transfer, WO works order, KIT), _hid the header,
// siid, q ordered, _qd done (despatched, received, returned, issued, consumed). An allocation of a line carries "_lid"; its
// bin says where it stands: a "Picked:…" bin is picked, a "Packed:…" bin (or "_pid", a container) packed. ----

JsonObject Line(long id) => Find("docLines", "id", id);
IEnumerable<JsonObject> LinesOf(string doc, long hid) => Rows("docLines").Where(l => S(l, "_doc") == doc && L(l, "_hid") == hid);
IEnumerable<JsonObject> LineAllocs(long lid) => Rows("allocations").Where(a => L(a, "_lid") == lid);
bool Picked(string bin) => bin?.StartsWith("Picked") == true;
bool Packed(string bin) => bin?.StartsWith("Packed") == true;
string BinOf(JsonObject a) => S(Find("binItems", "biid", L(a, "_biid")), "n");
decimal Open(JsonObject l) => D(l, "q") - D(l, "_qd");
decimal Free(JsonObject bi) => D(bi, "qis") - Allocated(L(bi, "biid")) - Rows("boxItems").Where(b => L(b, "_biid") == L(bi, "biid")).Sum(b => D(b, "q"));
string Now() => DateTime.Now.ToString("s");
string Code(long siid) => S(Item(siid), "c");
JsonObject So(long id) => Find("salesOrders", "id", id);
JsonObject SoByNo(string no) => Rows("salesOrders").FirstOrDefault(s => Same(S(s, "no"), no));
// What an allocation of the line is for: reference, second reference, type (0 stock, 1 SOP, 3 BOM).
(string Ref, string Second, int Type) DocRef(JsonObject l) => S(l, "_doc") switch
{
    "SO" => (S(So(L(l, "_hid")), "no"), S(So(L(l, "_hid")), "cn"), 1),
    "ST" => (S(Find("stockTransfers", "StockTransferID", L(l, "_hid")), "Reference"), S(Find("stockTransfers", "StockTransferID", L(l, "_hid")), "Destination"), 0),
    "WO" => (S(Find("worksOrders", "WorksOrderID", L(l, "_hid")), "WONumber"), "", 3),
    _ => (S(Find("kits", "KitID", L(l, "_hid")), "KitReference"), "", 0)
};
JsonObject NewAlloc(JsonObject bi, decimal q, JsonObject l, long tbiid = 0, (string Ref, string Second, int Type)? r = null)
{
    var (reference, second, type) = r ?? DocRef(l);
    return Add("allocations", new()
    {
        ["AllocationID"] = NextId("allocations", "AllocationID"), ["Quantity"] = q, ["Description"] = type switch { 1 => "Sales order", 3 => "Works order", _ => "Stock" },
        ["Reference"] = reference, ["SecondReference"] = second, ["Date"] = Now(), ["AllocationType"] = type, ["_biid"] = L(bi, "biid"), ["_lid"] = L(l, "id"), ["_tbiid"] = tbiid
    });
}
// Allocates what the line still lacks from free stock in the warehouse (bins by priority). Returns the quantity still lacking.
decimal AllocateLine(JsonObject l, long wid)
{
    var left = Open(l) - LineAllocs(L(l, "id")).Sum(a => D(a, "Quantity"));
    foreach (var bi in Rows("binItems").Where(b => L(b, "_wid") == wid && L(b, "siid") == L(l, "siid") && !Picked(S(b, "n")) && !Packed(S(b, "n")) && Free(b) > 0
                 && !Same(S(b, "n"), Setting("InspectionRequiredBin"))).OrderBy(b => L(b, "bp")).ToList())
    {
        if (left <= 0) break;
        var m = Math.Min(left, Free(bi));
        NewAlloc(bi, m, l);
        left -= m;
    }
    return Math.Max(left, 0);
}
// Serials for taking q from a bin item: those sent when they make up q, else the allocated ones (aids) first, then free ones.
JsonArray AutoSerials(JsonObject bi, decimal q, JsonNode given, ISet<long> aids)
{
    if (L(Item(L(bi, "siid")), "tt") == 0) return [];
    var sent = (given as JsonArray ?? []).Where(s => D(s, "q") > 0 && (!string.IsNullOrEmpty(S(s, "id")) || L(s, "tbi") > 0)).Select(s => s.DeepClone()).ToArray();
    if (sent.Sum(s => D(s, "q")) == q) return new JsonArray(sent);
    var (o, left, biid) = (new JsonArray(), q, L(bi, "biid"));
    foreach (var t in Traces(biid).OrderByDescending(t => Allocs(biid, L(t, "tbiid")).Any(a => aids.Contains(L(a, "AllocationID")))).ThenBy(t => S(t, "rd")))
    {
        var m = Math.Min(left, D(t, "_q") - Allocs(biid, L(t, "tbiid")).Where(a => !aids.Contains(L(a, "AllocationID"))).Sum(a => D(a, "Quantity")));
        if (m <= 0) continue;
        o.Add(new JsonObject { ["id"] = S(t, "id"), ["tbi"] = L(t, "tbiid"), ["q"] = m });
        if ((left -= m) == 0) break;
    }
    return o;
}
// Takes free stock of an item out of a warehouse: the serials sent where they are, else bins by priority.
string TakeFree(long wid, long siid, decimal q, JsonNode serials, List<JsonObject> taken = null)
{
    var inWh = Rows("binItems").Where(b => L(b, "_wid") == wid && L(b, "siid") == siid && !Picked(S(b, "n")) && !Packed(S(b, "n")) && !Same(S(b, "n"), Setting("InspectionRequiredBin"))).OrderBy(b => L(b, "bp")).ToList();
    if (L(Item(siid), "tt") != 0 && (serials as JsonArray)?.Count > 0)
    {
        foreach (var s in serials.AsArray())
        {
            var t = Find("traceableItems", "tbiid", L(s, "tbi")) is { } tb && D(tb, "_q") > 0 ? tb
                : Rows("traceableItems").FirstOrDefault(t => Same(S(t, "id"), S(s, "id")) && D(t, "_q") > 0 && inWh.Any(b => L(b, "biid") == L(t, "_biid")));
            if (t == null) return $"{S(s, "id")} of {Code(siid)} is not in stock in {S(Find("warehouses", "WarehouseID", wid), "Name")}.";
            var one = new JsonObject { ["id"] = S(t, "id"), ["tbi"] = L(t, "tbiid"), ["q"] = D(s, "q") };
            if (Move(new JsonObject { ["b"] = L(t, "_biid"), ["q"] = D(s, "q"), ["s"] = new JsonArray(one) }, null, 2) is { } err) return err;
            taken?.Add(new JsonObject { ["biid"] = L(t, "_biid"), ["q"] = D(s, "q"), ["s"] = new JsonArray(one.DeepClone()) });
        }
        return null;
    }
    if (inWh.Sum(Free) < q) return $"Only {inWh.Sum(Free)} of {Code(siid)} is free in {S(Find("warehouses", "WarehouseID", wid), "Name")}.";
    foreach (var bi in inWh)
    {
        var m = Math.Min(q, Free(bi));
        if (m <= 0) continue;
        var s = AutoSerials(bi, m, null, new HashSet<long>());
        if (Move(new JsonObject { ["b"] = L(bi, "biid"), ["q"] = m, ["s"] = s }, null, 2) is { } err) return err;
        taken?.Add(new JsonObject { ["biid"] = L(bi, "biid"), ["q"] = m, ["s"] = s.DeepClone() });
        if ((q -= m) == 0) break;
    }
    return null;
}
// Books stock into a named bin of a warehouse.
(string Err, JsonObject Bi) Book(long wid, string bin, long siid, decimal q, JsonNode serials, bool dupOk = false)
{
    var bi = BinItemFor(wid, bin, siid);
    if (bi == null) return ($"Bin '{bin}' not found in {S(Find("warehouses", "WarehouseID", wid), "Name")}.", null);
    return (Receive(bi, q, (serials as JsonArray ?? []).Where(s => s is JsonObject).Select(s => s.AsObject()), dupOk), bi);
}
IResult Upload(Req q, string kind, string id)
{
    var boundary = Microsoft.Net.Http.Headers.MediaTypeHeaderValue.Parse(q.Http.Request.ContentType ?? "").Boundary.ToString().Trim('"');
    var section = boundary == "" ? null : new Microsoft.AspNetCore.WebUtilities.MultipartReader(boundary, new MemoryStream(q.Raw)).ReadNextSectionAsync().Result;
    if (section == null) return Err(422, "No file was sent.");
    var ms = new MemoryStream();
    section.Body.CopyTo(ms);
    Log(q, "uploads", new() { ["Kind"] = kind, ["ForeignID"] = id, ["Length"] = ms.Length, ["Data"] = Convert.ToBase64String(ms.ToArray()) });
    return Results.Ok();
}
// A ReceiveListItem for a document line: what is still expected, the item, and (for receipts) its serials in transit.
JsonObject RecvLine(JsonObject l, decimal expected, JsonObject extra = null)
{
    var item = Item(L(l, "siid"));
    var o = new JsonObject
    {
        ["ForeignID"] = L(l, "id"), ["Code"] = S(item, "c"), ["Description"] = S(l, "d") ?? S(item, "n"), ["ReceiptType"] = 0, ["Type"] = L(l, "lt"),
        ["StockUnitExpectedQuantity"] = expected, ["StockItem"] = Pub(item), ["StockItemID"] = L(item, "sid"), ["QuantitySelected"] = 0, ["TraceableItems"] = new JsonArray(),
        ["PrintLabels"] = L(item, "tt") != 0, ["InspectionRequiredWhenReceive"] = B(l, "_insp") || B(item, "ir"), ["IsLimitToExpectedQuantity"] = !bool.TryParse(Setting("AllowOverReceive"), out var o2) || !o2,
        ["HasAttributes"] = Rows("productGroupAttributes").Any(a => L(a, "pgid") == L(item, "pgid")), ["poids"] = new JsonArray(L(l, "id")), ["bids"] = new JsonArray(), ["pno"] = "", ["DeliveryDate"] = l["pd"]?.DeepClone(),
        ["Preallocations"] = new JsonArray(Rows("preallocations").Where(p => L(p, "_lid") == L(l, "id")).Select(Pub).ToArray())
    };
    foreach (var (k, v) in extra ?? []) o[k] = v?.DeepClone();
    return o;
}

// ---- E. POP receiving, containers, POP returns ----

JsonObject Po(long id) => Find("purchaseOrders", "POPOrderReturnID", id);
JsonObject PoOut(JsonObject po)
{
    var lines = LinesOf(B(po, "_ret") ? "PR" : "PO", L(po, "POPOrderReturnID")).ToList();
    var o = Pub(po).AsObject();
    (o["SupplierGRNNo"], o["LinesStatus"], o["POPOrderReturnLines"]) = (null, lines.All(l => Open(l) <= 0) ? 2 : lines.Any(l => D(l, "_qd") > 0) ? 1 : 0, new JsonArray());
    o["RequestedDeliveryDates"] = new JsonArray(lines.Where(l => l["pd"] != null).Select(l => l["pd"].DeepClone()).ToArray());
    return o;
}
IEnumerable<JsonObject> Pos(Req q, bool ret) => Rows("purchaseOrders").Where(p => B(p, "_ret") == ret && L(p, "_wid") == Wid(q) && LinesOf(ret ? "PR" : "PO", L(p, "POPOrderReturnID")).Any(l => Open(l) > 0));
Get("WABPOP/GetPurchaseOrders", q => List(Pos(q, false).Select(PoOut)));
Get("WABPOP/GetPurchaseOrderReturns", q => List(Pos(q, true).Select(PoOut)));
IResult PoLines(Req q, string doc) => Po(q.L("POPOrderReturnID")) is null ? Err(404, $"Purchase order {q.Q("POPOrderReturnID")} not found.")
    : List(LinesOf(doc, q.L("POPOrderReturnID")).Where(l => Open(l) > 0).Select(l => RecvLine(l, Open(l))));
Get("WABPOP/GetPurchaseOrderLines", q => PoLines(q, "PO"));
Get("WABPOP/GetPurchaseOrderReturnLines", q => PoLines(q, "PR"));
Get("WABDistribution/GetObbezoDistContainers", q => List(Rows("distContainers").Where(c => L(c, "cs") < 3)));
// A container's lines of one supplier's orders, one per item: "poids" the order lines it covers, QuantityForContainer their total.
Get("WABPOP/GetPurchaseOrderLinesByContainer", q => List(Rows("docLines").Where(l => S(l, "_doc") == "PO" && L(l, "_dc") == q.L("ObbezoDistContainerID") && Open(l) > 0
        && L(Po(L(l, "_hid")), "_sid") == q.L("PLSupplierAccountID")).GroupBy(l => L(l, "siid"))
    .Select(g => RecvLine(g.First(), g.Sum(Open), new() { ["poids"] = new JsonArray(g.Select(l => JsonValue.Create(L(l, "id"))).ToArray()), ["QuantityForContainer"] = g.Sum(l => D(l, "q")) }))));
Get("WABPOP/GetPreAllocationsForPOLine", q => List(Rows("preallocations").Where(p => Ids(q.Q("POPOrderReturnLineIDs") ?? q.Q("POPOrderReturnLineID")).Contains(L(p, "_lid")))
    .Select(p => { var o = Pub(p).AsObject(); o["BinItemSelections"] = new JsonArray(); return o; })));
// Receives lines into the receipt bin (else the inspection bin when inspection is required, else ReceivePOsIntoBin); received
// stock fills the lines' pre-allocations. Refused lines are reported; all refused: 422.
IResult PopReceipt(Req q, bool container)
{
    var (errs, done, guid, pos) = (new List<string>(), new JsonArray(), Guid.NewGuid().ToString(), new HashSet<long>());
    bool.TryParse(Setting("AllowOverReceive"), out var over);
    foreach (var r in q.Body?["Lines"]?.AsArray() ?? [])
    {
        var lines = (container && r["POPOrderReturnLineIDs"] is JsonArray { Count: > 0 } ids ? Ids(ids) : [L(r, "POPOrderReturnLineID")]).Select(Line).Where(l => S(l, "_doc") == "PO").ToList();
        var qty = container ? D(r, "QuantityReceivedThisTime") : D(r, "Quantity");
        if (lines.Count == 0) { errs.Add($"Purchase order line {L(r, "POPOrderReturnLineID")} not found."); continue; }
        var po = Po(L(lines[0], "_hid"));
        if (qty > lines.Sum(Open) && !over) { errs.Add($"Only {lines.Sum(Open)} of {Code(L(lines[0], "siid"))} is expected on {S(po, "DocumentNo")}."); continue; }
        var bin = !string.IsNullOrEmpty(S(q.Body, "ReceiptBin")) ? S(q.Body, "ReceiptBin") : Setting(B(r, "InspectionRequired") ? "InspectionRequiredBin" : "ReceivePOsIntoBin");
        var (err, bi) = Book(L(po, "_wid"), bin, L(lines[0], "siid"), qty, r["Serials"]);
        if (err != null) { errs.Add(err); continue; }
        var left = qty;
        foreach (var l in lines) { var m = l == lines[^1] ? left : Math.Min(left, Open(l)); l["_qd"] = D(l, "_qd") + m; left -= m; pos.Add(L(l, "_hid")); }
        var free = qty;
        foreach (var p in Rows("preallocations").Where(p => lines.Any(l => L(l, "id") == L(p, "_lid")) && D(p, "Quantity") > D(p, "AllocatedQuantity")))
        {
            var m = Math.Min(free, D(p, "Quantity") - D(p, "AllocatedQuantity"));
            if (m <= 0) break;
            NewAlloc(bi, m, null, 0, (S(p, "OutDocumentNo"), S(p, "Customer"), 1));
            (p["AllocatedQuantity"], free) = (D(p, "AllocatedQuantity") + m, free - m);
        }
        done.Add(new JsonObject { ["lid"] = L(lines[0], "id"), ["siid"] = L(lines[0], "siid"), ["biid"] = L(bi, "biid"), ["q"] = qty, ["s"] = r["Serials"]?.DeepClone() });
    }
    if (done.Count == 0) return Err(422, errs.FirstOrDefault() ?? "Nothing to receive.");
    var id = NextId("popReceipts", "POPReceiptReturnID");
    Log(q, "popReceipts", new() { ["POPReceiptReturnID"] = id, ["GRN"] = $"GRN-{id:0000}", ["SupplierGRNNo"] = S(q.Body, "SupplierGRNNo"), ["Narrative"] = S(q.Body, "POPReceiptReturnNarrative"),
        ["DocumentNo"] = S(q.Body, "DocumentNo"), ["ObbezoDistContainerID"] = L(q.Body, "ObbezoDistContainerID"), ["SessionGuid"] = guid, ["Lines"] = done });
    if (container && Find("distContainers", "id", L(q.Body, "ObbezoDistContainerID")) is { } dc)
        (dc["cs"], dc["csd"]) = Rows("docLines").Any(l => L(l, "_dc") == L(dc, "id") && Open(l) > 0) ? (2, "Part Received") : (3, "Received");
    return Json(new JsonObject
    {
        ["Result"] = errs.Count > 0 ? 10 : 12, ["GRNs"] = new JsonArray($"GRN-{id:0000}"), ["POPReceiptReturnIDs"] = new JsonArray(id.ToString()), ["SessionGuid"] = guid,
        ["ReceivedPOPOrderReturnIDs"] = new JsonArray(pos.Select(p => JsonValue.Create(p.ToString())).ToArray()), ["Message"] = string.Join(" ", errs)
    });
}
Post("WABPOP/PostPurchaseOrderLines", q => PopReceipt(q, false));
Post("WABPOP/PostPOPContainerGoodsReceived", q => PopReceipt(q, true));
Post("WABPOP/AddGoodsReceivedNote", q => Rows("popReceipts").Any(r => L(r, "POPReceiptReturnID") == q.L("POPReceiptReturnID")) ? Upload(q, "GoodsReceivedNote", q.Q("POPReceiptReturnID"))
    : Err(404, $"Goods receipt {q.Q("POPReceiptReturnID")} not found."));
Post("WABPOP/PostNewSupplierBarcode", q =>
{
    if (Line(L(q.Body, "poid")) is not { } l) return Err(404, $"Purchase order line {L(q.Body, "poid")} not found.");
    if (Rows("barcodes").FirstOrDefault(b => Same(S(b, "v"), S(q.Body, "s"))) is { } used) return Err(422, $"Barcode {S(q.Body, "s")} is already used for {S(used, "d")}.");
    Add("barcodes", new() { ["i"] = NextId("barcodes", "i"), ["v"] = S(q.Body, "s"), ["d"] = Code(L(l, "siid")), ["db"] = false, ["t"] = 1, ["ft"] = "Supplier", ["f"] = L(l, "siid") });
    return Results.Ok();
});
// Returns stock to the supplier: serials from where they are, other stock from free stock in the order's warehouse.
Post("WABPOP/DespatchPOPReturnLines", q =>
{
    var po = Rows("purchaseOrders").FirstOrDefault(p => B(p, "_ret") && Same(S(p, "DocumentNo"), S(q.Body, "no")));
    if (po == null) return Err(404, $"Purchase return {S(q.Body, "no")} not found.");
    var errs = new List<string>();
    foreach (var r in q.Body["ls"]?.AsArray() ?? [])
    {
        var l = Line(L(r, "id"));
        if (l == null || L(l, "_hid") != L(po, "POPOrderReturnID")) { errs.Add($"Return line {L(r, "id")} not found."); continue; }
        if (D(r, "q") > Open(l)) { errs.Add($"Only {Open(l)} of {Code(L(l, "siid"))} is to be returned."); continue; }
        var taken = new List<JsonObject>();
        if (TakeFree(L(po, "_wid"), L(l, "siid"), D(r, "q"), r["s"], taken) is { } err) { errs.Add(err); continue; }
        l["_qd"] = D(l, "_qd") + D(r, "q");
        Log(q, "movements", new() { ["Type"] = "POPReturn", ["DocumentNo"] = S(po, "DocumentNo"), ["LineID"] = L(l, "id"), ["Quantity"] = D(r, "q"), ["Taken"] = new JsonArray(taken.ToArray()) });
    }
    if (errs.Count > 0 && errs.Count == (q.Body["ls"]?.AsArray().Count ?? 0)) return Err(422, errs[0]);
    return Json(new JsonObject { ["Result"] = errs.Count == 0 && LinesOf("PR", L(po, "POPOrderReturnID")).All(l => Open(l) <= 0) ? 2 : 1, ["Message"] = string.Join(" ", errs) });
});

// ---- F. Sales orders: pick lists, picking, packing, despatch, amend ----

// A PickListItem for an allocation of a document line (pt its PickType), or for a free-text line (lt 1: _qp picked, _qk packed).
JsonObject PickRow(JsonObject a, JsonObject l, int pt)
{
    var bi = Find("binItems", "biid", L(a, "_biid"));
    var item = Item(L(l, "siid"));
    var c = Find("shippingContainers", "pid", L(a, "_pid"));
    var o = Sel(bi, D(a, "Quantity"), new() { ["aid"] = L(a, "AllocationID"), ["a"] = Pub(a), ["ar"] = S(a, "Reference") });
    Doc(o, l, pt, S(item, "c"), S(l, "d") ?? S(item, "n"));
    (o["ip"], o["ipa"], o["zid"], o["dbn"]) = (Picked(S(bi, "n")), Packed(S(bi, "n")) || c != null, L(Rows("bins").FirstOrDefault(b => L(b, "WarehouseID") == L(bi, "_wid") && Same(S(b, "Name"), S(bi, "n"))), "Zone"), null);
    if (c != null) (o["pid"], o["pno"], o["sct"], o["bsr"], o["biid"]) = (L(c, "pid"), S(c, "n"), L(c, "sc"), S(c, "sr"), L(Rows("boxItems").FirstOrDefault(b => L(b, "_pid") == L(c, "pid") && L(b, "_biid") == L(bi, "biid")), "id"));
    // Picked or packed stock carries the batches/serials it was picked with (those of the allocation, up to its quantity), selected
    // where the app takes the stock whole (packed sales stock, a transfer's picked stock at Pack All). A sales order's picked stock
    // carries them unselected (its despatch selects them) and a transfer's packed stock none (its despatch tab adds those scanned).
    var left = B(o, "ip") || B(o, "ipa") ? D(a, "Quantity") : 0;
    if (pt == 1 && !B(o, "ip")) left = 0;
    var selected = pt != 0 || B(o, "ipa");
    o["TraceableItems"] = new JsonArray(Traces(L(bi, "biid")).Where(t => D(t, "_q") > 0 && (L(a, "_tbiid") == 0 || L(a, "_tbiid") == L(t, "tbiid")))
        .Select(t => (T: t, M: Math.Min(left, D(t, "_q")))).Where(x => { left -= x.M; return x.M > 0; }).Select(x => TraceOut(x.T, selected ? x.M : 0)).ToArray());
    return o;
}
void Doc(JsonObject o, JsonObject l, int pt, string code, string desc)
{
    (o["fid"], o["c"], o["d"], o["pt"], o["lt"], o["pd"], o["cw"]) = (L(l, "id"), code, desc, pt, L(l, "lt"), l["pd"]?.DeepClone(), B(Item(L(l, "siid")), "icw"));
    if (S(l, "_doc") == "SO") (o["soid"], o["sodoc"]) = (L(l, "_hid"), S(So(L(l, "_hid")), "no"));
    if (S(l, "_doc") == "WO") (o["woid"], o["wolid"]) = (L(l, "_hid"), L(l, "id"));
    if (S(l, "_doc") == "KIT") o["kid"] = L(l, "_hid");
}
IEnumerable<JsonObject> TextRows(JsonObject l, int pt) => new[] { (Open(l) - D(l, "_qp"), false, false), (D(l, "_qp") - D(l, "_qk"), true, false), (D(l, "_qk"), false, true) }
    .Where(x => x.Item1 > 0).Select(x =>
    {
        var o = new JsonObject { ["sqr"] = x.Item1, ["ip"] = x.Item2, ["ipa"] = x.Item3, ["TraceableItems"] = new JsonArray(), ["sct"] = 99, ["StockItem"] = new JsonObject { ["sid"] = L(l, "siid"), ["n"] = S(l, "d") } };
        Doc(o, l, pt, "", S(l, "d"));
        return o;
    });
IEnumerable<JsonObject> PickList(IEnumerable<JsonObject> lines, int pt) => lines.Where(l => Open(l) > 0)
    .SelectMany(l => L(l, "lt") == 1 ? TextRows(l, pt) : LineAllocs(L(l, "id")).Select(a => PickRow(a, l, pt)));
// PickStates: 0 unpicked, 1 partly picked, 2 picked, 3 packed, 4 partly packed.
int PickState(IEnumerable<JsonObject> lines)
{
    var bins = lines.Where(l => Open(l) > 0).SelectMany(l => LineAllocs(L(l, "id"))).Select(a => (Pk: Picked(BinOf(a)) || Packed(BinOf(a)), Pa: Packed(BinOf(a)) || L(a, "_pid") > 0)).ToList();
    return bins.Count == 0 ? 0 : bins.All(b => b.Pa) ? 3 : bins.Any(b => b.Pa) ? 4 : bins.All(b => b.Pk) ? 2 : bins.Any(b => b.Pk) ? 1 : 0;
}
JsonObject SoOut(JsonObject so)
{
    var lines = LinesOf(B(so, "_ret") ? "SR" : "SO", L(so, "id")).ToList();
    var o = Pub(so).AsObject();
    o["pick"] = PickState(lines);
    o["pd"] = new JsonArray(lines.Where(l => l["pd"] != null).Select(l => l["pd"].DeepClone()).Distinct().ToArray());
    o["ssccs"] = new JsonArray(Rows("shippingContainers").Where(c => L(c, "soid") == L(so, "id") && L(c, "drid") == 0).Select(c => JsonValue.Create(S(c, "n"))).ToArray());
    var need = lines.Where(l => L(l, "lt") != 1).Sum(Open);
    var alloc = lines.Sum(l => LineAllocs(L(l, "id")).Sum(a => D(a, "Quantity")));
    o["asid"] = alloc <= 0 ? 0 : alloc >= need ? 2 : 1;
    o["iscw"] = lines.Any(l => B(Item(L(l, "siid")), "icw"));
    return o;
}
bool OpenSo(JsonObject so, long wid) => !B(so, "_ret") && L(so, "_wid") == wid && LinesOf("SO", L(so, "id")).Any(l => Open(l) > 0);
bool InWave(JsonObject so) => Rows("waves").Any(w => w["_orders"]?.AsArray().Any(i => (long)i == L(so, "id")) == true && L(w, "pst") < 2);
HashSet<long> UserZones(Req q) => Rows("zoneUsers").Where(z => S(z, "unm") == S(q.User, "Username")).Select(z => L(z, "id")).ToHashSet();
bool InZones(JsonObject so, HashSet<long> zones) => PickList(LinesOf("SO", L(so, "id")), 0).Any(r => !B(r, "ip") && !B(r, "ipa") && zones.Contains(L(r, "zid")));
IEnumerable<JsonObject> ToDespatch(Req q) => Rows("salesOrders").Where(s => OpenSo(s, Wid(q)) && !InWave(s)
    && (string.IsNullOrEmpty(q.Q("DeliveryServiceDesc")) || Same(S(s, "cd"), q.Q("DeliveryServiceDesc"))));
Get("WABSOP/GetSalesOrdersToDespatch", q => List(ToDespatch(q).Select(SoOut)));
Get("WABSOP/GetSalesOrdersByZones", q => List(ToDespatch(q).Where(s => InZones(s, UserZones(q))).Select(SoOut)));
Get("WABSOP/GetSalesOrdersToDespatchByTote", q => List(Rows("salesOrders").Where(s => OpenSo(s, Wid(q)) && Same(S(s, "_tote"), q.Q("ToteNumber"))).Select(SoOut)));
Get("WABSOP/GetStoresForSalesOrder", q => So(q.L("SOPOrderReturnID")) is null ? Err(404, $"Sales order {q.Q("SOPOrderReturnID")} not found.")
    : List(LinesOf("SO", q.L("SOPOrderReturnID")).Where(l => Open(l) > 0 && S(l, "_store") != null).Select(l => S(l, "_store")).Distinct().Select(s => new JsonObject { ["StoreID"] = s })));
Get("WABSOP/CheckSalesOrderExists", q => SoByNo(q.Q("DocumentNo")) is { } so && !B(so, "_ret") && L(so, "_wid") == Wid(q) ? Json(SoOut(so)) : Err(404, $"Sales order {q.Q("DocumentNo")} not found."));
Post("WABSOP/AllocateSalesOrder", q =>
{
    if (So(L(q.Body, "id")) is not { } so) return Err(404, $"Sales order {L(q.Body, "id")} not found.");
    foreach (var l in LinesOf("SO", L(so, "id")).Where(l => L(l, "lt") != 1 && Open(l) > 0).ToList()) AllocateLine(l, L(so, "_wid"));
    return Json(SoOut(so));
});
Get("WABSOP/CheckIfOrderIsOpenInSage", q => So(q.L("SOPOrderReturnID")) is { } so ? Json(JsonValue.Create(S(so, "_openBy") ?? "")) : Err(404, $"Sales order {q.Q("SOPOrderReturnID")} not found."));
Get("WABSOP/GetSalesOrderInfo", q =>
{
    if (So(q.L("SOPOrderReturnID")) is not { } so) return Err(404, $"Sales order {q.Q("SOPOrderReturnID")} not found.");
    var o = new JsonObject
    {
        ["SOPOrderReturnID"] = L(so, "id"), ["CustomerID"] = L(so, "cid"), ["DocumentNo"] = S(so, "no"), ["CustomerAccountNo"] = S(so, "can"), ["CustomerAccNumber"] = S(so, "can"),
        ["CustomerName"] = S(so, "cn"), ["Contact"] = S(so, "_contact"), ["TelephoneNo"] = S(so, "_tel"), ["EmailAddress"] = S(so, "_email"), ["DeliveryAddress"] = S(so, "_addr"),
        ["PromisedDeliveryDate"] = so["hpd"]?.DeepClone(), ["SubtotalChargesGoodsValue"] = D(so, "_value")
    };
    for (var i = 1; i <= 20; i++) o[$"AnalysisCode{i}"] = S(so, $"a{i}");
    return Json(o);
});
// Opening a pick list marks the order as being picked by the user (cleared by ClearUserLock / ReleaseGroupPickingLock).
IResult Picks(Req q, IEnumerable<JsonObject> orders, Func<JsonObject, IEnumerable<JsonObject>> lines, int pt)
{
    foreach (var so in orders) so["pb"] = S(q.User, "Username");
    return List(orders.SelectMany(lines).SelectMany(l => PickList([l], pt)));
}
Get("WABSOP/GetSOPPickList", q => SoByNo(q.Q("SOPOrderNumber")) is { } so ? Picks(q, [so], s => LinesOf("SO", L(s, "id")).Where(l => string.IsNullOrEmpty(q.Q("Store")) || S(l, "_store") == q.Q("Store")), 0)
    : Err(404, $"Sales order {q.Q("SOPOrderNumber")} not found."));
// Serials in the picked/packed bins of each line's allocations (ForeignID: the line).
IResult PickedSerials(IEnumerable<JsonObject> lines, string prefix = null) => List(lines.Select(l => new JsonObject
{
    ["ForeignID"] = L(l, "id").ToString(),
    ["TraceableItems"] = new JsonArray(LineAllocs(L(l, "id")).Where(a => prefix == null ? Picked(BinOf(a)) || Packed(BinOf(a)) : BinOf(a)?.StartsWith(prefix) == true)
        .SelectMany(a => Traces(L(a, "_biid")).Where(t => D(t, "_q") > 0 && (L(a, "_tbiid") == 0 || L(a, "_tbiid") == L(t, "tbiid")))).Distinct().Select(t => TraceOut(t, D(t, "_q"))).ToArray())
}).Where(c => c["TraceableItems"].AsArray().Count > 0));
Get("WABPick/GetSOPAvailableSerials", q => PickedSerials(LinesOf("SO", q.L("SOPOrderReturnID"))));

// Picks (or packs) one PickItemRequest: from bin item "bin" into "d", else "Picked:<kind>" ("Packed:<kind>"), taking the
// allocations sent that are its line's (else those of line "fid" in that bin; with none, free stock, then allocated to the line there).
// Packing with a container "pid" puts the stock in it; a pick takes it out of the container "pid" (or box item "biid"). Free-text lines (lt 1) only count.
(string Err, JsonObject To) PickOne(Req q, JsonNode r, bool pack)
{
    var (qty, pt) = (D(r, "q"), (int)L(r, "t"));
    if (qty <= 0) return (null, null);   // nothing of it picked (a line shared out over orders sends each order's part)
    var a0 = Find("allocations", "AllocationID", L(r, "aid")) ?? (pt is 2 or 5 ? Find("allocations", "AllocationID", L(r, "fid")) : null);
    var l = pt is 2 or 5 ? Line(L(a0, "_lid")) : Line(L(r, "fid")) ?? Line(L(a0, "_lid"));   // works order picks send the allocation as "fid"
    if (L(r, "lt") == 1)
    {
        if (l == null) return ($"Line {L(r, "fid")} not found.", null);
        var (k, max) = pack ? ("_qk", D(l, "_qp") - D(l, "_qk")) : ("_qp", Open(l) - D(l, "_qp"));
        if (qty > max) return ($"Only {max} of {S(l, "d")} left to {(pack ? "pack" : "pick")}.", null);
        l[k] = D(l, k) + qty;
        return (null, null);
    }
    var from = Find("binItems", "biid", L(r, "bin"));
    if (from == null) return ($"Bin item {L(r, "bin")} not found.", null);
    var biid = L(from, "biid");
    var aids = Ids(r["aids"]).Append(L(r, "aid")).Where(i => Allocs(biid).Any(a => L(a, "AllocationID") == i && (l == null || L(a, "_lid") == L(l, "id")))).ToHashSet();
    if (aids.Count == 0 && l != null) aids = Allocs(biid).Where(a => L(a, "_lid") == L(l, "id")).Select(a => L(a, "AllocationID")).ToHashSet();
    var kind = pt switch { 1 => "ST", 2 or 5 => "WO", 3 or (>= 9 and <= 11) => "Kit", _ => "SOP" };
    var dest = string.IsNullOrEmpty(S(r, "d")) ? $"{(pack ? "Packed" : "Picked")}:{kind}" : S(r, "d");
    var to = BinItemFor(L(from, "_wid"), dest, L(from, "siid"));
    if (to == null) return ($"Bin '{dest}' not found.", null);
    var box = L(r, "biid") > 0 || pack ? L(r, "biid") : L(Rows("boxItems").FirstOrDefault(b => L(b, "_pid") == L(r, "pid") && L(b, "_biid") == biid), "id");
    var f = new JsonObject { ["b"] = biid, ["q"] = qty, ["biid"] = box, ["aids"] = new JsonArray(aids.Select(i => JsonValue.Create(i)).ToArray()), ["s"] = AutoSerials(from, qty, r["s"], aids) };
    var pid = pack && L(r, "pid") > 0 && Find("shippingContainers", "pid", L(r, "pid")) != null ? L(r, "pid") : 0;
    if (Move(f, to, aids.Count > 0 ? 1 : 2, pid) is { } err) return (err, null);
    if (aids.Count == 0 && l != null) NewAlloc(to, qty, l);
    if (pid > 0)
    {
        foreach (var a in Allocs(L(to, "biid")).Where(a => L(a, "_pid") == 0 && (l == null || L(a, "_lid") == L(l, "id")))) a["_pid"] = pid;
        if (S(l, "_doc") == "SO" && Find("shippingContainers", "pid", pid) is { } c && L(c, "soid") == 0) c["soid"] = L(l, "_hid");
    }
    return (null, to);
}
IResult PickAll(Req q, bool pack)
{
    JsonObject to = null;
    var was = db.ToDictionary(t => t.Key, t => t.Value?.DeepClone());   // a refused row undoes the rows before it
    foreach (var r in q.Body as JsonArray ?? [])
    {
        var (err, bi) = PickOne(q, r, pack);
        if (err != null) { foreach (var (k, v) in was) db[k] = v; return Err(422, err); }
        to = bi ?? to;
    }
    return Json(new JsonObject { ["BinItem"] = to == null ? null : BinOut(to), ["IsTraceable"] = L(Item(L(to, "siid")), "tt") != 0, ["ForceRefresh"] = false });
}
Post("WABPick/PickItem", q => PickAll(q, false));
Post("WABPick/PackItem", q => PickAll(q, true));
Post("WABPick/UnpickFreeTextPickItems", q => { foreach (var r in q.Body as JsonArray ?? []) if (Line(L(r, "ForeignID")) is { } l) (l["_qp"], l["_qk"]) = (0, 0); return Results.Ok(); });
Post("WABPick/UnPackFreeTextItems", q => { foreach (var r in q.Body as JsonArray ?? []) if (Line(L(r, "fid")) is { } l && L(l, "lt") == 1) l["_qk"] = 0; return Results.Ok(); });
// A new line on the order (hid), allocated from the bin sent, else from free stock; the reply says when it could not be.
Post("WABPick/AddSOPLine", q =>
{
    if (So(L(q.Body, "hid")) is not { } so) return Err(404, $"Sales order {L(q.Body, "hid")} not found.");
    if (Item(L(q.Body, "si")) is not { } item) return Err(404, $"Stock item {L(q.Body, "si")} not found.");
    if (D(q.Body, "q") <= 0) return Err(422, "Enter a quantity.");
    var l = Add("docLines", new() { ["id"] = NextId("docLines", "id"), ["_doc"] = "SO", ["_hid"] = L(so, "id"), ["siid"] = L(item, "sid"), ["q"] = D(q.Body, "q"), ["_qd"] = 0 });
    var bi = Find("binItems", "biid", L(q.Body, "bin"));
    if (bi != null && L(bi, "siid") == L(item, "sid") && Free(bi) >= D(q.Body, "q")) NewAlloc(bi, D(q.Body, "q"), l);
    var lacking = AllocateLine(l, L(so, "_wid"));
    return Results.Text(lacking > 0 ? $"Line {L(l, "id")} added: {lacking} of {S(item, "c")} NOTALLOCATED" : $"Line {L(l, "id")} added", "text/plain");
});

// Takes one despatch request's stock out of its bin (the allocations sent, else the line's there, else free stock); free-text
// lines only count. Adds what went to "done". Returns the refusal, or null.
string Ship(JsonNode r, List<JsonObject> done)
{
    var qty = D(r, "q");
    var l = Line(L(r, "fid"));
    if (l == null && Find("allocations", "AllocationID", L(r, "aid")) is { } a0) l = Line(L(a0, "_lid"));
    if (l == null) return $"Line {L(r, "fid")} not found.";
    if (qty <= 0) return null;
    if (qty > Open(l)) return $"Only {Open(l)} of {(L(l, "lt") == 1 ? S(l, "d") : Code(L(l, "siid")))} is left to despatch.";
    if (L(l, "lt") == 1)
    {
        var k = Math.Min(qty, D(l, "_qk"));
        (l["_qk"], l["_qp"], l["_qd"]) = (D(l, "_qk") - k, Math.Max(0, D(l, "_qp") - qty), D(l, "_qd") + qty);
        done.Add(new JsonObject { ["lid"] = L(l, "id"), ["q"] = qty });
        return null;
    }
    var from = Find("binItems", "biid", L(r, "bin"));
    if (from == null) return $"Bin item {L(r, "bin")} not found.";
    var biid = L(from, "biid");
    var aids = Ids(r["aids"]).Append(L(r, "aid")).Where(i => Allocs(biid).Any(a => L(a, "AllocationID") == i && L(a, "_lid") == L(l, "id"))).ToHashSet();
    if (aids.Count == 0) aids = Allocs(biid).Where(a => L(a, "_lid") == L(l, "id")).Select(a => L(a, "AllocationID")).ToHashSet();
    var box = L(r, "biid") > 0 ? L(r, "biid") : L(Rows("boxItems").FirstOrDefault(b => L(b, "_biid") == biid && Allocs(biid).Any(a => aids.Contains(L(a, "AllocationID")) && L(a, "_pid") == L(b, "_pid"))), "id");
    var serials = AutoSerials(from, qty, r["s"], aids);
    var f = new JsonObject { ["b"] = biid, ["q"] = qty, ["biid"] = box, ["aids"] = new JsonArray(aids.Select(i => JsonValue.Create(i)).ToArray()), ["s"] = serials };
    if (Move(f, null, aids.Count > 0 && Allocs(biid).Where(a => aids.Contains(L(a, "AllocationID"))).Sum(a => D(a, "Quantity")) >= qty ? 1 : 0) is { } err) return err;
    l["_qd"] = D(l, "_qd") + qty;
    done.Add(new JsonObject { ["lid"] = L(l, "id"), ["siid"] = L(l, "siid"), ["biid"] = biid, ["q"] = qty, ["s"] = serials.DeepClone() });
    return null;
}
JsonObject DespatchResult(JsonObject d, JsonObject so, string message) => new()
{
    ["Result"] = message == "" ? 2 : 5, ["SOPDespatchReceiptID"] = L(d, "id"), ["SOPOrderReturnID"] = L(so, "id") + L(so, "StockTransferID"), ["DocumentNo"] = S(so, "no") ?? S(so, "Reference"), ["DespatchReceiptNo"] = S(d, "no"), ["Message"] = message,
    ["DespatchedItems"] = new JsonArray(d["_lines"].AsArray().SelectMany(x => (x["s"] as JsonArray is { Count: > 0 } s ? s.Select(t => (T: t, Q: D(t, "q"))) : [(T: null, Q: D(x, "q"))])
        .Select(t => (JsonNode)new JsonObject { ["TraceableItemID"] = L(Find("traceableItems", "tbiid", L(t.T, "tbi")) ?? Rows("traceableItems").FirstOrDefault(r => S(t.T, "id") != null && Same(S(r, "id"), S(t.T, "id")) && ItemOf(r) == L(x, "siid")), "tiid"), ["Quantity"] = t.Q, ["ItemID"] = L(x, "siid"), ["BinItemID"] = L(x, "biid"), ["ForeignID"] = L(x, "lid") })).ToArray()),
    ["BuildKitRequests"] = new JsonArray()
};
// Despatches sales order lines (a wave's may span orders: one despatch note per order); boxes sent or linked to the order go with it.
Post("WABSOP/DespatchSOPLines", q =>
{
    var (errs, byOrder) = (new List<string>(), new Dictionary<long, List<JsonObject>>());
    foreach (var r in q.Body?["PickListItems"]?.AsArray() ?? [])
    {
        var done = new List<JsonObject>();
        if (Ship(r, done) is { } err) { errs.Add(err); continue; }
        foreach (var d in done) { var so = L(Line(L(d, "lid")), "_hid"); (byOrder.TryGetValue(so, out var list) ? list : byOrder[so] = []).Add(d); }
    }
    if (byOrder.Count == 0) return Err(422, errs.FirstOrDefault() ?? "Nothing to despatch.");
    JsonObject first = null;
    foreach (var (soid, done) in byOrder)
    {
        var id = NextId("despatches", "id");
        var d = Add("despatches", new() { ["id"] = id, ["no"] = $"DN-{id:0000}", ["_soid"] = soid, ["_wid"] = Wid(q), ["Date"] = S(q.Body, "DespatchDate") ?? Now(), ["Courier"] = S(q.Body, "SelectedCourier"),
            ["NumberOfBoxes"] = L(q.Body, "NumberOfBoxes"), ["AdditionalInfo"] = q.Body["AdditionalInfo"]?.DeepClone(), ["User"] = S(q.User, "Username"), ["_lines"] = new JsonArray(done.ToArray()) });
        foreach (var c in Rows("shippingContainers").Where(c => L(c, "drid") == 0 && (L(c, "soid") == soid || q.Body["Boxes"]?.AsArray().Any(b => L(b, "pid") == L(c, "pid")) == true && byOrder.Count == 1)))
            (c["drid"], c["soid"]) = (id, soid);
        So(soid)?.Remove("pb");
        first ??= DespatchResult(d, So(soid), string.Join(" ", errs));
    }
    return Json(first);
});
Post("WABSOP/PrintPackingList", q => SoByNo(q.Q("SODocumentNo")) is null ? Err(404, $"Sales order {q.Q("SODocumentNo")} not found.")
    : Done(Print(q, null, "DefaultPackingListPrinter", "Packing List", 1, q.Q("SODocumentNo"))));
Post("WABSOP/PrintSOBoxLabels", q => Done(PrintLabel(q, q.Body)));
Post("WABSOP/UpdateUserSOPFilters", q => { q.User["SOPFilters"] = q.Body?.DeepClone(); return Results.Ok(); });
Post("WABSOP/AddSOPPhoto", q => So(q.L("SOPID")) is null ? Err(404, $"Sales order {q.Q("SOPID")} not found.") : Upload(q, "SalesOrder", q.Q("SOPID")));
Post("WABSOP/AddSOPReturnImage", q => So(q.L("SOPID")) is null ? Err(404, $"Sales return {q.Q("SOPID")} not found.") : Upload(q, "SalesReturn", q.Q("SOPID")));
// Amending a despatch: listed by despatch (id is the despatch's), lines are its quantities; each line posted is what really
// went: the rest goes back to the bin it came from, more is taken from there.
Get("WABSOP/GetAmendDespatchList", q => List(Rows("despatches").Where(d => L(d, "_wid") == Wid(q) && !B(d, "_amended") && So(L(d, "_soid")) != null)
    .Select(d => { var o = SoOut(So(L(d, "_soid"))); (o["id"], o["dtc"]) = (L(d, "id"), S(d, "Date")); return o; })));
Get("WABSOP/GetAmendDespatchLines", q => Find("despatches", "id", q.L("SOPDespatchReceiptID")) is not { } d ? Err(404, $"Despatch {q.Q("SOPDespatchReceiptID")} not found.")
    : List(d["_lines"].AsArray().Where(x => L(x, "siid") > 0).GroupBy(x => L(x, "lid")).Select(g => RecvLine(Line(g.Key), g.Sum(x => D(x, "q")), new() { ["IsLimitToExpectedQuantity"] = false }))));
Post("WABSOP/PostAmendDespatchLines", q =>
{
    var so = SoByNo(S(q.Body, "no"));
    var d = Rows("despatches").LastOrDefault(d => L(d, "_soid") == L(so, "id") && !B(d, "_amended"));
    if (d == null) return Err(404, $"No despatch of {S(q.Body, "no")} to amend.");
    foreach (var r in q.Body["ls"]?.AsArray() ?? [])
    {
        var sent = d["_lines"].AsArray().Where(x => L(x, "lid") == L(r, "id")).ToList();
        if (sent.Count == 0) return Err(404, $"Line {L(r, "id")} is not on despatch {S(d, "no")}.");
        var (was, now, l, bi) = (sent.Sum(x => D(x, "q")), D(r, "q"), Line(L(r, "id")), Find("binItems", "biid", L(sent[0], "biid")));
        if (now < was)
        {
            var kept = (r["s"] as JsonArray ?? []).GroupBy(s => S(s, "id") ?? "", StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.Sum(s => D(s, "q")), StringComparer.OrdinalIgnoreCase);
            var back = sent.SelectMany(x => x["s"] as JsonArray ?? []).GroupBy(s => S(s, "id"), StringComparer.OrdinalIgnoreCase)
                .Select(g => new JsonObject { ["id"] = g.Key, ["q"] = g.Sum(s => D(s, "q")) - kept.GetValueOrDefault(g.Key) }).Where(s => D(s, "q") > 0).ToList();
            if (Receive(bi, was - now, back, true) is { } err) return Err(422, err);
        }
        else if (now > was && Move(new JsonObject { ["b"] = L(bi, "biid"), ["q"] = now - was, ["s"] = AutoSerials(bi, now - was, r["s"], new HashSet<long>()) }, null, 2) is { } err) return Err(422, err);
        l["_qd"] = D(l, "_qd") + now - was;
        (sent[0]["q"], sent[0]["s"]) = (now, r["s"]?.DeepClone() ?? new JsonArray());
        foreach (var x in sent.Skip(1)) d["_lines"].AsArray().Remove(x);
    }
    (d["_amended"], d["AmendedBy"]) = (true, S(q.User, "Username"));
    return Results.Ok();
});
// Locks: "pb" (being picked by) on orders and waves.
IResult Unlock(Func<JsonObject, bool> which) { foreach (var r in Rows("salesOrders").Concat(Rows("waves")).Where(which)) r.Remove("pb"); return Results.Ok(); }
Post("WABSOP/ReleaseGroupPickingLock", q => Unlock(r => Same(S(r, "no"), q.Q("PickNumber")) || Rows("waves").Any(w => Same(S(w, "no"), q.Q("PickNumber")) && w["_orders"]?.AsArray().Any(i => (long)i == L(r, "id")) == true)));
Post("WAB/ClearUserLock", q => Unlock(r => S(r, "pb") == S(q.User, "Username")));

// ---- G. Waves ("waves": _orders sales orders, or _wos works orders; _pd a tilted PD pick; pst 0 open, 2 complete), vans ----

JsonObject Wave(long id) => Find("waves", "id", id);
JsonObject WaveByNo(string no) => Rows("waves").FirstOrDefault(w => Same(S(w, "no"), no));
IEnumerable<JsonObject> WaveOrders(JsonObject w) => (w?["_orders"]?.AsArray() ?? []).Select(i => So((long)i)).Where(s => s != null);
JsonObject WaveOut(JsonObject w, int added = 0)
{
    var orders = WaveOrders(w).ToList();
    var lines = orders.SelectMany(s => LinesOf("SO", L(s, "id"))).ToList();
    return new JsonObject
    {
        ["id"] = L(w, "id"), ["no"] = S(w, "no"), ["cn"] = string.Join(", ", orders.Select(s => S(s, "cn")).Distinct()), ["dtc"] = S(w, "dtc"), ["pb"] = S(w, "pb"),
        ["cd"] = S(orders.FirstOrDefault(), "cd"), ["tp"] = B(w, "_pd"), ["wp"] = !B(w, "_pd"), ["pick"] = PickState(lines),
        ["pd"] = new JsonArray(lines.Where(l => l["pd"] != null).Select(l => l["pd"].DeepClone()).Distinct().ToArray()),
        ["SOPs"] = new JsonArray(orders.Select(SoOut).ToArray()), ["LastSOPAddedToWaveStatus"] = added
    };
}
// To pick: something left to pick; packing: something picked and not packed.
IEnumerable<JsonObject> OpenWaves(Req q, bool pd) => Rows("waves").Where(w => L(w, "_wid") == Wid(q) && L(w, "pst") < 2 && B(w, "_pd") == pd && w["_orders"] != null
    && PickList(WaveOrders(w).SelectMany(s => LinesOf("SO", L(s, "id"))), 0).Any(r => q.B("IsPacking") ? B(r, "ip") && !B(r, "ipa") : !B(r, "ip") && !B(r, "ipa")));
Get("WABSOP/GetObbezoWABWavesToDespatch", q => List(OpenWaves(q, false).Select(w => WaveOut(w))));
Get("WABSOP/GetWavesByZones", q => List(OpenWaves(q, false).Where(w => WaveOrders(w).Any(s => InZones(s, UserZones(q)))).Select(w => WaveOut(w))));
Get("WABSOP/GetPDPicksToDespatch", q => List(OpenWaves(q, true).Select(w => WaveOut(w))));
Get("WABSOP/GetWaveInfo", q => Wave(q.L("ObbezoWABWaveID")) is { } w ? Json(WaveOut(w)) : Err(404, $"Wave {q.Q("ObbezoWABWaveID")} not found."));
IResult WaveList(Req q) => WaveByNo(q.Q("PickNumber")) is { } w ? Picks(q, WaveOrders(w).ToList(), s => LinesOf("SO", L(s, "id")), 0) : Err(404, $"Wave {q.Q("PickNumber")} not found.");
Get("WABSOP/GetObbezoWABWaveOrderList", WaveList);
Get("WABSOP/GetPDPickOrderList", WaveList);
JsonObject NewWave(Req q, string no, bool pd = false)
{
    var id = NextId("waves", "id");
    return Add("waves", new() { ["id"] = id, ["no"] = string.IsNullOrWhiteSpace(no) ? $"{(pd ? "PD" : "WV")}-{id:0000}" : no.Trim(), ["_orders"] = new JsonArray(), ["_wid"] = Wid(q), ["pst"] = 0, ["dtc"] = Now(), ["cby"] = S(q.User, "Username"), ["wty"] = 1, ["_pd"] = pd });
}
// Adds an open order of the wave's warehouse that is in no other open wave. Returns the refusal, or null; added: 0, already in: 1.
string AddToWave(JsonObject w, string no, out int status)
{
    status = 0;
    var so = SoByNo(no);
    if (so == null || B(so, "_ret")) return $"Sales order {no} not found.";
    if (w["_orders"].AsArray().Any(i => (long)i == L(so, "id"))) { status = 1; return null; }
    if (!OpenSo(so, L(w, "_wid"))) return $"Sales order {no} has nothing left to despatch.";
    if (Rows("waves").FirstOrDefault(x => x != w && L(x, "pst") < 2 && x["_orders"]?.AsArray().Any(i => (long)i == L(so, "id")) == true) is { } other) return $"Sales order {no} is already in {S(other, "no")}.";
    w["_orders"].AsArray().Add(L(so, "id"));
    return null;
}
Post("WABSOP/CreateObbezoWABWave", q => WaveByNo(q.Q("WaveNumber")) != null ? Err(422, $"Wave {q.Q("WaveNumber")} already exists.") : Json(WaveOut(NewWave(q, q.Q("WaveNumber")))));
Post("WABSOP/CreateObbezoWABWaveForOrders", q =>
{
    var nos = (q.Body as JsonArray ?? []).Select(n => n?.ToString()).ToList();
    if (nos.Count == 0) return Err(422, "Choose the orders for the wave.");
    var w = NewWave(q, null);
    foreach (var no in nos) if (AddToWave(w, no, out _) is { } err) { T("waves").Remove(w); return Err(422, err); }
    return Json(WaveOut(w));
});
// Wave id 0 starts a new wave with the order (dropped again if refused); the reply's SOPs hold the order just added.
IResult AddOrder(Req q, long id, bool pd, string what)
{
    var w = id == 0 ? NewWave(q, null, pd) : Wave(id) is { } x && B(x, "_pd") == pd ? x : null;
    if (w == null) return Err(404, $"{what} {id} not found.");
    if (AddToWave(w, q.Q("SOPOrderNumber"), out var st) is { } err) { if (id == 0) T("waves").Remove(w); return Err(422, err); }
    var o = WaveOut(w, st);
    o["SOPs"] = new JsonArray(SoOut(SoByNo(q.Q("SOPOrderNumber"))));
    return Json(o);
}
Post("WABSOP/AddSalesOrderToObbezoWABWave", q => AddOrder(q, q.L("ObbezoWABWaveID"), false, "Wave"));
Post("WABSOP/AddSalesOrderToPDPick", q => AddOrder(q, q.L("PDPickID"), true, "PD pick"));
Post("WABPick/CompleteWave", q =>
{
    if (Wave(q.L("ObbezoWABWaveID")) is not { } w) return Err(404, $"Wave {q.Q("ObbezoWABWaveID")} not found.");
    (w["pst"], w["CompletedBy"], w["CompletedAt"]) = (2, S(q.User, "Username"), Now());
    w.Remove("pb");
    return Results.Ok();
});
// Vans ("vanPicks", "_lines": an order each, "rp" ready to pick): pickers get the next ready order in their zones, packers walk the lines.
Get("WABSOP/GetObbezoWABVanPicks", q => List(Rows("vanPicks").Where(v => !B(v, "cm"))));
(JsonObject Van, JsonObject Line) VanLine(long lineId) => Rows("vanPicks").SelectMany(v => v["_lines"].AsArray().Select(l => (v, l.AsObject()))).FirstOrDefault(x => L(x.Item2, "id") == lineId);
IResult VanOrder(JsonObject van, Func<JsonObject, bool> after)
{
    var line = van?["_lines"].AsArray().Select(l => l.AsObject()).Where(after).FirstOrDefault(l => So(L(l, "_soid")) is { } so && LinesOf("SO", L(so, "id")).Any(x => Open(x) > 0));
    if (line == null) return Json(null);
    var o = SoOut(So(L(line, "_soid")));
    o["vplid"] = L(line, "id");
    return Json(o);
}
Get("WABSOP/GetVanPackerFirstSalesOrder", q => Find("vanPicks", "id", q.L("ObbezoWABVanPickID")) is { } v ? VanOrder(v, _ => true) : Err(404, $"Van pick {q.Q("ObbezoWABVanPickID")} not found."));
Get("WABSOP/GetVanPackerNextSalesOrder", q => VanLine(q.L("ObbezoWABVanPickLineID")) is ({ } v, var cur) ? VanOrder(v, l => L(l, "id") > L(cur, "id")) : Err(404, $"Van pick line {q.Q("ObbezoWABVanPickLineID")} not found."));
Post("WABSOP/PostVanPackerClearReadyToPick", q =>
{
    if (VanLine(q.L("ObbezoWABVanPickLineID")) is not ({ } v, var line)) return Err(404, $"Van pick line {q.Q("ObbezoWABVanPickLineID")} not found.");
    line["rp"] = false;
    v["cm"] = v["_lines"].AsArray().All(l => !LinesOf("SO", L(l, "_soid")).Any(x => Open(x) > 0));
    v["rp"] = v["_lines"].AsArray().Any(l => B(l, "rp"));
    return Results.Ok();
});
Post("WABSOP/GetVanPickerSalesOrder", q =>
{
    var zones = (q.Body?["ObbezoWABZoneIDs"]?.AsArray().Select(i => (long)i) ?? []).ToHashSet();
    if (B(q.Body, "IsLogUserIntoZones"))
    {
        Drop("zoneUsers", z => S(z, "unm") == S(q.User, "Username"));
        foreach (var z in zones) Add("zoneUsers", new() { ["id"] = z, ["unm"] = S(q.User, "Username") });
    }
    if (zones.Count == 0) zones = UserZones(q);
    var pick = Rows("vanPicks").Where(v => !B(v, "cm")).SelectMany(v => v["_lines"].AsArray().Select(l => l.AsObject())).Where(l => B(l, "rp"))
        .FirstOrDefault(l => So(L(l, "_soid")) is { } so && (S(so, "pb") == null || S(so, "pb") == S(q.User, "Username")) && InZones(so, zones));
    if (pick == null) return Json(null);
    var so = So(L(pick, "_soid"));
    so["pb"] = S(q.User, "Username");
    var o = SoOut(so);
    o["vplid"] = L(pick, "id");
    return Json(o);
});
Post("WABSOP/PostVanPickerLogout", q =>
{
    Drop("zoneUsers", z => S(z, "unm") == S(q.User, "Username"));
    return Unlock(r => S(r, "pb") == S(q.User, "Username"));
});

// ---- H. Sales returns ("salesOrders" with _ret; lines "SR") ----

Get("WABSOP/GetSalesOrderReturnsToReceive", q => List(Rows("salesOrders").Where(s => B(s, "_ret") && L(s, "_wid") == Wid(q) && LinesOf("SR", L(s, "id")).Any(l => Open(l) > 0)).Select(SoOut)));
Get("WABSOP/GetSOPReturnReceiveList", q => So(q.L("SOPOrderReturnID")) is not { } so || !B(so, "_ret") ? Err(404, $"Sales return {q.Q("SOPOrderReturnID")} not found.")
    : List(LinesOf("SR", L(so, "id")).Where(l => Open(l) > 0).Select(l => RecvLine(l, Open(l), new() { ["PrintLabels"] = false }))));   // the return page prints no labels
Get("WABSOP/GetOrderReturnFromPalletNumber", q => Rows("salesOrders").FirstOrDefault(s => B(s, "_ret") && Same(S(s, "_pallet"), q.Q("ContainerBarcode"))) is { } so
    ? Json(JsonValue.Create(S(so, "no"))) : Err(404, $"No return on pallet {q.Q("ContainerBarcode")}."));
// Into the bin ReceiveSOPReturnsIntoBin (else ReceivePOsIntoBin). A serial still in stock asks for confirmation (Result 3) first.
Post("WABSOP/SOPReturnReceipt", q =>
{
    var so = SoByNo(S(q.Body, "no"));
    if (so == null || !B(so, "_ret")) return Err(404, $"Sales return {S(q.Body, "no")} not found.");
    var lines = q.Body["ls"]?.AsArray() ?? [];
    var dup = lines.SelectMany(r => (r["s"] as JsonArray ?? []).Select(s => (R: r, S: s))).Select(x => Rows("traceableItems").FirstOrDefault(t => Same(S(t, "id"), S(x.S, "id")) && D(t, "_q") > 0
        && L(Item(ItemOf(t)), "tt") == 1 && ItemOf(t) == L(Line(L(x.R, "id")), "siid"))).FirstOrDefault(t => t != null);
    if (dup != null && !B(q.Body, "cad"))
        return Json(new JsonObject { ["Result"] = 3, ["ConfirmRequiredExceptionMessage"] = $"Serial {S(dup, "id")} is already in stock in bin {S(Find("binItems", "biid", L(dup, "_biid")), "n")}. Receive it anyway?", ["ConfirmRequiredExceptionNumber"] = 1 });
    var bin = !string.IsNullOrEmpty(S(q.Body, "rb")) ? S(q.Body, "rb") : Setting("ReceiveSOPReturnsIntoBin") ?? Setting("ReceivePOsIntoBin");
    var (errs, n) = (new List<string>(), 0);
    foreach (var r in lines)
    {
        var l = Line(L(r, "id"));
        if (l == null || L(l, "_hid") != L(so, "id")) { errs.Add($"Return line {L(r, "id")} not found."); continue; }
        if (D(r, "q") > Open(l)) { errs.Add($"Only {Open(l)} of {Code(L(l, "siid"))} is expected back."); continue; }
        var (err, bi) = Book(L(so, "_wid"), bin, L(l, "siid"), D(r, "q"), r["s"], B(q.Body, "cad"));
        if (err != null) { errs.Add(err); continue; }
        l["_qd"] = D(l, "_qd") + D(r, "q");
        n++;
        Log(q, "movements", new() { ["Type"] = "SOPReturn", ["DocumentNo"] = S(so, "no"), ["LineID"] = L(l, "id"), ["BinItemID"] = L(bi, "biid"), ["Quantity"] = D(r, "q"), ["Serials"] = r["s"]?.DeepClone() });
    }
    return Json(new JsonObject { ["Result"] = n == 0 ? 8 : errs.Count > 0 ? 9 : 12, ["ConfirmRequiredExceptionMessage"] = string.Join(" ", errs) });
});

// ---- I. Stock transfers between warehouses ("stockTransfers": _wid source, _twid target; lines "ST"; despatched stock waits
// in "transit" until the target receives it) ----

JsonObject StOf(long id) => Find("stockTransfers", "StockTransferID", id);
JsonObject StByRef(string r) => Rows("stockTransfers").FirstOrDefault(t => Same(S(t, "Reference"), r));
JsonObject StOut(JsonObject st)
{
    var o = Pub(st).AsObject();
    var lines = LinesOf("ST", L(st, "StockTransferID")).ToList();
    o["Status"] = lines.All(l => Open(l) <= 0) ? 2 : lines.Any(l => D(l, "_qd") > 0) || PickState(lines) > 0 ? 1 : 0;
    return o;
}
Get("WABStockTransfer/GetStockTransfersToDespatch", q => List(Rows("stockTransfers").Where(t => L(t, "_wid") == Wid(q) && LinesOf("ST", L(t, "StockTransferID")).Any(l => Open(l) > 0)).Select(StOut)));
Get("WABStockTransfer/GetStockTransfersToReceive", q => List(Rows("stockTransfers").Where(t => L(t, "_twid") == Wid(q) && Rows("transit").Any(x => L(x, "_stid") == L(t, "StockTransferID"))).Select(StOut)));
Get("WABStockTransfer/GetStockTransferPickList", q => StByRef(q.Q("transferRef")) is { } st ? List(PickList(LinesOf("ST", L(st, "StockTransferID")), 1))
    : Err(404, $"Stock transfer {q.Q("transferRef")} not found."));
Get("WABPick/GetStockTransferAvailableSerials", q => PickedSerials(LinesOf("ST", q.L("stockTransferID")), string.IsNullOrEmpty(q.Q("binNamePrefix")) ? null : q.Q("binNamePrefix")));
Get("WABStockTransfer/GetSageUserWithStockTransferOpen", q => StOf(q.L("stockTransferID")) is { } st ? Json(JsonValue.Create(S(st, "_openBy") ?? "")) : Err(404, $"Stock transfer {q.Q("stockTransferID")} not found."));
Post("WABStockTransfer/DespatchStockTransferLines", q => StOf(L(q.Body, "HeaderForeignID")) is not { } st ? Err(404, $"Stock transfer {L(q.Body, "HeaderForeignID")} not found.")
    : DespatchSt(q, st, q.Body["PickListItems"]?.AsArray().ToList() ?? [], q.Body));
// Despatches the pick list items (r: fid line, aid allocation, bin bin item, q) into transit, signed as "sign" holds.
IResult DespatchSt(Req q, JsonObject st, List<JsonNode> items, JsonNode sign)
{
    var (errs, done) = (new List<string>(), new List<JsonObject>());
    foreach (var r in items)
        if (L(Line(L(r, "fid")), "_hid") != L(st, "StockTransferID") && Find("allocations", "AllocationID", L(r, "aid")) is null) errs.Add($"Line {L(r, "fid")} is not on {S(st, "Reference")}.");
        else if (Ship(r, done) is { } err) errs.Add(err);
    if (done.Count == 0) return Err(422, errs.FirstOrDefault() ?? "Nothing to despatch.");
    foreach (var d in done)
        foreach (var (sq, s) in d["s"] is JsonArray { Count: > 0 } ss ? ss.Select(s => (D(s, "q"), s)) : [(D(d, "q"), null)])
        {
            var t = Find("traceableItems", "tbiid", L(s, "tbi"));
            Add("transit", new() { ["id"] = NextId("transit", "id"), ["_stid"] = L(st, "StockTransferID"), ["_lid"] = L(d, "lid"), ["siid"] = L(d, "siid"), ["q"] = sq, ["sn"] = S(s, "id"), ["tiid"] = L(t, "tiid"), ["ubd"] = S(t, "ubd") });
        }
    var id = NextId("despatches", "id");
    var dn = Add("despatches", new() { ["id"] = id, ["no"] = $"DN-{id:0000}", ["_stid"] = L(st, "StockTransferID"), ["_wid"] = L(st, "_wid"), ["Date"] = Now(), ["SignedBy"] = S(sign, "SignedBy"),
        ["SignatureJson"] = S(sign, "SignatureJson"), ["User"] = S(q.User, "Username"), ["_amended"] = true, ["_lines"] = new JsonArray(done.ToArray()) });
    (st["SignedBy"], st["DespatchDate"]) = (S(sign, "SignedBy"), Now());
    return Json(DespatchResult(dn, st, string.Join(" ", errs)));
}
// What is in transit, a line each: the receipt selects its serials and batches, so they come unselected; its page prints no labels.
Get("WABStockTransfer/GetStockTransferLines", q => StByRef(q.Q("TransferReference")) is not { } st ? Err(404, $"Stock transfer {q.Q("TransferReference")} not found.")
    : List(Rows("transit").Where(x => L(x, "_stid") == L(st, "StockTransferID")).GroupBy(x => L(x, "_lid")).Select(g => RecvLine(Line(g.Key), g.Sum(x => D(x, "q")), new()
    {
        ["PrintLabels"] = false,
        ["TraceableItems"] = new JsonArray(g.Where(x => S(x, "sn") != null).Select(x => (JsonNode)new JsonObject
            { ["id"] = S(x, "sn"), ["tiid"] = L(x, "tiid"), ["qs"] = 0, ["qav"] = D(x, "q"), ["tt"] = L(Item(L(x, "siid")), "tt"), ["ubd"] = S(x, "ubd"), ["Attr"] = new JsonArray() }).ToArray())
    }))));
// Receives everything in transit into the bin sent, else the target's ReceivePOsIntoBin.
Post("WABStockTransfer/StockTransferReceipt", q =>
{
    if (StByRef(S(q.Body, "ref")) is not { } st) return Err(404, $"Stock transfer {S(q.Body, "ref")} not found.");
    var bin = string.IsNullOrEmpty(S(q.Body, "bto")) ? Setting("ReceivePOsIntoBin") : S(q.Body, "bto");
    var all = Rows("transit").Where(x => L(x, "_stid") == L(st, "StockTransferID")).ToList();
    if (all.Count == 0) return Err(422, $"Nothing of {S(st, "Reference")} is waiting to be received.");
    var errs = new List<string>();
    foreach (var g in all.GroupBy(x => (L(x, "_lid"), L(x, "siid"))))
    {
        var serials = new JsonArray(g.Where(x => S(x, "sn") != null).Select(x => (JsonNode)new JsonObject { ["id"] = S(x, "sn"), ["q"] = D(x, "q"), ["ubd"] = S(x, "ubd") }).ToArray());
        if (Book(L(st, "_twid"), bin, g.Key.Item2, g.Sum(x => D(x, "q")), serials, true).Err is { } err) { errs.Add(err); continue; }
        Drop("transit", x => g.Contains(x));
    }
    st["_st"] = Rows("transit").Any(x => L(x, "_stid") == L(st, "StockTransferID")) ? 1 : 2;
    return errs.Count == all.GroupBy(x => (L(x, "_lid"), L(x, "siid"))).Count() ? Err(422, errs[0]) : Json(new JsonObject { ["Result"] = errs.Count > 0 ? 9 : 12, ["ConfirmRequiredExceptionMessage"] = string.Join(" ", errs) });
});
// New lines: each selection becomes a line allocated from the bin (and serials) chosen.
string AddStLines(Req q, JsonObject st, JsonNode items)
{
    foreach (var r in items as JsonArray ?? [])
    {
        var f = r?["f"];
        var bi = Find("binItems", "biid", L(f, "b"));
        if (bi == null || L(bi, "_wid") != L(st, "_wid")) return $"Bin item {L(f, "b")} not found in {S(st, "SourceWarehouseName")}.";
        var serials = AutoSerials(bi, D(f, "q"), f["s"], new HashSet<long>());
        if (D(f, "q") <= 0) return "Enter a quantity.";
        if (Free(bi) < D(f, "q")) return $"Only {Free(bi)} of {Code(L(bi, "siid"))} in bin {S(bi, "n")} is free.";
        foreach (var s in serials)
        {
            var t = Traces(L(bi, "biid")).FirstOrDefault(t => L(s, "tbi") > 0 && L(t, "tbiid") == L(s, "tbi") || Same(S(t, "id"), S(s, "id")));
            if (t == null || D(t, "_q") - Allocated(L(bi, "biid"), L(t, "tbiid")) < D(s, "q")) return $"{S(s, "id")} is not free in bin {S(bi, "n")}.";
        }
        var l = Add("docLines", new() { ["id"] = NextId("docLines", "id"), ["_doc"] = "ST", ["_hid"] = L(st, "StockTransferID"), ["siid"] = L(bi, "siid"), ["q"] = D(f, "q"), ["_qd"] = 0 });
        if (serials.Count == 0) NewAlloc(bi, D(f, "q"), l);
        foreach (var s in serials) NewAlloc(bi, D(s, "q"), l, L(Traces(L(bi, "biid")).First(t => L(s, "tbi") > 0 && L(t, "tbiid") == L(s, "tbi") || Same(S(t, "id"), S(s, "id"))), "tbiid"));
    }
    return null;
}
Post("WABStockTransfer/PostNewStockTransfer", q =>
{
    var h = q.Body?["StockTransfer"];
    var target = Rows("warehouses").FirstOrDefault(w => Same(S(w, "Name"), S(h, "Destination")));
    if (target == null) return Err(422, $"Choose the warehouse to transfer to.");
    if (L(target, "WarehouseID") == Wid(q)) return Err(422, "The stock is already in that warehouse.");
    if ((q.Body["TransferItems"] as JsonArray)?.Count is null or 0) return Err(422, "Add the items to transfer.");
    var id = NextId("stockTransfers", "StockTransferID");
    var st = (JsonObject)Pub(h).DeepClone();
    (st["StockTransferID"], st["Reference"], st["SourceWarehouseName"], st["Status"], st["_wid"], st["_twid"], st["_st"]) =
        (id, string.IsNullOrWhiteSpace(S(h, "Reference")) ? $"ST-{id:0000}" : S(h, "Reference"), S(Find("warehouses", "WarehouseID", Wid(q)), "Name"), 0, Wid(q), L(target, "WarehouseID"), 0);
    Add("stockTransfers", st);
    if (AddStLines(q, st, q.Body["TransferItems"]) is { } err)
    {
        foreach (var l in LinesOf("ST", id).ToList()) { Drop("allocations", a => L(a, "_lid") == L(l, "id")); T("docLines").Remove(l); }
        T("stockTransfers").Remove(st);
        return Err(422, err);
    }
    if (!string.IsNullOrEmpty(S(h, "SignedBy")))   // signed when created: despatched at once
        DespatchSt(q, st, Rows("allocations").Where(a => LinesOf("ST", id).Any(l => L(l, "id") == L(a, "_lid")))
            .Select(a => (JsonNode)new JsonObject { ["fid"] = L(a, "_lid"), ["aid"] = L(a, "AllocationID"), ["bin"] = L(a, "_biid"), ["q"] = D(a, "Quantity") }).ToList(), h);
    return Json(StOut(st));
});
Post("WABStockTransfer/PostNewLinesToStockTransfer", q =>
{
    if (StOf(L(q.Body?["StockTransfer"], "StockTransferID")) is not { } st) return Err(404, $"Stock transfer {L(q.Body?["StockTransfer"], "StockTransferID")} not found.");
    return AddStLines(q, st, q.Body["TransferItems"]) is { } err ? Err(422, err)
        : Json(new JsonObject { ["Result"] = 2, ["SOPOrderReturnID"] = L(st, "StockTransferID"), ["DocumentNo"] = S(st, "Reference"), ["Message"] = "", ["DespatchedItems"] = new JsonArray() });
});

// ---- J. Stocktakes ("stocktakes": fixed ones list their bins in "_bins", dynamic ones (_dyn) are for an item or a bin). The
// expected quantities are taken when a bin is first opened ("stocktakeItems"); a post sets the stock to the counts and keeps
// the variances. ----

JsonObject Stocktake(long id) => Find("stocktakes", "StocktakeID", id);
IEnumerable<string> StBins(JsonObject st) => st["_bins"] is JsonArray b ? b.Select(x => x.ToString())
    : Rows("binItems").Where(b => L(b, "_wid") == L(st, "WarehouseID") && (L(st, "StockItemID") == 0 || L(b, "siid") == L(st, "StockItemID")) && (S(st, "BinName") == null || Same(S(b, "n"), S(st, "BinName")))
        && !Picked(S(b, "n")) && !Packed(S(b, "n"))).Select(b => S(b, "n")).Distinct();
IEnumerable<JsonObject> CountItems(JsonObject st, string bin)
{
    bool Of(JsonObject c) => L(c, "_stid") == L(st, "StocktakeID") && Same(S(Find("binItems", "biid", L(c, "_biid")), "n"), bin);
    if (!Rows("stocktakeItems").Any(Of))
        foreach (var bi in Rows("binItems").Where(b => L(b, "_wid") == L(st, "WarehouseID") && Same(S(b, "n"), bin) && (L(st, "StockItemID") == 0 || L(b, "siid") == L(st, "StockItemID"))).ToList())
            Add("stocktakeItems", new() { ["StocktakeCountItemID"] = NextId("stocktakeItems", "StocktakeCountItemID"), ["_stid"] = L(st, "StocktakeID"), ["_biid"] = L(bi, "biid"), ["QuantityExpected"] = D(bi, "qis") });
    return Rows("stocktakeItems").Where(Of);
}
JsonObject CountOut(JsonObject c)
{
    var bi = Find("binItems", "biid", L(c, "_biid"));
    var item = Item(L(bi, "siid"));
    return new JsonObject
    {
        ["StocktakeCountItemID"] = L(c, "StocktakeCountItemID"), ["QuantityExpected"] = D(c, "QuantityExpected"), ["IsStockItemImageExist"] = B(item, "sie"), ["bi"] = BinOut(bi), ["ti"] = null,
        ["StockItem"] = Pub(item), ["StockItemID"] = L(item, "sid"), ["QuantitySelected"] = c["Counted"] != null ? D(c, "Counted") : 0,
        ["TraceableItems"] = new JsonArray(c["Counted"] != null ? Traces(L(bi, "biid")).Where(t => D(t, "_q") > 0).Select(t => TraceOut(t, D(t, "_q"))).ToArray() : [])
    };
}
JsonObject BinOfStocktake(JsonObject st, string bin)
{
    var items = CountItems(st, bin).ToList();
    var bi = Rows("binItems").FirstOrDefault(b => L(b, "_wid") == L(st, "WarehouseID") && Same(S(b, "n"), bin));
    return new JsonObject
    {
        ["StocktakeID"] = L(st, "StocktakeID"), ["Name"] = bin, ["ShowExpectedQuantity"] = bool.TryParse(Setting("ShowExpectedQuantityOnDynamicStocktake"), out var e) && e,
        ["Status"] = items.Count > 0 && items.All(c => c["Counted"] != null) ? 1 : 0, ["BinItem"] = bi == null ? null : BinOut(bi)
    };
}
IResult Stocktakes(Req q, bool dyn) => List(Rows("stocktakes").Where(s => L(s, "WarehouseID") == Wid(q) && B(s, "_dyn") == dyn && L(s, "StockTakeStatusID") == 1).Select(Pub));
IResult StocktakeBins(Req q) => Stocktake(q.L("StocktakeID")) is { } st ? List(StBins(st).Select(b => BinOfStocktake(st, b))) : Err(404, $"Stocktake {q.Q("StocktakeID")} not found.");
IResult StocktakeItems(Req q) => Stocktake(q.L("StocktakeID")) is { } st ? List(CountItems(st, q.Q("BinName")).Select(CountOut)) : Err(404, $"Stocktake {q.Q("StocktakeID")} not found.");
Get("WABStocktake/GetActiveStocktakes", q => Stocktakes(q, false));
Get("WABDynamicStocktake/GetActiveDynamicStocktakes", q => Stocktakes(q, true));
Get("WABStocktake/GetStocktakeBins", StocktakeBins);
Get("WABDynamicStocktake/GetDynamicStocktakeBins", StocktakeBins);
Get("WABStocktake/GetStocktakeItems", StocktakeItems);
Get("WABDynamicStocktake/GetDynamicStocktakeItems", StocktakeItems);
// Sets each counted bin item to its count; serial/batch counts set each traceable (one not yet in the bin is booked in).
// Allocations beyond what is left are cut: first those of serials/batches no longer there, then the latest.
void Trim(JsonObject bi)
{
    var biid = L(bi, "biid");
    void Cut(JsonObject a, decimal over) { if (over >= D(a, "Quantity")) T("allocations").Remove(a); else if (over > 0) a["Quantity"] = D(a, "Quantity") - over; }
    foreach (var a in Allocs(biid).Where(a => L(a, "_tbiid") > 0).ToList()) Cut(a, Allocated(biid, L(a, "_tbiid")) - D(Find("traceableItems", "tbiid", L(a, "_tbiid")), "_q"));
    foreach (var a in Allocs(biid).Reverse().ToList()) Cut(a, Allocated(biid) - D(bi, "qis"));
}
string PostCounts(Req q)
{
    var st = Stocktake(L(q.Body, "StocktakeID"));
    if (st == null) return $"Stocktake {L(q.Body, "StocktakeID")} not found.";
    foreach (var apply in new[] { false, true })
    foreach (var r in q.Body["CountItems"]?.AsArray() ?? [])
    {
        var c = Find("stocktakeItems", "StocktakeCountItemID", L(r, "StocktakeCountItemID"));
        if (c == null || L(c, "_stid") != L(st, "StocktakeID")) return $"Count item {L(r, "StocktakeCountItemID")} is not on {S(st, "Name")}.";
        var bi = Find("binItems", "biid", L(c, "_biid"));
        var counts = (r["TraceableItems"] as JsonArray ?? []).Select(t => t.AsObject()).ToList();
        var qty = D(r, "QuantitySelected");
        if (qty < 0) return "A count cannot be negative.";
        if (!apply && L(Item(L(bi, "siid")), "tt") == 0) continue;
        if (L(Item(L(bi, "siid")), "tt") != 0)
        {
            if (counts.Sum(t => D(t, "QuantitySelected")) != qty) return $"Batch/serial counts must make up the count ({qty}) of {Code(L(bi, "siid"))} in bin {S(bi, "n")}.";
            if (!apply) continue;
            foreach (var t in Traces(L(bi, "biid")).Where(t => !counts.Any(x => L(x, "TraceableItemID") == L(t, "tiid") || Same(S(x, "IdentificationNo"), S(t, "id"))))) t["_q"] = 0;
            foreach (var x in counts)
                if (Traces(L(bi, "biid")).FirstOrDefault(t => L(x, "TraceableItemID") > 0 && L(t, "tiid") == L(x, "TraceableItemID") || Same(S(t, "id"), S(x, "IdentificationNo"))) is { } t) t["_q"] = D(x, "QuantitySelected");
                else if (D(x, "QuantitySelected") > 0)
                {
                    bi["qis"] = D(bi, "qis") - D(x, "QuantitySelected");
                    if (Receive(bi, D(x, "QuantitySelected"), [new JsonObject { ["id"] = S(x, "IdentificationNo"), ["q"] = D(x, "QuantitySelected"), ["ubd"] = S(x, "UseByDate"), ["sbd"] = S(x, "SellByDate") }], true) is { } err) return err;
                }
        }
        (c["Counted"], c["Variance"], c["CountedBy"], c["CountedAt"]) = (qty, qty - D(c, "QuantityExpected"), S(q.User, "Username"), Now());
        Log(q, "movements", new() { ["Type"] = "Stocktake", ["Stocktake"] = S(st, "Name"), ["BinItemID"] = L(bi, "biid"), ["Expected"] = D(c, "QuantityExpected"), ["Counted"] = qty, ["Variance"] = qty - D(bi, "qis") });
        bi["qis"] = qty;
        Trim(bi);
    }
    if (StBins(st).All(b => CountItems(st, b).All(c => c["Counted"] != null))) st["StockTakeStatusID"] = 2;
    return null;
}
Post("WABStocktake/PostStocktakeBinValues", q => Done(PostCounts(q)));
Post("WABDynamicStocktake/PostDynamicStocktakeBinValues", q => PostCounts(q) is { } err ? Err(422, err) : Json(new JsonObject { ["Result"] = 2, ["Message"] = "" }));
JsonObject NewStocktake(Req q, string name, long siid, string bin) => Add("stocktakes", new()
{
    ["StocktakeID"] = NextId("stocktakes", "StocktakeID"), ["Name"] = name, ["StockTakeStatusID"] = 1, ["WarehouseID"] = Wid(q), ["BinName"] = bin, ["StockItemID"] = siid, ["Date"] = Now(), ["_dyn"] = true
});
Post("WABDynamicStocktake/CreateDynamicStocktakeForStockItem", q => Rows("stockItems").FirstOrDefault(s => Same(S(s, "c"), q.Q("StockCode"))) is { } si
    ? Json(Pub(Rows("stocktakes").FirstOrDefault(s => B(s, "_dyn") && L(s, "StockTakeStatusID") == 1 && L(s, "WarehouseID") == Wid(q) && L(s, "StockItemID") == L(si, "sid") && S(s, "BinName") == null)
        ?? NewStocktake(q, $"Count of {S(si, "c")}", L(si, "sid"), null))) : Err(404, $"Stock item {q.Q("StockCode")} not found."));
Post("WABDynamicStocktake/CreateDynamicStocktakeForBin", q => Rows("bins").FirstOrDefault(b => L(b, "WarehouseID") == Wid(q) && Same(S(b, "Name"), q.Q("BinName"))) is { } bin
    ? Json(Pub(Rows("stocktakes").FirstOrDefault(s => B(s, "_dyn") && L(s, "StockTakeStatusID") == 1 && L(s, "WarehouseID") == Wid(q) && L(s, "StockItemID") == 0 && Same(S(s, "BinName"), S(bin, "Name")))
        ?? NewStocktake(q, $"Count of bin {S(bin, "Name")}", 0, S(bin, "Name")))) : Err(404, $"Bin '{q.Q("BinName")}' not found."));
// Found stock: a count item for a bin item (expected 0 when it was not counted yet), with the quantity found.
Post("WABDynamicStocktake/CreateDynamicStocktakeItem", q =>
{
    var (stid, biid) = q.Body != null ? (L(q.Body, "sid"), L(q.Body, "bid")) : (q.L("StockTakeID"), q.L("BinItemID"));
    if (Stocktake(stid) is not { } st) return Err(404, $"Stocktake {stid} not found.");
    if (Find("binItems", "biid", biid) is not { } bi || L(bi, "_wid") != L(st, "WarehouseID")) return Err(404, $"Bin item {biid} not found.");
    if (st["_bins"] is JsonArray bins && !bins.Any(b => Same(b.ToString(), S(bi, "n")))) bins.Add(S(bi, "n"));
    var c = CountItems(st, S(bi, "n")).FirstOrDefault(c => L(c, "_biid") == biid)
        ?? Add("stocktakeItems", new() { ["StocktakeCountItemID"] = NextId("stocktakeItems", "StocktakeCountItemID"), ["_stid"] = stid, ["_biid"] = biid, ["QuantityExpected"] = D(bi, "qis") });
    var o = CountOut(c);
    (o["QuantitySelected"], o["TraceableItems"]) = (q.Body != null ? D(q.Body, "iq") : 0, q.Body?["s"] is JsonArray s ? new JsonArray(s.Select(x => (JsonNode)new JsonObject
        { ["id"] = S(x, "id"), ["qs"] = D(x, "q"), ["tt"] = L(Item(L(bi, "siid")), "tt"), ["tiid"] = L(x, "ti"), ["Attr"] = new JsonArray() }).ToArray()) : new JsonArray());
    return Json(o);
});

// ---- K. Works orders ("worksOrders"; lines "WO" with _qd issued; finished items "woFinished"; issues "woIssues";
// operations with their cost transactions) ----

JsonObject Wo(long id) => Find("worksOrders", "WorksOrderID", id);
JsonObject WoOut(JsonObject wo)
{
    var o = Pub(wo).AsObject();
    (o["FGItemCode"], o["FGItemName"]) = (Code(L(wo, "FGStockItemID")), S(Item(L(wo, "FGStockItemID")), "n"));
    o["Picking"] = LinesOf("WO", L(wo, "WorksOrderID")).SelectMany(l => LineAllocs(L(l, "id"))).Any(a => Picked(BinOf(a)));
    return o;
}
JsonObject WoLine(JsonObject l, JsonObject extra = null)
{
    var item = Item(L(l, "siid"));
    var wh = Find("warehouses", "WarehouseID", L(Wo(L(l, "_hid")), "_wid"));
    var o = new JsonObject
    {
        ["woid"] = L(l, "_hid"), ["won"] = S(Wo(L(l, "_hid")), "WONumber"), ["wolid"] = L(l, "id"), ["q"] = D(l, "q"), ["aq"] = LineAllocs(L(l, "id")).Sum(a => D(a, "Quantity")), ["iq"] = D(l, "_qd"),
        ["idate"] = l["_idate"]?.DeepClone(), ["iid"] = L(item, "sid"), ["si"] = Pub(item), ["wh"] = Pub(wh), ["lt"] = L(l, "lt"), ["serial"] = new JsonArray()
    };
    foreach (var (k, v) in extra ?? []) o[k] = v?.DeepClone();
    return o;
}
bool OpenWo(JsonObject wo) => Rows("woFinished").Any(f => L(f, "SiWorksOrderID") == L(wo, "WorksOrderID") && D(f, "TotalQuantity") > D(f, "BookedQuantity"));
Get("WABWorksOrder/GetWorksOrdersToAction", q => List(Rows("worksOrders").Where(w => L(w, "_wid") == Wid(q) && B(w, "_bf") == q.B("Backflushing") && OpenWo(w)).Select(WoOut)));
// One row per allocation (aq, its bin), and one per bin issued from (iq, with the serials issued).
Get("WABWorksOrder/GetWorksOrderLinesToAction", q => Wo(q.L("WorksOrderID")) is null ? Err(404, $"Works order {q.Q("WorksOrderID")} not found.") : List(LinesOf("WO", q.L("WorksOrderID")).SelectMany(l =>
    LineAllocs(L(l, "id")).Select(a => WoLine(l, new() { ["aq"] = D(a, "Quantity"), ["iq"] = 0, ["aid"] = L(a, "AllocationID"), ["bi"] = BinOut(Find("binItems", "biid", L(a, "_biid"))),
            ["serial"] = new JsonArray(L(a, "_tbiid") > 0 ? [TraceOut(Find("traceableItems", "tbiid", L(a, "_tbiid")), D(a, "Quantity"))] : []) }))
        .Concat(Rows("woIssues").Where(i => L(i, "_wolid") == L(l, "id") && D(i, "q") > 0).GroupBy(i => L(i, "_biid")).Select(g => WoLine(l, new()
        {
            ["aq"] = 0, ["iq"] = g.Sum(i => D(i, "q")), ["bi"] = BinOut(Find("binItems", "biid", g.Key)),
            ["serial"] = new JsonArray(g.Where(i => S(i, "id") != null).Select(i => (JsonNode)new JsonObject { ["id"] = S(i, "id"), ["tiid"] = L(i, "tiid"), ["qs"] = D(i, "q"), ["Attr"] = new JsonArray() }).ToArray())
        }))))));
Get("WABWorksOrder/WorksOrderLines/warehouse", q => List(Rows("docLines").Where(l => S(l, "_doc") == "WO" && Wo(L(l, "_hid")) is { } wo && L(wo, "_wid") == q.L("warehouseid") && OpenWo(wo)
    && (q.L("worksorderid") == 0 || L(l, "_hid") == q.L("worksorderid")) && (q.L("stockitemid") == 0 || L(l, "siid") == q.L("stockitemid"))).Select(l => WoLine(l))));
JsonObject Finished(JsonObject f)
{
    var o = Pub(f).AsObject();
    var item = Item(L(f, "StockItemID"));
    (o["wn"], o["QuantityToBook"], o["StockItem"], o["lbr"], o["ComponentTraceableItems"]) = (S(Wo(L(f, "SiWorksOrderID")), "WONumber"), D(f, "TotalQuantity") - D(f, "BookedQuantity"), Pub(item), 1, new JsonArray());
    return o;
}
Get("WABWorksOrder/GetWorksOrderFinishedStockItem", q => Rows("woFinished").FirstOrDefault(f => L(f, "SiWorksOrderID") == q.L("WorksOrderID") && L(f, "StockItemID") == q.L("StockItemID")) is { } f
    ? Json(Finished(f)) : Err(404, $"Works order {q.Q("WorksOrderID")} has no finished item {q.Q("StockItemID")}."));
Get("WABWorksOrder/GetWorksOrderFinishedItems", q => List(Rows("woFinished").Where(f => L(f, "SiWorksOrderID") == q.L("WorksOrderID")).Select(Finished)));
// For a backflush each finished item carries its traceable components (one finished item's worth), whose serials are chosen.
Get("WABWorksOrder/GetWorksOrderFinishedItemsForBackflush", q => List(Rows("woFinished").Where(f => L(f, "SiWorksOrderID") == q.L("WorksOrderID") && D(f, "TotalQuantity") > D(f, "BookedQuantity")).Select(f =>
{
    var o = Finished(f);
    o["ComponentTraceableItems"] = new JsonArray(Bom(q, Item(L(f, "StockItemID")), 1).Where(c => L(c["StockItem"], "tt") != 0).ToArray());
    return o;
})));
// Issues stock from a bin to a works order line: the allocation sent (else the line's in that bin, else free stock).
string IssueToLine(Req q, JsonObject l, JsonObject bi, decimal qty, JsonNode serials, long aid, long reason = 0)
{
    if (l == null || bi == null) return l == null ? "Works order line not found." : "Bin item not found.";
    if (L(bi, "siid") != L(l, "siid")) return $"Bin item {L(bi, "biid")} holds {Code(L(bi, "siid"))}, not {Code(L(l, "siid"))}.";
    var aids = (aid > 0 && Allocs(L(bi, "biid")).Any(a => L(a, "AllocationID") == aid) ? [aid] : Allocs(L(bi, "biid")).Where(a => L(a, "_lid") == L(l, "id")).Select(a => L(a, "AllocationID"))).ToHashSet();
    var s = AutoSerials(bi, qty, serials, aids);
    var held = Allocs(L(bi, "biid")).Where(a => aids.Contains(L(a, "AllocationID"))).Sum(a => D(a, "Quantity"));
    if (Move(new JsonObject { ["b"] = L(bi, "biid"), ["q"] = qty, ["aids"] = new JsonArray(aids.Select(i => JsonValue.Create(i)).ToArray()), ["s"] = s }, null, held >= qty ? 1 : held > 0 ? 0 : 2) is { } err) return err;
    (l["_qd"], l["_idate"]) = (D(l, "_qd") + qty, Now());
    foreach (var (sq, x) in s.Count > 0 ? s.Select(x => (D(x, "q"), x)) : [(qty, null)])
        Log(q, "woIssues", new() { ["id"] = S(x, "id"), ["tiid"] = L(Find("traceableItems", "tbiid", L(x, "tbi")) ?? Rows("traceableItems").FirstOrDefault(t => Same(S(t, "id"), S(x, "id"))), "tiid"),
            ["_wolid"] = L(l, "id"), ["_biid"] = L(bi, "biid"), ["q"] = sq, ["Reason"] = reason });
    return null;
}
// Un-issues from a line back into a bin (the bin named, else the one it was issued from).
string UnIssue(Req q, long wolid, long biid, string toBin, decimal qty, JsonNode serials)
{
    var l = Line(wolid);
    if (l == null || S(l, "_doc") != "WO") return $"Works order line {wolid} not found.";
    if (qty > D(l, "_qd")) return $"Only {D(l, "_qd")} of {Code(L(l, "siid"))} is issued to {S(Wo(L(l, "_hid")), "WONumber")}.";
    var from = Find("binItems", "biid", biid);
    var to = string.IsNullOrEmpty(toBin) ? from : BinItemFor(L(Wo(L(l, "_hid")), "_wid"), toBin, L(l, "siid"));
    if (to == null) return $"Bin '{toBin}' not found.";
    var s = (serials as JsonArray ?? []).Where(x => D(x, "q") > 0).Select(x => x.AsObject()).ToList();
    if (L(Item(L(l, "siid")), "tt") != 0 && s.Count == 0)
        s = Rows("woIssues").Where(i => L(i, "_wolid") == wolid && S(i, "id") != null && D(i, "q") > 0).Select(i => new JsonObject { ["id"] = S(i, "id"), ["q"] = D(i, "q") }).ToList();
    if (Receive(to, qty, s, true) is { } err) return err;
    l["_qd"] = D(l, "_qd") - qty;
    var left = qty;
    foreach (var i in Rows("woIssues").Where(i => L(i, "_wolid") == wolid && D(i, "q") > 0 && (s.Count == 0 || s.Any(x => Same(S(x, "id"), S(i, "id"))))).OrderByDescending(i => L(i, "_biid") == biid).ToList())
    {
        var m = Math.Min(left, s.Count == 0 ? D(i, "q") : Math.Min(D(i, "q"), D(s.First(x => Same(S(x, "id"), S(i, "id"))), "q")));
        (i["q"], left) = (D(i, "q") - m, left - m);
        if (left == 0) break;
    }
    Log(q, "movements", new() { ["Type"] = "WorksOrderUnissue", ["LineID"] = wolid, ["BinItemID"] = L(to, "biid"), ["Quantity"] = qty });
    return null;
}
// Each row issues from its bin item ("bid"), else from the bin item its allocation is in.
Post("WABWorksOrder/IssueWorksOrderAllocations", q =>
{
    foreach (var r in q.Body as JsonArray ?? [])
        if (IssueToLine(q, Line(L(r, "wolid")) ?? Line(L(Find("allocations", "AllocationID", L(r, "id")), "_lid")),
            Find("binItems", "biid", L(r, "bid") > 0 ? L(r, "bid") : L(Find("allocations", "AllocationID", L(r, "id")), "_biid")), D(r, "q"), r["serial"], L(r, "id")) is { } err) return Err(422, err);
    return Results.Ok();
});
Post("WABWorksOrder/UnIssueWorksOrderItems", q => Done((q.Body as JsonArray ?? []).Select(r => UnIssue(q, L(r, "wolid"), L(r, "bid"), null, D(r, "q"), new JsonArray(
    (r["serial"] as JsonArray ?? []).Select(t => (JsonNode)new JsonObject { ["id"] = S(t, "id"), ["q"] = D(t, "qs") }).ToArray()))).FirstOrDefault(e => e != null)));
// From goods in (a PickListItem: bi, StockItem, QuantitySelected, TraceableItems, wolid): allocate to, or issue to, the line.
Post("WABWorksOrder/AllocateWorksOrderLine", q =>
{
    var (l, bi, qty) = (Line(L(q.Body, "wolid")), Find("binItems", "biid", L(q.Body?["bi"], "biid")), D(q.Body, "QuantitySelected"));
    if (l == null || S(l, "_doc") != "WO") return Err(404, $"Works order line {L(q.Body, "wolid")} not found.");
    if (bi == null || L(bi, "siid") != L(l, "siid")) return Err(404, $"Bin item {L(q.Body?["bi"], "biid")} not found.");
    if (qty <= 0 || qty > Free(bi)) return Err(422, $"Only {Free(bi)} of {Code(L(bi, "siid"))} in bin {S(bi, "n")} is free.");
    var s = AutoSerials(bi, qty, new JsonArray((q.Body["TraceableItems"] as JsonArray ?? []).Select(t => (JsonNode)new JsonObject { ["id"] = S(t, "id"), ["tbi"] = L(t, "tbiid"), ["q"] = D(t, "qs") }).ToArray()), new HashSet<long>());
    if (s.Count == 0) NewAlloc(bi, qty, l);
    foreach (var x in s) NewAlloc(bi, D(x, "q"), l, L(x, "tbi") > 0 ? L(x, "tbi") : L(Traces(L(bi, "biid")).FirstOrDefault(t => Same(S(t, "id"), S(x, "id"))), "tbiid"));
    return Results.Ok();
});
Post("WABWorksOrder/IssueWorksOrderLine", q => Done(IssueToLine(q, Line(L(q.Body, "wolid")) is { } l && S(l, "_doc") == "WO" ? l : null, Find("binItems", "biid", L(q.Body?["bi"], "biid")), D(q.Body, "QuantitySelected"),
    new JsonArray((q.Body?["TraceableItems"] as JsonArray ?? []).Select(t => (JsonNode)new JsonObject { ["id"] = S(t, "id"), ["tbi"] = L(t, "tbiid"), ["q"] = D(t, "qs") }).ToArray()), L(q.Body, "aid"))));
// Books finished items into stock (PostWOFinishedItemRequest: the add-stock request and "wofid").
Post("WABWorksOrder/BookWorksOrderFinishedItems", q =>
{
    var b = q.Body;
    var f = Find("woFinished", "WorksOrderFinishedItemID", L(b, "wofid")) ?? Rows("woFinished").FirstOrDefault(f => L(f, "StockItemID") == L(b, "StockItemID") && OpenWo(Wo(L(f, "SiWorksOrderID"))));
    if (f == null) return Err(404, $"Works order finished item {L(b, "wofid")} not found.");
    var qty = D(b, "QuantitySelected");
    if (qty > D(f, "TotalQuantity") - D(f, "BookedQuantity") && !(bool.TryParse(Setting("AllowOverBook"), out var ob) && ob)) return Err(422, $"Only {D(f, "TotalQuantity") - D(f, "BookedQuantity")} of {Code(L(f, "StockItemID"))} is left to book on {S(Wo(L(f, "SiWorksOrderID")), "WONumber")}.");
    var bi = L(b, "BinItemID") > 0 ? Find("binItems", "biid", L(b, "BinItemID")) : BinItemFor(L(Wo(L(f, "SiWorksOrderID")), "_wid"), S(b, "BinName"), L(f, "StockItemID"));
    if (bi == null) return Err(422, $"Bin '{S(b, "BinName")}' not found.");
    if (Receive(bi, qty, (b["TraceableItemBasics"] as JsonArray is { Count: > 0 } tb ? tb : b["TraceableItems"] as JsonArray ?? []).Select(s => s.AsObject())) is { } err) return Err(422, err);
    f["BookedQuantity"] = D(f, "BookedQuantity") + qty;
    var (guid, id) = (Guid.NewGuid().ToString(), NextId("woBookings", "id"));
    Log(q, "woBookings", new() { ["id"] = id, ["WorksOrderFinishedItemID"] = L(f, "WorksOrderFinishedItemID"), ["BinItemID"] = L(bi, "biid"), ["Quantity"] = qty, ["SessionGuid"] = guid });
    return Json(new JsonObject { ["Result"] = 2, ["SessionGuid"] = guid, ["SiWorksOrderFinishedItemTranID"] = id });
});
Get("WABWorksOrder/GetTraceableItemsFromWOIssueHistory", q => List(Rows("woIssues").Where(i => L(i, "_wolid") == q.L("WorksOrderLineID") && (q.L("BinItemID") == 0 || L(i, "_biid") == q.L("BinItemID")) && D(i, "q") > 0 && S(i, "id") != null)
    .GroupBy(i => S(i, "id")).Select(g => new JsonObject { ["id"] = g.Key, ["tiid"] = L(g.First(), "tiid"), ["qs"] = g.Sum(i => D(i, "q")), ["qav"] = g.Sum(i => D(i, "q")), ["tt"] = L(Item(L(Line(q.L("WorksOrderLineID")), "siid")), "tt"), ["Attr"] = new JsonArray() })));
Get("WABWorksOrder/GetWOPStockItemSettings", q => Item(q.L("StockItemID")) is { } si ? Json(new JsonObject { ["StockItemID"] = L(si, "sid"), ["DefaultWarehouseWhenComponentID"] = L(si, "_cwid") > 0 ? L(si, "_cwid") : ((JsonArray)si["_wids"]).Select(w => (long)w).FirstOrDefault() })
    : Err(404, $"Stock item {q.Q("StockItemID")} not found."));
JsonObject OpOut(JsonObject o) { var x = Pub(o).AsObject(); (x["WONumber"], x["WOName"]) = (S(Wo(L(o, "SiWorksOrderID")), "WONumber"), Code(L(Wo(L(o, "SiWorksOrderID")), "FGStockItemID"))); return x; }
Get("WABWorksOrder/GetOperations", q => List(Rows("operations").Select(OpOut)));
Get("WABWorksOrder/FindActiveOperation", q => List(Rows("operations").Where(o => Rows("opTransactions").Any(t => L(t, "_opid") == L(o, "SiOperationID") && t["EndDate"] == null && Same(S(t, "EmployeeName"), q.Q("userName")))).Select(OpOut)));
Get("WABWorksOrder/OperationTransactionHistory", q => List(Rows("opTransactions").Where(t => L(t, "SiWorksOrderLineID") == q.L("worksOrderLineID"))));
// "New" starts time on the operation for the user; "End" ends the user's open time and records its length.
Post("WABWorksOrder/PostOperationActivity", q =>
{
    var b = q.Body;
    if (Find("operations", "SiOperationID", L(b, "opid")) is not { } op) return Err(404, $"Operation {S(b, "opid")} not found.");
    var open = Rows("opTransactions").FirstOrDefault(t => L(t, "_opid") == L(op, "SiOperationID") && t["EndDate"] == null && Same(S(t, "EmployeeName"), S(b, "user")));
    if (Same(S(b, "at"), "End"))
    {
        if (open == null) return Err(422, $"{S(b, "user")} has no time running on {S(op, "ID")}.");
        var span = DateTime.Now - DateTime.Parse(S(open, "StartDate"), CultureInfo.InvariantCulture);
        (open["EndDate"], open["ActualHours"], open["ActualMinutes"], open["ActualSeconds"], op["Status"]) = (Now(), (int)span.TotalHours, span.Minutes, span.Seconds, "Stopped");
        return Results.Ok();
    }
    if (open != null) return Err(422, $"{S(b, "user")} already has time running on {S(op, "ID")}.");
    Add("opTransactions", new() { ["SiWorksOrderCostTransactionID"] = NextId("opTransactions", "SiWorksOrderCostTransactionID"), ["SiWorksOrderLineID"] = L(op, "SiWorksOrderLineID"), ["_opid"] = L(op, "SiOperationID"),
        ["ActualQuantity"] = 0, ["EmployeeName"] = S(b, "user"), ["CostName"] = S(op, "ID"), ["CostDescription"] = S(op, "Description"), ["StartDate"] = Now(), ["EndDate"] = null });
    op["Status"] = "In Progress";
    return Results.Ok();
});
Get("WABWorksOrder/GetObbezoWABWOWavesToPick", q => List(Rows("waves").Where(w => w["_wos"] != null && L(w, "_wid") == Wid(q) && L(w, "pst") < 2).Select(w => new JsonObject
{
    ["wid"] = L(w, "id"), ["pno"] = S(w, "no"), ["wty"] = L(w, "wty"), ["pst"] = L(w, "pst"), ["cat"] = S(w, "dtc"), ["cby"] = S(w, "cby"), ["sos"] = new JsonArray(),
    ["wos"] = new JsonArray(w["_wos"].AsArray().Select(i => Wo((long)i)).Where(x => x != null).Select(x => (JsonNode)WoOut(x)).ToArray())
})));
Get("WABWorksOrder/GetObbezoWABWOWavesToPickOrderList", q => (Wave(q.L("ObbezoWABWaveID")) ?? WaveByNo(q.Q("PickNumber"))) is { } w && w["_wos"] is JsonArray wos
    ? List(wos.SelectMany(i => PickList(LinesOf("WO", (long)i), 2))) : Err(404, $"Works order wave {q.Q("PickNumber")} not found."));
// The components of "quantity" of an item by its BOM, each with a bin to take it from (the source bin when it holds it).
Get("WABWorksOrder/GetTraceableItemsFromBOM", q =>
{
    if (Item(q.L("StockItemID")) is not { } fg) return Err(404, $"Stock item {q.Q("StockItemID")} not found.");
    var qty = decimal.TryParse(q.Q("quantity")?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 1;   // sent in the device's culture
    return List(Bom(q, fg, qty));
});
// The components of qty of a finished item, each from the bin named (else its bin with the most free stock).
IEnumerable<JsonObject> Bom(Req q, JsonObject fg, decimal qty)
{
    var wid = Wid(q);
    return Rows("boms").Where(b => L(b, "_pid") == L(fg, "sid")).Select(b =>
    {
        var bins = Rows("binItems").Where(x => L(x, "_wid") == wid && L(x, "siid") == L(b, "siid") && !Picked(S(x, "n")) && !Packed(S(x, "n"))).ToList();
        var bi = bins.FirstOrDefault(x => Same(S(x, "n"), q.Q("SourceBinName")) && Free(x) > 0) ?? bins.OrderByDescending(Free).FirstOrDefault();
        var item = Item(L(b, "siid"));
        var o = bi == null ? new JsonObject { ["StockItem"] = Pub(item), ["StockItemID"] = L(item, "sid"), ["TraceableItems"] = new JsonArray(), ["sqr"] = D(b, "q") * qty } : Sel(bi, D(b, "q") * qty);
        (o["bflt"], o["ficd"], o["whid"], o["whnm"], o["c"], o["d"], o["fid"]) = (L(item, "bit") is 1 or 2 ? 2 : 0, S(fg, "c"), wid, S(Find("warehouses", "WarehouseID", wid), "Name"), S(item, "c"), S(item, "n"), L(item, "sid"));
        return o;
    });
}
// Books the finished item and consumes its components: the component picks sent (bin, q, serials), else by BOM from free stock.
IResult Backflush(Req q, JsonObject wo)
{
    var b = q.Body;
    var (siid, qty) = (L(b, "StockItemID"), D(b, "Quantity"));
    if (Item(siid) == null) return Err(404, $"Stock item {siid} not found.");
    var f = wo == null ? null : Rows("woFinished").FirstOrDefault(x => L(x, "SiWorksOrderID") == L(wo, "WorksOrderID") && L(x, "StockItemID") == siid);
    if (wo != null && f == null) return Err(422, $"{Code(siid)} is not made on {S(wo, "WONumber")}.");
    var fwid = L(b, "FinishedGoodsWarehouseID") > 0 ? L(b, "FinishedGoodsWarehouseID") : Wid(q);
    var cwid = L(b, "ComponentWarehouseID") > 0 ? L(b, "ComponentWarehouseID") : fwid;
    var bi = L(b, "FinsihedItemBinItemID") > 0 ? Find("binItems", "biid", L(b, "FinsihedItemBinItemID")) : BinItemFor(fwid, S(b, "FinishedItemBinName"), siid);
    if (bi == null) return Err(422, $"Bin '{S(b, "FinishedItemBinName")}' not found.");
    var picks = (b["ComponentBackFlushTraceableItems"] as JsonArray ?? []).Where(p => D(p, "q") > 0).ToList();
    var bom = Rows("boms").Where(x => L(x, "_pid") == siid).ToList();
    foreach (var c in bom)
    {
        var need = D(c, "q") * qty;
        var sent = picks.Where(p => L(p, "si") == L(c, "siid") || L(Find("binItems", "biid", L(p, "bin")), "siid") == L(c, "siid")).ToList();
        if (sent.Count == 0 && bom.Count > 0 && Rows("binItems").Where(x => L(x, "_wid") == cwid && L(x, "siid") == L(c, "siid") && !Picked(S(x, "n")) && !Packed(S(x, "n"))).Sum(Free) < need)
            return Err(422, $"Not enough free {Code(L(c, "siid"))} to make {qty} of {Code(siid)}.");
        if (sent.Count > 0 && sent.Sum(p => D(p, "q")) != need) return Err(422, $"{need} of {Code(L(c, "siid"))} is needed to make {qty} of {Code(siid)}, not {sent.Sum(p => D(p, "q"))}.");
        if (sent.FirstOrDefault(p => Find("binItems", "biid", L(p, "bin")) is not { } x || Free(x) < sent.Where(y => L(y, "bin") == L(p, "bin")).Sum(y => D(y, "q"))) is { } lacking)
            return Err(422, $"Only {Free(Find("binItems", "biid", L(lacking, "bin")))} of {Code(L(c, "siid"))} in bin {S(Find("binItems", "biid", L(lacking, "bin")), "n")} is free.");
    }
    if (Receive(bi, qty, (b["TraceableItems"] as JsonArray ?? []).Select(s => s.AsObject())) is { } err) return Err(422, err);
    foreach (var c in bom)
    {
        var sent = picks.Where(p => L(p, "si") == L(c, "siid") || L(Find("binItems", "biid", L(p, "bin")), "siid") == L(c, "siid")).ToList();
        var line = wo == null ? null : LinesOf("WO", L(wo, "WorksOrderID")).FirstOrDefault(l => L(l, "siid") == L(c, "siid"));
        foreach (var p in sent)
            if (Move(new JsonObject { ["b"] = L(p, "bin"), ["q"] = D(p, "q"), ["s"] = AutoSerials(Find("binItems", "biid", L(p, "bin")), D(p, "q"), p["s"], new HashSet<long>()) }, null, 2) is { } e) return Err(422, e);
        if (sent.Count == 0 && TakeFree(cwid, L(c, "siid"), D(c, "q") * qty, null) is { } e2) return Err(422, e2);
        if (line != null) line["_qd"] = D(line, "_qd") + D(c, "q") * qty;
    }
    if (f != null) f["BookedQuantity"] = D(f, "BookedQuantity") + qty;
    var guid = Guid.NewGuid().ToString();
    Log(q, "movements", new() { ["Type"] = "Backflush", ["WorksOrder"] = S(wo, "WONumber"), ["BinItemID"] = L(bi, "biid"), ["Quantity"] = qty, ["Reference"] = S(b, "Reference"), ["SessionGuid"] = guid });
    return Json(new JsonObject { ["Result"] = 2, ["SessionGuid"] = guid, ["ForeignID"] = L(bi, "biid") });
}
Post("WABWorksOrder/BackflushStockItem", q => Backflush(q, null));
Post("WABWorksOrder/BackflushWorksOrder", q => Wo(L(q.Body, "SiWorkOrderID")) is { } wo ? Backflush(q, wo) : Err(404, $"Works order {L(q.Body, "SiWorkOrderID")} not found."));
// WorksOrderAPI (integrated user): a new quantity for the works order's finished item.
Post("WorksOrderAPI/AmendWorksOrder", q =>
{
    var wo = Rows("worksOrders").FirstOrDefault(w => Same(S(w, "WONumber"), S(q.Body, "SpecificWorksOrderNumber")));
    if (wo == null) return Err(404, $"Works order {S(q.Body, "SpecificWorksOrderNumber")} not found.");
    if (!decimal.TryParse(S(q.Body, "WOQuantity"), NumberStyles.Float, CultureInfo.InvariantCulture, out var qty) || qty <= 0) return Err(422, "Enter the works order quantity.");
    var f = Rows("woFinished").FirstOrDefault(x => L(x, "SiWorksOrderID") == L(wo, "WorksOrderID") && (string.IsNullOrEmpty(S(q.Body, "BOMStockCode")) || Same(Code(L(x, "StockItemID")), S(q.Body, "BOMStockCode"))));
    if (f == null) return Err(404, $"{S(q.Body, "BOMStockCode")} is not made on {S(wo, "WONumber")}.");
    if (qty < D(f, "BookedQuantity")) return Err(422, $"{D(f, "BookedQuantity")} is already booked on {S(wo, "WONumber")}.");
    f["TotalQuantity"] = qty;
    return Results.Ok();
});
// An extra issue from a bin to the works order (its line for the item, made when missing), with a change reason.
Post("WorksOrderLineAPI/AddOrUpdateComponentWorksOrderLine", q =>
{
    var b = q.Body;
    if (Wo(L(b, "WorksOrderID")) is not { } wo) return Err(404, $"Works order {L(b, "WorksOrderID")} not found.");
    if (Find("binItems", "biid", L(b, "BinItemID")) is not { } bi) return Err(404, $"Bin item {L(b, "BinItemID")} not found.");
    if (Find("changeReasons", "ChangeReasonID", L(b, "ChangeReasonID")) == null) return Err(422, "Choose a reason for the change.");
    var l = LinesOf("WO", L(wo, "WorksOrderID")).FirstOrDefault(l => L(l, "siid") == L(bi, "siid"))
        ?? new() { ["id"] = NextId("docLines", "id"), ["_doc"] = "WO", ["_hid"] = L(wo, "WorksOrderID"), ["siid"] = L(bi, "siid"), ["q"] = 0, ["_qd"] = 0 };
    var s = new JsonArray((b["TraceableItems"] as JsonArray ?? []).Select(t => (JsonNode)new JsonObject { ["id"] = S(t, "IdentificationNo"), ["q"] = D(t, "Quantity") }).ToArray());
    if (IssueToLine(q, l, bi, D(b, "Quantity"), s, 0, L(b, "ChangeReasonID")) is { } err) return Err(422, err);
    l["q"] = Math.Max(D(l, "q"), D(l, "_qd"));
    if (!T("docLines").Contains(l)) Add("docLines", l);
    return Results.Ok();
});
Get("WorksOrderLineAPI/GetWorksOrderLineChangeReasons", q => List(Rows("changeReasons")));

// ---- L. Kitting ("kits"; lines "KIT": picked to "Picked:Kit", built from there; "_used" what a built kit consumed) ----

JsonObject Kit(long id) => Find("kits", "KitID", id);
JsonObject KitOut(JsonObject k)
{
    var o = Pub(k).AsObject();
    var item = Item(L(k, "FinishedItemID"));
    (o["FinishedItemCode"], o["FinishedItemName"], o["WarehouseName"]) = (S(item, "c"), S(item, "n"), S(Find("warehouses", "WarehouseID", L(k, "WarehouseID")), "Name"));
    o["Picking"] = LinesOf("KIT", L(k, "KitID")).SelectMany(l => LineAllocs(L(l, "id"))).Any(a => Picked(BinOf(a)));
    o["QuantityFree"] = B(k, "_built") ? Free(BinItemFor(L(k, "WarehouseID"), S(k, "FinishedItemBin"), L(k, "FinishedItemID")) ?? new JsonObject()) : 0;
    return o;
}
Get("WABKitting/GetAllocatedKits", q => List(Rows("kits").Where(k => !B(k, "_built") && L(k, "WarehouseID") == Wid(q)).Select(KitOut)));
// Built kits, then (KitID 0) the free stock of items with a bill of materials that no built kit accounts for.
Get("WABKitting/GetBuiltKits", q => List(Rows("kits").Where(k => B(k, "_built") && L(k, "WarehouseID") == Wid(q)).Select(KitOut).Concat(Rows("stockItems")
    .Where(si => Rows("boms").Any(b => L(b, "_pid") == L(si, "sid"))).Select(si => (Si: si, Free: Rows("binItems").Where(bi => L(bi, "siid") == L(si, "sid") && L(bi, "_wid") == Wid(q)).Sum(Free)
        - Rows("kits").Where(k => B(k, "_built") && L(k, "FinishedItemID") == L(si, "sid") && L(k, "WarehouseID") == Wid(q)).Sum(k => D(k, "FinishedItemQuantity"))))
    .Where(x => x.Free > 0).Select(x => { var o = KitOut(new() { ["KitID"] = 0, ["FinishedItemID"] = L(x.Si, "sid"), ["FinishedItemQuantity"] = x.Free, ["WarehouseID"] = Wid(q) }); o["QuantityFree"] = x.Free; return o; }))));
Get("WABKitting/GetKitLinesWithSmartPicking", q => Kit(q.L("KitID")) is { } k ? List(PickList(LinesOf("KIT", L(k, "KitID")), 3).Select(r => { r["KitLineID"] = L(r, "fid"); return r; }))
    : Err(404, $"Kit {q.Q("KitID")} not found."));
Get("WABKitting/GetKitLines", q => PickedSerials(Ids(q.Body).Select(Line).Where(l => S(l, "_doc") == "KIT")));
// Builds the kit: its lines must all be picked; the picked stock is used up and the finished item booked in.
Post("WABKitting/BuildKit", q =>
{
    var b = q.Body;
    if (Kit(L(b, "KitID")) is not { } k || B(k, "_built")) return Err(404, $"Kit {L(b, "KitID")} not found.");
    var lines = LinesOf("KIT", L(k, "KitID")).ToList();
    var unpicked = lines.FirstOrDefault(l => LineAllocs(L(l, "id")).Where(a => Picked(BinOf(a))).Sum(a => D(a, "Quantity")) < Open(l));
    if (unpicked != null) return Err(422, $"{Code(L(unpicked, "siid"))} is not picked for {S(k, "KitReference")}.");
    var bi = L(b, "BinItemID") > 0 ? Find("binItems", "biid", L(b, "BinItemID")) : BinItemFor(L(k, "WarehouseID"), S(b, "BinName"), L(k, "FinishedItemID"));
    if (bi == null) return Err(422, $"Bin '{S(b, "BinName")}' not found.");
    var used = new JsonArray();
    foreach (var l in lines)
        foreach (var a in LineAllocs(L(l, "id")).Where(a => Picked(BinOf(a))).ToList())
        {
            var s = AutoSerials(Find("binItems", "biid", L(a, "_biid")), D(a, "Quantity"), null, new HashSet<long> { L(a, "AllocationID") });
            var q2 = D(a, "Quantity");
            if (Move(new JsonObject { ["b"] = L(a, "_biid"), ["q"] = q2, ["aids"] = new JsonArray(L(a, "AllocationID")), ["s"] = s }, null, 1) is { } err) return Err(422, err);
            l["_qd"] = D(l, "_qd") + q2;
            foreach (var x in s.Count > 0 ? s.Select(x => (JsonNode)new JsonObject { ["siid"] = L(l, "siid"), ["q"] = D(x, "q"), ["id"] = S(x, "id") }) : [new JsonObject { ["siid"] = L(l, "siid"), ["q"] = q2 }]) used.Add(x);
        }
    var qty = D(b, "QuantitySelected") > 0 ? D(b, "QuantitySelected") : D(k, "FinishedItemQuantity");
    if (Receive(bi, qty, (b["TraceableItems"] as JsonArray ?? []).Select(s => s.AsObject())) is { } e) return Err(422, e);
    (k["_built"], k["FinishedItemBin"], k["FinishedItemQuantity"], k["_used"], k["FinishedItemBatchSerial"]) = (true, S(bi, "n"), qty, used, S((b["TraceableItems"] as JsonArray)?.FirstOrDefault(), "id"));
    return Results.Ok();
});
// Takes a built kit's finished stock out of its bin and books what it used back there.
Post("WABKitting/DisassembleKit", q =>
{
    if (Kit(L(q.Body, "KitID")) is not { } k || !B(k, "_built")) return Err(404, $"Built kit {L(q.Body, "KitID")} not found.");
    var bi = BinItemFor(L(k, "WarehouseID"), S(k, "FinishedItemBin"), L(k, "FinishedItemID"));
    if (bi == null || Free(bi) < D(k, "FinishedItemQuantity")) return Err(422, $"Insufficient free stock to disassemble kit {S(k, "KitReference")}.");
    var serial = S(k, "FinishedItemBatchSerial");
    if (Move(new JsonObject { ["b"] = L(bi, "biid"), ["q"] = D(k, "FinishedItemQuantity"), ["s"] = AutoSerials(bi, D(k, "FinishedItemQuantity"), serial == null ? null : new JsonArray(new JsonObject { ["id"] = serial, ["q"] = D(k, "FinishedItemQuantity") }), new HashSet<long>()) }, null, 2) is { } err)
        return Err(422, err);
    foreach (var g in (k["_used"] as JsonArray ?? []).GroupBy(u => L(u, "siid")))
        if (Book(L(k, "WarehouseID"), S(k, "FinishedItemBin"), g.Key, g.Sum(u => D(u, "q")), new JsonArray(g.Where(u => S(u, "id") != null).Select(u => u.DeepClone()).ToArray()), true).Err is { } e) return Err(422, e);
    (k["_built"], k["_disassembled"]) = (false, true);
    foreach (var l in LinesOf("KIT", L(k, "KitID"))) l["_qd"] = 0;
    T("kits").Remove(k);
    Log(q, "movements", new() { ["Type"] = "DisassembleKit", ["Kit"] = S(k, "KitReference"), ["BinItemID"] = L(bi, "biid"), ["Quantity"] = D(k, "FinishedItemQuantity") });
    return Results.Ok();
});
Get("WABKitting/GetKitStockItem", q => Item(q.L("StockItemID")) is { } si && Rows("boms").Any(b => L(b, "_pid") == L(si, "sid")) ? Json(new JsonObject
{
    ["si"] = L(si, "sid"), ["bi"] = 0, ["wi"] = Wid(q), ["qs"] = 0, ["ti"] = new JsonArray(), ["cdbn"] = null,
    ["cp"] = new JsonArray(Rows("boms").Where(b => L(b, "_pid") == L(si, "sid")).Select(b => (JsonNode)RecvLine(new JsonObject { ["id"] = L(b, "siid"), ["siid"] = L(b, "siid") }, D(b, "q"), new() { ["IsLimitToExpectedQuantity"] = false, ["QuantityForContainer"] = D(b, "q") })).ToArray())
}) : Err(404, $"Kit stock item {q.Q("StockItemID")} not found."));
// Takes built items out of their bin item (bi, with serials ti) and books the components (cp) into bin "cdbn".
Post("WABKitting/DisassembleKitStockItem", q =>
{
    var b = q.Body;
    if (Find("binItems", "biid", L(b, "bi")) is not { } bi || L(bi, "siid") != L(b, "si")) return Err(404, $"Bin item {L(b, "bi")} not found.");
    var comps = (b["cp"] as JsonArray ?? []).Where(c => D(c, "QuantitySelected") > 0).ToList();
    if (comps.Count == 0) return Err(422, "Enter the components to book back.");
    var to = Rows("bins").FirstOrDefault(x => L(x, "WarehouseID") == L(bi, "_wid") && Same(S(x, "Name"), S(b, "cdbn")));
    if (to == null) return Err(422, $"Bin '{S(b, "cdbn")}' not found.");
    var s = AutoSerials(bi, D(b, "qs"), new JsonArray((b["ti"] as JsonArray ?? []).Select(t => (JsonNode)new JsonObject { ["id"] = S(t, "id"), ["tbi"] = L(t, "tbiid"), ["q"] = D(t, "qs") }).ToArray()), new HashSet<long>());
    if (Move(new JsonObject { ["b"] = L(bi, "biid"), ["q"] = D(b, "qs"), ["s"] = s }, null, 2) is { } err) return Err(422, err);
    foreach (var c in comps)
        if (Book(L(bi, "_wid"), S(to, "Name"), L(c, "StockItemID"), D(c, "QuantitySelected"), c["TraceableItems"], true).Err is { } e) return Err(422, e);
    Log(q, "movements", new() { ["Type"] = "DisassembleStockItem", ["BinItemID"] = L(bi, "biid"), ["Quantity"] = D(b, "qs"), ["ToBin"] = S(to, "Name") });
    return Results.Ok();
});

// ---- N. Hire transfers of fixed assets, non-conformance ----

Get("WABHire/GetObbezoHMTransfersToDespatch", q => List(Rows("hireTransfers").Where(t => L(t, "swid") == Wid(q) && L(t, "sid") == 0).Select(HireOut)));
Get("WABHire/GetObbezoHMTransfersToReceive", q => List(Rows("hireTransfers").Where(t => L(t, "twid") == Wid(q) && L(t, "sid") == 1).Select(HireOut)));
JsonObject HireOut(JsonObject t)
{
    var o = Pub(t).AsObject();
    (o["swnm"], o["twnm"]) = (S(Find("warehouses", "WarehouseID", L(t, "swid")), "Name"), S(Find("warehouses", "WarehouseID", L(t, "twid")), "Name"));
    return o;
}
// Each line despatches (qd) or receives (qr) assets; a transfer is despatched once all its assets are sent, received once all arrived.
Post("WABHire/DespatchReceiveObbezoHMTransfers", q =>
{
    var lines = q.Body?["ls"]?.AsArray() ?? [];
    foreach (var r in lines)
    {
        var i = Rows("hireTransfers").SelectMany(t => t["ti"].AsArray().Select(x => x.AsObject())).FirstOrDefault(x => L(x, "tiid") == L(r, "tiid"));
        if (i == null) return Err(404, $"Hire transfer item {L(r, "tiid")} not found.");
        if (L(i, "ds") + L(r, "qd") > L(i, "rq")) return Err(422, $"Only {L(i, "rq") - L(i, "ds")} of {S(i, "fac")} is left to despatch.");
        if (L(i, "rc") + L(r, "qr") > L(i, "ds") + L(r, "qd")) return Err(422, $"Only {L(i, "ds") - L(i, "rc")} of {S(i, "fac")} was despatched.");
    }
    foreach (var r in lines)
    {
        var t = Rows("hireTransfers").First(t => t["ti"].AsArray().Any(x => L(x, "tiid") == L(r, "tiid")));
        var i = t["ti"].AsArray().First(x => L(x, "tiid") == L(r, "tiid")).AsObject();
        (i["ds"], i["rc"]) = (L(i, "ds") + L(r, "qd"), L(i, "rc") + L(r, "qr"));
        var items = t["ti"].AsArray();
        t["sid"] = items.All(x => L(x, "rc") >= L(x, "rq")) ? 2 : items.All(x => L(x, "ds") >= L(x, "rq")) ? 1 : 0;
        Log(q, "movements", new() { ["Type"] = L(r, "qr") > 0 ? "HireReceive" : "HireDespatch", ["HireTransfer"] = S(t, "hrn"), ["Asset"] = S(i, "fac"), ["Despatched"] = L(r, "qd"), ["Received"] = L(r, "qr") });
    }
    return Results.Ok();
});
Get("WABNC/GetNCTaskData", q => List(Rows("ncAttributes")));
// Records the task; a missing summary or a compulsory list attribute without a value comes back under "Error".
Post("WABNC/PostNC", q =>
{
    var b = q.Body;
    if (string.IsNullOrWhiteSpace(S(b, "s"))) return Json(new JsonObject { ["Error"] = "Enter a summary of the non-conformance." });
    var id = NextId("ncTasks", "NCTaskID");
    var task = (JsonObject)b.DeepClone();
    (task["NCTaskID"], task["User"], task["Time"]) = (id, S(q.User, "Username"), Now());
    Add("ncTasks", task);
    return Json(new JsonObject { ["NCTaskID"] = id.ToString(), ["Reference"] = $"NC-{id:0000}" });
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
static decimal D(JsonNode o, string k) => decimal.TryParse(S(o, k), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
// Ids as the client sends them: a JSON list, or a comma-joined query value ("12,40,7").
static IEnumerable<long> Ids(object v) => v switch { JsonArray a => a.Select(x => (long)x), string s => s.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(long.Parse), _ => [] };

// One request: the query (keys matched without case, as the client's case varies), the user, the JSON body, the raw body.
record Req(HttpContext Http, JsonObject User, JsonNode Body, byte[] Raw)
{
    public string Q(string key) => Http.Request.Query.TryGetValue(key, out var v) ? v.ToString()
        : key.Equals("warehouseid", StringComparison.OrdinalIgnoreCase) && Http.Request.RouteValues["rest"] is string r && r.StartsWith("warehouse/") ? r[10..] : null;
    public long L(string key) => long.TryParse(Q(key), out var v) ? v : 0;
    public bool B(string key) => bool.TryParse(Q(key), out var v) && v;
}
