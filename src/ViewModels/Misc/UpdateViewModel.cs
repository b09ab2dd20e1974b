/*
 * Collects contact and address changes for the member's club account and sends them to the server.
 * On confirmed success it writes the new values into the cached club info. Init clears every
 * input. SaveCommand runs SaveAccountInfo, which checks for internet, reads the stored token and
 * username, fills blank fields with placeholders and calls TalkToServer.ChangeAccountInfo.
 * ButtonVisible and SpinnerVisible swap while the request runs and are restored on every failure
 * path. Only a response body that exactly matches the expected confirmation counts as success,
 * after which the cache is updated and Shell navigates back.
 */
using AsyncAwaitBestPractices.MVVM;
using IxbeVan.Helpers;
using MonkeyCache.FileStore;
using System.ComponentModel;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Windows.Input;

namespace IxbeVan.ViewModels.Misc;

internal class UpdateViewModel : INotifyPropertyChanged
{
    private readonly Microsoft.Maui.WeakEventManager weakEventManager = new Microsoft.Maui.WeakEventManager();

    event PropertyChangedEventHandler? INotifyPropertyChanged.PropertyChanged
    {
        add { weakEventManager.AddEventHandler(value, "PropertyChanged"); }
        remove { weakEventManager.RemoveEventHandler(value, "PropertyChanged"); }
    }

    /// <summary>
    /// Stored from the constructor; the return navigation in SaveAccountInfo goes through Shell
    /// instead.
    /// </summary>
    public INavigation? Navigation { get; set; }
    public ICommand SaveCommand { get; protected set; }

    bool buttonVisible;
    bool spinnerVisible;
    string email;
    string phoneNumber;

    string? streetOne;
    string? streetTwo;
    string? city;
    string? state;
    string? zip;

    string comments;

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

