/*
 * Checks the login page. A good login stores credentials, token and keep flag in secure storage,
 * caches club info without its token, and sets the member's number as the OneSignal and AppCenter
 * user. Each failure ends in its own alert with the button back and nothing stored. The
 * forgot-password and not-a-member pages reach the web only while online.
 */
using IxbeVan.Views.Login;
using Microsoft.AppCenter;
using MonkeyCache.FileStore;
using OneSignalSDK.DotNet;
using System.Text.Json.Nodes;
using Xunit;

namespace IxbeVan.Tests;

public class LoginTests : AppTest
{
    [Fact]
    public void LogInOpensHomeAndKeepsTheSession()
    {
        LogIn("rvtraveler", "Roads2026!", keepMeLoggedIn: true);

        Assert.Contains("[Home]", Screen);
        var clubInfo = Barrel.Current.Get<JsonObject>("clubinfo_key");
        Assert.Equal("123456", clubInfo["CLUBINFO"]["SKPNUMBER"].ToString());
        // The token is kept out of the cache; it lives only in secure storage and equals what the
        // server issues for this member.
        Assert.False(clubInfo.ContainsKey("TOKEN"));
        Assert.Equal("rvtraveler", Stored("username_key"));
        Assert.Equal("Roads2026!", Stored("password_key"));
        Assert.Equal(Club.TokenFor(Club.ByUsername("rvtraveler")), Stored("token_key"));
        Assert.Equal("1", Stored("keepmeloggedin_key"));
        Assert.Equal("123456", OneSignal.User.ExternalId);
        Assert.Equal("123456", AppCenter.UserId);

        Phone.Restart();
        // With the keep flag at "1", a restart opens Home without any typing.
        Assert.Contains("== HomePage ==", Screen);
    }

    [Fact]
    public void LogInErrorsSayWhyAndBringTheButtonBack()
    {
        // An empty password is refused before any request is made.
        LogIn("rvtraveler", "");
        Alert("Invalid Entry", "valid Usename and Password");
        ButtonBack();
        LogIn("rvtraveler", "wrong");
        // The screen is read while the error alert is open: UiThread.Run returns once the only
        // pending work waits on that alert, so the spinner still stands in place of the button.
        Assert.Contains("Spinner#LoginActivityIndicator", Screen);
        Assert.DoesNotContain("LoginButton", Screen);
        Alert("Server Message", "problem talking to the server:Unauthorized");
        ButtonBack();
        // This changed SKP value makes the app answer with "Invalid SKP".
        Club.ByUsername("campfan").Skp = "S-1";
        LogIn("campfan", "Camping123");
        Alert("Invalid SKP");
        ButtonBack();
        Phone.Online = false;
        LogIn("rvtraveler", "Roads2026!");
        Alert("No Internet", "to Log In");
        ButtonBack();
        // None of the failed attempts left a token or cached club info behind.
        Assert.Null(Stored("token_key"));
        Assert.False(Barrel.Current.Exists("clubinfo_key"));
    }

    /// <summary>
    /// What every failed attempt must restore: Login still open, its button back with its text, and
    /// no spinner.
    /// </summary>
    void ButtonBack()
    {
        Assert.IsType<LoginPage>(Phone.Page);
        Assert.Contains("Button#LoginButton: [Log In]", Screen);
        Assert.DoesNotContain("Spinner", Screen);
    }

    [Fact]
    public void ForgotPasswordOpensTheClubsPageAndComesBack()
    {
        Phone.Tap("ForgotLabel");
        Phone.Online = false;
        // Offline, the recover button only alerts and the page stays; online, it loads the club's
        // page in the web view.
        Phone.Tap("RecoverBtn");
        Alert("No Internet", "internet access");
        Assert.IsType<ForgotPage>(Phone.Page);
        Phone.Online = true;
        Phone.Tap("RecoverBtn");
        Assert.Contains("WebView#ForgotWebView: https://club.example/account/forgot-password/", Screen);
        Phone.Tap("BackToLoginBtn");
        Assert.IsType<LoginPage>(Phone.Page);
        Phone.Tap("ForgotLabel");
        Phone.Tap("BackToLoginBtn");
        Assert.IsType<LoginPage>(Phone.Page);
    }

    [Fact]
    public void NotAMemberOpensTheClubsPages()
    {
        Phone.Tap("NotMemberLabel");
        Phone.Tap("Learn More");
        Phone.Tap("Member Benefits");
        Assert.Equal(new[] { "https://mailservice.example/how-mail-forwarding-service-works/", "https://club.example/benefits/" }, Phone.Opened);
        Phone.Online = false;
        Phone.Tap("Learn More");
        Alert("No Internet");
        Phone.Tap("Member Benefits");
        Alert("No Internet");
        // The offline taps alert without opening anything, so the count stays at two.
        Assert.Equal(2, Phone.Opened.Count);
        Assert.IsType<NotMemberPage>(Phone.Page);
        Phone.Tap("BackToLoginBtn");
        Assert.IsType<LoginPage>(Phone.Page);
    }
}
