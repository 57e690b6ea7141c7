// Stands in for Syncfusion.PdfToImageConverter (page rendering); PDFium (bblanchon.PDFium.Linux) renders,
// the PNG is written by the stand-in's own encoder (System.IO.Compression).
// Pages are rendered at 200 dpi (no caller asks for a resolution).
using Syncfusion.Internal;

namespace Syncfusion.PdfToImageConverter;

public class PdfToImageConverter : IDisposable
{
    private const float Dpi = 200;
    private byte[]? _pdf;

    public int PageCount { get; private set; }

    /// <summary>Copies the whole stream (from its start when seekable); the stream stays open.</summary>
    public void Load(Stream file)
    {
        if (file.CanSeek)
        {
            file.Position = 0;
        }

        using MemoryStream copy = new();
        file.CopyTo(copy);
        _pdf = copy.ToArray();
        PageCount = Pdfium.PageCount(_pdf, null);
    }

    /// <summary>The page as a PNG stream at position 0: white background unless keepTransparency.</summary>
    public Stream Convert(int pageIndex, bool keepTransparency = false, bool isSkipAnnotations = false)
    {
        byte[] pdf = _pdf ?? throw new InvalidOperationException("Load a document first.");
        (byte[] png, _, _) = Pdfium.RenderPage(pdf, null, pageIndex, Dpi, keepTransparency, isSkipAnnotations);
        return new MemoryStream(png, writable: false);
    }

    public void Dispose()
    {
        _pdf = null;
        GC.SuppressFinalize(this);
    }
}
