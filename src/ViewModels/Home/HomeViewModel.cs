/*
 * Drives the home page from the club information that login cached under clubinfo_key.
 * Construction starts Init, which turns three cached fields into image-visibility flags, reports
 * the device's push subscription state to the server, and then applies push tags parsed from the
 * cached data. Setters raise PropertyChanged through a WeakEventManager so bound views refresh.
 * LogoutCommand clears the stored login state and the cache, then shows the login page.
 */
using AsyncAwaitBestPractices.MVVM;
using CommunityToolkit.Maui.Alerts;
using IxbeVan.Helpers;
using IxbeVan.Views.Login;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using MonkeyCache.FileStore;
using OneSignalSDK.DotNet;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows.Input;

namespace IxbeVan.ViewModels.Home
{
    class HomeViewModel : INotifyPropertyChanged
    {
        readonly WeakEventManager weakEventManager = new WeakEventManager();

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add => weakEventManager.AddEventHandler(value);
            remove => weakEventManager.RemoveEventHandler(value);
        }

        bool _xscaperImageVisible;
        public bool XscaperImageVisible
        {
            get { return _xscaperImageVisible; }
            set { _xscaperImageVisible = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(XscaperImageVisible)), nameof(INotifyPropertyChanged.PropertyChanged)); }
        }

        bool _lifetimeImageVisible;
        public bool LifetimeImageVisible
        {
            get { return _lifetimeImageVisible; }
            set { _lifetimeImageVisible = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(LifetimeImageVisible)), nameof(INotifyPropertyChanged.PropertyChanged)); }
        }

        bool _veteranImageVisible;
        public bool VeteranImageVisible
        {
            get { return _veteranImageVisible; }
            set { _veteranImageVisible = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(VeteranImageVisible)), nameof(INotifyPropertyChanged.PropertyChanged)); }
        }

        public ICommand LogoutCommand { get; protected set; }

        public HomeViewModel()
        {
            LogoutCommand = new AsyncCommand(ToLogout);

            // A constructor can't await, so Init runs inside an async lambda. The constructor
            // returns before Init finishes, and the lambda's catch shows any exception from Init
            // in an alert, such as a missing key in the cached data.
            Action InitAction = async () =>
            {
                try { await Init(); }
                catch (Exception e) { await Application.Current.Windows[0].Page.DisplayAlert("Message", e.ToString(), "OK"); }
            };
            InitAction();
        }
        public async Task ToLogout()
        {
            // Stores "0", the same value LoginViewModel writes when the box is unchecked. It then
            // empties the cached club information and removes the stored auto info, username,
            // password and token before the login page replaces the current page.
            await SecureStorage.SetAsync(key: "keepmeloggedin_key", "0");
            Barrel.Current.Empty("clubinfo_key"); // Empty the whole thing in the store, not just the expired
            SecureStorage.Remove(key: "autoinfo_key");
            SecureStorage.Remove(key: "username_key");
            SecureStorage.Remove(key: "password_key");
            SecureStorage.Remove(key: "token_key");

            Application.Current.Windows[0].Page = new LoginPage();
        }
        public async Task Init()
        {
            // Reads the object that LoginViewModel.FinalLogging cached after removing TOKEN. A
            // null result makes the indexing below throw, and the constructor's catch reports it.
            JsonObject clubInfoJson = Barrel.Current.Get<JsonObject>(key: "clubinfo_key");

            var SKPNumber = clubInfoJson["CLUBINFO"]["SKPNUMBER"].ToString();
            // Each flag is an exact, case-sensitive comparison with the text True. For DEXP only
            // the first three characters are checked: "LIFE" gives "LIF" and so true, while a
            // value shorter than three characters makes Substring throw.
            XscaperImageVisible = (clubInfoJson["CLUBINFO"]["XSCAPER"].ToString() == "True") ? true : false;
            LifetimeImageVisible = (clubInfoJson["CLUBINFO"]["DEXP"].ToString().Substring(0, 3) == "LIF") ? true : false;
            VeteranImageVisible = (clubInfoJson["CLUBINFO"]["MILITARYVETERAN"].ToString() == "True") ? true : false;
            
            await GetSubscriptionIDandLogIt(SKPNumber);

            Dictionary<string, string> tagDict = StringToDictionary(clubInfoJson["ONESIGNALTAGS"].ToString());
            OneSignal.User.AddTags(tagDict);
        }
        /// <summary>
        /// Saves the current push subscription ID under onesignal_subscription_id, then reports
        /// subscribe or unsubscribe depending on whether the user is opted in.
        /// </summary>
        public async Task GetSubscriptionIDandLogIt(string skpNumber)
        {
            var subscriptionId = OneSignal.User.PushSubscription.Id;
            var device = Microsoft.Maui.Devices.DeviceInfo.Model;

            await SecureStorage.SetAsync("onesignal_subscription_id", subscriptionId);

            if (OneSignal.User.PushSubscription.OptedIn)
                await SendOneSignalSubscriptionLogger(subscriptionId, "subscribe", device, skpNumber);
            else
                await SendOneSignalSubscriptionLogger(subscriptionId, "unsubscribe", device, skpNumber); ;
        }
        public async Task SendOneSignalSubscriptionLogger(string subscriptionId, string Action, string Device, string skpNumber)
        {
            // Failures are shown, not thrown. An error status gives two alerts, the generic
            // message and then the status code. A caught exception is kept in handledException and
            // shown after the try block.
            var response = new HttpResponseMessage();
            int errorCheck = 0;
            Exception handledException = null;
            try
            {
                response = await TalkToServer.OneSignalSubscriptionLogger(skpNumber, subscriptionId, Action, Device);

                if (response.IsSuccessStatusCode)
                    response.Content.ReadAsStringAsync().Result.ToString();
                else
                {
                    await Application.Current.Windows[0].Page.DisplayAlert("Message", "The app had a problem talking to the server.", "OK");
                    await Application.Current.Windows[0].Page.DisplayAlert("Message", response.StatusCode.ToString(), "OK");
                }
            }
            catch (Exception e)
            {
                handledException = e;
                errorCheck = 1;
            }
            switch (errorCheck)
            {
                case 1:
                    await Application.Current.Windows[0].Page.DisplayAlert("Message", handledException.ToString(), "OK");
                    return; // Short-circuit
            }
        }
        /// <summary>
        /// Splits on | into pairs and each pair on ~ into key and value, so "a~1|b~2" yields {a: 1,
        /// b: 2}. Anything after a second ~ is ignored. A pair without ~, including the single pair
        /// an empty string gives, throws IndexOutOfRangeException, and a repeated key makes Add
        /// throw ArgumentException.
        /// </summary>
        public static Dictionary<string, string> StringToDictionary(string TagString)
        {
            Dictionary<string, string> dictTags = new Dictionary<string, string>();
            string[] TagArray = TagString.Split('|');
            foreach(string pair in TagArray)
            {
                string[] TagParts = pair.Split('~');
                dictTags.Add(TagParts[0], TagParts[1]);
            }

            return dictTags;
        }
    }
}
