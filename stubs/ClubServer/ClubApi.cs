// Stand-in for the club's web service (not reachable here): the api/{MethodName} form-POST handlers, computed from the in-memory data.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ClubServer;

public sealed class ClubApi(ClubData data, string imageDir)
{
    const string InvalidToken = "Invalid token.";
    static readonly JsonSerializerOptions Out = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    // one call: method name, form parameters, the response (for extra headers)
    public IResult Handle(string method, Func<string, string> p, HttpResponse response)
    {
        switch (method.ToLowerInvariant())
        {
            case "getclubinfo": return GetClubInfo(p("username"), p("password"));
            case "onesignalsubscriptionlogger":
                data.Subscriptions.Add(new() { ["skpNumber"] = p("skpNumber"), ["subscriptionId"] = p("subscriptionId"), ["action"] = p("action"), ["device"] = p("device"), ["time"] = DateTime.Now.ToString("o") });
                return Text("Logged.");
            case "checkusernameandskp": return Text(CheckUsernameAndSkp(p("username"), p("skpOrPmb")));
            case "createonlineaccount": return Text(CreateOnlineAccount(p("username"), p("password"), p("email"), p("skpNumber")));
        }
        var m = data.ByUsername(p("username"));
        bool ok = m != null && m.Password != null && p("token") == data.TokenFor(m);
        if (method.Equals("GetImageInfoCombined", StringComparison.OrdinalIgnoreCase))
            return ok ? Json(ImageLists(m, p("archive").Equals("true", StringComparison.OrdinalIgnoreCase))) : Text(InvalidToken);
        if (!Known.Contains(method)) return Results.Text("Unknown method.", statusCode: 404);
        if (!ok) return Results.Text(InvalidToken, statusCode: 401);
        switch (method.ToLowerInvariant())
        {
            case "getservertime": return Text(Now());
            case "createmailinginstruction": return Text(CreateMailingInstruction(m, p));
            case "sendcontactusemail":
                m.Messages.Add(Collect(p, "contact", "skpNumber", "mmsNumber", "email", "recipient", "message"));
                return Text("Thank you!  Your message has been sent.");
            case "changeaccountinfo":
                m.Messages.Add(Collect(p, "accountChange", "skpNumber", "street1", "street2", "city", "state", "zip", "phone", "secondaryName", "oldEmail", "newEmail", "secondaryEmail", "secondaryPhone", "comment"));
                return Text("<h3>Thank you!  Your message has been sent.</h3>");
            case "changeemailorpassword": return Text(ChangeEmailOrPassword(m, p("changeType"), p("oldValue"), p("newValue"), p("newEmail"), response));
            case "getlastmailinginfo": return Json(LastMailing(m));
            case "getmailpostagehistory": return History(m, p("historyType"));
            case "getanimage": return GetAnImage(m, p("imageId"), p("imageType"));
            case "scanwriteaction": return ScanWriteAction(m, p("action"), p("imageId"));
        }
        return Results.Text("Unknown method.", statusCode: 404);
    }

    static readonly HashSet<string> Known = new(StringComparer.OrdinalIgnoreCase) { "GetServerTime", "CreateMailingInstruction", "SendContactUsEmail",
        "ChangeAccountInfo", "ChangeEmailOrPassword", "GetLastMailingInfo", "GetMailPostageHistory", "GetAnImage", "ScanWriteAction" };

    static IResult Text(string s) => Results.Text(s, "text/plain");
    static IResult Json(JsonNode n) => Results.Text(n.ToJsonString(Out), "application/json");
    static string Now() => DateTime.Now.ToString("h:mm:ss tt", ClubData.US);
    static string B(bool b) => b ? "True" : "False";
    static bool IsNone(string s) => string.IsNullOrWhiteSpace(s) || s.Equals("None", StringComparison.OrdinalIgnoreCase);
    static JsonNode ArrayOrNone(IEnumerable<JsonNode> items) { var a = new JsonArray(items.ToArray()); return a.Count == 0 ? "NONE" : a; }

    static Dictionary<string, string> Collect(Func<string, string> p, string kind, params string[] names)
    {
        var d = names.ToDictionary(n => n, p);
        d["kind"] = kind; d["time"] = DateTime.Now.ToString("o");
        return d;
    }

