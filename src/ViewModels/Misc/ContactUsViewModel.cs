/*
 * Backs a contact form. SaveCommand sends the typed Message to the server, along with the
 * signed-in user's stored token and username and details from the cached club info; TapCommand
 * opens the phone dialer. Sending first checks for internet access, then reports the outcome in an
 * alert. It returns to the previous page only when the server answered with a success status. The
 * club info entry under clubinfo_key must be cached before sending, or the attempt ends in an
 * exception alert.
 */
using IxbeVan.Helpers;
using MonkeyCache.FileStore;
using System.ComponentModel;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace IxbeVan.ViewModels.Misc;

internal class ContactUsViewModel : INotifyPropertyChanged
{
    private readonly Microsoft.Maui.WeakEventManager weakEventManager = new Microsoft.Maui.WeakEventManager();

    event PropertyChangedEventHandler? INotifyPropertyChanged.PropertyChanged
    {
        add { weakEventManager.AddEventHandler(value, "PropertyChanged"); }
        remove { weakEventManager.RemoveEventHandler(value, "PropertyChanged"); }
    }

    public INavigation Navigation { get; set; }
    public ICommand SaveCommand { get; protected set; }
    public ICommand TapCommand { get; protected set; }

    private string message;

    public string Message
    {
        get { return message; }
        set
        {
            message = value;
            weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(Message)), "PropertyChanged");
        }
    }

    public ContactUsViewModel(INavigation navigation)
    {
        Navigation = navigation;

        SaveCommand = new AsyncCommand(SendContactEmail);
        TapCommand = new AsyncCommand(PhoneDialerToMemberServices);
    }

    public async Task GotoMisc()
    {
        // Navigates back one level through Shell rather than through the Navigation property.
        await Shell.Current.GoToAsync("..");
    }

    private async Task SendContactEmail()
    {
        #region Connectivity test
        // Without internet the method stops here with an alert, before anything is read from
        // secure storage or the cache.
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");
            return;
        }
        #endregion Connectivity test

        var resopnse = new HttpResponseMessage();
        var Username = await SecureStorage.GetAsync("username_key");
        var Token = await SecureStorage.GetAsync("token_key");
        var clubInfoJson = Barrel.Current.Get<JsonObject>("clubinfo_key");
        string responseString = "none";
        string recipient = "mailservice@contact.example";

        try
        {
            // The club info lookups run inside the try, so a missing cache entry or field ends in
            // the exception alert below instead of a send.
            resopnse = await TalkToServer.SendContactUsEmail(Token, Username, clubInfoJson["CLUBINFO"]["SKPNUMBER"].ToString(), clubInfoJson["MMSINFO"]["MMSNUMBER"].ToString(), clubInfoJson["CLUBINFO"]["EMAIL"].ToString(), recipient, Message);

            // A non-success status shows a generic alert and returns without navigating, so the
            // user stays on the form with the message still typed.
            if (resopnse.IsSuccessStatusCode)
                responseString = resopnse.Content.ReadAsStringAsync().Result.ToString();
            else
            {
                await Application.Current.Windows[0].Page.DisplayAlert("Message", "The app had a problem talking to the server.", "OK");
                return;
            }
        }
        catch (Exception e)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Message", e.ToString(), "OK");
            return;
        }

        // Only this exact body text counts as confirmation; any other body from a success
        // response, such as an error text, is shown verbatim. In both cases the page then
        // navigates back.
        if (responseString == "Thank you!  Your message has been sent.")
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Thank You!", "Your message has been sent. Please allow at least 1 business day for a response. Responses will be sent to the email address listed for your club membership.", "OK");
        }
        else
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Message", responseString, "OK");
        }

        await GotoMisc();

    }

    private async Task PhoneDialerToMemberServices()
    {
        string number = "5555550100";
        try
        {
            // When the platform is iOS and the device type is Virtual (a simulator), the dialer is
            // skipped silently, with no alert.
            if (!(DeviceInfo.Platform.ToString() == "iOS" && (DeviceInfo.DeviceType.ToString() == "Virtual")))
            {
                PhoneDialer.Open(number);
            }
        }
        catch (FeatureNotSupportedException fnsEx)
        {
            fnsEx.ToString();
            await Application.Current.Windows[0].Page.DisplayAlert("No Phone", "The Phone Dialer is not supported on this device.", "OK");
        }
        catch (Exception ex)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Message", ex.ToString(), "OK");
        }
    }
}
