// Stands in for the club portal server that cannot be had here: the portal's state, loaded from
// seed.json (relative dates computed from today), and the JSON views the app reads.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Portal;

public record Reply(int Status, object Body, string Type = "application/json")
{
    public Dictionary<string, string> Headers { get; init; }
    public static Reply Ok(JsonNode body) => new(200, body);
    public static Reply List(string key, JsonNode items) => Ok(new JsonObject { ["success"] = true, [key] = items });
    public static Reply Success(bool success) => Ok(new JsonObject { ["success"] = success });
    public static Reply Error(int status, string message) => new(status, new JsonObject { ["message"] = message });
}

public class Ctx
{
    public Store S;
    public JsonObject Me, Body;
    public string Login;
    public string[] P;
    public Dictionary<string, string> Q;
    public byte[] Raw;
    public HttpRequest Req;
    public int Id => Me.I("id");
    public string Base => "https://" + Req.Host + "/?route=";
    public string Arg(string key) => Q.GetValueOrDefault(key);
}

/// <summary>A route such as "/events/*/members"; each "*" captures one segment.</summary>
public record Route(string Method, string Pattern, bool Auth, Func<Ctx, Reply> Handler)
{
    readonly string[] parts = Pattern.Trim('/').Split('/');
    public string[] Match(string[] segments) =>
        segments.Length == parts.Length && parts.Zip(segments).All(p => p.First == "*" || p.First == p.Second)
            ? segments.Where((_, i) => parts[i] == "*").ToArray() : null;
}

