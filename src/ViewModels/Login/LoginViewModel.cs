/*
 * Runs the login page. OnSubmit checks connectivity and that both fields are filled, then requests
 * the member's club information from the server. It requires a success status, parseable JSON and
 * an all-digit SKP number before FinalLogging stores credentials and the token, caches the rest
 * and moves to the app shell. The checks hand state along in order: TheSuccessCheck fills
 * ResponseString, TheJsonCheck turns it into ClubInfoJson, and later steps read ClubInfoJson, so
 * they can't be reordered. ButtonVisible and SpinnerVisible swap while a request is in flight. The
 * remaining commands only replace the window's page.
 */
using CommunityToolkit.Maui.Alerts;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Microsoft.Maui.Storage;
using AsyncAwaitBestPractices.MVVM;
using System.ComponentModel;
using MonkeyCache.FileStore;
using IxbeVan.Views.Login;
using System.Text.Json.Nodes;
using System.Text.Json;
using IxbeVan.Helpers;
using Microsoft.Maui.Networking;
using OneSignalSDK.DotNet;
using Microsoft.AppCenter;

namespace IxbeVan.ViewModels.Login
{
    public class LoginViewModel : INotifyPropertyChanged
    {
        private readonly WeakEventManager weakEventManager = new WeakEventManager();
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add => weakEventManager.AddEventHandler(value);
            remove => weakEventManager.RemoveEventHandler(value);
        }

        private bool buttonVisible;
        private bool spinnerVisible;
        private string username;
        private string password;
        private string responseString;
        private JsonObject clubInfoJson;
        private bool keepmeloggedin;

