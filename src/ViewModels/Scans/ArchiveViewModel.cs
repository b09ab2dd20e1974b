/*
 * Pages through archived scan images for one of two kinds, envelopes or contents, whose ID lists
 * come from the cached club info under MMSINFO. GetScanImages parses the list, resets Position to
 * 1 and loads the first entry through GetAnImageMethod, and UpPosition and DownPosition wrap
 * Position around before loading again. Position is 1-based while the list is 0-based, so callers
 * pass Position - 1. EnvelopesMainVisible acts as the mode flag: envelope bytes are shown directly
 * as an image, while contents bytes go through a PDF converter that renders one page as a
 * thumbnail. Most property setters raise PropertyChanged through a WeakEventManager, so the
 * subscribed view is held weakly.
 */
using System.ComponentModel;
using System.Text.Json.Nodes;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using IxbeVan.Helpers;
using IxbeVan.Models;
using IxbeVan.Views.Scans;
using MonkeyCache.FileStore;
using Syncfusion.Maui.PdfToImageConverter;

namespace IxbeVan.ViewModels.Scans
{
    /// <summary>
    /// Bound view model whose commands are built once in the constructor and all run asynchronously
    /// through AsyncCommand.
    /// </summary>
    internal class ArchiveViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Entries of the kind currently selected, in the order the cached JSON lists them.
        /// </summary>
        private List<ScanImage> _scanImages;
        private int _itemcount;
        private int _position;
        private ImageSource _currentImageSource;
        private ImageSource _thumbnailImageSource;
        /// <summary>
        /// Raw bytes of the most recently fetched image, kept for the PDF modal and for thumbnail
        /// rendering.
        /// </summary>
        private byte[] _currentByteArray;
        private DateTime _currentScanDate;
        private string _currentAction;
        private string _currentImageID;
        private string _actionText;
        private Color _actionFrameColor;
        private bool _showingImageVisible;
        private bool _showingControlsVisible;
        private bool _noImagesVisible;
        private bool _envelopesMainVisible;
        private bool _contentsMainVisible;
        private bool _overlayTwoVisible;

