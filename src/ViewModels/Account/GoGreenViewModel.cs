/*
 * Backs the Go Green settings page, where two checkboxes are sent to the server and then mirrored
 * into the cached club info. SaveGoGreenInfo checks connectivity and reads the username and token
 * from secure storage and the cached JSON under clubinfo_key. It then passes the SKPNUMBER and
 * both flags as "True"/"False" strings to TalkToServer.ChangeGoGreenSettings. A success status is
 * enough to count as saved, after which the cache is rewritten and the page navigates back.
 * Failures show an alert and restore the button.
 */
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using IxbeVan.Helpers;
using AsyncAwaitBestPractices.MVVM;
using MonkeyCache.FileStore;

namespace IxbeVan.ViewModels.Account
{

    internal class GoGreenViewModel : INotifyPropertyChanged
    {

        bool buttonVisible;
        bool spinnerVisible;
        bool noMagazineCheck;
        bool noMaterialsCheck;

        /// <summary>
        /// Weak subscriptions let a bound page be collected without unsubscribing from this view
        /// model.
        /// </summary>
        readonly Microsoft.Maui.WeakEventManager weakEventManager = new Microsoft.Maui.WeakEventManager();

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add => weakEventManager.AddEventHandler(value, "PropertyChanged");
            remove => weakEventManager.RemoveEventHandler(value, "PropertyChanged");
        }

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

        public bool NoMagazineCheck
        {
            get => noMagazineCheck;
            set
            {
                noMagazineCheck = value;
                OnPropertyChanged();
            }
        }

        public bool NoMaterialsCheck
        {
            get => noMaterialsCheck;
            set
            {
                noMaterialsCheck = value;
                OnPropertyChanged();
            }
        }

        public INavigation Navigation { get; set; }

        public ICommand SaveCommand { get; protected set; }

        // *****************************************************************
        public GoGreenViewModel(INavigation navigation)
        {
            Navigation = navigation;

            ButtonVisible = true;
            SpinnerVisible = false;

            // The constructor does not read the cache, so both checkboxes start false until the
            // page or its binding sets them.
            SaveCommand = new AsyncCommand(SaveGoGreenInfo);
        }

        // *****************************************************************

        private async Task SaveGoGreenInfo()
        {
            // This check runs before the spinner is shown, so returning here needs no visibility
            // reset.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await Application.Current.MainPage.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");
                return;
            }

            HttpResponseMessage response = new HttpResponseMessage();
            string Username = await SecureStorage.GetAsync("username_key");
            string Token = await SecureStorage.GetAsync("token_key");
            // Read before the call because the request needs CLUBINFO.SKPNUMBER. The same object
            // is modified and stored again after success.
            var clubInfoJson = Barrel.Current.Get<System.Text.Json.Nodes.JsonObject>(key: "clubinfo_key");

            ButtonVisible = false;
            SpinnerVisible = true;
            try
            {
                response = await TalkToServer.ChangeGoGreenSettings(Token, Username, clubInfoJson["CLUBINFO"]["SKPNUMBER"].ToString(), NoMagazineCheck.ToString(), NoMaterialsCheck.ToString());

                // Only the status code decides success. The body is read into a local that nothing
                // uses.
                if (response.IsSuccessStatusCode)
                {
                    string responseString = response.Content.ReadAsStringAsync().Result.ToString();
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
           
            await Application.Current.MainPage.DisplayAlert("Message", "Your Go Green Settings have been successfully updated.", "OK");

            // bool.ToString gives "True" or "False", the same strings sent to the server, so the
            // cache and the request agree.
            clubInfoJson["CLUBINFO"]["NOPRINTEDMAGAZINE"] = NoMagazineCheck.ToString();
            clubInfoJson["CLUBINFO"]["NOPRINTEDDOCUMENTS"] = NoMaterialsCheck.ToString();
            // Adding under the same key replaces the cached object and starts a fresh 30-day
            // expiry.
            Barrel.Current.Add<System.Text.Json.Nodes.JsonObject>(key: "clubinfo_key", data: clubInfoJson, expireIn: TimeSpan.FromDays(30));
                        
            await Shell.Current.GoToAsync("..");

        }
    }

}
