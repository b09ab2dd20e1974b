/*
 * Lets the user turn push notifications on or off through the OneSignal SDK and records each
 * change on the server. Init copies the SDK's current opt-in state into AllNotificationsToggle,
 * which the view binds to a switch. SaveCommand then compares the switch with the SDK state. When
 * the two already agree, the user is only told nothing changed. Otherwise the subscription is
 * opted in or out, and SendOneSignalSubscriptionLogger reports the action together with the
 * subscription id, the device model and the club number from the cached club info.
 */
using AsyncAwaitBestPractices.MVVM;
using IxbeVan.Helpers;
using MonkeyCache.FileStore;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using OneSignalSDK.DotNet;
using System.ComponentModel;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Windows.Input;

namespace IxbeVan.ViewModels.Misc;

internal class NotificationPreferencesViewModel : INotifyPropertyChanged
{
    private readonly Microsoft.Maui.WeakEventManager weakEventManager = new Microsoft.Maui.WeakEventManager();

    event PropertyChangedEventHandler? INotifyPropertyChanged.PropertyChanged
    {
        add { weakEventManager.AddEventHandler(value, "PropertyChanged"); }
        remove { weakEventManager.RemoveEventHandler(value, "PropertyChanged"); }
    }

    public ICommand SaveCommand { get; protected set; }
    bool buttonVisible;
    bool spinnerVisible;
    bool allNotificationsToggle;

    public bool ButtonVisible
    {
        get { return buttonVisible; }
        set { buttonVisible = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(ButtonVisible)), "PropertyChanged"); }
    }

    public bool SpinnerVisible
    {
        get { return spinnerVisible; }
        set { spinnerVisible = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(SpinnerVisible)), "PropertyChanged"); }
    }
    public bool AllNotificationsToggle
    {
        get { return allNotificationsToggle; }
        set { allNotificationsToggle = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(AllNotificationsToggle)), "PropertyChanged"); }
    }

    public NotificationPreferencesViewModel()
    {
        ButtonVisible = true;
        SpinnerVisible = false;

        SaveCommand = new AsyncCommand(SaveNotificationInfo);

        Init();
    }

    public void Init()
    {
        // Reads the SDK state once at construction; opt-in changes made elsewhere are not
        // reflected in the switch until Init runs again.
        AllNotificationsToggle = OneSignal.User.PushSubscription.OptedIn == true ? true : false;
    }

    private async Task SaveNotificationInfo()
    {
        #region Connectivity test
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");
            return;
        }
        #endregion Connectivity test

        // The subscription id and opt-in flag are captured before OptIn or OptOut runs, so the
        // logged id is the one read at this point.
        string subscriptionId = OneSignal.User.PushSubscription.Id;
        string deviceType = DeviceInfo.Model;
        bool optedin = OneSignal.User.PushSubscription.OptedIn;

        // There are four cases. With the switch on and optedin false, the code opts in, logs
        // "subscribe" and alerts. With the switch on and optedin true, it only alerts. Switch off
        // mirrors these with OptOut and "unsubscribe".
        if (AllNotificationsToggle)
        {
            if (optedin)
            {
                await Application.Current.Windows[0].Page.DisplayAlert("Message", "You are already opted-in to Veltavo Push Notifications.", "OK");
                return;
            }
            else
            {
                // The opt-in is applied before logging, so a failed log call still leaves the
                // subscription opted in, and the confirmation alert follows regardless.
                OneSignal.User.PushSubscription.OptIn();
                await SendOneSignalSubscriptionLogger(subscriptionId, "subscribe", deviceType);
                await Application.Current.Windows[0].Page.DisplayAlert("Message", "You have opted-in to Push Notifications.", "OK");
            }
        }
        else
        {
            if (!optedin)
            {
                await Application.Current.Windows[0].Page.DisplayAlert("Message", "You are already opted-out of Veltavo Push Notifications.", "OK");
                return;
            }
            else
            {
                OneSignal.User.PushSubscription.OptOut();
                await SendOneSignalSubscriptionLogger(subscriptionId, "unsubscribe", deviceType);

                await Application.Current.Windows[0].Page.DisplayAlert("Message", "You have opted-out of Push Notifications, and will not receive any until you choose to opt-in.", "OK");
            }
        }

    }
    /// <summary>
    /// Posts the subscription action for the club number found in the cached club info. Errors,
    /// including a missing club info entry, are reported in alerts rather than rethrown, so the
    /// caller continues afterward.
    /// </summary>
    public async Task SendOneSignalSubscriptionLogger(string subscriptionId, string Action, string Device)
    {
        var clubInfoJson = Barrel.Current.Get<JsonObject>("clubinfo_key");

        var response = new HttpResponseMessage();
        try
        {
            response = await TalkToServer.OneSignalSubscriptionLogger(clubInfoJson["CLUBINFO"]["SKPNUMBER"].ToString(), subscriptionId, Action, Device);

            // The success body is read and discarded; only the status code decides which path
            // runs.
            if (response.IsSuccessStatusCode)
                response.Content.ReadAsStringAsync().Result.ToString();
            else
            {
                // A non-success status shows two alerts in turn, the second naming the status
                // code.
                await Application.Current.Windows[0].Page.DisplayAlert("Message", "The app had a problem talking to the server.", "OK");
                await Application.Current.Windows[0].Page.DisplayAlert("Message", response.StatusCode.ToString(), "OK");
            }
        }
        catch (Exception ex)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Message", ex.ToString(), "OK");
            return;
        }
    }

}
