/*
 * Makes a searchable PDF by trying the Syncfusion engine first. If that throws any exception
 * other than one raised by cancellation, it falls back to RapidOCR, but only when that engine
 * reports it can handle the request. Each engine choice and each failure is written to the OCR
 * log.
 */
using System.Runtime.Versioning;

namespace BeldeRia.Core.Services;

[SupportedOSPlatform("windows")]
public sealed class CompositeSearchablePdfOcrEngine : ISearchablePdfOcrEngine
{
    private readonly RapidOcrSearchablePdfOcrEngine _rapidOcrEngine;
    private readonly SyncfusionSearchablePdfOcrEngine _syncfusionEngine;

    private static string TL(string text) => LanguageService.Current?.TranslateLiteral(text) ?? text;

    public CompositeSearchablePdfOcrEngine(
        RapidOcrSearchablePdfOcrEngine rapidOcrEngine,
        SyncfusionSearchablePdfOcrEngine syncfusionEngine)
    {
        _rapidOcrEngine = rapidOcrEngine;
        _syncfusionEngine = syncfusionEngine;
    }

    public async Task CreateSearchablePdfAsync(
        SearchablePdfOcrRequest request,
        string outputPath,
        CancellationToken cancellationToken = default)
    {
        try
        {
            SmartOcrLog.Write("OcrEngine=Syncfusion");
            await _syncfusionEngine.CreateSearchablePdfAsync(request, outputPath, cancellationToken);
            return;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            SmartOcrLog.Write("Syncfusion OCR failed, evaluating RapidOCR fallback: " + ex.Message);
        }

        // When the fallback is unavailable, the Syncfusion exception is not rethrown. Only
        // RapidOCR's reason reaches the caller, inside the new exception.
        if (!_rapidOcrEngine.IsAvailableFor(request, out var rapidOcrReason))
        {
            throw new InvalidOperationException(TL("Syncfusion OCR failed and RapidOCR is unavailable:") + " " + rapidOcrReason);
        }

        SmartOcrLog.Write("OcrEngine=RapidOCR");
        await _rapidOcrEngine.CreateSearchablePdfAsync(request, outputPath, cancellationToken);
    }
}
