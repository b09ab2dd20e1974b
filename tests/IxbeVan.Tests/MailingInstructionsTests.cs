/*
 * Checks the mailing instructions form. It covers a recurring instruction saved with dates from
 * the calendar popup, and the marking of empty fields. It also covers the carrier refusals of PO
 * Box and General Delivery addresses, the calendar after the server time is refused, Hold Mail,
 * and the popups listing instructions and addresses on file. Expected dates are built with
 * NextBusinessDay from weekends and the club's closed days, so the offered business days can be
 * checked one by one against what the server stores.
 */
using ClubServer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using MonkeyCache.FileStore;
using Syncfusion.Maui.Core;
using System.Text.Json.Nodes;
using Xunit;

namespace IxbeVan.Tests;

public class MailingInstructionsTests : AppTest
{
    /// <summary>
    /// Background colour of the fields that a save marks as missing.
    /// </summary>
    static readonly Color Marked = Color.FromArgb("#f9e6e6");

    void OpenInstructions(string user = "rvtraveler", string password = "Roads2026!")
    {
        LogIn(user, password);
        Phone.SwitchTab("Mail Service");
        Phone.Tap("UpdateLabel");
        Assert.Contains("== MMSInstructionsPage ==", Screen);
    }

    /// <summary>
    /// The tap opens a choice prompt, and answering it picks the option.
    /// </summary>
    void Choose(string field, string answer) { Phone.Tap(field); Phone.Answer(answer); }

    /// <summary>
    /// Returns the first day strictly after d that is neither a weekend nor a closed day, so a
    /// Friday gives Monday, or Tuesday when that Monday is closed. Contains compares whole DateTime
    /// values, so d must be at midnight, as Today and the parsed dates are.
    /// </summary>
    DateTime NextBusinessDay(DateTime d)
    {
        var closed = Club.ClosedDays().Select(c => DateTime.Parse(c, ClubData.US)).ToList();
        do d = d.AddDays(1); while (closed.Contains(d) || d.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday);
        return d;
    }

    // the dates the calendar popup offers in the month it shows, then the one tapped
    List<DateTime> Dates() => Find<StackLayout>("DatesStackLayout").Children.OfType<Button>().Select(b => DateTime.Parse(b.Text[4..], ClubData.US)).ToList();
    /// <summary>
    /// Opens the calendar popup for the field and returns the dates it offers.
    /// </summary>
    List<DateTime> Calendar(string field) { Phone.Tap(field); return Dates(); }

    /// <summary>
    /// Taps a date button by its text, written in the same format the popup uses.
    /// </summary>
    void PickDate(DateTime d) => Phone.Tap(d.ToString("ddd M/d/yyyy", ClubData.US));

