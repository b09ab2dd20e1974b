/*
 * Backs the account update form. The constructor calls Init, which blanks every text field and
 * sets the three checkboxes from the cached club info, so a blank text field means "keep the
 * current value". SaveAccountInfo checks connectivity, substitutes "NONE" for each blank field and
 * encodes the checkboxes as "True"/"False" or "Y"/"N" strings. It sends all of this with the
 * stored token and username to TalkToServer.ChangeAccountInfo. Only an exact thank-you HTML reply
 * counts as success, and then the non-blank fields and all three flags are written back to the
 * cached club info before navigating back.
 */
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MonkeyCache.FileStore;
using IxbeVan.Helpers;
using AsyncAwaitBestPractices.MVVM;

namespace IxbeVan.ViewModels.Account
{

    internal class UpdateViewModel : INotifyPropertyChanged
    {

        bool buttonVisible;
        bool spinnerVisible;
        string email;
        string phoneNumber;
        string streetOne;
        string streetTwo;
        string city;
        string state;
        string zip;
        bool xscaperCheck;
        bool nameDirectoryCheck;
        bool emailDirectoryCheck;
        string comments;

        /// <summary>
        /// Weak subscriptions let a bound page be collected without unsubscribing.
        /// </summary>
        readonly Microsoft.Maui.WeakEventManager weakEventManager = new Microsoft.Maui.WeakEventManager();

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add => weakEventManager.AddEventHandler(value, "PropertyChanged");
            remove => weakEventManager.RemoveEventHandler(value, "PropertyChanged");
        }

        /// <summary>
        /// CallerMemberName supplies the property name, and every setter raises a change even when
        /// the value is unchanged.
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

        public string Email
        {
            get => email;
            set
            {
                email = value;
                OnPropertyChanged();
            }
        }

        public string PhoneNumber
        {
            get => phoneNumber;
            set
            {
                phoneNumber = value;
                OnPropertyChanged();
            }
        }

        public string StreetOne
        {
            get => streetOne;
            set
            {
                streetOne = value;
                OnPropertyChanged();
            }
        }

        public string StreetTwo
        {
            get => streetTwo;
            set
            {
                streetTwo = value;
                OnPropertyChanged();
            }
        }

        public string City
        {
            get => city;
            set
            {
                city = value;
                OnPropertyChanged();
            }
        }

        public string State
        {
            get => state;
            set
            {
                state = value;
                OnPropertyChanged();
            }
        }

