// Stands in for Syncfusion.Pdf.Parsing (loaded documents and pages); PDFsharp 6.2.4 does the work, PDFium the text.
using Syncfusion.Pdf.Security;

namespace Syncfusion.Pdf.Parsing;

public class PdfLoadedDocument : PdfDocumentBase
{
    public PdfLoadedDocument(Stream file) => throw new NotImplementedException();
    public PdfLoadedDocument(Stream file, string password) => throw new NotImplementedException();
    public PdfLoadedPageCollection Pages => throw new NotImplementedException();
    public PdfSecurity Security => throw new NotImplementedException();
    public PdfCompressionOptions? CompressionOptions { get; set; }
}

public class PdfLoadedPageCollection : IEnumerable<PdfPageBase>
{
    public int Count => throw new NotImplementedException();
    public PdfPageBase this[int index] => throw new NotImplementedException();
    public void ReArrange(int[] orderArray) => throw new NotImplementedException();
    public IEnumerator<PdfPageBase> GetEnumerator() => throw new NotImplementedException();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class PdfLoadedPage : PdfPageBase
{
    public string ExtractText(bool isLayout) => throw new NotImplementedException();
}
