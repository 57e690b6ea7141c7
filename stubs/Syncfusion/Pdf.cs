// Stands in for Syncfusion.Pdf: new documents, pages, document information, the shared Save/Close;
// PDFsharp 6.2.4 does the work.
// What PDFsharp cannot do, and so this does not do:
// - Producer: PDFsharp writes its own Producer entry on save, so a Producer set here is kept on this
//   object (and read back from it) but does not reach the saved file. Likewise PDFsharp writes its own
//   Creator when the document has none (an empty Creator set here is kept as empty).
// - PdfConformanceLevel.Pdf_A1B is accepted as a value only; nothing here produces PDF/A.
// - EnableMemoryOptimization is accepted and ignored: PDFsharp keeps the whole document in memory.
using PdfSharp.Pdf.IO;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using PsDocument = PdfSharp.Pdf.PdfDocument;
using PsPage = PdfSharp.Pdf.PdfPage;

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
    private readonly List<PdfPageBase> _pagesWithGraphics = [];
    private PdfDocumentInformation? _information;
    private PdfCompressionLevel? _compression;
    private bool _closed;

    /// <summary>The PDFsharp document that holds the pages.</summary>
    internal PsDocument Document { get; set; } = null!;

    public bool EnableMemoryOptimization { get; set; }

    public PdfCompressionLevel Compression
    {
        get => _compression ?? PdfCompressionLevel.Best;
        set => _compression = value;
    }

    public PdfDocumentInformation DocumentInformation => _information ??= new PdfDocumentInformation(Document);

    /// <summary>Writes the document; the stream stays open.</summary>
    public void Save(Stream stream)
    {
        FlushGraphics();
        PrepareSave();
        if (_compression == PdfCompressionLevel.Best)
        {
            CompressStreams();
        }

        Document.Save(stream, false);
    }

    public void Close(bool completely)
    {
        if (_closed)
        {
            return;
        }

        _closed = true;
        _pagesWithGraphics.Clear();
        ReleaseResources();
        Document.Dispose();
    }

    public void Dispose()
    {
        Close(true);
        GC.SuppressFinalize(this);
    }

    internal void RegisterGraphics(PdfPageBase page) => _pagesWithGraphics.Add(page);

    /// <summary>Writes what was drawn into the pages' content streams (PDFsharp does so when an XGraphics is disposed).</summary>
    private void FlushGraphics()
    {
        foreach (PdfPageBase page in _pagesWithGraphics)
        {
            page.ReleaseGraphics();
        }

        _pagesWithGraphics.Clear();
    }

    /// <summary>Flate-compresses, at the best level, every stream that has no filter yet.</summary>
    internal void CompressStreams()
    {
        Document.Options.CompressContentStreams = true;
        Document.Options.FlateEncodeMode = PdfSharp.Pdf.PdfFlateEncodeMode.BestCompression;
        foreach (PdfSharp.Pdf.PdfObject item in Document.Internals.GetAllObjects())
        {
            if (item is PdfSharp.Pdf.PdfDictionary { Stream: not null } dictionary)
            {
                dictionary.Stream.Zip();
            }
        }
    }

    private protected virtual void PrepareSave() { }

    private protected virtual void ReleaseResources() { }
}

public class PdfDocument : PdfDocumentBase
{
    private readonly PdfDocumentPageCollection _pages;

    public PdfDocument()
    {
        Document = new PsDocument();
        _pages = new PdfDocumentPageCollection(this);
    }

    public PdfDocumentPageCollection Pages => _pages;

    /// <summary>Copies pages startIndex..endIndex (inclusive) of the source now; the source may be closed afterwards.</summary>
    public void ImportPageRange(PdfLoadedDocument document, int startIndex, int endIndex)
    {
        PsDocument source = document.ImportSource;
        if (startIndex > endIndex)
        {
            return;
        }

        if (startIndex < 0 || endIndex >= source.PageCount)
        {
            throw new ArgumentOutOfRangeException(nameof(endIndex), "The page range is outside the source document.");
        }

        for (int i = startIndex; i <= endIndex; i++)
        {
            _pages.AddImported(Document.AddPage(source.Pages[i]));
        }
    }

    public void ImportPage(PdfLoadedDocument document, int pageIndex) => ImportPageRange(document, pageIndex, pageIndex);
}

public class PdfDocumentPageCollection : IEnumerable<PdfPageBase>
{
    /// <summary>Margin of pages made with Add(): their graphics origin is the top-left of the client area.</summary>
    private const float DefaultMargin = 40;

    private readonly PdfDocument _owner;
    private readonly List<PdfPage> _pages = [];

