// Stands in for Syncfusion.Pdf.Graphics (fonts, brushes, bitmaps, drawing); PDFsharp 6.2.4 XGraphics does the work.
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics;

public enum PdfFontFamily { Helvetica }

public enum PdfFontStyle { Bold }

public sealed class PdfGraphicsState { }

public class PdfGraphics
{
    public SizeF ClientSize => throw new NotImplementedException();
    public PdfGraphicsState Save() => throw new NotImplementedException();
    public void Restore(PdfGraphicsState state) => throw new NotImplementedException();
    public void SetTransparency(float alpha) => throw new NotImplementedException();
    public void TranslateTransform(float offsetX, float offsetY) => throw new NotImplementedException();
    public void RotateTransform(float angle) => throw new NotImplementedException();
    public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point) => throw new NotImplementedException();
    public void DrawImage(PdfImage image, float x, float y, float width, float height) => throw new NotImplementedException();
}

public abstract class PdfFont
{
    public SizeF MeasureString(string text) => throw new NotImplementedException();
}

public class PdfStandardFont : PdfFont
{
    public PdfStandardFont(PdfFontFamily fontFamily, float size) => throw new NotImplementedException();
    public PdfStandardFont(PdfFontFamily fontFamily, float size, PdfFontStyle style) => throw new NotImplementedException();
}

public abstract class PdfBrush { }

public class PdfSolidBrush : PdfBrush
{
    public PdfSolidBrush(Color color) => throw new NotImplementedException();
}

public abstract class PdfImage
{
    public int Width => throw new NotImplementedException();
    public int Height => throw new NotImplementedException();
}

public class PdfBitmap : PdfImage, IDisposable
{
    public PdfBitmap(Stream stream) => throw new NotImplementedException();
    public void Dispose() => throw new NotImplementedException();
}
