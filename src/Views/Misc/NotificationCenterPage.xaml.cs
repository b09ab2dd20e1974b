/*
 * Shows the push notifications that App saves under push_key. The list is rebuilt each time the
 * page appears, so pushes received while it was hidden show up on return.
 */
using IxbeVan.ViewModels.Misc;

namespace IxbeVan.Views.Misc;

public partial class NotificationCenterPage : ContentPage
{
    readonly NotificationCenterViewModel viewModel;

    public NotificationCenterPage()
    {
        viewModel = new NotificationCenterViewModel();

        BindingContext = viewModel;
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Start from an empty list each time, then read the stored notifications
        viewModel.Init();
        viewModel.GetNotifications();
    }

    private async void TapGestureRecognizer_BackToMisc(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("..");
    }
}
