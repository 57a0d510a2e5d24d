// Stand-in for the LorraRo service server https://services.lorraro.<tld>/ (also named https://appserver.example/ in
// the code, answered under /ext/appserver.example/ as at the root), and for the public IP-address and IP-location
// services the program calls (ipinfo.io, checkip.amazonaws.com, api.ipify.org, icanhazip.com, wtfismyip.com,
// freegeoip.app, ipwhois.app, api.ipgeolocation.io, ArcGIS, extreme-ip-lookup.com), answered under /ext/HOST/PATH.
//   dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 --data DIR
// State (key, accounts, codes, pages, files, outbox, message answers, ad log) lives in DIR; the served content
// (locations by address, messages, ads, news, rates, store URLs, package names) comes from content/*.json.
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using LorraRo;
using Map = System.Collections.Generic.Dictionary<string, string>;
using Obj = System.Collections.Generic.Dictionary<string, object>;

CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

string Dir = Path.GetFullPath(app.Configuration["data"] ?? "data"), Files = Path.Combine(Dir, "files"), Outbox = Path.Combine(Dir, "outbox");
Directory.CreateDirectory(Files);
Directory.CreateDirectory(Outbox);
JsonNode Read(string f) => JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "content", f)));
T Load<T>(string n) where T : new() => File.Exists(Path.Combine(Dir, n)) ? JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(Dir, n))) : new T();
void Save(string n, object o) => File.WriteAllText(Path.Combine(Dir, n), JsonSerializer.Serialize(o));
var C = Read("service.json");
var acc = Load<Dictionary<string, Map>>("accounts.json");                                   // user id -> account
var otp = Load<Dictionary<string, Map>>("otp.json");                                        // user id -> pending code
var pages = Load<Dictionary<string, Dictionary<string, List<string>>>>("pages.json");       // user id -> page id -> fields
var meta = Load<Dictionary<string, Map>>("files.json");                                     // server file -> category, owner
var answers = Load<List<Map>>("responses.json");                                            // message answers
var adlog = Load<Dictionary<string, Map>>("adlog.json");                                    // display id -> ad, shown, clicked

// The key K is made once; the app gets it through the key file and uses K + the suffix AppGlobal.GetPassword adds.
var keyFile = Path.Combine(Dir, "key.txt");
if (!File.Exists(keyFile)) File.WriteAllText(keyFile, Convert.ToHexString(RandomNumberGenerator.GetBytes(24)));
string K = File.ReadAllText(keyFile).Trim(), Key = K + "PASSWORD_SUFFIX_PLACEHOLDER";

string Now() => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
string E(string s) => string.IsNullOrEmpty(s) ? "" : TextEncryption.Encrypt(s, Key);
string Dc(string s) { var p = TextEncryption.Decrypt(s ?? "", Key); return p == "-1" ? s ?? "" : p; }
string At(List<string> l, int i) => i < l.Count ? l[i] : "";
string F(Map f, string k) => f.TryGetValue(k, out var v) ? v : "";
string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(6)).ToLowerInvariant();
string Hash(string id, string pw) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(id + "\n" + pw)));
string Ip(HttpContext c) => c.Connection.RemoteIpAddress is { } a && !IPAddress.IsLoopback(a) ? a.MapToIPv4().ToString() : "127.0.0.1";
// PASSCODE = Encrypt(UTC time "dd/MM/yyyy HH:mm:ss", key); accepted within ten minutes of now.
bool Pass(HttpContext c) => DateTime.TryParseExact(TextEncryption.Decrypt(c.Request.Headers["PASSCODE"].ToString(), Key), "dd/MM/yyyy HH:mm:ss",
    CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var t) && Math.Abs((DateTime.UtcNow - t).TotalMinutes) <= 10;