    IResult GetClubInfo(string username, string password)
    {
        var m = data.ByUsername(username);
        if (m == null || m.Password == null || m.Password != password) return Results.Text("Invalid username or password.", statusCode: 401);
        var mms = m.Mms;
        var club = new JsonObject
        {
            ["SKPNUMBER"] = m.Skp, ["FIRST"] = m.First, ["LAST"] = m.Last, ["EMAIL"] = m.Email, ["PHONENUMBER"] = m.Phone,
            ["STREET1"] = m.Street1, ["STREET2"] = m.Street2, ["CITY"] = m.City, ["STATE"] = m.State, ["ZIP"] = m.Zip,
            ["XSCAPER"] = B(m.Xscaper), ["DEXP"] = m.DexpText, ["MILITARYVETERAN"] = B(m.Veteran),
            ["DIRLIST"] = m.DirList, ["EMAILDIR"] = m.EmailDir, ["SERVERTIME"] = Now(),
        };
        var info = new JsonObject
        {
            ["MMSNUMBER"] = mms?.Number ?? "NONE", ["FIRST"] = m.First, ["LAST"] = m.Last,
            ["EXPIRES"] = mms == null ? "NONE" : ClubData.Day(mms.ExpiresInDays), ["TYPE"] = mms?.Type ?? "NONE",
            ["JOINED"] = mms == null ? "NONE" : ClubData.Day(-mms.JoinedDaysAgo),
        };
        foreach (var kv in LastMailing(m)) info[kv.Key] = kv.Value?.DeepClone();
        info["MAILINSTRUCTPROHIBITDATES"] = new JsonArray(data.ClosedDays().Select(d => (JsonNode)d).ToArray());
        info["PREVIOUSADDRESSES"] = ArrayOrNone((mms?.Previous ?? new()).Select(a => (JsonNode)new JsonObject { ["ADDRESS1"] = a[0], ["ADDRESS2"] = a[1], ["ADDRESS3"] = a[2] }));
        info["MAILTO"] = mms?.MailTo == null ? "NONE" : InstructionJson(mms.MailTo);
        info["FUTUREMAILING"] = ArrayOrNone((mms?.Future ?? new()).Select(InstructionJson));
        info["ISINSCANSERVICE"] = B(mms?.Scan == true);
        info["MAILSCANEXPDATE"] = mms?.ScanExpiresInDays is int se ? ClubData.Day(se) : "NONE";
        foreach (var kv in ImageLists(m, false)) info[kv.Key] = kv.Value?.DeepClone();
        var tags = $"skp~{m.Skp}|mms~{mms?.Number ?? "NONE"}|xscaper~{B(m.Xscaper)}";
        return Json(new JsonObject { ["TOKEN"] = data.TokenFor(m), ["ONESIGNALTAGS"] = tags, ["CLUBINFO"] = club, ["MMSINFO"] = info });
    }

    static JsonNode InstructionJson(Instruction i) => new JsonObject
    {
        ["ADDRESS1"] = i.To[0], ["ADDRESS2"] = i.To[1], ["ADDRESS3"] = i.To[2],
        ["STARTDATE"] = i.StartText ?? (i.StartInDays is int s ? ClubData.Day(s) : ""),
        ["ENDDATE"] = i.EndText ?? (i.EndInDays is int e ? ClubData.Day(e) : ""),
        ["MAILFREQUENCY"] = i.Freq,
    };

    JsonObject LastMailing(Member m)
    {
        var last = m.Mms?.Mail.OrderBy(x => x.DaysAgo).FirstOrDefault();
        var balance = ClubData.Money(m.Mms?.Balance ?? 0);
        if (last == null)
            return new JsonObject { ["LASTMAILSENT"] = "NONE", ["POSTAGEAMOUNT"] = "0.00", ["TRACKINGNUMBER"] = "NONE", ["CARRIERNAME"] = "NONE", ["SHIPTYPE"] = "NONE",
                ["SHIPPINGNAME"] = "NONE", ["MAILADDRESS1"] = "NONE", ["MAILADDRESS2"] = "NONE", ["MAILADDRESS3"] = "NONE", ["PBAL"] = balance };
        return new JsonObject
        {
            ["LASTMAILSENT"] = ClubData.Day(-last.DaysAgo), ["POSTAGEAMOUNT"] = ClubData.Money(last.Postage), ["TRACKINGNUMBER"] = last.Track,
            ["CARRIERNAME"] = last.Carrier, ["SHIPTYPE"] = last.Ship, ["SHIPPINGNAME"] = m.FullName,
            ["MAILADDRESS1"] = last.To[0], ["MAILADDRESS2"] = last.To[1], ["MAILADDRESS3"] = last.To[2], ["PBAL"] = balance,
        };
    }

