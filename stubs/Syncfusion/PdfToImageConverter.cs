// Stands in for Syncfusion.PdfToImageConverter (page rendering to PNG); PDFium (bblanchon.PDFium.Linux) does the work.
namespace Syncfusion.PdfToImageConverter;

public class PdfToImageConverter : IDisposable
{
    public int PageCount => throw new NotImplementedException();
    public void Load(Stream file) => throw new NotImplementedException();
    public Stream Convert(int pageIndex, bool keepTransparency = false, bool isSkipAnnotations = false) => throw new NotImplementedException();
    public void Dispose() => throw new NotImplementedException();
}
