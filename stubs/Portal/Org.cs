// Stands in for the club portal server that cannot be had here: multi-districts, districts,
// regions, zones, their committees and function histories, conventions, clubs and their social
// activities.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Portal;

public static class OrgRoutes
{
    public static IEnumerable<Route> All()
    {
        var list = new List<Route>
        {
            new("GET", "/multidistricts/*", true, c => Org(c, "md", key => Reply.Ok(c.S.OrgView(key, true)))),
            new("GET", "/districts/*", false, c => Org(c, "district", key => Reply.Ok(c.S.OrgView(key, true)))),
            new("GET", "/regions/*", false, c => Org(c, "region", key => Reply.Ok(c.S.OrgView(key, true)))),
            new("GET", "/conventions", true, Conventions),
            new("GET", "/clubs", true, c => Reply.Ok(new JsonObject
            {
                ["success"] = true, ["clubs"] = c.S.Clubs.Arr(x => c.S.ClubView(x, c.Me)), ["multiDistricts"] = c.S.Seed["mdCountries"].C(),
            })),
            new("GET", "/clubs/*", true, c => ByUuid(c, club => Reply.Ok(c.S.ClubView(club, c.Me)))),
            new("GET", "/clubs/*/members", true, c => Open(c, club => Reply.List("members", c.S.ClubMembers(club).OrderBy(m => m.S("lastName"))
                .Arr(m => c.S.MemberFull(m, c.Me))))),
            new("GET", "/clubs/*/committee", true, c => Open(c, club => Committee(c, club.S("key")))),
            new("GET", "/clubs/*/committee/*", true, c => Open(c, club => FunctionHistory(c, club.S("key")))),
            new("GET", "/clubs/*/events", true, c => ById(c, club => Reply.List("events", c.S.VisibleEvents(c.Me).Where(e => c.S.EventAt(e) == club.S("key")).Arr(e => c.S.EventView(e, c.Me))))),
            new("GET", "/clubs/*/activities", true, c => ById(c, club => Activities(c, club))),
            new("PUT", "/clubs/*/activities", true, c => ById(c, club => SaveActivity(c, club, null))),
            new("POST", "/clubs/*/activities/*", true, c => ById(c, club => FindActivity(c, club) is JsonObject a ? SaveActivity(c, club, a) : Reply.Success(false))),
            new("DELETE", "/clubs/*/activities/*", true, c => ById(c, club =>
                Reply.Success(FindActivity(c, club) is JsonObject a && CanEdit(c, club) && a.S("status") == "PLANNED" && c.S.Activities.Remove(a)))),
            new("POST", "/clubs/*/background", true, c => ById(c, club =>
            {
                if (c.Me.I("club") != club.I("id") || c.Raw.Length == 0) return Reply.Success(false);
                club["backgroundImage"] = c.S.StoreImage("c" + club.I("id"), c.Raw, c.Req.ContentType ?? "image/jpeg", c.Base);
                return Reply.Ok(new JsonObject { ["success"] = true, ["backgroundImage"] = club.S("backgroundImage") });
            })),
        };
        foreach (var (path, type) in new[] { ("multidistricts", "md"), ("districts", "district"), ("regions", "region"), ("zones", "zone") })
        {
            list.Add(new("GET", $"/{path}/*/committee", true, c => Org(c, type, key => Committee(c, key))));
            list.Add(new("GET", $"/{path}/*/committee/*", true, c => Org(c, type, key => FunctionHistory(c, key))));
        }
        return list;
    }

    static Reply Org(Ctx c, string type, Func<string, Reply> f) => c.S.Entity(type + ":" + c.P[0]) != null ? f(type + ":" + c.P[0]) : Reply.Error(404, "Unknown " + type);
    static Reply ByUuid(Ctx c, Func<JsonObject, Reply> f) => c.S.ClubByUuid(c.P[0]) is JsonObject club ? f(club) : Reply.Error(404, "Unknown club");
    static Reply ById(Ctx c, Func<JsonObject, Reply> f) => int.TryParse(c.P[0], out var id) && c.S.Club(id) is JsonObject club ? f(club) : Reply.Error(404, "Unknown club");
    /// <summary>Members and committee of a club of another multi-district are shown only to members who share their data.</summary>
    static Reply Open(Ctx c, Func<JsonObject, Reply> f) => ByUuid(c, club => c.S.ClubRestricted(club, c.Me) ? Reply.Success(false) : f(club));

    static Reply Committee(Ctx c, string key)
    {
        var s = c.S;
        var groups = s.Offices.Where(o => o.S("at") == key && Store.Current(o)).OrderBy(o => s.Functions.IndexOf(s.Function(o.I("f")))).GroupBy(o => s.Function(o.I("f")).S("group"));
        return Reply.List("groups", groups.Arr(g => new JsonObject
        {
            ["name"] = g.Key,
            ["members"] = g.Arr(o =>
            {
                var v = s.MemberFull(s.MemberById(o.I("m")), c.Me);
                v["function"] = s.Function(o.I("f")).S("name");
                v["functionId"] = o.I("f");
                return v;
            }),
        }));
    }

    /// <summary>The holders of one function, newest first, each with the service years, e.g. "President 2024/25".</summary>
    static Reply FunctionHistory(Ctx c, string key)
    {
        var s = c.S;
        var f = s.Function(int.TryParse(c.P[1], out var id) ? id : 0);
        if (f == null) return Reply.Success(false);
        var holders = s.Offices.Where(o => o.S("at") == key && o.I("f") == id).OrderByDescending(o => o.D("startDate")).Arr(o =>
        {
            var v = s.MemberFull(s.MemberById(o.I("m")), c.Me);
            int from = o.D("startDate").Value.Year, to = Math.Max((o.D("endDate") ?? Store.Now).Year, from + 1);
            v["function"] = $"{f.S("name")} {from}/{to % 100:D2}";
            return v;
        });
        return Reply.Ok(new JsonObject { ["success"] = true, ["function"] = f.S("name"), ["members"] = holders });
    }

