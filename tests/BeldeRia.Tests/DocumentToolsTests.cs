// Watermark, page numbers, security, metadata and optimize, each run through its view model as its
// screen runs it and checked with poppler-utils and qpdf; then the option and free-plan rules.
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using BeldeRia.Avalonia.Views;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Services;
using BeldeRia.Core.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using PdfSharp.Pdf.IO;
using Xunit;

namespace BeldeRia.Tests;

/// <summary>
/// These tests call pdfinfo, pdftotext, qpdf and Ghostscript, so each has to be on PATH.
/// </summary>
public class DocumentToolsTests
{
    /// <summary>Runs a command line tool and returns its exit code with standard output and error.</summary>
    internal static (int Code, string Output) Tool(string file, params string[] arguments)
    {
        // Both streams are redirected so the caller gets the tool's full text, and the child
        // process does not write to the test console.
        var startInfo = new ProcessStartInfo(file) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var argument in arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }

        using var process = Process.Start(startInfo)!;
        // Standard output is read in the background while standard error is read here. If the two
        // were read one after the other, a child that fills the unread pipe would block, and
        // WaitForExit would never return.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        // The text is all of standard output followed by all of standard error, not interleaved by
        // time.
        return (process.ExitCode, output.Result + error);
    }

    /// <summary>
    /// Returns what follows "Field:" on pdfinfo's first matching line, trimmed. For example,
    /// "Pages:          3" gives "3". A field that pdfinfo doesn't print gives "", so an absent
    /// field and an empty field look the same.
    /// </summary>
    private static string PdfInfo(string path, string field)
        => Tool("pdfinfo", path).Output.Split('\n').FirstOrDefault(line => line.StartsWith(field + ":"))?[(field.Length + 1)..].Trim() ?? "";

    [AvaloniaFact]
    public async Task Watermark_text_is_on_every_page_and_retry_writes_the_same_file_again()
    {
        var folder = TestHost.NewFolder();
        var input = TestHost.MakePdf(Path.Combine(folder, "in.pdf"), 2);
        var output = Path.Combine(folder, "out.pdf");
        var viewModel = TestHost.Create<WatermarkViewModel>(new AnsweringPicker(input, output));

        await viewModel.PickInputFileCommand.ExecuteAsync(null);
        viewModel.WatermarkText = "DRAFT COPY";
        await viewModel.ExecuteWatermarkCommand.ExecuteAsync(null);

        Assert.True(viewModel.IsSuccessState, viewModel.WorkflowMessage);
        Assert.Contains(output, viewModel.Operation.ResultSummary);
        // pdftotext breaks the diagonal text into pieces, so the blanks between them are dropped.
        Assert.All(new[] { "1", "2" }, page => Assert.Contains("DRAFTCOPY", string.Concat(Tool("pdftotext", "-f", page, "-l", page, output, "-").Output.Where(c => !char.IsWhiteSpace(c)))));

        // Retry reruns with the paths already chosen. The folder check below proves it overwrote
        // out.pdf instead of adding another file.
        await viewModel.RetryWatermarkCommand.ExecuteAsync(null);
        Assert.True(viewModel.IsSuccessState, viewModel.WorkflowMessage);
        Assert.Equal(["in.pdf", "out.pdf"], Directory.GetFiles(folder).Select(Path.GetFileName).Order());
    }

    [AvaloniaFact]
    public async Task Page_numbers_start_at_the_chosen_page_and_number_in_the_chosen_corner()
    {
        var folder = TestHost.NewFolder();
        var input = TestHost.MakePdf(Path.Combine(folder, "in.pdf"), 3);
        var output = Path.Combine(folder, "numbered.pdf");
        var viewModel = TestHost.Create<PageNumberViewModel>(new AnsweringPicker(input, output));

        await viewModel.PickInputFileCommand.ExecuteAsync(null);
        viewModel.SelectedPosition = viewModel.Positions[0];
        // Positions[0] is Top, as the language test below shows. Alignments[2] is the third
        // alignment, the one this test expects at the right corner.
        viewModel.SelectedAlignment = viewModel.Alignments[2];
        viewModel.StartPageText = "2";
        viewModel.StartNumberText = "7";
        await viewModel.ExecuteAddPageNumbersCommand.ExecuteAsync(null);

        Assert.True(viewModel.IsSuccessState, viewModel.WorkflowMessage);
        // At pdftotext's default 72 dpi, the crop box is in points. It is a strip 195 wide and 60
        // high, starting 400 from the left at the top edge, where a top-right number should land.
        string TopRight(int page) => Tool("pdftotext", "-f", $"{page}", "-l", $"{page}", "-x", "400", "-y", "0", "-W", "195", "-H", "60", output, "-").Output.Trim();
        Assert.Equal(["", "7", "8"], [TopRight(1), TopRight(2), TopRight(3)]);
    }

    [AvaloniaFact]
    public async Task Protected_output_needs_the_password_and_unlock_takes_only_the_right_one()
    {
        var folder = TestHost.NewFolder();
        var input = TestHost.MakePdf(Path.Combine(folder, "in.pdf"), 1);
        var locked = Path.Combine(folder, "locked.pdf");
        var unlocked = Path.Combine(folder, "unlocked.pdf");
        // The picker answers in turn: input, then the locked output, then the locked file as the
        // next input, then the unlocked output.
        var viewModel = TestHost.Create<SecurityViewModel>(new AnsweringPicker(input, locked, locked, unlocked));

        await viewModel.PickInputFileCommand.ExecuteAsync(null);
        viewModel.Password = "s3cret";
        await viewModel.ExecuteSecurityCommand.ExecuteAsync(null);
        Assert.True(viewModel.IsSuccessState, viewModel.WorkflowMessage);
        // Without a password qpdf can't open the file, and the password set above opens it as the
        // user password.
        Assert.Contains("Incorrect password supplied", Tool("qpdf", "--show-encryption", locked).Output);
        Assert.Contains("Supplied password is user password", Tool("qpdf", "--show-encryption", "--password=s3cret", locked).Output);
        // AESv3 is qpdf's name for AES-256 with security handler revision 6, which is what setting
        // a password selects.
        Assert.Contains("file encryption method: AESv3", Tool("qpdf", "--show-encryption", locked).Output);

        // Another input leaves nothing to retry, so the first output can't be written over with it.
        await viewModel.PickInputFileCommand.ExecuteAsync(null);
        Assert.False(viewModel.RetrySecurityCommand.CanExecute(null));
        // Modes[1] is Unlock, as the language test below shows.
        viewModel.SelectedMode = viewModel.Modes[1];
        viewModel.Password = "wrong";
        await viewModel.ExecuteSecurityCommand.ExecuteAsync(null);
        Assert.True(viewModel.IsErrorState);
        Assert.Contains("The password you entered is incorrect. Please try again.", viewModel.WorkflowMessage);

        viewModel.Password = "s3cret";
        // A failed unlock still keeps its input and output for Retry. Retrying with the right
        // password writes an unencrypted copy.
        await viewModel.RetrySecurityCommand.ExecuteAsync(null);
        Assert.True(viewModel.IsSuccessState, viewModel.WorkflowMessage);
        Assert.Contains("File is not encrypted", Tool("qpdf", "--show-encryption", unlocked).Output);
    }

    [AvaloniaFact]
    public async Task Metadata_is_read_into_the_form_saved_and_stripped()
    {
        var folder = TestHost.NewFolder();
        var input = TestHost.MakePdf(Path.Combine(folder, "in.pdf"), 1);
        var saved = Path.Combine(folder, "saved.pdf");
        var stripped = Path.Combine(folder, "stripped.pdf");
        var viewModel = TestHost.Create<MetadataViewModel>(new AnsweringPicker(input, saved, saved, stripped));

        await viewModel.PickInputFileCommand.ExecuteAsync(null);
        // Picking a file loads its existing Producer into the form, so the form starts from what
        // the file already holds.
        Assert.Equal(PdfInfo(input, "Producer"), viewModel.Producer);
        viewModel.Title = "Quarterly report";
        viewModel.Author = "Ana Editor";
        viewModel.Subject = "Budget";
        viewModel.Keywords = "q3, budget";
        await viewModel.SaveMetadataCommand.ExecuteAsync(null);
        Assert.True(viewModel.IsSuccessState, viewModel.WorkflowMessage);
        Assert.Equal(["Quarterly report", "Ana Editor", "Budget", "q3, budget"], new[] { "Title", "Author", "Subject", "Keywords" }.Select(field => PdfInfo(saved, field)));

        // The next answer is saved.pdf itself, so the form should now show the values written to
        // it.
        await viewModel.PickInputFileCommand.ExecuteAsync(null);
        Assert.Equal(["Quarterly report", "Ana Editor"], [viewModel.Title, viewModel.Author]);
        await viewModel.StripMetadataCommand.ExecuteAsync(null);
        Assert.True(viewModel.IsSuccessState, viewModel.WorkflowMessage);
        // Because PdfInfo returns "" both for a missing line and for an empty value, this passes
        // whether the fields were removed or blanked.
        Assert.All(new[] { "Title", "Author", "Subject", "Keywords" }, field => Assert.Equal("", PdfInfo(stripped, field)));
    }

    [AvaloniaFact]
    public async Task Every_optimize_level_writes_a_valid_pdf_through_ghostscript()
    {
        var folder = TestHost.NewFolder();
        var input = TestHost.MakePdf(Path.Combine(folder, "in.pdf"), 3);
        // Each page also draws a picture its resources lack, 2000 times: Ghostscript reports every
        // one on standard error, far more text than a pipe holds.
        using (var document = PdfReader.Open(input, PdfDocumentOpenMode.Modify))
        {
            // The input is rewritten in place with the extra content, so every optimize level sees
            // the same noisy file.
            foreach (var page in document.Pages)
            {
                // The new content stream is appended to the page, leaving the text that MakePdf
                // drew in place.
                page.Contents.AppendContent().CreateStream(System.Text.Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("/Missing Do\n", 2000))));
            }

            document.Save(input);
        }

        // Every level in the enum is tried, and each writes to a file named after the level.
        var levels = Enum.GetValues<OptimizationLevel>();
        var outputs = levels.Select(level => Path.Combine(folder, $"{level}.pdf")).ToArray();
        // The picker answers with the input first, then each output in the same order as the
        // levels.
        var viewModel = TestHost.Create<OptimizeViewModel>(new AnsweringPicker([input, .. outputs]));

        Assert.True(viewModel.IsGhostscriptReady);
        await viewModel.PickInputFileCommand.ExecuteAsync(null);
        foreach (var (level, output) in levels.Zip(outputs))
        {
            viewModel.SelectedLevel = level;
            // A one-minute limit turns a stalled run into a failure instead of a hung test.
            await viewModel.ExecuteOptimizeCommand.ExecuteAsync(null).WaitAsync(TimeSpan.FromMinutes(1));
            Assert.True(viewModel.IsSuccessState, viewModel.WorkflowMessage);
            // Each level must keep all three pages readable by pdfinfo.
            Assert.Equal("3", PdfInfo(output, "Pages"));
        }
    }

    [AvaloniaFact]
    public void Optimize_opens_its_inputs_once_a_refresh_finds_ghostscript()
    {
        // During construction PATH points nowhere, so the view model starts without Ghostscript.
        // The finally block restores PATH before anything else runs, and the refresh below then
        // finds Ghostscript.
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", "/nonexistent");
        OptimizeViewModel viewModel;
        try
        {
            viewModel = TestHost.Create<OptimizeViewModel>();
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }

        var raised = new List<string?>();
        // The raised names prove that CanEditInputs sends a change notification, which a bound
        // view needs to re-enable its inputs.
        viewModel.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        Assert.False(viewModel.CanEditInputs);
        viewModel.RefreshStatusCommand.Execute(null);
        Assert.True(viewModel.CanEditInputs);
        Assert.Contains(nameof(viewModel.CanEditInputs), raised);
    }

    [AvaloniaFact]
    public async Task Extreme_optimize_of_four_pages_is_refused_on_the_free_plan_before_a_save_path_is_asked()
    {
        var folder = TestHost.NewFolder();
        var input = TestHost.MakePdf(Path.Combine(folder, "in.pdf"), 4);
        var output = Path.Combine(folder, "out.pdf");
        var viewModel = TestHost.Create<OptimizeViewModel>(new AnsweringPicker(input, output));

        await viewModel.PickInputFileCommand.ExecuteAsync(null);
        // A compression of 90 percent maps to the Extreme level, as the assert below confirms.
        // Four pages is one over the free plan's limit for that level.
        viewModel.CompressionPercent = 90;
        await viewModel.ExecuteOptimizeCommand.ExecuteAsync(null);

        Assert.Equal(OptimizationLevel.Extreme, viewModel.SelectedLevel);
        Assert.True(viewModel.IsErrorState);
        Assert.Equal("Trial limit reached", viewModel.WorkflowTitle);
        Assert.Contains("most aggressive optimization on up to 3 pages", viewModel.WorkflowMessage);
        // The refusal comes before the save dialog, so the output answer is never used and no file
        // is written.
        Assert.False(File.Exists(output));
    }

    [AvaloniaFact]
    public async Task Optimize_open_folder_and_open_file_do_nothing_when_no_program_can_open_them()
    {
        var folder = TestHost.NewFolder();
        var input = TestHost.MakePdf(Path.Combine(folder, "in.pdf"), 1);
        var viewModel = TestHost.Create<OptimizeViewModel>(new AnsweringPicker(input, Path.Combine(folder, "out.pdf")));
        await viewModel.PickInputFileCommand.ExecuteAsync(null);
        await viewModel.ExecuteOptimizeCommand.ExecuteAsync(null);
        Assert.True(viewModel.IsSuccessState, viewModel.WorkflowMessage);
        // The view is shown in a headless window, so its buttons exist in the visual tree and can
        // be clicked.
        var view = new OptimizeView();
        var window = new Window { Content = view, DataContext = viewModel };
        window.Show();
        var path = Environment.GetEnvironmentVariable("PATH");
        // A PATH without xdg-open leaves the shell nothing to open the folder or the file with.
        Environment.SetEnvironmentVariable("PATH", folder);
        try
        {
            // Buttons are found by their English labels. The test passes if neither click throws
            // while no opener can be found.
            foreach (var button in view.GetVisualDescendants().OfType<Button>().Where(button => button.Content is "Open Folder" or "Open File"))
            {
                button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            // The window is closed and PATH is restored even when a click throws, so later tests
            // see the usual environment.
            window.Close();
        }
    }

    [AvaloniaFact]
    public void Chosen_options_survive_a_switch_to_Indonesian_and_back()
    {
        // The language service is shared through TestHost.Services, which is why English is
        // restored in the finally block for the tests that follow.
        var language = TestHost.Services.GetRequiredService<ILanguageService>();
        var numbers = TestHost.Create<PageNumberViewModel>();
        var security = TestHost.Create<SecurityViewModel>();
        var convert = TestHost.Create<ConvertViewModel>();
        numbers.SelectedPosition = numbers.Positions[0];
        numbers.SelectedAlignment = numbers.Alignments[0];
        security.SelectedMode = security.Modes[1];
        convert.SelectedMode = convert.Modes[1];
        try
        {
            language.SetLanguage(AppLanguage.Indonesian);
            // The selections are compared as their displayed text, so each one must switch to its
            // Indonesian label instead of being cleared.
            Assert.Equal(["Atas", "Kiri", "Buka Kunci", "PDF ke Gambar"], [numbers.SelectedPosition, numbers.SelectedAlignment, security.SelectedMode, convert.SelectedMode]);
        }
        finally
        {
            language.SetLanguage(AppLanguage.English);
        }

        Assert.Equal(["Top", "Left", "Unlock", "PDF to Images"], [numbers.SelectedPosition, numbers.SelectedAlignment, security.SelectedMode, convert.SelectedMode]);
    }
}
