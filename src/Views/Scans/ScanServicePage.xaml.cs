/*
 * Shows the user's mail scan service summary from the cached club info object under
 * "clubinfo_key", and lets them refresh scan image lists from the server, open the phone dialer or
 * open service web pages. Init runs from the constructor and shows one of three panels: the
 * no-mail panel, the no-scan panel, or the main panel with review counts. The two view handlers
 * follow the same steps: require internet, re-read the cache, call GetImageInfoCombined with a
 * text flag, write the returned lists back into MMSINFO as JSON text, re-store the cache, then
 * navigate by route name. Those list fields hold either "NONE" or JSON array text, which is why
 * Init parses them a second time.
 */
using Syncfusion.Maui.PdfViewer;
using System.Text.Json.Nodes;

namespace IxbeVan.Views.Scans;

public partial class ScanServicePage : ContentPage
{
	public ScanServicePage()
	{
		// InitializeComponent must come first because Init reads and changes the named elements
		// that the XAML creates.
		InitializeComponent();
        Init();
	}

    public void Init()
    {
        // On iOS this keeps the page content out of the notch and home-indicator areas.
        Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this.On<Microsoft.Maui.Controls.PlatformConfiguration.iOS>(), true);
        MyScanServiceLabel.TextColor = Color.FromArgb("#354e5c");

        // Init assumes the cache entry and its MMSINFO object are present, and only checks field
        // values, not whether they exist.
        JsonNode clubInfoJson = MonkeyCache.FileStore.Barrel.Current.Get<System.Text.Json.Nodes.JsonObject>("clubinfo_key");
        // The mail number check comes first, so a user with no mail number sees the no-mail panel
        // whatever the scan flag holds.
        if (clubInfoJson["MMSINFO"]["MMSNUMBER"].ToString() == "NONE")
        {
            MainScanStackLayout.IsVisible = false;
            NoMailStackLayout.IsVisible = true;
            return;
        }
        // Only the exact text "True" counts as subscribed here, while the tap handlers block only
        // on "False", so any other value hides the main panel but does not block those handlers.
        if (clubInfoJson["MMSINFO"]["ISINSCANSERVICE"].ToString() != "True")
        {
            MainScanStackLayout.IsVisible = false;
            NoScanStackLayout.IsVisible = true;

            return;
        }

        MainScanStackLayout.IsVisible = true;
        NoScanStackLayout.IsVisible = false;
        // Set Colors
        ManageMyScansLabel.TextColor = Color.FromArgb("#354e5c");
        ManageMyScansFrame.Stroke = Color.FromArgb("#354e5c");

        ViewScansImage.Color = Color.FromArgb("#354e5c");
        ViewScansLabel.TextColor = Color.FromArgb("#354e5c");
        ViewScansChevron.Color = Color.FromArgb("#354e5c");

        BoxView2.Color = Color.FromArgb("#354e5c");

        ViewArchiveImage.Color = Color.FromArgb("#354e5c");
        ViewArchiveLabel.TextColor = Color.FromArgb("#354e5c");
        ViewArchiveChevron.Color = Color.FromArgb("#354e5c");

        ManageMMSAccountLabel.TextColor = Color.FromArgb("#354e5c");
        PleaseGoLabel.TextColor = Color.FromArgb("#354e5c");
        // Set Labels

        ScanExpiresLabel.Text = clubInfoJson["MMSINFO"]["ISINSCANSERVICE"].ToString() == "True" ? $"Scan Service Expires: {clubInfoJson["MMSINFO"]["MAILSCANEXPDATE"]}" : "Not in the Scan Service.";

        ItemsToReviewLabel.TextColor = Color.FromArgb("#354e5c");
        EnvelopeItemsLabel.TextColor = Color.FromArgb("#354e5c");
        ContentItemsLabel.TextColor = Color.FromArgb("#354e5c");

        ItemsToReviewLabel2.TextColor = Color.FromArgb("#354e5c");
        EnvelopeItemsLabel2.TextColor = Color.FromArgb("#354e5c");
        ContentItemsLabel2.TextColor = Color.FromArgb("#354e5c");

        // These counts are 0 when a list is "NONE". For example, three envelope images and content
        // set to "NONE" give 3 to review, 3 envelope and 0 content.
        int totalItemsToReview = 0;
        int totalEnvelopeItemsToReview = 0;
        int totalContentItemsToReview = 0;

