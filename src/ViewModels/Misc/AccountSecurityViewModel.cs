/*
 * Drives a change-password form whose five bound properties notify through a weak-event
 * PropertyChanged, with SavePasswordCommand running UpdatePassword. UpdatePassword hides the
 * button and shows the spinner, then checks network access, that the new and confirmation fields
 * match, and that the new password is 8 to 32 long. It then sends the old and new passwords, with
 * the stored username and token, through TalkToServer. Each failed check or failed call shows an
 * alert and calls ClearForms. When the server's reply is the exact success sentence, the new
 * password and the returned token are written to SecureStorage; any 2xx reply is then shown and
 * the page navigates back.
 */
using AsyncAwaitBestPractices;
using AsyncAwaitBestPractices.MVVM;
using Microsoft.Maui.Networking;
using System.ComponentModel;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net;
using System.Text.Json.Nodes;
using System.Text.Json;
using IxbeVan.Views.Misc;
using IxbeVan.Models;
using IxbeVan.Helpers;
using System.Security.Cryptography;
using Syncfusion.Maui.Core.Internals;
using MonkeyCache.FileStore;
using System.Net.Http;
using Microsoft.Maui.Storage;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;

namespace IxbeVan.ViewModels.Misc;



internal class AccountSecurityViewModel : INotifyPropertyChanged
{
    bool buttonVisible;
    bool spinnerVisible;
    string oldPassword;
    string newPassword;
    string confirmPassword;


    public bool ButtonVisible
    {
        get => buttonVisible;
        set
        {
            buttonVisible = value;
            OnPropertyChanged(nameof(ButtonVisible));
        }
    }


    public bool SpinnerVisible
    {
        get => spinnerVisible;
        set
        {
            spinnerVisible = value;
            OnPropertyChanged(nameof(SpinnerVisible));
        }
    }


    public string OldPassword
    {
        get => oldPassword;
        set
        {
            oldPassword = value;
            OnPropertyChanged(nameof(OldPassword));
        }
    }

    public string NewPassword
    {
        get => newPassword;
        set
        {
            newPassword = value;
            OnPropertyChanged(nameof(NewPassword));
        }
    }

    public string ConfirmPassword
    {
        get => confirmPassword;
        set
        {
            confirmPassword = value;
            OnPropertyChanged(nameof(ConfirmPassword));
        }
    }

    // Navigation

    public INavigation Navigation { get; set; }

    // Commands

    public ICommand SavePasswordCommand { get; protected set; }

    /// <summary>
    /// The three text fields start as empty strings, so a press before any typing passes the match
    /// check ("" equals "") and is then rejected by the length check with Length 0.
    /// </summary>
    public AccountSecurityViewModel(INavigation navigation)
    {
        Navigation = navigation;

        ButtonVisible = true;
        SpinnerVisible = false;

        // AsyncCommand wraps the Task-returning method so the bound button can run it.
        SavePasswordCommand = new AsyncCommand(UpdatePassword);

        OldPassword = "";
        NewPassword = "";
        ConfirmPassword = "";

    }

    private async Task UpdatePassword()
    {
        /// set client-side validation for funcitonal update. This includes
        /// 3. new and confirm password fields must match

        ButtonVisible = false;
        // The visuals are swapped before the first await so the spinner is already showing while
        // the checks and the server call run.
        SpinnerVisible = true;

        #region check for internet
        // super important initial check to make sure the Internet is even being accessed.
        // if no internet, then none of the rest of the app features will work.

        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            // Alerts are hosted on the page of the first application window.
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");

            ClearForms();
            return;
        }
        #endregion

        #region check that passwords match
        // This is an ordinal, case-sensitive comparison, so "Secret12" and "secret12" count as a
        // mismatch.
        if (NewPassword != ConfirmPassword)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Match", "The new password and confirmation password do not match.", "OK");

            ClearForms();
            return;
        }
        #endregion

        #region check that password is of proper length (8 minimum, but I chose 32 as the max)
        // Length counts UTF-16 code units and both bounds are inclusive: 8 and 32 characters pass,
        // while 7 or 33 are rejected.
        if (NewPassword.Length < 8 || NewPassword.Length > 32)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Password Requirements", "The password must be at least 8 characters but no more than 32 characters.", "OK");

            ClearForms();
            return;
        }
        #endregion

        HttpResponseMessage response = new();

        // Both values come from SecureStorage and are passed on to the server call unchanged.
        var Username = await SecureStorage.GetAsync("username_key");
        var varToken = await SecureStorage.GetAsync("token_key");

        var responseString = "none";
        

        try
        {
            // "Password" selects which account field the shared email-or-password call changes.
            response = await TalkToServer.ChangeEmailOrPassword(varToken, Username, "Password", OldPassword, NewPassword, "NONE");

            if (response.IsSuccessStatusCode)
            {
                // The body text is both the message shown to the user and the value compared with
                // the success sentence below.
                responseString = response.Content.ReadAsStringAsync().Result.ToString();
            }
            else
            {
                await Application.Current.Windows[0].Page.DisplayAlert("Server Issue", "The app had a problem talking to the server.", "OK");

                ClearForms();
                return;
            }
        }
        catch (Exception e)
        {
            // Any exception from the call or from reading the body is shown in full and the form
            // is reset.
            await Application.Current.Windows[0].Page.DisplayAlert("Message", e.ToString(), "OK");

            ClearForms();
            return;
        }


        // Only an exact match with this sentence updates the stored password and token; any other
        // 2xx text skips storage but is still shown below.
        if (responseString == "The password has been successfully changed.")
        {
            #region set the new password in secure storage (not caching forever, but long enough a user doesn't have to continously input password)
            await SecureStorage.SetAsync(key: "password_key", value: NewPassword);
            #endregion

            #region account for new token because the server always sends back a new token who you log in currently with a password

            var newTokenResponse = "none";

            // If the reply carries no X-SKPToken header, newTokenResponse keeps the text "none"
            // and that text is what gets stored as the token.
            if (response.Headers.TryGetValues("X-SKPToken", out var values))
            {
                newTokenResponse = values.First();
            }

            /// I do not update the clubinfo cache file here because we have set a brand
            /// new token in the user data.

            await SecureStorage.SetAsync(key: "token_key", value: newTokenResponse);
            #endregion
        }

        await Application.Current.Windows[0].Page.DisplayAlert("Message", responseString, "OK");
        // ".." pops back one level in Shell navigation after the message is dismissed.
        await Shell.Current.GoToAsync("..");
    }

    /// <summary>
    /// Restores the button, hides the spinner and blanks all three fields; every early exit in
    /// UpdatePassword calls it.
    /// </summary>
    public void ClearForms()
    {
        ButtonVisible = true;
        SpinnerVisible = false;

        OldPassword = "";
        NewPassword = "";
        ConfirmPassword = "";
    }

    /// <summary>
    /// Handlers are held through WeakEventManager, so a subscribed view is not kept alive by this
    /// view model.
    /// </summary>
    event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
    {
        add => weakEventManager.AddEventHandler(value, "PropertyChanged");
        remove => weakEventManager.RemoveEventHandler(value, "PropertyChanged");
    }

    readonly Microsoft.Maui.WeakEventManager weakEventManager = new();

    /// <summary>
    /// Called by every setter, so a change is raised even when the new value equals the old one.
    /// </summary>
    void OnPropertyChanged(string propertyName) =>
        weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(propertyName), "PropertyChanged");

}
