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
        Assert.False(clubInfo.ContainsKey("TOKEN"));
        Assert.Equal("rvtraveler", Stored("username_key"));
        Assert.Equal("Roads2026!", Stored("password_key"));
        Assert.Equal(Club.TokenFor(Club.ByUsername("rvtraveler")), Stored("token_key"));
        Assert.Equal("1", Stored("keepmeloggedin_key"));
        Assert.Equal("123456", OneSignal.User.ExternalId);
        Assert.Equal("123456", AppCenter.UserId);

        Phone.Restart();
        Assert.Contains("== HomePage ==", Screen);
    }
}
