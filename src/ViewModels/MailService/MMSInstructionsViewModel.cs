/*
 * Backs a mailing-instruction form that either creates a mailing instruction or places a mail hold
 * for the member read from the cached "clubinfo_key" JSON. The constructor sets visibility flags
 * and placeholder texts, then starts Init without awaiting it. Init builds the blackout date list,
 * refreshes the server time through GetServerTime and derives the earliest start and end dates
 * with GetNextBusinessDay. The Select commands fill the picker texts from action sheets.
 * UpdateInstructions compares those texts with their placeholders to validate, reports the failing
 * field names through WeakReferenceMessenger, sends the request through TalkToServer and navigates
 * back once the server answers with a success status.
 */
using System.ComponentModel;
using System.Globalization;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using CommunityToolkit.Mvvm.Messaging;
using IxbeVan.Helpers;
using IxbeVan.Messages;
using MonkeyCache.FileStore;


namespace IxbeVan.ViewModels.MailService;

/// <summary>
/// Raises PropertyChanged for most properties, but MinStartDate, MinEndDate, ServerTime and
/// BlackOutDates raise no notification.
/// </summary>
internal class MMSInstructionsViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// The navigation argument is stored in Navigation but is not used by the methods here; leaving
    /// the page goes through Shell.Current instead.
    /// </summary>
    public MMSInstructionsViewModel(INavigation navigation)
    {
        Navigation = navigation;
        // The save button starts visible with the spinner hidden; UpdateInstructions swaps the two
        // while a request is in flight.
        ButtonVisible = true;
        SpinnerVisible = false;
        EndDateVisible = false;
        IntervalVisible = false;
        HoldMailVisible = false;
        CreateMailingVisible = true;
        // Each date has two labels; only the first is switched here and in SelectFrequency, and
        // UpdateInstructions names StartDateLabel1 and EndDateLabel1 when flagging a missing date.
        StartDateLabel1Visible = true;
        StartDateLabel2Visible = false;
        EndDateLabel1Visible = true;
        EndDateLabel2Visible = false;

        // Empty strings matter: UpdateInstructions treats "" as missing for required fields and
        // turns it into "None" for optional ones.
        StreetOne = "";
        StreetTwo = "";
        CityStateZip = "";
        PhoneNumber = "";
        Email = "";
        Message = "";
        // These prompt texts double as "nothing chosen" markers; UpdateInstructions and the Select
        // methods compare against the exact same strings, so a change to one must be made
        // everywhere.
        IWouldLikeTo = "Create Mailing Instruction";
        MailingFrequency = "Select Mailing Frequency...";
        DeliveryService = "Select Delivery Service...";
        Interval = "Select Interval...";
        StartDatePicked = "Select Start Date...";
        EndDatePicked = "Select End Date...";

        SaveCommand = new AsyncCommand(UpdateInstructions);
        IWouldLikeToCommand = new AsyncCommand(SetIWouldLikeTo);
        SelectFrequencyCommand = new AsyncCommand(SelectFrequency);
        SelectDeliveryCommand = new AsyncCommand(SelectDelivery);
        SelectIntervalCommand = new AsyncCommand(SelectInterval);

        // A constructor cannot await, so Init runs through this local async void method; the
        // constructor returns before Init finishes, and the date properties keep their default
        // values until then.
        async void InitAction()
        {
            await Init();
        }

        InitAction();
    }

    //========= Handling Properties ============================================

    private readonly Microsoft.Maui.WeakEventManager weakEventManager = new Microsoft.Maui.WeakEventManager();

    private bool _buttonVisible;
    private bool _spinnerVisible;
    private bool _endDateVisible;
    private bool _intervalVisible;
    private bool _holdMailVisible;
    private bool _createMailingVisible;
    private bool _startDateLabel1Visible;
    private bool _startDateLabel2Visible;
    private bool _endDateLabel1Visible;
    private bool _endDateLabel2Visible;
    private string _iWouldLikeTo;
    private string _memberName;
    private string _streetOne;
    private string _streetTwo;
    private string _cityStateZip;
    private string _phoneNumber;
    private string _email;
    private string _message;
    private DateTime _startDate;
    private DateTime _endDate;
    private DateTime _minStartDate;
    private DateTime _minEndDate;
    private string _mailingFrequency;
    private string _deliveryService;
    private string _interval;
    private string _startDatePicked;
    private string _endDatePicked;
    private string _serverTime;
    /// <summary>
    /// Holds blackout dates parsed at midnight; GetNextBusinessDay and Init look them up with
    /// List.Contains, which matches only exact DateTime values, so any time part would stop a
    /// match.
    /// </summary>
    private List<DateTime> _blackOutDates;

    public bool ButtonVisible
    {
        get => _buttonVisible;
        set
        {
            _buttonVisible = value;
            OnPropertyChanged(nameof(ButtonVisible));
        }
    }

    public bool SpinnerVisible
    {
        get => _spinnerVisible;
        set
        {
            _spinnerVisible = value;
            OnPropertyChanged(nameof(SpinnerVisible));
        }
    }

    public bool EndDateVisible
    {
        get => _endDateVisible;
        set
        {
            _endDateVisible = value;
            OnPropertyChanged(nameof(EndDateVisible));
        }
    }

    public bool IntervalVisible
    {
        get => _intervalVisible;
        set
        {
            _intervalVisible = value;
            OnPropertyChanged(nameof(IntervalVisible));
        }
    }

    public bool HoldMailVisible
    {
        get => _holdMailVisible;
        set
        {
            _holdMailVisible = value;
            OnPropertyChanged(nameof(HoldMailVisible));
        }
    }

    public bool CreateMailingVisible
    {
        get => _createMailingVisible;
        set
        {
            _createMailingVisible = value;
            OnPropertyChanged(nameof(CreateMailingVisible));
        }
    }

    public bool StartDateLabel1Visible
    {
        get => _startDateLabel1Visible;
        set
        {
            _startDateLabel1Visible = value;
            OnPropertyChanged(nameof(StartDateLabel1Visible));
        }
    }

    public bool StartDateLabel2Visible
    {
        get => _startDateLabel2Visible;
        set
        {
            _startDateLabel2Visible = value;
            OnPropertyChanged(nameof(StartDateLabel2Visible));
        }
    }

    public bool EndDateLabel1Visible
    {
        get => _endDateLabel1Visible;
        set
        {
            _endDateLabel1Visible = value;
            OnPropertyChanged(nameof(EndDateLabel1Visible));
        }
    }

    public bool EndDateLabel2Visible
    {
        get => _endDateLabel2Visible;
        set
        {
            _endDateLabel2Visible = value;
            OnPropertyChanged(nameof(EndDateLabel2Visible));
        }
    }

    public string IWouldLikeTo
    {
        get => _iWouldLikeTo;
        set
        {
            _iWouldLikeTo = value;
            OnPropertyChanged(nameof(IWouldLikeTo));
        }
    }

    public string MemberName
    {
        get => _memberName;
        set
        {
            _memberName = value;
            OnPropertyChanged(nameof(MemberName));
        }
    }

    public string StreetOne
    {
        get => _streetOne;
        set
        {
            _streetOne = value;
            OnPropertyChanged(nameof(StreetOne));
        }
    }

    public string StreetTwo
    {
        get => _streetTwo;
        set
        {
            _streetTwo = value;
            OnPropertyChanged(nameof(StreetTwo));
        }
    }

    public string CityStateZip
    {
        get => _cityStateZip;
        set
        {
            _cityStateZip = value;
            OnPropertyChanged(nameof(CityStateZip));
        }
    }

    public string PhoneNumber
    {
        get => _phoneNumber;
        set
        {
            _phoneNumber = value;
            OnPropertyChanged(nameof(PhoneNumber));
        }
    }

    public string Email
    {
        get => _email;
        set
        {
            _email = value;
            OnPropertyChanged(nameof(Email));
        }
    }

    public string Message
    {
        get => _message;
        set
        {
            _message = value;
            OnPropertyChanged(nameof(Message));
        }
    }

    public DateTime StartDate
    {
        get => _startDate;
        set
        {
            _startDate = value;
            OnPropertyChanged(nameof(StartDate));
        }
    }

    public DateTime EndDate
    {
        get => _endDate;
        set
        {
            _endDate = value;
            OnPropertyChanged(nameof(EndDate));
        }
    }

    /// <summary>
    /// This setter raises no change notification, so a view only sees the value present when it
    /// reads the property.
    /// </summary>
    public DateTime MinStartDate
    {
        get => _minStartDate;
        set
        {
            _minStartDate = value;
        }
    }

    public DateTime MinEndDate
    {
        get => _minEndDate;
        set
        {
            _minEndDate = value;            
        }
    }

    public string MailingFrequency
    {
        get => _mailingFrequency;
        set
        {
            _mailingFrequency = value;
            OnPropertyChanged(nameof(MailingFrequency));
        }
    }

    public string DeliveryService
    {
        get => _deliveryService;
        set
        {
            _deliveryService = value;
            OnPropertyChanged(nameof(DeliveryService));
        }
    }

    public string Interval
    {
        get => _interval;
        set
        {
            _interval = value;
            OnPropertyChanged(nameof(Interval));
        }
    }

    public string StartDatePicked
    {
        get => _startDatePicked;
        set
        {
            _startDatePicked = value;
            OnPropertyChanged(nameof(StartDatePicked));
        }
    }

    public string EndDatePicked
    {
        get => _endDatePicked;
        set
        {
            _endDatePicked = value;
            OnPropertyChanged(nameof(EndDatePicked));
        }
    }

    /// <summary>
    /// Set first from the cached club info and then from the server in GetServerTime; Init parses
    /// it to decide whether the office is already closed today.
    /// </summary>
    public string ServerTime
    {
        get => _serverTime;
        set
        {
            _serverTime = value;
        }
    }

    public List<DateTime> BlackOutDates
    {
        get => _blackOutDates;
        set
        {
            _blackOutDates = value;
        }
    }

    public INavigation Navigation { get; set; }

    /// <summary>
    /// Handlers are stored through MAUI's WeakEventManager, so a subscribed view is not kept alive
    /// by this view model.
    /// </summary>
    event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
    {
        add => weakEventManager.AddEventHandler(value, nameof(INotifyPropertyChanged.PropertyChanged));
        remove => weakEventManager.RemoveEventHandler(value, nameof(INotifyPropertyChanged.PropertyChanged));
    }

    /// <summary>
    /// Every notifying setter funnels through here, and the event name passed must match the one
    /// used in add and remove.
    /// </summary>
    private void OnPropertyChanged(string propertyName)
    {
        weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(propertyName), nameof(INotifyPropertyChanged.PropertyChanged));
    }

    public ICommand SaveCommand { get; protected set; }
    public ICommand IWouldLikeToCommand { get; protected set; }
    public ICommand SelectFrequencyCommand { get; protected set; }
    public ICommand SelectDeliveryCommand { get; protected set; }
    public ICommand SelectIntervalCommand { get; protected set; }

    //============= Handling Methods ============================================

    public async Task Init()
    {
        // Assumes the cache holds "clubinfo_key" with an MMSINFO object; a missing key or node
        // makes the indexers fail before any date is set.
        JsonObject clubInfoJson = Barrel.Current.Get<JsonObject>("clubinfo_key");
        MemberName = clubInfoJson["MMSINFO"]["FIRST"].ToString() + " " + clubInfoJson["MMSINFO"]["LAST"].ToString();
        var jsonString = clubInfoJson["MMSINFO"]["MAILINSTRUCTPROHIBITDATES"].ToString();
        // MAILINSTRUCTPROHIBITDATES is itself a JSON array kept as a string, so it is parsed a
        // second time to reach the individual dates.
        var jsonArray = (JsonArray)JsonNode.Parse(jsonString);

        List<DateTime> bodList = new List<DateTime>();

        // The en-US culture fixes the month/day order when parsing the blackout dates and today's
        // date, whatever the device locale.
        var culture = CultureInfo.CreateSpecificCulture("en-US");
        for (int i = 0; i < jsonArray.Count; i++)
        {
            bodList.Add(DateTime.Parse(jsonArray[i].ToString(), culture));
        }
        BlackOutDates = bodList;
        DateTime dateTimeStamp = DateTime.Now;
        // Formatting with "d" and parsing back drops the time of day, so varTodayDT lands at
        // midnight and can match an entry in BlackOutDates.
        string varToday = dateTimeStamp.ToString("d", culture);
        DateTime varTodayDT = DateTime.Parse(varToday, culture);

        // Awaited so ServerTime holds either the cached or the fresh value before the closing-time
        // check below.
        await GetServerTime(clubInfoJson);
        //Are they closed today? If they are after 4:30 PM today they are closed
        bool boolClosedToday = false;
        // Parsing a time-only string yields that time on the current date, so when ServerTime
        // holds only a time this is a time-of-day test; the weekday tests use the device clock,
        // not the server time.
        if (BlackOutDates.Contains(varTodayDT) || DateTime.Parse(ServerTime) > DateTime.Parse("4:30:00 PM") || DateTime.Now.DayOfWeek == DayOfWeek.Saturday || DateTime.Now.DayOfWeek == DayOfWeek.Sunday)
        {
            boolClosedToday = true;
        }
        // The earliest start is the next business day after today, and one more business day when
        // today is closed; for example, a Wednesday after 4:30 PM gives Thursday, then Friday.
        MinStartDate = GetNextBusinessDay(varTodayDT);
        if (boolClosedToday)
        {
            MinStartDate = GetNextBusinessDay(MinStartDate);
        }
        // The end date must be at least one business day after the start: a Friday start gives a
        // Monday minimum end, unless that Monday is a blackout date.
        MinEndDate = GetNextBusinessDay(MinStartDate);
        StartDate = MinStartDate;
        EndDate = MinEndDate;
    }

    /// <summary>
    /// Returns the first weekday strictly after the given date that is not in BlackOutDates;
    /// BlackOutDates must be set first, since Contains is called on it.
    /// </summary>
    public DateTime GetNextBusinessDay(DateTime varStartDate)
    {
        bool nextDateChosen = false;
        // The search starts one day later, so the given date itself is never returned, even when
        // it is a business day.
        DateTime newStartDate = varStartDate.AddDays(1);
        do
        {
            // For a Friday input, Saturday and Sunday are skipped and Monday is returned; if
            // Monday is blacked out, Tuesday is returned.
            if (BlackOutDates.Contains(newStartDate) || newStartDate.DayOfWeek == DayOfWeek.Saturday || newStartDate.DayOfWeek == DayOfWeek.Sunday)
            {
                newStartDate = newStartDate.AddDays(1);
            }
            else
            {
                nextDateChosen = true;
            }
        } while (!nextDateChosen);
        return newStartDate;
    }

    //--------------------------------------------------------------
    public async Task UpdateInstructions()
    {
        HttpResponseMessage response = new HttpResponseMessage();
        string responseString;

        //===============Invalid users need not apply ==========================================
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("No Internet", "You need internet access to use this feature.", "OK");
            return;
        }
        List<string> fieldList = new List<string>();
        string varMemberName;
        string varStreetOne;
        string varStreetTwo;
        string varCityStateZip;
        string varPhone;
        string varEmail;
        string varMessage;
        string varInterval;
        
        // Only the create path validates fields; a mail hold sends "None" for every address and
        // contact value.
        if (IWouldLikeTo == "Create Mailing Instruction")
        {
            bool isValid = true;
            if (MemberName == "")
            {
                isValid = false;
                fieldList.Add("MemberNameLayout");
            }
            if (StreetOne == "")
            {
                isValid = false;
                fieldList.Add("StreetOneLayout");
            }
            if (CityStateZip == "")
            {
                isValid = false;
                fieldList.Add("CityStateZipLayout");
            }
            if (MailingFrequency == "Select Mailing Frequency...")
            {
                isValid = false;
                fieldList.Add("FrequencyLabel");
            }
            if (DeliveryService == "Select Delivery Service...")
            {
                isValid = false;
                fieldList.Add("DeliveryLabel");
            }
            if (StartDatePicked == "Select Start Date...")
            {
                isValid = false;
                fieldList.Add("StartDateLabel1");
            }
            // Both recurring frequencies need an interval, but only "Recurring Until End Date"
            // also needs an end date.
            if (MailingFrequency == "Recurring Until Further Notice" && Interval == "Select Interval...")
            {
                isValid = false;
                fieldList.Add("IntervalLabel");
            }
            if (MailingFrequency == "Recurring Until End Date")
            {
                if (Interval == "Select Interval...")
                {
                    isValid = false;
                    fieldList.Add("IntervalLabel");
                }
                if (EndDatePicked == "Select End Date...")
                {
                    isValid = false;
                    fieldList.Add("EndDateLabel1");
                }
            }
            // "Passed" is added only when nothing failed, so a receiver can tell a clean result
            // from a list of failing field names.
            if (isValid)
            {
                fieldList.Add("Passed");
            }
            // The list is sent even when validation passes, which lets the receiver clear earlier
            // error highlighting.
            WeakReferenceMessenger.Default.Send(new SendFieldListMessage(fieldList));
            if (!isValid)
            {
                await Application.Current.Windows[0].Page.DisplayAlert("Required Fields", "One or more required fields are empty or a selection has not been made.", "OK");
                return;
            }
            varMemberName = MemberName;
            varStreetOne = StreetOne;
            // Optional fields left empty are sent as "None" rather than as an empty string.
            varStreetTwo = StreetTwo == "" ? "None" : StreetTwo;
            varCityStateZip = CityStateZip;
            varPhone = PhoneNumber == "" ? "None" : PhoneNumber;
            varEmail = Email == "" ? "None" : Email;
            varMessage = Message == "" ? "None" : Message;
            varInterval = Interval == "Select Interval..." ? "None" : Interval;
        }
        else
        {
            // The hold path still sends the chosen dates, frequency and delivery text as they
            // stand, without validation.
            varMemberName = "None";
            varStreetOne = "None";
            varStreetTwo = "None";
            varCityStateZip = "None";
            varPhone = "None";
            varEmail = "None";
            varMessage = "None";
            varInterval = "None";
        }
        //================== Don't want to ship UPS or FedEx PO Box or General Delivery ==================
        if (DeliveryService.Contains("UPS"))
        {
            // Delivery names are matched by substring, and "USPS" does not contain "UPS", so only
            // the UPS options reach this check; the test looks for "po box" anywhere in either
            // street line, ignoring case.
            if (StreetOne.IndexOf("po box", StringComparison.OrdinalIgnoreCase) >= 0 ||
                StreetTwo.IndexOf("po box", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                await Application.Current.Windows[0].Page.DisplayAlert("UPS", "UPS will not ship to a PO Box.", "OK");
                return;
            }
            if (StreetOne.IndexOf("general delivery", StringComparison.OrdinalIgnoreCase) >= 0 ||
                StreetTwo.IndexOf("general delivery", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                await Application.Current.Windows[0].Page.DisplayAlert("UPS", "UPS will not ship to a General Delivery.", "OK");
                return;
            }
        }
        // Same PO Box and General Delivery screening as for UPS, run only for the FedEx options.
        if (DeliveryService.Contains("FedEx"))
        {
            if (StreetOne.IndexOf("po box", StringComparison.OrdinalIgnoreCase) >= 0 ||
                StreetTwo.IndexOf("po box", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                await Application.Current.Windows[0].Page.DisplayAlert("FedEx", "FedEx will not ship to a PO Box.", "OK");
                return;
            }
            if (StreetOne.IndexOf("general delivery", StringComparison.OrdinalIgnoreCase) >= 0 ||
                StreetTwo.IndexOf("general delivery", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                await Application.Current.Windows[0].Page.DisplayAlert("FedEx", "FedEx will not ship to a General Delivery.", "OK");
                return;
            }
        }
        // Credentials come from secure storage and the MMS number from the cached club info; all
        // three go to the server along with the form values.
        string varUsername = await SecureStorage.GetAsync("username_key");
        string varToken = await SecureStorage.GetAsync("token_key");
        JsonObject clubInfoJson = Barrel.Current.Get<JsonObject>("clubinfo_key");
        string varMmsNumber = clubInfoJson["MMSINFO"]["MMSNUMBER"].ToString();


        // The save button is hidden from here until the request fails, which prevents a second
        // submission; on success it stays hidden because the page is left.
        ButtonVisible = false;
        SpinnerVisible = true;

        try
        {
            
            // Dates are formatted with "d" in the current culture, unlike the en-US parsing in
            // Init.
            response = await TalkToServer.CreateMailingInstruction(IWouldLikeTo, varToken, varUsername,
                varMmsNumber, varMemberName, varStreetOne, varStreetTwo, varCityStateZip, varPhone, varEmail,
                varMessage, StartDate.ToString("d"), EndDate.ToString("d"), MailingFrequency, DeliveryService, varInterval);
            if (response.IsSuccessStatusCode)
            {
                responseString = response.Content.ReadAsStringAsync().Result.ToString();
                // The server's response body is shown to the user as is, as the confirmation
                // message.
                await Application.Current.Windows[0].Page.DisplayAlert("Message", responseString, "OK");
            }
            else
            {
                await
                    Application.Current.Windows[0].Page.DisplayAlert("Message",
                        $"The app had a problem talking to the server. Status code: {response.StatusCode}", "OK");
                // On a failure the button comes back and the spinner hides so the user can retry;
                // the form values are kept.
                ButtonVisible = true;
                SpinnerVisible = false;
                return;
            }
        }
        catch (Exception ex)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Message", ex.ToString(), "OK");
            ButtonVisible = true;
            SpinnerVisible = false;
            return;
        }
        // Reached only after a success status, because every failure path above returns first.
        await GotoMyMailService();
    }

    /// <summary>
    /// The action sheet has no Cancel button; any answer other than the two options, such as a
    /// dismissal, falls back to creating a mailing instruction.
    /// </summary>
    public async Task SetIWouldLikeTo()
    {
        var answer = await Application.Current.Windows[0].Page.DisplayActionSheet("I would like to:",
            null, null,
            "Hold Mail", "Create Mailing Instruction");
        if (answer == "Hold Mail" || answer == "Create Mailing Instruction")
        {
            // Exactly one of the two form sections is visible after this call.
            HoldMailVisible = answer == "Hold Mail" ? true : false;
            CreateMailingVisible = answer == "Create Mailing Instruction" ? true : false;
            IWouldLikeTo = answer;
        }
        else
        {
            HoldMailVisible = false;
            CreateMailingVisible = true;
            IWouldLikeTo = "Create Mailing Instruction";
        }
    }

    public async Task SelectFrequency()
    {
        var answer = await Application.Current.Windows[0].Page.DisplayActionSheet("Select Mailing Frequency:",
            "Cancel", null,
            "One Time Only", "Recurring Until Further Notice", "Recurring Until End Date");

        // Cancelling or dismissing restores the placeholder, so validation in UpdateInstructions
        // treats the frequency as not chosen.
        MailingFrequency = answer == null || answer == "Cancel" ? "Select Mailing Frequency..." : answer;

        // Only the end-date frequency shows the end-date picker.
        EndDateVisible = answer == "Recurring Until End Date" ? true : false;

        // Every answer except "One Time Only" shows the interval picker, including Cancel and a
        // dismissal.
        IntervalVisible = answer != "One Time Only" ? true : false;

        // Frequencies without an end date reset the end-date text to its placeholder, so a stale
        // end date is not kept.
        if (answer == "One Time Only" || answer == "Recurring Until Further Notice")
        {
            EndDatePicked = "Select End Date...";
            EndDateLabel1Visible = true;
            EndDateLabel2Visible = false;
        }
    }

    public async Task SelectDelivery()
    {
        var answer = await Application.Current.Windows[0].Page.DisplayActionSheet("Select Delivery Service:",
            "Cancel", null,
            "USPS", "UPS Overnight (Starts at $45.)", "UPS Ground", "UPS 2 Day", "UPS 3 Day", "FedEx Overnight (Starts at $45.)",
            "FedEx Ground", "FedEx 2 Day", "FedEx 3 Day");
        // The chosen text is stored verbatim; UpdateInstructions relies on it containing "UPS" or
        // "FedEx" to screen addresses.
        DeliveryService = answer == null || answer == "Cancel" ? "Select Delivery Service..." : answer;
    }

    public async Task SelectInterval()
    {
        var answer = await Application.Current.Windows[0].Page.DisplayActionSheet("Select Interval:",
            "Cancel", null,
            "Specified in instructions below", "Every Monday", "Every Tuesday", "Every Wednesday", "Every Thursday",
            "Every Friday", "Every Other Monday", "Every Other Tuesday", "Every Other Wednesday", "Every Other Thursday",
            "Every Other Friday", "1st Of Each Month", "15th Of Each Month", "28th Of Each Month", "Every Weekday");
        // Cancel resets to the placeholder, which UpdateInstructions later sends as "None".
        Interval = answer == null || answer == "Cancel" ? "Select Interval..." : answer;
    }

    //---------------------------------------------
    public async Task GotoMyMailService()
    {
        // ".." asks Shell to go back one level in the navigation stack.
        await Shell.Current.GoToAsync("..");
    }

    //--------------------------------------------------
    public async Task GetServerTime(JsonObject clubInfoJson)
    {
        ServerTime = clubInfoJson["CLUBINFO"]["SERVERTIME"].ToString(); // the stored server time, unless the server answers
        //==============Invalid users need not apply ===================================
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            // Offline, the cached server time from the club info is kept without any alert.
            return;
        }
        HttpResponseMessage response = new HttpResponseMessage();
        string responseString = "";
        string varUsername = await SecureStorage.GetAsync("username_key");
        string varToken = await SecureStorage.GetAsync("token_key");
        try
        {
            // Any failure below leaves ServerTime at the cached value, so Init can still run its
            // closing-time check.
            response = await TalkToServer.GetServerTime(varUsername, varToken);
            if (response.IsSuccessStatusCode)
            {
                responseString = response.Content.ReadAsStringAsync().Result.ToString();
            }
            else
            {
                // A non-success status is reported to the user but does not stop Init; it goes on
                // with the cached time.
                await Application.Current.Windows[0].Page.DisplayAlert("ServerTime message", $"The app had a problem talking to the server (1). Status code: {response.StatusCode}", "OK");
                return;
            }
        }
        catch (Exception ex)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("ServerTime message", $"The app had a problem talking to the server (2): {ex}", "OK");
            return;
        }
        //get the server time from the server response
        ServerTime = responseString;
        //add the server time to the stored club info
        clubInfoJson["CLUBINFO"]["SERVERTIME"] = responseString;
        // Writing the club info back under the same key with a 30-day expiry means later reads of
        // "clubinfo_key" see the refreshed server time.
        TimeSpan barrelTime = new TimeSpan(30, 0, 0, 0);
        Barrel.Current.Add("clubinfo_key", clubInfoJson, barrelTime);
    }
}
