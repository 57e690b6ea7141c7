/*
 * Reads each prepared page image with RapidOCR, using the PP-OCRv5 models its package copies to
 * models/v5 beside the program, and writes a PDF with one page per image: the image fills the page
 * and every recognised line lies over its box as invisible text (render mode 3) in the standard
 * Helvetica font, stretched to the box width, so the page can be searched and its text selected.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using RapidOcrNet;

namespace BeldeRia.Core.Services;

[SupportedOSPlatform("windows")]
public sealed class RapidOcrSearchablePdfOcrEngine : ISearchablePdfOcrEngine
{
    private static readonly string[] ModelPaths =
        [.. new[] { RapidOcr.DefaultDetModelPath, RapidOcr.DefaultClsModelPath, RapidOcr.DefaultRecModelPath, RapidOcr.DefaultKeysFilePath }
            .Select(name => Path.Combine(AppContext.BaseDirectory, RapidOcr.ModelsFolderName, RapidOcr.ModelsVersion, name))];

    private static string TL(string text) => LanguageService.Current?.TranslateLiteral(text) ?? text;

    /// <summary>
    /// Available when the four model files and every prepared page image exist; otherwise the
    /// reason names the first missing file.
    /// </summary>
    public bool IsAvailableFor(SearchablePdfOcrRequest request, out string reason)
    {
        var missingPath = ModelPaths.Concat(request.PreparedPageImagePaths).FirstOrDefault(path => !File.Exists(path));
        reason = missingPath is null ? string.Empty : TL("Input file not found.") + " " + missingPath;
        return missingPath is null;
    }

    public Task CreateSearchablePdfAsync(SearchablePdfOcrRequest request, string outputPath, CancellationToken cancellationToken = default)
    {
        if (!IsAvailableFor(request, out var reason))
        {
            throw new InvalidOperationException(TL("RapidOCR is not available:") + " " + reason);
        }

        using var ocr = new RapidOcr();
        ocr.InitModels(ModelPaths[0], ModelPaths[1], ModelPaths[2], ModelPaths[3], 0);
        using var document = new PdfDocument();
        foreach (var imagePath in request.PreparedPageImagePaths)
        {
            var result = ocr.Detect(imagePath, RapidOcrOptions.Default, cancellationToken);
            using var image = XImage.FromFile(imagePath);
            var page = document.AddPage();
            page.Width = XUnit.FromPoint(image.PointWidth);
            page.Height = XUnit.FromPoint(image.PointHeight);
            using (var graphics = XGraphics.FromPdfPage(page))
            {
                graphics.DrawImage(image, 0, 0, image.PointWidth, image.PointHeight);
            }

            AddInvisibleText(document, page, result, image.PointWidth / image.PixelWidth);
        }

        document.Save(outputPath);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Box points run clockwise from the top-left corner, in image pixels; scale turns them into
    /// points. Each line's font size is its box height, its baseline sits a fifth of that above
    /// the box bottom, and the horizontal scaling assumes an average glyph width of half the size.
    /// </summary>
    private static void AddInvisibleText(PdfDocument document, PdfPage page, OcrResult result, double scale)
    {
        var font = new PdfDictionary(document);
        font.Elements["/Type"] = new PdfName("/Font");
        font.Elements["/Subtype"] = new PdfName("/Type1");
        font.Elements["/BaseFont"] = new PdfName("/Helvetica");
        font.Elements["/Encoding"] = new PdfName("/WinAnsiEncoding");
        ((PdfDictionary)page.Resources.Elements.GetValue("/Font", VCF.Create)).Elements["/FOcr"] = font;

        var content = new StringBuilder("BT 3 Tr\n");
        foreach (var block in result.TextBlocks.Where(block => !string.IsNullOrWhiteSpace(block.Text)))
        {
            var points = block.BoxPoints;
            var height = Math.Max(1, (points[3].Y - points[0].Y) * scale);
            var width = (points[1].X - points[0].X) * scale;
            var text = block.Text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            content.AppendFormat(CultureInfo.InvariantCulture, "/FOcr {0:0.##} Tf {1:0.##} Tz 1 0 0 1 {2:0.##} {3:0.##} Tm ({4}) Tj\n",
                height, 100 * width / (block.Text.Length * height * 0.5), points[3].X * scale, page.Height.Point - (points[3].Y * scale) + (height * 0.2), text);
        }

        content.Append("ET\n");
        page.Contents.AppendContent().CreateStream(Encoding.Latin1.GetBytes(content.ToString()));
    }
}
