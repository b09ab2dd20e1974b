/*
 * Drives the Misc tab end to end through a simulated phone and club server. Each test logs in,
 * opens one Misc row and acts on it. It then checks the alert, the page left on screen, what the
 * server recorded for the member, and what the app kept in its cache or stored values. Some tests
 * change the member's server record partway through so the app's saved token stops working.
 */
using IxbeVan.Views.Login;
using IxbeVan.Views.Misc;
using Microsoft.Maui.Controls;
using MonkeyCache.FileStore;
using OneSignalSDK.DotNet;
using System.Text.Json.Nodes;
using Xunit;

namespace IxbeVan.Tests;

public class MiscTests : AppTest
{
    /// <summary>
    /// Logs in, then reaches a Misc row by its visible text. The default credentials belong to the
    /// member whose server record the tests look up by username.
    /// </summary>
    void Open(string row, string user = "rvtraveler", string password = "Roads2026!")
    {
        LogIn(user, password);
        Phone.SwitchTab("Misc");
        Phone.Tap(row);
    }

    /// <summary>
    /// Reads one field of the club info the app cached locally, as opposed to what the server
    /// holds. A missing key gives a null node, and the second index then throws.
    /// </summary>
    string ClubInfo(string key) => Barrel.Current.Get<JsonObject>("clubinfo_key")["CLUBINFO"][key].ToString();

    [Fact]
    public void UpdateAccountInfoSendsTheRequestAndKeepsTheNewValues()
    {
        Open("Update Account Info");
        // The form shows the values on file as placeholders, not as entered text.
        Assert.Equal("dana.wheeler@example.com", Find<Entry>("Email").Placeholder);
        Assert.Equal("Sampleton", Find<Entry>("City").Placeholder);
        Phone.Type("Email", "dana@example.org");
        Phone.Type("City", "Austin");
        Phone.Type("Enter text here", "New home base");
        Phone.Tap("SaveButton");

        Alert("Message", "Your account info change request has been sent.");
        Assert.IsType<MiscPage>(Phone.Page);
        var sent = Assert.Single(Club.ByUsername("rvtraveler").Messages);
        // Untouched fields are sent as "NONE" (street1 here), and oldEmail carries the address
        // from before the edit.
        Assert.Equal(("accountChange", "123456", "dana.wheeler@example.com", "dana@example.org", "Austin", "NONE", "New home base"),
            (sent["kind"], sent["skpNumber"], sent["oldEmail"], sent["newEmail"], sent["city"], sent["street1"], sent["comment"]));
        // Only edited fields change in the cache: street1 keeps its old value even though "NONE"
        // was sent.
        Assert.Equal(("dana@example.org", "Austin", "100 Club Way"), (ClubInfo("EMAIL"), ClubInfo("CITY"), ClubInfo("STREET1")));

        // Reopening the form shows the placeholder now comes from the updated cache.
        Phone.Tap("Update Account Info");
        Assert.Equal("dana@example.org", Find<Entry>("Email").Placeholder);
    }

    [Fact]
    public void UpdateAccountInfoRefusedByTheServerBringsTheButtonBack()
    {
        Open("Update Account Info");
        Club.ByUsername("rvtraveler").Password = "ChangedOnTheWebsite";   // the app's token is no longer valid
        Phone.Type("City", "Austin");
        Phone.Tap("SaveButton");

        // After the refusal the form stays open with its button shown again. The cache keeps the
        // old city and the server recorded nothing.
        Alert("Message", "The app had a problem talking to the server.");
        Assert.IsType<UpdatePage>(Phone.Page);
        Assert.True(Find<Button>("SaveButton").IsVisible);
        Assert.Equal("Sampleton", ClubInfo("CITY"));
        Assert.Empty(Club.ByUsername("rvtraveler").Messages);
    }

    void ChangePassword(string old, string @new, string confirm)
    {
        Phone.Type("OldPassword", old);
        Phone.Type("NewPassword", @new);
        Phone.Type("ConfirmPassword", confirm);
        Phone.Tap("SavePasswordButton");
    }

    /// <summary>
    /// Checks Text, not placeholders, because each locally refused attempt must empty all three
    /// entries.
    /// </summary>
    void AssertFormCleared() => Assert.All(new[] { "OldPassword", "NewPassword", "ConfirmPassword" }, n => Assert.Equal("", Find<Entry>(n).Text));

    [Fact]
    public void PasswordChangeRefusesBadInput()
    {
        Open("Account Security");
        // The first two cases are refused while the page and button stay. "Short1" has 6
        // characters, under the 8 the alert names.
        ChangePassword("Roads2026!", "Longenough1", "Longenough2");
        Alert("No Match", "do not match");
        AssertFormCleared();
        ChangePassword("Roads2026!", "Short1", "Short1");
        Alert("Password Requirements", "at least 8 characters");
        AssertFormCleared();
        Assert.True(Find<Button>("SavePasswordButton").IsVisible);

        // A wrong old password goes back to Misc, yet neither the server's password nor the stored
        // one changes.
        ChangePassword("NotMyPassword", "Longenough1", "Longenough1");
        Alert("Message", "The old password you entered is incorrect.");
        Assert.IsType<MiscPage>(Phone.Page);
        Assert.Equal("Roads2026!", Club.ByUsername("rvtraveler").Password);
        Assert.Equal("Roads2026!", Stored("password_key"));
    }