        if (clubInfoJson["MMSINFO"]["ENVELOPEIMAGES"].ToString() != "NONE")
        {
            // Any value other than "NONE" must be JSON array text, because the cast to JsonArray
            // expects an array.
            JsonArray envelopeImageArray = (JsonArray)JsonNode.Parse(clubInfoJson["MMSINFO"]["ENVELOPEIMAGES"].ToString());
            totalEnvelopeItemsToReview = envelopeImageArray.Count;
            totalItemsToReview += totalEnvelopeItemsToReview;
        }
        if(clubInfoJson["MMSINFO"]["CONTENTIMAGES"].ToString() != "NONE")
        {
            JsonArray contentImageArray = (JsonArray)JsonNode.Parse(clubInfoJson["MMSINFO"]["CONTENTIMAGES"].ToString());
            totalContentItemsToReview = contentImageArray.Count;
            totalItemsToReview += totalContentItemsToReview;
        }

        ItemsToReviewLabel2.Text = totalItemsToReview.ToString();
        EnvelopeItemsLabel2.Text = totalEnvelopeItemsToReview.ToString();
        ContentItemsLabel2.Text = totalContentItemsToReview.ToString();

    }

    /// <summary>
    /// This handler fetches the current, non-archive scan lists and then opens MailScansPage.
    /// </summary>
    private async void TapGestureRecognizer_ViewMailScans(System.Object sender, System.EventArgs e)
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", $"You need internet access to use this feature.", "OK");
            return;
        }
        //get json info from server
        JsonNode clubInfoJson = MonkeyCache.FileStore.Barrel.Current.Get<System.Text.Json.Nodes.JsonObject>("clubinfo_key");
        // The test here is for "False", so a missing or differently written flag does not block
        // the request.
        if (clubInfoJson["MMSINFO"]["ISINSCANSERVICE"].ToString() == "False")
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Not in Scan Service", "You are currently not in the Scan Service.", "OK");
            return;
        }

        System.Net.Http.HttpResponseMessage aResponceMessage = new System.Net.Http.HttpResponseMessage();
        // "none" is only a starting value. Every path that does not set it from the response body
        // returns before it is used.
        string strResponce = "none";

        var MMSNumber = clubInfoJson["MMSINFO"]["MMSNUMBER"].ToString();
        var Token = await SecureStorage.GetAsync("token_key");

        var Username = await SecureStorage.GetAsync("username_key");
        try
        {
            // The last argument is passed as text. This handler sends "false" and reads the
            // current lists, and the archive handler sends "true" and reads the archive lists.
            aResponceMessage = await Helpers.TalkToServer.GetImageInfoCombined(Username, MMSNumber, Token, "false");
            if (aResponceMessage.IsSuccessStatusCode)
            {
                strResponce = aResponceMessage.Content.ReadAsStringAsync().Result.ToString();
            }
            else
            {
                // A non-success status ends the tap with a generic alert and leaves the cache
                // unchanged.
                await Application.Current.Windows[0].Page.DisplayAlert("Server Issue", $"The app had a problem talking to the server.", "OK");
                return;
            }
        }
        catch (Exception ex)
        {
            // Any failure in the request shows the full exception text to the user.
            await Application.Current.Windows[0].Page.DisplayAlert("Message", $"{ex}", "OK");
            return;
        }

        // The server can return the plain text "Invalid token." with a success status. That text
        // is not JSON, so it is checked before parsing.
        if (strResponce == "Invalid token.")
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Server Error", $"There was a problem syncing with the server: \n{strResponce}", "OK");
            return;
        }

        var responceJson = System.Text.Json.Nodes.JsonNode.Parse(strResponce);
        // ToString stores each list as JSON text, which is the form Init parses back with
        // JsonNode.Parse.
        clubInfoJson["MMSINFO"]["ENVELOPEIMAGES"] = responceJson["ENVELOPEIMAGES"].ToString();
        clubInfoJson["MMSINFO"]["CONTENTIMAGES"] = responceJson["CONTENTIMAGES"].ToString();

        // Adding under the same key replaces the cached object and resets its expiry to 30 days.
        // This happens before navigation.
        MonkeyCache.FileStore.Barrel.Current.Add<System.Text.Json.Nodes.JsonNode>("clubinfo_key", clubInfoJson, TimeSpan.FromDays(30));
        await Shell.Current.GoToAsync("MailScansPage");
    }

    /// <summary>
    /// This mirrors the view scans handler but asks for archived images and opens ArchivePage.
    /// </summary>
    private async void TapGestureRecognizer_ViewArchive(object sender, EventArgs e)
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", $"You need internet access to use this feature.", "OK");
            return;
        }
        //get json info from server
        JsonNode clubInfoJson = MonkeyCache.FileStore.Barrel.Current.Get<System.Text.Json.Nodes.JsonObject>("clubinfo_key");
        if (clubInfoJson["MMSINFO"]["ISINSCANSERVICE"].ToString() == "False")
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Not in Scan Service", "You are currently not in the Scan Service.", "OK");
            return;
        }

        System.Net.Http.HttpResponseMessage aResponceMessage = new System.Net.Http.HttpResponseMessage();
        string strResponce = "none";

        var MMSNumber = clubInfoJson["MMSINFO"]["MMSNUMBER"].ToString();
        var Token = await SecureStorage.GetAsync("token_key");

        var Username = await SecureStorage.GetAsync("username_key");
        try
        {
            // With "true", the response is read for the archive keys instead of the current ones.
            aResponceMessage = await Helpers.TalkToServer.GetImageInfoCombined(Username, MMSNumber, Token, "true");
            if (aResponceMessage.IsSuccessStatusCode)
            {
                strResponce = aResponceMessage.Content.ReadAsStringAsync().Result.ToString();
            }
            else
            {
                await Application.Current.Windows[0].Page.DisplayAlert("Server Issue", $"The app had a problem talking to the server.", "OK");
                return;
            }
        }
        catch (Exception ex)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Message", $"{ex}", "OK");
            return;
        }

        if (strResponce == "Invalid token.")
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Server Error", $"There was a problem syncing with the server: \n{strResponce}", "OK");
            return;
        }

        var responceJson = System.Text.Json.Nodes.JsonNode.Parse(strResponce);
        // Init does not count these archive lists, so refreshing them does not change the review
        // totals.
        clubInfoJson["MMSINFO"]["ARCHIVEENVELOPEIMAGES"] = responceJson["ARCHIVEENVELOPEIMAGES"].ToString();
        clubInfoJson["MMSINFO"]["ARCHIVECONTENTIMAGES"] = responceJson["ARCHIVECONTENTIMAGES"].ToString();

        MonkeyCache.FileStore.Barrel.Current.Add<System.Text.Json.Nodes.JsonNode>("clubinfo_key", clubInfoJson, TimeSpan.FromDays(30));
        await Shell.Current.GoToAsync("ArchivePage");
    }

