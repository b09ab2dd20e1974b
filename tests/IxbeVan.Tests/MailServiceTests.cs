/*
 * Checks the Mail Service tab. It covers the overview labels built from the member's mail record,
 * refresh fetching it again, the alerts for each action while offline, and the empty and
 * not-enrolled views. It also covers the history page, whose mail and postage tabs filter by a
 * time-span picker. Expected counts and dates are computed from the same ClubData records the
 * server serves, relative to today.
 */
using ClubServer;
using Microsoft.Maui.Controls;
using MonkeyCache.FileStore;
using System.Text.Json.Nodes;
using Xunit;

namespace IxbeVan.Tests;

public class MailServiceTests : AppTest
{
    /// <summary>
    /// Prefix of the tracking link; the expected URI is this prefix followed by the tracking
    /// number.
    /// </summary>
    const string Usps = "https://tools.usps.com/go/TrackConfirmAction_input?strOrigTrackNum=";

    /// <summary>
    /// Logs in and opens the Mail Service tab, failing early if that page is not the one shown.
    /// </summary>
    void OpenMailService(string user, string password)
    {
        LogIn(user, password);
        Phone.SwitchTab("Mail Service");
        Assert.Contains("== MailServicePage ==", Screen);
    }

    string Text(string name) => Find<Label>(name).Text;

    [Fact]
    public void OverviewShowsTheLastMailingAndRefreshFetchesItAgain()
    {
        OpenMailService("rvtraveler", "Roads2026!");
        var mms = Club.ByUsername("rvtraveler").Mms;
        Assert.Equal("MMS# 4321", Text("MMSNumLabel"));
        // ClubData.Day turns the same day offsets the server uses into date text, so these
        // expectations follow today's date.
        Assert.Equal("Expires: " + ClubData.Day(mms.ExpiresInDays), Text("ExpiresLabel"));
        Assert.Equal("MMS Category: Full Time RVer", Text("CategoryLabel"));
        Assert.Equal("Member Since: " + ClubData.Day(-mms.JoinedDaysAgo), Text("MemberSinceLabel"));
        Assert.Equal($"Last mailing date {ClubData.Day(-6)}:", Text("LastMailingSentLabel"));
        Assert.Equal("$12.45", Text("LastMailingPostageLabel"));
        Assert.Equal("USPS Delivery", Text("CarrierNameLabel"));
        Assert.Equal("Dana Wheeler", Text("MailedToLabel"));
        Assert.Equal("Bend, OR 97701", Text("CityStateLabel"));
        Assert.Equal("$86.50", Text("BalanceAmountLabel"));
        Phone.Tap("LinkLabel");
        Phone.Tap("555-555-0100");
        Assert.Equal(new[] { Usps + "9405511899223197428490", "tel:555-555-0100" }, Phone.Opened);

        // Adds a mailing dated today with postage 20.05. After refresh it is the last mailing, and
        // the balance drops by its postage: 86.50 − 20.05 = 66.45.
        mms.Mail.Add(new Mailing { DaysAgo = 0, To = new() { "Desert Sun RV Resort", "88 Mesa Blvd", "Tucson, AZ 85710" }, Carrier = "ONTRAC", Ship = "OnTrac Ground", Track = "C998877", Postage = 20.05m });
        Phone.PullToRefresh(null);
        Assert.Equal($"Last mailing date {ClubData.Day(0)}:", Text("LastMailingSentLabel"));
        Assert.Equal("$20.05", Text("LastMailingPostageLabel"));
        Assert.Equal("Tracking: C998877", Text("TrackingNumLabel"));
        // This mailing has one tracking number, so the second tracking label is absent.
        Assert.DoesNotContain("TrackingNumLabel2", Screen);
        Assert.Equal("Desert Sun RV Resort", Text("AddressOneLabel"));
        Assert.Equal("$66.45", Text("BalanceAmountLabel"));
        // Refresh also rewrites the cached club info, not just the labels.
        Assert.Equal("C998877", Barrel.Current.Get<JsonObject>("clubinfo_key")["MMSINFO"]["TRACKINGNUMBER"].ToString());
        // The refresh spinner must be off once the fetch is done.
        Assert.False(Find<RefreshView>("MyMailServiceRefreshView").IsRefreshing);
    }

    [Fact]
    public void OverviewWithoutInternetGivesItsAlerts()
    {
        OpenMailService("rvtraveler", "Roads2026!");
        Phone.Online = false;
        Phone.Tap("LinkLabel");
        Alert("No Internet", "need internet access");
        // Each offline action gives its alert and opens nothing, and the page stays.
        Phone.PullToRefresh(null);
        Alert("No Internet", "Refresh disabled");
        Phone.Tap("UpdateLabel");
        Alert("No Internet");
        Phone.Tap("MailPostageLabel");
        Alert("No Internet");
        Assert.Empty(Phone.Opened);
        Assert.Contains("== MailServicePage ==", Screen);
    }

