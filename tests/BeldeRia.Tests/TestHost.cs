// Starts the program's own App headless once for the whole test run, keeps app data in a temp
// folder, and gives tests the container App built. Pickers and dialogs are the only parts a test
// answers itself: they are handed to a view model next to what the container resolves.
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using BeldeRia.Avalonia;
using BeldeRia.Core.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

[assembly: AvaloniaTestApplication(typeof(BeldeRia.Tests.TestHost))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BeldeRia.Tests;

public static class TestHost
{
    /// <summary>The repository's root, found from the test's output folder.</summary>
    public static string RepoRoot { get; } = FindRepoRoot();

    /// <summary>The port the licence-server stand-in listens on while a test runs it.</summary>
    public static int ActivationPort { get; } = FreePort();

    [ModuleInitializer]
    internal static void UseTempAppData()
    {
        var dataHome = Path.Combine(Path.GetTempPath(), "belderia-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(dataHome);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        Environment.SetEnvironmentVariable("BELDERIA_ACTIVATION_URL", $"http://127.0.0.1:{ActivationPort}/api/v1/");
        // The Ghostscript stand-in, found on PATH as the program finds Ghostscript.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(RepoRoot, "stubs", "ghostscript") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    private static string FindRepoRoot()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory.FullName, "BeldeRia.slnx")))
        {
            directory = directory.Parent!;
        }

        return directory.FullName;
    }

    private static int FreePort()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>().UseSkia().UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    public static IServiceProvider Services => ((App)Application.Current!).Services!;

    /// <summary>A view model as the container builds it, with the given pickers or dialogs in place of the real ones.</summary>
    public static T Create<T>(params object[] answers) => ActivatorUtilities.CreateInstance<T>(Services, answers);

    public static string NewFolder()
    {
        var path = Path.Combine(Path.GetTempPath(), "belderia-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>Writes a PDF with one page per size (in points), each showing "Page n".</summary>
    public static string MakePdf(string path, params (double Width, double Height)[] pageSizes)
    {
        using var document = new PdfDocument();
        var font = Font(24);
        for (var i = 0; i < pageSizes.Length; i++)
        {
            var page = document.AddPage();
            page.Width = XUnit.FromPoint(pageSizes[i].Width);
            page.Height = XUnit.FromPoint(pageSizes[i].Height);
            using var graphics = XGraphics.FromPdfPage(page);
            graphics.DrawString($"Page {i + 1}", font, XBrushes.Black, new XPoint(40, 80));
        }

        document.Save(path);
        return path;
    }

    /// <summary>A font for drawing test PDFs, made once the stand-in's font resolver that PDFsharp needs on Linux is installed.</summary>
    public static XFont Font(double size)
    {
        _ = new Syncfusion.Pdf.Graphics.PdfStandardFont(Syncfusion.Pdf.Graphics.PdfFontFamily.Helvetica, (float)size);
        return new XFont("Helvetica", size);
    }

    public static string MakePdf(string path, int pageCount)
        => MakePdf(path, Enumerable.Repeat((595.0, 842.0), pageCount).ToArray());

    /// <summary>What a button bound to the command shows: CanExecute as read at each CanExecuteChanged.</summary>
    public static List<bool> ButtonStates(System.Windows.Input.ICommand command)
    {
        var shown = new List<bool>();
        command.CanExecuteChanged += (_, _) => shown.Add(command.CanExecute(null));
        return shown;
    }
}

/// <summary>Answers each pick with the next queued answer (null or empty when none is left).</summary>
public sealed class AnsweringPicker : IFilePickerService
{
    private readonly Queue<object?> _answers;

    public AnsweringPicker(params object?[] answers) => _answers = new Queue<object?>(answers);

    private IReadOnlyList<string> Many() => _answers.Count > 0 && _answers.Dequeue() is IReadOnlyList<string> list ? list : [];
    private string? One() => _answers.Count > 0 ? _answers.Dequeue() as string : null;

    public Task<IReadOnlyList<string>> PickPdfFilesAsync() => Task.FromResult(Many());
    public Task<IReadOnlyList<string>> PickImageFilesAsync() => Task.FromResult(Many());
    public Task<IReadOnlyList<string>> PickOcrSourceFilesAsync() => Task.FromResult(Many());
    public Task<string?> PickPdfFileAsync() => Task.FromResult(One());
    public Task<string?> PickFolderAsync(string? suggestedStartLocation = null) => Task.FromResult(One());
    public Task<string?> PickSavePdfFileAsync(string suggestedFileName, string? suggestedStartLocation = null, string title = "Save PDF") => Task.FromResult(One());
    public Task<string?> PickSaveDocxFileAsync(string suggestedFileName, string? suggestedStartLocation = null, string title = "Save Word Document") => Task.FromResult(One());
}

/// <summary>Answers every existing-file question with the same choice and records what was shown.</summary>
public sealed class AnsweringDialog(ExistingFileResolution answer = ExistingFileResolution.Overwrite) : IDialogService
{
    public List<string> Shown { get; } = [];

    public Task ShowInfoAsync(string title, string message) { Shown.Add(message); return Task.CompletedTask; }
    public Task ShowErrorAsync(string title, string message) { Shown.Add(message); return Task.CompletedTask; }
    public Task ShowSuccessAsync(string title, string message, string? outputPath = null) { Shown.Add(message); return Task.CompletedTask; }
    public Task ShowMergeCompletedAsync(string outputPath) { Shown.Add(outputPath); return Task.CompletedTask; }
    public Task<ExistingFileResolution> ConfirmExistingFileAsync(string filePath) => Task.FromResult(answer);
    public Task<ExistingFileResolution> ConfirmExistingFilesAsync(string outputFolder, int conflictCount, string samplePath) => Task.FromResult(answer);
}
