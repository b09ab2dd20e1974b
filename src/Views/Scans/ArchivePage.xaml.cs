/*
 * Code-behind for an archive page that binds a view model, goes back one navigation level on tap,
 * and shows a first-visit overlay. A secure-storage flag that is "true" or missing shows the
 * overlay. Dismissing it writes "false", so later visits skip it.
 */
using System;
using System.Threading.Tasks;
using IxbeVan.Helpers;
using IxbeVan.ViewModels.Scans;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Storage;

namespace IxbeVan.Views.Scans;

public partial class ArchivePage : ContentPage
{
    public ArchivePage()
    {
        var viewModel = new ArchiveViewModel(Navigation);

        // Set before InitializeComponent so XAML bindings resolve against this view model as they
        // are created.
        BindingContext = viewModel;

        InitializeComponent();

        // Not awaited, so the constructor returns before the storage read and the overlay may
        // appear after the page shows.
        new Action(async () => { await Init(); }).Invoke();
    }

    private async void TapGestureRecognizer_BackToMailService(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("..");
    }

    private void TapGestureRecognizer_DismissOverlay(object sender, EventArgs e)
    {            
        SecureStorage.SetAsync("isFirstTime_Archive_key", "false");

        OverlayGrid.IsVisible = false;
    }

    private void TapGestureRecognizer_DismissOverlayTwo(object sender, EventArgs e)
    {
        OverlayGridTwo.IsVisible = false;
    }

    public async Task Init()
    {
        On<iOS>().SetUseSafeArea(true);       

        string firstTimeArchiveString = await SecureStorage.GetAsync("isFirstTime_Archive_key");
        // Null means the key was never stored, which is treated as a first visit.
        if (firstTimeArchiveString == "true" || firstTimeArchiveString == null)
        {
            await SecureStorage.SetAsync("isFirstTime_Archive_key", "true");

            OverlayGrid.IsVisible = true;
        }
    }
}
