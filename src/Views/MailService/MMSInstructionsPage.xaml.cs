/*
 * Code-behind for a page where the user enters mailing instructions. It creates its view model
 * once and uses it both as the binding context and, through VM, for direct property writes from
 * event handlers. Field-check lists arrive over the weak messenger and tint failing inputs; the
 * back tap unregisters before navigating up. Two taps read the cached JSON under "clubinfo_key"
 * and show popups for previous addresses or for current and future instructions. A calendar popup
 * sets the start or end date and keeps the end date after the start date.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using CommunityToolkit.Maui.Views;
using IxbeVan.Messages;
using IxbeVan.ViewModels.MailService;
using IxbeVan.Views.Commons;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using IxbeVan.Models;
using System.Text.Json;
using System.Text.Json.Nodes;
using MonkeyCache;
using MonkeyCache.FileStore;
using System.Globalization;
using Syncfusion.Maui.Core;

namespace IxbeVan.Views.MailService;

public partial class MMSInstructionsPage : ContentPage
{
    /// <summary>
    /// Same instance as BindingContext, kept typed so handlers can set properties without casting.
    /// </summary>
    MMSInstructionsViewModel VM;
    public MMSInstructionsPage()
    {
        // The view model receives this page's Navigation and is assigned before
        // InitializeComponent, so XAML controls inherit the context as they are created.
        MMSInstructionsViewModel mMSInstructionsViewModel = new MMSInstructionsViewModel(Navigation);
        BindingContext = mMSInstructionsViewModel;
        VM = mMSInstructionsViewModel;

        InitializeComponent();
        Init();
        // Register for receiving the field list
        WeakReferenceMessenger.Default.Register<SendFieldListMessage>(this, (r, m) =>
        {
            // Handle the received message
            ChangeFieldColors(m.Value);
        });
    }

    private async void TapGestureRecognizer_BackToMailService(object sender, EventArgs e)
    {
        // Unregistering before leaving stops ChangeFieldColors from running for a page that is
        // being navigated away from.
        WeakReferenceMessenger.Default.Unregister<SendFieldListMessage>(this);
        await Shell.Current.GoToAsync("..");
    }

    public void Init()
    {
#pragma warning disable CA1416 // Validate platform compatibility
#pragma warning disable CS0618 // Type or member is obsolete
        this.On<iOS>().SetUseSafeArea(true);
#pragma warning restore CA1416 // Validate platform compatibility
#pragma warning restore CS0618 // Type or member is obsolete
    }

    /// <summary>
    /// Resets all eight controls to their neutral look, then tints each control named in the list.
    /// For example, ["StreetOneLayout", "IntervalLabel"] turns those two pink and leaves the other
    /// six white or transparent.
    /// </summary>
    private void ChangeFieldColors(List<string> fieldCheckList)
    {
        List<String> LayoutControlList = new List<String> { "MemberNameLayout", "StreetOneLayout", "CityStateZipLayout", "FrequencyLabel", "DeliveryLabel", "StartDateLabel1", "IntervalLabel", "EndDateLabel1" };
        // The first three names are SfTextInputLayout controls and the rest are Labels, so the
        // index split depends on the list's order.
        for (int i = 0; i < 3; i++)
        {
            SfTextInputLayout LayoutControl = (SfTextInputLayout)(FindByName(LayoutControlList[i]));
            LayoutControl.ContainerBackground = Colors.White;
        }
        for (int i = 3; i < LayoutControlList.Count; i++)
        {
            Label LayoutControl = (Label)(FindByName(LayoutControlList[i]));
            LayoutControl.BackgroundColor = Colors.Transparent;
        }

        // "Passed" in the first slot means nothing failed. Any other list is read as control
        // names, and any name other than the three layout names is cast to Label.
        if (fieldCheckList[0] != "Passed")
        {
            foreach (string fieldCheck in fieldCheckList)
            {
                if (fieldCheck == "MemberNameLayout" || fieldCheck == "StreetOneLayout" || fieldCheck == "CityStateZipLayout")
                {
                    SfTextInputLayout Layout = (SfTextInputLayout)(FindByName(fieldCheck));
                    Layout.ContainerBackground = Color.FromArgb("#f9e6e6");
                }
                else
                {
                    Label Layout = (Label)(FindByName(fieldCheck));
                    Layout.BackgroundColor = Color.FromArgb("#f9e6e6");
                }
            }
        }
    }

    private async void UsePreviousAddressTap_Tapped(object sender, TappedEventArgs e)
    {
        List<PreviousAddress> PreviousAddresses = new List<PreviousAddress>();

        // Reads the cached JSON object; every lookup below goes through its MMSINFO node.
        JsonObject clubInfofromCacheJson = Barrel.Current.Get<JsonObject>(key: "clubinfo_key");
        // The string "NONE" marks an empty history. Otherwise the node's text is parsed again into
        // a JsonArray below.
        if (clubInfofromCacheJson["MMSINFO"]["PREVIOUSADDRESSES"].ToString() == "NONE")
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Message", "You have no previous mailing addresses on file.", "OK");
            return;
        }

        JsonArray PreviousAddrjsonDoc = (JsonArray)JsonNode.Parse(clubInfofromCacheJson["MMSINFO"]["PREVIOUSADDRESSES"].ToString());
        for (int jsonindex=0; jsonindex<PreviousAddrjsonDoc.Count; jsonindex++)
        {
            PreviousAddress tmpPreviousAdress = new PreviousAddress
            {
                address1 = PreviousAddrjsonDoc[jsonindex]["ADDRESS1"].ToString(),
                address2 = PreviousAddrjsonDoc[jsonindex]["ADDRESS2"].ToString(),
                address3 = PreviousAddrjsonDoc[jsonindex]["ADDRESS3"].ToString()
            };
            PreviousAddresses.Add(tmpPreviousAdress);
        }

        // The display name is FIRST and LAST joined by one space, and the same value is written to
        // VM.MemberName on selection.
        string MailToName = clubInfofromCacheJson["MMSINFO"]["FIRST"].ToString() + " " + clubInfofromCacheJson["MMSINFO"]["LAST"].ToString();
        PreviousAddressesPopup popup = new PreviousAddressesPopup(MailToName, PreviousAddresses);
        var result = await this.ShowPopupAsync(popup);
        // The popup returns "Back" when dismissed. Any other value is read as the index of the
        // chosen entry in PreviousAddresses.
        if (result.ToString() != "Back")
        {
            VM.MemberName = MailToName;
            VM.StreetOne = PreviousAddresses[int.Parse(result.ToString())].address1;
            // An empty address3 means a two-line address, with the second line holding city, state
            // and zip, so StreetTwo is cleared. With three lines, the second is the street
            // continuation.
            if (PreviousAddresses[int.Parse(result.ToString())].address3 == "")
            {
                VM.StreetTwo = "";
                VM.CityStateZip = PreviousAddresses[int.Parse(result.ToString())].address2;
            }
            else
            {
                VM.StreetTwo = PreviousAddresses[int.Parse(result.ToString())].address2;
                VM.CityStateZip = PreviousAddresses[int.Parse(result.ToString())].address3;
            }
        }
    }

    private async void SeeMailingInstructionsTap_Tapped(object sender, TappedEventArgs e)
    {
        MailingInstruction OnFileMailingInstructions = new MailingInstruction();
        List<MailingInstruction> FutureMailingInstructionsList = new List<MailingInstruction>();

        JsonObject clubInfofromCacheJson = Barrel.Current.Get<JsonObject>(key: "clubinfo_key");
        // A "NONE" MAILTO becomes an all-empty instruction, so the popup always receives an
        // object.
        if (clubInfofromCacheJson["MMSINFO"]["MAILTO"].ToString() == "NONE")
        {
            OnFileMailingInstructions = new MailingInstruction
            {
                address1 = "",
                address2 = "",
                address3 = "",
                startdate = "",
                enddate = "",
                mailfrequency = ""
            };
        }
        else
        {
            OnFileMailingInstructions = new MailingInstruction
            {
                address1 = clubInfofromCacheJson["MMSINFO"]["MAILTO"]["ADDRESS1"].ToString(),
                address2 = clubInfofromCacheJson["MMSINFO"]["MAILTO"]["ADDRESS2"].ToString(),
                address3 = clubInfofromCacheJson["MMSINFO"]["MAILTO"]["ADDRESS3"].ToString(),
                startdate = clubInfofromCacheJson["MMSINFO"]["MAILTO"]["STARTDATE"].ToString(),
                enddate = clubInfofromCacheJson["MMSINFO"]["MAILTO"]["ENDDATE"].ToString(),
                mailfrequency = clubInfofromCacheJson["MMSINFO"]["MAILTO"]["MAILFREQUENCY"].ToString()
            };
        }

        // With "NONE", one blank entry is added, which gives the FutureMailingInstructionsList[0]
        // check below an element to read.
        if (clubInfofromCacheJson["MMSINFO"]["FUTUREMAILING"].ToString() == "NONE")
        {
            MailingInstruction NewMailingInstruction = new MailingInstruction
            {
                address1 = "",
                address2 = "",
                address3 = "",
                startdate = "",
                enddate = "",
                mailfrequency = ""
            };

            FutureMailingInstructionsList.Add(NewMailingInstruction);
        }
        else
        {
            JsonArray futureMailingjsonDoc = (JsonArray)JsonNode.Parse(clubInfofromCacheJson["MMSINFO"]["FUTUREMAILING"].ToString());
            for (int jsonindex = 0; jsonindex < futureMailingjsonDoc.Count; jsonindex++)
            {
                MailingInstruction NewMailingInstruction = new MailingInstruction
                {
                    address1 = futureMailingjsonDoc[jsonindex]["ADDRESS1"].ToString(),
                    address2 = futureMailingjsonDoc[jsonindex]["ADDRESS2"].ToString(),
                    address3 = futureMailingjsonDoc[jsonindex]["ADDRESS3"].ToString(),
                    startdate = futureMailingjsonDoc[jsonindex]["STARTDATE"].ToString(),
                    enddate = futureMailingjsonDoc[jsonindex]["ENDDATE"].ToString(),
                    mailfrequency = futureMailingjsonDoc[jsonindex]["MAILFREQUENCY"].ToString()
                };

                FutureMailingInstructionsList.Add(NewMailingInstruction);
            }
        }

        // The alert is shown only when both the on-file instruction and the first future
        // instruction have an empty address1.
        if (OnFileMailingInstructions.address1 == "" && FutureMailingInstructionsList[0].address1 == "")
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Message", "You have no Mailing Instructions on file.", "OK");
            return;
        }

        string MailToName = clubInfofromCacheJson["MMSINFO"]["FIRST"].ToString() + " " + clubInfofromCacheJson["MMSINFO"]["LAST"].ToString();
        MailingInstructionsPopup popup = new MailingInstructionsPopup(MailToName, OnFileMailingInstructions, FutureMailingInstructionsList);
        await this.ShowPopupAsync(popup);
    }

    private async void PopCalendarEvent_Tapped(object sender, TappedEventArgs evarg)
    {
        // The tap's CommandParameter selects the target. "Start" edits the start date and any
        // other value edits the end date.
        var startOrEndParam = (evarg.Parameter).ToString();

        DateTime MinStartDate = VM.MinStartDate;

        DateTime MinEndDate = VM.MinEndDate;

        // The popup receives the view model's minimum dates and blackout dates, so the allowed
        // range comes from the view model.
        CalendarPopup popup = new CalendarPopup(startOrEndParam, MinStartDate, MinEndDate, VM.BlackOutDates);
        var result = await this.ShowPopupAsync(popup);
        if (result.ToString() != "Back")
        {
            if (startOrEndParam.ToString() == "Start")
            {
                // The result text is parsed with en-US rules, so it is read month-first whatever
                // the device culture is, while "d" formats it in the current culture's short date.
                VM.StartDate = DateTime.Parse(result.ToString(), CultureInfo.CreateSpecificCulture("en-US"));
                VM.StartDatePicked = "Start Date - " + VM.StartDate.ToString("d");
            }
            else
            {
                VM.EndDate = DateTime.Parse(result.ToString(), CultureInfo.CreateSpecificCulture("en-US"));
                VM.EndDatePicked = "End Date - " + VM.EndDate.ToString("d");
            }

            // check to make sure startdate is before enddate

            if(VM.StartDate >= VM.EndDate)
            {
                VM.EndDate = VM.GetNextBusinessDay(VM.StartDate);

                // The end-date text is refreshed only if an end date was already picked, so the
                // "Select End Date..." placeholder stays until the user chooses one.
                if (VM.EndDatePicked != "Select End Date...")
                {
                    // update the picked end date text
                    VM.EndDatePicked = "End Date - " + VM.EndDate.ToString("d");
                }
            }

        }
    }
}
