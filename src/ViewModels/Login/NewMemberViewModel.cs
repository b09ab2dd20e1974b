/*
 * First step of new-member setup: ToSetup moves to the detail page only when full internet access
 * is available, and otherwise alerts and stays. BackToLoginCommand returns to the login page, and
 * no state is kept between calls.
 */
using AsyncAwaitBestPractices.MVVM;
using IxbeVan.Views.Login;
using Microsoft.Maui.Networking;
using System.Windows.Input;

namespace IxbeVan.ViewModels.Login
{
    class NewMemberViewModel
    {
        public ICommand SetUpCommand { get; protected set; }
        public ICommand BackToLoginCommand { get; protected set; }

        public NewMemberViewModel()
        {
            SetUpCommand = new AsyncCommand(ToSetup);
            BackToLoginCommand = new Command(ToLogin);
        }

        // Void with checks
        public async Task ToSetup()
        {
            // Validate internet is up
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // Any NetworkAccess other than Internet, ConstrainedInternet included, blocks
                // moving on.
                await Application.Current.Windows[0].Page.DisplayAlert(
                    "No Internet", 
                    "You need internet access to use this feature.", 
                    "OK");

                return; // Short-circuit
            }

            // Validation Completed - Proceed to the next page
            Application.Current.Windows[0].Page = new NewMemberExtPage(); 

            return;
        }
        // Void w/o Checks
        public void ToLogin()
        {
            Application.Current.Windows[0].Page = new LoginPage();
        }
    }
}