        public string Zip
        {
            get => zip;
            set
            {
                zip = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Mirrors CLUBINFO.XSCAPER, stored as "True"/"False", while the two directory checks below
        /// use "Y"/"N" instead.
        /// </summary>
        public bool XscaperCheck
        {
            get => xscaperCheck;
            set
            {
                xscaperCheck = value;
                OnPropertyChanged();
            }
        }

        public bool NameDirectoryCheck
        {
            get => nameDirectoryCheck;
            set
            {
                nameDirectoryCheck = value;
                OnPropertyChanged();
            }
        }

        public bool EmailDirectoryCheck
        {
            get => emailDirectoryCheck;
            set
            {
                emailDirectoryCheck = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sent with the request but never written into the cache.
        /// </summary>
        public string Comments
        {
            get => comments;
            set
            {
                comments = value;
                OnPropertyChanged();
            }
        }

        public INavigation Navigation { get; set; }

        public ICommand SaveCommand { get; protected set; }

        // *****************************************************************
        public UpdateViewModel(INavigation navigation)
        {
            Navigation = navigation;

            ButtonVisible = true;
            SpinnerVisible = false;

            SaveCommand = new AsyncCommand(SaveAccountInfo);

            // Init indexes into the cached CLUBINFO object with no null checks, so the cache entry
            // must already hold XSCAPER, DIRLIST and EMAILDIR when this view model is built.
            Init();
        }

        /// <summary>
        /// Public and repeatable: calling it again discards anything typed and reloads the flags
        /// from the cache.
        /// </summary>
        public void Init()
        {
            var clubInfoJson = Barrel.Current.Get<System.Text.Json.Nodes.JsonObject>(key: "clubinfo_key");

            Email = "";
            PhoneNumber = "";
            StreetOne = "";
            StreetTwo = "";
            City = "";
            State = "";
            Zip = "";
            Comments = "";
            // These are exact, case-sensitive matches, where XSCAPER must be "True" and DIRLIST
            // and EMAILDIR must be "Y". Any other value, such as "true" or "N", leaves the box
            // unchecked.
            XscaperCheck = clubInfoJson["CLUBINFO"]["XSCAPER"].ToString() == "True" ? true : false;
            NameDirectoryCheck = clubInfoJson["CLUBINFO"]["DIRLIST"].ToString() == "Y" ? true : false;
            EmailDirectoryCheck = clubInfoJson["CLUBINFO"]["EMAILDIR"].ToString() == "Y" ? true : false;
        }

        // *****************************************************************

        private async Task SaveAccountInfo()
        {
            // Checked before the spinner is shown, so returning here needs no visibility reset.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await Application.Current.MainPage.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");
                return;
            }

            HttpResponseMessage response = new HttpResponseMessage();
            string Token = await SecureStorage.GetAsync("token_key");
            string Username = await SecureStorage.GetAsync("username_key");
            var clubInfoJson = Barrel.Current.Get<System.Text.Json.Nodes.JsonObject>(key: "clubinfo_key");
            // The SKP number and the first email come from the cache, and the form's Email goes
            // out as the second email.
            string CurrentSKPNumber = clubInfoJson["CLUBINFO"]["SKPNUMBER"].ToString();
            // Blank fields become the literal "NONE" for the server. For example, City left empty
            // and Zip set to "12345" send City "NONE" and Zip "12345".
            string CurrentStreet1 = String.IsNullOrEmpty(StreetOne) ? "NONE" : StreetOne;
            string CurrentStreet2 = String.IsNullOrEmpty(StreetTwo) ? "NONE" : StreetTwo;
            string CurrentCity = String.IsNullOrEmpty(City) ? "NONE" : City;
            string CurrentState = String.IsNullOrEmpty(State) ? "NONE" : State;
            string CurrentZip = String.IsNullOrEmpty(Zip) ? "NONE" : Zip;
            string CurrentPhoneNumber = String.IsNullOrEmpty(PhoneNumber) ? "NONE" : PhoneNumber;
            string CurrentEmailOne = clubInfoJson["CLUBINFO"]["EMAIL"].ToString();
            string CurrentEmailTwo = String.IsNullOrEmpty(Email) ? "NONE" : Email;
            // For example, NameDirectoryCheck true with both other checks false sends Xscaper
            // "False", directory listing "Y" and email directory "N".
            string CurrentXscaper = XscaperCheck ? "True" : "False";
            string CurrentdirectoryListing = NameDirectoryCheck ? "Y" : "N";
            string CurrentEmailDirectoryListing = EmailDirectoryCheck ? "Y" : "N";
            string CurrentComments = String.IsNullOrEmpty(Comments) ? "NONE" : Comments;

            string responseString = "none";

            ButtonVisible = false;
            SpinnerVisible = true;

            try
            {
                // Argument order differs from the order of the locals above. The directory listing
                // flag comes before the emails, and the email-directory and Xscaper flags come
                // after them.
                response = await TalkToServer.ChangeAccountInfo(Token, Username, CurrentSKPNumber, CurrentStreet1, CurrentStreet2, CurrentCity, CurrentState, CurrentZip, CurrentPhoneNumber, CurrentdirectoryListing, CurrentEmailOne, CurrentEmailTwo, CurrentEmailDirectoryListing, CurrentXscaper, CurrentComments);

                if (response.IsSuccessStatusCode)
                {
                    responseString = response.Content.ReadAsStringAsync().Result.ToString();
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Message", "The app had a problem talking to the server.", "OK");
                    ButtonVisible = true;
                    SpinnerVisible = false;
                    return;
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Message", ex.ToString(), "OK");
                ButtonVisible = true;
                SpinnerVisible = false;
                return;
            }

            // A success status alone is not enough. The body must match this HTML text exactly, or
            // the user is warned and the cache is left untouched.
            if (responseString != "<h3>Thank you!  Your message has been sent.</h3>")
            {
                await Application.Current.MainPage.DisplayAlert("Warning!", "An unknown error prevented your changes from being sent.  Please call Member Services at 555-555-0100.", "OK");
                ButtonVisible = true;
                SpinnerVisible = false;
                return;
            }

            // Only fields the user filled in overwrite the cache, matching the "NONE" sent for
            // blanks. Continuing the example, CITY keeps its old value while ZIP becomes "12345".
            // A typed Email replaces the cached EMAIL, which is the value sent as the first email
            // on the next save.
            if (Email != "")
            {
                clubInfoJson["CLUBINFO"]["EMAIL"] = Email;
            }
            if (PhoneNumber != "")
            {
                clubInfoJson["CLUBINFO"]["PHONENUMBER"] = PhoneNumber;
            }
            if (StreetOne != "")
            {
                clubInfoJson["CLUBINFO"]["STREET1"] = StreetOne;
            }
            if (StreetTwo != "")
            {
                clubInfoJson["CLUBINFO"]["STREET2"] = StreetTwo;
            }
            if (City != "")
            {
                clubInfoJson["CLUBINFO"]["CITY"] = City;
            }
            if (State != "")
            {
                clubInfoJson["CLUBINFO"]["STATE"] = State;
            }
            if (Zip != "")
            {
                clubInfoJson["CLUBINFO"]["ZIP"] = Zip;
            }
            // The flags are written unconditionally in the same string forms Init reads, so
            // reopening the form shows the saved state.
            clubInfoJson["CLUBINFO"]["XSCAPER"] = XscaperCheck ? "True" : "False";
            clubInfoJson["CLUBINFO"]["DIRLIST"] = NameDirectoryCheck ? "Y" : "N";
            clubInfoJson["CLUBINFO"]["EMAILDIR"] = EmailDirectoryCheck ? "Y" : "N";
            // Adding again under clubinfo_key replaces the entry and restarts the 30-day expiry.
            Barrel.Current.Add<System.Text.Json.Nodes.JsonObject>(key: "clubinfo_key", data: clubInfoJson, expireIn: TimeSpan.FromDays(30));

            await Application.Current.MainPage.DisplayAlert("Message", "Your account info change request has been sent.  Please note: Any changes typically take 1 business day to take effect.", "OK");
            await Shell.Current.GoToAsync("..");
        }
    }

}
