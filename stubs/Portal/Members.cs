// Stands in for the club portal server that cannot be had here: sign-in, devices, the member
// directory, profiles and their changes, data exchange, pictures.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Portal;

public static class MemberRoutes
{
    public static readonly Regex Email = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    static readonly Dictionary<string, string> Networks = new()
    {
        ["skype"] = "skype://", ["twitter"] = "https://twitter.com/", ["facebook"] = "https://www.facebook.com/", ["linkedIn"] = "https://www.linkedin.com/in/", ["xing"] = "https://www.xing.com/profile/",
        ["instagram"] = "https://www.instagram.com/", ["flickr"] = "https://www.flickr.com/", ["youTube"] = "https://www.youtube.com/", ["pinterest"] = "https://www.pinterest.com/",
    };
    static readonly string[] ShareTitles = { "Private address", "Private phone", "Private mobile", "Private e-mail", "Birthday", "Partner" };

    public static IEnumerable<Route> All() => new Route[]
    {
        new("POST", "/authenticate", false, Authenticate),
        new("POST", "/device/register", true, c =>
        {
            string previous = c.Body.S("previous"), current = c.Body.S("current");
            if (previous != null) c.S.Devices.Remove(previous);
            if (current != null) c.S.Devices[current] = c.Id;
            return Reply.Success(current != null || previous != null);
        }),
        new("GET", "/address/countries", true, c => Reply.List("countries", c.S.Seed["countries"].C())),
        new("GET", "/members/search", true, Search),
        new("GET", "/images/*", false, c => c.S.Images.TryGetValue(c.P[0], out var img) ? new Reply(200, img.Data, img.Type) : Reply.Error(404, "Unknown image")),
        new("GET", "/members/*", true, c => (c.S.MemberByUuid(c.P[0]) ?? c.S.MemberByLogin(c.P[0])) is not JsonObject m ? Reply.Error(404, "Unknown member")
            : c.S.Restricted(m, c.Me) ? Reply.Error(403, "Restricted by data exchange") : Reply.Ok(c.S.MemberFull(m, c.Me))),
        new("GET", "/members/*/history", true, c => c.S.MemberByUuid(c.P[0]) is JsonObject m && !c.S.Restricted(m, c.Me) ? Reply.List("entries", History(c.S, m)) : Reply.Success(false)),
        new("POST", "/members/*/socialnetworks", true, SocialNetworks),
        new("POST", "/members/*/profile", true, c => Own(c) ? Profile(c) : Field(false, "UNKNOWN", null)),
        new("GET", "/members/*/share", true, c => Own(c) ? Reply.Ok(ShareView(c.S, c.Me)) : Reply.Error(403, "Not your configuration")),
        new("POST", "/members/*/share", true, UpdateShare),
        new("POST", "/members/*/background", true, c =>
        {
            if (!Own(c) || c.Raw.Length == 0) return Reply.Success(false);
            c.Me["backgroundImage"] = c.S.StoreImage("m" + c.Id, c.Raw, c.Req.ContentType ?? "image/jpeg", c.Base);
            return Reply.Ok(new JsonObject { ["success"] = true, ["backgroundImage"] = c.Me.S("backgroundImage") });
        }),
    };

    static bool Own(Ctx c) => c.P[0] == "0" || c.P[0] == c.Id.ToString();

