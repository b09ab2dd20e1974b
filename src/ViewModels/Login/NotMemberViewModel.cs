/*
 * Serves the non-member page. The benefits and learn-more commands each open a web page in the
 * system's preferred browser after confirming full internet access, and the back command returns
 * to the login page. Without internet access an alert is shown and no browser opens.
 */
using AsyncAwaitBestPractices.MVVM;
using IxbeVan.Views.Login;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using System.Windows.Input;

namespace IxbeVan.ViewModels.Login
{
    class NotMemberViewModel
    {
        public ICommand BenefitsCommand { get; protected set; }
        public ICommand LearnMoreCommand { get; protected set; }
        public ICommand CallUsCommand { get; protected set; }
        public ICommand BackToLoginCommand { get; protected set; }
        public NotMemberViewModel()
        {
            BenefitsCommand = new AsyncCommand(ToBenefits);
            LearnMoreCommand = new AsyncCommand(ToLearnMore);
            BackToLoginCommand = new Command(ToLogin);
        }
        public async Task ToBenefits()
        {
            // Same connectivity rule as the login checks: anything other than
            // NetworkAccess.Internet counts as offline.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await Application.Current.Windows[0].Page.DisplayAlert($"No Internet", $"You need internet access to use this feature.", $"OK");
                return; // Short-circuit
            }

            // SystemPreferred opens the page in the platform's in-app system browser where one
            // exists, otherwise in the default browser.
            await Browser.OpenAsync("https://club.example/benefits/", BrowserLaunchMode.SystemPreferred);
        }
        public async Task ToLearnMore()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await Application.Current.Windows[0].Page.DisplayAlert($"No Internet", $"You need internet access to use this feature.", $"OK");
                return; // Short-circuit
            }

            await Browser.OpenAsync("https://mailservice.example/how-mail-forwarding-service-works/", BrowserLaunchMode.SystemPreferred);
        }
        // All the Voids contain no dummy checks
        public void ToLogin()
        {
            Application.Current.Windows[0].Page = new LoginPage();
        }
    }
}
