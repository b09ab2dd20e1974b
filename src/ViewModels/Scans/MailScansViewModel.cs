/*
 * Shows the mail scans listed in the cached clubinfo JSON one at a time, for either an envelope
 * list or a contents list. GetScanImages reads the chosen list from the Barrel entry clubinfo_key
 * into ScanImages, sets ItemCount and a 1-based Position, and fetches the first image through
 * GetAnImageMethod. The arrow commands wrap Position around and fetch again at the 0-based index
 * Position - 1. Envelope bytes are shown directly, while contents bytes are read as a PDF whose
 * first page becomes the thumbnail. ChooseAction sends the picked action to the server, then
 * rewrites the cached entry, either dropping the item and reloading or storing its new ACTION; the
 * arrow, fetch and action methods read EnvelopesMainVisible to tell which list is in use.
 */
using AsyncAwaitBestPractices.MVVM;
using CommunityToolkit.Maui;
using IxbeVan.Helpers;
using IxbeVan.Models;
using IxbeVan.Views.Scans;
using MonkeyCache.FileStore;
using Syncfusion.Maui.PdfToImageConverter;
using System.ComponentModel;
using System.Windows.Input;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Net.Http;
using System.Net.NetworkInformation;
using Microsoft.Maui.Storage;

namespace IxbeVan.ViewModels.Scans;
internal class MailScansViewModel : INotifyPropertyChanged
{
    #region Internal Variables
    /// <summary>
    /// Holds the list currently shown; Position is a 1-based index into it.
    /// </summary>
    List<ScanImage> _scanImages;
    int _itemcount;
    int _position;
    ImageSource _currentImageSource;
    ImageSource _thumbnailImageSource;
    /// <summary>
    /// Raw bytes of the item on screen, reused by the PDF thumbnail and handed to the modal page.
    /// </summary>
    byte[] _currentByteArray;
    DateTime _currentScanDate;
    string _currentAction;
    string _currentImageID;
    string _actionText;
    Color _actionFrameColor;
    bool _showingImageVisible;
    bool _noImagesVisible;
    bool _envelopesMainVisible;
    bool _contentsMainVisible;
    bool _overlayTwoVisible;
    #endregion

    #region Public Variables



    /// <summary>
    /// This setter raises no change notification, unlike most properties here.
    /// </summary>
    public List<ScanImage> ScanImages
    {
        get => _scanImages;
        set => _scanImages = value;
    }

    public int ItemCount
    {
        get => _itemcount;

        set
        {
            _itemcount = value;
            OnPropertyChanged(nameof(ItemCount));
        }
    }

    public int Position
    {
        get => _position;

        set
        {
            _position = value;
            OnPropertyChanged(nameof(Position));
        }
    }

    public ImageSource CurrentImageSource
    {
        get => _currentImageSource;

        set
        {
            _currentImageSource = value;
            OnPropertyChanged(nameof(CurrentImageSource));
        }
    }

    public ImageSource ThumbnailImageSource
    {
        get => _thumbnailImageSource;

        set
        {
            _thumbnailImageSource = value;
            OnPropertyChanged(nameof(ThumbnailImageSource));
        }
    }

    public byte[] CurrentByteArray
    {
        get => _currentByteArray;

        set => _currentByteArray = value;
    }

    public DateTime CurrentScanDate
    {
        get => _currentScanDate;

        set
        {
            _currentScanDate = value;
            OnPropertyChanged(nameof(CurrentScanDate));
        }
    }

    public string CurrentAction
    {
        get => _currentAction;

        set
        {
            _currentAction = value;
            OnPropertyChanged(nameof(CurrentAction));
        }
    }

    public string CurrentImageID
    {
        get => _currentImageID;

        set
        {
            _currentImageID = value;
            OnPropertyChanged(nameof(CurrentImageID));
        }
    }


    public string ActionText
    {
        get => _actionText;

        set
        {
            _actionText = value;
            OnPropertyChanged(nameof(ActionText));
        }
    }