    internal PdfDocumentPageCollection(PdfDocument owner) => _owner = owner;

    public int Count => _pages.Count;

    /// <summary>Adds an A4 portrait page with 40-point margins.</summary>
    public PdfPage Add()
    {
        PsPage page = _owner.Document.AddPage();
        page.Size = PdfSharp.PageSize.A4;
        PdfPage result = new(_owner, page, DefaultMargin);
        _pages.Add(result);
        return result;
    }

    internal void AddImported(PsPage page) => _pages.Add(new PdfPage(_owner, page, 0));

    public IEnumerator<PdfPageBase> GetEnumerator() => _pages.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public abstract class PdfPageBase
{
    private PdfGraphics? _graphics;

    private protected PdfPageBase(PdfDocumentBase owner, PsPage page, float margin)
    {
        Owner = owner;
        Page = page;
        Margin = margin;
    }

    internal PdfDocumentBase Owner { get; }

    internal PsPage Page { get; }

    /// <summary>Distance of the graphics origin from the page's top-left corner, on every side.</summary>
    internal float Margin { get; }

    public PdfGraphics Graphics
    {
        get
        {
            if (_graphics is null)
            {
                _graphics = new PdfGraphics(this);
                Owner.RegisterGraphics(this);
            }

            return _graphics;
        }
    }

    /// <summary>Page size in points as displayed, that is with width and height swapped for a page turned by 90 or 270 degrees.</summary>
    public SizeF Size => RotationDegrees % 180 == 90
        ? new((float)Page.Height.Point, (float)Page.Width.Point)
        : new((float)Page.Width.Point, (float)Page.Height.Point);

    /// <summary>The page's /Rotate value, set as an absolute angle.</summary>
    public PdfPageRotateAngle Rotation
    {
        get => (PdfPageRotateAngle)RotationDegrees;
        set => Page.Rotate = (int)value;
    }

    internal int RotationDegrees => ((Page.Rotate % 360) + 360) % 360;

    internal void ReleaseGraphics()
    {
        _graphics?.Release();
        _graphics = null;
    }
}

public class PdfPage : PdfPageBase
{
    internal PdfPage(PdfDocument owner, PsPage page, float margin) : base(owner, page, margin) { }

    /// <summary>The page size less the margins.</summary>
    public SizeF GetClientSize() => new(Size.Width - 2 * Margin, Size.Height - 2 * Margin);
}

public class PdfDocumentInformation
{
    private static readonly string[] TextKeys = ["/Title", "/Author", "/Subject", "/Keywords", "/Creator"];
    private readonly PsDocument _document;
    private string? _producer;

    internal PdfDocumentInformation(PsDocument document) => _document = document;

    public string Title { get => _document.Info.Title; set => _document.Info.Title = value; }

    public string Author { get => _document.Info.Author; set => _document.Info.Author = value; }

    public string Subject { get => _document.Info.Subject; set => _document.Info.Subject = value; }

    public string Keywords { get => _document.Info.Keywords; set => _document.Info.Keywords = value; }

    public string Creator { get => _document.Info.Creator; set => _document.Info.Creator = value; }

    /// <summary>PDFsharp replaces the Producer on save; a value set here is only kept on this object.</summary>
    public string Producer { get => _producer ?? _document.Info.Producer; set => _producer = value; }

    /// <summary>DateTime.MinValue when the document has none.</summary>
    public DateTime CreationDate => _document.Info.CreationDate;

    /// <summary>DateTime.MinValue when the document has none.</summary>
    public DateTime ModificationDate => _document.Info.ModificationDate;

    /// <summary>Removes the text entries and the catalog's XMP metadata stream.</summary>
    internal void RemoveMetadata()
    {
        foreach (string key in TextKeys)
        {
            _document.Info.Elements.Remove(key);
        }

        _document.Internals.Catalog.Elements.Remove("/Metadata");
    }
}

/// <summary>
/// Filled by callers through reflection (PdfLoadedDocument.CompressionOptions) and applied on save.
/// OptimizePageContents Flate-compresses every unfiltered stream; RemoveMetadata removes the text
/// entries of the document information (PDFsharp then writes its own Creator and Producer) and the
/// XMP metadata stream.
/// CompressImages/ImageQuality and OptimizeFont are accepted but not applied: PDFsharp can neither
/// re-encode the images of an existing PDF nor subset its embedded fonts.
/// </summary>
public class PdfCompressionOptions
{
    public bool CompressImages { get; set; }
    public int ImageQuality { get; set; }
    public bool OptimizeFont { get; set; }
    public bool OptimizePageContents { get; set; }
    public bool RemoveMetadata { get; set; }
}