    static Reply Conventions(Ctx c)
    {
        var s = c.S;
        return Reply.List("conventions", s.Conventions.Where(x => "md:" + x.I("md") == s.MdOf(c.Me)).OrderByDescending(x => x.I("year")).Arr(x =>
        {
            var v = new JsonObject().Copy(x, "year", "location", "startDate", "endDate", "uri");
            if (s.MemberById(x.I("chair")) is JsonObject chair)
            {
                v["councilChairperson"] = s.MemberSummary(chair, c.Me);
                v["councilChairpersonClub"] = s.ClubRef(s.Club(chair.I("club")));
            }
            return v;
        }));
    }

    // ---- Social activities ----
    static readonly string[] Figures = { "amountCollected", "amountDonated", "personsServed", "volunteers", "hoursWorked" }, Texts = { "title", "description", "beneficiary", "location", "link" };
    static bool CanEdit(Ctx c, JsonObject club) => c.Me.I("club") == club.I("id") && c.S.IsEditorAt(c.Me, club.S("key"));
    static JsonObject FindActivity(Ctx c, JsonObject club) => c.S.Activities.FirstOrDefault(a => a.S("id") == c.P[1] && a.I("club") == club.I("id"));
    static IEnumerable<JsonObject> Categories(Store s) => s.Seed.Objs("activityCategories").SelectMany(g => g.Objs("items"));
    static int Year(JsonObject a) => Store.LionsYear(a.D("startDate").Value);
    static string Period(int year) => year + "-" + (year + 1);

    /// <summary>The club's activities; totals of the current and the last service year; per year of the last five, the weight (per mille) of each category in each figure.</summary>
    static Reply Activities(Ctx c, JsonObject club)
    {
        var acts = c.S.Activities.Where(a => a.I("club") == club.I("id")).OrderByDescending(a => a.D("startDate")).ToList();
        bool canEdit = CanEdit(c, club);
        var list = acts.Arr(a =>
        {
            var v = new JsonObject().Copy(a, "id").Copy(a, Texts);
            v["year"] = Year(a);
            v.Copy(a, "president", "startDate", "endDate");
            foreach (var k in Figures) v[k] = a.I(k);
            v["category"] = Categories(c.S).FirstOrDefault(x => x.I("id") == a.I("category")).C();
            v["status"] = a.S("status");
            v["canEdit"] = canEdit;
            return v;
        });
        int now = Store.LionsYear(DateTime.Today);
        var done = acts.Where(a => a.S("status") != "PLANNED").ToList();
        var totals = new JsonObject();
        foreach (int y in new[] { now, now - 1 })
        {
            var t = new JsonObject { ["activities"] = done.Count(a => Year(a) == y) };
            foreach (var k in Figures) t[k] = done.Where(a => Year(a) == y).Sum(a => a.I(k));
            totals[Period(y)] = t;
        }
        var distribution = new JsonObject();
        foreach (var year in done.Where(a => Year(a) > now - 5).GroupBy(Year))
            distribution[Period(year.Key)] = year.GroupBy(a => a.I("category")).Arr(g =>
            {
                JsonObject Weight(int years) => Figures.Aggregate(new JsonObject(), (w, k) => { int all = year.Sum(a => a.I(k)); w[k] = all == 0 ? 0 : g.Sum(a => a.I(k)) * 1000 / all / years; return w; });
                var v = new JsonObject { ["categoryId"] = g.Key, ["activities"] = g.Count() };
                if (year.Key > now - 3) v["weight3Y"] = Weight(3);
                v["weight5Y"] = Weight(5);
                return v;
            });
        return Reply.Ok(new JsonObject
        {
            ["success"] = true, ["amountCurrency"] = club.S("currency"), ["canEdit"] = canEdit, ["categories"] = c.S.Seed["activityCategories"].C(),
            ["statistics"] = new JsonObject { ["distribution"] = distribution, ["totals"] = totals }, ["activities"] = list,
        });
    }

    /// <summary>Creates (existing null) or changes an activity; status 1 publishes it. The president is the club's president at its start.</summary>
    static Reply SaveActivity(Ctx c, JsonObject club, JsonObject existing)
    {
        var s = c.S;
        var b = c.Body;
        DateTime? P(string k) => DateTime.TryParseExact(b.S(k), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
        DateTime? start = P("startDate"), end = P("endDate");
        if (!CanEdit(c, club) || string.IsNullOrWhiteSpace(b.S("title")) || start == null || end < start || !Categories(s).Any(x => x.I("id") == b.I("category")) || Figures.Any(k => b.I(k) < 0))
            return Reply.Success(false);
        var a = existing ?? new JsonObject { ["id"] = s.NewId(), ["club"] = club.I("id") };
        foreach (var k in Texts) a[k] = b.S(k)?.Trim();
        a["startDate"] = J.Day(start.Value);
        a["endDate"] = end == null ? null : J.Day(end.Value);
        foreach (var k in Figures) a[k] = b.I(k);
        a["category"] = b.I("category");
        a["status"] = b.I("status") == 1 ? "DONE" : "PLANNED";
        var president = s.Offices.FirstOrDefault(o => o.S("at") == club.S("key") && s.Function(o.I("f")).S("code") == "P" && o.D("startDate") <= start && !(o.D("endDate") < start));
        a["president"] = s.MemberById(president?.I("m") ?? c.Id).S("fullName");
        if (existing == null) s.Activities.Add(a);
        return Reply.Success(true);
    }
}