string Mail(string to, string subject, string body)
{
    var text = $"To: {to}\nSubject: {subject}\nDate: {Now()} UTC\nContent-Type: text/html; charset=utf-8\n\n{body}\n";
    var file = Path.Combine(Outbox, $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{NewId()}.eml");
    File.WriteAllText(file, text);
    Console.WriteLine($"[mail] {file}\n{text}");
    return "1";
}

// Server files: DIR/files/<name>, with category (LorraRo_ServerFileCategory as a number), owner and the name the client
// saves it under (sent as the FILENAME header) in files.json. A user's profile image is the file "<user id>.pss"; a name
// is also found without its ".pss".
string[] Category = { "UnKnownFile", "SystemFile", "UserFiles", "ProfileImage", "ProductFiles" };
string Cat(Map m) => Category.ElementAtOrDefault(int.TryParse(m["Category"], out var i) ? i : 0) ?? Category[0];
string Find(string n) { n = Path.GetFileName(n ?? ""); return n == "" ? null : meta.ContainsKey(n) ? n : meta.ContainsKey(n + ".pss") ? n + ".pss" : null; }
FileInfo Info(string n) => new(Path.Combine(Files, n));
void Put(string n, byte[] b, string cat, string owner, string name = null)
{
    File.WriteAllBytes(Path.Combine(Files, n), b);
    meta[n] = new() { ["Category"] = cat, ["Owner"] = owner, ["Name"] = name ?? n };
}
IResult Send(HttpContext c, string n)
{
    if ((n = Find(n)) == null) return Results.NotFound();
    c.Response.Headers["FILENAME"] = meta[n].GetValueOrDefault("Name", n);
    return Results.File(Path.Combine(Files, n), "application/octet-stream");
}
Map Row(string n) => new() { ["FileName"] = n, ["Category"] = Cat(meta[n]), ["Size"] = Info(n).Length.ToString(), ["Owner"] = meta[n]["Owner"],
    ["Modified"] = Info(n).LastWriteTimeUtc.ToString("yyyy-MM-dd HH:mm:ss") };

// The set-up packages, built at each start from blank art: the key file (saved by the client as img.pss), images,
// and zips of the files the client extracts into its Icons, Flags and EDITOR folders.
var png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg==");
var gif = Convert.FromBase64String("R0lGODlhAQABAIAAAP///wAAACH5BAEAAAAALAAAAAABAAEAAAICRAEAOw==");
var P = Read("packages.json");
Put((string)P["key"], Secured(TextEncryption.Encrypt(K, "<ENCRYPTION_KEY>")), "1", "", (string)P["keyName"]);
foreach (var n in P["gif"].AsArray()) Put((string)n, gif, "1", "");
foreach (var n in P["png"].AsArray()) Put((string)n, png, "1", "");
foreach (var (zipName, names) in P["zip"].AsObject())
{
    var ms = new MemoryStream();
    using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        foreach (var n in names.AsArray().Select(x => (string)x))
            using (var s = zip.CreateEntry(n).Open())
                s.Write(n.EndsWith(".png") ? png : n.EndsWith(".gif") ? gif : Encoding.UTF8.GetBytes("/* placeholder */\n"));
    Put(zipName, ms.ToArray(), "1", "");
}
Save("files.json", meta);

var gate = new SemaphoreSlim(1);
app.Use(async (c, next) =>
{
    const string alias = "/ext/appserver.example/";
    var p = c.Request.Path.Value ?? "";
    if (p.StartsWith(alias, StringComparison.OrdinalIgnoreCase)) c.Request.Path = p[(alias.Length - 1)..];
    await gate.WaitAsync();                 // one request at a time: the state is plain dictionaries and files
    try { await next(c); } finally { gate.Release(); }
});
app.UseRouting();

// A JSON string list POST (checked PASSCODE unless pass is false) answered with f's value as JSON.
void J(string path, Func<List<string>, object> f, bool pass = true) => app.MapPost(path, async (HttpContext c) =>
{
    if (pass && !Pass(c)) return Results.Unauthorized();
    try { return Results.Json(f(((await JsonSerializer.DeserializeAsync<List<string>>(c.Request.Body)) ?? new()).Select(x => x ?? "").ToList())); }
    catch (JsonException) { return Results.BadRequest(); }
});
// A form-encoded *.php POST (values sent unencoded) answered as {"status":"OK","data":...}.
void Php(string script, Func<Map, string, object> f) => app.MapPost(script, async (HttpContext c) =>
{
    var body = await new StreamReader(c.Request.Body).ReadToEndAsync();
    var form = new Map();
    foreach (var kv in body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))) form[kv[0]] = kv.ElementAtOrDefault(1) ?? "";
    var data = f(form, body);
    return Results.Json(data == null ? new { status = "NO_RECORD_FOUND", data } : new { status = "OK", data });
});

