/*
 * Contact page. Its view model receives the page's Navigation, and the back tap pops to the
 * previous page with the relative .. route.
 */
using IxbeVan.ViewModels.Misc;

namespace IxbeVan.Views.Misc;

public partial class ContactUsPage : ContentPage
{
    public ContactUsPage()
    {
        var viewModel = new ContactUsViewModel(Navigation);

        BindingContext = viewModel;
        InitializeComponent();
    }

    private async void TapGestureRecognizer_BackToMisc(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("..");
    }
}
