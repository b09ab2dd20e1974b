/*
 * Covers the Scan Service tab: the overview counts, the current-scan and archive browsers, the
 * first-visit overlays and the PDF viewer. Tests compare what the app shows with the server's scan
 * records and with image files beside the server's assembly. They also read back the lists the app
 * cached under clubinfo_key to see what it fetched. Several tests change a scan or the member's
 * password on the server between taps, showing that lists are fetched fresh and how refusals are
 * handled.
 */
using ClubServer;
using IxbeVan.Views.Scans;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using MonkeyCache.FileStore;
using Syncfusion.Maui.PdfViewer;
using System.Text.Json.Nodes;
using Xunit;

namespace IxbeVan.Tests;

public class ScanServiceTests : AppTest
{
    /// <summary>
    /// Located from the ClubServerHost assembly so displayed images can be compared with the files
    /// kept beside it.
    /// </summary>
    static readonly string Images = Path.Combine(Path.GetDirectoryName(typeof(ClubServerHost).Assembly.Location), "data", "images");
    static byte[] ServerFile(string name) => File.ReadAllBytes(Path.Combine(Images, name));

    /// <summary>
    /// Reads the raw bytes back out of an Image. The cast throws unless the source is a
    /// StreamImageSource, and .Result blocks until the stream is opened.
    /// </summary>
    static byte[] Bytes(Image image)
    {
        using var s = ((StreamImageSource)image.Source).Stream(CancellationToken.None).Result;
        using var m = new MemoryStream();
        s.CopyTo(m);
        return m.ToArray();
    }

    Image Thumbnail => Find<StackLayout>("pdfViewLayout").Children.OfType<Image>().First();
    string Text(string label) => Find<Label>(label).Text;
    /// <summary>
    /// Round-tripping through ToString and Parse yields a JsonArray whether the entry holds an
    /// array or a JSON string.
    /// </summary>
    static JsonArray Listed(string key) => JsonNode.Parse(Barrel.Current.Get<JsonObject>("clubinfo_key")["MMSINFO"][key].ToString()).AsArray();
    static string[] Ids(string key) => Listed(key).Select(i => i["IMAGEID"].ToString()).ToArray();
    /// <summary>
    /// The action bar's background, which the tests pair with the chosen or past action of the item
    /// shown.
    /// </summary>
    Color Bar => Find<Border>("ChooseActionFrame").BackgroundColor;

    void ToScanService(string user = "rvtraveler", string password = "Roads2026!")
    {
        LogIn(user, password);
        Phone.SwitchTab("Scan Service");
    }

    /// <summary>
    /// Reaches the server's record of a scan for the default member, so a test can change or check
    /// it directly.
    /// </summary>
    ScanItem Scan(string id) => Club.ByUsername("rvtraveler").Mms.Scans.First(s => s.Id == id);

    [Fact]
    public void OverviewShowsExpiryAndCountsAndFetchesTheListsFromTheServer()
    {
        ToScanService();
        Assert.IsType<ScanServicePage>(Phone.Page);
        Assert.Equal("Scan Service Expires: " + ClubData.Day(150), Text("ScanExpiresLabel"));
        // 5 to review is the sum of the 3 envelopes and 2 contents.
        Assert.Equal(("5", "3", "2"), (Text("ItemsToReviewLabel2"), Text("EnvelopeItemsLabel2"), Text("ContentItemsLabel2")));

        var e1003 = Scan("E1003");
        (e1003.Archived, e1003.Status, e1003.Action, e1003.CompletedDaysAgo) = (true, "COMPLETE", "MAIL", 0);
        Phone.Tap("View Scans");
        Assert.IsType<MailScansPage>(Phone.Page);
        Assert.Equal(new[] { "E1002", "E1001" }, Ids("ENVELOPEIMAGES"));
        Assert.Equal(new[] { "C2002", "C2001" }, Ids("CONTENTIMAGES"));
        Assert.Equal(("1", "2"), (Text("ImageNum1Label"), Text("ImageNum2Label")));

        Phone.Tap("BackToMailServiceLabel");
        Phone.Tap("View Archive");
        Assert.IsType<ArchivePage>(Phone.Page);
        Assert.Equal(new[] { "E1003", "E0902", "E0901" }, Ids("ARCHIVEENVELOPEIMAGES"));
        Assert.Equal(new[] { "C1901" }, Ids("ARCHIVECONTENTIMAGES"));
        Assert.Equal(("1", "3", "Mailed"), (Text("ImageNum1Label"), Text("ImageNum2Label"), Text("ChooseActionLabel")));
    }

