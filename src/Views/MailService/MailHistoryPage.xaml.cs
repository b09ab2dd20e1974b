/*
 * Shows a member's mail and postage history as two switchable tables of grids built in code. The
 * constructor starts Init, which sets the Mail tab as active and fetches mail history. The tab
 * handlers swap colours and visible layouts and fetch the other history type. Each history type is
 * fetched from the server once and cached in a field. The time-span picker then filters a deep
 * copy of the cached array and rebuilds the visible table. Carrier names in mail rows open a
 * tracking page in the system browser.
 */
using System.Text.Json.Nodes;
using System.Text.Json;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using System.Net.Http;
using IxbeVan.Helpers;
using MonkeyCache.FileStore;
using OneSignalSDK.DotNet;
using OneSignalSDK.DotNet.Core;
using Syncfusion.Maui.PdfViewer;
using Syncfusion.Maui.Core;
using System.Globalization;

namespace IxbeVan.Views.MailService;

public partial class MailHistoryPage : ContentPage
{
	/// <summary>
	/// Cached mail history as returned by the server. An empty array means "not fetched yet, or
	/// nothing came back", so GetMailHistory asks the server again whenever it is empty.
	/// </summary>
	private JsonArray _MailHistoryArray;
    /// <summary>
    /// Cached postage history, with the same empty-means-refetch rule as the mail cache.
    /// </summary>
    private JsonArray _PostageHistoryArray;

    public MailHistoryPage()
	{
        InitializeComponent();
        // A constructor cannot await, so a local async void wrapper starts Init without waiting.
        // Any exception from Init surfaces through the async void method rather than the
        // constructor.
        async void InitAction() => await Init();
        InitAction();
	}

    private async void TapGestureRecognizer_BackToMailService(object sender, EventArgs e)
    {
        // ".." pops back one level in Shell navigation.
        await Shell.Current.GoToAsync("..");
    }

    public async Task Init()
    {
        // Keeps page content inside the iOS safe area so it stays clear of the notch and status
        // bar.
        On<iOS>().SetUseSafeArea(true);
        // Both caches start empty so the first fetch of each type reaches the server.
        _MailHistoryArray = new JsonArray();
        _PostageHistoryArray = new JsonArray();

        // Starts in the Mail tab's look: the Mail button is filled with the dark colour and the
        // Postage button is white. This matches the tab handlers' colour swap.
        MailHistoryLabel.TextColor = Color.FromArgb("#354e5c");
        MailButtonLayout.BackgroundColor = Color.FromArgb("#354e5c");
        MailImage.Color = Color.FromArgb("#FFFFFF");
        MailLabel.TextColor = Color.FromArgb("#FFFFFF");

        PostageButtonLayout.BackgroundColor = Color.FromArgb("#FFFFFF");
        PostageImage.Color = Color.FromArgb("#354e5c");
        PostageLabel.TextColor = Color.FromArgb("#354e5c");

        // Picker entries are in the order 12, 6, 3 months, and TimeSpanPicker_SelectedIndexChanged
        // maps index 0, 1 and 2 to those spans in the same order. Reordering the entries here
        // means changing that switch too.
        List<string> timeSpanFrame = new List<string>();
        timeSpanFrame.Add("Previous 12 Months");
        timeSpanFrame.Add("Previous 6 Months");
        timeSpanFrame.Add("Previous 3 Months");

        TimeSpanPicker.ItemsSource = timeSpanFrame;
        // Index 0 is the widest span, which AdjustHistoryArray treats as "show the whole cached
        // array".
        TimeSpanPicker.SelectedIndex = 0;

        // Which layout is visible decides which history AdjustHistoryArray filters later.
        MailHistoryLayout.IsVisible = true;
        PostageHistoryLayout.IsVisible = false;
        NoHistoryLabel.IsVisible = false;

        // Mail history loads first, matching the Mail tab shown as active above.
        await GetMailHistory();
    }