    public Color ActionFrameColor
    {
        get => _actionFrameColor;

        set
        {
            _actionFrameColor = value;
            OnPropertyChanged(nameof(ActionFrameColor));
        }
    }

    public bool ShowingImageVisible
    {
        get => _showingImageVisible;

        set
        {
            _showingImageVisible = value;
            OnPropertyChanged(nameof(ShowingImageVisible));
        }
    }

    public bool NoImagesVisible
    {
        get => _noImagesVisible;

        set
        {
            _noImagesVisible = value;
            OnPropertyChanged(nameof(NoImagesVisible));
        }
    }

    public bool EnvelopesMainVisible
    {
        get => _envelopesMainVisible;

        set
        {
            _envelopesMainVisible = value;
            OnPropertyChanged(nameof(EnvelopesMainVisible));
        }
    }

    public bool ContentsMainVisible
    {
        get => _contentsMainVisible;

        set
        {
            _contentsMainVisible = value;
            OnPropertyChanged(nameof(ContentsMainVisible));
        }
    }

    public bool OverlayTwoVisible
    {
        get => _overlayTwoVisible;

        set
        {
            _overlayTwoVisible = value;
            OnPropertyChanged(nameof(OverlayTwoVisible));
        }
    }

    // Navigation

    public INavigation Navigation { get; set; }

    // Commands

    public ICommand ChooseActionCommand { get; protected set; }
    public ICommand UpPositionCommand { get; protected set; }
    public ICommand DownPositionCommand { get; protected set; }
    public ICommand RenderContentsCommand { get; protected set; }
    public ICommand RenderEnvelopesCommand { get; protected set; }
    public ICommand PDFModalCommand { get; protected set; }

    #endregion

    #region Constructor

    public MailScansViewModel(INavigation navigation)
    {
        Navigation = navigation;
        ChooseActionCommand = new AsyncCommand(ChooseAction);
        UpPositionCommand = new AsyncCommand(UpPosition);
        DownPositionCommand = new AsyncCommand(DownPosition);
        RenderContentsCommand = new AsyncCommand(RenderContents);
        RenderEnvelopesCommand = new AsyncCommand(RenderEnvelopes);
        PDFModalCommand = new AsyncCommand(LoadPDFModal);

        ShowingImageVisible = true;
        NoImagesVisible = false;
        EnvelopesMainVisible = true;
        ContentsMainVisible = false;
        OverlayTwoVisible = false;

        // Same hex color that SetActionBar uses for "NONE", so the bar starts in its no-action
        // look.
        ActionFrameColor = Color.FromArgb("#354e5c");

            // The async lambda is invoked at once, so the constructor returns before the envelope
            // list has loaded. The try/catch sits inside the lambda because exceptions from an
            // async void delegate would not reach the caller.
            new Action(async () =>
            {
                try { await GetScanImages("Envelope"); }
                catch (Exception e) { await Application.Current.Windows[0].Page.DisplayAlert("Message", e.ToString(), "OK"); }
            })();

    }

    #endregion

    #region Methods

