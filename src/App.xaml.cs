/*
 * Hooks OneSignal so each notification that arrives while the app is in the foreground is put
 * first in a JSON array cached under push_key. It also picks the first page when the window is
 * created: the shell when the keep-me-logged-in flag is "1" and clubinfo_key is cached, and
 * otherwise the login page.
 */
using System.Text.Json.Nodes;
using IxbeVan.Views.Login;
using MonkeyCache.FileStore;
using OneSignalSDK.DotNet;
using OneSignalSDK.DotNet.Core.Notifications;

namespace IxbeVan;

public partial class App : Application
{
    public static string currentPage = "";
    public static Models.User user;

    public App()
    {
        InitializeComponent();

        // Keep every push notification that arrives for the Notification Center
        OneSignal.Notifications.ForegroundWillDisplay += Notifications_ForegroundWillDisplay;
    }

    private void Notifications_ForegroundWillDisplay(object sender, NotificationWillDisplayEventArgs e)
    {
        // A missing entry starts a new array. The whole array is written back with a one-year
        // expiry on each arrival, so every push renews the lifetime of all the stored ones.
        JsonArray pushArray = Barrel.Current.Get<JsonArray>("push_key") ?? new JsonArray();
        pushArray.Insert(0, new JsonObject
        {
            ["Title"] = e.Notification.Title ?? "",
            ["Subtitle"] = e.Notification.Subtitle ?? "",
            ["Body"] = e.Notification.Body ?? "",
            ["Time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
        });
        Barrel.Current.Add(key: "push_key", data: pushArray, expireIn: TimeSpan.FromDays(365));
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        // Keep me logged in: straight to the app while the club info is still stored
        string keepMeLoggedIn = SecureStorage.GetAsync("keepmeloggedin_key").GetAwaiter().GetResult();
        if (keepMeLoggedIn == "1" && Barrel.Current.Exists("clubinfo_key"))
            return new Window(new AppShell());

        return new Window(new LoginPage());
    }
}
