// Stands in for Syncfusion.Pdf.Exporting (embedded image extraction); PDFium (bblanchon.PDFium.Linux) does the work.
// Each image object of the page (also inside form XObjects) comes back as a PNG in its own pixel size,
// without its soft mask; it is read from the file as loaded.
using Syncfusion.Internal;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Pdf.Exporting;

public static class PdfImageExtractor
{
    /// <summary>PNG streams at position 0; empty for a page that is not a loaded page.</summary>
    public static Stream[]? ExtractImages(PdfPageBase page)
    {
        if (page is not PdfLoadedPage loaded)
        {
            return [];
        }

        return [.. Pdfium.ExtractImages(loaded.LoadedDocument.Bytes, loaded.LoadedDocument.Password, loaded.OriginalIndex)
            .Select(png => (Stream)new MemoryStream(png, writable: false))];
    }
}
