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

app.Map("/api/{controller}/{action}", async (HttpContext http, string controller, string action) =>
{
    if (!routes.TryGetValue($"{http.Request.Method} {controller}/{action}", out var route))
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

// ---- Stock engine (server.md §2 B–D, M): bin items hold the stock of an item in a bin ("qis"), traceable bin items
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
long Wid(Req q) => q.L("warehouseID") is var w && w > 0 ? w : L(sessions.GetValueOrDefault(L(q.User, "UserID")), "WarehouseID");
IEnumerable<JsonObject> Traces(long biid) => Rows("traceableItems").Where(t => L(t, "_biid") == biid);
IEnumerable<JsonObject> Allocs(long biid, long tbiid = -1) => Rows("allocations").Where(a => L(a, "_biid") == biid && (tbiid < 0 || L(a, "_tbiid") == tbiid));
decimal Allocated(long biid, long tbiid = -1) => Allocs(biid, tbiid).Sum(a => D(a, "Quantity"));
JsonObject BinOut(JsonObject bi) { var o = Pub(bi).AsObject(); o["aw"] = Allocated(L(bi, "biid")); return o; }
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
    return Sel(Find("binItems", "biid", L(b, "_biid")), D(b, "q"), new()
    {
        ["biid"] = L(b, "id"), ["pid"] = L(c, "pid"), ["pno"] = S(c, "n"), ["bsr"] = S(c, "sr"), ["sct"] = L(c, "sc"), ["iplp"] = B(c, "islp"),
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
JsonObject Container(JsonObject c) { var o = Pub(c).AsObject(); o["its"] = new JsonArray(Rows("boxItems").Where(b => L(b, "_pid") == L(c, "pid")).Select(BoxSel).ToArray()); return o; }
JsonObject FindContainer(Req q, string number, long wid) => Rows("shippingContainers").FirstOrDefault(c => (Same(S(c, "n"), number) || Same(S(c, "d"), number))
    && (wid == 0 || L(c, "_wid") == wid) && (Sct(q.Q("ShippingContainerType")) < 0 || L(c, "sc") == Sct(q.Q("ShippingContainerType"))));

// The bin item of an item in a named bin of a warehouse, made when the bin exists (a "Picked…" staging bin is made too).
JsonObject BinItemFor(long wid, string name, long siid)
{
    var bin = Rows("bins").FirstOrDefault(b => L(b, "WarehouseID") == wid && Same(S(b, "Name"), name));
    if (bin == null && name?.StartsWith("Picked") == true) bin = Add("bins", new() { ["BinID"] = NextId("bins", "BinID"), ["WarehouseID"] = wid, ["Name"] = name });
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

// Books stock into a bin item; serials: [{id, q or qs, ubd, sbd, ar, Attr}]. Returns the refusal, or null.
string Receive(JsonObject bi, decimal q, IEnumerable<JsonObject> serials)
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
            if (L(item, "tt") == 1 && (sq != 1 || held != null && !B(item, "adn"))) return sq != 1 ? $"Serial {S(s, "id")}: quantity must be 1." : $"Serial {S(s, "id")} is already in stock in bin {S(Find("binItems", "biid", L(held, "_biid")), "n")}.";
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

// Print requests go to the print log (printer, label, quantity); the user's default printer of that kind when none is named.
string Print(Req q, string printer, string kind, string label, decimal qty, string reference)
{
    printer = string.IsNullOrEmpty(printer) ? S(q.User["DefaultPrinters"], kind) : printer;
    if (string.IsNullOrEmpty(printer)) return $"No default {Regex.Replace(kind[7..], "(?<!^)([A-Z])", " $1").ToLower()} is set for user {S(q.User, "Username")}.";
    if (!Rows("printers").Any(p => S(p, "Name") == printer)) return $"Printer '{printer}' not found.";
    Log(q, "printLog", new() { ["Printer"] = printer, ["Label"] = label, ["Quantity"] = qty, ["Reference"] = reference });
    return null;
}
string PrintLabel(Req q, JsonNode r) => B(r, "SuppressSendToPrinter") ? null : Print(q, S(r, "PrinterName"), "DefaultLabelPrinter",
    S(r?["OverrideLabel"], "LabelName") ?? S(Find("labelDefinitions", "LabelDefinitionID", L(r, "OverrideLabelID")), "LabelName") ?? S(r?["l"]?[0], "LabelName")
        ?? S(Rows("labelDefinitions").FirstOrDefault(), "LabelName"),
    L(r, "Quantity") * Math.Max(1, L(r, "QuantityMultiple")), S(r, "StockItemCode") ?? S(r, "DocumentNo") ?? S(r, "id"));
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
        ["OnOrder"] = Rows("popOnOrder").Where(p => L(p, "StockItemID") == L(si, "sid") && L(p, "WarehouseID") == wid).Sum(p => D(p, "OutstandingQuantity")), ["Reserved"] = 0
    };
}
Get("WABStockItem/GetStockItemBalancesBasic", q => List(Rows("stockItems").Where(si => si["_wids"].AsArray().Any(w => (long)w == Wid(q))
    && (string.IsNullOrEmpty(q.Q("BinName")) || Rows("binItems").Any(b => L(b, "siid") == L(si, "sid") && L(b, "_wid") == Wid(q) && Same(S(b, "n"), q.Q("BinName")))))
    .Select(si => Balance(si, Wid(q), q.Q("BinName")))));
Get("WABStockItem/GetStockItemBalancesByItem", q => Item(q.L("StockItemID")) is { } si
    ? List(si["_wids"].AsArray().Select(w => Balance(si, (long)w, null))) : Err(404, $"Stock item {q.Q("StockItemID")} not found."));
Get("WABStockItem/GetBinItems", q => List(Rows("binItems").Where(b => L(b, "siid") == q.L("stockitemID") && L(b, "_wid") == Wid(q)).Select(BinOut)));
Get("WABPOP/GetPOPOnOrder", q => List(Rows("popOnOrder").Where(p => L(p, "StockItemID") == q.L("StockItemID") && L(p, "WarehouseID") == Wid(q) && D(p, "OutstandingQuantity") > 0)
    .Select(p => { var o = Pub(p).AsObject(); o["WarehouseName"] = S(Find("warehouses", "WarehouseID", L(p, "WarehouseID")), "Name"); return o; })));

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
        .SelectMany(b => StockRows(b, q.B("FreeStockOnly"))).Where(s => type < 0 || L(s, "pid") > 0 && L(s, "sct") == type));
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
// Receipt requests: each item's PostTransferStockRequest; Result 2 all, 1 some (the rest refused), 422 none.
IResult Receipt(Req q, JsonNode items, Func<JsonNode, JsonNode> adjust = null)
{
    var errs = (items as JsonArray ?? []).Select(i => TransferStock(q, adjust?.Invoke(i["PostTransferStockRequest"]) ?? i["PostTransferStockRequest"]).Err).ToList();
    return errs.All(e => e != null) && errs.Count > 0 ? Err(422, errs[0]) : Json(new JsonObject { ["Result"] = errs.Any(e => e != null) ? 1 : 2, ["Message"] = string.Join(" ", errs.Where(e => e != null)) });
}
Post("WABTransfer/ReceiveTransferItems", q => Receipt(q, q.Body?["ReceiptItems"]));
Post("WABTransfer/PickUpAllItemsInBin", q => Receipt(q, q.Body?["ReceiptItems"], r => { if (string.IsNullOrEmpty(S(r, "t"))) r["t"] = "Picked:Transfer"; return r; }));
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
// the lines sent for a container replace what it held; dimensions and references are kept when sent.
Post("WABStockItem/PostShippingItemDetails", q =>
{
    foreach (var g in (q.Body?.AsArray() ?? []).Select(c => c.AsObject()).GroupBy(c => L(c, "pid") > 0 ? L(c, "pid").ToString() : S(c, "n")))
    {
        var first = g.First();
        var c = Find("shippingContainers", "pid", L(first, "pid")) ?? Rows("shippingContainers").FirstOrDefault(x => Same(S(x, "n"), S(first, "n")))
            ?? NewContainer(q, S(first, "n"), L(first, "sc"), Wid(q));
        foreach (var k in new[] { "sr", "h", "l", "wi", "we", "u", "d" }) if (first[k] != null && S(first, k) != "" && !(first[k] is JsonValue v && v.ToString() == "0")) c[k] = first[k].DeepClone();
        var lines = g.Where(x => L(x, "bin") > 0 && D(x, "q") > 0).ToList();
        if (lines.Count == 0 && g.All(x => L(x, "bin") == 0)) continue;
        foreach (var x in lines)
        {
            var bi = Find("binItems", "biid", L(x, "bin"));
            if (bi == null) return Err(404, $"Bin item {L(x, "bin")} not found.");
            var elsewhere = Rows("boxItems").Where(b => L(b, "_biid") == L(bi, "biid") && L(b, "_pid") != L(c, "pid")).Sum(b => D(b, "q"));
            if (D(bi, "qis") - elsewhere < lines.Where(y => L(y, "bin") == L(x, "bin")).Sum(y => D(y, "q"))) return Err(422, $"Only {D(bi, "qis") - elsewhere} of {S(Item(L(bi, "siid")), "c")} in bin {S(bi, "n")} can go into {S(c, "n")}.");
        }
        Drop("boxItems", b => L(b, "_pid") == L(c, "pid"));
        foreach (var x in lines) Add("boxItems", new()
        {
            ["id"] = NextId("boxItems", "id"), ["_pid"] = L(c, "pid"), ["_biid"] = L(x, "bin"), ["q"] = D(x, "q"),
            ["_tbiid"] = L(Traces(L(x, "bin")).FirstOrDefault(t => L(t, "tiid") == L(x, "ti")), "tbiid")
        });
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
Post("WABStockItem/TransferShippingContainer", q => Find("shippingContainers", "pid", L(q.Body, "scid")) is null ? Err(404, $"Shipping container {L(q.Body, "scid")} not found.")
    : Receipt(q, q.Body?["ReceiptItems"], r => { if (L(r, "tsscc") == 0 && L(r?["f"], "pid") == 0) r["tsscc"] = L(q.Body, "scid"); return r; }));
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
        if (!B(back, "psup") && !B(r, "SuppressSendToPrinter") && Print(q, S(r, "PrinterName"), "DefaultLabelPrinter", S(r?["OverrideLabel"], "LabelName") ?? "Box Label",
                Math.Max(1, L(r, "Quantity")), reference(r)) is { } err) return Err(422, err);
    return Json(back);
}
Post("WABStockItem/PrintBoxLabels", q => BoxLabels(q, r => S(r, "Description") ?? S(r, "DocumentNo")));
Post("WABStockItem/PrintPackageContentLabels", q => BoxLabels(q, r => S(r, "Description") ?? S(r, "StockItemCode")));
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
    if (Move(new JsonObject { ["b"] = L(bi, "biid"), ["q"] = D(b, "q"), ["s"] = b["biid"]?.DeepClone(), ["biid"] = L(b, "s") }, null, 2) is { } err) return Err(422, err);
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
    public string Q(string key) => Http.Request.Query.TryGetValue(key, out var v) ? v.ToString() : null;
    public long L(string key) => long.TryParse(Q(key), out var v) ? v : 0;
    public bool B(string key) => bool.TryParse(Q(key), out var v) && v;
}