    IResult History(Member m, string type)
    {
        var mms = m.Mms;
        IEnumerable<(int ago, JsonNode item)> items;
        if (type.Equals("Mail", StringComparison.OrdinalIgnoreCase))
            items = (mms?.Mail ?? new()).Select(x => (x.DaysAgo, (JsonNode)new JsonObject
            {
                ["SENTDATE"] = ClubData.Day(-x.DaysAgo), ["SHIPPINGNAME"] = m.FullName, ["MAILADDRESS1"] = x.To[0], ["MAILADDRESS2"] = x.To[1],
                ["MAILADDRESS3"] = x.To[2], ["SHIPTYPE"] = x.Ship, ["CARRIERNAME"] = x.Carrier, ["TRACKINGNUMBER"] = x.Track, ["POSTAGEAMOUNT"] = ClubData.Money(x.Postage),
            }));
        else if (type.Equals("Postage", StringComparison.OrdinalIgnoreCase))
            items = (mms?.Deposits ?? new()).Select(d => (d.DaysAgo, Postage(d.DaysAgo, d.Amount, d.Desc)))
                .Concat((mms?.Mail ?? new()).Where(x => x.Postage != 0).Select(x => (x.DaysAgo, Postage(x.DaysAgo, -x.Postage, $"Postage - {x.Ship} ({x.Carrier} tracking {x.Track})"))));
        else
            return Results.Text("Unknown history type.", statusCode: 400);
        // the previous 12 months: the app shows its first choice, "Previous 12 Months", as given
        items = items.Where(i => DateTime.Today.AddDays(-i.ago) >= DateTime.Today.AddMonths(-12));
        return Json(new JsonObject { ["HISTORY"] = ArrayOrNone(items.OrderBy(i => i.ago).Select(i => i.item)) });
    }

    static JsonNode Postage(int ago, decimal amount, string desc) => new JsonObject
    {
        ["DATE"] = ClubData.Day(-ago), ["POSTAGEAMOUNT"] = (amount < 0 ? "-$" : "$") + ClubData.Money(Math.Abs(amount)), ["DESCRIPTION"] = desc,
    };

    static JsonObject ImageLists(Member m, bool archive)
    {
        var scans = m.Mms?.Scans ?? new();
        JsonNode List(string kind) => ArrayOrNone(scans.Where(s => s.Archived == archive && s.Kind == kind)
            .OrderBy(s => archive ? s.CompletedDaysAgo ?? 0 : s.ScannedDaysAgo).ThenBy(s => s.ScannedDaysAgo).Select(s => (JsonNode)(archive
            ? new JsonObject { ["IMAGEID"] = s.Id, ["ACTION"] = s.Action, ["COMPLETIONDATE"] = ClubData.Day(-(s.CompletedDaysAgo ?? 0)) }
            : new JsonObject { ["IMAGEID"] = s.Id, ["ACTION"] = s.Action, ["SCANDATE"] = ClubData.Day(-s.ScannedDaysAgo) })));
        return archive
            ? new JsonObject { ["ARCHIVEENVELOPEIMAGES"] = List("Envelope"), ["ARCHIVECONTENTIMAGES"] = List("Contents") }
            : new JsonObject { ["ENVELOPEIMAGES"] = List("Envelope"), ["CONTENTIMAGES"] = List("Contents") };
    }

    string CheckUsernameAndSkp(string username, string skpOrPmb)
    {
        var parts = (skpOrPmb ?? "").Split(':', 2);
        if (parts.Length != 2 || parts[1].Trim() == "" || !(parts[0] is "SKP" or "PMB")) return "Please enter your SKP number or your PMB (mailbox) number.";
        if (string.IsNullOrWhiteSpace(username)) return "Please enter a username.";
        var n = parts[1].Trim();
        var m = BySkpOrPmb(skpOrPmb);
        if (m == null) return parts[0] == "SKP" ? $"No member was found with SKP number {n}." : $"No Mail Service member was found with PMB number {n}.";
        if (m.Username != null) return "An online account already exists for this member. Please log in, or contact Member Services if you forgot your password.";
        if (data.ByUsername(username) != null) return $"The username {username} is already taken. Please choose another one.";
        return "Email:" + m.Email;
    }

    // the member that "SKP:n" or "PMB:n" names (the app sends the number it checked), or null
    Member BySkpOrPmb(string skpOrPmb)
    {
        var parts = (skpOrPmb ?? "").Split(':', 2);
        var n = parts.Length == 2 ? parts[1].Trim() : "";
        if (n == "") return null;
        return parts[0] switch
        {
            "SKP" => data.Members.FirstOrDefault(x => x.Skp == n),
            "PMB" => data.Members.FirstOrDefault(x => x.Mms?.Number == n),
            _ => null,
        };
    }

