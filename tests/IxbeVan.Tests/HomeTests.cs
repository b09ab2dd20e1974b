/*
 * Checks what Home and its membership card show and do after a login, and what the login leaves
 * behind. That covers the subscription record the club server logs, the push tags and subscription
 * id, the stored session that logout clears, a fault in Home's start shown as an alert, and the
 * card's dial and link taps, which open nothing while offline. Expected values come from the same
 * club data the server serves.
 */
using IxbeVan.Views.Home;
using IxbeVan.Views.Login;
using Microsoft.Maui.Controls;
using MonkeyCache.FileStore;
using OneSignalSDK.DotNet;
using System.Globalization;
using Xunit;

namespace IxbeVan.Tests;

public class HomeTests : AppTest
{
    /// <summary>
    /// Reads only IsVisible, so an image that exists but is hidden counts as not shown. A missing
    /// image makes Find throw, which the badge-less test below expects.
    /// </summary>
    bool Shown(string name) => Find<Image>(name).IsVisible;

    [Fact]
    public void HomeShowsBadgesLogsSubscriptionAddsTagsAndLogsOut()
    {
        // Keeping the session sets the keep flag to "1", so the "0" checked after logout shows
        // that logout reset it.
        LogIn("rvtraveler", "Roads2026!", keepMeLoggedIn: true);

        Assert.IsType<HomePage>(Phone.Page);
        Assert.True(Shown("xscaperImage") && Shown("lifetimeImage") && Shown("veteranImage"));
        // One login logs exactly one subscription record. Comparing a tuple reports all four
        // fields at once when one of them differs.
        var logged = Assert.Single(Club.Subscriptions);
        Assert.Equal(("123456", "subscribe", OneSignal.User.PushSubscription.Id, "Stand-in Phone"),
            (logged["skpNumber"], logged["action"], logged["subscriptionId"], logged["device"]));
        Assert.Equal(OneSignal.User.PushSubscription.Id, Stored("onesignal_subscription_id"));
        var tags = OneSignal.User.GetTags();
        Assert.Equal(("123456", "4321", "True"), (tags["skp"], tags["mms"], tags["xscaper"]));

        Phone.Tap("LogoutButton");
        Assert.IsType<LoginPage>(Phone.Page);
        Assert.Equal("0", Stored("keepmeloggedin_key"));
        // Logout removes the credentials and the token outright, while the keep flag stays as "0".
        // Because of that, the restart below opens on Login.
        Assert.All(new[] { "username_key", "password_key", "token_key" }, k => Assert.Null(Stored(k)));
        Assert.False(Barrel.Current.Exists("clubinfo_key"));
        Phone.Restart();
        Assert.IsType<LoginPage>(Phone.Page);
    }

    [Fact]
    public void MemberWithoutBadgesOnAnOptedOutPhoneLogsUnsubscribe()
    {
        // OptOut changes the same OneSignal.User the app reads, so this login logs "unsubscribe"
        // instead of "subscribe".
        OneSignal.User.PushSubscription.OptOut();   // the member opted out on this phone before
        LogIn("campfan", "Camping123");

        Assert.IsType<HomePage>(Phone.Page);
        // Without badges the images are not on the page at all, not merely hidden.
        Assert.Throws<InvalidOperationException>(() => Find<Image>("xscaperImage"));
        Assert.Throws<InvalidOperationException>(() => Find<Image>("lifetimeImage"));
        Assert.Throws<InvalidOperationException>(() => Find<Image>("veteranImage"));
        Assert.Equal(("234567", "unsubscribe"), (Club.Subscriptions[0]["skpNumber"], Club.Subscriptions[0]["action"]));
        Assert.Equal("NONE", OneSignal.User.GetTags()["mms"]);
    }

    // a member record without an expiry date: the app reports the fault and stays on Home
    [Fact]
    public void HomeReportsAFaultInItsStart()
    {
        // The expiry becomes an empty JSON string. The alert's message must name
        // ArgumentOutOfRangeException, and Home stays open.
        Club.ByUsername("rvtraveler").Dexp = System.Text.Json.JsonDocument.Parse("\"\"").RootElement;
        LogIn("rvtraveler", "Roads2026!");
        Alert("Message", "ArgumentOutOfRangeException");
        Assert.IsType<HomePage>(Phone.Page);
    }

    [Fact]
    public void CardShowsNameNumberAndExpiry()
    {
        LogIn("rvtraveler", "Roads2026!");
        Phone.Tap("Membership Card");

        Assert.IsType<CardPage>(Phone.Page);
        Assert.Equal("DANA WHEELER", Find<Label>("memCardNameLabel").Text);
        Assert.Contains("100 SAMPLE ST #4321", Screen);
        // The expiry is derived from the same day offset the server uses and formatted as
        // month/year in the invariant culture, so it follows today's date.
        var expires = DateTime.Today.AddDays(Club.ByUsername("rvtraveler").Mms.ExpiresInDays).ToString("MM/yyyy", CultureInfo.InvariantCulture);
        Assert.Contains("EXPIRES: " + expires, Screen);
        Assert.DoesNotContain("not currently enrolled", Screen);

        Phone.Tap("BackToHomeLabel");
        Assert.IsType<HomePage>(Phone.Page);
    }

    [Fact]
    public void CardOfMemberNotEnrolledDialsAndOpensTheSiteOnlyOnline()
    {
        LogIn("campfan", "Camping123");
        Phone.Tap("Membership Card");

        Assert.Contains("You are not currently enrolled in the Mail Service.", Screen);
        Assert.DoesNotContain("EXPIRES", Screen);
        Phone.Tap("555-010-0173");
        Phone.Tap("mailservice.example/how-mail-forwarding-service-works/");
        // Opened keeps every URI in order: the number dials with tel:, and the link opens over
        // https.
        Assert.Equal(new[] { "tel:555-010-0173", "https://mailservice.example/how-mail-forwarding-service-works/" }, Phone.Opened);

        Phone.Online = false;
        Phone.Tap("MailServiceLinkTap");
        Alert("No Internet", "You need internet access");
        // Offline, the tap only raises the alert and the count stays at two, so nothing more was
        // opened.
        Assert.Equal(2, Phone.Opened.Count);
    }
}
