// Stands in for Syncfusion.Pdf.Graphics (fonts, brushes, bitmaps, drawing on a page); PDFsharp 6.2.4's
// XGraphics does the work.
// Helvetica is drawn with DejaVu Sans / DejaVu Sans Bold from the Debian package fonts-dejavu-core
// (/usr/share/fonts/truetype/dejavu), embedded as a subset with Unicode text, so the text reads back;
// its metrics are DejaVu's, a little wider than Helvetica's.
// PdfBitmap reads what PDFsharp reads: JPEG, PNG and BMP (not GIF, TIFF or WebP).
// SetTransparency applies to text brushes, not to images.
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics;

public enum PdfFontFamily { Helvetica }

public enum PdfFontStyle { Bold }

/// <summary>Token returned by PdfGraphics.Save.</summary>
public sealed class PdfGraphicsState
{
    internal PdfGraphicsState(XGraphicsState state, float alpha)
    {
        State = state;
        Alpha = alpha;
    }

    internal XGraphicsState State { get; }

    internal float Alpha { get; }
}

public class PdfGraphics
{
    private readonly PdfPageBase _page;
    private XGraphics? _graphics;
    private float _alpha = 1;

    internal PdfGraphics(PdfPageBase page) => _page = page;

    /// <summary>
    /// The PDFsharp graphics of the page (one per page at a time), appending to its content. PDFsharp
    /// draws in the unrotated page; the transform here makes the origin the top-left of the page as
    /// displayed (after /Rotate), moved in by the page's margin.
    /// </summary>
    internal XGraphics X
    {
        get
        {
            if (_graphics is null)
            {
                _graphics = XGraphics.FromPdfPage(_page.Page, XGraphicsPdfPageOptions.Append);
                double width = _page.Page.Width.Point, height = _page.Page.Height.Point;
                switch (_page.RotationDegrees)
                {
                    case 90:
                        _graphics.TranslateTransform(0, height);
                        _graphics.RotateTransform(-90);
                        break;
                    case 180:
                        _graphics.TranslateTransform(width, height);
                        _graphics.RotateTransform(180);
                        break;
                    case 270:
                        _graphics.TranslateTransform(width, 0);
                        _graphics.RotateTransform(90);
                        break;
                }

                if (_page.Margin > 0)
                {
                    _graphics.TranslateTransform(_page.Margin, _page.Margin);
                }
            }

            return _graphics;
        }
    }

    /// <summary>The drawable area: the page size less the margins.</summary>
    public SizeF ClientSize => new(_page.Size.Width - 2 * _page.Margin, _page.Size.Height - 2 * _page.Margin);

    public PdfGraphicsState Save() => new(X.Save(), _alpha);

    public void Restore(PdfGraphicsState state)
    {
        X.Restore(state.State);
        _alpha = state.Alpha;
    }

    /// <summary>Opacity (0..1) of the text drawn until the state is restored.</summary>
    public void SetTransparency(float alpha) => _alpha = Math.Clamp(alpha, 0f, 1f);

    public void TranslateTransform(float offsetX, float offsetY) => X.TranslateTransform(offsetX, offsetY);

    /// <summary>Degrees; positive turns clockwise on the page.</summary>
    public void RotateTransform(float angle) => X.RotateTransform(angle);

    /// <summary>Draws the text with its top-left corner at the point.</summary>
    public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point)
    {
        Color color = ((PdfSolidBrush)brush).Color;
        int alpha = (int)Math.Round(color.A * _alpha);
        XSolidBrush xBrush = new(XColor.FromArgb(alpha, color.R, color.G, color.B));
        X.DrawString(s, font.XFont, xBrush, new XRect(point.X, point.Y, 0, 0), XStringFormats.TopLeft);
    }

    public void DrawImage(PdfImage image, float x, float y, float width, float height) => X.DrawImage(image.XImage, x, y, width, height);

    /// <summary>Disposing the XGraphics writes the drawing into the page.</summary>
    internal void Release()
    {
        _graphics?.Dispose();
        _graphics = null;
        _alpha = 1;
    }
}

public abstract class PdfFont
{
    private static XGraphics? _measure;

    private protected PdfFont(XFont font) => XFont = font;

    internal XFont XFont { get; }

    /// <summary>Width and line height of the text in points.</summary>
    public SizeF MeasureString(string text)
    {
        lock (typeof(PdfFont))
        {
            _measure ??= XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards, null!);
            XSize size = _measure.MeasureString(text, XFont);
            return new SizeF((float)size.Width, (float)size.Height);
        }
    }
}

public class PdfStandardFont : PdfFont
{
    public PdfStandardFont(PdfFontFamily fontFamily, float size) : base(DejaVuFontResolver.CreateFont(size, bold: false)) { }

    public PdfStandardFont(PdfFontFamily fontFamily, float size, PdfFontStyle style) : base(DejaVuFontResolver.CreateFont(size, style == PdfFontStyle.Bold)) { }
}

public abstract class PdfBrush { }

public class PdfSolidBrush : PdfBrush
{
    public PdfSolidBrush(Color color) => Color = color;

    internal Color Color { get; }
}

public abstract class PdfImage
{
    private protected PdfImage(XImage image) => XImage = image;

    internal XImage XImage { get; }

    /// <summary>Width in pixels.</summary>
    public int Width => XImage.PixelWidth;

    /// <summary>Height in pixels.</summary>
    public int Height => XImage.PixelHeight;
}

public class PdfBitmap : PdfImage, IDisposable
{
    /// <summary>Reads the image from the stream's current position; the stream may be closed afterwards.</summary>
    public PdfBitmap(Stream stream) : base(XImage.FromStream(CopyToMemory(stream))) { }

    public void Dispose()
    {
        XImage.Dispose();
        GC.SuppressFinalize(this);
    }

    private static MemoryStream CopyToMemory(Stream stream)
    {
        MemoryStream copy = new();
        stream.CopyTo(copy);
        copy.Position = 0;
        return copy;
    }
}

/// <summary>Resolves every family PDFsharp asks for to DejaVu Sans (fonts-dejavu-core).</summary>
internal sealed class DejaVuFontResolver : IFontResolver
{
    private const string Folder = "/usr/share/fonts/truetype/dejavu";
    private const string Regular = "DejaVuSans";
    private const string Bold = "DejaVuSans-Bold";
    private static readonly object Gate = new();
    private static bool _installed;

    /// <summary>An XFont for Helvetica at the size, with Unicode text so the text reads back.</summary>
    internal static XFont CreateFont(double size, bool bold)
    {
        lock (Gate)
        {
            if (!_installed)
            {
                GlobalFontSettings.FontResolver ??= new DejaVuFontResolver();
                _installed = true;
            }
        }

        return new XFont("Helvetica", size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular, new XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.Unicode));
    }

    public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) => new(isBold ? Bold : Regular);

    public byte[] GetFont(string faceName)
    {
        string path = Path.Combine(Folder, faceName + ".ttf");
        if (!File.Exists(path))
        {
            throw new FileNotFoundException("Font not found; install the Debian package fonts-dejavu-core.", path);
        }

        return File.ReadAllBytes(path);
    }
}