    static Reply Authenticate(Ctx c)
    {
        string login = c.Body.S("username"), password = c.Body.S("password");
        var m = c.S.MemberByLogin(login);
        if (m == null || m.S("password") == null || m.S("password") != password) return Reply.Error(400, "Unknown user name or wrong password.");
        if (m.B("passwordTooOld")) return Reply.Error(400, "Your password is too old. Please set a new one on the portal.");
        if (!m.B("active")) return Reply.Error(400, "Your membership is no longer active.");
        // The User-Agent is "RenveVan/<version> (...)", the version dotted or packed as in a build code ("01020304" is 1.2.3.4).
        static Version V(string s) => s.Length is > 0 and <= 8 && !s.Contains('.') ? V(string.Join(".", s.PadLeft(8, '0').Chunk(2).Select(d => int.Parse(d))))
            : Version.TryParse(s, out var v) ? new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0)) : null;
        var app = V(Regex.Match(c.Req.Headers.UserAgent.ToString(), @"RenveVan/([0-9.]+)").Groups[1].Value);
        if (app != null && app < V(c.S.Seed["release"].S("minimum"))) return Reply.Error(400, "Your application is outdated. Please install the new version.");
        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        long expires = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 8 * 3600;
        c.S.Tokens[token] = (m.I("id"), login, expires);
        return Reply.Ok(new JsonObject { ["access_token"] = token, ["expires"] = expires, ["name"] = m.S("fullName"), ["identifier"] = m.S("identifier"), ["club"] = m.I("club") });
    }

    /// <summary>Active members whose name, club, function or e-mail hold every word, or "skill:X"; members hidden by data exchange are only counted.</summary>
    static Reply Search(Ctx c)
    {
        var s = c.S;
        string q = (c.Arg("q") ?? "").Trim();
        var words = q.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        bool Hit(JsonObject m)
        {
            if (q.StartsWith("skill:", StringComparison.OrdinalIgnoreCase)) return m.A("skills").Any(k => k.ToString().Contains(q[6..].Trim(), StringComparison.OrdinalIgnoreCase));
            var sum = s.MemberSummary(m, null);
            return q.Length >= 4 && words.All(w => new[] { sum.S("fullName"), sum.S("function"), sum["club"].S("fullName"), m.S("email") }.Any(t => t?.Contains(w, StringComparison.OrdinalIgnoreCase) == true));
        }
        var hits = s.Members.Where(m => m.B("active") && Hit(m)).ToList();
        var shown = hits.Where(m => !s.Restricted(m, c.Me)).OrderBy(m => m.S("lastName")).ThenBy(m => m.S("firstName")).Take(200);
        return Reply.Ok(new JsonObject { ["success"] = true, ["members"] = shown.Arr(m => s.MemberSummary(m, c.Me)), ["membersRestricted"] = hits.Count(m => s.Restricted(m, c.Me)) });
    }

    /// <summary>The member's functions, their membership, and the earlier memberships of the seed.</summary>
    static JsonArray History(Store s, JsonObject m)
    {
        var lines = s.Offices.Where(o => o.I("m") == m.I("id")).Select(o => new JsonObject
        {
            ["type"] = "FUNCTION", ["title"] = s.Function(o.I("f")).S("name"), ["scope"] = s.Entity(o.S("at"))?.S("fullName"), ["startDate"] = o.S("startDate"), ["endDate"] = o.S("endDate"), ["active"] = Store.Current(o),
        }).ToList();
        lines.Add(new JsonObject { ["type"] = "STATUS", ["title"] = "Member", ["scope"] = s.Club(m.I("club"))?.S("fullName"), ["startDate"] = m.S("clubEntry") ?? m.S("firstEntry"), ["active"] = m.B("active"), ["charterMember"] = m.B("charterMember") });
        lines.AddRange(m.Objs("history").Select(h => new JsonObject { ["type"] = "STATUS", ["active"] = false }.Copy(h, "title", "scope", "startDate", "endDate")));
        return lines.OrderByDescending(l => l.D("startDate")).Arr(l => l);
    }

    /// <summary>A bare name gets the network's address prefix; a link to another site is refused.</summary>
    static Reply SocialNetworks(Ctx c)
    {
        if (c.P[0] != c.Me.S("uuid")) return Reply.Success(false);
        var result = c.Me["socialNetworks"].C() as JsonObject ?? new JsonObject();
        foreach (var (key, prefix) in Networks)
        {
            string v = (c.Body[key] ?? c.Body[key.ToLowerInvariant()])?.ToString().Trim();
            if (string.IsNullOrEmpty(v)) { result.Remove(key); continue; }
            if (!v.Contains('/')) v = prefix + v.TrimStart('@');
            if (!v.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return Reply.Success(false);
            result[key] = v;
        }
        c.Me["socialNetworks"] = result;
        return Reply.Ok(new JsonObject { ["success"] = true, ["socialNetworks"] = result.C() });
    }

    static Reply Field(bool success, string code, JsonNode value, string username = null) =>
        Reply.Ok(new JsonObject { ["fields"] = new JsonArray(new JsonArray(new JsonObject { ["success"] = success, ["errorCode"] = code, ["value"] = value, ["username"] = username })) });

    /// <summary>Changes one field of the caller's profile and answers the cleaned value; a new e-mail waits in the inbox for its code.</summary>
    static Reply Profile(Ctx c)
    {
        var s = c.S;
        var m = c.Me;
        var (name, node) = c.Body.FirstOrDefault();
        if (name == null) return Field(false, "UNKNOWN", null);
        string field = char.ToLowerInvariant(name[0]) + name[1..], value = node is JsonValue ? node.ToString().Trim() : null;
        var partner = m["partner"] as JsonObject;
        if (field.StartsWith("partner") && partner.Has("member")) return Field(false, "UNKNOWN", value);
        Reply Save(string v)
        {
            if (field.StartsWith("partner")) (partner ??= (JsonObject)(m["partner"] = new JsonObject()))[char.ToLowerInvariant(field[7]) + field[8..]] = v;
            else m[field] = v;
            return Field(true, "", v ?? "");
        }
        switch (field)
        {
            case "email" or "businessEmail" or "privateEmail" or "partnerEmail":
                if (string.IsNullOrEmpty(value)) return field == "email" ? Field(false, "EMPTY_PRIMARY_EMAIL", value) : Save(null);
                if (!Email.IsMatch(value)) return Field(false, "INVALID_EMAIL", value);
                if (field != "partnerEmail" && string.Equals(value, partner?.S("email"), StringComparison.OrdinalIgnoreCase)) return Field(false, "EMAIL_IS_PARTNER", value);
                if (field == "email" && s.Members.Any(o => o != m && string.Equals(o.S("email"), value, StringComparison.OrdinalIgnoreCase))) return Field(false, "EMAIL_NOT_UNIQUE", value);
                if (string.Equals(value, field == "partnerEmail" ? partner?.S("email") : m.S(field), StringComparison.OrdinalIgnoreCase)) return Field(true, "", value);
                string code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
                s.Inbox.RemoveAll(o => o.I("m") == m.I("id") && o.S("field") == field);
                s.Inbox.Add(new JsonObject { ["id"] = s.NewId(), ["m"] = m.I("id"), ["type"] = "CONFIRM", ["field"] = field, ["value"] = value, ["code"] = code });
                Console.WriteLine($"Confirmation code for {m.S("fullName")} ({field} -> {value}): {code}");
                return Field(true, "VALIDATE_EMAIL", value);
            case "businessMobile" or "businessPhone" or "privateMobile" or "privatePhone":
                return string.IsNullOrEmpty(value) ? Save(null) : Phone(value) is string phone ? Save(phone) : Field(false, "INVALID_PHONE_NUMBER", value);
            case "businessWww" or "privateWww":
                if (string.IsNullOrEmpty(value)) return Save(null);
                bool url = Uri.TryCreate(value.Contains("://") ? value : "https://" + value, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https" && uri.Host.Contains('.');
                return url ? Save(uri.ToString()) : Field(false, "INVALID_URL", value);
            case "title" or "titleSuffix" or "company" or "professionTitle" or "professionFunction" or "partnerFirstName" or "partnerLastName":
                return Save(string.IsNullOrEmpty(value) ? null : value);
            case "partnerBirthday":
                if (string.IsNullOrEmpty(value)) return Save(null);
                bool day = DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) && d <= DateTime.Today;
                return day ? Save(J.Day(d)) : Field(false, "UNKNOWN", value);
            case "privateAddress" or "businessAddress" when node is JsonObject a:
                var clean = new JsonObject();
                foreach (var k in new[] { "street", "poBox", "postalCode", "city", "state", "country" }) clean[k] = string.IsNullOrWhiteSpace(a.S(k)) ? null : a.S(k).Trim();
                bool empty = clean.All(kv => kv.Value == null || kv.Key == "country");
                if (empty && field == "privateAddress") return Field(false, "EMPTY_PRIVATE_ADDRESS", null);
                var country = s.Seed.Objs("countries").FirstOrDefault(x => x.S("id") == clean.S("country"));
                bool stateOk = clean.S("state") == null || country.A("states").Count == 0 || country.Objs("states").Any(x => x.S("id") == clean.S("state"));
                if (!empty && (country == null || clean.S("city") == null || !stateOk)) return Field(false, "INVALID_ADDRESS", null);
                clean["formatted"] = empty ? null : s.FormatAddress(clean);
                m[field + "Components"] = empty ? null : clean.C();
                m[field] = clean.S("formatted");
                return Field(true, "", clean);
        }
        return Field(false, "UNKNOWN", value);
    }

    /// <summary>Cleans a phone number to "+CC xx xxx xx xx"; a national number gets the Swiss prefix. Null when it is not one.</summary>
    static string Phone(string value)
    {
        string digits = new(value.Where(char.IsDigit).ToArray());
        string intl = !Regex.IsMatch(value, @"^\+?[0-9 ()./-]+$") ? null : value.StartsWith('+') ? digits : digits.StartsWith("00") ? digits[2..] : digits.StartsWith('0') ? "41" + digits[1..] : null;
        return intl == null || intl.Length < 9 || intl.Length > 15 ? null : $"+{intl[..2]} {intl[2..4]} {intl[4..7]} {intl[7..9]} {intl[9..]}".TrimEnd();
    }

    static JsonObject ShareView(Store s, JsonObject m)
    {
        var share = s.Share(m);
        var full = s.MemberFull(m, m);
        var v = new JsonObject { ["enable"] = share.B("enable") }.Copy(share, "acceptDateTime");
        v["acceptUseragent"] = share.S("acceptUseragent");
        v["disclaimer"] = s.Seed.S("shareDisclaimer");
        v["fields"] = Store.ShareFields.Select((f, i) => new JsonObject
        {
            ["field"] = f, ["title"] = ShareTitles[i], ["value"] = f == "partner" ? full["partner"]?.S("fullName") : full.S(f), ["enable"] = share["fields"].B(f),
        }).Arr(x => x);
        return v;
    }

    /// <summary>Turning sharing on records when and from which device it was accepted.</summary>
    static Reply UpdateShare(Ctx c)
    {
        if (!Own(c)) return Reply.Error(403, "Not your configuration");
        var share = c.S.Share(c.Me);
        bool enable = c.Body.B("enable");
        if (enable && !share.B("enable")) { share["acceptDateTime"] = J.F(Store.Now); share["acceptUseragent"] = c.Req.Headers.UserAgent.ToString(); }
        if (!enable) { share.Remove("acceptDateTime"); share.Remove("acceptUseragent"); }
        share["enable"] = enable;
        var fields = new JsonObject();
        foreach (var f in Store.ShareFields) fields[f] = c.Body["fields"]?[f] != null ? c.Body["fields"].B(f) : share["fields"].B(f);
        share["fields"] = fields;
        return Reply.Ok(ShareView(c.S, c.Me));
    }
}