    public string Email
    {
        get { return email; }
        set { email = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(Email)), "PropertyChanged"); }
    }

    public string PhoneNumber
    {
        get { return phoneNumber; }
        set { phoneNumber = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(PhoneNumber)), "PropertyChanged"); }
    }

    public string StreetOne
    {
        get { return streetOne; }
        set { streetOne = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(StreetOne)), "PropertyChanged"); }
    }

    public string StreetTwo
    {
        get { return streetTwo; }
        set { streetTwo = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(StreetTwo)), "PropertyChanged"); }
    }

    public string City
    {
        get { return city; }
        set { city = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(City)), "PropertyChanged"); }
    }

    public string State
    {
        get { return state; }
        set { state = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(State)), "PropertyChanged"); }
    }

    public string Zip
    {
        get { return zip; }
        set { zip = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(Zip)), "PropertyChanged"); }
    }

    public string Comments
    {
        get { return comments; }
        set { comments = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(Comments)), "PropertyChanged"); }
    }

    public UpdateViewModel(INavigation navigation)
    {
        Navigation = navigation;
        ButtonVisible = true;
        SpinnerVisible = false;

        SaveCommand = new AsyncCommand(SaveAccountInfo);

        Init();
    }

    /// <summary>
    /// Sets every input to the empty string so the form starts blank; SaveAccountInfo treats an
    /// empty field as unchanged.
    /// </summary>
    public void Init()
    {
        var clubInfoJson = Barrel.Current.Get<JsonObject>("clubinfo_key");

        Email = "";
        PhoneNumber = "";
        StreetOne = "";
        StreetTwo = "";
        City = "";
        State = "";
        Zip = "";
        Comments = "";
    }

    private async Task SaveAccountInfo()
    {
        #region Connectivity test
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");
            return;
        }
        #endregion Connectivity test

        var resopnse = new HttpResponseMessage();
        var Token = await SecureStorage.GetAsync("token_key");
        var Username = await SecureStorage.GetAsync("username_key");
        // Read outside the try, so a missing club info entry or SKPNUMBER/EMAIL field throws here,
        // before the spinner is shown and without an alert.
        var clubInfoJson = Barrel.Current.Get<JsonObject>("clubinfo_key");
        string SKPNumber = clubInfoJson["CLUBINFO"]["SKPNUMBER"].ToString();
        // Blank fields are sent as "NONE". For example, filling only City with "Springfield" sends
        // NONE for both streets, state, zip, phone and the new email.
        string newStreetOne = string.IsNullOrEmpty(StreetOne) ? "NONE" : StreetOne;
        string newStreetTwo = string.IsNullOrEmpty(StreetTwo) ? "NONE" : StreetTwo;
        string newCity = string.IsNullOrEmpty(City) ? "NONE" : City;
        string newState = string.IsNullOrEmpty(State) ? "NONE" : State;
        string newZip = string.IsNullOrEmpty(Zip) ? "NONE" : Zip;
        string newPhone = string.IsNullOrEmpty(PhoneNumber) ? "NONE" : PhoneNumber;
        // The old email always comes from the cache, so the server receives both the cached and
        // the typed address.
        string oldEmail = clubInfoJson["CLUBINFO"]["EMAIL"].ToString();
        string newEmail = string.IsNullOrEmpty(Email) ? "NONE" : Email;
        // The secondary contact fields have no inputs in this model and are always sent as "N/A".
        string secondaryName = "N/A";
        string secondaryEmail = "N/A";
        string secondaryPhone = "N/A";
        string comment = string.IsNullOrEmpty(Comments) ? "NONE" : Comments;

        string responseString = "none";

        // Hides the save button and shows the spinner for the duration of the request; each early
        // return below swaps them back.
        ButtonVisible = false;
        SpinnerVisible = true;

        try
        {
            resopnse = await TalkToServer.ChangeAccountInfo(Token, Username, SKPNumber, newStreetOne, newStreetTwo, newCity, newState, newZip, newPhone, secondaryName, oldEmail, newEmail, secondaryEmail, secondaryPhone, comment);

            if (resopnse.IsSuccessStatusCode)
                responseString = resopnse.Content.ReadAsStringAsync().Result.ToString();
            else
            {
                await Application.Current.Windows[0].Page.DisplayAlert("Message", "The app had a problem talking to the server.", "OK");
                ButtonVisible = true;
                SpinnerVisible = false;
                return;
            }
        }
        catch (Exception ex)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Message", ex.ToString(), "OK");
            ButtonVisible = true;
            SpinnerVisible = false;
            return;
        }

        // This expected body, wrapped in h3 tags, differs from the text the contact form checks.
        // Any other body, even with a success status, is treated as failure, and nothing is
        // cached.
        if (responseString != "<h3>Thank you!  Your message has been sent.</h3>")
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Warning!", "An unknown error prevented your changes from being sent.  Please call Member Services at 555-555-0100.", "OK");
            ButtonVisible = true;
            SpinnerVisible = false;
            return;
        }

        //Update the local db storage and not ask the server again
        if (Email != "") { clubInfoJson["CLUBINFO"]["EMAIL"] = Email; }
        // Like Email above, each field overwrites its cached value only when non-empty. For
        // example, Zip "12345" replaces ZIP, while a blank Zip (sent as NONE) leaves the cached
        // ZIP untouched.
        if (PhoneNumber != "") { clubInfoJson["CLUBINFO"]["PHONENUMBER"] = PhoneNumber; }
        if (StreetOne != "") { clubInfoJson["CLUBINFO"]["STREET1"] = StreetOne; }
        if (StreetTwo != "") { clubInfoJson["CLUBINFO"]["STREET2"] = StreetTwo; }
        if (City != "") { clubInfoJson["CLUBINFO"]["CITY"] = City; }
        if (State != "") { clubInfoJson["CLUBINFO"]["STATE"] = State; }
        if (Zip != "") { clubInfoJson["CLUBINFO"]["ZIP"] = Zip; }

        // Re-adding under the same key replaces the cached entry and restarts its expiry at 30
        // days, so later reads of clubinfo_key see the new values.
        Barrel.Current.Add<JsonObject>(key: "clubinfo_key", data: clubInfoJson, expireIn: TimeSpan.FromDays(30));

        // The cache already holds the new values at this point, even though the alert tells the
        // user the change may take a business day to take effect.
        await Application.Current.Windows[0].Page.DisplayAlert("Message", "Your account info change request has been sent.  Please note: Any changes typically take 1 business day to take effect.", "OK");
        await Shell.Current.GoToAsync("..");
    }
}
