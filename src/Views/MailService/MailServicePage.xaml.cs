/*
 * Shows a member's mail service details from a cached club info JSON object stored with
 * MonkeyCache under "clubinfo_key", and lets pull-to-refresh fetch newer mailing data from the
 * server. Init runs from the constructor and picks the main layout or the no-mail layout from the
 * MMSNUMBER value, then fills the labels and calls SetLastMailingBox. UpdateLastMailing writes the
 * server's values back into the same cached object and then calls SetLastMailingBox again, so both
 * paths draw the box from the MMSINFO data. The tap handlers check network access before they
 * navigate to Shell routes or open the system browser.
 */
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Microsoft.AppCenter.Crashes;
using System.Text.Json;
using System.Text.Json.Nodes;
using MonkeyCache.FileStore;
using IxbeVan.Helpers;
using Microsoft.Maui.Controls;

namespace IxbeVan.Views.MailService;

public partial class MailServicePage : ContentPage
{
	public MailServicePage()
	{
		InitializeComponent();
		// Init must run after InitializeComponent because it sets properties on the XAML-named
		// elements, and those elements do not exist until then.
		Init();
	}

	public void Init()
	{
		// The safe-area setting applies only on iOS and keeps the page content out of the notch
		// and status-bar areas.
		this.On<Microsoft.Maui.Controls.PlatformConfiguration.iOS>().SetUseSafeArea(true);
		MyMailServiceLabel.TextColor = Color.FromArgb("#354e5c");
		// Every value read below comes from the MMSINFO child of this cached object. The page
		// keeps no copy of it, so each method reads it from the cache again.
		var clubInfoJson = Barrel.Current.Get<JsonObject>("clubinfo_key");

		// "NONE" marks a member with no mail service. Init shows the no-mail layout and returns
		// before any other label is filled or SetLastMailingBox runs. The refresh handler later
		// detects this case by checking whether NoMailStackLayout is visible.
		if (clubInfoJson["MMSINFO"]["MMSNUMBER"].ToString() == "NONE")
		{
			MainMailStackLayout.IsVisible = false;
			NoMailStackLayout.IsVisible = true;
			return;
		}	
		else
		{
			MainMailStackLayout.IsVisible = true;
			NoMailStackLayout.IsVisible = false;
		}	



		LastMailingSentLabel.TextColor  = Color.FromArgb("#354e5c");
		ManageMyMailLabel.TextColor     = Color.FromArgb("#354e5c");
		ManageMyMailFrame.Stroke        = Color.FromArgb("#354e5c");
		BoxView0.Color                  = Color.FromArgb("#354e5c");
		UpdateImage.Color               = Color.FromArgb("#354e5c");
		UpdateLabel.TextColor           = Color.FromArgb("#354e5c");
		UpdateChevron.Color             = Color.FromArgb("#354e5c");
		BoxView1.Color                  = Color.FromArgb("#354e5c");
		MailPostageImage.Color          = Color.FromArgb("#354e5c");
		MailPostageLabel.TextColor      = Color.FromArgb("#354e5c");
		MailPostageChevron.Color        = Color.FromArgb("#354e5c");
		ManageMMSAccountLabel.TextColor = Color.FromArgb("#354e5c");
		PleaseGoLabel.TextColor         = Color.FromArgb("#354e5c");
		PostageBalanceLabel.TextColor   = Color.FromArgb("#354e5c");

		// Node values are inserted as text, so a MMSNUMBER of 1234 shows as "MMS# 1234".
		MMSNumLabel.Text    = $"MMS# {clubInfoJson["MMSINFO"]["MMSNUMBER"]}";
		ExpiresLabel.Text   = $"Expires: {clubInfoJson["MMSINFO"]["EXPIRES"]}";
		CategoryLabel.Text  = $"MMS Category: {clubInfoJson["MMSINFO"]["TYPE"]}";
		MemberSinceLabel.Text = $"Member Since: {clubInfoJson["MMSINFO"]["JOINED"]}";

		// Draws the last-mailing box from the cached data alone, without a network call.
		SetLastMailingBox(clubInfoJson);
    }

    async void TapGestureRecognizer_UpdateMailingInstructions(System.Object sender, System.EventArgs e)
    {
		// Only NetworkAccess.Internet passes this check, so constrained or local-only access is
		// treated like no connection.
		if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");
            return;
        }

