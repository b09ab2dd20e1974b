/*
 * Home page whose view model is built in code. Tapping the membership card pushes CardPage, which
 * AppShell registers as a route.
 */
using IxbeVan.ViewModels.Home;

namespace IxbeVan.Views.Home;

public partial class HomePage : ContentPage
{
    public HomePage()
    {
        var viewModel = new HomeViewModel();
        BindingContext = viewModel;
        InitializeComponent();
    }

    private async void TapGestureRecognizer_MembershipCard(object sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("CardPage");
    }
}