    [Fact]
    public async Task OverviewRefusesABadTokenAndNoInternet()
    {
        ToScanService();
        // Replacing the stored token makes the server refuse. Both buttons show its error and stay
        // on the overview.
        await SecureStorage.SetAsync("token_key", "stale");
        Phone.Tap("View Scans");
        Alert("Server Error", "Invalid token.");
        Phone.Tap("View Archive");
        Alert("Server Error", "Invalid token.");
        Assert.IsType<ScanServicePage>(Phone.Page);

        Phone.Online = false;
        Phone.Tap("View Scans");
        Alert("No Internet");
        Assert.IsType<ScanServicePage>(Phone.Page);
    }

    [Fact]
    public void MembersOutsideTheScanServiceSeeTheirViews()
    {
        // A member with mail service but no scan service gets a call link. A member with no mail
        // service gets a link to a web page instead.
        ToScanService("snowbird", "Winter2026");
        Assert.Contains("Not in the Scan Service.", Screen);
        Assert.DoesNotContain("View Scans", Screen);
        Phone.Tap("NoScanLabel");
        Assert.Equal("tel:555-555-0100", Phone.Opened.Last());

        Phone.SwitchTab("Home");
        Phone.Tap("LogoutButton");
        ToScanService("campfan", "Camping123");
        Assert.Contains("No mail service account.", Screen);
        Assert.DoesNotContain("Not in the Scan Service.", Screen);
        Phone.Tap("NoMail3Label");
        Assert.Equal("https://mailservice.example/how-mail-forwarding-service-works/", Phone.Opened.Last());
    }

    [Fact]
    public void MailScansShowEnvelopesWithWrappingArrowsAndContentThumbnails()
    {
        ToScanService();
        Phone.Tap("View Scans");
        // The overlay shows on the first visit, and GOT IT stores the flag as "false".
        Assert.Contains("Email Envelopes have Arrived!", Screen);
        Phone.Tap("GOT IT");
        Assert.DoesNotContain("GOT IT", Screen);
        Assert.Equal("false", Stored("isFirstTime_Scan_key"));

        // The first envelope shown, 1 of 3, is E1003, byte for byte the server's file.
        Assert.Equal(ServerFile("E1003.png"), Bytes(Find<Image>("EnvelopesPinch")));
        Assert.Equal(("1", "3", "Choose Action..."), (Text("ImageNum1Label"), Text("ImageNum2Label"), Text("ChooseActionLabel")));
        // LeftChev from item 1 wraps to item 3, E1001, whose action is already chosen. RightChev
        // from 3 wraps back to 1.
        Phone.Tap("LeftChev");
        Assert.Equal(("3", "Chosen: Send with Scheduled Mail"), (Text("ImageNum1Label"), Text("ChooseActionLabel")));
        Assert.Equal(ServerFile("E1001.png"), Bytes(Find<Image>("EnvelopesPinch")));
        Assert.Equal(Color.FromArgb("#5f9902"), Bar);
        Phone.Tap("RightChev");
        Assert.Equal("1", Text("ImageNum1Label"));

        // Contents keeps its own position and count, 1 of 2, starting at C2002.
        Phone.Tap("Contents");
        Assert.Equal(("1", "2", "Chosen: Send with Scheduled Mail"), (Text("ImageNum1Label"), Text("ImageNum2Label"), Text("ChooseActionLabel")));
        Assert.Contains("C2002", Screen);
        // The first four bytes must be the PNG signature, so only the format is checked, not the
        // content.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, Bytes(Thumbnail)[..4]);
    }