    [Fact]
    public void CreateMailingInstructionIsStoredAndThePageGoesBack()
    {
        OpenInstructions();
        Phone.Type("StreetOneEntry", "Desert Sun RV Resort");
        Phone.Type("StreetTwoEntry", "88 Mesa Blvd Space 21");
        Phone.Type("CityStateZipEntry", "Tucson, AZ 85710");
        Phone.Type("PhoneNumber", "555-555-0199");
        Choose("FrequencyLabel", "Recurring Until End Date");
        Choose("IntervalLabel", "Every Monday");
        Choose("DeliveryLabel", "UPS Ground");

        // the first start date: the next business day, one more when the club is closed today (after 4:30 PM server time)
        var serverTime = DateTime.Parse(Barrel.Current.Get<JsonObject>("clubinfo_key")["CLUBINFO"]["SERVERTIME"].ToString(), ClubData.US);
        var today = DateTime.Today;
        // Today counts as closed when it is not a business day or the server clock is past 16:30.
        // On a Saturday, for example, the next business day after Friday is Monday, not Saturday.
        bool closedToday = NextBusinessDay(today.AddDays(-1)) != today || serverTime.TimeOfDay > new TimeSpan(16, 30, 0);
        // When open, the first date is the next business day after today; when closed it is one
        // business day later, so that Saturday gives Tuesday.
        var first = closedToday ? NextBusinessDay(NextBusinessDay(today)) : NextBusinessDay(today);
        var starts = Calendar("StartDateLabel1");
        Assert.Equal(first, starts[0]);
        // The offered dates run over consecutive business days up to the last one of the shown
        // month, since the business day after that falls in another month.
        for (int i = 1; i < starts.Count; i++) Assert.Equal(NextBusinessDay(starts[i - 1]), starts[i]);
        Assert.NotEqual(first.Month, NextBusinessDay(starts[^1]).Month);
        Assert.Equal(first.ToString("MMMM yyyy", ClubData.US), Find<Label>("MonthLabel").Text);
        // The first month offered has no way back to an earlier one.
        Assert.DoesNotContain("PreviousMonthButton", Screen);
        Phone.Tap("BackButton");
        // Back closes the calendar without a choice, so the label keeps its placeholder.
        Assert.Equal("Select Start Date...", Find<Label>("StartDateLabel1").Text);

        var ends = Calendar("EndDateLabel1");
        // The end calendar starts one business day after the first possible start date.
        Assert.Equal(NextBusinessDay(first), ends[0]);
        PickDate(ends[0]);
        var start = Calendar("StartDateLabel1")[^1];
        PickDate(start);
        Assert.Equal("Start Date - " + start.ToString("M/d/yyyy", ClubData.US), Find<Label>("StartDateLabel1").Text);
        // Choosing a start after the end already picked moves the end to the business day after
        // that start.
        Assert.Equal("End Date - " + NextBusinessDay(start).ToString("M/d/yyyy", ClubData.US), Find<Label>("EndDateLabel1").Text);

        // the calendar goes on month after month, and back to the month of the earliest date
        Phone.Tap("EndDateLabel1");
        // Next, Next, Previous, Next is a net two months forward, so the expected label is two
        // months past the month of ends[0].
        foreach (var button in new[] { "NextMonthButton", "NextMonthButton", "PreviousMonthButton", "NextMonthButton" }) Phone.Tap(button);
        var month = new DateTime(ends[0].Year, ends[0].Month, 1).AddMonths(2);
        Assert.Equal(month.ToString("MMMM yyyy", ClubData.US), Find<Label>("MonthLabel").Text);
        // Takes the third date offered in that month and checks that it lies in that month.
        var end = Dates()[2];
        Assert.Equal(month.Month, end.Month);
        PickDate(end);
        Assert.Equal("End Date - " + end.ToString("M/d/yyyy", ClubData.US), Find<Label>("EndDateLabel1").Text);

        Phone.Tap("SaveButton");
        Alert("Message", "will be processed on " + start.ToString("M/d/yyyy", ClubData.US));
        Assert.Contains("== MailServicePage ==", Screen);
        // The new instruction is appended last to the member's future instructions.
        var stored = Club.ByUsername("rvtraveler").Mms.Future.Last();
        Assert.Equal(new[] { "Desert Sun RV Resort", "88 Mesa Blvd Space 21", "Tucson, AZ 85710" }, stored.To);
        Assert.Equal(start.ToString("M/d/yyyy", ClubData.US), stored.StartText);
        Assert.Equal(end.ToString("M/d/yyyy", ClubData.US), stored.EndText);
        Assert.Equal(("Recurring Until End Date", "UPS Ground", "Every Monday"), (stored.Freq, stored.Service, stored.Interval));
        // The member name was filled in by the app, and an email left empty is sent as "None".
        Assert.Equal(("Dana Wheeler", "555-555-0199", "None"), (stored.Extra["memberName"], stored.Extra["phone"], stored.Extra["email"]));
    }

    [Fact]
    public void EmptyFieldsAreMarkedAndUpsAndFedExRefusePoBoxesAndGeneralDelivery()
    {
        OpenInstructions();
        Phone.Tap("SaveButton");
        Alert("Required Fields");
        Color Box(string name) => ((SolidColorBrush)Find<SfTextInputLayout>(name).ContainerBackground).Color;
        // After saving with everything empty, the filled-in name box stays white, while the street
        // and city boxes are marked. The frequency, delivery and start-date labels are marked too.
        Assert.Equal(Colors.White, Box("MemberNameLayout"));
        Assert.Equal(Marked, Box("StreetOneLayout"));
        Assert.Equal(Marked, Box("CityStateZipLayout"));
        foreach (var label in new[] { "FrequencyLabel", "DeliveryLabel", "StartDateLabel1" })
            Assert.Equal(Marked, Find<Label>(label).BackgroundColor);

        Phone.Type("StreetOneEntry", "PO Box 12");
        Phone.Type("CityStateZipEntry", "Quartzsite, AZ 85346");
        Choose("FrequencyLabel", "Recurring Until End Date");
        Choose("DeliveryLabel", "UPS 2 Day");
        PickDate(Calendar("StartDateLabel1")[0]);
        Phone.Tap("SaveButton");
        Alert("Required Fields");
        // Filled boxes turn back to white, but filled labels turn to Transparent. A recurring
        // frequency also needs an interval and an end date, which are now marked.
        Assert.Equal(Colors.White, Box("StreetOneLayout"));
        Assert.Equal(Colors.Transparent, Find<Label>("FrequencyLabel").BackgroundColor);
        Assert.Equal(Marked, Find<Label>("IntervalLabel").BackgroundColor);
        Assert.Equal(Marked, Find<Label>("EndDateLabel1").BackgroundColor);

        // A one-time mailing drops those needs, so the save gets as far as the carrier's address
        // check.
        Choose("FrequencyLabel", "One Time Only");
        Phone.Tap("SaveButton");
        Alert("UPS", "UPS will not ship to a PO Box.");
        Phone.Type("StreetOneEntry", "General Delivery");
        Choose("DeliveryLabel", "FedEx Ground");
        Phone.Tap("SaveButton");
        Alert("FedEx", "FedEx will not ship to a General Delivery.");
        // The refused saves stored nothing, so the member's one instruction on file is still the
        // only one.
        Assert.Single(Club.ByUsername("rvtraveler").Mms.Future);

        Choose("DeliveryLabel", "USPS");
        // A carrier that takes General Delivery lets the same address be saved.
        Phone.Tap("SaveButton");
        Alert("Message", "has been received");
        Assert.Equal("General Delivery", Club.ByUsername("rvtraveler").Mms.Future.Last().To[0]);
    }

