// Stands in for the club portal server that cannot be had here: calendar events, registrations,
// questions and answers, invitations, tickets and their check-in.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Portal;

public partial class Store
{
    public JsonObject Event(int id) => Events.FirstOrDefault(e => e.I("id") == id);
    public JsonObject Calendar(int id) => Calendars.FirstOrDefault(c => c.I("id") == id);
    public string EventAt(JsonObject e) => Calendar(e.I("cal"))?.S("at");
    public IEnumerable<JsonObject> RegsOf(JsonObject e) => Regs.Where(r => r.I("event") == e.I("id"));
    public JsonObject RegOf(JsonObject e, int member) => RegsOf(e).FirstOrDefault(r => r.I("m") == member);
    public bool IsReviewer(JsonObject me, JsonObject e) => me != null && (IsEditorAt(me, EventAt(e)) || e.I("createdBy") == me.I("id"));
    /// <summary>The event's calendar is the member's club, zone, region, district or multi-district, or the member's club is a guest, or the member is registered.</summary>
    public bool Sees(JsonObject me, JsonObject e) => IsReviewer(me, e) || !e.B("hidden") && (InEntity(me, EventAt(e)) || e.Ids("guests").Contains(me.I("club")) || RegOf(e, me.I("id")) != null);
    public IEnumerable<JsonObject> VisibleEvents(JsonObject me) => Events.Where(e => Sees(me, e)).OrderBy(e => e.D("startDate"));
    public IEnumerable<JsonObject> EditorCalendars(JsonObject me) => Calendars.Where(c => IsEditorAt(me, c.S("at")));
    public static bool HasReg(JsonObject e) => e["reg"] is JsonObject r && r.S("url") == null;
    public static bool HasTicket(JsonObject e) => HasReg(e) && e["reg"].B("ticket");
    public static bool RegOpen(JsonObject e) => HasReg(e) && Now <= (e["reg"].D("dueDate") ?? e.D("startDate"));
    public string Barcode(JsonObject reg) => reg.S("barcode") ?? "LB-" + Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes($"ticket:{reg.S("id")}:{reg.S("event")}:{reg.S("m")}")));

    public JsonObject NewReg(JsonObject e, int member, string att, JsonObject by, bool guest = false)
    {
        var r = new JsonObject { ["id"] = NewId(), ["event"] = e.I("id"), ["m"] = member, ["att"] = att, ["guest"] = guest };
        if (by != null) r["by"] = by.I("id");
        Regs.Add(r);
        return r;
    }

    /// <summary>An attendee has not answered while a radio question has no answer or a checkbox no state.</summary>
    static bool Unanswered(JsonObject e, JsonObject reg) => reg?.S("att") == "YES" && e.Objs("questions").Any(q =>
        q.S("type") == "RADIO" && reg["answers"]?[q.S("id")] == null || q.S("type") == "CHECKBOX" && (reg["answers"]?[q.S("id")] is not JsonArray a || a.Any(x => x == null)));

    public static JsonObject QuestionView(JsonObject q) => new JsonObject().Copy(q, "id", "type", "text", "choices", "price", "timeSpan");

    /// <summary>A question with the answer of a registration; "type" and "choices" come before "data".</summary>
    static JsonObject QuestionAnswerView(JsonObject q, JsonObject reg)
    {
        var a = reg?["answers"]?[q.S("id")];
        var v = QuestionView(q);
        v.Set(a is JsonArray ? "data" : "answer", a.C());
        return v;
    }

    public JsonObject EventView(JsonObject e, JsonObject me, bool full = false)
    {
        var reg = RegOf(e, me.I("id"));
        var cal = Calendar(e.I("cal"));
        bool open = RegOpen(e), reviewer = IsReviewer(me, e), guests = HasReg(e) && e["reg"].B("guests");
        var v = new JsonObject().Copy(e, "id", "metaId");
        v["metaId"] ??= 0;
        v["type"] = e.S("type") ?? "EVENT";
        v["organizer"] = cal.S("name");
        v.Copy(e, "title", "startDate", "endDate", "description", "attachment", "banner");
        v["allDay"] = e.B("allDay");
        v["links"] = e.A("links").C();
        var loc = (JsonObject)(e["location"] ?? cal.Objs("locations").FirstOrDefault(l => l.I("id") == e.I("loc")) ?? new JsonObject()).C();
        loc.Remove("id");
        v["location"] = loc;
        v["attending"] = reg?.S("att") is "YES" or "NO" ? reg.S("att") : HasReg(e) ? "UNKNOWN" : "NONE";
        v["attendingComment"] = reg?.S("comment");
        v["hasRegistration"] = HasReg(e);
        v["registrationEnabled"] = open;
        v.Set("registrationDueDate", e["reg"]?.S("dueDate"));
        v["registrationUrl"] = e["reg"]?.S("url");
        // An external registration is open (its link is offered) until its due date or the start.
        if (v.S("registrationUrl") != null) v["registrationEnabled"] = Now <= (e["reg"].D("dueDate") ?? e.D("startDate"));
        if (reg?.S("att") == "YES" && HasTicket(e)) v["reviewBarcode"] = Barcode(reg);
        v["hasTicket"] = HasTicket(e);
        v["isReviewer"] = reviewer;
        v["canReview"] = reviewer && HasTicket(e);
        v["canInviteMember"] = open && reviewer;
        v["canInviteGuest"] = open && guests;
        v["canInvitePartner"] = open && guests && me["partner"] != null && !RegsOf(e).Any(r => r.I("partnerOf") == me.I("id"));
        v["hasQuestions"] = e.Objs("questions").Any();
        v["hasUnansweredQuestions"] = Unanswered(e, reg);
        v["guests"] = e.Ids("guests").Arr(id => ClubRef(Club(id)));
        if (full)
        {
            v["questions"] = e.Objs("questions").Arr(q => QuestionAnswerView(q, reg));
            v["guestPersons"] = RegsOf(e).Where(r => r.I("by") == me.I("id")).Arr(r => Participant(r, me));
        }
        return v;
    }

    public JsonObject Participant(JsonObject reg, JsonObject me)
    {
        var v = MemberFull(MemberById(reg.I("m")), me);
        v["registration"] = reg.I("id");
        if (reg.Has("by")) v["invitedBy"] = MemberById(reg.I("by"))?.S("fullName");
        return v;
    }

    /// <summary>Sets one answer after checking it; false leaves the registration unchanged.</summary>
    public static bool SetAnswer(JsonObject e, JsonObject reg, int questionId, string option, JsonNode value)
    {
        var q = e.Objs("questions").FirstOrDefault(x => x.I("id") == questionId);
        var choices = q.A("choices").Select(c => c.ToString()).ToList();
        var answers = reg["answers"] as JsonObject ?? new JsonObject();
        string key = q.S("id"), text = value?.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : value?.ToJsonString();
        switch (q?.S("type"))
        {
            case "CHECKBOX" when choices.Contains(option):
                var data = answers[key] as JsonArray ?? new JsonArray(new JsonNode[choices.Count]);
                data[choices.IndexOf(option)] = text == "true";
                answers[key] = data;
                break;
            case "TEXT" or "TEXTAREA":
            case "NUMERIC" when string.IsNullOrEmpty(text) || int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out _):
            case "RADIO" when string.IsNullOrEmpty(text) || choices.Contains(text):
                answers[key] = string.IsNullOrEmpty(text) ? null : text;
                break;
            default:
                return false;
        }
        reg["answers"] = answers;
        return true;
    }

    /// <summary>Per choice of a radio or checkbox question: how many attendees chose it, did not, or have not answered.</summary>
    public JsonArray Statistics(JsonObject e)
    {
        var list = new JsonArray();
        foreach (var q in e.Objs("questions").Where(q => q.S("type") is "CHECKBOX" or "RADIO"))
        {
            var choices = q.A("choices").Select(c => c.ToString()).ToList();
            for (int i = 0; i < choices.Count; i++)
            {
                var states = RegsOf(e).Where(r => r.S("att") == "YES").Select(r => r["answers"]?[q.S("id")]).Select(a => q.S("type") == "RADIO"
                    ? a == null ? (bool?)null : a.ToString() == choices[i] : a is JsonArray arr && arr.Count > i && arr[i] != null ? (bool)arr[i] : null).ToList();
                list.Add(new JsonObject { ["option"] = choices[i], ["yes"] = states.Count(x => x == true), ["no"] = states.Count(x => x == false), ["unknown"] = states.Count(x => x == null) });
            }
        }
        return list;
    }

    public string ICal(JsonObject me)
    {
        string Esc(string s) => (s ?? "").Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\n", "\\n");
        string T(DateTime d, bool allDay) => allDay ? ";VALUE=DATE:" + d.ToString("yyyyMMdd") : ":" + d.ToString("yyyyMMdd'T'HHmmss");
        var sb = new StringBuilder("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//Portal stand-in//EN\r\n");
        foreach (var e in VisibleEvents(me))
        {
            var v = EventView(e, me);
            DateTime start = e.D("startDate").Value, end = e.D("endDate") ?? start.AddHours(1);
            string status = v.S("attending") switch { "YES" => "CONFIRMED", "NO" => "CANCELLED", _ => "TENTATIVE" };
            sb.Append($"BEGIN:VEVENT\r\nUID:event-{e.I("id")}@portal\r\nDTSTAMP:{DateTime.UtcNow:yyyyMMdd'T'HHmmss'Z'}\r\nDTSTART{T(start, e.B("allDay"))}\r\nDTEND{T(end, e.B("allDay"))}\r\n")
              .Append($"SUMMARY:{Esc(e.S("title"))}\r\nLOCATION:{Esc(v["location"].S("name"))}\r\nDESCRIPTION:{Esc(e.S("description"))}\r\nSTATUS:{status}\r\nEND:VEVENT\r\n");
        }
        return sb.Append("END:VCALENDAR\r\n").ToString();
    }
}

