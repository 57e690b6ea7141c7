// PDF to Word, PDF to images and Extract images through their view models, which start the worker
// as the program does; then the worker's argument rules and exit codes on its command line.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using Avalonia.Headless.XUnit;
using BeldeRia.Core.ViewModels;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Xunit;

namespace BeldeRia.Tests;

/// <summary>
/// The worker tests start the BeldeRia executable from the test assembly's own output folder, so
/// the program has to be built there for them to run.
/// </summary>
public class ConvertToolsTests
{
    /// <summary>Writes a PDF whose pages each carry a line of text and the given number of 64 × 48 pictures.</summary>
    private static string MakePdfWithPictures(string path, int pageCount, int picturesPerPage)
    {
        using var document = new PdfDocument();
        var font = TestHost.Font(20);
        // Page i gets its number as visible text at (40, 60) and a row of pictures at y = 100,
        // each 64 × 48, with the left edges 100 points apart: 40, 140, and so on.
        for (var i = 0; i < pageCount; i++)
        {
            var page = document.AddPage();
            using var graphics = XGraphics.FromPdfPage(page);
            graphics.DrawString($"Text on page {i + 1}", font, XBrushes.Black, new XPoint(40, 60));
            for (var j = 0; j < picturesPerPage; j++)
            {
                using var bitmap = new Bitmap(64, 48);
                using (var painter = Graphics.FromImage(bitmap))
                {
                    // The red and green parts change with the page and the picture, so each
                    // picture differs from the others. Color.FromArgb only takes 0 to 255 per
                    // channel, so this works up to 7 pages (40 × 6 = 240) and 3 pictures per page
                    // (90 × 2 = 180).
                    painter.Clear(Color.FromArgb(40 * i, 90 * j, 200));
                }

                var png = new MemoryStream();
                bitmap.Save(png, ImageFormat.Png);
                // Save leaves the stream at its end, so it is rewound before XImage reads it back.
                png.Position = 0;
                graphics.DrawImage(XImage.FromStream(png), 40 + 100 * j, 100, 64, 48);
            }
        }

        document.Save(path);
        return path;
    }

    /// <summary>
    /// The four-page input is one page over the free plan's cap of 3. Both output kinds should stop
    /// after page 3.
    /// </summary>
    [AvaloniaFact]
    public async Task Convert_writes_a_docx_of_page_pictures_then_one_png_per_page_within_the_free_plan_cap()
    {
        var folder = TestHost.NewFolder();
        var input = MakePdfWithPictures(Path.Combine(folder, "report.pdf"), 4, 1);
        var docx = Path.Combine(folder, "report.docx");
        var images = Directory.CreateDirectory(Path.Combine(folder, "pages")).FullName;
        var viewModel = TestHost.Create<ConvertViewModel>(new AnsweringPicker(input, docx, images), new AnsweringDialog());

        await viewModel.PickInputFileCommand.ExecuteAsync(null);
        await viewModel.ExecuteConvertCommand.ExecuteAsync(null);
        Assert.True(viewModel.IsSuccessState, viewModel.WorkflowMessage);
        Assert.Contains("Free trial exported the first 3 page(s).", viewModel.Operation.ResultSummary);
        using (var zip = ZipFile.OpenRead(docx))
        {
            // A .docx keeps its pictures under word/media/. Three entries there mean each exported
            // page went in as one picture, and the fourth page was left out.
            Assert.Equal(3, zip.Entries.Count(entry => entry.FullName.StartsWith("word/media/")));
        }

        // The state is reset before switching to the image mode, so the second run starts from the
        // same input as a fresh conversion.
        viewModel.ResetConvertStateCommand.Execute(null);
        viewModel.SelectedMode = viewModel.Modes[1];
        await viewModel.ExecuteConvertCommand.ExecuteAsync(null);
        Assert.True(viewModel.IsSuccessState, viewModel.WorkflowMessage);
        // Names are the input's stem, then _page and the 1-based page number. Order() sorts them,
        // because Directory.GetFiles gives no fixed order.
        Assert.Equal(["report_page1.png", "report_page2.png", "report_page3.png"], Directory.GetFiles(images).Select(Path.GetFileName).Order());
    }

