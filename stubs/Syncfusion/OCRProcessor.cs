// Stands in for Syncfusion.OCRProcessor: Debian's `tesseract` program (packages tesseract-ocr and
// tesseract-ocr-eng) reads the words, PDFium (bblanchon.PDFium.Linux) renders each page at 300 dpi,
// PDFsharp 6.2.4 adds the words to the loaded document's pages as invisible text (render mode 3) at
// their boxes, so the saved PDF's text can be searched and copied.
// What is not done, because no package here does it:
// - Conformance (PDF/A-1b) is kept as set; the saved file is an ordinary PDF.
// - Image straightening and the enhancement options other than grayscale (deskew, denoise,
//   contrast, binarize) are not applied to the rendered page; tesseract binarizes internally, area by area.
// - Pages are read as loaded: changes made to the document in memory before OCR are not seen.
using System.Diagnostics;
using System.Globalization;
using System.Text;
using PdfSharp.Drawing;
using Syncfusion.Internal;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.OCRProcessor;

/// <summary>Tesseract's page segmentation; Auto is its mode 3.</summary>
public enum PageSegMode { Auto = 3 }

public class OcrImageEnhancementOptions
{
    /// <summary>Renders the page in grayscale before recognition.</summary>
    public bool IsGrayscaleEnabled { get; set; }
    public bool IsDeskewEnabled { get; set; }
    public bool IsDenoiseEnabled { get; set; }
    public bool IsConstrastEnabled { get; set; }
    public bool IsBinarizeEnabled { get; set; }
}

public class OCRSettings
{
    /// <summary>Tesseract language code(s), e.g. "eng" or "eng+deu".</summary>
    public string Language { get; set; } = "eng";
    public PdfConformanceLevel Conformance { get; set; }
    public PageSegMode PageSegment { get; set; } = PageSegMode.Auto;
    public bool IsImageStraighteningEnabled { get; set; }
    /// <summary>Folder for the page images and tesseract's output; the system temp folder when empty.</summary>
    public string TempFolder { get; set; } = string.Empty;
    public OcrImageEnhancementOptions ImageEnhancementOptions { get; set; } = new();
}

public class OCRProcessor : IDisposable
{
    private const float Dpi = 300;

    public OCRSettings Settings { get; } = new();

    /// <summary>Folder holding a tesseract executable; `tesseract` on PATH when empty or absent.</summary>
    public string TesseractPath { get; set; } = string.Empty;

    /// <summary>Tesseract's tessdata folder; tesseract's own default when empty.</summary>
    public string TessDataPath { get; set; } = string.Empty;

    public string PerformOCR(PdfLoadedDocument document) => PerformOCR(document, TessDataPath);

    /// <summary>Adds an invisible text layer to every page and returns the recognized text.</summary>
    public string PerformOCR(PdfLoadedDocument document, string tessDataPath)
    {
        string folder = string.IsNullOrWhiteSpace(Settings.TempFolder) ? Path.GetTempPath() : Settings.TempFolder;
        Directory.CreateDirectory(folder);
        StringBuilder text = new();
        foreach (PdfPageBase page in document.Pages)
        {
            PdfLoadedPage loaded = (PdfLoadedPage)page;
            (byte[] png, int width, int height) = Pdfium.RenderPage(
                document.Bytes, document.Password, loaded.OriginalIndex, Dpi, keepTransparency: false, skipAnnotations: false,
                grayscale: Settings.ImageEnhancementOptions?.IsGrayscaleEnabled == true);

            string basePath = Path.Combine(folder, "ocr-" + Guid.NewGuid().ToString("N"));
            List<OcrLine> lines;
            try
            {
                File.WriteAllBytes(basePath + ".png", png);
                RunTesseract(basePath + ".png", basePath, tessDataPath);
                lines = ReadTsv(basePath + ".tsv");
            }
            finally
            {
                File.Delete(basePath + ".png");
                File.Delete(basePath + ".tsv");
            }

            DrawInvisibleText(page, lines, page.Size.Width / width, page.Size.Height / height);
            foreach (OcrLine line in lines)
            {
                text.AppendLine(string.Join(' ', line.Words.Select(w => w.Text)));
            }
        }

        return text.ToString();
    }

    public void Dispose() => GC.SuppressFinalize(this);