public static class EventRoutes
{
    static readonly Regex Email = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    public static IEnumerable<Route> All() => new Route[]
    {
        new("GET", "/events", true, c => Reply.List("events", c.S.VisibleEvents(c.Me).Arr(e => c.S.EventView(e, c.Me)))),
        new("GET", "/events/create", true, c => Reply.Ok(new JsonObject { ["calendars"] = c.S.EditorCalendars(c.Me).Arr(cal => new JsonObject
            { ["id"] = cal.I("id"), ["name"] = cal.S("name"), ["locations"] = cal.Objs("locations").Arr(l => new JsonObject().Copy(l, "id", "name")) }) })),
        new("POST", "/events/create", true, Create),
        new("POST", "/events/confirm", true, Confirm),
        new("GET", "/events/ical/*", false, c => c.S.Members.FirstOrDefault(m => m.S("identifier") == c.P[0]) is JsonObject m
            ? new Reply(200, c.S.ICal(m), "text/calendar; charset=utf-8") : Reply.Error(404, "Unknown calendar")),
        new("GET", "/events/*", true, c => With(c, e => Reply.Ok(c.S.EventView(e, c.Me, true)))),
        new("POST", "/events/*", true, c => With(c, e => UpdateOwn(c, e))),
        new("GET", "/events/*/members", true, c => With(c, e => Participants(c, e))),
        new("POST", "/events/*/members/invite", true, c => With(c, e => Invite(c, e))),
        new("POST", "/events/*/members/*", true, c => With(c, e =>
        {
            string att = c.Body.S("attending");
            var reg = att is "YES" or "NO" ? Reg(c, e, true, true) : null;
            if (reg != null) reg["att"] = att;
            return Reply.Success(reg != null);
        })),
        new("GET", "/events/*/members/*/answers", true, c => With(c, e => Reg(c, e, false) is JsonObject reg ? Reply.Ok(new JsonObject
        {
            ["success"] = true, ["attending"] = reg.S("att") is "YES" or "NO" ? reg.S("att") : "UNKNOWN", ["attendingComment"] = reg.S("comment"),
            ["questions"] = e.Objs("questions").Arr(Store.QuestionView), ["answers"] = AnswerList(reg),
        }) : Reply.Success(false))),
        new("POST", "/events/*/members/*/answers", true, c => With(c, e =>
        {
            var reg = Reg(c, e, true);
            var b = c.Body;
            if (reg != null && !b.Has("question")) reg["comment"] = b.S("comments");
            return Reply.Success(reg != null && (!b.Has("question") || Store.SetAnswer(e, reg, b.I("question"), b.S("option"), b.Has("option") ? b["value"] : b["answer"])));
        })),
        new("GET", "/events/*/ticket", true, c => With(c, e => Ticket(c, e))),
        new("GET", "/tickets/*", false, TicketPage),
    };