    [Fact]
    public void PasswordChangeSavesTheNewPasswordAndToken()
    {
        Open("Account Security");
        ChangePassword("Roads2026!", "Trailhead2027", "Trailhead2027");
        Alert("Message", "The password has been successfully changed.");
        Assert.IsType<MiscPage>(Phone.Page);
        var member = Club.ByUsername("rvtraveler");
        // Both the stored password and the stored token are replaced, and the token must match
        // what the server now issues for the member.
        Assert.Equal("Trailhead2027", Stored("password_key"));
        Assert.Equal(Club.TokenFor(member), Stored("token_key"));

        Phone.Tap("Contact Us");
        Phone.Type("MessageEditor", "Sent with the new token");
        Phone.Tap("SendButton");
        Alert("Thank You!");
        Assert.Single(member.Messages);

        Phone.SwitchTab("Home");
        Phone.Tap("LogoutButton");
        // The old password is refused with the server's Unauthorized text, leaving the app on the
        // login page.
        LogIn("rvtraveler", "Roads2026!");
        Alert("Server Message", "Unauthorized");
        Assert.IsType<LoginPage>(Phone.Page);
        LogIn("rvtraveler", "Trailhead2027");
        Assert.Contains("[Home]", Screen);
    }

    [Fact]
    public void ContactUsSendsTheMessageAndGoesBackToMisc()
    {
        Open("Contact Us");
        Phone.Tap("Call Member Services");
        Assert.Equal("tel:5555550100", Assert.Single(Phone.Opened));
        Phone.Type("MessageEditor", "Please hold my mail in March.");
        Phone.Tap("SendButton");

        Alert("Thank You!", "Your message has been sent.");
        Assert.IsType<MiscPage>(Phone.Page);
        var sent = Assert.Single(Club.ByUsername("rvtraveler").Messages);
        // The numbers and email sent come from the member's record, not from anything typed.
        Assert.Equal(("contact", "Please hold my mail in March.", "123456", "4321", "dana.wheeler@example.com"),
            (sent["kind"], sent["message"], sent["skpNumber"], sent["mmsNumber"], sent["email"]));
    }

    [Fact]
    public void NotificationCenterShowsPushesNewestFirst()
    {
        Open("Notification Center");
        Assert.Contains("You have no notifications.", Screen);
        Phone.Back();

        Phone.ReceivePush("Mail sent", "Priority Mail", "Your mail is on its way.");
        Phone.ReceivePush("Scan ready", "Envelope", "A new envelope was scanned.");
        Phone.Tap("Notification Center");
        var screen = Screen;
        Assert.DoesNotContain("You have no notifications.", screen);
        // The later push must be listed above the earlier one; the whole screen text is the
        // failure message.
        Assert.True(screen.IndexOf("Scan ready") < screen.IndexOf("Mail sent"), screen);
        Assert.Contains("Your mail is on its way.", screen);
        Phone.Back();

        // Offline, a notice replaces the list even though pushes were already received.
        Phone.Online = false;
        Phone.Tap("Notification Center");
        Assert.Contains("You need internet access to see your notifications.", Screen);
        Assert.DoesNotContain("Scan ready", Screen);
    }

    [Fact]
    public void NotificationPreferencesOptOutAndInAndLogIt()
    {
        Open("Notification Preferences");
        Club.Subscriptions.Clear();
        Assert.True(Find<Switch>("AllNotificationsSwitch").IsToggled);
        Phone.Tap("SaveButton");
        // A save with the switch unchanged only reports the current state. The log check at the
        // end shows such saves send nothing.
        Alert("Message", "You are already opted-in");

        Phone.Tap("AllNotificationsSwitch");
        Phone.Tap("SaveButton");
        Alert("Message", "You have opted-out of Push Notifications");
        Assert.False(OneSignal.User.PushSubscription.OptedIn);
        Phone.Tap("SaveButton");
        Alert("Message", "You are already opted-out");

        Phone.Tap("AllNotificationsSwitch");
        Phone.Tap("SaveButton");
        Alert("Message", "You have opted-in to Push Notifications.");
        Assert.True(OneSignal.User.PushSubscription.OptedIn);
        Assert.Equal(new[] { "unsubscribe", "subscribe" }, Club.Subscriptions.Select(s => s["action"]));
        // Each record carries the member's SKP number and the device's push subscription id.
        Assert.All(Club.Subscriptions, s => Assert.Equal(("123456", OneSignal.User.PushSubscription.Id), (s["skpNumber"], s["subscriptionId"])));
    }
}
