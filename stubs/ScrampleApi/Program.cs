// Stand-in for the sign-in server: not the real server. It answers the client's API under /api/
// (desktop/initialize for the version, desktop config and users no longer registered;
// user/registration/validate and desktop/user/register; login/verify/code, /confirm and
// /validation-code; device/manage) and the heartbeat at /heartbeat, keeps its state in memory, and
// checks x-signature against the public key each device sent when it registered. Its own route,
// /stand-in/, is no part of the client's API: a test or a tester creates invitations and sign-in
// requests there, reads a request's two-digit code, and sets the values the server hands out.
// Start: dotnet run --project stubs/ScrampleApi -- --urls http://127.0.0.1:5080
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.Create(args);
var gate = new object();
var invitations = new Dictionary<string, Invitation>();
var devices = new Dictionary<string, Device>(StringComparer.OrdinalIgnoreCase);
var requests = new Dictionary<string, SignInRequest>(StringComparer.OrdinalIgnoreCase);
var version = new JsonObject { ["min"] = "1.0.0", ["latest"] = "1.0.0" };
var desktopConfig = new JsonObject
{
    ["desktopUserInActivityThreshold"] = 300, ["desktopMaxSession"] = 3600, ["desktopIdleSession"] = 600,
    ["desktopForceLogout"] = 0, ["maxLoginAttempts"] = 5, ["lockoutDurationMinutes"] = 15,
    ["maxRemoveAccountLoginAttempts"] = 3, ["desktopAppScreenShareDisabled"] = false, ["helpDocumentationUrl"] = ""
};
var online = true;

// ---- the stand-in's own route ----
var own = app.MapGroup("/stand-in");
own.MapPost("/invitations", (InvitationIn i) =>
{
    var code = i.ActivationCode ?? RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
    lock (gate)
        invitations[Key(i.Email, code)] = new Invitation(i.Email.Trim().ToLowerInvariant(), i.OrgCode,
            i.OrgName ?? i.OrgCode, i.UserName ?? i.Email, i.Removed);
    return Results.Json(new { email = i.Email, activationCode = code });
});
own.MapPost("/requests", (RequestIn r) =>
{
    var req = new SignInRequest(r.Code ?? Guid.NewGuid().ToString(), r.Zid, r.Email, r.Mode ?? "done", r.Source ?? "",
        r.Ttl ?? 60, r.Orgs, RandomNumberGenerator.GetInt32(10, 100).ToString());
    lock (gate) requests[req.Code] = req;
    return Results.Json(new { code = req.Code, validationCode = req.ValidationCode });
});
own.MapGet("/requests/{code}", (string code) =>
{
    lock (gate)
        return requests.TryGetValue(code, out var r)
            ? Results.Json(new { code = r.Code, mode = r.Mode, state = r.State, org = r.Org, validationCode = r.ValidationCode })
            : Results.NotFound();
});
own.MapGet("/devices/{zid}", (string zid) =>
{
    lock (gate)
        return devices.TryGetValue(zid, out var d)
            ? Results.Json(new { zid = d.Zid, suid = d.Suid, email = d.Email, orgCode = d.OrgCode, publicKey = d.PublicKey, active = d.Active })
            : Results.NotFound();
});
own.MapPut("/version", (JsonObject v) => { lock (gate) Merge(version, v); return Results.Json(version); });
own.MapPut("/desktop-config", (JsonObject v) => { lock (gate) Merge(desktopConfig, v); return Results.Json(desktopConfig); });
own.MapPut("/heartbeat", (HeartbeatIn h) => { online = h.Online; return Results.Json(new { online }); });

// ---- the client's API ----
app.MapGet("/heartbeat", () => online ? Results.Text("OK") : Results.StatusCode(503));
var api = app.MapGroup("/api");

api.MapGet("/desktop/initialize", (string payload) =>
{
    var p = JsonNode.Parse(payload)!;
    var data = new JsonObject();
    lock (gate)
        foreach (var key in p["keys"]!.AsArray().Select(k => (string?)k))
        {
            if (key == "version") data["version"] = version.DeepClone();
            if (key == "desktopConfig") data["desktopConfig"] = desktopConfig.DeepClone();
            if (key == "usersNotExist")
                data["nonExistingUsers"] = new JsonObject
                {
                    ["userToDelete"] = new JsonArray(p["data"]!.AsArray()
                        .Where(u => !devices.TryGetValue((string)u!["zid"]!, out var d) || !d.Active || !Same(d.Suid, (string?)u["suid"]))
                        .Select(u => u!.DeepClone()).ToArray())
                };
        }
    return Reply(true, data);
});