    static Reply With(Ctx c, Func<JsonObject, Reply> f) => int.TryParse(c.P[0], out var id) && c.S.Event(id) is JsonObject e && c.S.Sees(c.Me, e) ? f(e) : Reply.Error(404, "Unknown event");

    /// <summary>A reviewer, the person who invited a guest, or the member may see a registration; the latter two change it only while registration is open.</summary>
    static JsonObject Reg(Ctx c, JsonObject e, bool edit, bool create = false)
    {
        int mid = int.TryParse(c.P[1], out var m) ? m : 0;
        var reg = c.S.RegOf(e, mid);
        bool reviewer = c.S.IsReviewer(c.Me, e);
        if (reg == null && create && reviewer && c.S.Members.Any(x => x.I("id") == mid)) reg = c.S.NewReg(e, mid, "INVITED", null);
        bool mine = reg != null && (reg.I("by") == c.Id || mid == c.Id);
        return reg != null && (reviewer || mine && (!edit || Store.RegOpen(e))) ? reg : null;
    }

    static JsonArray AnswerList(JsonObject reg) => (reg["answers"] as JsonObject ?? new JsonObject()).Where(a => a.Value != null)
        .Arr(a => new JsonObject { ["questionId"] = int.Parse(a.Key), [a.Value is JsonArray ? "data" : "answer"] = a.Value.C() });

