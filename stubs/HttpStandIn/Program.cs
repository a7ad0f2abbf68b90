// Stand-in for the back end's web servers, which command a phone exchange and cannot be had here:
// the service-path look-up, the identity server, the gateway (reseller mobiles, HubSpot, SMS), the
// log sink, the Google sign-in and contacts API (an outside service), and the REST and websocket
// services that IxtaVia.Client calls. It listens only on the loopback addresses that --urls gives;
// its state lives in memory, seeded from standin-data.json.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using static Json;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var urls = builder.Configuration["urls"] ?? "";
if (urls.Length == 0 || urls.Split(';').Any(u => !Uri.TryCreate(u.Trim(), UriKind.Absolute, out var x) || x.Host is not ("127.0.0.1" or "[::1]" or "localhost")))
{
    Console.Error.WriteLine("Usage: HttpStandIn --urls http://127.0.0.1:PORT [--wcf net.tcp://127.0.0.1:PORT] [--data file.json] (loopback only)");
    return 2;
}
var app = builder.Build();
app.UseWebSockets();
var db = Parse(File.ReadAllText(app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "standin-data.json"))).AsObject();
var wcf = (app.Configuration["wcf"] ?? "net.tcp://127.0.0.1:8733").TrimEnd('/');
var gate = new object();
var tokens = new ConcurrentDictionary<string, (JsonObject User, DateTime Expires)>();
var refreshTokens = new ConcurrentDictionary<string, JsonObject>();
var astSockets = new ConcurrentDictionary<Sub, byte>();
var comSockets = new ConcurrentDictionary<Sub, byte>();
int nextId = 1000;

JsonArray Col(string name) => db[name] as JsonArray ?? (JsonArray)(db[name] = new JsonArray());
IEnumerable<JsonObject> Rows(string col, params (string Field, string Value)[] f) =>
    Col(col).OfType<JsonObject>().Where(o => f.All(x => x.Value == null || !o.ContainsKey(x.Field) || Eq(o[x.Field], x.Value)));
IEnumerable<JsonObject> Same(string col, JsonNode item, params string[] keys) =>
    Col(col).OfType<JsonObject>().Where(o => keys.All(k => Eq(o[k], Str(item?[k])))).ToList();
JsonArray Paths(string type) => new(db["ServicePaths"]?[type] is JsonNode p ? [JsonValue.Create($"{wcf}/{Str(p)}")] : []);

