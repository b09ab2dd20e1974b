/*
 * Builds the MAUI app. It sets the cache's application id, registers the community toolkit,
 * Syncfusion and the font, starts push notifications and crash reporting, and registers the
 * account page and its view model for dependency injection.
 */
using CommunityToolkit.Maui;
using IxbeVan.ViewModels.Account;
using IxbeVan.Views.Account;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.DependencyInjection;
using MonkeyCache.FileStore;
using OneSignalSDK.DotNet;
using Syncfusion.Maui.Core.Hosting;

namespace IxbeVan;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // Local cache of the member's data
        Barrel.ApplicationId = "IxbeVan";

        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
        builder.UseMauiCommunityToolkit();
        builder.ConfigureSyncfusionCore();
        builder.ConfigureFonts(fonts =>
        {
            fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
        });

        // Push notifications and crash reports
        OneSignal.Initialize("00000000-0000-0000-0000-000000000000");
        AppCenter.Start("android=00000000-0000-0000-0000-000000000000", typeof(Crashes));

        // Pages and view models created through DI
        builder.Services.AddTransient<AccountViewModel>();
        // Transient, so each resolution gives a new page and view model; the other pages create
        // their view models themselves.
        builder.Services.AddTransient<AccountPage>();

        return builder.Build();
    }
}