    /// <summary>The caller's own answer (attending), comment or one answer to a question.</summary>
    static Reply UpdateOwn(Ctx c, JsonObject e)
    {
        string att = c.Body.S("attending");
        var reg = c.S.RegOf(e, c.Id);
        var work = (JsonObject)reg?.C() ?? new JsonObject();
        if (!Store.RegOpen(e) || att is not (null or "YES" or "NO") || reg == null && att == null) return Reply.Success(false);
        if (c.Body["answer"] is JsonObject a && !Store.SetAnswer(e, work, a.I("question"), a.S("option"), a["value"])) return Reply.Success(false);
        reg ??= c.S.NewReg(e, c.Id, att, null);
        if (att != null) reg["att"] = att;
        if (c.Body.Has("attendingComment")) reg["comment"] = c.Body.S("attendingComment");
        reg["answers"] = work["answers"].C();
        return Reply.Success(true);
    }

    static Reply Participants(Ctx c, JsonObject e)
    {
        var s = c.S;
        var regs = s.RegsOf(e).ToList();
        JsonArray Of(string att) => regs.Where(r => r.S("att") == att).Arr(r => s.Participant(r, c.Me));
        var at = s.EventAt(e);
        var unknown = regs.Where(r => r.S("att") == "INVITED").Select(r => s.Participant(r, c.Me)).Concat(s.Members
            .Where(m => m.B("active") && (s.InEntity(m, at) || e.Ids("guests").Contains(m.I("club"))) && regs.All(r => r.I("m") != m.I("id"))).Select(m => s.MemberFull(m, c.Me)));
        var v = new JsonObject { ["success"] = true, ["members"] = Of("YES"), ["absent"] = Of("NO"), ["unknown"] = unknown.Take(80).Arr(x => x) };
        v["comments"] = regs.Where(r => !string.IsNullOrWhiteSpace(r.S("comment"))).Arr(r => new JsonObject { ["member"] = r.I("m"), ["content"] = r.S("comment") });
        v["questions"] = e.Objs("questions").Arr(Store.QuestionView);
        if (s.IsReviewer(c.Me, e))
            v["answers"] = regs.Where(r => r.S("att") == "YES" && r["answers"] != null).Arr(r => new JsonObject { ["member"] = r.I("m"), ["content"] = AnswerList(r) });
        v["statistics"] = s.Statistics(e);
        return Reply.Ok(v);
    }