    /// <summary>
    /// ImageType "Envelope" reads ENVELOPEIMAGES; any other value reads CONTENTIMAGES. A list whose
    /// text is "NONE" means there are no images, and the no-images panel is shown instead.
    /// </summary>
    public async Task GetScanImages(string ImageType)
    {
        // Emptying the old list matters on the no-images path, where ScanImages is not replaced
        // and so ends up empty.
        if (ScanImages != null && ScanImages.Count() > 0)
        {
            ScanImages.Clear();
        }

        // clubinfo_key must already be cached with an MMSINFO object holding MMSNUMBER and both
        // image lists.
        JsonObject clubInfoJson = Barrel.Current.Get<JsonObject>(key: "clubinfo_key");

        var ImagesAvailable = true;

        if (ImageType == "Envelope")
        {
            if (clubInfoJson["MMSINFO"]["ENVELOPEIMAGES"].ToString() == "NONE")
            {
                ImagesAvailable = false;
            }
        }
        else //Contents
        {
            if (clubInfoJson["MMSINFO"]["CONTENTIMAGES"].ToString() == "NONE")
            {
                ImagesAvailable = false;
            }
        }


        #region get all scan image data
        var scanImages = new List<ScanImage>();

        if (!ImagesAvailable)
        {
 
            ShowingImageVisible = false;
            NoImagesVisible = true;
            OverlayTwoVisible = false;
        }
        else
        {
            // Each list is stored as a JSON array serialized into a string, so it is parsed a
            // second time. Every element must carry IMAGEID, ACTION and SCANDATE.
            var imagesArray = ImageType == "Envelope" ? JsonNode.Parse(clubInfoJson["MMSINFO"]["ENVELOPEIMAGES"].ToString()).AsArray() : JsonNode.Parse(clubInfoJson["MMSINFO"]["CONTENTIMAGES"].ToString()).AsArray();
            foreach (JsonNode jItem in imagesArray)
            {
                // ScanDate is parsed with the en-US culture, so month-first text reads the same
                // whatever the device's culture.
                var scanImage = new ScanImage
                {
                    ImageID = jItem["IMAGEID"].ToString(),
                    Action = jItem["ACTION"].ToString(),
                    ScanDate = DateTime.Parse(jItem["SCANDATE"].ToString(), System.Globalization.CultureInfo.CreateSpecificCulture("en-US")),
                };

                scanImages.Add(scanImage);
            }

            // An empty array such as "[]" ends here too, showing the no-images panel without
            // asking the server for anything.
            if (scanImages.Count == 0)
            {
                ShowingImageVisible = false;
                NoImagesVisible = true;
                OverlayTwoVisible = false;
                return;
            }

            ScanImages = scanImages;
            ItemCount = scanImages.Count;
            // Position 1 is paired with index 0 in the fetch below; every later fetch passes
            // Position - 1.
            Position = 1;

            await GetAnImageMethod(0, ImageType);
        }
        #endregion
    }


    #region bottom navigation arrows area

    /// <summary>
    /// Wraps forward: with ItemCount 5, Position 5 becomes 1 and index 0 is fetched, while Position
    /// 3 becomes 4 and index 3 is fetched.
    /// </summary>
    public async Task UpPosition()
    {
        /// if at last position (itemcount) go to first (1)

        OverlayTwoVisible = true;

        Position = Position == ItemCount ? 1 : Position + 1;

        #region for getting right image from server

        var thisFunctionImageType = EnvelopesMainVisible ? "Envelope" : "Contents";

        await GetAnImageMethod(Position - 1, thisFunctionImageType);

        #endregion


    }


    /// <summary>
    /// Wraps backward: with ItemCount 5, Position 1 becomes 5 and index 4 is fetched.
    /// </summary>
    public async Task DownPosition()
    {
        /// if at first position (1) go to last (itemcount)

        OverlayTwoVisible = true;

        Position = Position == 1 ? ItemCount : Position - 1;

        #region for getting right image from server

        var thisFunctionImageType = EnvelopesMainVisible ? "Envelope" : "Contents";

        await GetAnImageMethod(Position - 1, thisFunctionImageType);

        #endregion

    }


    /// <summary>
    /// Fetches one image by the ImageID at PositionOffset, then updates the picture, date, action
    /// and action bar from ScanImages. A non-success status shows an alert and returns before any
    /// property changes, so the previous image and date stay on screen.
    /// </summary>
    public async Task GetAnImageMethod(int PositionOffset, string ImageType)
    {
        HttpResponseMessage response = new();

        var Username = await SecureStorage.GetAsync("username_key");
        var varToken = await SecureStorage.GetAsync("token_key");

        var imageID = ScanImages[PositionOffset].ImageID;

        response = await TalkToServer.GetAnImage(varToken, Username, imageID, ImageType);

        if (!response.IsSuccessStatusCode)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Server Issue", "The app had a problem talking to the server.", "OK");
            return;
        }

