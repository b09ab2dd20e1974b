/*
 * Shows a membership card page built from club info cached in Barrel under "clubinfo_key". The
 * constructor runs Init, which reads that cached JSON. If the MMSINFO number is "NONE", Init shows
 * only the no-mail-service layout. Otherwise it fills the name, number and expiry labels. The tap
 * handlers go back to the previous page, open the phone dialer, or open the mail service web page
 * when internet access is available.
 */
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using MonkeyCache.FileStore;
using System.Text.Json.Nodes;
using System.Globalization;
using Microsoft.Maui.Networking;
using Microsoft.Maui.ApplicationModel;
using System.Dynamic;
using System.Text.Json;
using Application = Microsoft.Maui.Controls.Application;

namespace IxbeVan.Views.Home;

public partial class CardPage : ContentPage
{
	public CardPage()
	{
        // Must run before Init, because Init sets properties on elements declared in the XAML.
        InitializeComponent();
        Init();

    }

    private async void TapGestureRecognizer_BackToHome(object sender, EventArgs e)
    {
        // ".." pops this page off the Shell navigation stack.
        await Shell.Current.GoToAsync("..");
    }

    public void Init()
    {
        // Keeps the page content inside the iOS safe area.
        On<iOS>().SetUseSafeArea(true);

        // The card fields and the mail service check below all index into the CLUBINFO and MMSINFO
        // objects of this cached entry.
        var clubInfo = Barrel.Current.Get<JsonObject>("clubinfo_key");
        // "NONE" hides the card and shows only the no-mail-service layout.
        if (clubInfo["MMSINFO"]["MMSNUMBER"].ToString() == "NONE")
        {
            CardBackgroundBorder.IsVisible = false;
            CardInfoLayout.IsVisible = false;
            NoMailServiceLayout.IsVisible = true;
            return;
        }

        // Visibility is set in both branches, so each one leaves all three layouts in a known
        // state.
        CardBackgroundBorder.IsVisible = true;
        CardInfoLayout.IsVisible = true;
        NoMailServiceLayout.IsVisible = false;

        memCardNameLabel.Text = clubInfo["CLUBINFO"]["FIRST"].ToString().ToUpper() + " " + clubInfo["CLUBINFO"]["LAST"].ToString().ToUpper();
        memCardSpanLabel.Text = clubInfo["MMSINFO"]["MMSNUMBER"].ToString();

        string sExpireText;
        string sDisplayExpireDate;

        sExpireText = clubInfo["MMSINFO"]["EXPIRES"].ToString();

        // A parseable expiry is shown as a two-digit month and a four-digit year, so month 3 shows
        // as 03. Any other text is shown as stored.
        if (IsDate(sExpireText)) // check that date is valid
        {
            DateTime dt = DateTime.ParseExact(sExpireText, "M/d/yyyy", CultureInfo.InvariantCulture);
            sDisplayExpireDate = dt.ToString("MM/yyyy");
        }
        else
        {
            sDisplayExpireDate = sExpireText;
        }

        memCardEpiresLabel.Text = sDisplayExpireDate;
    }

    private bool IsDate(string theDate)
    {
        DateTime myDate;
        // Only the success flag is used; the parsed value is discarded.
        return DateTime.TryParse(theDate, out myDate);
    }

    private async void TapGestureRecognizer_PhoneDialer(object sender, EventArgs e)
    {
        // Open the Phone Dialer with the specified number
        string strPhoneNumber = "555-010-0173";

        try
        {
            // Errors are reported through an alert on the first window's page.
            PhoneDialer.Open(strPhoneNumber);
        }
        catch (FeatureNotSupportedException objFeatureNotSupportedException)
        {
            // Phone Dialer is not supported on this device.
            await Application.Current.Windows[0].Page.DisplayAlert("No Phone", "The Phone Dialer is not supported on this device." + "\n" + objFeatureNotSupportedException.ToString().Substring(0, 100), "OK");
        }
        catch (Exception objException)
        {
            // Some other exception occurred
            await Application.Current.Windows[0].Page.DisplayAlert("Message", $"An error has occured. {objException}", "OK");
        }
    }

    private async void MailServiceLinkTap_Tapped(object sender, EventArgs e)
    {
        // Open link to website
        const string url = "https://mailservice.example/how-mail-forwarding-service-works/";

        // Any access level other than full Internet gets an alert and a return, without opening
        // the browser.
        if (!(Connectivity.Current.NetworkAccess == NetworkAccess.Internet))
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");
            return;
        }

        await Browser.OpenAsync(url);


    }
}
