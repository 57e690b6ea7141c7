// Stands in for Syncfusion.Pdf.Exporting (embedded image extraction); PDFium (bblanchon.PDFium.Linux) does the work.
namespace Syncfusion.Pdf.Exporting;

public static class PdfImageExtractor
{
    public static Stream[]? ExtractImages(this PdfPageBase page) => throw new NotImplementedException();
}