        byte[] myByteArray = response.Content.ReadAsByteArrayAsync().Result;

        CurrentByteArray = myByteArray;

        if (EnvelopesMainVisible)
        {
            // The factory creates a new MemoryStream over the same bytes each time the image
            // source is opened, so it can be read more than once.
            CurrentImageSource = ImageSource.FromStream(() => new MemoryStream(myByteArray));
        }
        else
        {
            // Contents items are PDFs, so only a first-page thumbnail is built here.
            PopulateThumbnail();
        }

        // Date, action and ID come from the local list, not from the response.
        CurrentScanDate = ScanImages[PositionOffset].ScanDate;

        CurrentAction = ScanImages[PositionOffset].Action;
        CurrentImageID = ScanImages[PositionOffset].ImageID;

        SetActionBar(CurrentAction);

        // The overlay stays up for one more second after the new image is set.
        await Task.Delay(1000);

        OverlayTwoVisible = false;
    }


    /// <summary>
    /// Maps a stored action code to the bar's text and color; any code not listed leaves both
    /// unchanged.
    /// </summary>
    public void SetActionBar(string currentAction)
    {
        switch (currentAction)
        {
            case "NONE":
                ActionText = "Choose Action...";
                ActionFrameColor = Color.FromArgb("#354e5c");
                break;

            case "DESTROY":
                ActionText = "Chosen: Destroy Envelope";
                ActionFrameColor = Color.FromArgb("#b50000");
                break;

            case "SCAN":
                ActionText = "Chosen: Scan Contents";
                ActionFrameColor = Color.FromArgb("#275caa");
                break;

            case "MAIL":
                ActionText = "Chosen: Send with Scheduled Mail";
                ActionFrameColor = Color.FromArgb("#5f9902");
                break;
        }
    }


    #region Actions Area

    /// <summary>
    /// Offers actions by list type: the "Scan Contents" choice exists only for envelopes, and
    /// "Cancel Current Action" appears only when an action is already set. Dismissing the sheet, or
    /// picking "Cancel", falls to the switch default and returns without a server call.
    /// </summary>
    public async Task ChooseAction()
    {
        /// if current action is none then there will be more items
        /// if current action is not none, there will be "cancel current action" instead of none

        string theAction;

        if (CurrentAction == "NONE")
        {
            if (EnvelopesMainVisible)
            {
                theAction = await Application.Current.Windows[0].Page.DisplayActionSheet("Choose Action...", "Cancel", null, "Destroy Envelope", "Scan Contents (50¢/page)", "Send with Scheduled Mail");
            }
            else
            {
                theAction = await Application.Current.Windows[0].Page.DisplayActionSheet("Choose Action...", "Cancel", null, "Destroy Item", "Send with Scheduled Mail");
            }
        }
        else
        {
            if (EnvelopesMainVisible)
            {
                theAction = await Application.Current.Windows[0].Page.DisplayActionSheet("Choose Action...", "Cancel", null, "Cancel Current Action", "Destroy Envelope", "Scan Contents (50¢/page)", "Send with Scheduled Mail");
            }
            else
            {
                theAction = await Application.Current.Windows[0].Page.DisplayActionSheet("Choose Action...", "Cancel", null, "Cancel Current Action", "Destroy Item", "Send with Scheduled Mail");
            }
        }

        var NewAction = "";
        var actionForFunction = "";

        // NewAction is the code stored locally and in the cache, while actionForFunction is the
        // word sent to the server; for example "Destroy Item" gives DESTROY and Destroy.
        switch (theAction)
        {
            case "Cancel Current Action":
                NewAction = "NONE";
                actionForFunction = "Cancel";
                break;

            case "Destroy Envelope":
            case "Destroy Item":
                NewAction = "DESTROY";
                actionForFunction = "Destroy";
                break;

            case "Scan Contents (50¢/page)":
                NewAction = "SCAN";
                actionForFunction = "Scan";
                break;

            case "Send with Scheduled Mail":
                NewAction = "MAIL";
                actionForFunction = "Mail";
                break;

            default:
                return;
        }

        HttpResponseMessage response = new();

        var responseString = "none";

        var varUsername = await SecureStorage.GetAsync("username_key");
        var varToken = await SecureStorage.GetAsync("token_key");

        JsonObject clubInfoJson = Barrel.Current.Get<JsonObject>(key: "clubinfo_key");

        // The MMSNUMBER from the cached entry identifies the mailbox in the write call.
        var varMMSNumber = clubInfoJson["MMSINFO"]["MMSNUMBER"].ToString();


        try
        {
            // The action is written for CurrentImageID, which is the item currently on screen.
            response = await TalkToServer.ScanWriteAction(actionForFunction, CurrentImageID, varMMSNumber, varToken, varUsername);

            if (response.IsSuccessStatusCode)
            {
                responseString = response.Content.ReadAsStringAsync().Result.ToString();
            }
            else
            {
                await Application.Current.Windows[0].Page.DisplayAlert("Server Issue", "The app had a problem talking to the server.", "OK");
                return;
            }
        }
        catch (Exception e)
        {
            await Application.Current.Windows[0].Page.DisplayAlert("Message", e.ToString(), "OK");
            return;
        }

        // The local action is updated after any 2xx reply, before the reply text is examined, and
        // ScanImages is kept in step at the same 0-based index.
        CurrentAction = NewAction;

        ScanImages[Position - 1].Action = NewAction;

        await Application.Current.Windows[0].Page.DisplayAlert("Message", responseString, "OK");

        /// responseString should be one of two things at this point
        /// Current Status: "The Current Status for this item has already been marked complete, updated, or destroyed, it cannot be changed."
        /// You Chose: "The action has been taken on this item and can no longer be cancelled."


        if (responseString == "The action has been taken on this item and can no longer be cancelled.")
        {
            // This branch runs when the server reports the action as final: the item is removed
            // from the cached list and the list is reloaded.
            if (EnvelopesMainVisible)
            {
                /// update json here *****

                var scanImagesArray = JsonNode.Parse(clubInfoJson["MMSINFO"]["ENVELOPEIMAGES"].ToString()).AsArray();

                // The cached array and ScanImages are built in the same order, so Position 2
                // removes the second element of both.
                scanImagesArray.RemoveAt(Position - 1);

                // The array is written back as a string, the shape GetScanImages parses.
                clubInfoJson["MMSINFO"]["ENVELOPEIMAGES"] = scanImagesArray.ToString();

                // EmptyAll clears every Barrel entry, not just clubinfo_key, before the edited
                // object is stored again for 30 days.
                Barrel.Current.EmptyAll();
                Barrel.Current.Add<JsonObject>(key: "clubinfo_key", data: clubInfoJson, expireIn: TimeSpan.FromDays(30));

                // Reloading resets Position to 1 and fetches the first remaining item.
                await GetScanImages("Envelope");
            }
            else // is contents
            {
                /// update json here *****

                var scanImagesArray = JsonNode.Parse(clubInfoJson["MMSINFO"]["CONTENTIMAGES"].ToString()).AsArray();

                scanImagesArray.RemoveAt(Position - 1);

                clubInfoJson["MMSINFO"]["CONTENTIMAGES"] = scanImagesArray.ToString();

                Barrel.Current.EmptyAll();
                Barrel.Current.Add<JsonObject>(key: "clubinfo_key", data: clubInfoJson, expireIn: TimeSpan.FromDays(30));

                await GetScanImages("Contents");
            }
        }
        else
        {
            if (EnvelopesMainVisible)
            {
                /// update json here *****

                var scanImagesArray = JsonNode.Parse(clubInfoJson["MMSINFO"]["ENVELOPEIMAGES"].ToString()).AsArray();

                // For any other reply the item stays in the list and only its ACTION field is
                // replaced in the cached copy.
                scanImagesArray[Position - 1]["ACTION"] = CurrentAction;

                clubInfoJson["MMSINFO"]["ENVELOPEIMAGES"] = scanImagesArray.ToString();
            }
            else
            {
                /// update json here *****

                var scanImagesArray = JsonNode.Parse(clubInfoJson["MMSINFO"]["CONTENTIMAGES"].ToString()).AsArray();

                scanImagesArray[Position - 1]["ACTION"] = CurrentAction;

                clubInfoJson["MMSINFO"]["CONTENTIMAGES"] = scanImagesArray.ToString();
            }

            Barrel.Current.EmptyAll();
            Barrel.Current.Add<JsonObject>(key: "clubinfo_key", data: clubInfoJson, expireIn: TimeSpan.FromDays(30));

            // Refreshes the bar so it shows the newly stored action.
            SetActionBar(CurrentAction);
        }

    }

    #endregion

    /// <summary>
    /// The flags are set before loading because GetAnImageMethod reads EnvelopesMainVisible to
    /// choose between showing the image and building a PDF thumbnail.
    /// </summary>
    public async Task RenderEnvelopes()
    {
        EnvelopesMainVisible = true;
        ContentsMainVisible = false;

        ShowingImageVisible = true;
        NoImagesVisible = false;

        OverlayTwoVisible = true;

        await GetScanImages("Envelope");
    }

    /// <summary>
    /// Same steps as RenderEnvelopes, with the flags flipped so the fetched bytes are treated as a
    /// PDF.
    /// </summary>
    public async Task RenderContents()
    {
        EnvelopesMainVisible = false;
        ContentsMainVisible = true;

        ShowingImageVisible = true;
        NoImagesVisible = false;

        OverlayTwoVisible = true;

        await GetScanImages("Contents");
    }

    public async Task LoadPDFModal()
    {
        // The modal receives the bytes and ID of the item currently on screen.
        await Navigation.PushModalAsync(new MailScansModalPage(CurrentByteArray, CurrentImageID));
    }

    #endregion


    #region pdf to image conversion functions

    /// <summary>
    /// Copies the whole stream from its start and then puts both streams at the source's original
    /// position, so the caller's read position is unchanged.
    /// </summary>
    public MemoryStream CloneStream(MemoryStream ms)
    {
        long originalPosition = ms.Position;
        var msClone = new MemoryStream();
        ms.Position = 0;
        ms.CopyTo(msClone);
        ms.Position = originalPosition;
        msClone.Position = originalPosition;
        return msClone;
    }

    /// <summary>
    /// Renders page index 0 of the current PDF bytes. The page is copied into an array so the image
    /// source can build a fresh stream each time it is read.
    /// </summary>
    public void PopulateThumbnail()
    {
        PdfToImageConverter pdfConverter = new PdfToImageConverter(new MemoryStream(CurrentByteArray));

        var concertedFirstPage = (MemoryStream)pdfConverter.Convert(0);

        pdfConverter.Dispose();

        byte[] varFirstPageBytes = concertedFirstPage.ToArray();

        ThumbnailImageSource = ImageSource.FromStream(() => new MemoryStream(varFirstPageBytes));
    }

    #endregion

    #endregion

    #region ViewModel Fundamentals
    /// <summary>
    /// Handlers are stored through WeakEventManager, so a bound view is not kept alive by this view
    /// model.
    /// </summary>
    event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
    {
        add => weakEventManager.AddEventHandler(value, "PropertyChanged");
        remove => weakEventManager.RemoveEventHandler(value, "PropertyChanged");
    }

    readonly Microsoft.Maui.WeakEventManager weakEventManager = new();

    void OnPropertyChanged(string propertyName) =>
        weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(propertyName), "PropertyChanged");
    #endregion
}