// Licence / instance: always refused.
app.MapPost("control/AppComSecured", () => Results.Json(new[] { "-1" }));

// Accounts.
J("user/NewRegistration", l =>
{
    if (l.Count < 13) return new[] { "-2" };
    string email = Dc(l[5]).Trim().ToLowerInvariant(), mobile = Dc(l[6]).Trim(), pw = Dc(l[3]);
    if (email == "" || pw == "") return new[] { "-12" };
    if (acc.Values.Any(a => a["Email"] == email)) return new[] { "-26" };
    if (mobile != "" && acc.Values.Any(a => a["Mobile"] == mobile)) return new[] { "-27" };
    var id = NewId();
    acc[id] = new() { ["Email"] = email, ["Mobile"] = mobile, ["Password"] = Hash(id, pw), ["First"] = Dc(l[0]), ["Middle"] = Dc(l[1]), ["Last"] = Dc(l[2]),
        ["Male"] = l[4] == "1" ? "1" : "0", ["City"] = Dc(l[7]), ["Region"] = Dc(l[8]), ["Country"] = Dc(l[9]), ["Birth"] = l[11],
        ["CountryCode"] = Dc(l[12]), ["Verified"] = "0", ["Created"] = Now() };
    Save("accounts.json", acc);
    return new[] { "1", E(id) };
});
J("User/UserLogin", l =>
{
    var email = Dc(At(l, 0)).Trim().ToLowerInvariant();
    var (id, a) = acc.FirstOrDefault(p => p.Value["Email"] == email);
    if (a == null) return new[] { "-14" };
    if (a["Password"] != Hash(id, Dc(At(l, 1)))) return new[] { "-22" };
    // Not verified: "-23" with the same row (the callers read the id and the gender flag from it).
    return new[] { a["Verified"] == "1" ? "1" : "-23", E(id), E(a["First"]), E(a["Middle"]), E(a["Last"]), a["Male"] };
});
J("user/ChangePassword", l =>
{
    string id = Dc(At(l, 0)), pw = Dc(At(l, 2));
    if (!acc.TryGetValue(id, out var a)) return "-14";
    if (a["Password"] != Hash(id, Dc(At(l, 1)))) return "-22";
    if (pw == "") return "-12";
    a["Password"] = Hash(id, pw);
    Save("accounts.json", acc);
    return "1";
});

// One-time codes and mail.
J("User/SendOTP", l =>
{
    string id = Dc(At(l, 0)), email = Dc(At(l, 2)).Trim().ToLowerInvariant();
    if (!acc.ContainsKey(id)) return "-14";
    if (email == "") return "-12";
    if (acc.Any(p => p.Key != id && p.Value["Email"] == email)) return "-26";
    var code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
    otp[id] = new() { ["Email"] = email, ["Code"] = code, ["Until"] = DateTime.UtcNow.AddMinutes(10).Ticks.ToString() };
    Save("otp.json", otp);
    return Mail(email, "LorraRo: your one-time code", $"<p>Your LorraRo one-time code is <b>{code}</b>. It is valid for 10 minutes.</p>");
});
J("User/VerifyOTP", l =>
{
    var id = Dc(At(l, 0));
    if (!otp.TryGetValue(id, out var o) || !acc.TryGetValue(id, out var a)) return "-14";
    if (long.Parse(o["Until"]) < DateTime.UtcNow.Ticks) return "-31";
    if (o["Code"] != Dc(At(l, 3)).Trim() || o["Email"] != Dc(At(l, 2)).Trim().ToLowerInvariant()) return "-29";
    otp.Remove(id);
    a["Email"] = o["Email"];
    a["Verified"] = "1";
    Save("otp.json", otp);
    Save("accounts.json", acc);
    return "1";
});
J("server/SendMail", l => At(l, 0) == "" ? "-12" : Mail(Dc(At(l, 0)), Dc(At(l, 1)), Dc(At(l, 2))));