    [Fact]
    public void ChosenActionsAreSentAndBothServerAnswersAreShown()
    {
        ToScanService();
        Phone.Tap("View Scans");
        Phone.Tap("ChooseActionLabel");
        // With no action chosen the menu omits Cancel Current Action, and dismissing it leaves the
        // server's action at NONE.
        Assert.DoesNotContain("Cancel Current Action", Phone.Prompt.Buttons);
        Phone.Answer("Cancel");
        Assert.Equal("NONE", Scan("E1003").Action);

        Phone.Tap("ChooseActionLabel");
        // The server applies mail at once and archives E1003. The list shrinks to two while the
        // position stays at 1.
        Phone.Answer("Send with Scheduled Mail");
        Alert("Message", "can no longer be cancelled");
        Assert.True(Scan("E1003").Archived);
        Assert.Equal("MAIL", Scan("E1003").Action);
        Assert.Equal(new[] { "E1002", "E1001" }, Ids("ENVELOPEIMAGES"));
        Assert.Equal(("1", "2"), (Text("ImageNum1Label"), Text("ImageNum2Label")));

        // Wrapping left lands on E1001 (2 of 2), which has an action, so cancel is offered. The
        // server keeps MAIL, while the label, the bar and the cached list take the new choice.
        Phone.Tap("LeftChev");
        Phone.Tap("ChooseActionLabel");
        Assert.Contains("Cancel Current Action", Phone.Prompt.Buttons);
        Phone.Answer("Destroy Envelope");
        Alert("Message", "cannot be changed");
        Assert.Equal("MAIL", Scan("E1001").Action);
        Assert.Equal(("2", "Chosen: Destroy Envelope"), (Text("ImageNum1Label"), Text("ChooseActionLabel")));
        Assert.Equal(Color.FromArgb("#b50000"), Bar);
        Assert.Equal("DESTROY", Listed("ENVELOPEIMAGES")[1]["ACTION"].ToString());
    }

    // the token goes stale while the scans are shown: nothing is changed, and no error page is taken for a scan
    [Fact]
    public void RefusedCallsChangeNoActionAndShowNoImage()
    {
        ToScanService();
        Phone.Tap("View Scans");
        var member = Club.ByUsername("rvtraveler");
        member.Password = "ChangedOnTheWebsite";
        Phone.Tap("ChooseActionLabel");
        Phone.Answer("Send with Scheduled Mail");
        Alert("Server Issue");
        Phone.Tap("ChooseActionLabel");
        // The refused choice set no action, so cancel is still not offered.
        Assert.DoesNotContain("Cancel Current Action", Phone.Prompt.Buttons);
        Phone.Answer("Cancel");
        Phone.Tap("Contents");
        Alert("Server Issue");

        // The password is restored just long enough to load the archive, then changed again so the
        // archive's contents request is refused too.
        member.Password = "Roads2026!";
        Phone.Tap("BackToMailServiceLabel");
        Phone.Tap("View Archive");
        member.Password = "ChangedOnTheWebsite";
        Phone.Tap("Contents");
        Alert("Server Issue");
    }

    [Fact]
    public void EmptyListsAndTheOverlayOnlyOnTheFirstVisit()
    {
        ToScanService("roadie", "Highway2026");
        Phone.Tap("View Scans");
        Assert.Equal("No Mail Scans Available", Find<Label>("NoImagesLabel").Text);
        Assert.DoesNotContain("ImageNum1Label", Screen);
        Phone.Tap("Contents");
        Assert.Contains("No Mail Scans Available", Screen);
        // The overlay is dismissed once, and returning to View Scans does not bring it back.
        Phone.Tap("GOT IT");
        Phone.Back();
        Phone.Tap("View Scans");
        Assert.DoesNotContain("GOT IT", Screen);

        Phone.Back();
        Phone.Tap("View Archive");
        Assert.Contains("No archived scans found.", Screen);
        Assert.DoesNotContain("ImageNum1Label", Screen);
    }

