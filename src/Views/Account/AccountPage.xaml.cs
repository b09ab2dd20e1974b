/*
 * Code-behind for the account screen, which binds an injected AccountViewModel and routes taps to
 * other Shell pages. Each tap handler requires App.user to be non-null with a non-zero memid, and
 * sends the user to NoAccountPopup otherwise. After the awaited navigation, each handler writes
 * the route name into the shared App.currentPage string. OnAppearing reads that string to decide
 * between refreshing the view model and stepping back.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Views;
using IxbeVan.ViewModels.Account;

namespace IxbeVan.Views.Account;

public partial class AccountPage : ContentPage
{
	/// <summary>
	/// The same instance serves as BindingContext, so refreshes done through it reach the bound
	/// XAML.
	/// </summary>
	AccountViewModel accountViewModel;

	public AccountPage(AccountViewModel _viewModel)
	{
		InitializeComponent();

		accountViewModel = _viewModel;
		BindingContext = accountViewModel;
	}

    protected override async void OnAppearing()
    {
		// This marker is set only by TapGestureRecognizer_AccountUpdate, so returning from that
		// page simulates a Shell back press instead of refreshing here. The marker is cleared
		// first so the next appearance takes the refresh path.
		if (App.currentPage == "AccountUpdateInfoPage")
		{
			App.currentPage = "";
			Shell.Current.SendBackButtonPressed();
		}
		else
		{
			// Recording this page before refreshing lets the check above tell a normal appearance
			// apart from a return from the update page.
			App.currentPage = "AccountPage";
			accountViewModel.OnAppearing();
		}
    }

    private async void TapGestureRecognizer_EditMembership(object sender, TappedEventArgs e)
    {
		if (App.user != null && App.user.memid != 0)
		{
			await Shell.Current.GoToAsync("EditMembershipPage");
			// The marker is written only after GoToAsync completes, so it names the route this
			// page last navigated to.
			App.currentPage = "EditMembershipPage";
		}
		else
		{
			await Shell.Current.GoToAsync("NoAccountPopup");
			App.currentPage = "NoAccountPopup";
		}
    }

    private async void renewButton_Clicked(object sender, EventArgs e)
    {
		// Renewal also needs both ExpireDt and firstexpiredt to parse as dates; for example, a
		// member whose ExpireDt is null or unparseable gets NoAccountPopup even with a non-zero
		// memid.
		if (App.user != null && App.user.memid != 0 && DateTime.TryParse(App.user.ExpireDt, out DateTime max) && DateTime.TryParse(App.user.firstexpiredt, out DateTime min))
		{
			await Shell.Current.GoToAsync("RenewNowPopup");
			App.currentPage = "RenewNowPopup";
		}
		else
		{
			await Shell.Current.GoToAsync("NoAccountPopup");
			App.currentPage = "NoAccountPopup";
		}

    }

    private async void TapGestureRecognizer_AccountUpdate(object sender, TappedEventArgs e)
    {
        if (App.user != null && App.user.memid != 0)
        {
            await Shell.Current.GoToAsync("AccountUpdateInfoPage");
            // OnAppearing compares against this exact string, so the route name and this literal
            // must stay identical.
            App.currentPage = "AccountUpdateInfoPage";
        }
        else
        {
            await Shell.Current.GoToAsync("NoAccountPopup");
            App.currentPage = "NoAccountPopup";
        }
    }

    private async void TapGestureRecognizer_AccountCard(object sender, TappedEventArgs e)
    {
       if (App.user != null && App.user.memid != 0)
	   {
			await Shell.Current.GoToAsync("MembershipCardPage");
			App.currentPage = "MembershipCardPage";
		}
       else
	   {
			await Shell.Current.GoToAsync("NoAccountPopup");
			App.currentPage = "NoAccountPopup";
		}
	}

    private async void TapGestureRecognizer_AccountGreen(object sender, TappedEventArgs e)
    {
        if (App.user != null && App.user.memid != 0)
        {
            await Shell.Current.GoToAsync("GoGreenSettingsPage");
            App.currentPage = "GoGreenSettingsPage";
        }
        else
        {
            await Shell.Current.GoToAsync("NoAccountPopup");
            App.currentPage = "NoAccountPopup";
        }
    }

    private async void TapGestureRecognizer_AccountCharges(object sender, TappedEventArgs e)
    {
        if (App.user != null && App.user.memid != 0)
        {
            await Shell.Current.GoToAsync("AccountChargesPage");
            App.currentPage = "AccountChargesPage";
        }
        else
        {
            await Shell.Current.GoToAsync("NoAccountPopup");
            App.currentPage = "NoAccountPopup";
        }

    }

    private async void TapGestureRecognizer_AccountSecurity(object sender, TappedEventArgs e)
    {
        if (App.user != null && App.user.memid != 0)
        {
            await Shell.Current.GoToAsync("AccountSecurityPage");
            App.currentPage = "AccountSecurityPage";
        }
        else
        {
            await Shell.Current.GoToAsync("NoAccountPopup");
            App.currentPage = "NoAccountPopup";
        }
    }

    private async void TapGestureRecognizer_AccountLamplighter(object sender, TappedEventArgs e)
    {
        if (App.user != null && App.user.memid != 0)
        {
            await Shell.Current.GoToAsync("LamplighterPage");
            App.currentPage = "LamplighterPage";
        }
        else
        {
            await Shell.Current.GoToAsync("NoAccountPopup");
            App.currentPage = "NoAccountPopup";
        }
    }
}