    private async void MailTap_Tapped(object sender, EventArgs e)
    {
        // Acts only when switching away from Postage, so tapping the tab that is already active
        // does not refetch or rebuild. The text of LastTappedLabel serves as the record of the
        // active tab.
        if (LastTappedLabel.Text == "Postage")
        {
            MailButtonLayout.BackgroundColor = Color.FromArgb("#354e5c");
            MailImage.Color = Color.FromArgb("#FFFFFF");
            MailLabel.TextColor = Color.FromArgb("#FFFFFF");

            PostageButtonLayout.BackgroundColor = Color.FromArgb("#FFFFFF");
            PostageImage.Color = Color.FromArgb("#354e5c");
            PostageLabel.TextColor = Color.FromArgb("#354e5c");

            LastTappedLabel.Text = "Mail";

            MailHistoryLayout.IsVisible = true;
            PostageHistoryLayout.IsVisible = false;
            NoHistoryLabel.IsVisible = false;
            // Resets the filter to the full span, so the newly shown table starts unfiltered.
            TimeSpanPicker.SelectedIndex = 0;

            // Served from the cache when mail history is already loaded.
            await GetMailHistory();
        }
    }

    private async void PostageTap_Tapped(object sender, EventArgs e)
    {
        // Mirror of MailTap_Tapped: acts only when Mail is the active tab.
        if (LastTappedLabel.Text == "Mail")
        {
            MailButtonLayout.BackgroundColor = Color.FromArgb("#FFFFFF");
            MailImage.Color = Color.FromArgb("#354e5c");
            MailLabel.TextColor = Color.FromArgb("#354e5c");
            
            PostageButtonLayout.BackgroundColor = Color.FromArgb("#354e5c");
            PostageImage.Color = Color.FromArgb("#FFFFFF");
            PostageLabel.TextColor = Color.FromArgb("#FFFFFF");

            LastTappedLabel.Text = "Postage";

            MailHistoryLayout.IsVisible = false;
            PostageHistoryLayout.IsVisible = true;
            NoHistoryLabel.IsVisible = false;
            // Resets the filter to the full span, as the Mail tab handler does.
            TimeSpanPicker.SelectedIndex = 0;

            await GetPostageHistory();
        }
    }

    public async Task GetMailHistory()
    {
        // Fetches only when the cache is empty. An earlier empty or failed response is therefore
        // retried on the next visit to this tab.
        if (_MailHistoryArray.Count == 0)
        {
            _MailHistoryArray = await GetHistoryFromServer("Mail");
        }
        // Skips rebuilding when nothing came back. Any error alert or the "no history" label set
        // by GetHistoryFromServer stays in place.
        if (_MailHistoryArray.Count > 0)
        {
            RefreshMailHistoryLayout(_MailHistoryArray);
        }
    }

    public async Task GetPostageHistory()
    {
        // Same cache-then-render flow as GetMailHistory, for postage.
        if (_PostageHistoryArray.Count == 0)
        {
            _PostageHistoryArray = await GetHistoryFromServer("Postage");
        }
        if (_PostageHistoryArray.Count > 0)
        {
            RefreshPostageHistoryLayout(_PostageHistoryArray);
        }
    }