api.MapPost("/user/registration/validate", async (HttpRequest http) =>
{
    var b = JsonNode.Parse(await Body(http))!;
    lock (gate)
    {
        if (!invitations.TryGetValue(Key((string)b["orgEmail"]!, (string)b["activationCode"]!), out var inv))
            return Reply(false, null, "INVALID_ACTIVATION_CODE", "Invalid email or invitation code");
        return Reply(true, new { orgCode = inv.OrgCode, orgName = inv.OrgName, userName = inv.UserName, primaryAttr = inv.UserName },
            inv.Removed ? "DESKTOP_APP_REMOVED" : null, inv.Removed ? "The desktop app was removed for this user" : null);
    }
});

api.MapPost("/desktop/user/register", async (HttpRequest http) =>
{
    var b = JsonNode.Parse(await Body(http))!;
    var publicKey = (string?)b["publicKey"] ?? "";
    if (ImportPublicKey(publicKey) is not { } rsa)
        return Reply(false, null, "INVALID_PUBLIC_KEY", "The public key cannot be read");
    rsa.Dispose();
    lock (gate)
    {
        if (!invitations.TryGetValue(Key((string)b["orgEmail"]!, (string)b["activationCode"]!), out var inv))
            return Reply(false, null, "INVALID_ACTIVATION_CODE", "Invalid email or invitation code");
        var d = new Device(((string)b["zid"]!).ToLowerInvariant(), Guid.NewGuid().ToString(), publicKey, inv.Email, inv.OrgCode);
        devices[d.Zid] = d;
        return Reply(true, new { suid = d.Suid, orgCode = inv.OrgCode, orgName = inv.OrgName, primaryAttr = inv.UserName, primaryEmail = inv.Email });
    }
});

api.MapPost("/login/verify/code", async (HttpRequest http) =>
{
    var body = await Body(http);
    lock (gate)
    {
        var (b, d, refused) = Signed(http, body);
        if (refused != null) return refused;
        if (!requests.TryGetValue((string)b["code"]!, out var r) || !r.Matches(d))
            return Reply(false, null, "INVALID_CODE", "Invalid code");
        if (r.State != "new") return Reply(false, null, "CODE_ALREADY_USED", "This code was already used");
        var orgs = r.Orgs ?? [new OrgIn(d.OrgCode, d.OrgCode)];
        var asked = http.Headers["x-org"].ToString();
        var orgCodes = orgs.Select(o => new { orgCode = o.OrgCode, orgName = o.OrgName ?? o.OrgCode }).ToArray();
        if (string.IsNullOrWhiteSpace(asked) && orgs.Length > 1)
            return Reply(false, new { orgCodes }, "USER_EXIST_IN_MULTIPLE_ORGANIZATION", "Choose an organization");
        var org = string.IsNullOrWhiteSpace(asked) ? orgs[0] : orgs.FirstOrDefault(o => Same(o.OrgCode, asked));
        if (org == null) return Reply(false, null, "INVALID_ORGANIZATION", "The code does not belong to this organization");
        r.Org = org.OrgCode;
        r.Device = d.Zid;
        r.State = r.Mode == "confirm" ? "confirm" : r.Mode == "verify-code" ? "verify-code" : "done";
        r.Expires = DateTime.UtcNow.AddSeconds(r.Ttl);
        return Reply(true, new { action = r.Mode, source = r.Source, org = r.Org, orgCodes, ttl = r.Ttl.ToString() });
    }
});

api.MapPost("/login/verify/confirm", async (HttpRequest http) =>
{
    var body = await Body(http);
    lock (gate)
    {
        var (b, d, refused) = Signed(http, body);
        if (refused != null) return refused;
        if (Pending(b, d, "confirm") is not { } r) return Reply(false, null, "INVALID_CODE", "Nothing to confirm for this code");
        if ((string?)b["confirm"] != "yes") return Reply(false, null, "NOT_CONFIRMED", "The sign-in was not confirmed");
        r.State = "done";
        return Reply(true, new { action = "done", source = r.Source, org = r.Org });
    }
});

api.MapPost("/login/verify/validation-code", async (HttpRequest http) =>
{
    var body = await Body(http);
    lock (gate)
    {
        var (b, d, refused) = Signed(http, body);
        if (refused != null) return refused;
        if (Pending(b, d, "verify-code") is not { } r) return Reply(false, null, "INVALID_CODE", "Validation code expired");
        if ((string?)b["validationCode"] != r.ValidationCode)
            return Reply(false, null, "INVALID_VALIDATION_CODE", "Invalid validation code");
        r.State = "done";
        return Reply(true, new { action = "done", source = r.Source, org = r.Org });
    }
});

