// Stand-in for the club's web service (not reachable here): the member data model, loaded from data/members.json.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ClubServer;

public sealed class ClubData
{
    public string Secret { get; set; }
    public List<string> ClosedFixedDates { get; set; } = new();   // "M/d", every year
    public List<int> ClosedDaysAhead { get; set; } = new();        // days from today (moved off weekends)
    public List<Member> Members { get; set; } = new();

    // runtime-only records (never written back)
    public List<Dictionary<string, string>> Subscriptions { get; } = new();

    public static ClubData Load(string path) =>
        JsonSerializer.Deserialize<ClubData>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web));

    public static readonly CultureInfo US = CultureInfo.GetCultureInfo("en-US");
    public static string Day(int offset) => DateTime.Today.AddDays(offset).ToString("M/d/yyyy", US);
    public static string Money(decimal d) => d.ToString("0.00", US);

    public string TokenFor(Member m)
    {
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Secret + m.Username + ":" + m.Password));
        return Convert.ToHexString(hash)[..32].ToLowerInvariant();
    }

    public Member ByUsername(string username) => string.IsNullOrEmpty(username) ? null
        : Members.FirstOrDefault(m => string.Equals(m.Username, username, StringComparison.OrdinalIgnoreCase));

    // the club's closed days: fixed dates and US floating holidays of this and next year, plus a few days ahead
    public List<string> ClosedDays()
    {
        var days = new SortedSet<DateTime>();
        for (int y = DateTime.Today.Year; y <= DateTime.Today.Year + 1; y++)
        {
            foreach (var md in ClosedFixedDates)
                days.Add(DateTime.ParseExact(md + "/" + y, "M/d/yyyy", US));
            days.Add(Nth(y, 5, DayOfWeek.Monday, -1));                         // Memorial Day
            days.Add(Nth(y, 9, DayOfWeek.Monday, 1));                          // Labor Day
            var thanks = Nth(y, 11, DayOfWeek.Thursday, 4);                    // Thanksgiving and the day after
            days.Add(thanks); days.Add(thanks.AddDays(1));
        }
        foreach (var n in ClosedDaysAhead)
        {
            var d = DateTime.Today.AddDays(n);
            while (d.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) d = d.AddDays(1);
            days.Add(d);
        }
        return days.Select(d => d.ToString("M/d/yyyy", US)).ToList();
    }

    // nth weekday of a month; n = -1 for the last one
    static DateTime Nth(int year, int month, DayOfWeek dow, int n)
    {
        if (n < 0)
        {
            var last = new DateTime(year, month, DateTime.DaysInMonth(year, month));
            return last.AddDays(-(((int)last.DayOfWeek - (int)dow + 7) % 7));
        }
        var first = new DateTime(year, month, 1);
        return first.AddDays(((int)dow - (int)first.DayOfWeek + 7) % 7 + 7 * (n - 1));
    }
}

public sealed class Member
{
    public string Skp { get; set; }
    public string First { get; set; }
    public string Last { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    public string Street1 { get; set; }
    public string Street2 { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string Zip { get; set; }
    public bool Xscaper { get; set; }
    public JsonElement Dexp { get; set; }          // "LIFETIME" or days from today
    public bool Veteran { get; set; }
    public string DirList { get; set; }
    public string EmailDir { get; set; }
    public string Username { get; set; }           // null: no online account yet
    public string Password { get; set; }
    public Mms Mms { get; set; }                   // null: not in the mail service
    public List<Dictionary<string, string>> Messages { get; } = new();        // contact-us messages, change requests

    public string FullName => First + " " + Last;
    public string DexpText => Dexp.ValueKind == JsonValueKind.Number ? ClubData.Day(Dexp.GetInt32()) : Dexp.GetString();
}

public sealed class Mms
{
    public string Number { get; set; }
    public string Type { get; set; }
    public int JoinedDaysAgo { get; set; }
    public int ExpiresInDays { get; set; }
    public bool Scan { get; set; }
    public int? ScanExpiresInDays { get; set; }
    public List<List<string>> Previous { get; set; } = new();
    public Instruction MailTo { get; set; }
    public List<Instruction> Future { get; set; } = new();
    public List<Deposit> Deposits { get; set; } = new();
    public List<Mailing> Mail { get; set; } = new();
    public List<ScanItem> Scans { get; set; } = new();

    public decimal Balance => Deposits.Sum(d => d.Amount) - Mail.Sum(m => m.Postage);
}

public sealed class Instruction
{
    public List<string> To { get; set; }
    public int? StartInDays { get; set; }
    public int? EndInDays { get; set; }
    public string StartText { get; set; }         // dates as sent by the app (instructions created at run time)
    public string EndText { get; set; }
    public string Freq { get; set; }
    public string Service { get; set; }
    public string Interval { get; set; }
    public Dictionary<string, string> Extra { get; set; }
}

public sealed class Deposit { public int DaysAgo { get; set; } public decimal Amount { get; set; } public string Desc { get; set; } }

public sealed class Mailing
{
    public int DaysAgo { get; set; }
    public List<string> To { get; set; }
    public string Carrier { get; set; }
    public string Ship { get; set; }
    public string Track { get; set; }
    public decimal Postage { get; set; }
}

public sealed class ScanItem
{
    public string Id { get; set; }
    public string Kind { get; set; }               // Envelope | Contents
    public string Action { get; set; }             // NONE | DESTROY | SCAN | MAIL
    public string Status { get; set; }             // OPEN | COMPLETE
    public bool Archived { get; set; }
    public int ScannedDaysAgo { get; set; }
    public int? CompletedDaysAgo { get; set; }
}