    [Fact]
    public void RefusedServerTimeFallsBackToTheStoredOne()
    {
        LogIn("rvtraveler", "Roads2026!");
        // A new password on the server makes the server refuse the app's token.
        Club.ByUsername("rvtraveler").Password = "ChangedOnTheWebsite";   // the app's token is no longer valid
        Phone.SwitchTab("Mail Service");
        Phone.Tap("UpdateLabel");
        Alert("ServerTime message", "Unauthorized");
        // After the server-time alert, the calendar still offers only days after today.
        Assert.True(Calendar("StartDateLabel1")[0] > DateTime.Today);
    }

    [Fact]
    public void HoldMailIsStored()
    {
        OpenInstructions();
        Choose("IWouldLikeToLabel2", "Hold Mail");
        Assert.Contains("Your mail will be held until you send new mailing instructions.", Screen);
        // Hold Mail hides the address entries.
        Assert.DoesNotContain("StreetOneEntry", Screen);
        Phone.Tap("SaveButton");
        Alert("Message", "Your mail will be held");
        Assert.Contains("== MailServicePage ==", Screen);
        var stored = Club.ByUsername("rvtraveler").Mms.Future.Last();
        Assert.Equal(("HOLD MAIL", "Hold Mail"), (stored.To[0], stored.Freq));
    }

    [Fact]
    public void PreviousAddressesAndInstructionsOnFile()
    {
        OpenInstructions();
        Phone.Tap("See mailing instructions on file");
        // The texts are searched only from the popup's header on, so they must be in the popup and
        // not on the page beneath it.
        var popup = Screen[Screen.IndexOf("== Popup")..];
        foreach (var text in new[] { "Pine Hollow RV Park", "Start Date: " + ClubData.Day(-20), "Mailing Frequency: Recurring Until Further Notice",
            "Future Mailing Instructions:", "Desert Sun RV Resort", "Start Date: " + ClubData.Day(16), "Mailing Frequency: One Time Only" })
            Assert.Contains(text, popup);
        Phone.Tap("Back >");
        // Back > closes the popup and leaves no prompt open.
        Assert.Null(Phone.Prompt);

        string Entry(string name) => Find<Entry>(name).Text;
        Phone.Tap("Use a previous address");
        // The second argument chooses among several buttons with the same text.
        Phone.Tap("Use This Address", 2);
        Assert.Equal(("Lakeside Escapes Park", "400 Shore Ln Lot 7", "Ocala, FL 34470"), (Entry("StreetOneEntry"), Entry("StreetTwoEntry"), Entry("CityStateZipEntry")));
        Assert.Equal("Dana Wheeler", Entry("MemberNameEntry"));
        Phone.Tap("Use a previous address");
        Phone.Tap("Use This Address", 1);
        // An address with no second line empties that entry instead of keeping the earlier text.
        Assert.Equal(("General Delivery", "", "Quartzsite, AZ 85346"), (Entry("StreetOneEntry"), Entry("StreetTwoEntry"), Entry("CityStateZipEntry")));
        Phone.Tap("Use a previous address");
        Phone.Tap("Back >");
        // Backing out of the list leaves the entries as they were.
        Assert.Equal("General Delivery", Entry("StreetOneEntry"));

        Phone.Restart();
        OpenInstructions("snowbird", "Winter2026");
        Phone.Tap("See mailing instructions on file");
        // With nothing on file, both links give an alert instead of opening a popup.
        Alert("Message", "You have no Mailing Instructions on file.");
        Phone.Tap("Use a previous address");
        Alert("Message", "You have no previous mailing addresses on file.");
    }
}
