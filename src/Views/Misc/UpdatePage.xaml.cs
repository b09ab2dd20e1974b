/*
 * Shows the club's cached contact and address details as placeholder hints in the page's entry
 * fields, and lets the user tap back out. The constructor binds an update view model, loads the
 * XAML, then fills the placeholders.
 */
using IxbeVan.ViewModels.Misc;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using JsonArray = System.Text.Json.Nodes.JsonArray;
using JsonObject = System.Text.Json.Nodes.JsonObject;
using JsonValue = System.Text.Json.Nodes.JsonValue;

namespace IxbeVan.Views.Misc;

public partial class UpdatePage : ContentPage
{
    public UpdatePage()
	{
        var viewModel = new UpdateViewModel(Navigation);

        BindingContext = viewModel;
        InitializeComponent();
        // Init must run after InitializeComponent, since the named entries it writes to exist only
        // once the XAML is loaded.
        Init();
    }

    private async void TapGestureRecognizer_BackToAccount(object sender, EventArgs e)
    {
        // ".." goes back one level in the Shell route stack.
        await Shell.Current.GoToAsync("..");
    }

    public void Init()
    {        
        Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<iOS>(), true);

        // Obtain club info with MonkeyCache Persistent Storage
        var clubInfoJson = MonkeyCache.FileStore.Barrel.Current.Get<JsonObject>("clubinfo_key");

        // A field missing under CLUBINFO yields a null node, which interpolation turns into an
        // empty placeholder.
        Email.Placeholder = $"{clubInfoJson["CLUBINFO"]["EMAIL"]}";
        PhoneNumber.Placeholder = $"{clubInfoJson["CLUBINFO"]["PHONENUMBER"]}";
        StreetOne.Placeholder = $"{clubInfoJson["CLUBINFO"]["STREET1"]}";
        StreetTwo.Placeholder = $"{clubInfoJson["CLUBINFO"]["STREET2"]}";
        City.Placeholder = $"{clubInfoJson["CLUBINFO"]["CITY"]}";
        State.Placeholder = $"{clubInfoJson["CLUBINFO"]["STATE"]}";
        Zip.Placeholder = $"{clubInfoJson["CLUBINFO"]["ZIP"]}";
    }
}