JsonObject Caller(HttpRequest req)
{
    var h = req.Headers.Authorization.ToString();
    if (h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
    {
        var t = h[7..].Trim();
        if (tokens.TryGetValue(t, out var issued)) return issued.Expires > DateTime.UtcNow ? issued.User : null;
        lock (gate) return Rows("Users", ("Token", t)).FirstOrDefault(u => u.ContainsKey("Token"));
    }
    if (!h.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
    string[] up;
    try { up = Encoding.Latin1.GetString(Convert.FromBase64String(h[6..].Trim())).Split(':', 2); } catch (FormatException) { return null; }
    return up.Length == 2 ? User(up[0], up[1]) : null;
}
JsonObject User(string name, string password)
{
    lock (gate) return Rows("Users").FirstOrDefault(u => Str(u["Username"]) == name && Str(u["Password"]) == password);
}

// (a) service-path look-up done before connecting (CommunicatorHandler.GetPaths)
app.MapGet("/api/CommunicatorService/v1/ServicePath/{type}", (string type) =>
    Paths(type) is { Count: > 0 } p ? Results.Text(p.ToJsonString(), "application/json") : Results.NotFound());

// (b) identity server
app.MapPost("/identity/connect/token", async (HttpRequest req) =>
{
    var f = await req.ReadFormAsync();
    JsonObject user = f["grant_type"] == "password" ? User(f["username"], f["password"])
        : f["grant_type"] == "refresh_token" && refreshTokens.TryRemove(f["refresh_token"].ToString(), out var ru) ? ru : null;
    if (f["grant_type"] != "password" && f["grant_type"] != "refresh_token")
        return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
    if (user == null)
        return Results.Json(new { error = "invalid_grant", error_description = "The user name, password or refresh token is not valid." }, statusCode: 400);
    string access = "at-" + Guid.NewGuid().ToString("N"), refresh = "rt-" + Guid.NewGuid().ToString("N");
    tokens[access] = (user, DateTime.UtcNow.AddHours(1));
    refreshTokens[refresh] = user;
    return Results.Json(new { access_token = access, token_type = "Bearer", expires_in = 3600, refresh_token = refresh, scope = "openid profile offline_access" });
});
app.MapGet("/identity/connect/userinfo", (HttpRequest req) =>
{
    var u = Caller(req);
    if (u == null || !req.Headers.Authorization.ToString().StartsWith("Bearer", StringComparison.OrdinalIgnoreCase)) return Results.Json(new { error = "invalid_token" }, statusCode: 401);
    lock (gate) return Results.Json(new Dictionary<string, string>
    {
        ["sub"] = Str(u["EmployeeID"]), ["name"] = Str(u["Name"]), ["preferred_username"] = Str(u["Username"]),
        ["email"] = Str(u["Email"]), ["employee_id"] = Str(u["EmployeeID"]), ["company_id"] = Str(u["CompanyID"]),
    });
});

// (c) gateway: reseller mobiles, HubSpot contact URL, SMS; log sink
IResult Dto(int status, JsonNode data, string error = null) => Results.Text(new JsonObject
{
    ["Success"] = error == null, ["Data"] = data,
    ["Errors"] = error == null ? new JsonArray() : new JsonArray(new JsonObject { ["Code"] = status, ["Message"] = error }),
}.ToJsonString(), "application/json", statusCode: status);

app.MapGet("/gateway/Resellers/v1/mobiles/{wl:int}/{company:int}", (int wl, int company, HttpRequest req) =>
{
    if (Caller(req) == null) return Results.Unauthorized();
    lock (gate)
    {
        if (!Rows("Companies", ("ID", $"{company}"), ("WLOperatorID", $"{wl}")).Any())
            return Dto(404, null, $"Company {company} is not a customer of operator {wl}.");
        return Dto(200, Clone(Rows("ResellerMobiles", ("WLOperatorID", $"{wl}"), ("CompanyID", $"{company}"))));
    }
});
app.MapGet("/gateway/HubSpot/v1/Contacts/{company:int}/{phone}", (int company, string phone, HttpRequest req) =>
{
    if (Caller(req) == null) return Results.Unauthorized();
    lock (gate)
        return Rows("HubSpotContacts", ("CompanyID", $"{company}"), ("PhoneNumber", phone)).FirstOrDefault() is { } c
            ? Results.Text(Str(c["Url"])) : Results.NotFound();
});
app.MapPost("/gateway/SMS/v1/Send", async (HttpRequest req) =>
{
    var user = Caller(req);
    if (user == null) return Results.Unauthorized();
    if (await Body(req) is not JsonObject b || b["To"] is not JsonArray { Count: > 0 } || string.IsNullOrWhiteSpace(Str(b["Message"])) || string.IsNullOrWhiteSpace(Str(b["From"])))
        return Dto(400, null, "An SMS needs a sender, at least one receiver and a message.");
    lock (gate) Col("Sms").Add(new JsonObject { ["From"] = Str(b["From"]), ["To"] = b["To"].DeepClone(), ["Message"] = Str(b["Message"]), ["Username"] = Str(user["Username"]), ["Sent"] = DateTime.UtcNow });
    return Dto(200, null);
});
app.MapGet("/gateway/SMS/v1/Sent", () => { lock (gate) return Results.Text(Col("Sms").ToJsonString(), "application/json"); });
app.MapPost("/log/{**rest}", async (HttpRequest req) =>
{
    var b = await Body(req);
    if (b == null) return Results.BadRequest();
    var events = b as JsonArray ?? (b as JsonObject)?["events"] as JsonArray ?? new JsonArray(b.DeepClone());
    lock (gate) foreach (var e in events) Col("Log").Add(e.DeepClone());
    return Results.Ok();
});
app.MapGet("/log", () => { lock (gate) return Results.Text(Col("Log").ToJsonString(), "application/json"); });

// (e) the Google sign-in and contacts (People API) of the Google import: /google/auth signs in the
// GoogleAccounts entry that login_hint names (else the first) and sends a code to redirect_uri;
// /google/token trades the code (PKCE S256) for a token; /google/v1/people/... answer from the account.
var googleCodes = new ConcurrentDictionary<string, (JsonObject Account, string Challenge, string Redirect)>();
var googleTokens = new ConcurrentDictionary<string, JsonObject>();
JsonObject GoogleAccount(HttpRequest req) => googleTokens.TryGetValue(req.Headers.Authorization.ToString().Replace("Bearer ", ""), out var a) ? a : null;
// Redirects at once to redirect_uri with a code, skipping the sign-in and consent pages that
// Google shows. The account is the GoogleAccounts row whose Email matches login_hint, or the first
// row when login_hint is absent. A hint that matches no row gives 400 here, where Google would let
// the user pick an account. client_id, scope and response_type are not read.
app.MapGet("/google/auth", (HttpRequest req) =>
{
    JsonObject account;
    lock (gate) account = Rows("GoogleAccounts", ("Email", req.Query["login_hint"].FirstOrDefault())).FirstOrDefault();
    if (account == null || string.IsNullOrEmpty(req.Query["redirect_uri"])) return Results.BadRequest();
    var code = "gc-" + Guid.NewGuid().ToString("N");
    // The code is kept until it is redeemed, with no expiry, whereas a Google authorization code
    // is short-lived.
    googleCodes[code] = (account, req.Query["code_challenge"], req.Query["redirect_uri"]);
    return Results.Redirect($"{req.Query["redirect_uri"]}?code={code}&state={Uri.EscapeDataString(req.Query["state"].ToString())}");
});
app.MapPost("/google/token", async (HttpRequest req) =>
{
    var f = await req.ReadFormAsync();
    // The challenge is always computed from code_verifier with S256 and compared with the stored
    // one. So a code asked for without code_challenge, or with a plain challenge, can never be
    // redeemed here, while Google accepts both. client_id and client_secret are not checked.
    var challenge = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(Encoding.ASCII.GetBytes(f["code_verifier"].ToString()))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    if (!googleCodes.TryRemove(f["code"].ToString(), out var c) || c.Challenge != challenge || c.Redirect != f["redirect_uri"])
        return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
    var token = "gt-" + Guid.NewGuid().ToString("N");
    // The token is stored with no expiry, so it stays valid after the 3600 seconds that expires_in
    // reports, unlike a Google access token. No refresh token or id_token is returned, whatever
    // scope was asked for.
    googleTokens[token] = c.Account;
    return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
});
// Answers without the personFields parameter that Google requires for this call, and returns only
// the account's email address.
app.MapGet("/google/v1/people/me", (HttpRequest req) => GoogleAccount(req) is { } a
    ? Results.Json(new { emailAddresses = new[] { new { value = Str(a["Email"]) } } }) : Results.Unauthorized());
// Returns every stored connection in one answer and never sends a nextPageToken. personFields,
// pageSize and pageToken are ignored, whereas Google requires personFields and splits the list
// into pages.
app.MapGet("/google/v1/people/me/connections", (HttpRequest req) =>
{
    if (GoogleAccount(req) is not { } a) return Results.Unauthorized();
    lock (gate) return Results.Text(new JsonObject { ["connections"] = a["Connections"]?.DeepClone() ?? new JsonArray() }.ToJsonString(), "application/json");
});

// (d) REST routes of IxtaVia.Client: api/CommunicatorDataService/v1/..., api/AsteriskService/v2/...
var routes = new Dictionary<string, (string Need, Func<Req, JsonNode> Run)>(StringComparer.OrdinalIgnoreCase);
void Route(string key, string need, Func<Req, JsonNode> run) => routes[key] = (need, run);
(string, string)[] Map(Req r, string map) => map.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(':')).Select(p => (p[1], r[p[0]])).ToArray();
JsonArray List(string col, Req r, string map = "")
{
    var rows = Rows(col, Map(r, map));
    if (int.TryParse(r["Skip"], out var skip)) rows = rows.Skip(skip);
    if (int.TryParse(r["Take"], out var take) && take > 0) rows = rows.Take(take);
    return Clone(rows);
}
JsonNode One(string col, Req r, string map) => List(col, r, map).LastOrDefault()?.DeepClone();
JsonArray Remove(string col, IEnumerable<JsonObject> rows)
{
    var gone = rows.ToList();
    gone.ForEach(o => Col(col).Remove(o));
    return Clone(gone);
}
JsonObject Upsert(string col, JsonNode item, params string[] keys)
{
    if (item is not JsonObject o) throw new Fault(400, "The body holds no object.");
    o = (JsonObject)Parse(o.ToJsonString());
    if ((keys is ["ID"] || o.ContainsKey("ID")) && Str(o["ID"]) is null or "0") o["ID"] = ++nextId;
    Remove(col, Same(col, o, keys));
    Col(col).Add(o);
    return (JsonObject)o.DeepClone();
}
JsonNode Settings(Req r, JsonNode root) => (db["Settings"] ??= new JsonObject())[Str(r.User["Username"])] = root?.DeepClone();

Route("POST Employees", "Company", r => List("Employees", r, "Company:CompanyID"));
Route("PUT ScheduleAction", "Company,Employee,Extension", r => Remove("StateSchedules", Rows("StateSchedules", Map(r, "Company:CompanyID,Employee:EmployeeID"))).Count > 0);
Route("POST CurrentStateSchedule", "Company,Extension,Employee", r => One("StateSchedules", r, "Company:CompanyID,Employee:EmployeeID"));
Route("POST EmployeeStateSchedule", "employeeStateSchedule", r => Upsert("StateSchedules", r.Body["employeeStateSchedule"], "ID") != null);
Route("POST EmployeeStateSchedule2", "employeeStateSchedule", r => Upsert("StateSchedules", r.Body["employeeStateSchedule"], "ID")["ID"].DeepClone());
Route("POST Queues", "Company", r => List("Queues", r, "Company:CompanyID"));
Route("POST MobileNumbers", "Company", r => List("MobileNumbers", r, "Company:CompanyID"));
Route("POST SipExtensions", "Company", r => List("SipExtensions", r, "Company:CompanyID"));
Route("POST QueueMembersStateCount", "Company", r => Rows("Queues", Map(r, "Company:CompanyID")).Sum(q => (q["Members"] as JsonArray)?.Count ?? 0));
Route("POST GetCalendarEvents", "email,startTime,endTime", r => List("CalendarEvents", r, "email:Email"));
Route("POST GetTTVehicles", "companyId", r => List("TTVehicles", r, "companyId:CompanyID"));
Route("POST GetNextEmployeeStateSchedule", "companyID,employeeID", r => Rows("StateSchedules", Map(r, "companyID:CompanyID,employeeID:EmployeeID"))
    .Where(s => Date(Str(s["PlannedStartTime"])) > DateTime.Now).OrderBy(s => Date(Str(s["PlannedStartTime"]))).FirstOrDefault()?.DeepClone());
Route("POST GetStateHistories", "companyID,from,to,employeeIDs", r => Clone(Rows("StateHistory", Map(r, "companyID:CompanyID"))
    .Where(h => (r.Body["employeeIDs"] as JsonArray)?.Any(id => Eq(id, Str(h["EmployeeID"]))) == true)));
Route("POST GetXMLSettings", "skip,take", r => List("XMLSettings", r));
Route("POST PermissionToUpdate", "service", r => Col("UpdatePermissions").Any(s => Eq(s, r["service"])));
Route("POST PermissionToCleanSettings", "companyID", r => Eq(r.User["CompanyID"], r["companyID"]));
Route("POST GetPriorities", "serviceType,companyID", r => new JsonObject(Paths(r["serviceType"]).Select(p => KeyValuePair.Create(Str(p), (JsonNode)0))));
Route("POST GetFunctions", "", r => Clone(Col("Functions").Select(f => f["Name"])));
Route("POST GetCurrentFunctions", "", r => Clone(Col("Functions").Where(f => (r.User["Functions"] as JsonArray)?.Any(n => Eq(n, Str(f["Name"]))) == true)));
Route("POST GetCurrentStateEntry", "employeeID", r => One("StateEntries", r, "employeeID:EmployeeID"));
Route("POST GetCDRByDirection", "companyId,extension,take,skip,direction", r => List("CDR", r, "companyId:CompanyID,extension:Extension,direction:Direction"));
Route("POST GetCDRCalls", "companyId,extensions", r => Clone(Rows("CDRCalls", Map(r, "companyId:CompanyID"))
    .Where(c => (r.Body["extensions"] as JsonArray)?.Any(e => Eq(e, Str(c["Extension"]))) == true)));
Route("POST ServicePaths", "ServiceType", r => Paths(r["ServiceType"]));
Route("POST EmployeeSettings", "", r => db["Settings"]?[Str(r.User["Username"])]?.DeepClone());
Route("POST Login", "", r => Rows("Employees", ("ID", Str(r.User["EmployeeID"]))).FirstOrDefault()?.DeepClone());
Route("POST PhoneItems", "Company", r => List("PhoneItems", r, "Company:CompanyID"));
Route("POST CompanyLocations", "Company", r => List("CompanyLocations", r, "Company:CompanyID"));
Route("POST SpeedDials", "Company,Extension", r => List("SpeedDials", r, "Company:CompanyID,Extension:Extension"));
Route("POST Companies", "", r => List("Companies", r));
Route("POST CalendarEventsForCompany", "Company,StartTime,EndTime", r => List("CalendarEvents", r, "Company:CompanyID"));
Route("POST Translations", "Language", r => List("Translations", r, "Language:Language"));
Route("POST ContactGroups", "CompanyId", r => List("ContactGroups", r, "CompanyId:CompanyID"));
Route("POST RunPrograms", "Company", r => List("RunPrograms", r, "Company:CompanyID"));
Route("POST CDR", "Company,Extension,Take,Skip", r => List("CDR", r, "Company:CompanyID,Extension:Extension"));
Route("POST SMSBatches", "Company,Take,Skip", r => List("SMSBatches", r, "Company:CompanyID"));
Route("POST SharedMobiles", "Company", r => List("SharedMobiles", r, "Company:CompanyID"));
Route("POST SoftPhone", "Company,Extension", r => One("Softphones", r, "Company:CompanyID,Extension:Extension"));
Route("POST EmployeeStateTypes", "", r => List("EmployeeStateTypes", r));
Route("POST GetMessageTemplates", "companyID", r => List("MessageTemplates", r, "companyID:CompanyID"));
Route("POST MessageTemplatesByEmployee", "Company,Employee", r => List("MessageTemplates", r, "Company:CompanyID,Employee:EmployeeID"));
Route("POST PhoneActionTypes", "", r => List("PhoneActionTypes", r));
Route("POST StateSchedules", "Company,Employee", r => List("StateSchedules", r, "Company:CompanyID,Employee:EmployeeID"));
Route("POST StateScheduleTemplatesByEmployee", "Company,Employee", r => List("StateScheduleTemplates", r, "Company:CompanyID,Employee:EmployeeID"));
Route("POST StateHistory", "Company,Employee,From,To", r => List("StateHistory", r, "Company:CompanyID,Employee:EmployeeID"));
Route("POST GetDefaultExtension", "Employee", r => One("DefaultExtensions", r, "Employee:EmployeeID")?["Extension"]?.DeepClone());
Route("POST DefaultMobile", "Employee,Company", r => One("DefaultMobiles", r, "Employee:EmployeeID,Company:CompanyID")?["Number"]?.DeepClone());
Route("POST Holidays", "Language", r => List("Holidays", r, "Language:Language"));
Route("POST DefaultExtension", "Company,Employee,DefaultExtension", r =>
{
    var d = Upsert("DefaultExtensions", new JsonObject { ["CompanyID"] = Int(r["Company"]), ["EmployeeID"] = Int(r["Employee"]), ["Extension"] = r["DefaultExtension"] }, "EmployeeID");
    r.Notify(Int(r["Company"]), "NotifyDefaultExtensionChanged", d);
    return true;
});
Route("POST GetAllEmployeeStatesForCompany", "companyID", r => List("StateEntries", r, "companyID:CompanyID"));
Route("POST GetPhoneSchedule", "company,extension", r => List("PhoneSchedules", r, "company:CompanyID,extension:Extension"));
Route("POST DTO", "Dto", r => Clone((r.Body["Dto"] as JsonArray ?? []).Select(d => Upsert("SavedDTOs", d, "ID")).ToList().Select(d =>
{
    r.Notify(Int(Str(d["CompanyID"])), "NotifyContactChanged", d.DeepClone());
    return d;
})));
Route("DELETE DTO", "dto", r => Clone((r.Body["dto"] as JsonArray ?? []).SelectMany(d => Remove("SavedDTOs", Same("SavedDTOs", d, "ID"))).ToList().Select(d =>
{
    r.Notify(Int(Str(d["CompanyID"])), "NotifyContactDeleted", d["ID"].DeepClone());
    return d;
})));
Route("POST AsyncSendEmail", "companyID,subject,message,from,to", r =>
{
    Col("Emails").Add(new JsonObject { ["CompanyID"] = Int(r["companyID"]), ["Subject"] = r["subject"], ["Message"] = r["message"], ["From"] = r["from"], ["To"] = r["to"] });
    return true;
});
Route("POST AsyncSendSMS", "from,message,to", r =>
{
    if (r.Body["to"] is not JsonArray { Count: > 0 } to) return false;
    Col("Sms").Add(new JsonObject { ["From"] = r["from"], ["To"] = to.DeepClone(), ["Message"] = r["message"], ["Username"] = Str(r.User["Username"]), ["Sent"] = DateTime.UtcNow });
    return true;
});
Route("POST SubscribeToCompany", "companyId", r => Company(r, r["companyId"]) != null);
Route("POST UnsubscribeToCompany", "companyId", r => Company(r, r["companyId"]) != null);
Route("POST UpdateSettings", "rootToUpdate,groupIDs,settingsIDs", r => Settings(r, r.Body["rootToUpdate"]) != null);
Route("POST UploadXMLSettings", "list", r =>
{
    foreach (var s in r.Body["list"] as JsonArray ?? []) Col("XMLSettings").Add(s?.DeepClone());
    return true;
});
Route("POST SaveSettings", "root", r => Settings(r, r.Body["root"]) != null);
Route("DELETE DeleteAllSettings", "", r => (db["Settings"] as JsonObject)?.Remove(Str(r.User["Username"])) == true);
Route("POST EmployeeState", "Company,Employee,State", r =>
{
    var state = Rows("EmployeeStateTypes", ("ID", r["State"])).FirstOrDefault() ?? throw new Fault(404, $"Unknown state {r["State"]}.");
    if (!Rows("Employees", ("ID", r["Employee"]), ("CompanyID", r["Company"])).Any()) throw new Fault(404, $"Unknown employee {r["Employee"]}.");
    foreach (var old in Same("StateEntries", new JsonObject { ["EmployeeID"] = Int(r["Employee"]) }, "EmployeeID"))
        Col("StateHistory").Add(((JsonObject)old.DeepClone()).Also(h => h["EndTime"] = DateTime.Now));
    var e = Upsert("StateEntries", new JsonObject
    {
        ["ID"] = ++nextId, ["CompanyID"] = Int(r["Company"]), ["EmployeeID"] = Int(r["Employee"]), ["StateID"] = Int(r["State"]),
        ["Description"] = Str(state["Name"]), ["StartTime"] = DateTime.Now,
    }, "EmployeeID");
    r.Notify(Int(r["Company"]), "NotifyEmployeeStateChange", e);
    return true;
});
Route("PUT EmployeeState", "State,DelayDate", r =>
{
    if (Rows("StateEntries", ("ID", r["State"])).FirstOrDefault() is not { } e) return false;
    e["PlannedEndTime"] = Date(r["DelayDate"]);
    r.Notify(Int(Str(e["CompanyID"])), "NotifyEmployeeStateChange", e.DeepClone());
    return true;
});
Route("POST CompanyCurrentStateSchedule", "Company,Employee", r => List("StateSchedules", r, "Company:CompanyID"));
Route("POST MessageLogs", "Company", r => List("MessageLogs", r, "Company:CompanyID"));
Route("POST CheckLoginCredentials", "", r => true);
Route("POST SwitchBoxes", "Company", r => List("SwitchBoxes", r, "Company:CompanyID"));
Route("POST SwitchBox", "", r => r["Company"] != null ? One("SwitchBoxes", r, "Company:CompanyID,Extension:Extension")
    : r.Body?.ContainsKey("switchBox") == true ? new JsonArray(Upsert("SwitchBoxes", r.Body["switchBox"], "CompanyID", "Extension"))
    : throw new Fault(400, "Company and Extension, or a switchBox body, are needed."));
Route("DELETE SwitchBox", "switchBox", r => Remove("SwitchBoxes", Same("SwitchBoxes", r.Body["switchBox"], "CompanyID", "Extension")).Count > 0);

// Asterisk call control: stored phone, queue and call state; each change is pushed as an event.
JsonObject Company(Req r, string id) => Rows("Companies", ("ID", id ?? "")).FirstOrDefault() ?? throw new Fault(404, $"Unknown company {id}.");
JsonObject Ext(Req r, string ext) => Rows("Extensions", ("CompanyID", r["company"]), ("Extension", ext ?? "")).FirstOrDefault() ?? throw new Fault(404, $"Unknown extension {ext}.");
JsonObject NewEvent(Req r, string type, params (string, JsonNode)[] fields)
{
    var e = new JsonObject { ["Type"] = type, ["CompanyID"] = Int(r["company"]) };
    foreach (var (k, v) in fields) e[k] = v;
    return e;
}
JsonNode Flag(Req r, string field, JsonNode value, string type, bool withValue = false)
{
    var x = Ext(r, r.Arg);
    x[field] = value?.DeepClone();
    r.Publish(withValue ? NewEvent(r, type, ("Extension", r.Arg), ("Value", value?.DeepClone())) : NewEvent(r, type, ("Extension", r.Arg)));
    return true;
}
JsonObject Queue(Req r) => Rows("Queues", ("CompanyID", r["company"])).FirstOrDefault(q => Eq(q["Name"], r.Arg) || Eq(q["Extension"], r.Arg)) ?? throw new Fault(404, $"Unknown queue {r.Arg}.");
JsonNode AddMember(Req r, int? position)
{
    var members = (JsonArray)(Queue(r)["Members"] ??= new JsonArray());
    var iface = "SIP/" + Str(Ext(r, r["extension"])["Extension"]);
    if (members.Any(m => Eq(m?["Iface"], iface))) return false;
    members.Insert(Math.Clamp(position ?? members.Count, 0, members.Count), new JsonObject { ["Iface"] = iface, ["Extension"] = r["extension"], ["Priority"] = Int(r["priority"]) });
    r.Publish(NewEvent(r, "QueueMemberAddedEvent", ("Queue", r.Arg), ("Iface", iface), ("Member", r["extension"]), ("Penalty", Int(r["priority"]))));
    return true;
}
JsonObject Leg(Req r, string channel) => Rows("Calls", ("CompanyID", r["company"]), ("Channel", channel ?? "")).FirstOrDefault() ?? throw new Fault(404, $"Unknown channel {channel}.");
JsonObject Peer(Req r, JsonObject leg) => leg["Peer"] == null ? null : Rows("Calls", ("CompanyID", r["company"]), ("Channel", Str(leg["Peer"]))).FirstOrDefault();
JsonObject NewLeg(Req r, string number, string name)
{
    var leg = new JsonObject { ["CompanyID"] = Int(r["company"]), ["Channel"] = $"SIP/{number}-{++nextId:x8}", ["Extension"] = number, ["Name"] = name, ["Start"] = DateTime.Now };
    Col("Calls").Add(leg);
    return leg;
}
JsonObject CallEv(Req r, JsonObject leg, JsonObject peer, int direction, int callType) => NewEvent(r, "CallEvent",
    ("Extension", Str(leg["Extension"])), ("Channel", Str(leg["Channel"])), ("OtherChannel", Str(peer["Channel"])), ("OtherNumber", Str(peer["Extension"])),
    ("OtherName", Str(peer["Name"])), ("Direction", direction), ("CallType", callType), ("StartTime", DateTime.Now));
JsonObject Connect(Req r, JsonObject a, JsonObject b, int callType)
{
    a["Peer"] = Str(b["Channel"]); b["Peer"] = Str(a["Channel"]);
    return CallEv(r, b, a, 0, callType);
}
JsonObject Drop(Req r, JsonObject leg)
{
    if (leg == null) return null;
    Col("Calls").Remove(leg);
    return NewEvent(r, "EndEvent", ("Channel", Str(leg["Channel"])), ("Extension", Str(leg["Extension"])));
}
JsonNode Call(Req r)
{
    Ext(r, r["from"]);
    JsonObject a = NewLeg(r, r["from"], r["fromDescription"]), b = NewLeg(r, r["to"], r["toDescription"]);
    r.Publish(new JsonArray(CallEv(r, a, b, 1, 1), Connect(r, a, b, 0)));
    return true;
}
JsonNode Redirect(Req r, string channel, string to, string callerId)
{
    var leg = Leg(r, channel);
    var ended = Drop(r, Peer(r, leg));
    var rung = Connect(r, leg, NewLeg(r, to, null), 0);
    rung["OtherName"] = callerId ?? Str(leg["Name"]);
    r.Publish(new JsonArray(new[] { ended, rung }.Where(e => e != null).ToArray()));
    return true;
}
JsonNode Hangup(Req r)
{
    var leg = Leg(r, r["channel"]);
    r.Publish(new JsonArray(new[] { Drop(r, Peer(r, leg)), Drop(r, leg) }.Where(e => e != null).ToArray()));
    return true;
}
JsonNode StartTransfer(Req r)
{
    var leg = Leg(r, r["channel"]);
    JsonObject me = NewLeg(r, Str(leg["Extension"]), Str(leg["Name"])), to = NewLeg(r, r["to"], null);
    me["TransferOf"] = Str(leg["Channel"]);
    r.Publish(new JsonArray(CallEv(r, me, to, 1, 1), Connect(r, me, to, 0)));
    return true;
}
JsonNode EndTransfer(Req r, bool complete)
{
    if (Rows("Calls", ("CompanyID", r["company"]), ("Extension", r["extension"])).FirstOrDefault(l => l.ContainsKey("TransferOf")) is not { } me) return false;
    var target = Peer(r, me);
    var events = new List<JsonObject> { Drop(r, me) };
    if (complete)
    {
        var original = Leg(r, Str(me["TransferOf"]));
        var other = Peer(r, original);
        events.Add(Drop(r, original));
        if (other != null && target != null) events.Add(Connect(r, other, target, 2));
    }
    else events.Add(Drop(r, target));
    r.Publish(new JsonArray(events.Where(e => e != null).ToArray()));
    return true;
}
JsonNode Log(string col, Req r, string keys)
{
    Col(col).Add(new JsonObject(keys.Split(',').Select(k => KeyValuePair.Create(k, r.Body[k]?.DeepClone()))));
    return true;
}

const string AsteriskRoute = "AST ";
Route(AsteriskRoute + "PUT Extensions/*/DND", "company", r => Flag(r, "DND", true, "DNDOnEvent"));
Route(AsteriskRoute + "DELETE Extensions/*/DND", "company", r => Flag(r, "DND", false, "DNDOffEvent"));
Route(AsteriskRoute + "PUT Extensions/*/Pause", "company", r => Flag(r, "Pause", true, "PauseOnEvent"));
Route(AsteriskRoute + "DELETE Extensions/*/Pause", "company", r => Flag(r, "Pause", false, "PauseOffEvent"));
Route(AsteriskRoute + "PUT Extensions/*/Noc", "company", r => Flag(r, "NOC", true, "NOCOnEvent"));
Route(AsteriskRoute + "DELETE Extensions/*/Noc", "company", r => Flag(r, "NOC", false, "NOCOffEvent"));
Route(AsteriskRoute + "PUT Extensions/*/CallForward", "company,callForwardExtension", r => Flag(r, "CallForward", r["callForwardExtension"], "CfwdOnEvent", true));
Route(AsteriskRoute + "DELETE Extensions/*/CallForward", "company", r => Flag(r, "CallForward", null, "CfwdOffEvent"));
Route(AsteriskRoute + "PUT Extensions/*/Dual", "company,dualExtension", r => Flag(r, "Dual", r["dualExtension"], "DualOnEvent", true));
Route(AsteriskRoute + "DELETE Extensions/*/Dual", "company", r => Flag(r, "Dual", null, "DualOffEvent"));
Route(AsteriskRoute + "POST Extensions/*/Reload", "company", r => $"Extension {Str(Ext(r, r.Arg)["Extension"])} reloaded");
Route(AsteriskRoute + "POST Extensions/*/OutGoingCallerId", "outGoingCallerId,company", r =>
{
    var m = Rows("MobileNumbers", ("CompanyID", r["company"]), ("Number", r.Arg)).FirstOrDefault() ?? throw new Fault(404, $"Unknown mobile number {r.Arg}.");
    m["OutGoingCallerId"] = r["outGoingCallerId"];
    return true;
});
Route(AsteriskRoute + "POST Queues/*/Members", "extension,priority,company", r => AddMember(r, null));
Route(AsteriskRoute + "POST LinearQueues/*/Members", "company,extension,position,priority", r => AddMember(r, Int(r["position"])));
Route(AsteriskRoute + "DELETE Queues/*/Members", "company,iface", r =>
{
    var gone = ((JsonArray)(Queue(r)["Members"] ??= new JsonArray())).OfType<JsonObject>().Where(m => Eq(m["Iface"], r["iface"])).ToList();
    gone.ForEach(m => m.Parent.AsArray().Remove(m));
    if (gone.Count > 0) r.Publish(NewEvent(r, "QueueMemberRemovedEvent", ("Queue", r.Arg), ("Iface", r["iface"])));
    return gone.Count > 0;
});
Route(AsteriskRoute + "POST LogCallForwardPBX", "company,employeeID,extension,callForwardExtension,scheduleID,isRemoved", r => Log("CallForwardLog", r, "company,employeeID,extension,callForwardExtension,scheduleID,isRemoved"));
Route(AsteriskRoute + "POST LogActionOverPhone", "company,action,from,to,fromDescription,toDescription", r => Log("PhoneActionLog", r, "company,action,from,to,fromDescription,toDescription"));
Route(AsteriskRoute + "POST Switch/*", "company,Extension,Leg", r =>
{
    var x = Ext(r, r["Extension"]);
    x["Leg"] = Eq(x["Leg"], r["Leg"]) ? null : r["Leg"];
    return Str(x["Leg"]) ?? "";
});
Route(AsteriskRoute + "POST SwitchBox/*", "company,Extension", r =>
{
    var x = Ext(r, r["Extension"]);
    if (r["State"] != null) x["SwitchBoxState"] = r["State"];
    return Str(x["SwitchBoxState"]) ?? "";
});
Route(AsteriskRoute + "POST Calls", "company,from,to,fromDescription,toDescription", Call);
Route(AsteriskRoute + "POST CallsRouted", "company,from,to,fromDescription,toDescription,route", Call);
Route(AsteriskRoute + "POST CallsKnockOn", "company,from,to,fromDescription,toDescription,knockOn", Call);
Route(AsteriskRoute + "DELETE Calls", "company,channel", Hangup);
Route(AsteriskRoute + "DELETE CallsRouted", "company,channel,route", Hangup);
Route(AsteriskRoute + "POST Calls/Bridge", "company,channelA,channelB", r =>
{
    JsonObject a = Leg(r, r["channelA"]), b = Leg(r, r["channelB"]);
    if (Eq(a["Peer"], r["channelB"])) return true;
    var events = new List<JsonObject> { Drop(r, Peer(r, a)), Drop(r, Peer(r, b)) };
    events.Add(Connect(r, a, b, 2));
    r.Publish(new JsonArray(events.Where(e => e != null).ToArray()));
    return true;
});
Route(AsteriskRoute + "POST Calls/Transfer", "company,channel,extension,callerid", r => Redirect(r, r["channel"], r["extension"], r["callerid"]));
Route(AsteriskRoute + "POST Calls/TransferRouted", "company,channel,extension,callerid,route", r => Redirect(r, r["channel"], r["extension"], r["callerid"]));
Route(AsteriskRoute + "POST Calls/TakeRinging", "company,channel,extension", r => Redirect(r, r["channel"], r["extension"], null));
Route(AsteriskRoute + "POST Calls/TakeRingingByAutoAnswer", "company,channel,extension,autoAnswer", r => Redirect(r, r["channel"], r["extension"], null));
Route(AsteriskRoute + "POST Calls/AttendedTransferStart", "company,channel,to", StartTransfer);
Route(AsteriskRoute + "POST Calls/AttendedTransferStartRouted", "company,channel,to,route", StartTransfer);
Route(AsteriskRoute + "POST Calls/CancelAttendedTransfer", "company,extension", r => EndTransfer(r, false));
Route(AsteriskRoute + "POST Calls/CancelAttendedTransferRouted", "company,extension,route", r => EndTransfer(r, false));
Route(AsteriskRoute + "POST Calls/CompleteAttendedTransfer", "company,extension", r => EndTransfer(r, true));
Route(AsteriskRoute + "POST Calls/CompleteAttendedTransferRouted", "company,extension,route", r => EndTransfer(r, true));
Route(AsteriskRoute + "POST GetConnectionMethodToPhone", "company,extension,ip", r => Ext(r, r["extension"])["ConnectionMethod"]?.DeepClone() ?? 0);
Route(AsteriskRoute + "POST ExtensionIp", "company,extension", r => Ext(r, r["extension"])["Ip"]?.DeepClone());

async Task<IResult> Rest(HttpContext ctx, string prefix, string path)
{
    var user = Caller(ctx.Request);
    if (user == null) return Results.Unauthorized();
    var seg = (path ?? "").Trim('/').Split('/');
    var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    foreach (var q in ctx.Request.Query) p[q.Key] = q.Value;
    string arg = null;
    if (prefix == AsteriskRoute && seg.Length == 3) (arg, seg[1]) = (seg[1], "*");
    if (prefix == AsteriskRoute && seg.Length == 2 && seg[1].Contains('='))
    {
        foreach (var kv in seg[1].Split('&').Select(x => x.Split('=', 2)).Where(x => x.Length == 2)) p[kv[0]] = Uri.UnescapeDataString(kv[1]);
        seg[1] = "*";
    }
    if (!routes.TryGetValue($"{prefix}{ctx.Request.Method} {string.Join('/', seg)}", out var route)) return Results.NotFound();
    var r = new Req(user, p, await Body(ctx.Request) as JsonObject, arg);
    var missing = route.Need.Split(',', StringSplitOptions.RemoveEmptyEntries).Where(k => !p.ContainsKey(k) && r.Body?.ContainsKey(k) != true).ToList();
    if (missing.Count > 0) return Results.BadRequest($"Missing: {string.Join(", ", missing)}");
    JsonObject answer;
    try
    {
        lock (gate)
        {
            if (prefix == AsteriskRoute) Company(r, r["company"]);
            answer = new JsonObject { ["Success"] = true, ["Data"] = route.Run(r), ["Fault"] = null };
        }
    }
    catch (Fault f) when (f.Status is 400 or 401) { return Results.Text(f.Message, statusCode: f.Status); }
    catch (Fault f)
    {
        r.Out.Clear();
        answer = new JsonObject { ["Success"] = false, ["Data"] = null, ["Fault"] = new JsonObject { ["Error"] = f.Message, ["ErrorDetail"] = f.Message, ["ErrorStatusCode"] = f.Status } };
    }
    foreach (var (ast, company, function, param, types) in r.Out) Push(ast ? astSockets : comSockets, company, function, param, types);
    return Results.Text(answer.ToJsonString(), "application/json");
}
app.MapMethods("/api/CommunicatorDataService/v1/{**path}", ["GET", "POST", "PUT", "DELETE"], (HttpContext c, string path) => Rest(c, "", path));
app.MapMethods("/api/AsteriskService/v2/{**path}", ["GET", "POST", "PUT", "DELETE"], (HttpContext c, string path) => Rest(c, AsteriskRoute, path));

// websockets of IxtaVia.Client
void Push(ConcurrentDictionary<Sub, byte> sockets, int company, string function, JsonNode param, string[] types)
{
    var text = new JsonObject { ["Function"] = function, ["Parameters"] = new JsonArray(param) }.ToJsonString();
    foreach (var s in sockets.Keys.Where(s => s.Wants(company, types))) _ = s.Send(text);
}
async Task Socket(HttpContext ctx, ConcurrentDictionary<Sub, byte> sockets)
{
    if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
    if (ctx.Request.Headers.Authorization.Count > 0 && Caller(ctx.Request) == null) { ctx.Response.StatusCode = 401; return; }
    var s = new Sub(await ctx.WebSockets.AcceptWebSocketAsync());
    sockets[s] = 0;
    try
    {
        await s.Send("{\"Function\":\"Authenticated\",\"Parameters\":[]}");
        var buffer = new byte[8192];
        var message = new MemoryStream();
        while (s.Ws.State == WebSocketState.Open)
        {
            var got = await s.Ws.ReceiveAsync(buffer, ctx.RequestAborted);
            if (got.MessageType == WebSocketMessageType.Close) { await s.Ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, default); break; }
            message.Write(buffer, 0, got.Count);
            if (!got.EndOfMessage) continue;
            s.Handle(Encoding.UTF8.GetString(message.ToArray()));
            message.SetLength(0);
        }
    }
    catch (Exception e) when (e is WebSocketException or OperationCanceledException or JsonException) { }
    finally { sockets.TryRemove(s, out _); }
}
app.Map("/api/AsteriskService/SocketCallback/v1", ctx => Socket(ctx, astSockets));
app.Map("/api/CommunicatorService/SocketCallback/v1", ctx => Socket(ctx, comSockets));