public static class J
{
    public static JsonNode C(this JsonNode n) => n?.DeepClone();
    public static string S(this JsonNode n, string k) => n?[k] is JsonNode v ? v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : v.ToJsonString() : null;
    public static int I(this JsonNode n, string k, int d = 0) => double.TryParse(n.S(k), NumberStyles.Float, CultureInfo.InvariantCulture, out var x) ? (int)x : d;
    public static bool B(this JsonNode n, string k) => n.S(k) == "true";
    public static bool Has(this JsonNode n, string k) => n is JsonObject o && o.ContainsKey(k);
    public static DateTime? D(this JsonNode n, string k) => DateTime.TryParse(n.S(k), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    public static JsonArray A(this JsonNode n, string k) => n?[k] as JsonArray ?? new JsonArray();
    public static IEnumerable<JsonObject> Objs(this JsonNode n, string k) => n.A(k).OfType<JsonObject>();
    public static IEnumerable<int> Ids(this JsonNode n, string k) => n.A(k).Select(x => (int)x);
    public static JsonArray Arr<T>(this IEnumerable<T> items, Func<T, JsonNode> f) => new(items.Select(f).ToArray());
    public static string F(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
    public static string Day(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    public static void Set(this JsonObject o, string k, JsonNode v) { if (v != null) o[k] = v; }
    /// <summary>Copies the given keys that the source holds.</summary>
    public static JsonObject Copy(this JsonObject o, JsonNode src, params string[] keys) { foreach (var k in keys) o.Set(k, src?[k].C()); return o; }
}

public partial class Store
{
    public readonly object Lock = new();
    public JsonObject Seed;
    public List<JsonObject> Members, Guests = new(), Clubs, Functions, Offices, Calendars, Events, Regs = new(), Sources, News, Inbox, Files, Conventions, Activities;
    public Dictionary<string, JsonObject> Entities = new();
    public Dictionary<string, string> Up = new();
    public Dictionary<string, (int Member, string Login, long Expires)> Tokens = new();
    public Dictionary<string, (byte[] Data, string Type)> Images = new();
    public Dictionary<string, int> Tickets = new(), Devices = new();
    public HashSet<string> Shares = new();
    int nextId = 10000;
    public int NewId() => nextId++;
    public static DateTime Now => DateTime.Now;
    public static readonly string[] ShareFields = { "privateAddress", "privatePhone", "privateMobile", "privateEmail", "birthday", "partner" };

    public static Store Load(string path)
    {
        var s = new Store { Seed = JsonNode.Parse(File.ReadAllText(path)).AsObject() };
        List<JsonObject> L(string k) => s.Seed.Objs(k).ToList();
        var today = DateTime.Today;
        DateTime At(JsonNode n, string day, string time = "-") => today.AddDays(n.I(day)) + (TimeSpan.TryParse(n.S(time), CultureInfo.InvariantCulture, out var t) ? t : TimeSpan.Zero);
        int ly = LionsYear(today);

        void Add(string type, JsonObject o, string up)
        {
            string key = type + ":" + o.I("id");
            s.Entities[key] = o;
            o["key"] = key;
            if (up != null) s.Up[key] = up;
            var (list, child) = type switch { "md" => ("districts", "district"), "district" => ("regions", "region"), "region" => ("zones", "zone"), _ => ("-", null) };
            foreach (var c in o.Objs(list)) Add(child, c, key);
        }
        foreach (var md in L("multiDistricts")) Add("md", md, null);
        s.Clubs = L("clubs");
        foreach (var c in s.Clubs) Add("club", c, "zone:" + c.I("zone"));
        s.Members = L("members");
        foreach (var m in s.Members)
            foreach (var a in new[] { "privateAddress", "businessAddress" })
                if (m[a + "Components"] is JsonObject comp) m[a] = s.FormatAddress(comp);
        s.Functions = L("functions");
        s.Offices = L("offices");
        foreach (var o in s.Offices)
        {
            o["startDate"] = J.Day(new DateTime(ly + o.I("from"), 7, 1));
            if (o["to"] != null) o["endDate"] = J.Day(new DateTime(ly + o.I("to") + 1, 6, 30));
        }
        s.Calendars = L("calendars");
        s.Events = L("events");
        foreach (var e in s.Events)
        {
            var start = At(e, "day", "time");
            e["startDate"] = J.F(start);
            if (e.Has("hours") || e.Has("days")) e["endDate"] = J.F(start.AddHours(e.I("hours")).AddDays(e.I("days")));
            if (e["reg"] is JsonObject reg && reg.Has("due")) reg["dueDate"] = J.F(today.AddDays(reg.I("due")).AddMinutes(23 * 60 + 59));
            foreach (var g in e.Objs("regs").ToList())
            {
                g.Parent.AsArray().Remove(g);
                g["event"] = e.I("id");
                if (g["guest"] is JsonObject person)
                {
                    person["type"] = "GUEST";
                    person["fullName"] = person.S("firstName") + " " + person.S("lastName");
                    s.Guests.Add(person);
                    g["m"] = person.I("id");
                    g["guest"] = true;
                }
                if (g.Has("checkedDay")) g["checkedAt"] = J.F(At(g, "checkedDay", "checkedTime"));
                s.Regs.Add(g);
            }
        }
        s.Sources = L("newsSources");
        s.News = L("news");
        foreach (var n in s.News) n["date"] = J.F(At(n, "day", "time"));
        s.Inbox = L("inbox");
        s.Files = L("files");
        foreach (var f in s.Files) { f["date"] = J.F(At(f, "day")); f["size"] = Encoding.UTF8.GetByteCount(f.S("content") ?? ""); }
        s.Conventions = L("conventions");
        foreach (var c in s.Conventions)
        {
            c["year"] = ly + 1 + c.I("years");
            if (c.Has("day")) { c["startDate"] = J.Day(At(c, "day")); c["endDate"] = J.Day(At(c, "day").AddDays(c.I("days"))); }
        }
        s.Activities = L("activities");
        foreach (var a in s.Activities)
        {
            a["startDate"] = J.Day(At(a, "day"));
            if (a.Has("endDay")) a["endDate"] = J.Day(At(a, "endDay"));
        }
        return s;
    }

    /// <summary>The service year runs from July to June and is named by the year it starts.</summary>
    public static int LionsYear(DateTime d) => d.Month >= 7 ? d.Year : d.Year - 1;

    // ---- Organisation ----
    public JsonObject Entity(string key) => key != null ? Entities.GetValueOrDefault(key) : null;
    public IEnumerable<string> Chain(string key) { for (var k = key; k != null; k = Up.GetValueOrDefault(k)) yield return k; }
    public JsonObject Club(int id) => Entity("club:" + id);
    public JsonObject ClubByUuid(string uuid) => Clubs.FirstOrDefault(c => c.S("uuid") == uuid);
    public string MdOf(JsonObject m) => m == null || m.S("type") == "GUEST" ? null : Chain("club:" + m.I("club")).Last();
    public bool InEntity(JsonObject m, string key) => MdOf(m) != null && Chain("club:" + m.I("club")).Contains(key);
    public JsonObject Function(int id) => Functions.FirstOrDefault(f => f.I("id") == id);
    public static bool Current(JsonObject office) => office.D("startDate") <= Now && !(office.D("endDate") < DateTime.Today);
    public IEnumerable<JsonObject> CurrentOffices(JsonObject m) => Offices.Where(o => o.I("m") == m.I("id") && Current(o));
    public bool IsEditorAt(JsonObject m, string key) => m != null && CurrentOffices(m).Any(o => o.S("at") == key && Function(o.I("f")).B("editor"));
    public bool HasCommittee(string key) => Offices.Any(o => o.S("at") == key && Current(o));

    public JsonObject OrgView(string key, bool deep)
    {
        var e = Entity(key);
        var v = new JsonObject().Copy(e, "id", "uuid", "name", "fullName", "website");
        v["hasCommittee"] = HasCommittee(key);
        string child = key.Split(':')[0] switch { "md" => "district", "district" => "region", "region" => "zone", _ => null };
        if (deep && child != null)
            v[child + "s"] = Up.Where(u => u.Value == key && u.Key.StartsWith(child + ":")).Arr(u => OrgView(u.Key, true));
        return key.StartsWith("md:") ? v.Copy(e, "digimag", "skillbase", "shortcuts") : v;
    }

    // ---- Members ----
    public JsonObject MemberById(int id) => Members.Concat(Guests).FirstOrDefault(m => m.I("id") == id);
    public JsonObject MemberByUuid(string uuid) => Members.Concat(Guests).FirstOrDefault(m => m.S("uuid") == uuid);

    /// <summary>A login string is NAME@demo.HOST (NAME being the member's user name) or the member's primary e-mail.</summary>
    public JsonObject MemberByLogin(string login)
    {
        int demo = login?.IndexOf("@demo.", StringComparison.Ordinal) ?? -1;
        var (key, value) = demo > 0 ? ("username", login[..demo]) : ("email", login);
        return Members.FirstOrDefault(m => string.Equals(m.S(key), value, StringComparison.OrdinalIgnoreCase));
    }

    public JsonObject Share(JsonObject m) => m["share"] as JsonObject ?? (JsonObject)(m["share"] = new JsonObject { ["enable"] = false, ["fields"] = new JsonObject() });

    /// <summary>Members of another multi-district are hidden unless both sides share their data.</summary>
    public bool Restricted(JsonObject m, JsonObject me) => me != null && MdOf(m) != null && MdOf(m) != MdOf(me) && !(Share(me).B("enable") && Share(m).B("enable"));
    bool Visible(JsonObject m, JsonObject me, string field) => me == null || MdOf(m) == MdOf(me) || !Restricted(m, me) && (!ShareFields.Contains(field) || Share(m)["fields"].B(field));
    public JsonObject MainOffice(JsonObject m) => CurrentOffices(m).OrderBy(o => o.S("at").StartsWith("club:")).FirstOrDefault();

    public JsonObject MemberSummary(JsonObject m, JsonObject me)
    {
        var v = new JsonObject().Copy(m, "id", "uuid");
        v["type"] = m.S("type") == "GUEST" ? "GUEST" : me != null && MdOf(m) != MdOf(me) ? "FOREIGN_MEMBER" : "MEMBER";
        v.Copy(m, "firstName", "middleName", "lastName", "fullName", "photo");
        if (m.S("type") == "GUEST") { v["active"] = true; return v.Copy(m, "email"); }
        if (!Restricted(m, me)) v.Copy(m, "email");
        v.Copy(m, new[] { "birthday", "awards", "certifications" }.Where(k => Visible(m, me, k)).ToArray());
        if (MainOffice(m) is JsonObject office) { var f = Function(office.I("f")); v["function"] = f.S("name"); v["lionsFunctionCode"] = f.S("code"); }
        v["club"] = ClubRef(Club(m.I("club")));
        v["active"] = m.B("active");
        v["accessRestricted"] = Restricted(m, me);
        return v;
    }

    static readonly string[] ProfileFields = { "gender", "title", "titleSuffix", "motto", "company", "professionTitle", "professionFunction", "businessAddress", "businessPhone", "businessMobile",
        "businessEmail", "businessWww", "privateAddress", "privatePhone", "privateMobile", "privateEmail", "privateWww", "backgroundImage", "birthday", "awards", "certifications", "socialNetworks", "skills", "firstEntry", "clubEntry", "lci" };

    public JsonObject MemberFull(JsonObject m, JsonObject me)
    {
        var v = MemberSummary(m, me);
        bool self = me?.I("id") == m.I("id");
        v.Copy(m, ProfileFields.Where(k => Visible(m, me, k)).ToArray());
        v["awards"] ??= new JsonArray();
        foreach (var k in new[] { "privateAddress", "businessAddress" })
            if (self || Visible(m, me, k)) v.Set(k + "Components", m[k + "Components"].C() ?? (self ? new JsonObject() : null));
        if (Visible(m, me, "partner") && m["partner"] is JsonObject partner)
        {
            var pm = partner.Has("member") ? MemberById(partner.I("member")) : null;
            var pv = (pm != null ? MemberSummary(pm, me) : new JsonObject { ["type"] = "GUEST" }).Copy(pm ?? partner, "firstName", "lastName", "email", "birthday");
            pv["fullName"] = (pv.S("firstName") + " " + pv.S("lastName")).Trim();
            v["partner"] = pv;
        }
        v["sponsors"] = m.Ids("sponsors").Arr(id => MemberSummary(MemberById(id), me));
        v["reverseSponsors"] = Members.Where(o => o.Ids("sponsors").Contains(m.I("id"))).Arr(o => MemberSummary(o, me));
        v["self"] = self;
        v["canEdit"] = self;
        if (self) v["canCreateEvents"] = EditorCalendars(me).Any();
        return v;
    }

    public string FormatAddress(JsonObject a)
    {
        var country = Seed.Objs("countries").FirstOrDefault(c => c.S("id") == a.S("country"));
        var lines = new[] { a.S("street"), a.S("poBox"), (a.S("postalCode") + " " + a.S("city")).Trim(), country?.S("name") ?? a.S("country") };
        return string.Join("\n", lines.Where(l => !string.IsNullOrWhiteSpace(l)));
    }

    // ---- Clubs ----
    public JsonObject ClubRef(JsonObject c) => c == null ? null : new JsonObject().Copy(c, "id", "uuid", "name", "fullName", "type", "sortingName");
    public IEnumerable<JsonObject> ClubMembers(JsonObject c) => Members.Where(m => m.I("club") == c.I("id") && m.B("active"));
    string MdOfClub(JsonObject c) => Chain(c.S("key")).Last();
    public bool ClubRestricted(JsonObject c, JsonObject me) => me != null && MdOfClub(c) != MdOf(me) && !Share(me).B("enable");

    public JsonObject ClubView(JsonObject c, JsonObject me)
    {
        var chain = Chain(c.S("key")).ToList();
        var v = ClubRef(c).Copy(c, "lci", "genderAccepted", "charterNight", "dateFoundation", "website", "email", "backgroundImage", "gps", "socialNetworks", "meetings");
        v["multiDistrict"] = Entity(chain.Last()).S("number");
        v["gps"] ??= new JsonObject();
        v["meetings"] ??= new JsonArray();
        v["zone"] = OrgView(chain[1], false);
        v["region"] = OrgView(chain[2], false);
        v["district"] = OrgView(chain[3], false);
        bool restricted = ClubRestricted(c, me), committee = HasCommittee(c.S("key")), members = ClubMembers(c).Any();
        v["hasCommittee"] = committee && !restricted;
        v["hasCommitteeRestricted"] = committee && restricted;
        v["hasMembers"] = members && !restricted;
        v["hasMembersRestricted"] = members && restricted;
        v["hasEvents"] = Events.Any(e => EventAt(e) == c.S("key"));
        v["hasActivities"] = MdOfClub(c) == MdOf(me);
        v["sponsorClubs"] = c.Ids("sponsorClubs").Arr(id => ClubRef(Club(id)));
        v["reverseSponsorClubs"] = Clubs.Where(o => o.Ids("sponsorClubs").Contains(c.I("id"))).Arr(ClubRef);
        v["twinningClubs"] = Clubs.Where(o => c.Ids("twinningClubs").Contains(o.I("id")) || o.Ids("twinningClubs").Contains(c.I("id"))).Arr(ClubRef);
        v["self"] = me?.I("club") == c.I("id");
        return v;
    }

    // ---- Pictures, release ----
    public string StoreImage(string prefix, byte[] data, string type, string baseUri)
    {
        string key = prefix + "-" + NewId();
        Images[key] = (data, type);
        return baseUri + "/images/" + key;
    }

    public JsonObject ReleaseInformation()
    {
        var rel = new JsonObject().Copy(Seed["release"], "version", "build");
        rel["date"] = J.F(DateTime.Today.AddDays(Seed["release"].I("day")).AddHours(10));
        return new JsonObject { ["releases"] = new JsonObject { ["iOS"] = rel.C(), ["android"] = rel } };
    }
}
