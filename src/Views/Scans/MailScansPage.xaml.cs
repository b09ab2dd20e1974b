/*
 * Mail scans page that shows a first-run overlay until the user dismisses it; the flag lives in
 * secure storage, where Init shows the overlay when the value is missing or "true" and dismissing
 * stores "false".
 */
using IxbeVan.ViewModels.Scans;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace IxbeVan.Views.Scans;

public partial class MailScansPage : ContentPage
{
    public MailScansPage()
    {
        MailScansViewModel vm = new(Navigation);
        // The context is set before InitializeComponent so the XAML bindings resolve against the
        // view model.
        BindingContext = vm;

        InitializeComponent();
        // Init starts here without being awaited, so the constructor returns before storage has
        // been read.
        new Action(async () => await Init()).Invoke();
    }

    // Back to Mail Service
    async void TapGestureRecognizer_BackToMailService(object sender, EventArgs e)
    {
        // ".." goes back one level in Shell navigation.
        await Shell.Current.GoToAsync("..");
    }

    // Dismiss overlay
    void TapGestureRecognizer_DismissOverlay(object sender, EventArgs e)
    {
        SecureStorage.SetAsync("isFirstTime_Scan_key", "false");
        OverlayGrid.IsVisible = false;

    }

    void TapGestureRecognizer_DismissOverlayTwo(object sender, EventArgs e)
    {
        OverlayGridTwo.IsVisible = false;
    }

    public async Task Init()
    {
        On<iOS>().SetUseSafeArea(true);

        //check if FTUE
        string? firstTime = await SecureStorage.GetAsync("isFirstTime_Scan_key");
        if (firstTime is null || firstTime == "true")
        {
            await SecureStorage.SetAsync("isFirstTime_Scan_key", "true");
            OverlayGrid.IsVisible = true;
        }
    }

}