#region Mail Phone Call & Service Link Tapped
    /// <summary>
    /// PhoneDialer.Open throws FeatureNotSupportedException on devices without a dialer, and that
    /// case gets its own alert.
    /// </summary>
    private async void TapGestureRecognizer_PhoneDialer(System.Object sender, System.EventArgs e)
    {
        var number = "555-555-0100"; // mail service phone number
        try
        {
            PhoneDialer.Open(number);
        }
        catch (global::Microsoft.Maui.ApplicationModel.FeatureNotSupportedException fnsEx)
        {
            // Phone Dialer is not supported on this device.
            await Application.Current.Windows[0].Page.DisplayAlert("No Phone", $"The Phone Dialer is not supported on this device. {fnsEx}", "OK");
        }
        catch (Exception ex)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Message", $"{ex}", "OK");
        }

    }

    /// <summary>
    /// Both link handlers check connectivity first and then open the page in the platform's
    /// preferred browser view.
    /// </summary>
    private async void ScanServiceLinkTap_Tapped(object sender, EventArgs e)
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", $"You need internet access to use this feature.", "OK");
            return;
        }
        // the link to mail scanning page on the mailservice website
        string url = $"https://mailservice.example/mail-scanning-service/";
        await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
    }

    /// <summary>
    /// This has the same shape as the scan link handler but points at the mail forwarding page.
    /// </summary>
    private async void MailServiceLinkTap_Tapped(object sender, EventArgs e)
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", $"You need internet access to use this feature.", "OK");
            return;
        }
        // the link to mail forwarding page on the mailservice website
        string url = $"https://mailservice.example/how-mail-forwarding-service-works/";
        await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
    }
    #endregion

}