// Page sync: a page is kept as the 11 fields after user id and page id in SyncPageToServer's order
// (title, contents, deleted, created, modified, page no, target, final, reminder type, theme, background).
J("user/GetModifiedPagesList", l =>
{
    var r = new Map { ["RESULT"] = "-14" };
    foreach (var (id, p) in pages.GetValueOrDefault(Dc(At(l, 0))) ?? new())
        if (string.CompareOrdinal(p[4], At(l, 1)) >= 0) { r["RESULT"] = "1"; r[id] = p[4]; }
    return r;
});
J("user/SyncPageToServer", l =>
{
    var user = Dc(At(l, 0));
    if (l.Count < 13) return "-2";
    if (!acc.ContainsKey(user)) return "-14";
    if (l[1] == "") return "-4";
    if (!pages.TryGetValue(user, out var mine)) pages[user] = mine = new();
    mine[l[1]] = l.GetRange(2, 11);
    Save("pages.json", pages);
    return "1";
});
// [page id, user id] -> [status, title, contents, created, modified, deleted, page no, target, final, reminder type, theme, background].
J("user/GetPageforSync", l => pages.GetValueOrDefault(Dc(At(l, 1)))?.GetValueOrDefault(At(l, 0)) is { } p
    ? new List<string> { "1", p[0], p[1], p[3], p[4], p[2], p[5], p[6], p[7], p[8], p[9], p[10] } : new List<string> { "-14" });

// Server files.
app.MapPost("server/UploadFileStreamAsync", async (HttpContext c) =>
{
    if (!Pass(c)) return Results.Unauthorized();
    string user = c.Request.Query["userid"], type = c.Request.Query["filetype"], name = Path.GetFileName(c.Request.Headers["FILENAME"].ToString());
    var body = new MemoryStream();
    await c.Request.Body.CopyToAsync(body);
    if (name == "" || body.Length == 0) return Results.Json(new[] { "-8" });
    if (name.Length > 200) return Results.Json(new[] { "-9" });
    if (string.IsNullOrEmpty(user)) return Results.Json(new[] { "-12" });
    if (type == "3" && !acc.ContainsKey(user)) return Results.Json(new[] { "-14" });
    var server = type == "3" ? user + ".pss" : name;
    if (meta.TryGetValue(server, out var m) && m["Owner"] != user) return Results.Json(new[] { "-1" });
    Put(server, body.ToArray(), type, user, name);
    Save("files.json", meta);
    return Results.Json(new[] { "1", server, body.Length.ToString() });
});
app.MapGet("FilesOnServer/{name}", (HttpContext c, string name) => Pass(c) ? Send(c, name) : Results.Unauthorized());
app.MapGet("server/GetServerFileStreamAsync", (HttpContext c) => Send(c, c.Request.Query["filename"]));
app.MapGet("server/DownloadServerFileSPSAsync", (HttpContext c) => Pass(c) ? Send(c, c.Request.Query["CalmeRioerverFileName"]) : Results.Unauthorized());
app.MapGet("server/GetProfileImageStreamAsync", (HttpContext c) =>
    Find(c.Request.Query["filename"]) is { } n && meta[n]["Category"] == "3" ? Send(c, n) : Results.NotFound());
app.MapGet("server/GetServerFileDetailsAsync", (HttpContext c) => !Pass(c) ? Results.Unauthorized()
    : Results.Json(Find(c.Request.Query["ServerfileName"]) is { } n ? Row(n).Values.ToArray() : new[] { "-18" }));
app.MapGet("server/GetServerFileSummaryAsync", (HttpContext c) => !Pass(c) ? Results.Unauthorized()
    : Results.Json(meta.GroupBy(p => Cat(p.Value)).Select(g => new Map { ["Category"] = g.Key, ["Files"] = g.Count().ToString(),
        ["Bytes"] = g.Sum(p => Info(p.Key).Length).ToString() })));