    [Fact]
    public void OverviewSaysNothingSentOrNoMailingsYet()
    {
        OpenMailService("snowbird", "Winter2026");
        // This member's last mailing sent nothing, so no carrier label is shown.
        Assert.Equal("Nothing Sent", Text("NothingSentLabel"));
        Assert.Equal($"Last mailing date {ClubData.Day(-3)}:", Text("LastMailingSentLabel"));
        Assert.DoesNotContain("CarrierNameLabel", Screen);
        Assert.Equal("$50.05", Text("BalanceAmountLabel"));

        // Without the keep flag the restart opens Login, so a member with no mailings at all can
        // log in.
        Phone.Restart();
        OpenMailService("roadie", "Highway2026");
        Assert.Equal("No Mailings Yet", Text("NothingSentLabel"));
        Assert.Equal("Last mailing date:", Text("LastMailingSentLabel"));
        Assert.Equal("$0.00", Text("BalanceAmountLabel"));
    }

    [Fact]
    public void MemberNotEnrolledSeesTheNoMailView()
    {
        OpenMailService("campfan", "Camping123");
        Assert.Contains("not currently enrolled in the Mail Service", Screen);
        Assert.DoesNotContain("MMSNumLabel", Screen);
        Phone.Tap("mailforwarding.example/how-mail-forwarding-works/");
        Phone.Tap("555-555-0100");
        Assert.Equal(new[] { "https://mailforwarding.example/how-mail-forwarding-works/", "tel:555-555-0100" }, Phone.Opened);
        // For a member who is not enrolled, refresh asks nothing and still stops spinning.
        Phone.PullToRefresh(null);
        Assert.Null(Phone.Prompt);
        Assert.False(Find<RefreshView>("MyMailServiceRefreshView").IsRefreshing);
        Phone.Online = false;
        Phone.Tap("mailforwarding.example/how-mail-forwarding-works/");
        Alert("No Internet");
    }

    /// <summary>
    /// One child of each history layout is not a row, so the count is one less; a layout with only
    /// that child gives 0.
    /// </summary>
    int Rows(string layout) => Find<StackLayout>(layout).Children.Count - 1;

    [Fact]
    public void MailAndPostageHistoryFromTheServerWithTheirFilters()
    {
        OpenMailService("rvtraveler", "Roads2026!");
        Phone.Tap("MailPostageLabel");
        Assert.Contains("== MailHistoryPage ==", Screen);
        var mms = Club.ByUsername("rvtraveler").Mms;
        // Counts entries whose day, at midnight, is on or after now minus the months. Because Now
        // carries the time of day, at 10:00 with months 3 a mailing on the day exactly three
        // months back starts at 00:00, which is earlier, so it is left out.
        int Within(IEnumerable<int> daysAgo, int months) => daysAgo.Count(d => DateTime.Today.AddDays(-d) >= DateTime.Now.AddMonths(-months));
        var mail = mms.Mail.Select(m => m.DaysAgo).ToList();
        // Postage history joins deposits with the mailings that had postage; mailings with zero
        // postage are not in it.
        var postage = mms.Deposits.Select(d => d.DaysAgo).Concat(mms.Mail.Where(m => m.Postage != 0).Select(m => m.DaysAgo)).ToList();
        Assert.Equal(Within(mail, 12), Rows("MailHistoryLayout"));
        // The mail data holds entries older than the default 12 months, so that filter must
        // visibly drop some.
        Assert.True(Within(mail, 12) < mail.Count);
        Phone.Pick("TimeSpanPicker", "Previous 3 Months");
        Assert.Equal(Within(mail, 3), Rows("MailHistoryLayout"));
        Phone.Tap("UPS");
        // Single ensures that the carrier tap opened exactly this one tracking link.
        Assert.Equal("http://wwwapps.ups.com/WebTracking/track?track=yes&trackNums=1Z999AA10123456784", Phone.Opened.Single());

        Phone.Tap("PostageLabel");
        // Switching tabs resets the picker to 12 months, after the 3-month pick above.
        Assert.Equal("Previous 12 Months", Find<Picker>("TimeSpanPicker").SelectedItem);
        Assert.Equal(Within(postage, 12), Rows("PostageHistoryLayout"));
        Assert.Contains("Postage deposit - online payment", Screen);
        Phone.Pick("TimeSpanPicker", "Previous 6 Months");
        Assert.Equal(Within(postage, 6), Rows("PostageHistoryLayout"));
        // Ensures the 6-month filter drops rows, so the pick is seen to take effect.
        Assert.True(Within(postage, 6) < Within(postage, 12));
        Phone.Tap("MailLabel");
        Assert.Equal(Within(mail, 12), Rows("MailHistoryLayout"));
    }

    [Fact]
    public void HistorySaysSoWhenThereIsNone()
    {
        OpenMailService("roadie", "Highway2026");
        Phone.Tap("MailPostageLabel");
        Assert.Contains("No history was found.", Screen);
        Phone.Tap("PostageLabel");
        Assert.Contains("No history was found.", Screen);

        // a first postage deposit: the postage tab shows it, and the mail tab still has none
        Club.ByUsername("roadie").Mms.Deposits.Add(new Deposit { DaysAgo = 1, Amount = 25m, Desc = "Postage deposit - online payment" });
        // Tapping away and back makes the postage tab fetch again, so the deposit just added on
        // the server shows up as its one row.
        Phone.Tap("MailLabel");
        Phone.Tap("PostageLabel");
        Assert.Equal(1, Rows("PostageHistoryLayout"));
        Assert.DoesNotContain("No history was found.", Screen);
        Phone.Tap("MailLabel");
        // A deposit is not mail, so the mail tab still shows none.
        Assert.Contains("No history was found.", Screen);
    }
}
