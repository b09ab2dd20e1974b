/*
 * Shows a PDF, passed in as a byte array, in a modal page built on a Syncfusion PDF viewer. The
 * page offers zoom, saving the bytes as a file, and a set of annotation tools that switch on and
 * off. Each annotation button's opacity serves as its on/off state: 0.4 means off and 1 means on.
 * Closing the page unloads the document and then pops the modal.
 */
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace IxbeVan.Views.Scans;

public partial class MailScansModalPage : ContentPage
{
    public string _ImageID;
    public byte[] _CurrentByteArray;
    public MailScansModalPage(byte[] CurrentByteArray, string CurrentImageID)
	{
        _ImageID = CurrentImageID;
        _CurrentByteArray = CurrentByteArray;

        InitializeComponent();

        // Init must run after InitializeComponent, because ResetOpacity uses the named XAML
        // buttons, which are only set by that call.
        Init();

        pdfViewerControl.DocumentSource = CurrentByteArray;

    }

    public void Init()
    {
        On<Microsoft.Maui.Controls.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        // Every annotation button starts at 0.4, which the click handler reads as "off".
        ResetOpacity();
    }

    private async void DismissBtn_Clicked(object sender, EventArgs e)
    {
        pdfViewerControl.UnloadDocument();
        await Navigation.PopModalAsync();
    }

    /// <summary>
    /// The zoom and save buttons share this handler, which tells them apart by comparing the
    /// sender's Id with each named button.
    /// </summary>
    private async void FirstImageButtons_Clicked(object sender, EventArgs e)
    {
        if (((ImageButton)sender).Id == ZoonInBtn.Id)
        {
            // Each tap changes the zoom by 0.25, so 1.0 goes to 1.25 on zoom in, or to 0.75 on
            // zoom out.
            pdfViewerControl.ZoomFactor += 0.25f;
        }
        if (((ImageButton)sender).Id == ZoonOutBtn.Id)
        {
            pdfViewerControl.ZoomFactor -= 0.25f;
        }
        if (((ImageButton)sender).Id == SaveBtn.Id)
        {
            // The file holds the byte array given to the constructor, and its name is the image ID
            // followed by ".pdf".
            using var stream = new MemoryStream(_CurrentByteArray);
            var result = await CommunityToolkit.Maui.Storage.FileSaver.Default.SaveAsync(_ImageID + ".pdf", stream);

            if (result.IsSuccessful)
            {

                await Application.Current.Windows[0].Page.DisplayAlert("Message", "The PDF has been saved to:\n\n: " + result.FilePath + " \n\nFind and view your document with the 'Files' app on your device or a similar file manager app.", "OK");

            }
            else
            {
                await Application.Current.Windows[0].Page.DisplayAlert("Message", "The file was not saved successfully with error: " + result.Exception.Message, "OK");

            }
        }
    }

    /// <summary>
    /// A tap on a button at 0.4 sets that button's mode and lights only that button. A tap on the
    /// lit button sets the mode to None. For example, with Pen lit, a tap on Highlight sets
    /// Highlight mode, and ResetOpacity dims Pen.
    /// </summary>
    private void AnnotationImageButtons_Clicked(object sender, EventArgs e)
    {
        if (((ImageButton)sender).Id == HighlightBtn.Id)
        {
            if(HighlightBtn.Opacity == 0.4)
            {
                pdfViewerControl.AnnotationMode = Syncfusion.Maui.PdfViewer.AnnotationMode.Highlight;
                ResetOpacity();

                HighlightBtn.Opacity = 1;
            }
            else
            {
                pdfViewerControl.AnnotationMode = Syncfusion.Maui.PdfViewer.AnnotationMode.None;

                HighlightBtn.Opacity = 0.4;
            }
           
        }
        if (((ImageButton)sender).Id == PenBtn.Id)
        {
            if (PenBtn.Opacity == 0.4)
            {
                pdfViewerControl.AnnotationMode = Syncfusion.Maui.PdfViewer.AnnotationMode.Ink;
                // The ink width of 2 and the green color are applied again each time the pen is
                // switched on.
                pdfViewerControl.AnnotationSettings.Ink.BorderWidth = 2;
                pdfViewerControl.AnnotationSettings.Ink.Color = Colors.Green;
                ResetOpacity();

                PenBtn.Opacity = 1;
            }
            else
            {
                pdfViewerControl.AnnotationMode = Syncfusion.Maui.PdfViewer.AnnotationMode.None;

                PenBtn.Opacity = 0.4;
            }
        }
        if (((ImageButton)sender).Id == EraserBtn.Id)
        {
            if (EraserBtn.Opacity == 0.4)
            {
                pdfViewerControl.AnnotationMode = Syncfusion.Maui.PdfViewer.AnnotationMode.InkEraser;
                ResetOpacity();

                EraserBtn.Opacity = 1;
            }
            else
            {
                pdfViewerControl.AnnotationMode = Syncfusion.Maui.PdfViewer.AnnotationMode.None;

                EraserBtn.Opacity = 0.4;
            }
        }
        if (((ImageButton)sender).Id == SquareBtn.Id)
        {
            if (SquareBtn.Opacity == 0.4)
            {
                pdfViewerControl.AnnotationMode = Syncfusion.Maui.PdfViewer.AnnotationMode.Square;
                ResetOpacity();

                SquareBtn.Opacity = 1;
            }
            else
            {
                pdfViewerControl.AnnotationMode = Syncfusion.Maui.PdfViewer.AnnotationMode.None;

                SquareBtn.Opacity = 0.4;
            }
            
        }
    }

    /// <summary>
    /// Dims every annotation button, so that at most one looks active at a time.
    /// </summary>
    private void ResetOpacity()
    {
        HighlightBtn.Opacity = 0.4;
        PenBtn.Opacity = 0.4;
        EraserBtn.Opacity = 0.4;
        SquareBtn.Opacity = 0.4;
    }
}