app.MapGet("server/GetServerFileTableAsync", (HttpContext c) => !Pass(c) ? Results.Unauthorized()
    : Results.Json(meta.Keys.Order(StringComparer.Ordinal).Skip(int.TryParse(c.Request.Query["rowoffset"], out var o) ? o : 0)
        .Take(int.TryParse(c.Request.Query["rowlimits"], out var l) ? l : 10).Select(Row)));
app.MapGet("server/DeleteServerFileAsync", (HttpContext c) =>
{
    if (!Pass(c)) return Results.Unauthorized();
    var n = Find(c.Request.Query["ServerfileName"]);
    if (n == null) return Results.Json("-18");
    if (meta[n]["Category"] == "1") return Results.Json("-1");
    File.Delete(Path.Combine(Files, n));
    meta.Remove(n);
    Save("files.json", meta);
    return Results.Json("1");
});

// Messages: the first one this device has not answered; slot 4 (the image) is encrypted, slots 5-9 are button 1's type,
// action and target (= button 2's type), button 2's action and target, as AppGlobal._1_Check reads them.
J("server/GetMessage", l =>
{
    var device = Dc(At(l, 1));
    foreach (var m in C["messages"].AsArray().Select(m => m.AsArray().Select(x => (string)x).ToList()))
        if (!answers.Any(r => r["Message"] == m[0] && r["Device"] == device))
            return new List<string> { "1", m[0], m[1], m[2], E(m[3]), m[4], m[5], m[6], m[7], m[8] };
    return new List<string> { "-14" };
});
J("server/UpdateMessageResponse", l =>
{
    if (!C["messages"].AsArray().Any(m => (string)m[0] == At(l, 0))) return "-14";
    answers.Add(new() { ["Message"] = At(l, 0), ["Device"] = Dc(At(l, 1)), ["Product"] = At(l, 2), ["Button"] = At(l, 3), ["Time"] = Now() });
    Save("responses.json", answers);
    return "1";
});

// Ads: the least shown ad, each display with its own id for the click report.
Php("GetLorraRoAdvertisement.php", (_, _) =>
{
    var a = C["ads"].AsArray().MinBy(x => adlog.Values.Count(v => v["Ad"] == (string)x["id"]));
    string S(string k) => (string)a[k] ?? "";
    var display = NewId();
    adlog[display] = new() { ["Ad"] = S("id"), ["Shown"] = Now(), ["Clicked"] = "" };
    Save("adlog.json", adlog);
    return new[] { "1", E(S("link")), E(S("image")), E(S("oimage")), E(S("title")), E(S("promo")), "", "", "", "", "", S("id"), S("logo"), display, S("rating") };
});
J("ads/LorraRoAdClicked", l =>
{
    if (!adlog.TryGetValue(At(l, 0), out var d)) return "-14";
    d["Clicked"] = Now();
    Save("adlog.json", adlog);
    return "1";
});
J("ads/GetAdMobDataAsync", l => C["admob"].AsArray().Select(x => (string)x).Prepend("1"));

// Store URL, background names, client IP, ping, test post, communique.
app.MapGet("control/GetAppStoreURL", (HttpContext c) => Results.Text((string)C["storeUrls"][c.Request.Query["data"].ToString()] ?? ""));
string[] Backgrounds() => C["backgrounds"].AsArray().Select(x => (string)x).ToArray();
app.MapGet("control/GetAppBackGround", (HttpContext c) => Pass(c) ? Results.Json(Backgrounds().Prepend("1")) : Results.Unauthorized());
Php("GetAppBackGroundImageServerFilenames.php", (_, _) => Backgrounds());
app.MapGet("server/GetClientIPAddress", (HttpContext c) => Results.Json(Ip(c)));
app.MapGet("server/ping", () => "1");
app.MapPost("server/PostTestAsync", async (HttpContext c) => { return Results.Json(await JsonSerializer.DeserializeAsync<string>(c.Request.Body)); });  // a block, not an expression: that binds as a RequestDelegate and drops the answer
J("server/Communique", l => (string)C["communique"], false);
app.MapGet("server/communique", (HttpContext c) => Results.Content("<html><head><meta charset='utf-8'><title>Communique</title></head><body><h1>Communique</h1>"
    + (Dc(c.Request.Query["code"]) is var country && country != "" ? $"<p>For readers in {WebUtility.HtmlEncode(country)}</p>" : "")
    + (string)C["communique"] + "</body></html>", "text/html"));

