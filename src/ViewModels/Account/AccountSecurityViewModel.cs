/*
 * Backs a password-change form made of three bound password fields, a button and spinner
 * visibility pair, and one async command. The command checks connectivity, that the confirmation
 * matches and the length, then sends the old and new passwords with the stored username and token
 * through TalkToServer.ChangeEmailOrPassword. Each early exit shows an alert and calls ClearForms,
 * which blanks the fields and restores the button. Only when the server replies with the exact
 * success sentence are the new password and the token from the response header written to secure
 * storage, and then the page navigates back.
 */
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using IxbeVan.Helpers;
using AsyncAwaitBestPractices.MVVM;
using MonkeyCache.FileStore;

namespace IxbeVan.ViewModels.Account
{

    internal class AccountSecurityViewModel : INotifyPropertyChanged
    {

        bool buttonVisible;
        bool spinnerVisible;
        string oldPassword;
        string newPassword;
        string confirmPassword;

        /// <summary>
        /// Subscribers are held through the MAUI WeakEventManager, so a bound page can be collected
        /// without unsubscribing. The event below is implemented explicitly, so it is reachable
        /// only through INotifyPropertyChanged.
        /// </summary>
        readonly Microsoft.Maui.WeakEventManager weakEventManager = new Microsoft.Maui.WeakEventManager();

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add => weakEventManager.AddEventHandler(value, "PropertyChanged");
            remove => weakEventManager.RemoveEventHandler(value, "PropertyChanged");
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter below raises a
        /// change for itself. Setters raise the event even when the value is unchanged.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
            weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(propertyName), "PropertyChanged");

        public bool ButtonVisible
        {
            get => buttonVisible;
            set
            {
                buttonVisible = value;
                OnPropertyChanged();
            }
        }

        public bool SpinnerVisible
        {
            get => spinnerVisible;
            set
            {
                spinnerVisible = value;
                OnPropertyChanged();
            }
        }

        public string OldPassword
        {
            get => oldPassword;
            set
            {
                oldPassword = value;
                OnPropertyChanged();
            }
        }

        public string NewPassword
        {
            get => newPassword;
            set
            {
                newPassword = value;
                OnPropertyChanged();
            }
        }

        public string ConfirmPassword
        {
            get => confirmPassword;
            set
            {
                confirmPassword = value;
                OnPropertyChanged();
            }
        }

        public INavigation Navigation { get; set; }

        public ICommand SavePasswordCommand { get; protected set; }

        // *****************************************************************
        public AccountSecurityViewModel(INavigation navigation)
        {
            Navigation = navigation;

            ButtonVisible = true;
            SpinnerVisible = false;

            SavePasswordCommand = new AsyncCommand(UpdatePassword);

            // Starting from empty strings rather than null keeps the comparisons and
            // NewPassword.Length in UpdatePassword from meeting null on a fresh form.
            OldPassword = "";
            NewPassword = "";
            ConfirmPassword = "";
        }

        // *****************************************************************

        private async Task UpdatePassword()
        {
            // The button is swapped for the spinner before any check, so every early return below
            // goes through ClearForms to swap them back.
            ButtonVisible = false;
            SpinnerVisible = true;
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await Application.Current.MainPage.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");
                ClearForms();
                return;
            }

            // Mismatch is checked before length, so a short password typed differently in the two
            // boxes is reported as a mismatch.
            if (NewPassword != ConfirmPassword)
            {
                await Application.Current.MainPage.DisplayAlert("No Match", "The new password and confirmation password do not match.", "OK");
                ClearForms();
                return;
            }

            // Bounds are inclusive: 8 and 32 characters pass, while 7 or 33 are rejected.
            if (NewPassword.Length < 8 || NewPassword.Length > 32)
            {
                await Application.Current.MainPage.DisplayAlert("Password Requirements", "The password must be at least 8 characters but no more than 32 characters.", "OK");
                ClearForms();
                return;
            }

            HttpResponseMessage response = new HttpResponseMessage();
            string Username = await SecureStorage.GetAsync("username_key");
            string Token = await SecureStorage.GetAsync("token_key");
            string responseString = "none";
            string newTokenResponse = "none";

            try
            {
                response = await TalkToServer.ChangeEmailOrPassword(Token, Username, "Password", OldPassword, NewPassword, "NONE");

                // A non-success status gets a generic alert, and the body is read only for success
                // codes. Exceptions from the call or the read land in the catch, which shows the
                // exception text.
                if (response.IsSuccessStatusCode)
                {
                    responseString = response.Content.ReadAsStringAsync().Result.ToString();
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Server Issue", "The app had a problem talking to the server.", "OK");
                    ClearForms();
                    return;
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Message", ex.ToString(), "OK");
                ClearForms();
                return;
            }

            //  Save the password only if the change was successful
            if (responseString == "The password has been successfully changed.")
            {
                // Reached only when the body equals the success sentence word for word. The new
                // password replaces the stored one, and the token is taken from the first
                // X-SKPToken header value.
                await SecureStorage.SetAsync("password_key", NewPassword);
                if (response.Headers.TryGetValues("X-SKPToken", out var values))
                {
                    newTokenResponse = values.First();
                }
                await SecureStorage.SetAsync("token_key", newTokenResponse);
            }
            // This runs for both outcomes. The server's own text is displayed and Shell pops back
            // even when nothing was stored.
            await Application.Current.MainPage.DisplayAlert("Message", responseString, "OK");
            await Shell.Current.GoToAsync("..");

        }

        /// <summary>
        /// Resets the form after a rejected or failed attempt by restoring the button, hiding the
        /// spinner and blanking all three password fields, so the user re-enters everything.
        /// </summary>
        public void ClearForms()
        {
            ButtonVisible = true;
            SpinnerVisible = false;
            OldPassword = "";
            NewPassword = "";
            ConfirmPassword = "";
        }
    }
}