        public bool ButtonVisible { get => buttonVisible; set { buttonVisible = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(ButtonVisible)), nameof(INotifyPropertyChanged.PropertyChanged)); } }
        public bool SpinnerVisible { get => spinnerVisible; set { spinnerVisible = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(SpinnerVisible)), nameof(INotifyPropertyChanged.PropertyChanged)); } }
        public string Username { get => username; set { username = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(Username)), nameof(INotifyPropertyChanged.PropertyChanged)); } }
        public string Password { get => password; set { password = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(Password)), nameof(INotifyPropertyChanged.PropertyChanged)); } }
        /// <summary>
        /// ResponseString and ClubInfoJson raise no change notification; they only carry data
        /// between the login checks.
        /// </summary>
        public string ResponseString { get => responseString; set { responseString = value; } }
        public JsonObject ClubInfoJson { get => clubInfoJson; set { clubInfoJson = value; } }
        public bool KeepMeLoggedIn { get => keepmeloggedin; set { keepmeloggedin = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(KeepMeLoggedIn)), nameof(INotifyPropertyChanged.PropertyChanged)); } }
        public ICommand SubmitCommand { get; protected set; }
        public ICommand ForgotCommand { get; protected set; }  
        public ICommand NonMemberCommand { get; protected set; }
        public ICommand NewMemberCommand { get; protected set; }

        /// <summary>
        /// Commands are wired and the visible fields reset. Any existing clubinfo_key cache entry
        /// is emptied, so club data from an earlier login isn't reused.
        /// </summary>
        public LoginViewModel()
        {
            SubmitCommand          = new AsyncCommand(OnSubmit);
            ForgotCommand          = new Command(ToForgot);
            NonMemberCommand       = new Command(ToNotMember);
            NewMemberCommand       = new Command(ToNewMember);

            // Reset some visible things on load page incase they are not correct
            ButtonVisible = true;
            SpinnerVisible = false;
            Username = "";
            Password = "";

            // Clear out some vars on Log-In page
            if (Barrel.Current.Exists(key: "clubinfo_key"))
                Barrel.Current.Empty(key: "clubinfo_key");
        }
        /// <summary>
        /// Each check shows its own alert and returns false, so the nested ifs stop at the first
        /// failure. With no network, for example, one alert appears and the server is never called.
        /// </summary>
        public async Task OnSubmit()
        {
            if(await TheConnectivityCheck())
                if(await TheUserAndPassCheck())
                {
                    ButtonVisible = false;
                    SpinnerVisible = true;

                    HttpResponseMessage response = new HttpResponseMessage();
                    try
                    {
                        response = await TalkToServer.GetClubInfo(Username, Password);
                    }
                    catch(Exception e)
                    {
                        // This return skips the shared reset after the response checks, so the
                        // button and spinner are restored here first.
                        await Application.Current.Windows[0].Page.DisplayAlert("Message", "There was an error talking to the server: " + e.Message, "OK");
                        ButtonVisible = true;
                        SpinnerVisible = false;
                        return; // Short-circuit
                    }

                    if (await TheSuccessCheck(response))
                        if (await TheJsonCheck(ResponseString))
                            if (await TheRegexCheck())
                            {
                                await FinalLogging();
                                Application.Current.Windows[0].Page = new AppShell();
                            }

                    // Reached after every outcome of the three response checks, success included,
                    // so the button reappears whichever check stopped the chain.
                    ButtonVisible = true;
                    SpinnerVisible = false;
                }
        }
        public async Task<bool> TheConnectivityCheck()
        {
            // Only full internet access passes; ConstrainedInternet, Local, None and Unknown all
            // count as offline.
            if(Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await Application.Current.Windows[0].Page.DisplayAlert("No Internet", "You need internet access to Log In to the app and use its features.", "OK");
                return false;
            }

            return true;
        }
        public async Task<bool> TheUserAndPassCheck()
        {
            // Null and empty values both fail, while whitespace-only values such as a single space
            // pass.
            if(Username == "" || Password == "" || Username == null || Password == null)
            {
                await Application.Current.Windows[0].Page.DisplayAlert("Invalid Entry", "Please enter a valid Usename and Password", "OK");
                return false;
            }

            return true;
        }
        public async Task<bool> TheSuccessCheck(HttpResponseMessage response)
        {
            if(response.IsSuccessStatusCode)
            {
                // Only a success status reads the body into ResponseString, which OnSubmit passes
                // to TheJsonCheck next.
                ResponseString = await response.Content.ReadAsStringAsync();
                return true;
            }
            else
            {
                await Application.Current.Windows[0].Page.DisplayAlert("Server Message", "The app had a problem talking to the server:" + response.StatusCode.ToString(), "OK");

                ButtonVisible = true;
                SpinnerVisible = false;

                return false;
            }    
        }
        public async Task<bool> TheJsonCheck(string responseString)
        {
            try
            {
                // Only JsonException is caught. The alert appends its message after the contact
                // text, and the button and spinner are restored here as well as in OnSubmit.
                ClubInfoJson = JsonSerializer.Deserialize<JsonObject>(responseString);
            }
            catch (JsonException jse)
            {
                string JSONExcMsg1 = "Some of your data is formatted incorrectly in our database and is preventing a successful login.\n\n"; // Added Manual '\n' to limit the line width
                string JSONExcMsg2 = "Please contact 555-555-0100 and let a representative know so that we can fix it!\n\nThank you\n\n";
                await Application.Current.Windows[0].Page.DisplayAlert("Invalid JSON", JSONExcMsg1 + JSONExcMsg2 + "Error Msg.\n(" + jse.Message + ")", "OK");

                ButtonVisible = true;
                SpinnerVisible = false;

                return false;
            }

            return true;
        }
        public async Task<bool> TheRegexCheck()
        {
            // The pattern needs one or more ASCII digits and nothing else: "12345" passes, while
            // "12 345", "12a" or an empty value fail.
            if(Regex.IsMatch(ClubInfoJson["CLUBINFO"]["SKPNUMBER"].ToString(),"^[0-9]+$")) 
                return true;
            else
            {
                await Application.Current.Windows[0].Page.DisplayAlert("Invalid SKP", "There is an invalid SKP number accociated with this account.", "OK");
                return false;
            }
        }
        /// <summary>
        /// Writes keepmeloggedin_key as "1" or "0" from the checkbox, then the username, password
        /// and token, before caching and identifying the user. ClubInfoJson must already hold TOKEN
        /// and CLUBINFO.SKPNUMBER.
        /// </summary>
        public async Task FinalLogging()
        {
            // Keep me logged in
            if (KeepMeLoggedIn)
                await SecureStorage.SetAsync(key: "keepmeloggedin_key", "1");
            else
                await SecureStorage.SetAsync(key: "keepmeloggedin_key", "0");

            await SecureStorage.SetAsync(key: "username_key", Username);
            await SecureStorage.SetAsync(key: "password_key", Password);
            // The token goes only to secure storage and is removed from the JSON before caching,
            // so the 30-day cache entry that HomeViewModel reads holds no token.
            await SecureStorage.SetAsync(key: "token_key", ClubInfoJson["TOKEN"].ToString());

            ClubInfoJson.Remove("TOKEN");

            // Add Monkey Cache for increased speed at max expiration
            Barrel.Current.Add(key: "clubinfo_key", ClubInfoJson, expireIn: TimeSpan.FromDays(30));

            // SKPNUMBER already passed TheRegexCheck, so the ID given to App Center and OneSignal
            // is all digits.
            string SKPNumber = ClubInfoJson["CLUBINFO"]["SKPNUMBER"].ToString();

            // Add applications center information logging
            AppCenter.SetUserId(SKPNumber);

            // Add OneSignal Identification Information and Logging
            OneSignal.Login(externalId: SKPNumber, null);
        }
        //////// these other voids contain no dummy checks
        public void ToNotMember()
        {
            Application.Current.Windows[0].Page = new NotMemberPage();
        }
        public void ToNewMember()
        {
            Application.Current.Windows[0].Page = new NewMemberPage();
        }
        public void ToForgot()
        {
            Application.Current.Windows[0].Page = new ForgotPage();
        }
    }
}
