/*
 * The child-process side of ProcessWorkerService. Reads --mode, --output, --input or
 * --input-manifest and --overwrite, builds the services it needs by hand (no UI, no container) and
 * runs one job. Returns 0 on success; on failure it writes the message to standard error and
 * returns 1 for bad arguments, 2 for a missing input and 3 for a failed job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BeldeRia.Core.Services;

public static class WorkerEntryPoint
{
    private static string TL(string text) => LanguageService.Current?.TranslateLiteral(text) ?? text;

    public static int Run(string[] args)
    {
        SyncfusionBootstrapper.Register();
        AppStoragePaths.EnsureMigrated();
        _ = new LanguageService(new AppPreferencesService());

        var mode = GetValue(args, "--mode")?.ToLowerInvariant();
        var output = GetValue(args, "--output");
        var input = GetValue(args, "--input");
        var manifest = GetValue(args, "--input-manifest");
        var overwrite = args.Any(arg => arg.Equals("--overwrite", StringComparison.OrdinalIgnoreCase));

        if (string.IsNullOrWhiteSpace(mode) || string.IsNullOrWhiteSpace(output) || (string.IsNullOrWhiteSpace(input) && string.IsNullOrWhiteSpace(manifest)))
        {
            return Fail(1, TL("Worker: missing required arguments (--mode, --output, and either --input or --input-manifest)"));
        }

        // Paths as a shell user gives them: relative to the working directory.
        output = Path.GetFullPath(output!);

        List<string> inputs;
        if (!string.IsNullOrWhiteSpace(input))
        {
            if (!File.Exists(input))
            {
                return Fail(2, TL("Worker: input file not found:") + " " + input);
            }

            inputs = [Path.GetFullPath(input)];
        }
        else
        {
            if (!File.Exists(manifest))
            {
                return Fail(2, TL("Worker: input manifest not found:") + " " + manifest);
            }

            inputs = File.ReadAllLines(manifest!).Where(line => !string.IsNullOrWhiteSpace(line)).Select(Path.GetFullPath).ToList();
        }

        try
        {
            if (mode is "extractimages" or "pdftoimages")
            {
                Directory.CreateDirectory(output);
            }

            var pdfService = new PdfService();
            switch (mode)
            {
                case "extractimages":
                    pdfService.ExtractImages(inputs[0], output, overwrite);
                    break;
                case "pdftoimages":
                    pdfService.PdfToImages(inputs[0], output, overwrite);
                    break;
                case "converttoword":
                    pdfService.ConvertToWord(inputs[0], output);
                    break;
                case "imageocr":
                    var pipeline = new SmartOcrPipelineService(
                        new GhostscriptService(),
                        new CompositeSearchablePdfOcrEngine(new RapidOcrSearchablePdfOcrEngine(), new SyncfusionSearchablePdfOcrEngine()),
                        pdfService);
                    var progress = new SynchronousProgress(update =>
                        Console.Out.WriteLine(ProcessWorkerService.ProgressPrefix + TL(update.Title) + "\t" + TL(update.Message).Replace('\n', ' ')));
                    pipeline.ProcessBatchAsync(inputs, output, progress).GetAwaiter().GetResult();
                    break;
                default:
                    return Fail(1, TL("Worker: unknown mode") + " " + mode);
            }

            return 0;
        }
        catch (Exception ex)
        {
            // The innermost message: PdfService wraps its errors in prefixes the screens add again.
            return Fail(3, ex.GetBaseException().Message);
        }
    }

    private static string? GetValue(string[] args, string name)
    {
        var index = Array.FindIndex(args, arg => arg.Equals(name, StringComparison.OrdinalIgnoreCase));
        return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
    }

    private static int Fail(int exitCode, string message)
    {
        Console.Error.WriteLine(message);
        return exitCode;
    }

    /// <summary>Reports on the calling thread, so progress lines keep their order.</summary>
    private sealed class SynchronousProgress(Action<SmartOcrProgressUpdate> report) : IProgress<SmartOcrProgressUpdate>
    {
        public void Report(SmartOcrProgressUpdate value) => report(value);
    }
}
