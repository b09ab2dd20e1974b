/*
 * Notification settings page. Its view model is created here, and the back tap returns to the
 * previous page with a relative .. route.
 */
using IxbeVan.ViewModels.Misc;

namespace IxbeVan.Views.Misc;

public partial class NotificationPreferencesPage : ContentPage
{
    public NotificationPreferencesPage()
    {
        var viewModel = new NotificationPreferencesViewModel();

        BindingContext = viewModel;
        InitializeComponent();
    }

    private async void TapGestureRecognizer_BackToMisc(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("..");
    }
}