api.MapPost("/device/manage", async (HttpRequest http) =>
{
    var body = await Body(http);
    lock (gate)
    {
        var (b, d, refused) = Signed(http, body, inactive: true);
        if (refused != null) return refused;
        if ((string?)b["action"] != "remove") return Reply(false, null, "INVALID_ACTION", "Unknown action");
        if (!d.Active || !devices.TryGetValue((string?)b["requestZid"] ?? "", out var target) || !target.Active)
            return Reply(false, null, "REQ_ZID_DOESNOT_EXIST", "The device to remove is not registered");
        target.Active = false;
        return Reply(true, null);
    }
});

app.Run();

// The body's zid must name an active device (or a removed one, when inactive is set), its suid
// (when sent) must be that device's, and x-signature must verify with that device's public key;
// else the reply refuses the call.
(JsonNode, Device, IResult?) Signed(HttpRequest http, string body, bool inactive = false)
{
    var b = JsonNode.Parse(body)!;
    if (!devices.TryGetValue((string?)b["zid"] ?? "", out var d) || !(d.Active || inactive))
        return (b, null!, Reply(false, null, "ZID_DOESNOT_EXIST", "This device is not registered"));
    if (b["suid"] is { } suid && !Same((string?)suid, d.Suid))
        return (b, d, Reply(false, null, "SUID_DOESNOT_EXIST", "This user is not registered"));
    var timestamp = http.Headers["x-timestamp"].ToString();
    var canonical = http.Headers.ContainsKey("x-org")
        ? Canonical(http.Headers["x-org"].ToString(), timestamp, body)
        : CanonicalDirect(timestamp, body);
    using var rsa = ImportPublicKey(d.PublicKey)!;
    return rsa.VerifyData(Encoding.UTF8.GetBytes(canonical), FromBase64(http.Headers["x-signature"].ToString()),
            HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
        ? (b, d, null)
        : (b, d, Reply(false, null, "INVALID_SIGNATURE", "The request signature is not valid"));
}

SignInRequest? Pending(JsonNode b, Device d, string state) =>
    requests.TryGetValue((string?)b["uniqueId"] ?? "", out var r) && r.State == state && r.Device == d.Zid && r.Expires > DateTime.UtcNow
        ? r : null;

static string Canonical(string org, string timestamp, string body) => org + "\n" + timestamp + "\n" + body;
static string CanonicalDirect(string timestamp, string body) => timestamp + "\n" + body;

static RSA? ImportPublicKey(string pem)
{
    var rsa = RSA.Create();
    try { rsa.ImportFromPem(pem); return rsa; }
    catch (ArgumentException) { rsa.Dispose(); return null; }
}

static byte[] FromBase64(string text)
{
    try { return Convert.FromBase64String(text); }
    catch (FormatException) { return []; }
}

static async Task<string> Body(HttpRequest http) => await new StreamReader(http.Body, Encoding.UTF8).ReadToEndAsync();
static string Key(string email, string code) => email.Trim().ToLowerInvariant() + "|" + code.Trim();
static bool Same(string? a, string? b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
static void Merge(JsonObject into, JsonObject from) { foreach (var (k, v) in from) into[k] = v?.DeepClone(); }

static IResult Reply(bool success, object? data, string? code = null, string? message = null) => Results.Json(new
{
    success,
    data,
    error = code == null ? null : new { code, message = message ?? "", details = (object?)null },
    meta = new { requestId = Guid.NewGuid().ToString(), timestamp = DateTime.UtcNow, schemaVersion = "1" }
});

record Invitation(string Email, string OrgCode, string OrgName, string UserName, bool Removed);
record InvitationIn(string Email, string? ActivationCode, string OrgCode, string? OrgName, string? UserName, bool Removed);
record OrgIn(string OrgCode, string? OrgName);
record RequestIn(string? Code, string? Zid, string? Email, string? Mode, string? Source, int? Ttl, OrgIn[]? Orgs);
record HeartbeatIn(bool Online);

class Device(string zid, string suid, string publicKey, string email, string orgCode)
{
    public string Zid { get; } = zid;
    public string Suid { get; } = suid;
    public string PublicKey { get; } = publicKey;
    public string Email { get; } = email;
    public string OrgCode { get; } = orgCode;
    public bool Active { get; set; } = true;
}

class SignInRequest(string code, string? zid, string? email, string mode, string source, int ttl, OrgIn[]? orgs, string validationCode)
{
    public string Code { get; } = code;
    public string Mode { get; } = mode;
    public string Source { get; } = source;
    public int Ttl { get; } = ttl;
    public OrgIn[]? Orgs { get; } = orgs;
    public string ValidationCode { get; } = validationCode;
    public string State { get; set; } = "new";
    public string? Org { get; set; }
    public string? Device { get; set; }
    public DateTime Expires { get; set; }
    public bool Matches(Device d) =>
        (zid == null || string.Equals(zid, d.Zid, StringComparison.OrdinalIgnoreCase))
        && (email == null || string.Equals(email.Trim(), d.Email, StringComparison.OrdinalIgnoreCase));
}
