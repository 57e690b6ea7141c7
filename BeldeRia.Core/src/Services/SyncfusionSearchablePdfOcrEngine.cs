/*
 * Runs Syncfusion's OCR processor with English recognition over the request's PDF and saves the
 * document, now carrying a text layer over its page images, to outputPath.
 */
using System.IO;
using System.Runtime.Versioning;
using Syncfusion.OCRProcessor;
using Syncfusion.Pdf.Parsing;

namespace BeldeRia.Core.Services;

[SupportedOSPlatform("windows")]
public sealed class SyncfusionSearchablePdfOcrEngine : ISearchablePdfOcrEngine
{
    public Task CreateSearchablePdfAsync(SearchablePdfOcrRequest request, string outputPath, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var inputStream = new FileStream(request.InputPdfPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var document = new PdfLoadedDocument(inputStream);
        using var ocrProcessor = new OCRProcessor();
        ocrProcessor.Settings.Language = "eng";
        ocrProcessor.PerformOCR(document);

        using var outputStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write, FileShare.None);
        document.Save(outputStream);
        document.Close(true);
        return Task.CompletedTask;
    }
}