    /// <summary>
    /// HistoryType is "Mail" or "Postage" at every call in this page. Returns an empty array after
    /// an error, an empty body or a "NONE" answer, and returns the parsed HISTORY array otherwise.
    /// </summary>
    public async Task<JsonArray> GetHistoryFromServer(string HistoryType)
    {
        JsonArray arrayHistoryItems = new JsonArray();

        HttpResponseMessage response = new HttpResponseMessage();
        // "none" is a sentinel meaning no body was read. It stays in place when the status is not
        // a success or when the call throws.
        string responseString = "none";

        // Credentials come from SecureStorage under these keys. The club number comes from a JSON
        // object cached in the MonkeyCache barrel at MMSINFO.MMSNUMBER.
        string varUsername = await SecureStorage.GetAsync("username_key");
        string passToken = await SecureStorage.GetAsync("token_key");
        // This lookup runs outside the try block below, so a missing cached object or key is not
        // caught here.
        string MyClubNumber = Barrel.Current.Get<JsonObject>("clubinfo_key")["MMSINFO"]["MMSNUMBER"].ToString();
        
        try
        {
            response = await TalkToServer.GetMailPostageHistory(HistoryType, MyClubNumber, passToken, varUsername);

            if (response.IsSuccessStatusCode)
            {
                responseString = await response.Content.ReadAsStringAsync();
            }
            else
            {
                // A non-success status shows a generic alert and leaves responseString as "none",
                // so the method returns an empty array.
                await Microsoft.Maui.Controls.Application.Current.Windows[0].Page.DisplayAlert("Server Issue", "The app had a problem talking to the server.", "OK");
            }
        }
        catch (Exception ex)
        {
            // Any exception from the request or from reading the body is shown in full in an
            // alert, and the method then falls through to the sentinel check.
            await Microsoft.Maui.Controls.Application.Current.Windows[0].Page.DisplayAlert("Message", ex.ToString(), "OK");
        }

        if (responseString == "none")
        {
            return arrayHistoryItems;
        }

        JsonObject objHistory = JsonSerializer.Deserialize<JsonObject>(responseString);

        // A HISTORY value of the literal "NONE" means there is no history. Both tables are hidden
        // and the no-history label is shown. The array stays empty, so the caller renders nothing.
        if (objHistory["HISTORY"].ToString() == "NONE")
        {
            MailHistoryLayout.IsVisible = false;
            PostageHistoryLayout.IsVisible = false;
            NoHistoryLabel.IsVisible = true;
        }
        else
        {
            // HISTORY is turned back into text and parsed again, giving a JsonArray with no
            // parent. For example, a body of {"HISTORY":[{...},{...}]} yields a two-item array.
            arrayHistoryItems = (JsonArray)JsonNode.Parse(objHistory["HISTORY"].ToString());
        }
        
        return arrayHistoryItems;
    }

    public void TimeSpanPicker_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Stays at DateTime.MinValue for an index outside 0 to 2, such as -1. AdjustHistoryArray
        // then shows the unfiltered cache in that case.
        var dtMonthsPrevious = new DateTime();

        switch (TimeSpanPicker.SelectedIndex)
        {
            case 0:
                // Example: if now is 15 Jun, index 0 gives 15 Jun of the previous year, index 1
                // gives 15 Dec of the previous year, and index 2 gives 15 Mar of this year.
                dtMonthsPrevious = DateTime.Now.AddMonths(-12);
                break;
            case 1:
                dtMonthsPrevious = DateTime.Now.AddMonths(-6);
                break;
            case 2:
                dtMonthsPrevious = DateTime.Now.AddMonths(-3);
                break;
        }