    private void RunTesseract(string imagePath, string outputBase, string tessDataPath)
    {
        string executable = !string.IsNullOrWhiteSpace(TesseractPath) && File.Exists(Path.Combine(TesseractPath, "tesseract"))
            ? Path.Combine(TesseractPath, "tesseract")
            : "tesseract";
        ProcessStartInfo start = new(executable) { RedirectStandardError = true, RedirectStandardOutput = true, UseShellExecute = false };
        start.ArgumentList.Add(imagePath);
        start.ArgumentList.Add(outputBase);
        if (!string.IsNullOrWhiteSpace(tessDataPath))
        {
            start.ArgumentList.Add("--tessdata-dir");
            start.ArgumentList.Add(tessDataPath);
        }

        start.ArgumentList.Add("-l");
        start.ArgumentList.Add(string.IsNullOrWhiteSpace(Settings.Language) ? "eng" : Settings.Language);
        start.ArgumentList.Add("--psm");
        start.ArgumentList.Add(((int)Settings.PageSegment).ToString(CultureInfo.InvariantCulture));
        start.ArgumentList.Add("--dpi");
        start.ArgumentList.Add(Dpi.ToString(CultureInfo.InvariantCulture));
        // Sauvola thresholding weighs each area on its own, so text on a grey scan laid on a white
        // page is not lost with the grey when one threshold is taken for the whole page.
        start.ArgumentList.Add("-c");
        start.ArgumentList.Add("thresholding_method=2");
        start.ArgumentList.Add("tsv");

        Process process;
        try
        {
            process = Process.Start(start)!;
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            throw new InvalidOperationException("The tesseract program was not found; install the Debian package tesseract-ocr.", ex);
        }

        using (process)
        {
            Task<string> output = process.StandardOutput.ReadToEndAsync();
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            output.Wait();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException($"tesseract failed (exit code {process.ExitCode}): {error.Trim()}");
            }
        }
    }

    /// <summary>Reads tesseract's TSV: level 4 rows are lines, level 5 rows their words (pixel boxes).</summary>
    private static List<OcrLine> ReadTsv(string path)
    {
        List<OcrLine> lines = [];
        foreach (string row in File.ReadLines(path).Skip(1))
        {
            string[] cells = row.Split('\t');
            if (cells.Length < 12 || !int.TryParse(cells[0], out int level))
            {
                continue;
            }

            float Cell(int i) => float.Parse(cells[i], CultureInfo.InvariantCulture);
            if (level == 4)
            {
                lines.Add(new OcrLine(Cell(7), Cell(9)));
            }
            else if (level == 5 && lines.Count > 0 && !string.IsNullOrWhiteSpace(cells[11]))
            {
                lines[^1].Words.Add(new OcrWord(cells[11].Trim(), Cell(6), Cell(8)));
            }
        }

        lines.RemoveAll(line => line.Words.Count == 0);
        return lines;
    }

    /// <summary>
    /// Draws each word with text render mode 3 (neither filled nor stroked): top-left at the word's
    /// box, the line's height as font size, stretched horizontally to the box width.
    /// </summary>
    private static void DrawInvisibleText(PdfPageBase page, List<OcrLine> lines, float scaleX, float scaleY)
    {
        if (lines.Count == 0)
        {
            return;
        }

        XGraphics graphics = page.Graphics.X;
        XGraphicsState state = graphics.Save();
        graphics.Internals.ContentStringBuilder.Append("3 Tr\n");
        foreach (OcrLine line in lines)
        {
            double fontSize = Math.Max(1, line.Height * scaleY);
            XFont font = DejaVuFontResolver.CreateFont(fontSize, bold: false);
            foreach (OcrWord word in line.Words)
            {
                double measured = graphics.MeasureString(word.Text, font).Width;
                if (measured <= 0)
                {
                    continue;
                }

                XGraphicsState wordState = graphics.Save();
                graphics.TranslateTransform(word.Left * scaleX, line.Top * scaleY);
                graphics.ScaleTransform(word.Width * scaleX / measured, 1);
                graphics.DrawString(word.Text, font, XBrushes.Black, new XRect(0, 0, 0, 0), XStringFormats.TopLeft);
                graphics.Restore(wordState);
            }
        }

        graphics.Restore(state);
    }

    private sealed record OcrWord(string Text, float Left, float Width);

    private sealed record OcrLine(float Top, float Height)
    {
        public List<OcrWord> Words { get; } = [];
    }
}