    static Reply Invite(Ctx c, JsonObject e)
    {
        var s = c.S;
        var b = c.Body;
        var view = s.EventView(e, c.Me);
        if (b.Has("member"))
        {
            var m = s.Members.FirstOrDefault(x => x.S("uuid") == b.S("member") && x.B("active"));
            bool ok = view.B("canInviteMember") && m != null && !s.Restricted(m, c.Me) && s.RegOf(e, m.I("id")) == null;
            if (ok) s.NewReg(e, m.I("id"), "INVITED", c.Me);
            return Reply.Success(ok);
        }
        if (b.B("partner"))
        {
            if (!view.B("canInvitePartner")) return Reply.Success(false);
            var partner = c.Me["partner"];
            var pm = s.MemberById(partner.I("member", -1));
            var reg = pm != null ? s.RegOf(e, pm.I("id")) ?? s.NewReg(e, pm.I("id"), "YES", c.Me) : s.NewReg(e, NewGuest(s, partner.S("firstName"), partner.S("lastName"), partner.S("email")), "YES", c.Me, true);
            reg["partnerOf"] = c.Id;
            return Reply.Success(true);
        }
        var f = new[] { "guest_first_name", "guest_last_name", "guest_email", "guest_message" }.Select(k => b.S(k)?.Trim()).ToArray();
        if (!view.B("canInviteGuest") || f.Any(string.IsNullOrEmpty) || !Email.IsMatch(f[2])) return Reply.Success(false);
        s.NewReg(e, NewGuest(s, f[0], f[1], f[2]), "YES", c.Me, true)["message"] = f[3];
        Console.WriteLine($"Invitation mailed to {f[2]}: {f[3]}");
        return Reply.Success(true);
    }

    static int NewGuest(Store s, string first, string last, string email)
    {
        int id = s.NewId();
        s.Guests.Add(new JsonObject { ["id"] = id, ["uuid"] = "g-" + id, ["type"] = "GUEST", ["firstName"] = first, ["lastName"] = last, ["fullName"] = first + " " + last, ["email"] = email });
        return id;
    }