app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"HttpStandIn ready on {urls}"));
app.Run();
return 0;

async Task<JsonNode> Body(HttpRequest req)
{
    var text = await new StreamReader(req.Body).ReadToEndAsync();
    try { return text.Trim().Length == 0 ? null : Parse(text); } catch (JsonException) { return null; }
}

static class Json
{
    static readonly JsonNodeOptions Options = new() { PropertyNameCaseInsensitive = true };
    public static JsonNode Parse(string text) => JsonNode.Parse(text, Options);
    public static string Str(JsonNode n) => n == null ? null : n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : n.ToJsonString();
    public static bool Eq(JsonNode n, string s) => n?.GetValueKind() == JsonValueKind.Number && Num(s) is { } d
        ? Num(n.ToJsonString()) == d : string.Equals(Str(n), s, StringComparison.OrdinalIgnoreCase);
    static decimal? Num(string s) => decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
    public static int Int(string s) => int.TryParse(s, out var i) ? i : 0;
    public static DateTime Date(string s) => DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.MinValue;
    public static JsonObject Also(this JsonObject o, Action<JsonObject> change) { change(o); return o; }
    public static JsonArray Clone(IEnumerable<JsonNode> rows) => new(rows.Select(o => o?.DeepClone()).ToArray());
}

class Fault(int status, string message) : Exception(message)
{
    public int Status { get; } = status;
}

