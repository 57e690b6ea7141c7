// Images to PDF and the searchable PDF through their view models as the program builds them (OCR
// in the worker process the program starts), and the OCR pipeline's rules: the strategy it picks,
// the output it keeps and the fallback between its two OCR engines.
using System.Drawing;
using System.Drawing.Imaging;
using Avalonia.Headless.XUnit;
using BeldeRia.Core.Services;
using BeldeRia.Core.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf.Parsing;
using Xunit;

namespace BeldeRia.Tests;

public class ImageToolsTests
{
    [AvaloniaFact]
    public async Task Images_to_pdf_refuses_a_fourth_image_then_writes_a_page_per_image_in_the_moved_order()
    {
        var folder = TestHost.NewFolder();
        // The four images have different longer sides: 300, 400, 500 and 600. b.jpg is stored 250
        // × 400 with EXIF orientation 6.
        string[] images =
        [
            MakeImage(Path.Combine(folder, "a.png"), 300, 200, "A"),
            MakeImage(Path.Combine(folder, "b.jpg"), 250, 400, "B", exifOrientation: 6),
            MakeImage(Path.Combine(folder, "c.png"), 500, 300, "C"),
            MakeImage(Path.Combine(folder, "d.png"), 600, 350, "D")
        ];
        var output = Path.Combine(folder, "images.pdf");
        // The picker answers with the image list, then the same output path for the refused run
        // and for the successful run.
        var vm = TestHost.Create<ImagesViewModel>(new AnsweringPicker(images.ToList(), output, output));

        await vm.PickImagesCommand.ExecuteAsync(null);
        await vm.ExecuteImagesToPdfCommand.ExecuteAsync(null);
        Assert.True(vm.IsErrorState);
        // The expected text is taken from the free-plan policy for a batch of 4, so the test
        // follows whatever message that policy gives.
        Assert.Contains(FreemiumPolicyService.Current.EvaluateBatch(FreemiumFeature.ImagesToPdf, 4).UserMessage, vm.WorkflowMessage);
        Assert.False(File.Exists(output));

        // Removing d leaves a, b, c. Moving a down gives b, a, c. MoveFile(2, 0) brings c to the
        // front: c, b, a.
        vm.RemoveImageCommand.Execute(vm.Files[3]);
        vm.MoveImageDownCommand.Execute(vm.Files[0]);
        vm.MoveFile(2, 0);
        await vm.ExecuteImagesToPdfCommand.ExecuteAsync(null);

        Assert.True(vm.IsSuccessState, vm.WorkflowMessage);
        Assert.Equal(output, vm.CompletedOutputPath);
        // Each image is known by its longer side, which an EXIF rotation does not change: c, b, a.
        Assert.Equal([500, 400, 300], LongerImageSides(output));

        // An image added after a removal still sorts after the earlier ones on Reset Order.
        vm.RemoveImageCommand.Execute(vm.Files.Single(file => file.FilePath == images[0]));
        // After a is removed the list is b, c, and adding d makes it b, c, d. MoveFile(2, 0) gives
        // d, b, c, and Reset Order must return b, c, d.
        await vm.AddImage(images[3]);
        vm.MoveFile(2, 0);
        vm.ResetOrderCommand.Execute(null);
        Assert.Equal([images[1], images[2], images[3]], vm.Files.Select(file => file.FilePath));
    }

