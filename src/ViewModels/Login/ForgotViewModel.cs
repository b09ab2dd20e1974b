/*
 * Drives the forgot-password screen's two buttons by swapping the root page of the first app
 * window. RecoverCommand moves on to ForgotExtPage only when the device reports internet access,
 * otherwise it shows an alert and stays put; BackToLoginCommand always installs a fresh LoginPage.
 */
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Web;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using IxbeVan.Views.Login;
using IxbeVan.Helpers;

namespace IxbeVan.ViewModels.Login;

public class ForgotViewModel
{

    public ICommand RecoverCommand { get; protected set; }
    public ICommand BackToLoginCommand { get; protected set; } //back to start page

    public ForgotViewModel()
    {
        // AsyncCommand lets the awaitable ToForgotExt be bound directly, while the synchronous
        // ToLogin only needs a plain Command.
        RecoverCommand = new AsyncCommand(ToForgotExt);
        BackToLoginCommand = new Command(ToLogin);
    }
    
    public async Task ToForgotExt()
    {
        //===============Invalid users need not apply ======================
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");
            return;
        }
        // Assigning Page replaces the whole root instead of pushing, so there is no back stack to
        // return through.
        Application.Current.Windows[0].Page = new ForgotExtPage();
    }

    public void ToLogin()
    {
        Application.Current.Windows[0].Page = new LoginPage();
    }
}
