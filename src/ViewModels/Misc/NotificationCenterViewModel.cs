/*
 * Builds the notification center list from push notifications cached by MonkeyCache under
 * push_key. It drives three visibility flags so the view shows either the list, a no-internet
 * message or a no-notifications message. The constructor makes the list visible and creates an
 * empty NotificationList; GetNotifications must then be called to fill it. Each call appends the
 * cached entries to NotificationList and publishes a copy sorted by Time in descending order as
 * SortedNotifications, which is what the view binds to.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json.Nodes;
using System.Windows.Input;
using IxbeVan.Helpers;
using IxbeVan.Models;
using MonkeyCache.FileStore;
using Microsoft.Maui.Networking;

namespace IxbeVan.ViewModels.Misc;

internal class NotificationCenterViewModel : INotifyPropertyChanged
{
    private readonly Microsoft.Maui.WeakEventManager weakEventManager = new Microsoft.Maui.WeakEventManager();

    event PropertyChangedEventHandler? INotifyPropertyChanged.PropertyChanged
    {
        add { weakEventManager.AddEventHandler(value, "PropertyChanged"); }
        remove { weakEventManager.RemoveEventHandler(value, "PropertyChanged"); }
    }

    /// <summary>
    /// Working list filled by GetNotifications; it raises no change notification, so the view sees
    /// items only through SortedNotifications.
    /// </summary>
    List<ANotification> notificationList;

    ObservableCollection<ANotification> sortedNotifications;

    public ICommand SaveCommand { get; protected set; }

    bool noNotificationsVisible;
    bool noInternetVisible;
    bool notificationListViewVisible;

    public List<ANotification> NotificationList
    {
        get { return notificationList; }
        set { notificationList = value; }
    }
    public ObservableCollection<ANotification> SortedNotifications
    {
        get { return sortedNotifications; }
        set
        {
            sortedNotifications = value;
            weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(SortedNotifications)), "PropertyChanged");
        }
    }

    public bool NoNotificationsVisible
    {
        get { return noNotificationsVisible; }
        set
        {
            noNotificationsVisible = value;
            weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(NoNotificationsVisible)), "PropertyChanged");
        }
    }

    public bool NoInternetVisible
    {
        get { return noInternetVisible; }
        set
        {
            noInternetVisible = value;
            weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(NoInternetVisible)), "PropertyChanged");
        }
    }
    public bool NotificationListViewVisible
    {
        get { return notificationListViewVisible; }
        set
        {
            notificationListViewVisible = value;
            weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(NotificationListViewVisible)), "PropertyChanged");
        }
    }

    public NotificationCenterViewModel()
    {
        NoNotificationsVisible = false;
        NoInternetVisible = false;
        NotificationListViewVisible = true;
        Init();
    }

    public void Init()
    {
        NotificationList = new List<ANotification>();
    }

    public void GetNotifications()
    {
        #region Connectivity test
        // Although the data comes from the local cache, lacking internet shows the no-internet
        // state and skips reading it.
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            NoNotificationsVisible = false;
            NoInternetVisible = true;
            NotificationListViewVisible = false;
            return;
        }
        #endregion Connectivity test
        // Null when nothing is cached under push_key. An empty cached array is not null, so it
        // takes this branch and yields an empty SortedNotifications while the list view stays
        // visible.
        if (Barrel.Current.Get<JsonArray>("push_key") != null)
        {
            foreach (var item in Barrel.Current.Get<JsonArray>("push_key"))
            {
                // Each cached entry must contain Title, Subtitle, Body and Time; a missing key
                // yields null and the ToString call throws.
                ANotification anItem = new ANotification()
                {
                    Title = item["Title"].ToString(),
                    Subtitle = item["Subtitle"].ToString(),
                    Body = item["Body"].ToString(),
                    Time = item["Time"].ToString()
                };
                // Entries accumulate across calls and only Init replaces the list, so calling
                // GetNotifications twice without Init adds each cached entry twice.
                NotificationList.Add(anItem);
            }
        }
        else
        {
            NoNotificationsVisible = true;
            NoInternetVisible = false;
            NotificationListViewVisible = false;
            return;
        }
        // Sorting compares the Time strings, not parsed dates, so the order is chronological only
        // when the stored text sorts that way. Assigning a new collection raises PropertyChanged
        // so the view rebinds.
        SortedNotifications = new ObservableCollection<ANotification>(NotificationList.OrderByDescending(x => x.Time));
    }
}
