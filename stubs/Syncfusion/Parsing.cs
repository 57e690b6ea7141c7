// Stands in for Syncfusion.Pdf.Parsing (loaded documents and their pages); PDFsharp 6.2.4 does the work,
// PDFium (bblanchon.PDFium.Linux) reads the page text.
// The caller's stream is copied into memory at once and left open; PDFsharp opens the copy in Modify mode
// (rotate, draw, encrypt, save) and, for ImportPageRange, a second time in Import mode.
// An encrypted file opened without its owner password (e.g. one restricted by an owner password only)
// cannot be modified by PDFsharp; it is rebuilt from its pages and saved without encryption.
// ExtractText reads the page as it was loaded, not changes made in memory since.
using PdfSharp.Pdf.IO;
using Syncfusion.Internal;
using Syncfusion.Pdf.Security;
using PsDocument = PdfSharp.Pdf.PdfDocument;

namespace Syncfusion.Pdf.Parsing;

public class PdfLoadedDocument : PdfDocumentBase
{
    private readonly PdfLoadedPageCollection _pages;
    private PsDocument? _importSource;

    public PdfLoadedDocument(Stream file) : this(file, null) { }

    /// <summary>A wrong or missing password throws PdfException.</summary>
    public PdfLoadedDocument(Stream file, string? password)
    {
        if (file.CanSeek)
        {
            file.Position = 0;
        }

        using MemoryStream copy = new();
        file.CopyTo(copy);
        Bytes = copy.ToArray();
        Password = string.IsNullOrEmpty(password) ? null : password;
        Document = OpenForChanges();
        _pages = new PdfLoadedPageCollection(this);
    }

    /// <summary>The file as loaded.</summary>
    internal byte[] Bytes { get; }

    internal string? Password { get; }

    public PdfLoadedPageCollection Pages => _pages;

    public PdfSecurity Security { get; } = new();

    /// <summary>Applied on save; see PdfCompressionOptions for what is done.</summary>
    public PdfCompressionOptions? CompressionOptions { get; set; }

    /// <summary>The same file opened in PDFsharp's Import mode, which page import needs.</summary>
    internal PsDocument ImportSource => _importSource ??= Open(PdfDocumentOpenMode.Import);

    /// <summary>
    /// PDFsharp changes an encrypted file only when given its owner password. A file that opens for
    /// reading with the password given (or none: an owner password alone restricts it) is rebuilt from
    /// its pages and document information instead, and so is saved without that encryption.
    /// </summary>
    private PsDocument OpenForChanges()
    {
        try
        {
            return Open(PdfDocumentOpenMode.Modify);
        }
        catch (PdfException)
        {
            PsDocument source = ImportSource;
            PsDocument copy = new();
            copy.Info.Title = source.Info.Title;
            copy.Info.Author = source.Info.Author;
            copy.Info.Subject = source.Info.Subject;
            copy.Info.Keywords = source.Info.Keywords;
            copy.Info.Creator = source.Info.Creator;
            if (source.Info.CreationDate != DateTime.MinValue)
            {
                copy.Info.CreationDate = source.Info.CreationDate;
            }

            foreach (PdfSharp.Pdf.PdfPage page in source.Pages)
            {
                copy.AddPage(page);
            }

            return copy;
        }
    }

    private PsDocument Open(PdfDocumentOpenMode mode)
    {
        bool passwordRefused = false;
        void OnPassword(PdfPasswordProviderArgs args)
        {
            passwordRefused = true;
            args.Abort = true;
        }

        const string message = "Can't open an encrypted document. The password is invalid.";
        try
        {
            // PDFsharp asks the provider when the password is missing or wrong; aborting makes Open return null.
            return PdfReader.Open(new MemoryStream(Bytes, writable: false), Password, mode, OnPassword)
                ?? throw new PdfException(message);
        }
        catch (PdfReaderException ex) when (passwordRefused || ex.Message.Contains("password", StringComparison.OrdinalIgnoreCase))
        {
            throw new PdfException(message, ex);
        }
    }

    private protected override void PrepareSave()
    {
        Security.ApplyTo(Document);
        if (CompressionOptions is { } options)
        {
            if (options.OptimizePageContents)
            {
                CompressStreams();
            }

            if (options.RemoveMetadata)
            {
                DocumentInformation.RemoveMetadata();
            }
        }
    }

    private protected override void ReleaseResources()
    {
        _importSource?.Dispose();
        _importSource = null;
    }
}

public class PdfLoadedPageCollection : IEnumerable<PdfPageBase>
{
    private readonly PdfLoadedDocument _owner;
    private readonly List<PdfLoadedPage> _pages = [];

    internal PdfLoadedPageCollection(PdfLoadedDocument owner)
    {
        _owner = owner;
        for (int i = 0; i < owner.Document.PageCount; i++)
        {
            _pages.Add(new PdfLoadedPage(owner, owner.Document.Pages[i], i));
        }
    }

    public int Count => _pages.Count;

    public PdfPageBase this[int index] => _pages[index];

    /// <summary>
    /// Makes the document's pages those of the given zero-based indexes, in that order; pages not
    /// listed are removed. An index out of range or listed twice throws.
    /// </summary>
    public void ReArrange(int[] orderArray)
    {
        if (orderArray.Any(i => i < 0 || i >= _pages.Count))
        {
            throw new ArgumentOutOfRangeException(nameof(orderArray), "A page index is outside the document.");
        }

        if (orderArray.Distinct().Count() != orderArray.Length)
        {
            throw new ArgumentException("A page index is listed twice.", nameof(orderArray));
        }

        List<PdfLoadedPage> ordered = [.. orderArray.Select(i => _pages[i])];
        PdfSharp.Pdf.PdfPages pages = _owner.Document.Pages;
        for (int target = 0; target < ordered.Count; target++)
        {
            int current = Enumerable.Range(0, pages.Count).First(i => ReferenceEquals(pages[i], ordered[target].Page));
            pages.MovePage(current, target);
        }

        while (pages.Count > ordered.Count)
        {
            pages.RemoveAt(pages.Count - 1);
        }

        _pages.Clear();
        _pages.AddRange(ordered);
    }

    public IEnumerator<PdfPageBase> GetEnumerator() => _pages.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

public class PdfLoadedPage : PdfPageBase
{
    internal PdfLoadedPage(PdfLoadedDocument owner, PdfSharp.Pdf.PdfPage page, int originalIndex) : base(owner, page, 0)
    {
        LoadedDocument = owner;
        OriginalIndex = originalIndex;
    }

    internal PdfLoadedDocument LoadedDocument { get; }

    /// <summary>Index of the page in the file as loaded (PDFium reads that file).</summary>
    internal int OriginalIndex { get; }

    /// <summary>The page's text in PDFium's reading order; isLayout is not used.</summary>
    public string ExtractText(bool isLayout) => Pdfium.ExtractText(LoadedDocument.Bytes, LoadedDocument.Password, OriginalIndex);
}