    [Fact]
    public void ArchiveBrowsesEnvelopesAndContentsWithTheirActions()
    {
        ToScanService();
        Phone.Tap("View Archive");
        // The archive overlay has its own text and its own first-visit flag.
        Phone.Tap("Tap anywhere to continue.");
        Assert.DoesNotContain("Tap anywhere", Screen);
        Assert.Equal("false", Stored("isFirstTime_Archive_key"));

        Assert.Equal(ServerFile("E0902.png"), Bytes(Find<Image>("EnvelopesPinch")));
        Assert.Equal(("1", "2", "Scanned"), (Text("ImageNum1Label"), Text("ImageNum2Label"), Text("ChooseActionLabel")));
        // Archive items show their past action: E0902 Scanned, the next Destroyed, each with its
        // own bar color.
        Assert.Equal(Color.FromArgb("#275caa"), Bar);
        // The date is parsed from the server's day string with ClubData.US and shown as
        // MM/dd/yyyy.
        Assert.Contains("Scanned " + DateTime.Parse(ClubData.Day(-25), ClubData.US).ToString("MM/dd/yyyy"), Screen);
        Phone.Tap("LeftChev");
        Assert.Equal(("2", "Destroyed"), (Text("ImageNum1Label"), Text("ChooseActionLabel")));
        Assert.Equal(Color.FromArgb("#b50000"), Bar);

        Phone.Tap("Contents");
        Assert.Equal(("1", "1", "Mailed"), (Text("ImageNum1Label"), Text("ImageNum2Label"), Text("ChooseActionLabel")));
        Assert.Equal(Color.FromArgb("#5f9902"), Bar);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, Bytes(Thumbnail)[..4]);
    }

    [Fact]
    public void PdfViewerZoomsSavesAnnotatesAndCloses()
    {
        ToScanService();
        Phone.Tap("View Scans");
        Phone.Tap("Contents");
        // Tapping the thumbnail opens the modal viewer with the PDF's raw bytes as its source.
        Phone.Tap("pdfViewLayout");
        Assert.IsType<MailScansModalPage>(Phone.Page);
        var pdf = Find<SfPdfViewer>("pdfViewerControl");
        Assert.Equal(ServerFile("C2002.pdf"), (byte[])pdf.DocumentSource);
        Assert.Equal(1, pdf.PageCount);

        // Each zoom step is 0.25: two steps in from 1 give 1.5, and one step out gives 1.25.
        Phone.Tap("ZoonInBtn");
        Phone.Tap("ZoonInBtn");
        Assert.Equal(1.5, pdf.ZoomFactor);
        Phone.Tap("ZoonOutBtn");
        Assert.Equal(1.25, pdf.ZoomFactor);

        Phone.Tap("SaveBtn");
        var path = Path.Combine(FileSystem.AppDataDirectory, "Documents", "C2002.pdf");
        Alert("Message", path);
        Assert.Equal(ServerFile("C2002.pdf"), File.ReadAllBytes(path));
        // Putting a file where the Documents folder was makes the next save fail.
        Directory.Delete(Path.GetDirectoryName(path), true);
        File.WriteAllText(Path.GetDirectoryName(path), "");
        Phone.Tap("SaveBtn");
        Alert("Message", "The file was not saved successfully");

        Phone.Tap("HighlightBtn");
        Assert.Equal(AnnotationMode.Highlight, pdf.AnnotationMode);
        Phone.Tap("PenBtn");
        // Pen after Highlight switches the mode and dims Highlight to 0.4; a second Pen tap turns
        // annotation off.
        Assert.Equal((AnnotationMode.Ink, 0.4), (pdf.AnnotationMode, Find<ImageButton>("HighlightBtn").Opacity));
        Phone.Tap("PenBtn");
        Assert.Equal(AnnotationMode.None, pdf.AnnotationMode);
        Phone.Tap("SquareBtn");
        Assert.Equal(AnnotationMode.Square, pdf.AnnotationMode);
        Phone.Tap("EraserBtn");
        Assert.Equal(AnnotationMode.InkEraser, pdf.AnnotationMode);

        // Dismissing returns to the scans page and clears the viewer's document.
        Phone.Tap("DismissBtn");
        Assert.IsType<MailScansPage>(Phone.Page);
        Assert.Null(pdf.DocumentSource);
    }
}