        /// <summary>
        /// The event has no backing delegate, so handlers live in weakEventManager. Setters raise
        /// it with HandleEvent under the same event name, so both names must match for
        /// notifications to arrive.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add => weakEventManager.AddEventHandler(value, nameof(INotifyPropertyChanged.PropertyChanged));
            remove => weakEventManager.RemoveEventHandler(value, nameof(INotifyPropertyChanged.PropertyChanged));
        }

        /// <summary>
        /// Unlike most properties, setting ScanImages raises no change notification.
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
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(ItemCount)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        /// <summary>
        /// 1-based index into ScanImages, kept between 1 and ItemCount by the paging commands.
        /// </summary>
        public int Position
        {
            get => _position;
            set
            {
                _position = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(Position)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        public ImageSource CurrentImageSource
        {
            get => _currentImageSource;
            set
            {
                _currentImageSource = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(CurrentImageSource)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        public ImageSource ThumbnailImageSource
        {
            get => _thumbnailImageSource;
            set
            {
                _thumbnailImageSource = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(ThumbnailImageSource)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        /// <summary>
        /// Raises no notification and is only read from code, not from bindings.
        /// </summary>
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
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(CurrentScanDate)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        public string CurrentAction
        {
            get => _currentAction;
            set
            {
                _currentAction = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(CurrentAction)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        public string CurrentImageID
        {
            get => _currentImageID;
            set
            {
                _currentImageID = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(CurrentImageID)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        public string ActionText
        {
            get => _actionText;
            set
            {
                _actionText = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(ActionText)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }
        public Color ActionFrameColor
        {
            get => _actionFrameColor;
            set
            {
                _actionFrameColor = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(ActionFrameColor)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        public bool ShowingImageVisible
        {
            get => _showingImageVisible;
            set
            {
                _showingImageVisible = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(ShowingImageVisible)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        public bool ShowingControlsVisible
        {
            get => _showingControlsVisible;
            set
            {
                _showingControlsVisible = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(ShowingControlsVisible)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        public bool NoImagesVisible
        {
            get => _noImagesVisible;
            set
            {
                _noImagesVisible = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(NoImagesVisible)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }
        public bool EnvelopesMainVisible
        {
            get => _envelopesMainVisible;
            set
            {
                _envelopesMainVisible = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(EnvelopesMainVisible)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        public bool ContentsMainVisible
        {
            get => _contentsMainVisible;
            set
            {
                _contentsMainVisible = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(ContentsMainVisible)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        public bool OverlayTwoVisible
        {
            get => _overlayTwoVisible;
            set
            {
                _overlayTwoVisible = value;
                weakEventManager.HandleEvent(this, new PropertyChangedEventArgs(nameof(OverlayTwoVisible)), nameof(INotifyPropertyChanged.PropertyChanged));
            }
        }

        public INavigation Navigation { get; set; }

        public ICommand UpPositionCommand { get; protected set; }
        public ICommand DownPositionCommand { get; protected set; }
        public ICommand RenderContentsCommand { get; protected set; }
        public ICommand RenderEnvelopesCommand { get; protected set; }
        public ICommand PDFModalCommand { get; protected set; }

        /// <summary>
        /// Field initializers run before the constructor body, so the setters called in the
        /// constructor can already raise events.
        /// </summary>
        readonly WeakEventManager weakEventManager = new WeakEventManager();

        public ArchiveViewModel(INavigation navigation)
        {
            Navigation = navigation;
            UpPositionCommand = new AsyncCommand(UpPosition);
            DownPositionCommand = new AsyncCommand(DownPosition);
            RenderContentsCommand = new AsyncCommand(RenderContents);
            RenderEnvelopesCommand = new AsyncCommand(RenderEnvelopes);
            PDFModalCommand = new AsyncCommand(LoadPDFModal);
            // Starts in envelope mode, with the envelope panel showing and the loading overlay
            // hidden.
            ShowingImageVisible = true;
            ShowingControlsVisible = true;
            NoImagesVisible = false;
            EnvelopesMainVisible = true;
            ContentsMainVisible = false;
            OverlayTwoVisible = false;
            ActionFrameColor = Color.FromArgb("#354e5c");
            // The async lambda runs as a fire-and-forget Action, so the constructor returns before
            // loading finishes. The try/catch inside is the only place a failure from that first
            // load is caught, and it is shown as an alert.
            new Action(async () =>
            {
                try { await GetScanImages("Envelope"); }
                catch (Exception e) { await Application.Current.Windows[0].Page.DisplayAlert("Message", e.ToString(), "OK"); }
            }).Invoke();
        }

        /// <summary>
        /// "Envelope" selects ARCHIVEENVELOPEIMAGES, and any other value selects
        /// ARCHIVECONTENTIMAGES.
        /// </summary>
        public async Task GetScanImages(string ImageType)
        {
            // Empties the existing list object in place before the new list is built.
            if (ScanImages != null && ScanImages.Count() > 0)
            {
                ScanImages.Clear();
            }

            // Expects club info already cached under this key. Each image field holds either the
            // literal text NONE or the text of a JSON array.
            JsonObject theclubinfo = Barrel.Current.Get<JsonObject>(key: "clubinfo_key");
            bool varAvailable = true;
            if (ImageType == "Envelope")
            {
                if (theclubinfo["MMSINFO"]["ARCHIVEENVELOPEIMAGES"].ToString() == "NONE")
                {
                    varAvailable = false;
                }
            }
            else
            {
                if (theclubinfo["MMSINFO"]["ARCHIVECONTENTIMAGES"].ToString() == "NONE")
                {
                    varAvailable = false;
                }
            }

            List<ScanImage> theList = new List<ScanImage>();
            // With nothing to show, the no-images panel replaces the image and the overlay is
            // dropped, and no server call is made.
            if (!varAvailable)
            {
                ShowingImageVisible = false;
                NoImagesVisible = true;
                OverlayTwoVisible = false;
            }
            else
            {
                // The field is read as a string and then parsed again into a JsonArray of image
                // entries.
                var theImages = (ImageType == "Envelope")
                ? (JsonArray)JsonNode.Parse(theclubinfo["MMSINFO"]["ARCHIVEENVELOPEIMAGES"].ToString())
                : (JsonArray)JsonNode.Parse(theclubinfo["MMSINFO"]["ARCHIVECONTENTIMAGES"].ToString());

                foreach (JsonNode item in theImages)
                {
                    // IMAGEID, ACTION and COMPLETIONDATE are read from each entry, so any of them
                    // missing throws.
                    ScanImage theScanImage = new ScanImage()
                    {
                        ImageID = item["IMAGEID"].ToString(),
                        Action = item["ACTION"].ToString(),
                        ScanDate = DateTime.Parse(item["COMPLETIONDATE"].ToString(), System.Globalization.CultureInfo.CreateSpecificCulture("en-US")),
                    };
                    theList.Add(theScanImage);
                }
                // The newly built list replaces the cleared one, and ItemCount follows its size.
                ScanImages = theList;
                ItemCount = theList.Count();

                // Always restarts at the first item, and the 1-based Position of 1 maps to list
                // index 0.
                Position = 1;

                await GetAnImageMethod(0, ImageType);
            }
        }

        public async Task UpPosition()
        {
            OverlayTwoVisible = true;
            // Wraps forward. With ItemCount 5, Position 5 becomes 1 and index 0 loads, while
            // Position 2 becomes 3 and index 2 loads.
            Position = (Position == ItemCount) ? 1 : Position + 1;
            // The mode comes from the panel flag, and "Contents" stands for any non-envelope kind.
            string ImageType = (EnvelopesMainVisible == true) ? "Envelope" : "Contents";
            await GetAnImageMethod(Position - 1, ImageType);
        }

        public async Task DownPosition()
        {
            OverlayTwoVisible = true;
            // Wraps backward. With ItemCount 5, Position 1 becomes 5 and index 4 loads.
            Position = (Position == 1) ? ItemCount : Position - 1;
            string ImageType = (EnvelopesMainVisible == true) ? "Envelope" : "Contents";
            await GetAnImageMethod(Position - 1, ImageType);
        }

        /// <summary>
        /// Reads the credentials from SecureStorage on every call, fetches the bytes for the entry
        /// at PositionOffset, shows them, and then copies that entry's date, action and ID into the
        /// bound properties.
        /// </summary>
        public async Task GetAnImageMethod(int PositionOffset, string ImageType)
        {
            HttpResponseMessage httpResponse = new HttpResponseMessage();
            string Username = await SecureStorage.GetAsync(key: "username_key");
            string theToken = await SecureStorage.GetAsync(key: "token_key");
            string theImageID = ScanImages[PositionOffset].ImageID;

            httpResponse = await TalkToServer.GetAnImage(theToken, Username, theImageID, ImageType);
            // On a failed status the method returns right after the alert, so the shown image and
            // its details keep the previous entry's values.
            if (!httpResponse.IsSuccessStatusCode)
            {
                await Application.Current.Windows[0].Page.DisplayAlert("Server Issue", "The app had a problem talking to the server.", "OK");
                return;
            }
            // Reads the whole response body into memory at once.
            byte[] myByteArray = httpResponse.Content.ReadAsByteArrayAsync().Result;

            // Must be set before PopulateThumbnail, which reads CurrentByteArray rather than a
            // parameter.
            CurrentByteArray = myByteArray;

            // Branches on EnvelopesMainVisible, not on the ImageType argument, so the mode flags
            // must be set before a load starts.
            if (EnvelopesMainVisible)
            {
                // The factory lambda builds a fresh stream over the same bytes each time the image
                // source is opened.
                CurrentImageSource = ImageSource.FromStream(() => new MemoryStream(myByteArray));
            }
            else
            {
                PopulateThumbnail();
            }


            CurrentScanDate = ScanImages[PositionOffset].ScanDate;
            CurrentAction = ScanImages[PositionOffset].Action;
            CurrentImageID = ScanImages[PositionOffset].ImageID;
            // Updates the action bar from the value just stored.
            SetActionBar(CurrentAction);

            // Keeps the overlay up for one extra second after the image and details are set.
            await Task.Delay(1000);
            OverlayTwoVisible = false;
        }

        /// <summary>
        /// Maps the four known action codes to label text and frame color. Any other value matches
        /// no case and leaves the previous text and color in place.
        /// </summary>
        public void SetActionBar(string currentAction)
        {
            switch (currentAction)
            {
                case "NONE":
                    ActionText = "No Action";
                    // NONE reuses the default color set in the constructor.
                    ActionFrameColor = Color.FromArgb("#354e5c");
                    break;
                case "DESTROY":
                    ActionText = "Destroyed";
                    ActionFrameColor = Color.FromArgb("#b50000");
                    break;
                case "SCAN":
                    ActionText = "Scanned";
                    ActionFrameColor = Color.FromArgb("#275caa");
                    break;
                case "MAIL":
                    ActionText = "Mailed";
                    ActionFrameColor = Color.FromArgb("#5f9902");
                    break;
            }
        }

        /// <summary>
        /// Switches the mode flags first, because GetAnImageMethod reads EnvelopesMainVisible to
        /// decide how to show the bytes.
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
        /// Same as RenderEnvelopes, but it selects contents mode and its list, so the fetched bytes
        /// go through the thumbnail path.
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

        /// <summary>
        /// Hands the current bytes and ID to the modal page. Before any image has loaded, both are
        /// still their default values.
        /// </summary>
        public async Task LoadPDFModal()
        {
            await Navigation.PushModalAsync(new MailScansModalPage(CurrentByteArray, CurrentImageID));
        }

        /// <summary>
        /// Copies all of ms from its start and then puts both streams at the original position. For
        /// example, if ms is at position 10, the copy also starts at 10 and ms is back at 10.
        /// </summary>
        public MemoryStream CloneStream(MemoryStream  ms)
        {
            long initialpos = ms.Position;
            var msClone = new MemoryStream();
            ms.Position = 0;
            ms.CopyTo(msClone);
            ms.Position = initialpos;
            msClone.Position = initialpos;
            return msClone;
        }

        /// <summary>
        /// Treats CurrentByteArray as a PDF and renders page index 0 into an image stream. The
        /// converter is disposed before the result is used.
        /// </summary>
        public void PopulateThumbnail()
        {
            PdfToImageConverter pdfToImageConverter = new PdfToImageConverter(new MemoryStream(CurrentByteArray));
            MemoryStream imageStream = (MemoryStream)pdfToImageConverter.Convert(0, 1f);
            pdfToImageConverter.Dispose();
            // Copying to an array lets the source factory create a new stream each time, instead
            // of sharing a single stream that would be read to its end.
            var varFirstPageBytes = imageStream.ToArray();
            ThumbnailImageSource = ImageSource.FromStream(() => new MemoryStream(varFirstPageBytes));
        }
    }
}