// Exchange rates (units of each currency per US dollar in content).
app.MapGet("finance/GetExchangeRateAsync", (HttpContext c) =>
{
    if (!Pass(c)) return Results.Unauthorized();
    var r = C["rates"];
    var (from, to) = (r[c.Request.Query["from"].ToString().ToUpperInvariant()], r[c.Request.Query["to"].ToString().ToUpperInvariant()]);
    return Results.Json(from == null || to == null ? "-14" : ((double)to / (double)from).ToString("0.######"));
});
app.MapGet("finance/GetExchangeRateCurrencyList", (HttpContext c) => Pass(c) ? Results.Json(C["rates"].AsObject().Select(p => p.Key).Prepend("1")) : Results.Unauthorized());

// News: rows filtered on the fields given (an empty value or a row without the field passes), items newest first.
IEnumerable<JsonNode> Rows(string set, params (string field, string value)[] filters) => C["news"][set].AsArray().Where(r =>
    filters.All(w => w.value == "" || r[w.field] == null || string.Equals((string)r[w.field], w.value, StringComparison.OrdinalIgnoreCase)));
IEnumerable<JsonNode> Latest(IEnumerable<JsonNode> items) => items.OrderByDescending(r => (string)r["Date"], StringComparer.Ordinal);
J("news/GetNewsProviders", l => At(l, 5) == "RetrieveDefaultNewsProviderSources"
    ? Rows("providers", ("SourceCode", At(l, 6)), ("LanguageCode", At(l, 7)), ("CountryCode", At(l, 8))) : Rows("providers"));
J("news/GetNewsLinks", l => Rows("links", ("SourceCode", At(l, 6)), ("DeviceType", At(l, 7))));
J("news/GetCurrentNewsCategories", l => C["news"]["categories"]);
J("news/GetLatestNewsItems", l => Latest(Rows("items", ("Category", At(l, 6)))));
J("news/SearchNewsItems", l => Latest(Rows("items").Where(r => $"{r["Narrative"]} {r["Location"]} {r["Disposition"]}".Contains(At(l, 6), StringComparison.OrdinalIgnoreCase))));
J("news/NewsItemsBroadSearch", l => Latest(Rows("items", ("Country", At(l, 6)), ("Language", At(l, 7)))));
Php("GetActiveNewsLinks.php", (f, _) => Rows("links", ("SourceCode", F(f, "NewsProviderSourceCode")), ("DeviceType", F(f, "DeviceType"))));
Php("GetNewsLanguages.php", (f, _) => Rows("languages", ("Category", F(f, "NewsCategoryGUID"))));
Php("GetNewsCountries.php", (f, _) => Rows("countries", ("Category", F(f, "NewsCategoryGUID"))));
Php("GetNewsItems.php", (f, _) => Latest(Rows("items", ("Category", F(f, "NewsCategoryGUID"))).Where(r =>
    string.CompareOrdinal((string)r["Date"], F(f, "NewsArticleDateFromCode")) >= 0
    && (F(f, "NewsArticleDateToCode") is var to && (to == "" || string.CompareOrdinal((string)r["Date"], 0, to, 0, to.Length) <= 0)))));
app.MapGet("TWIA/LOOKUP", (HttpContext c) => !Pass(c) ? Results.Unauthorized()
    : C["news"]["items"].AsArray().FirstOrDefault(r => (string)r["Number"] == c.Request.Query["incidentNumber"]) is not { } r ? Results.NotFound()
    : Results.Content(new XElement("CrimeLogItem", new XElement("incidentNumber", (string)r["Number"]), new XElement("sort_Date", (string)r["Date"]),
        new XElement("locationAddress", (string)r["Location"]), new XElement("crimeArea", (string)r["Narrative"]),
        new XElement("disposition", (string)r["Disposition"]), new XElement("status", (string)r["Status"])).ToString(), "application/xml"));

