// Stand-in for OneSignalSDK.DotNet (the OneSignal push service, not served here): the device's push subscription
// (its id and opt-in, kept in the app's data directory like the real SDK keeps it on the phone), the logged-in external
// id and tags, and the notification event. The device stand-in delivers pushes through Notifications.Receive.
using System.Text.Json;
using Microsoft.Maui.Storage;
using OneSignalSDK.DotNet.Core.Notifications;
using OneSignalSDK.DotNet.Core.User;

namespace OneSignalSDK.DotNet.Core.Notifications
{
    public sealed class Notification
    {
        public string Title { get; init; }
        public string Subtitle { get; init; }
        public string Body { get; init; }
    }

    public sealed class NotificationWillDisplayEventArgs : EventArgs
    {
        public Notification Notification { get; init; }
        public void PreventDefault() { }
    }

    public sealed class NotificationsManager
    {
        public event EventHandler<NotificationWillDisplayEventArgs> ForegroundWillDisplay;

        // the push service delivers a notification to the phone while the app runs, unless its subscription opted out
        public void Receive(string title, string subtitle, string body)
        {
            if (OneSignal.User.PushSubscription.OptedIn) ForegroundWillDisplay?.Invoke(this, new NotificationWillDisplayEventArgs { Notification = new() { Title = title, Subtitle = subtitle, Body = body } });
        }
    }
}

namespace OneSignalSDK.DotNet.Core.User
{
    public sealed class PushSubscription
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public bool OptedIn { get; set; } = true;
        public void OptIn() { OptedIn = true; OneSignal.Save(); }
        public void OptOut() { OptedIn = false; OneSignal.Save(); }
    }

    public sealed class UserManager
    {
        public string ExternalId { get; set; }
        public Dictionary<string, string> Tags { get; set; } = new();
        public PushSubscription PushSubscription { get; set; } = new();
        public void AddTags(IDictionary<string, string> tags) { foreach (var (k, v) in tags) Tags[k] = v; OneSignal.Save(); }
        public IDictionary<string, string> GetTags() => Tags;
    }
}

namespace OneSignalSDK.DotNet
{
    public static class OneSignal
    {
        static string StateFile => Path.Combine(FileSystem.Current.AppDataDirectory, "onesignal.json");

        public static UserManager User { get; private set; } = new();
        public static NotificationsManager Notifications { get; private set; } = new();

        // the SDK's start in a new app process: the phone's subscription as it was left
        public static void Initialize(string appId)
        {
            Notifications = new NotificationsManager();
            User = File.Exists(StateFile) ? JsonSerializer.Deserialize<UserManager>(File.ReadAllText(StateFile)) : new UserManager();
            Save();
        }

        public static void Login(string externalId, string jwtBearerToken = null) { User.ExternalId = externalId; Save(); }

        internal static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
            File.WriteAllText(StateFile, JsonSerializer.Serialize(User));
        }
    }
}