    [AvaloniaFact]
    public async Task Searchable_pdf_from_a_scanned_pdf_a_png_and_a_jpeg_runs_in_the_worker_and_its_text_reads_back()
    {
        var folder = TestHost.NewFolder();
        var scan = MakeScannedPdf(Path.Combine(folder, "scan.pdf"), "Scanned letter from the archive");
        var image = MakeImage(Path.Combine(folder, "note.png"), 1240, 500, "Quarterly invoice number 4711");
        var photo = MakeImage(Path.Combine(folder, "receipt.jpg"), 1240, 500, "Receipt total 410 dollars");
        var output = Path.Combine(folder, "searchable.pdf");
        var vm = TestHost.Create<ImageOcrViewModel>(new AnsweringPicker(new List<string> { scan, image, photo }, output));
        var titles = new List<string>();
        // Titles are recorded as they change, because the final title alone can't show that the
        // cleaning and OCR stages were reached.
        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ImageOcrViewModel.WorkflowTitle))
            {
                titles.Add(vm.WorkflowTitle);
            }
        };

        await vm.PickImagesCommand.ExecuteAsync(null);
        await vm.ExecuteImageOcrCommand.ExecuteAsync(null);

        Assert.True(vm.IsSuccessState, vm.WorkflowMessage);
        Assert.Equal(output, vm.CompletedOutputPath);
        Assert.Contains("Cleaning pages", titles);
        Assert.Contains("Running OCR", titles);
        var text = ReadText(output);
        // One page per input, in the order picked: scan, PNG, then JPEG.
        Assert.Equal(3, text.Count);
        Assert.Contains("archive", text[0]);
        Assert.Contains("invoice", text[1]);
        Assert.Contains("Receipt", text[2]);
    }

    [AvaloniaTheory]
    [InlineData("text.pdf", "SelectedStrategy=PreserveQuality", "Skipping OCR because selectable text already exists.")]
    [InlineData("photo.png", "SelectedStrategy=PreserveQuality", "OcrEngine=Syncfusion")]
    [InlineData("page.png", "SelectedStrategy=AggressiveCompression", "OcrEngine=Syncfusion")]
    [InlineData("grey.png", "SelectedStrategy=Balanced", "OcrEngine=Syncfusion")]
    [InlineData("blank.png", "SelectedStrategy=Balanced", "Searchable candidate detection failed; falling back to the smallest valid PDF candidate.")]
    public async Task Pipeline_picks_its_strategy_from_the_page_and_keeps_a_valid_output(string name, string strategy, string decision)
    {
        var input = Path.Combine(TestHost.NewFolder(), name);
        // Each input is built to push the pipeline toward one strategy: existing text, a colourful
        // photo, a dense black-and-white page, the same page on grey paper, or a blank white
        // image.
        switch (name)
        {
            case "text.pdf":
                var document = new PdfDocument();
                using (var graphics = XGraphics.FromPdfPage(document.AddPage()))
                {
                    graphics.DrawString("Selectable text already on the page", TestHost.Font(20), XBrushes.Black, 40, 80);
                }

                document.Save(input);
                break;
            case "photo.png":
                MakeImage(input, 800, 600, null, Color.OrangeRed, Color.SeaGreen);
                break;
            case "page.png":
            case "grey.png":
                // The same page on grey paper is not black and white.
                var paper = name == "grey.png" ? Color.Silver : Color.White;
                // Forty lines of text nearly fill a 1240 × 1754 page. The only difference between
                // page.png and grey.png is the paper colour.
                MakeImage(input, 1240, 1754, string.Join("\n", Enumerable.Repeat("Dense lines of printed text fill this whole page", 40)), paper, paper);
                break;
            default:
                MakeImage(input, 800, 600, null);
                break;
        }

        var output = input + ".out.pdf";
        // The service is called directly, without a view model, so the log it writes is this run's
        // only record of its decisions.
        await TestHost.Services.GetRequiredService<SmartOcrPipelineService>().ProcessAsync(input, output);

        var log = File.ReadAllText(AppStoragePaths.GetAppDataFilePath("smart-ocr.log"));
        // The log is appended across runs. Cutting it at this input's last "Input=" keeps the
        // asserts to this run, and the new folder makes the path unique.
        var run = log[log.LastIndexOf("Input=" + input, StringComparison.Ordinal)..];
        Assert.Contains(strategy, run);
        Assert.Contains(decision, run);
        // Whatever strategy is used, the kept output must be a PDF whose single page can be read
        // back.
        Assert.Single(ReadText(output));
    }

    [AvaloniaTheory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Ocr_falls_back_to_rapidocr_when_syncfusion_fails_only_if_rapidocr_can_run(bool imageExists)
    {
        var folder = TestHost.NewFolder();
        var image = Path.Combine(folder, "page.png");
        if (imageExists)
        {
            MakeImage(image, 1240, 500, "Quarterly invoice number 4711");
        }

        var output = Path.Combine(folder, "out.pdf");
        // The request's PDF does not exist, so the Syncfusion engine fails first.
        var request = new SearchablePdfOcrRequest(Path.Combine(folder, "missing.pdf"), [image]);
        var engine = TestHost.Services.GetRequiredService<ISearchablePdfOcrEngine>();

        if (imageExists)
        {
            // Here the image exists, so the RapidOCR fallback can read it and produce the text.
            await engine.CreateSearchablePdfAsync(request, output);
            Assert.Contains("invoice", ReadText(output).Single());
        }
        else
        {
            // With no image, both engines fail. The error names both engines and no output file is
            // left behind.
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => engine.CreateSearchablePdfAsync(request, output));
            Assert.StartsWith("Syncfusion OCR failed and RapidOCR is unavailable:", error.Message);
            Assert.False(File.Exists(output));
        }
    }

    /// <summary>
    /// Writes a white (or two-colour gradient) image with black text lines, as PNG or, for a .jpg
    /// path, as JPEG carrying an EXIF orientation tag when one is given.
    /// </summary>
    private static string MakeImage(string path, int width, int height, string? text, Color? from = null, Color? to = null, byte exifOrientation = 0)
    {
        using var bitmap = new Bitmap(width, height);
        // The gradient runs at 45 degrees between the two colours. With both colours left as
        // white, the background is plain white. The DejaVu Sans font must be installed for the
        // text.
        using (var graphics = Graphics.FromImage(bitmap))
        using (var background = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, width, height), from ?? Color.White, to ?? Color.White, 45f))
        using (var font = new Font("DejaVu Sans", 28))
        {
            graphics.FillRectangle(background, 0, 0, width, height);
            if (text is not null)
            {
                graphics.DrawString(text, font, Brushes.Black, 40, 40);
            }
        }

        // Only a path ending exactly in lower-case ".jpg" becomes a JPEG. ".jpeg" or ".JPG" is
        // saved as PNG.
        if (!path.EndsWith(".jpg", StringComparison.Ordinal))
        {
            bitmap.Save(path, ImageFormat.Png);
            return path;
        }

        using var jpeg = new MemoryStream();
        bitmap.Save(jpeg, ImageFormat.Jpeg);
        var bytes = jpeg.ToArray();
        // An APP1 Exif segment right after the start marker: a little-endian TIFF header and one
        // IFD entry, Orientation (0x0112), SHORT, count 1.
        byte[] exif = [0xFF, 0xE1, 0, 34, .. "Exif\0\0"u8, .. "II*\0"u8, 8, 0, 0, 0, 1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, exifOrientation, 0, 0, 0, 0, 0, 0, 0];
        // The first two bytes are kept in front and the segment is placed after them, so the file
        // still starts as a JPEG.
        File.WriteAllBytes(path, [.. bytes[..2], .. exif, .. bytes[2..]]);
        return path;
    }

    /// <summary>A one-page PDF holding only a picture of the text, as a scanner makes it.</summary>
    private static string MakeScannedPdf(string path, string text)
    {
        // The picture is written beside the PDF as path + ".png" and stays on disk.
        var picture = MakeImage(path + ".png", 1240, 500, text);
        using var document = new PdfDocument();
        using var image = XImage.FromFile(picture);
        var page = document.AddPage();
        // A 595 × 240 point page has almost the same proportions as the 1240 × 500 picture (about
        // 2.48 : 1), so drawing the picture over the whole page hardly distorts the text.
        page.Width = XUnit.FromPoint(595);
        page.Height = XUnit.FromPoint(240);
        using (var graphics = XGraphics.FromPdfPage(page))
        {
            graphics.DrawImage(image, 0, 0, 595, 240);
        }

        document.Save(path);
        return path;
    }

    private static List<int> LongerImageSides(string pdfPath)
    {
        using var document = PdfReader.Open(pdfPath, PdfDocumentOpenMode.Import);
        // Only the first image XObject on each page is read. Taking the longer side makes the
        // result independent of any rotation.
        return document.Pages.Cast<PdfPage>()
            .Select(page => page.Resources.Elements.GetDictionary("/XObject")!.Elements.Values
                .Select(value => (PdfDictionary)((PdfReference)value).Value)
                .First(xObject => xObject.Elements.GetName("/Subtype") == "/Image"))
            .Select(image => Math.Max(image.Elements.GetInteger("/Width"), image.Elements.GetInteger("/Height")))
            .ToList();
    }

    /// <summary>Each page's text, read as the program reads it.</summary>
    private static List<string> ReadText(string pdfPath)
    {
        using var stream = File.OpenRead(pdfPath);
        using var document = new PdfLoadedDocument(stream);
        // One string per page, in page order, using the same text extraction as the program.
        return document.Pages.Cast<PdfLoadedPage>().Select(page => page.ExtractText(true)).ToList();
    }
}