        AdjustHistoryArray(dtMonthsPrevious);
    }

    public void AdjustHistoryArray(DateTime dtMonthsPrevious)
    {
        // Filters whichever table is visible. When the no-history label is showing, both tables
        // are hidden and nothing is rebuilt.
        if (MailHistoryLayout.IsVisible)
        {
            // Index 0, the 12-month span, renders the whole cache without comparing dates.
            if (TimeSpanPicker.SelectedIndex > 0)
            {
                // The deep copy is filtered, so the cached array keeps every item and a later
                // choice of a wider span can restore them.
                JsonArray jaNewMailHistory = (JsonArray)_MailHistoryArray.DeepClone();

                // The loop runs backwards so RemoveAt does not shift items that are still
                // unchecked. A forward loop would skip the item after each one removed.
                for (var i = jaNewMailHistory.Count - 1; i > -1; i--)
                {
                    // SENTDATE is parsed as a US-format date, so "03/04/2024" is March 4. An item
                    // dated earlier than the cutoff is removed, and an item exactly at the cutoff
                    // is kept.
                    if (DateTime.Compare(DateTime.Parse(jaNewMailHistory[i]["SENTDATE"].ToString(), CultureInfo.CreateSpecificCulture("en-US")), dtMonthsPrevious) < 0)
                    {
                        jaNewMailHistory.RemoveAt(i);
                    }
                }

                RefreshMailHistoryLayout(jaNewMailHistory);
            }
            else
            {
                RefreshMailHistoryLayout(_MailHistoryArray);
            }
        }
        else if (PostageHistoryLayout.IsVisible)
        {
            if (TimeSpanPicker.SelectedIndex > 0)
            {
                JsonArray jaNewPostageHistory = (JsonArray)_PostageHistoryArray.DeepClone();

                for (var i = jaNewPostageHistory.Count - 1; i > -1; i--)
                {
                    // Postage items are dated by their DATE field and parsed with the same US
                    // culture as mail items.
                    if (DateTime.Compare(DateTime.Parse(jaNewPostageHistory[i]["DATE"].ToString(), CultureInfo.CreateSpecificCulture("en-US")), dtMonthsPrevious) < 0)
                    {
                        jaNewPostageHistory.RemoveAt(i);
                    }
                }

                RefreshPostageHistoryLayout(jaNewPostageHistory);
            }
            else
            {
                RefreshPostageHistoryLayout(_PostageHistoryArray);
            }
        }
    }

    /// <summary>
    /// Rebuilds the mail table from scratch: one header grid, then one grid per item in
    /// ArrayOfHistoryItems. Each call replaces whatever table was there before.
    /// </summary>
    public void RefreshMailHistoryLayout(JsonArray ArrayOfHistoryItems)
    {
        // Clears old children so repeated filtering does not stack tables.
        if (MailHistoryLayout.Count > 0)
        {
            MailHistoryLayout.Children.Clear();
        }

        // A black background, 1-unit padding and 1-unit spacing let the black show between white
        // or grey cells, which draws thin borders.
        var grid = new Grid()
        {
            Padding = 1,
            RowSpacing = 1,
            ColumnSpacing = 1,
            Margin = new Thickness(10, 0, 10, 0),
            BackgroundColor = Colors.Black
        };
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
        // The star widths 1 : 0.35 : 0.35 give the date/address column about 59% of the width (1 /
        // 1.7). Each of the other two columns gets about 20.5%.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.35, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.35, GridUnitType.Star) });

        var labelDate = new Label
        {
            Text = "Date/Address",
            HorizontalTextAlignment = TextAlignment.Center,
            BackgroundColor = Colors.LightGray
        };
        var labelTracking = new Label
        {
            Text = "Tracking",
            HorizontalTextAlignment = TextAlignment.Center,
            BackgroundColor = Colors.LightGray
        };
        var labelPostage = new Label
        {
            Text = "Postage",
            HorizontalTextAlignment = TextAlignment.Center,
            BackgroundColor = Colors.LightGray
        };
        Grid.SetColumn(labelTracking, 1);
        Grid.SetColumn(labelPostage, 2);

        grid.Children.Add(labelDate);
        grid.Children.Add(labelTracking);
        grid.Children.Add(labelPostage);

        // The header grid is added first so it stays above the item rows.
        MailHistoryLayout.Children.Add(grid);

        foreach (var jaItem in ArrayOfHistoryItems)
        {
            Grid gridGrid = FormMailGrid(jaItem);

            MailHistoryLayout.Children.Add(gridGrid);
        }
    }

    public Grid FormMailGrid(JsonNode aHistoryItem)
    {
        // The top margin of -7 pulls each row up against the row above, so the rows stack as one
        // continuous table.
        var grid = new Grid()
        {
            Padding = 1,
            RowSpacing = 1,
            ColumnSpacing = 1,
            Margin = new Thickness(10, -7, 10, 0),
            BackgroundColor = Colors.Black
        };
        // The 110-unit row height leaves room for the five stacked labels in the first column.
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(110) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.35, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.35, GridUnitType.Star) });

        // The first column stacks the sent date in bold and then the shipping name and three
        // address lines. Their -5 top margins pack the lines closely.
        var stackDate = new StackLayout()
        {
            BackgroundColor = Colors.White,
            Children =
            {
                new Label {Text = aHistoryItem["SENTDATE"].ToString(), Margin = new Thickness(5, 2, 0, 0), FontAttributes=FontAttributes.Bold, FontSize = 14 },
                new Label { Text = aHistoryItem["SHIPPINGNAME"].ToString(), Margin = new Thickness(5, -5, 0, 0), FontSize = 14 },
                new Label { Text = aHistoryItem["MAILADDRESS1"].ToString(), Margin = new Thickness(5, -5, 0, 0), FontSize = 14 },
                new Label { Text = aHistoryItem["MAILADDRESS2"].ToString(), Margin = new Thickness(5, -5, 0, 0), FontSize = 14 },
                new Label { Text = aHistoryItem["MAILADDRESS3"].ToString(), Margin = new Thickness(5, -5, 0, 0), FontSize = 14 },
            }
        };
        grid.Children.Add(stackDate);

        // The comparison ignores case. An "unused label" entry shows a single message spanning the
        // tracking and postage columns instead of a link and an amount.
        if(aHistoryItem["SHIPTYPE"].ToString().ToUpper() == "UNUSED LABEL")
        {
            var labelTrackingTemp = new Label
            {
                Text = "Nothing sent on the scheduled mailing date.",
                BackgroundColor = Colors.White,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14
            };

            Grid.SetColumn(labelTrackingTemp, 1);
            Grid.SetColumnSpan(labelTrackingTemp, 2);

            grid.Children.Add(labelTrackingTemp);
        }
        else
        {
            // The carrier and tracking number are packed into one string joined by "<<>>".
            // TapGestureRecognizer_TrackingLink splits the string on that same delimiter, so the
            // two must match.
            string tempParameter = aHistoryItem["CARRIERNAME"].ToString() + "<<>>" + aHistoryItem["TRACKINGNUMBER"].ToString();

            var tapTrackingLabel = new TapGestureRecognizer();
            tapTrackingLabel.CommandParameter = tempParameter;
            // The lambda forwards to the page handler. The handler receives TappedEventArgs, whose
            // Parameter carries the CommandParameter set above.
            tapTrackingLabel.Tapped += (s, e) =>
            {
                TapGestureRecognizer_TrackingLink(s, e);
            };

            var spanCarrierName = new Span // spans are useful for formatted strings
            {
                Text = aHistoryItem["CARRIERNAME"].ToString(),
                TextColor = Colors.Blue,
                TextDecorations = TextDecorations.Underline // standard text decorations available
            };
            // The tap recognizer is attached to the span, so only the carrier text responds to
            // taps.
            spanCarrierName.GestureRecognizers.Add(tapTrackingLabel);

            var formattedString = new FormattedString();
            formattedString.Spans.Add(spanCarrierName);

            var labelTracking = new Label();
            labelTracking.FormattedText = formattedString;
            labelTracking.BackgroundColor = Colors.White;
            labelTracking.HorizontalTextAlignment = TextAlignment.Center;
            labelTracking.FontSize = 14;
            Grid.SetColumn(labelTracking, 1);

            // The amount is parsed as a US-format number and formatted as currency in the device's
            // current culture. For example, "12.5" becomes "$12.50" under a US culture.
            var labelPostage = new Label()
            {
                Text = Convert.ToDecimal(aHistoryItem["POSTAGEAMOUNT"].ToString(), new CultureInfo("en-US")).ToString("C"),
                BackgroundColor = Colors.White,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14
            };
            Grid.SetColumn(labelPostage, 2);

            grid.Children.Add(labelTracking);
            grid.Children.Add(labelPostage);
        }
        return grid;
    }

    /// <summary>
    /// Same rebuild flow as RefreshMailHistoryLayout, with Date, Postage and Description columns.
    /// </summary>
    public void RefreshPostageHistoryLayout(JsonArray ArrayOfHistoryItems)
    {
        if (PostageHistoryLayout.Count > 0)
        {
            PostageHistoryLayout.Children.Clear();
        }

        var grid = new Grid()
        {
            Padding = 1,
            RowSpacing = 1,
            ColumnSpacing = 1,
            Margin = new Thickness(10,0,10,0),
            BackgroundColor = Colors.Black
        };
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
        // The star widths 0.5 : 0.4 : 1 out of 1.9 give Date about 26%, Postage about 21% and
        // Description about 53% of the width.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var labelDate = new Label
        {
            Text = "Date",
            HorizontalTextAlignment = TextAlignment.Center,
            BackgroundColor = Colors.LightGray
        };
        var labelPostage = new Label
        {
            Text = "Postage",
            HorizontalTextAlignment = TextAlignment.Center,
            BackgroundColor = Colors.LightGray
        };
        var labelDescription = new Label
        {
            Text = "Description",
            HorizontalTextAlignment = TextAlignment.Center,
            BackgroundColor = Colors.LightGray
        };
        Grid.SetColumn(labelPostage, 1);
        Grid.SetColumn(labelDescription, 2);

        grid.Children.Add(labelDate);
        grid.Children.Add(labelPostage);
        grid.Children.Add(labelDescription);

        PostageHistoryLayout.Children.Add(grid);

        foreach (var jaItem in ArrayOfHistoryItems)
        {
            Grid gridGrid = FormPostageGrid(jaItem);

            PostageHistoryLayout.Children.Add(gridGrid);
        }
    }

    /// <summary>
    /// Builds one 40-unit-high postage row. Unlike the mail rows, POSTAGEAMOUNT is shown as the raw
    /// server text, not formatted as currency.
    /// </summary>
    public Grid FormPostageGrid(JsonNode aHistoryItem)
    {
        var grid = new Grid()
        {
            Padding = 1,
            RowSpacing = 1,
            ColumnSpacing = 1,
            Margin = new Thickness(10, -7, 10, 0),
            BackgroundColor = Colors.Black
        };
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // Column settings match the header from RefreshPostageHistoryLayout so the cells line up
        // under their headings.
        var labelDate = new Label()
        {
            Text = aHistoryItem["DATE"].ToString(),
            BackgroundColor = Colors.White,
            HorizontalTextAlignment = TextAlignment.Center,
            FontSize = 14
        };

        var labelPostage = new Label()
        {
            Text = aHistoryItem["POSTAGEAMOUNT"].ToString(),
            BackgroundColor = Colors.White,
            HorizontalTextAlignment = TextAlignment.Center,
            FontSize = 14
        };
        Grid.SetColumn(labelPostage, 1);

        var labelDescription = new Label()
        {
            Text = aHistoryItem["DESCRIPTION"].ToString(),
            BackgroundColor = Colors.White,
            HorizontalTextAlignment = TextAlignment.Center,
            FontSize = 14
        };
        Grid.SetColumn(labelDescription, 2);

        grid.Children.Add(labelDate);
        grid.Children.Add(labelPostage);
        grid.Children.Add(labelDescription);

        return grid;
    }

    public async void TapGestureRecognizer_TrackingLink(object sender, EventArgs e)
    {
        string websitePathInfo = "";

        // The cast assumes that TappedEventArgs are passed on, as the span's Tapped lambda does.
        var tappedEventArgs = (TappedEventArgs)e;

        var parameter = tappedEventArgs.Parameter;

        // Without internet access the handler shows an alert and stops before building any
        // address.
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await
            Microsoft.Maui.Controls.Application.Current.Windows[0].Page.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");
            return;
        }

        var delimiter = "<<>>";
        // RemoveEmptyEntries drops blank pieces. For example, "X<<>>" with an empty tracking
        // number gives one piece, and the length check below then returns.
        string[] splitCarrierAndTrackingNumber = parameter.ToString().Split(new[] { delimiter }, StringSplitOptions.RemoveEmptyEntries);

        if (splitCarrierAndTrackingNumber.Length < 2)
        {
            return;
        }

        // The carrier match is exact and case-sensitive against three names. Any other carrier
        // leaves websitePathInfo empty.
        switch (splitCarrierAndTrackingNumber[0])
        {
            case "USPS":
                websitePathInfo = "https://tools.usps.com/go/TrackConfirmAction_input?strOrigTrackNum=" + splitCarrierAndTrackingNumber[1];
                break;
            case "UPS":
                websitePathInfo = "http://wwwapps.ups.com/WebTracking/track?track=yes&trackNums=" + splitCarrierAndTrackingNumber[1];
                break;
            case "FEDEX":
                websitePathInfo = "https://www.fedex.com/apps/fedextrack/?action=track&trackingnumber=" + splitCarrierAndTrackingNumber[1];
                break;
        }

        // Nothing opens for an unrecognised carrier.
        if (string.IsNullOrEmpty(websitePathInfo))
        {
            return;
        }

        // SystemPreferred opens the page in the platform's preferred in-app browser view where one
        // exists.
        await Browser.OpenAsync(websitePathInfo, BrowserLaunchMode.SystemPreferred);
    }
}