        // The route string has to match a route name registered with Shell.
        await Shell.Current.GoToAsync("MMSInstructionsPage");
    }

    async void TapGestureRecognizer_MailPostageHistory(System.Object sender, System.EventArgs e)
    {
		if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");
            return;
        }

        await Shell.Current.GoToAsync("MailHistoryPage");
    }

    async void TapGestureRecognizer_PhoneDialer(System.Object sender, System.EventArgs e)
    {
		string mailServicePhone = "555-555-0100";
		try
		{
            // PhoneDialer.Open throws FeatureNotSupportedException on devices without a dialer.
            // That case is caught first so it gets its own message.
            PhoneDialer.Open(mailServicePhone);
		}
		catch (FeatureNotSupportedException fnsEx)
        {
            // Only the first 100 characters of the exception text go into the alert.
            await Application.Current.Windows[0].Page.DisplayAlert("No Phone", "The Phone Dialer is not supported on this device.\n" + fnsEx.ToString().Substring(0,100), "OK");
        }
        catch (Exception ex)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Error Message", $"An error has occured. {ex}", "OK");
        }
    }

    async void MailServiceLinkTap_Tapped(System.Object sender, System.EventArgs e)
    {
		if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");
            return;
        }

		Uri link = new Uri("https://mailforwarding.example/how-mail-forwarding-works/");
	    await Browser.OpenAsync(link, BrowserLaunchMode.SystemPreferred);
    }

    async void TapGestureRecognizer_TrackingLink(System.Object sender, TappedEventArgs e)
    {
		// The parameter is the CommandParameter that SetLastMailingBox puts on TrackingLinkTap,
		// which is the carrier name from MMSINFO.
		var varcarrier = e.Parameter;
		var varurl = "";

		if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");
            return;
        }

		// Each case matches one exact, case-sensitive carrier string and appends the tracking
		// number that SetLastMailingBox put in LinkLabel. For example, "UPS" with LinkLabel text
		// 1Z999 produces the UPS URL ending in trackNums=1Z999.
		switch(varcarrier)
        {
            case "USPS":
                varurl = "https://tools.usps.com/go/TrackConfirmAction_input?strOrigTrackNum=" + LinkLabel.Text;
                break;
            case "UPS":
                varurl = "http://wwwapps.ups.com/WebTracking/track?track=yes&trackNums=" + LinkLabel.Text;
                break;
            case "FEDEX":
                varurl = "https://www.fedex.com/apps/fedextrack/?action=track&trackingnumber=" + LinkLabel.Text;
                break;
        }
		Uri link = new Uri(varurl);
		await Browser.OpenAsync(link, BrowserLaunchMode.SystemPreferred);
    }

    async void MyMailService_Refreshing(System.Object sender, System.EventArgs e)
    {
		// A visible no-mail layout means Init returned early and there is nothing to refresh, so
		// only the spinner is stopped.
		if (NoMailStackLayout.IsVisible == true)
        {
			MyMailServiceRefreshView.IsRefreshing = false;
			return;
        }
		await UpdateLastMailing();
		// The spinner is cleared after UpdateLastMailing finishes, including when it returned
		// early after showing an alert.
		MyMailServiceRefreshView.IsRefreshing = false;
    }

    public async Task UpdateLastMailing()
    {
		if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", "Refresh disabled due to no internet access.", "OK");
            return;
        }

        var clubInfoJson = Barrel.Current.Get<JsonObject>("clubinfo_key");
        string varMMSNumber  = clubInfoJson["MMSINFO"]["MMSNUMBER"].ToString();
        string varJoined     = clubInfoJson["MMSINFO"]["JOINED"].ToString();
        // The username and token come from platform secure storage and are passed with the MMS
        // number and join date to the server call.
        string varUsername   = await SecureStorage.GetAsync("username_key");
        string varToken      = await SecureStorage.GetAsync("token_key");
        JsonNode recvJson;
        string resultString;

        // This placeholder only makes response definitely assigned; the server call replaces it.
        var response = new HttpResponseMessage();
    	try
        {
            response = await TalkToServer.GetLastMailingInfo(varUsername,varToken,varMMSNumber,varJoined);
		}
        catch (Exception ex)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Message","There was an error talking to the server: " + ex.ToString(), "OK");
            return;
        }
        // A non-success status shows the status code and returns, which leaves the cached object
        // unchanged.
        if (response.IsSuccessStatusCode)
        {	
            resultString = await response.Content.ReadAsStringAsync();
        }
        else
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Message", "The app had a problem talking to the server:" + response.StatusCode.ToString(), "OK");
            return;
        }
        recvJson = JsonSerializer.Deserialize<JsonObject>(resultString);
		
        // Ten fields are copied into the cached MMSINFO, each converted to text, so the ToUpper
        // and Convert calls in SetLastMailingBox work on strings.
        clubInfoJson["MMSINFO"]["LASTMAILSENT"]   = recvJson["LASTMAILSENT"].ToString();
        clubInfoJson["MMSINFO"]["POSTAGEAMOUNT"]  = recvJson["POSTAGEAMOUNT"].ToString();
        clubInfoJson["MMSINFO"]["TRACKINGNUMBER"] = recvJson["TRACKINGNUMBER"].ToString();
        clubInfoJson["MMSINFO"]["CARRIERNAME"]    = recvJson["CARRIERNAME"].ToString();
        clubInfoJson["MMSINFO"]["SHIPTYPE"]       = recvJson["SHIPTYPE"].ToString();
        clubInfoJson["MMSINFO"]["SHIPPINGNAME"]   = recvJson["SHIPPINGNAME"].ToString();
        clubInfoJson["MMSINFO"]["MAILADDRESS1"]   = recvJson["MAILADDRESS1"].ToString();
		clubInfoJson["MMSINFO"]["MAILADDRESS2"]   = recvJson["MAILADDRESS2"].ToString();
		clubInfoJson["MMSINFO"]["MAILADDRESS3"]   = recvJson["MAILADDRESS3"].ToString();
		clubInfoJson["MMSINFO"]["PBAL"]           = recvJson["PBAL"].ToString();

		// Writing the whole object back replaces the cached entry for 30 days, so the next time
		// the page is built, Init shows the refreshed values.
		Barrel.Current.Add<JsonNode>(key: "clubinfo_key",
		data: clubInfoJson,
        expireIn: TimeSpan.FromDays(30));

		SetLastMailingBox(clubInfoJson);
    }

    public void SetLastMailingBox(JsonNode clubInfoJson)
    {
		// Upper-casing the value first lets "none", "None" and "NONE" all select the date-less
		// label.
		if ( clubInfoJson["MMSINFO"]["LASTMAILSENT"].ToString().ToUpper() == "NONE")
			LastMailingSentLabel.Text = $"Last mailing date:";
		else
			LastMailingSentLabel.Text = $"Last mailing date {clubInfoJson["MMSINFO"]["LASTMAILSENT"]}:";

		// "UNUSED LABEL" and "NONE" both hide the mailing details and differ only in the message
		// shown.
		if(  clubInfoJson["MMSINFO"]["SHIPTYPE"].ToString().ToUpper() == "UNUSED LABEL")
        {
			LastMailingSentLayout.IsVisible = false;
			NothingSentLabel.IsVisible      = true;
			NothingSentLabel.Text           = "Nothing Sent";
        }
		else if (clubInfoJson["MMSINFO"]["SHIPTYPE"].ToString().ToUpper() == "NONE")
        {
			LastMailingSentLayout.IsVisible = false;
			NothingSentLabel.IsVisible      = true;
			NothingSentLabel.Text           = "No Mailings Yet";
        }
		else
        {
			LastMailingSentLayout.IsVisible = true;
			NothingSentLabel.IsVisible      = false;


			// The amount is parsed and formatted with en-US rules whatever the device culture is,
			// so "3.5" becomes "$3.50".
			LastMailingPostageLabel.Text = String.Format(new System.Globalization.CultureInfo("en-US"), "{0:C}", Convert.ToDecimal(clubInfoJson["MMSINFO"]["POSTAGEAMOUNT"].ToString(), new System.Globalization.CultureInfo("en-US")));
			CarrierNameLabel.Text = $"{clubInfoJson["MMSINFO"]["CARRIERNAME"]} Delivery";
            // Only these three exact carrier names get a tappable tracking link. Any other carrier
            // gets the tracking number as plain text.
            if ( clubInfoJson["MMSINFO"]["CARRIERNAME"].ToString() == "USPS" || clubInfoJson["MMSINFO"]["CARRIERNAME"].ToString() == "UPS" || clubInfoJson["MMSINFO"]["CARRIERNAME"].ToString() == "FEDEX")
        	{
				TrackingNumLabel.IsVisible   = false;
            	TrackingNumLabel2.IsVisible  = true;
            	LinkLabel.Text               = clubInfoJson["MMSINFO"]["TRACKINGNUMBER"].ToString();
            	// The tracking-link handler receives this value as e.Parameter and uses it to pick
            	// the carrier URL.
            	TrackingLinkTap.CommandParameter = clubInfoJson["MMSINFO"]["CARRIERNAME"].ToString();
			}
        	else
        	{
				TrackingNumLabel.IsVisible   = true;
				TrackingNumLabel2.IsVisible  = false;
            	TrackingNumLabel.Text        = $"Tracking: {clubInfoJson["MMSINFO"]["TRACKINGNUMBER"]}";
			}
			MailedToLabel.Text   = $"{clubInfoJson["MMSINFO"]["SHIPPINGNAME"]}";
			AddressOneLabel.Text = $"{clubInfoJson["MMSINFO"]["MAILADDRESS1"]}";
			AddressTwoLabel.Text = $"{clubInfoJson["MMSINFO"]["MAILADDRESS2"]}";
			CityStateLabel.Text  = $"{clubInfoJson["MMSINFO"]["MAILADDRESS3"]}";
		}
		
		
        // This runs for every SHIPTYPE case. PBAL is shown as stored with a "$" in front and no
        // currency formatting, so "12.5" shows as "$12.5".
        BalanceAmountLabel.Text = $"${clubInfoJson["MMSINFO"]["PBAL"]}";
    }
}
