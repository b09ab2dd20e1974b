/*
 * Menu page where each tap pushes one route registered in AppShell. The strings here must match
 * those registrations, or GoToAsync throws. Each pushed page returns here with its own .. back
 * tap.
 */
namespace IxbeVan.Views.Misc;

public partial class MiscPage : ContentPage
{
    public MiscPage()
    {
        InitializeComponent();
    }

    private async void TapGestureRecognizer_UpdateAccountInfo(object sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("UpdatePage");
    }

    private async void TapGestureRecognizer_AccountSecurity(object sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("AccountSecurityPage");
    }

    private async void TapGestureRecognizer_ContactUs(object sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("ContactUsPage");
    }

    private async void TapGestureRecognizer_NotificationCenter(object sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("NotificationCenterPage");
    }

    private async void TapGestureRecognizer_NotificationPreferences(object sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("NotificationPreferencesPage");
    }
}