    string CreateOnlineAccount(string username, string password, string email, string skpOrPmb)
    {
        var m = BySkpOrPmb(skpOrPmb);
        if (m == null) return "No member was found with that SKP or PMB number.";
        if (m.Username != null) return "An online account already exists for this member.";
        if (string.IsNullOrWhiteSpace(username) || string.IsNullOrEmpty(password)) return "Please enter a username and a password.";
        if (data.ByUsername(username) != null) return $"The username {username} is already taken. Please choose another one.";
        m.Username = username.Trim(); m.Password = password;
        return $"Your online account has been created. An email has been sent to {m.Email} with a link to validate your online account.";
    }

    static string CreateMailingInstruction(Member m, Func<string, string> p)
    {
        if (m.Mms == null) return "You are not enrolled in the Mail Service.";
        var extra = new[] { "memberName", "phone", "email", "message" }.ToDictionary(n => n, p);
        var what = p("iWouldLikeTo");
        if (what == "Hold Mail")
        {
            m.Mms.Future.Add(new Instruction { To = new() { "HOLD MAIL", "", "" }, StartText = IsNone(p("startDate")) ? ClubData.Day(0) : p("startDate"), EndText = "",
                Freq = "Hold Mail", Service = "None", Interval = "None", Extra = extra });
            return "Your mail will be held until you send new mailing instructions.";
        }
        if (what != "Create Mailing Instruction") return "Please choose Hold Mail or Create Mailing Instruction.";
        if (IsNone(p("streetOne")) || IsNone(p("cityStateZip")) || IsNone(p("startDate"))) return "The mailing address or the start date is missing.";
        var to = IsNone(p("streetTwo")) ? new List<string> { p("streetOne"), p("cityStateZip"), "" } : new List<string> { p("streetOne"), p("streetTwo"), p("cityStateZip") };
        m.Mms.Future.Add(new Instruction { To = to, StartText = p("startDate"), EndText = p("mailingFrequency") == "Recurring Until End Date" ? p("endDate") : "",
            Freq = p("mailingFrequency"), Service = p("deliveryService"), Interval = p("interval"), Extra = extra });
        return $"Your mailing instruction has been received and will be processed on {p("startDate")}.";
    }

    string ChangeEmailOrPassword(Member m, string type, string oldValue, string newValue, string newEmail, HttpResponse response)
    {
        if (type.Equals("Password", StringComparison.OrdinalIgnoreCase))
        {
            if (oldValue != m.Password) return "The old password you entered is incorrect.";
            if (string.IsNullOrEmpty(newValue)) return "The new password cannot be empty.";
            m.Password = newValue;
            response.Headers["X-SKPToken"] = data.TokenFor(m);
            return "The password has been successfully changed.";
        }
        return "Unknown change type.";
    }

    IResult GetAnImage(Member m, string imageId, string imageType)
    {
        var s = m.Mms?.Scans.FirstOrDefault(x => x.Id.Equals(imageId, StringComparison.OrdinalIgnoreCase));
        if (s == null || !s.Kind.Equals(imageType, StringComparison.OrdinalIgnoreCase)) return Results.Text("Image not found.", statusCode: 404);
        var png = s.Kind == "Envelope";
        var path = Path.Combine(imageDir, s.Id + (png ? ".png" : ".pdf"));
        return File.Exists(path) ? Results.Bytes(File.ReadAllBytes(path), png ? "image/png" : "application/pdf") : Results.Text("Image not found.", statusCode: 404);
    }

    static IResult ScanWriteAction(Member m, string action, string imageId)
    {
        var s = m.Mms?.Scans.FirstOrDefault(x => x.Id.Equals(imageId, StringComparison.OrdinalIgnoreCase));
        if (s == null) return Results.Text("Image not found.", statusCode: 404);
        if (s.Status == "COMPLETE" || s.Archived)
            return Text("The Current Status for this item has already been marked complete, updated, or destroyed, it cannot be changed.");
        switch (action)
        {
            case "Cancel":
                s.Action = "NONE";
                return Text("The action on this item has been cancelled.");
            case "Destroy" or "Scan" or "Mail":
                s.Action = action.ToUpperInvariant(); s.Status = "COMPLETE"; s.Archived = true; s.CompletedDaysAgo = 0;
                return Text("The action has been taken on this item and can no longer be cancelled.");
        }
        return Results.Text("Unknown action.", statusCode: 400);
    }
}