// One REST call: the caller, its query and path values, its JSON body, the {0} path part, and the
// messages to push to websocket subscribers once the call has changed the state.
class Req(JsonObject user, Dictionary<string, string> p, JsonObject body, string arg)
{
    public JsonObject User { get; } = user;
    public JsonObject Body { get; } = body;
    public string Arg { get; } = arg;
    public List<(bool Ast, int Company, string Function, JsonNode Param, string[] Types)> Out { get; } = new();
    public string this[string key] => p.TryGetValue(key, out var v) ? v : Body?[key] is JsonNode n ? Json.Str(n) : null;
    public void Publish(JsonNode e) => Out.Add((true, Json.Int(this["company"]), "PublishEvents", e,
        e is JsonArray a ? a.Select(x => Json.Str(x?["Type"])).ToArray() : [Json.Str(e["Type"])]));
    public void Notify(int company, string function, JsonNode param) => Out.Add((false, company, function, param, null));
}

// A websocket subscriber: the companies (or all) and event types it asked for.
class Sub(WebSocket ws)
{
    readonly SemaphoreSlim sending = new(1, 1);
    readonly HashSet<int> companies = new();
    HashSet<string> events;
    bool all;
    public WebSocket Ws { get; } = ws;

    public bool Wants(int company, string[] types)
    {
        lock (companies)
            return (all || companies.Contains(company)) && (types == null || events == null || types.Any(events.Contains));
    }

    public void Handle(string text)
    {
        var m = Json.Parse(text);
        var ids = (m["Parameters"]?["Companies"] as JsonArray)?.Select(c => Json.Int(Json.Str(c))) ?? [];
        lock (companies)
            switch (Json.Str(m["Function"]))
            {
                case "Subscribe": all = true; break;
                case "Unsubscribe": all = false; companies.Clear(); break;
                case "SubscribeWithCompany":
                    companies.UnionWith(ids);
                    events = m["Parameters"]?["Events"] is JsonArray e ? e.Select(Json.Str).ToHashSet() : null;
                    break;
                case "UnSubscribeWithCompany": companies.ExceptWith(ids); break;
            }
    }

    public async Task Send(string text)
    {
        await sending.WaitAsync();
        try { if (Ws.State == WebSocketState.Open) await Ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, default); }
        catch (WebSocketException) { }
        finally { sending.Release(); }
    }
}
