/*
 * Runs online account setup for an existing member, who enters a username, the password twice, an
 * SKP or PMB number and the word shown in a graphic. ToSetup validates these locally, then asks
 * the server whether the username and number are acceptable and expects the linked email address
 * back. After the user confirms, CreateAccount asks the server to create the account and returns
 * to the login page. ButtonVisible and SpinnerVisible swap while requests run and are restored on
 * each server or exception failure and on cancel. Server and exception text is shown in alerts,
 * some of it cut to 100 characters.
 */
using AsyncAwaitBestPractices.MVVM;
using IxbeVan.Helpers;
using IxbeVan.Views.Login;
using Microsoft.Maui.Networking;
using System.ComponentModel;
using System.Net.Http;
using System.Windows.Input;

namespace IxbeVan.ViewModels.Login
{
    class NewMemberExtViewModel : INotifyPropertyChanged
    {
        readonly WeakEventManager weakEventManager = new WeakEventManager();

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add => weakEventManager.AddEventHandler(value);
            remove => weakEventManager.RemoveEventHandler(value);
        }

        private string _username;
        public string Username
        {
            get
            {
                return _username;
            }

            set
            {
                _username = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(Username)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        private string _password;
        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                _password = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(Password)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        private string _confirmPassword;
        public string ConfirmPassword
        {
            get
            {
                return _confirmPassword;
            }

            set
            {
                _confirmPassword = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(ConfirmPassword)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        private string _skpNumber;
        public string SKPNumber
        {
            get
            {
                return _skpNumber;
            }

            set
            {
                _skpNumber = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(SKPNumber)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        private string _pmbNumber;
        public string PMBNumber
        {
            get
            {
                return _pmbNumber;
            }

            set
            {
                _pmbNumber = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(PMBNumber)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        private string _escapees;
        public string Escapees
        {
            get
            {
                return _escapees;
            }

            set
            {
                _escapees = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(Escapees)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        bool spinnerVisible;
        public bool SpinnerVisible
        {
            get { return spinnerVisible; }
            set { spinnerVisible = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(SpinnerVisible)), nameof(INotifyPropertyChanged.PropertyChanged)); }
        }

        bool buttonVisible;
        public bool ButtonVisible
        {
            get { return buttonVisible; }
            set { buttonVisible = value; weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(ButtonVisible)), nameof(INotifyPropertyChanged.PropertyChanged)); }
        }

        public ICommand SetUpCommand { get; protected set; }
        public ICommand BackToLoginCommand { get; protected set; }
        public NewMemberExtViewModel()
        {
            SetUpCommand = new AsyncCommand(ToSetup);
            BackToLoginCommand = new Command(ToLogin);

            ButtonVisible = true;
            SpinnerVisible = false;
            // Init sets every text field to an empty string, so the Length and ToUpper calls in
            // ToSetup start from non-null values.
            Init();
        }
        public void Init()
        {
            // Reset the fields
            Username = "";
            Password = "";
            ConfirmPassword = "";
            SKPNumber = "";
            PMBNumber = "";
            Escapees = "";
        }
        /// <summary>
        /// Local checks don't stop at the first failure: each failing check overwrites
        /// strFailureMessage, so only the last failing one in source order is shown. For example,
        /// username "abc" with password "short" fails both length checks, and the later username
        /// message wins.
        /// </summary>
        public async Task ToSetup()
        {
            // Separation of error and information messages
            var strFailureMessage = "";

            // Filled from the server's reply only after the Email: prefix check, and stays empty
            // until then.
            var varEmail = "";

            // <PREVENT>

            // Validate internet is up
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await Application.Current.Windows[0].Page.DisplayAlert($"No Internet", $"You need internet access to use this feature.", $"OK");
                return; // Short-circuit
            }

            // Verify username is filled
            if (string.IsNullOrEmpty(Username))
                strFailureMessage = "Username is a required field.";

            // Verify password is filled
            if (string.IsNullOrEmpty(Password))
                strFailureMessage = "Password is a required field.";

            // Verify password is filled
            if (string.IsNullOrEmpty(ConfirmPassword))
                strFailureMessage = "Password confirmation is a required field.";

            // Verify passwords match
            if (Password != ConfirmPassword)
                strFailureMessage = "Passwords do not match.";

            // Verify at least password length minimum
            if (Password.Length < 8)
                strFailureMessage = "Minimum password length is 8 characters.";

            // Verify at least username length minimum
            if (Username.Length < 5)
                strFailureMessage = "Minimum username length is 5 characters.";

            // Verify maximum password length
            if (Password.Length > 32)
                strFailureMessage = "Maximum password length is 32 characters.";

            // Verify maximum username length
            if (Username.Length > 32)
                strFailureMessage = "Maximum username length is 32 characters.";

            // Verify human word
            if (Escapees.ToUpper() != "ESCAPEES")
                strFailureMessage = "Captcha Error: Please type in the word from the graphic.";

            // Verify valid SKPNumber
            if (string.IsNullOrEmpty(SKPNumber) && string.IsNullOrEmpty(PMBNumber))
                strFailureMessage = "A SKP Number or PMB Number is required to proceed.";

            // A filled SKP or PMB number must parse as an int. "12345" passes, while "12a" fails,
            // as does "3000000000", which is above int.MaxValue. int.TryParse also accepts a sign
            // or surrounding spaces.
            int intSKPTest;
            if (SKPNumber.Length > 0)
                if (!int.TryParse(SKPNumber, out intSKPTest))
                    strFailureMessage = "SKP number must be numeric.";

            int intPMBTest;
            if (PMBNumber.Length > 0)
                if (!int.TryParse(PMBNumber, out intPMBTest))
                    strFailureMessage = "PMB number must be numeric.";

            // If any of the above are not true, do not proceed
            if (strFailureMessage.Length != 0)
            {
                // Local failures return before the button is hidden, so nothing needs restoring
                // here.
                await Application.Current.Windows[0].Page.DisplayAlert($"Problem Message", strFailureMessage, "OK");
                return; // Short-circuit
            }

            // </PREVENT>

            ButtonVisible = false;
            SpinnerVisible = true;

            // When both numbers are filled, SKP wins: SKP "12345" with PMB "678" gives
            // "SKP:12345". Only an empty SKP field sends "PMB:" plus the PMB number.
            var strSKPorPMB = "";
            // Decide on which web-service to call
            strSKPorPMB = SKPNumber.Length == 0 ? "PMB:" + PMBNumber : "SKP:" + SKPNumber;

            var response = new HttpResponseMessage();
            
            // Validate that all the items passed to the web-services are correct
            string responseString = "none";
            int errorCheck = 0;
            Exception handledException = null;
            try
            {
                // responseString starts as "none" and is replaced by the body on both success and
                // error statuses. On an error status, the body and at most 100 characters of the
                // status name are shown before returning.
                response = await TalkToServer.CheckUsernameAndSKP(Username, strSKPorPMB);

                // .Result waits for the body; the same read happens on both branches.
                if (response.IsSuccessStatusCode)
                {
                    responseString = response.Content.ReadAsStringAsync().Result.ToString();
                }
                else
                {
                    responseString = response.Content.ReadAsStringAsync().Result.ToString();
                    var strStatusCode = response.StatusCode.ToString();
                    await Application.Current.Windows[0].Page.DisplayAlert(
                        "Server Issue (Checks)",
                        "The app had a problem talking to the server.\n" + responseString + "\n" + strStatusCode.Substring(0, Math.Min(100, strStatusCode.Length)),
                        "OK"
                    );

                    ButtonVisible = true;
                    SpinnerVisible = false;

                    return; // Short-circuit
                }
            }
            catch (Exception e)
            {
                handledException = e;
                errorCheck = 1;
            }
            // An exception from the request or the body read sets errorCheck to 1. The switch then
            // shows the full exception text, restores the button and stops.
            switch (errorCheck)
            {
                case 1:
                    await Application.Current.Windows[0].Page.DisplayAlert("Message", handledException.ToString(), "OK");
                    ButtonVisible = true;
                    SpinnerVisible = false;
                    return; // Short-circuit
            }


            // Validate the responseString
            if (responseString.StartsWith("Email:"))
            {
                // Takes everything after the six-character Email: prefix, so a reply of "Email:"
                // followed by 20 characters leaves those 20 characters in varEmail. The only later
                // test is that an @ is present.
                varEmail = responseString.Substring(6, responseString.Length - 6);

                if (varEmail.IndexOf('@') == -1)
                    strFailureMessage = "The email address linked to this SKP/PMB number is not valid. Please contact Member Services at 555-555-0100.";
            }
            else
            {
                // Any reply without the Email: prefix is shown to the user as the failure message.
                strFailureMessage = responseString;
            }

            // A failure from either the email test or the server text restores the button and
            // spinner, which the local validation never hid.
            if (strFailureMessage.Length != 0)
            {
                await Application.Current.Windows[0].Page.DisplayAlert(
                    "Message", 
                    strFailureMessage,
                    "OK"); 

                ButtonVisible = true;
                SpinnerVisible = false;

                return; // Short-circuit
            }

            // The user must confirm: Create Account continues to CreateAccount with the extracted
            // email, and Cancel restores the button and spinner.
            var strMessage = "Click to create your online account.\nAn email will be sent to:\n\n" + varEmail + "\n\nIt contains a link you need to follow for you to validate your online account creation.";
            if(await Application.Current.Windows[0].Page.DisplayAlert(
                "Create Online Account",
                strMessage,
                "Create Account",
                "Cancel"))
            {
                await CreateAccount(varEmail);
            }    
            else
            {
                ButtonVisible = true;
                SpinnerVisible = false;
            }
        }
        /// <summary>
        /// Sends the username, password, email and the same SKP-or-PMB value ToSetup built, again
        /// preferring SKP when both are filled. An error status shows the status and the first 100
        /// characters of the body, and an exception shows the first 100 characters of its text.
        /// Both restore the button and stop; success shows the server's reply and returns to the
        /// login page.
        /// </summary>
        public async Task CreateAccount(string Email)
        {
            var response = new HttpResponseMessage();

            // Validate that all the items passed to the web-services are correct
            string responseString = "none";
            int errorCheck = 0;
            Exception handledException = null;
            try
            {
                response = await TalkToServer.CreateOnlineAccount(Username, Password, Email, SKPNumber.Length == 0 ? "PMB:" + PMBNumber : "SKP:" + SKPNumber);

                if (response.IsSuccessStatusCode)
                    responseString = response.Content.ReadAsStringAsync().Result.ToString();
                else
                {
                    responseString = response.Content.ReadAsStringAsync().Result.ToString();
                    // Math.Min keeps Substring in range for short bodies, so a 40-character body
                    // is shown whole.
                    var strFailureMessage = "The app had a problem talking to the server.\n" + response.StatusCode.ToString() + "\n" + responseString.Substring(0, Math.Min(100, responseString.Length));
                    await Application.Current.Windows[0].Page.DisplayAlert("Server Issue (Creating Account)", strFailureMessage, "OK");

                    ButtonVisible = true;
                    SpinnerVisible = false;

                    return; // Short-circuit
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
                    var strException = handledException.ToString();
                    await Application.Current.Windows[0].Page.DisplayAlert("Error Message", "There was a problem with the server.\n" + strException.Substring(0, Math.Min(100, strException.Length)), "OK");
                    ButtonVisible = true;
                    SpinnerVisible = false;
                    return; // Short-circuit
            }

            await Application.Current.Windows[0].Page.DisplayAlert("Account Created", responseString, "OK");

            // Return to login page 
            ToLogin();
        }
        //////// these other voids contain no dummy checks
        public void ToLogin()
        {
            Application.Current.Windows[0].Page = new LoginPage();
        }
    }
}
