// Stands in for the club portal server that cannot be had here: news and their sources, the inbox
// of pending e-mail confirmations, documents, the magazine, website sessions; the route table.
using System.Text;
using System.Text.Json.Nodes;

namespace Portal;

public static class Routes
{
    /// <summary>In each list, a route with a literal segment comes before one with "*" in its place.</summary>
    public static List<Route> All() => MemberRoutes.All().Concat(EventRoutes.All()).Concat(OrgRoutes.All()).Concat(MiscRoutes.All()).ToList();
}

public static class MiscRoutes
{
    public static IEnumerable<Route> All() => new Route[]
    {
        new("GET", "/news", true, News),
        new("GET", "/news/subscription", true, c => Reply.Ok(new JsonObject { ["success"] = true, ["auto"] = c.Me["news"] == null, ["sources"] = Subscribed(c).Arr(Source) })),
        new("POST", "/news/subscription", true, c =>
        {
            var ids = (c.Body.S("sources") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => int.TryParse(x, out var i) ? i : -1).Distinct().ToList();
            bool ok = ids.All(id => c.S.Sources.Any(x => x.I("id") == id));
            if (ok) c.Me["news"] = ids.Count == 0 ? null : ids.Arr(i => i);
            return Reply.Success(ok);
        }),
        new("GET", "/news/sources", true, c => Reply.List("sources", c.S.Sources.Arr(Source))),
        new("POST", "/news/share", true, Share),
        new("GET", "/inbox", true, c => Reply.List("operations", c.S.Inbox.Where(o => o.I("m") == c.Id).Arr(o => new JsonObject().Copy(o, "id", "type", "field", "value")))),
        new("POST", "/inbox/*", true, Confirm),
        new("DELETE", "/inbox/*", true, c => Reply.Success(c.S.Inbox.RemoveAll(o => o.I("m") == c.Id && o.S("id") == c.P[0]) > 0)),
        new("GET", "/files", true, c => Reply.List("files", c.S.Files.Where(f => "md:" + f.I("md") == c.S.MdOf(c.Me)).Arr(f => new JsonObject().Copy(f, "id", "name", "title", "path", "type", "date", "size")))),
        new("GET", "/files/*/*", false, Download),
        new("GET", "/digimag", false, c => Reply.List("digimag", c.S.Seed["digimag"].C())),
        new("GET", "/session", true, c => Reply.Ok(string.IsNullOrWhiteSpace(c.Arg("domain")) ? new JsonObject() : new JsonObject { ["redirect"] = "https://" + c.Arg("domain").Trim('/') + "/?session=" + Session(c) })),
    };

    /// <summary>A website session value made for the signed-in member and the domain, new at each request.</summary>
    static string Session(Ctx c) => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
        Encoding.UTF8.GetBytes(c.Me.S("uuid") + "/" + c.Arg("domain") + "/" + c.S.NewId()))).ToLowerInvariant()[..32];

    static JsonNode Source(JsonObject x) => new JsonObject().Copy(x, "id", "name");

    /// <summary>Without a choice of their own (auto), a member reads the sources of their club, zone, region, district and multi-district and the general ones.</summary>
    static IEnumerable<JsonObject> Subscribed(Ctx c) => c.Me["news"] is JsonArray ids
        ? c.S.Sources.Where(x => ids.Any(i => (int)i == x.I("id")))
        : c.S.Sources.Where(x => x.S("area") == "*" || c.S.InEntity(c.Me, x.S("area")));

    /// <summary>An editor (president, secretary, governor...) may share an article into the feed of the area they serve.</summary>
    static Dictionary<int, string> Targets(Ctx c, JsonObject article) =>
        c.S.Sources.Where(x => x.I("id") != article.I("source") && c.S.IsEditorAt(c.Me, x.S("area"))).ToDictionary(x => x.I("id"), x => x.S("name"));

    static Reply News(Ctx c)
    {
        var sources = Subscribed(c).Select(x => x.I("id")).ToHashSet();
        return Reply.List("news", c.S.News.Where(n => sources.Contains(n.I("source"))).OrderByDescending(n => n.D("date")).Arr(n =>
        {
            var targets = Targets(c, n);
            var v = new JsonObject().Copy(n, "id", "date", "title", "author", "authorPhoto", "abstract", "media", "url");
            v["canShare"] = targets.Count > 0;
            v["shareTargets"] = targets.Aggregate(new JsonObject(), (o, t) => { o[t.Key.ToString()] = t.Value; return o; });
            return v;
        }));
    }

    /// <summary>Shares a copy of the article into the target's feed, once per article and target.</summary>
    static Reply Share(Ctx c)
    {
        var article = c.S.News.FirstOrDefault(n => n.I("id") == c.Body.I("news"));
        int target = c.Body.I("target"), original = article?.I("sharedFrom", article.I("id")) ?? 0;
        string error = article == null || !Targets(c, article).ContainsKey(target) ? "NOT_ALLOWED" : !c.S.Shares.Add(original + ":" + target) ? "SHARE_EXISTS" : null;
        if (error != null) return Reply.Ok(new JsonObject { ["success"] = false, ["error"] = error });
        var copy = (JsonObject)article.C();
        (copy["id"], copy["source"], copy["sharedFrom"], copy["date"]) = (c.S.NewId(), target, original, J.F(Store.Now));
        c.S.News.Add(copy);
        return Reply.Success(true);
    }

    /// <summary>The right code applies the pending e-mail change; whoever signed in with the old primary e-mail gets the new one as user name.</summary>
    static Reply Confirm(Ctx c)
    {
        var op = c.S.Inbox.FirstOrDefault(o => o.I("m") == c.Id && o.S("id") == c.P[0]);
        if (op == null || op.S("code") != c.Body.S("code")) return Reply.Success(false);
        c.S.Inbox.Remove(op);
        string field = op.S("field"), old = c.Me.S("email");
        if (field == "partnerEmail") ((JsonObject)(c.Me["partner"] ??= new JsonObject()))["email"] = op.S("value");
        else c.Me[field] = op.S("value");
        var v = new JsonObject { ["success"] = true };
        if (field == "email" && string.Equals(c.Login, old, StringComparison.OrdinalIgnoreCase))
        {
            v["username"] = op.S("value");
            foreach (var key in c.S.Tokens.Where(t => t.Value.Member == c.Id).Select(t => t.Key).ToList())
                c.S.Tokens[key] = c.S.Tokens[key] with { Login = op.S("value") };
        }
        return Reply.Ok(v);
    }

    /// <summary>A file link carries a valid access token of a member of the file's multi-district.</summary>
    static Reply Download(Ctx c)
    {
        var f = c.S.Files.FirstOrDefault(x => x.S("id") == c.P[0]);
        if (!c.S.Tokens.TryGetValue(c.P[1], out var t) || t.Expires < DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return Reply.Error(403, "The link is no longer valid");
        if (f == null || "md:" + f.I("md") != c.S.MdOf(c.S.MemberById(t.Member))) return Reply.Error(404, "Unknown file");
        string disposition = (c.Arg("d") == "1" ? "attachment" : "inline") + "; filename=\"" + f.S("name") + "\"";
        return new Reply(200, Encoding.UTF8.GetBytes(f.S("content") ?? ""), "text/plain; charset=utf-8") { Headers = new() { ["Content-Disposition"] = disposition } };
    }
}