// Public IP and IP-location services the program calls: the caller's address, and the location content keeps for
// an address; an address it keeps none for gets the service's own failure reply, other hosts and paths 404.
app.Map("ext/{host}/{**rest}", (HttpContext c, string host, string rest) =>
{
    rest = (rest ?? "").Trim('/');
    var ip = rest.Split('/').Append(c.Request.Query["ip"].ToString()).FirstOrDefault(s => s.Contains('.') && IPAddress.TryParse(s, out _)) ?? Ip(c);
    var loc = C["locations"][ip];
    string L(string k) => (string)loc?[k] ?? "";
    double N(string k) => (double?)loc?[k] ?? 0;
    switch ((host.ToLowerInvariant(), rest))
    {
        case ("checkip.amazonaws.com" or "icanhazip.com", ""): case ("ipinfo.io", "ip"): case ("wtfismyip.com", "text"): return Results.Text(ip + "\n");
        case ("api.ipify.org", ""): return Results.Text(ip);
        case ("freegeoip.app", _) when rest.StartsWith("json"):   // an address it does not know: the fields empty
            return Results.Json(new Obj { ["ip"] = ip, ["country_name"] = L("country"), ["region_name"] = L("region"), ["city"] = L("city"),
                ["zip_code"] = L("zip"), ["latitude"] = N("lat"), ["longitude"] = N("lon") });
        case ("ipwhois.app", _) when rest.StartsWith("json"):
            return Results.Json(loc == null ? new Obj { ["ip"] = ip, ["success"] = false, ["message"] = "invalid IP address" }
                : new Obj { ["ip"] = ip, ["success"] = true, ["country"] = L("country"), ["region"] = L("region"), ["city"] = L("city"),
                    ["postal"] = L("zip"), ["latitude"] = N("lat"), ["longitude"] = N("lon") });
        case ("api.ipgeolocation.io", "ipgeo"):
            return loc == null ? Results.Json(new Obj { ["message"] = $"Provided IP address '{ip}' doesn't exist in our database." }, statusCode: 404)
                : Results.Json(new Obj { ["ip"] = ip, ["country_name"] = L("country"), ["country_code2"] = L("countryCode"), ["state_prov"] = L("region"),
                    ["city"] = L("city"), ["zipcode"] = L("zip"), ["latitude"] = $"{N("lat")}", ["longitude"] = $"{N("lon")}" });
        case ("geocode.arcgis.com", "arcgis/rest/services/World/GeocodeServer"):
            return Results.Json(loc == null ? new Obj { ["error"] = new Obj { ["code"] = 400, ["message"] = "Unable to complete operation.", ["details"] = new string[0] } }
                : new Obj { ["country"] = L("country"), ["region"] = L("region"), ["city"] = L("city"), ["zip_code"] = L("zip"), ["lat"] = N("lat"), ["lon"] = N("lon") });
        case ("extreme-ip-lookup.com", _) when rest.StartsWith("json"):
            return Results.Json(loc == null ? new Obj { ["query"] = ip, ["status"] = "fail", ["message"] = "invalid query" }
                : new Obj { ["query"] = ip, ["status"] = "success", ["country"] = L("country"), ["region"] = L("region"), ["city"] = L("city"),
                    ["zip_code"] = L("zip"), ["lat"] = N("lat"), ["lon"] = N("lon") });
        default: return Results.NotFound();
    }
});

Console.WriteLine($"LorraRo service stand-in: data in {Dir}");
app.Run();

// The key file in the form TextSecurity reads: a 30-short header, then per character its 8 bits (most significant
// first) as shorts, 3 padding shorts, and a 4th after odd-numbered characters.
static byte[] Secured(string text)
{
    var ms = new MemoryStream();
    var w = new BinaryWriter(ms);
    foreach (char h in "PSSAB SECURED FILE\0VER\01\0\0\0\0\0\u0001") w.Write((short)h);
    for (int i = 0; i < text.Length; i++)
    {
        for (int b = 7; b >= 0; b--) w.Write((short)((text[i] >> b) & 1));
        for (int p = i % 2 == 1 ? 4 : 3; p > 0; p--) w.Write((short)0);
    }
    return ms.ToArray();
}