    [AvaloniaFact]
    public async Task Extract_images_writes_the_embedded_pictures_as_png_up_to_the_free_plan_cap()
    {
        // Three pages with two pictures each make 6 embedded images. The free plan's cap of 5
        // should stop one short.
        var input = MakePdfWithPictures(Path.Combine(TestHost.NewFolder(), "in.pdf"), 3, 2);
        var output = TestHost.NewFolder();
        var viewModel = TestHost.Create<ExtractImagesViewModel>(new AnsweringPicker(input, output), new AnsweringDialog());

        await viewModel.PickInputFileCommand.ExecuteAsync(null);
        await viewModel.ExecuteExtractCommand.ExecuteAsync(null);

        Assert.True(viewModel.IsSuccessState, viewModel.WorkflowMessage);
        Assert.Contains("Free trial extracted the first 5 image(s).", viewModel.Operation.ResultSummary);
        var files = Directory.GetFiles(output).Order().ToArray();
        // Ordinal sorting is the same as numeric sorting here, because every number has one digit.
        Assert.Equal(Enumerable.Range(1, 5).Select(n => $"extracted_image_{n}.png"), files.Select(Path.GetFileName));
        Assert.All(files, file =>
        {
            using var image = Image.FromFile(file);
            // Each extracted file must be a real PNG, checked through its format GUID, and must
            // keep the 64 × 48 size it was drawn at.
            Assert.Equal((ImageFormat.Png.Guid, 64, 48), (image.RawFormat.Guid, image.Width, image.Height));
        });

        // A second PDF that can't be read (gone since it was picked) leaves nothing to extract, and the button shows it.
        var extractButton = TestHost.ButtonStates(viewModel.ExecuteExtractCommand);
        // This path is never created, so the file can't be read.
        await viewModel.SelectFile(Path.Combine(output, "gone.pdf"));
        Assert.False(extractButton.Last());
    }

    /// <summary>
    /// Each row's {dir} is replaced with a new temp folder and the line is split on spaces, so that
    /// folder's path must contain no space. In these rows, argument errors exit with 1 and missing
    /// files exit with 2.
    /// </summary>
    [Theory]
    [InlineData("--mode pdftoimages --output {dir}", 1, "Worker: missing required arguments (--mode, --output, and either --input or --input-manifest)")]
    [InlineData("--mode nosuchmode --input {dir}/in.pdf --output {dir}", 1, "Worker: unknown mode nosuchmode")]
    [InlineData("--mode pdftoimages --input {dir}/missing.pdf --output {dir}", 2, "Worker: input file not found: {dir}/missing.pdf")]
    [InlineData("--mode imageocr --input-manifest {dir}/missing.txt --output {dir}/out.pdf", 2, "Worker: input manifest not found: {dir}/missing.txt")]
    public void Worker_refuses_bad_arguments_with_its_message_and_a_non_zero_exit_code(string arguments, int exitCode, string message)
    {
        var folder = TestHost.NewFolder();
        // An empty in.pdf exists, so the unknown-mode row fails on its mode and not on a missing
        // input.
        File.WriteAllText(Path.Combine(folder, "in.pdf"), "");
        var (code, output) = DocumentToolsTests.Tool(Path.Combine(AppContext.BaseDirectory, "BeldeRia"), ["--worker-mode", .. arguments.Replace("{dir}", folder).Split(' ')]);

        Assert.Equal(exitCode, code);
        // Trim drops the trailing newline. The text is standard output followed by standard error,
        // as Tool joins them.
        Assert.Equal(message.Replace("{dir}", folder), output.Trim());
    }

    [Fact]
    public void Worker_takes_paths_relative_to_its_working_directory_and_makes_a_new_output_folder()
    {
        var folder = TestHost.NewFolder();
        TestHost.MakePdf(Path.Combine(folder, "in.pdf"), 2);
        // Both the input and the output are relative, so they resolve against WorkingDirectory.
        // outdir does not exist beforehand, so the worker has to create it.
        var startInfo = new System.Diagnostics.ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "BeldeRia"), ["--worker-mode", "--mode", "pdftoimages", "--input", "in.pdf", "--output", "outdir"]) { WorkingDirectory = folder };
        using var process = System.Diagnostics.Process.Start(startInfo)!;
        // Output is not redirected here, so nothing has to be drained. The wait has no timeout.
        process.WaitForExit();

        Assert.Equal(0, process.ExitCode);
        // A two-page in.pdf yields exactly in_page1.png and in_page2.png in the new folder.
        Assert.Equal(["in_page1.png", "in_page2.png"], Directory.GetFiles(Path.Combine(folder, "outdir")).Select(Path.GetFileName).Order());
    }
}
