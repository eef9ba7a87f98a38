// Stands in for the club portal server that cannot be had here: an HTTPS web API answering the
// routes the app's RenveVanClient calls (GET /?route=/members/search&q=...), from state kept in
// memory and loaded from seed.json. Settings: PORTAL_PORT (443), PORTAL_CERT_DIR, PORTAL_SEED.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Portal;

int port = int.TryParse(Environment.GetEnvironmentVariable("PORTAL_PORT"), out var p) ? p : 443;
string seedPath = Environment.GetEnvironmentVariable("PORTAL_SEED") is { Length: > 0 } sp ? sp : Path.Combine(AppContext.BaseDirectory, "seed.json");
var store = Store.Load(seedPath);
var cert = LoadCertificate();
var routes = Routes.All();
var json = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

var builder = WebApplication.CreateSlimBuilder(args);
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k =>
{
    // HTTP/1.1 only: the app tells a 400 by its reason phrase.
    foreach (var address in Socket.OSSupportsIPv6 ? new[] { IPAddress.Loopback, IPAddress.IPv6Loopback } : new[] { IPAddress.Loopback })
        k.Listen(address, port, o => { o.Protocols = HttpProtocols.Http1; o.UseHttps(cert); });
});
var app = builder.Build();
app.Run(async http =>
{
    using var body = new MemoryStream();
    await http.Request.Body.CopyToAsync(body);
    Reply reply;
    lock (store.Lock)
        reply = Handle(http.Request, body.ToArray());
    Console.WriteLine($"{http.Request.Method} {http.Request.Path}{http.Request.QueryString} -> {reply.Status}");
    http.Response.StatusCode = reply.Status;
    http.Response.ContentType = reply.Type;
    foreach (var h in reply.Headers ?? new()) http.Response.Headers[h.Key] = h.Value;
    await http.Response.Body.WriteAsync(reply.Body switch
    {
        byte[] b => b,
        string s => Encoding.UTF8.GetBytes(s),
        JsonNode n => Encoding.UTF8.GetBytes(n.ToJsonString(json)),
        _ => Encoding.UTF8.GetBytes("null"),
    });
});
Console.WriteLine($"Portal stand-in listening on https://127.0.0.1:{port}/ (seed {seedPath})");
app.Run();

Reply Handle(HttpRequest req, byte[] raw)
{
    string route = req.Query["route"];
    if (route == null)
        return req.Path.Value == "/info.json" ? Reply.Ok(store.ReleaseInformation()) : Reply.Error(404, "Unknown route");
    var ctx = new Ctx { S = store, Req = req, Raw = raw, Body = new JsonObject(), Q = req.Query.ToDictionary(q => q.Key, q => q.Value.ToString()) };
    if (req.ContentType?.StartsWith("application/json") == true && raw.Length > 0)
    {
        try { ctx.Body = JsonNode.Parse(raw) as JsonObject ?? throw new JsonException(); }
        catch (JsonException) { return Reply.Error(400, "The request body is not a JSON object"); }
    }
    string token = req.Headers["X-Authorization"];
    if (token != null && store.Tokens.TryGetValue(token, out var t) && t.Expires > DateTimeOffset.UtcNow.ToUnixTimeSeconds())
        (ctx.Me, ctx.Login) = (store.MemberById(t.Member), t.Login);
    var segments = route.Trim('/').Split('/');
    var matching = routes.Where(r => r.Match(segments) != null).ToList();
    var found = matching.FirstOrDefault(r => r.Method == req.Method);
    if (found == null) return Reply.Error(matching.Count > 0 ? 405 : 404, "Unknown route " + route);
    if (found.Auth && ctx.Me == null) return Reply.Error(401, "Not signed in or the token expired");
    ctx.P = found.Match(segments);
    return found.Handler(ctx);
}

X509Certificate2 LoadCertificate()
{
    string dir = Environment.GetEnvironmentVariable("PORTAL_CERT_DIR"), script = null;
    if (string.IsNullOrEmpty(dir))
    {
        // The project folder holds make-cert.sh: look for it above the program, then from the working directory.
        var cwd = Directory.GetCurrentDirectory();
        foreach (var start in new[] { AppContext.BaseDirectory, cwd, Path.Combine(cwd, "stubs", "Portal") })
            for (var d = new DirectoryInfo(start); d != null && script == null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "make-cert.sh"))) script = Path.Combine(d.FullName, "make-cert.sh");
        dir = Path.Combine(Path.GetDirectoryName(script ?? throw new InvalidOperationException("No certificate folder: set PORTAL_CERT_DIR")), "cert");
        if (!File.Exists(Path.Combine(dir, "portal.crt"))) Process.Start("bash", new[] { script, dir }).WaitForExit();
    }
    using var pem = X509Certificate2.CreateFromPemFile(Path.Combine(dir, "portal.crt"), Path.Combine(dir, "portal.key"));
    // Kestrel wants the private key in a persisted form.
    return X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
}
