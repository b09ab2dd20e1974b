// Stand-in for Syncfusion.Maui.Core, .PdfViewer and .PdfToImageConverter (not served for plain net10.0; the real ones
// need a paid licence): the text input layout, the PDF viewer's document/zoom/annotation state, and page-to-image
// conversion handed on to the served PDFtoImage package.
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;

namespace Syncfusion.Maui.Core
{
    public enum ContainerType { Filled, Outlined, None }

    [ContentProperty(nameof(Content))]
    public class SfTextInputLayout : View
    {
        public View Content { get => Get<View>(); set => SetChild(value); }
        public View TrailingView { get => Get<View>(); set => SetChild(value); }
        public string Hint { get => Get<string>(); set => Set(value); }
        public string HelperText { get => Get<string>(); set => Set(value); }
        public bool IsHintAlwaysFloated { get => Get<bool>(); set => Set(value); }
        public ContainerType ContainerType { get => Get<ContainerType>(); set => Set(value); }
        public Brush ContainerBackground { get => Get<Brush>(); set => Set(value); }
        public double OutlineCornerRadius { get => Get<double>(); set => Set(value); }
        public Thickness InputViewPadding { get => Get<Thickness>(); set => Set(value); }
        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Append(Content).Where(c => c != null);
    }
}

namespace Syncfusion.Maui.Core.Internals { public interface ITextInputLayout { } }

namespace Syncfusion.Maui.Core.Hosting
{
    public static class AppHostBuilderExtensions
    {
        /// <summary>
        /// Nothing is registered in this stub; Syncfusion's call registers the handlers its
        /// controls need.
        /// </summary>
        public static MauiAppBuilder ConfigureSyncfusionCore(this MauiAppBuilder builder) => builder;
    }
}

namespace Syncfusion.Maui.PdfViewer
{
    public enum AnnotationMode { None, Highlight, Ink, InkEraser, Square }

    public sealed class InkAnnotationSettings
    {
        public float BorderWidth { get; set; } = 1;
        public Color Color { get; set; } = Colors.Black;
    }

    public sealed class AnnotationSettings
    {
        public InkAnnotationSettings Ink { get; } = new();
    }

    public class SfPdfViewer : View
    {
        public bool IsOutlineViewVisible { get => Get<bool>(); set => Set(value); }
        public bool ShowScrollHead { get => Get(true); set => Set(value); }
        public double ZoomFactor { get => Get(1d); set => Set(value); }
        public AnnotationMode AnnotationMode { get => Get<AnnotationMode>(); set => Set(value); }
        public AnnotationSettings AnnotationSettings { get; } = new();
        public int PageCount { get => Get<int>(); private set => Set(value); }

        // a PDF as bytes or a stream; loading it counts its pages
        public object DocumentSource
        {
            get => Get<object>();
            set
            {
                var bytes = value as byte[];
                if (value is Stream stream) { using var copy = new MemoryStream(); stream.CopyTo(copy); bytes = copy.ToArray(); }
                Set(value);
                PageCount = bytes == null ? 0 : PDFtoImage.Conversion.GetPageCount(bytes);
            }
        }

        public void UnloadDocument() => DocumentSource = null;
    }
}

namespace Syncfusion.Maui.PdfToImageConverter
{
    public sealed class PdfToImageConverter : IDisposable
    {
        byte[] pdf;

        public PdfToImageConverter(Stream pdfStream)
        {
            using var copy = new MemoryStream();
            pdfStream.CopyTo(copy);
            pdf = copy.ToArray();
        }

        public Stream Convert(int pageIndex) => Convert(pageIndex, 1f);

        // the page as a PNG, at 96 dpi times the scale
        public Stream Convert(int pageIndex, float scaleFactor)
        {
            var png = new MemoryStream();
            PDFtoImage.Conversion.SavePng(png, pdf, pageIndex, options: new PDFtoImage.RenderOptions(Dpi: (int)(96 * scaleFactor)));
            png.Position = 0;
            return png;
        }

        public void Dispose() => pdf = null;
    }
}
