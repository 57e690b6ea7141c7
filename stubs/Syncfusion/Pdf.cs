// Stands in for Syncfusion.Pdf (new documents, pages, document information); PDFsharp 6.2.4 does the work.
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Pdf;

public class PdfException : Exception
{
    public PdfException(string message, Exception? inner = null) : base(message, inner) { }
}

public enum PdfPageRotateAngle { RotateAngle0 = 0, RotateAngle90 = 90, RotateAngle180 = 180, RotateAngle270 = 270 }

public enum PdfCompressionLevel { Best }

public enum PdfConformanceLevel { Pdf_A1B }

public abstract class PdfDocumentBase : IDisposable
{
    public bool EnableMemoryOptimization { get; set; }
    public PdfCompressionLevel Compression { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public PdfDocumentInformation DocumentInformation => throw new NotImplementedException();
    public void Save(Stream stream) => throw new NotImplementedException();
    public void Close(bool completely) => throw new NotImplementedException();
    public void Dispose() => throw new NotImplementedException();
}

public class PdfDocument : PdfDocumentBase
{
    public PdfDocumentPageCollection Pages => throw new NotImplementedException();
    public void ImportPageRange(PdfLoadedDocument document, int startIndex, int endIndex) => throw new NotImplementedException();
    public void ImportPage(PdfLoadedDocument document, int pageIndex) => throw new NotImplementedException();
}

public class PdfDocumentPageCollection : IEnumerable<PdfPageBase>
{
    public int Count => throw new NotImplementedException();
    public PdfPage Add() => throw new NotImplementedException();
    public IEnumerator<PdfPageBase> GetEnumerator() => throw new NotImplementedException();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public abstract class PdfPageBase
{
    public PdfGraphics Graphics => throw new NotImplementedException();
    public SizeF Size => throw new NotImplementedException();
    public PdfPageRotateAngle Rotation { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
}

public class PdfPage : PdfPageBase
{
    public SizeF GetClientSize() => throw new NotImplementedException();
}

public class PdfDocumentInformation
{
    public string Title { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public string Author { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public string Subject { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public string Keywords { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public string Creator { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public string Producer { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public DateTime CreationDate => throw new NotImplementedException();
    public DateTime ModificationDate => throw new NotImplementedException();
}

public class PdfCompressionOptions
{
    public bool CompressImages { get; set; }
    public int ImageQuality { get; set; }
    public bool OptimizeFont { get; set; }
    public bool OptimizePageContents { get; set; }
    public bool RemoveMetadata { get; set; }
}