    static Reply Create(Ctx c)
    {
        var b = c.Body;
        var cal = c.S.EditorCalendars(c.Me).FirstOrDefault(x => x.I("id") == b.I("calendar"));
        DateTime? P(string k) => DateTime.TryParseExact(b.S(k), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
        DateTime? start = P("start"), end = P("end");
        bool allDay = b.B("wholeDay");
        if (cal == null || string.IsNullOrWhiteSpace(b.S("title")) || start == null || !(end >= start)) return Reply.Success(false);
        if (allDay) (start, end) = (start.Value.Date, end.Value.Date);
        var o = b["options"];
        var e = new JsonObject
        {
            ["id"] = c.S.NewId(), ["cal"] = cal.I("id"), ["type"] = "EVENT", ["title"] = b.S("title").Trim(), ["startDate"] = J.F(start.Value), ["endDate"] = J.F(end.Value),
            ["allDay"] = allDay, ["description"] = b.S("description"), ["hidden"] = o.B("hidden"), ["createdBy"] = c.Id,
            ["reg"] = new JsonObject { ["dueDate"] = J.F(P("registration") ?? start.Value), ["guests"] = o.B("allowGuests") },
        };
        // locationId: a calendar location (> 0), a typed place (0), none (-2 or null).
        int loc = b.I("locationId", -2);
        if (cal.Objs("locations").Any(l => l.I("id") == loc)) e["loc"] = loc;
        else if (loc == 0 && !string.IsNullOrWhiteSpace(b.S("locationName"))) e["location"] = new JsonObject { ["name"] = b.S("locationName").Trim() };
        var questions = new JsonArray();
        if (o.B("accompanied")) questions.Add(new JsonObject { ["id"] = 1, ["type"] = "NUMERIC", ["text"] = "Number of accompanying persons" });
        if (o.B("meal")) questions.Add(new JsonObject { ["id"] = 2, ["type"] = "RADIO", ["text"] = "Meal", ["choices"] = new JsonArray("Meat", "Fish", "Vegetarian") });
        if (o.B("numberPersons")) questions.Add(new JsonObject { ["id"] = 3, ["type"] = "NUMERIC", ["text"] = "Number of persons" });
        e["questions"] = questions;
        c.S.Events.Add(e);
        return Reply.Success(true);
    }

    /// <summary>Checks a ticket in. Errors: 400 unknown ticket, 450 other event, 403 not a reviewer, 423 blocked, 410 not attending, 409 already checked in.</summary>
    static Reply Confirm(Ctx c)
    {
        var s = c.S;
        var reg = s.Regs.FirstOrDefault(r => s.Barcode(r) == c.Body.S("barcode"));
        var e = reg == null ? null : s.Event(reg.I("event"));
        var data = reg == null ? null : new JsonObject { ["member"] = s.MemberSummary(s.MemberById(reg.I("m")), c.Me) };
        Reply Fail(int error, JsonObject info = null)
        {
            var v = new JsonObject { ["success"] = false, ["errorCode"] = error };
            v.Set("data", data);
            v.Set("errorInfo", info);
            return Reply.Ok(v);
        }
        if (e == null || !Store.HasTicket(e)) return Fail(400);
        if (c.Body.Has("event") && c.Body.I("event") != e.I("id")) return Fail(450);
        if (!s.IsReviewer(c.Me, e)) return Fail(403);
        if (reg.B("blocked")) return Fail(423);
        if (reg.S("att") != "YES") return Fail(410);
        if (reg.Has("checkedBy"))
            return Fail(409, new JsonObject { ["reviewer"] = s.MemberById(reg.I("checkedBy"))?.S("fullName"), ["date"] = reg.D("checkedAt")?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) });
        reg["checkedBy"] = c.Id;
        reg["checkedAt"] = J.F(Store.Now);
        data["status"] = reg.B("delegate") ? "DELEGATE" : "VALID";
        return Reply.Ok(new JsonObject { ["success"] = true, ["data"] = data });
    }

    /// <summary>A one-time link to the ticket page of a registration (the caller's own without "registration").</summary>
    static Reply Ticket(Ctx c, JsonObject e)
    {
        int n = int.TryParse(c.Arg("registration"), out var r) ? r : 0;
        var reg = n == 0 ? c.S.RegOf(e, c.Id) : c.S.RegsOf(e).FirstOrDefault(x => x.I("id") == n) ?? c.S.RegOf(e, n);
        if (reg == null || !Store.HasTicket(e) || reg.S("att") != "YES" || !(reg.I("m") == c.Id || reg.I("by") == c.Id || c.S.IsReviewer(c.Me, e)))
            return Reply.Error(404, "No ticket");
        string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        c.S.Tickets[token] = reg.I("id");
        return Reply.Ok(new JsonObject { ["redirect"] = c.Base + "/tickets/" + token });
    }

    static Reply TicketPage(Ctx c)
    {
        var reg = c.S.Tickets.TryGetValue(c.P[0], out var id) ? c.S.Regs.FirstOrDefault(r => r.I("id") == id) : null;
        if (reg == null) return Reply.Error(404, "Unknown ticket");
        var e = c.S.Event(reg.I("event"));
        var lines = new[] { e.S("title"), e.S("startDate").Replace('T', ' '), c.S.MemberById(reg.I("m"))?.S("fullName"), c.S.Barcode(reg) }.Select(System.Net.WebUtility.HtmlEncode);
        return new Reply(200, "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Ticket</title></head><body><p>" + string.Join("</p><p>", lines) + "</p></body></html>", "text/html; charset=utf-8");
    }
}
