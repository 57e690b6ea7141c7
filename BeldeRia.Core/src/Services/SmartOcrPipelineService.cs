/*
 * Turns a PDF or a single image into a searchable PDF and keeps the smallest valid result.
 * ProcessCoreAsync drives one file. AnalyzeDocument feeds BuildDocumentAnalysis, whose strategy
 * steers PreprocessImage, ApplySyncfusionOptimization and whether Ghostscript runs, and
 * ChooseBestOutput then picks among the candidate files. ProcessBatchAsync runs that core for each
 * file into a segment PDF, merges the segments, and repeats optimisation and selection on the
 * merged file. Every run works inside its own GUID-named temp directory, which a finally block
 * deletes, so only the copy made to outputPath outlives the call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using OpenCvSharp;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.PdfToImageConverter;

namespace BeldeRia.Core.Services;

/// <summary>
/// Marked Windows-only because CreateNormalizedPngStream decodes images with System.Drawing. Each
/// public call creates and removes its own temp directories, so the instance keeps no per-run state
/// between calls.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class SmartOcrPipelineService
{
    /// <summary>
    /// Checks for a Ghostscript executable and reports its path. It is consulted only when the
    /// strategy is AggressiveCompression.
    /// </summary>
    private readonly IGhostscriptService _ghostscriptService;
    /// <summary>
    /// Produces the searchable text layer. RunOcrByPageAsync calls it once per page with a one-page
    /// PDF request.
    /// </summary>
    private readonly ISearchablePdfOcrEngine _ocrEngine;
    /// <summary>
    /// Used only to stamp free-tier branding onto the chosen result.
    /// </summary>
    private readonly PdfService _pdfService;

    private static string TL(string text)
    {
        // When no language service is set, or it returns null, the English literal is returned
        // unchanged.
        return LanguageService.Current?.TranslateLiteral(text) ?? text;
    }

    public SmartOcrPipelineService(
        IGhostscriptService ghostscriptService,
        ISearchablePdfOcrEngine ocrEngine,
        PdfService pdfService)
    {
        // Stores the three collaborators as given; nothing is called on them here.
        _ghostscriptService = ghostscriptService;
        _ocrEngine = ocrEngine;
        _pdfService = pdfService;

        // Loads libgdiplus, with its libpng and libjpeg, before OpenCV: on Linux OpenCV's runtime
        // exports its own libpng and libjpeg symbols, and a libgdiplus loaded after it crashes the
        // process when it decodes an image.
        using (new Bitmap(1, 1)) { }
    }

    public Task ProcessAsync(string inputPath, string outputPath, IProgress<SmartOcrProgressUpdate>? progress = null, CancellationToken cancellationToken = default)
    {
        // The page count is read up front only to size the progress context. The one-of-one file
        // context means messages carry no file prefix.
        var progressContext = CreateProgressContext(inputPath, 1, 1, GetTotalPages(inputPath));
        return ProcessCoreAsync(inputPath, outputPath, progress, cancellationToken, progressContext);
    }

    public async Task ProcessBatchAsync(
        IReadOnlyList<string> inputPaths,
        string outputPath,
        IProgress<SmartOcrProgressUpdate>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // An empty list is rejected before the freemium check, and both checks run before any temp
        // directory is made.
        if (inputPaths.Count == 0)
        {
            throw new InvalidOperationException(TL("No OCR input files were provided."));
        }

        var batchDecision = FreemiumPolicyService.Current.EvaluateBatch(FreemiumFeature.ImageOcr, inputPaths.Count);
        if (!batchDecision.IsAllowed)
        {
            throw new InvalidOperationException(batchDecision.UserMessage);
        }

        // Holds the per-file segment PDFs and the merged and optimised files. It is deleted in the
        // finally block whether the batch succeeds, fails or is cancelled.
        var batchDirectory = AppStoragePaths.GetTempDirectory("SmartOcr", Guid.NewGuid().ToString("N"));
        try
        {
            // A single input skips segment merging. ProcessCoreAsync writes it straight to
            // outputPath and does its own optimisation, selection and branding.
            if (inputPaths.Count == 1)
            {
                var singleContext = CreateProgressContext(inputPaths[0], 1, 1, GetTotalPages(inputPaths[0]));
                await ProcessCoreAsync(inputPaths[0], outputPath, progress, cancellationToken, singleContext);
                return;
            }

            var processedSegments = new List<string>(inputPaths.Count);
            for (var index = 0; index < inputPaths.Count; index++)
            {
                // Cancellation is checked between files, and ProcessCoreAsync also checks it
                // before each OCR page.
                cancellationToken.ThrowIfCancellationRequested();

                var inputPath = inputPaths[index];
                // Segments are numbered from 1 and added in input order, and MergePdfSegments
                // keeps that order.
                var segmentOutputPath = Path.Combine(batchDirectory, $"segment-{index + 1}.pdf");
                var context = CreateProgressContext(inputPath, index + 1, inputPaths.Count, GetTotalPages(inputPath));

                ReportProgress(progress, "Analyzing document", FormatFileOnlyMessage(context, "Preparing file for OCR."));
                await ProcessCoreAsync(inputPath, segmentOutputPath, progress, cancellationToken, context);
                processedSegments.Add(segmentOutputPath);
            }

            var mergedSegmentPath = Path.Combine(batchDirectory, "merged-searchable.pdf");
            ReportProgress(progress, "Saving result", "Merging processed files.");
            // MergePdfSegments skips any segment path that no longer exists and appends pages in
            // list order.
            MergePdfSegments(processedSegments, mergedSegmentPath);

            ReportProgress(progress, "Optimizing PDF", "Optimizing the combined searchable PDF.");
            var optimizedSegmentPath = Path.Combine(batchDirectory, "merged-optimized.pdf");
            // The merged file always uses the Balanced image quality of 82, whatever strategy each
            // file chose on its own.
            ApplySyncfusionOptimization(mergedSegmentPath, optimizedSegmentPath, OcrStrategy.Balanced);

            ReportProgress(progress, "Saving result", "Choosing the best combined PDF result.");
            // The merged path is passed as both input and OCR candidate, and Distinct in
            // ChooseBestOutput collapses the duplicate. originalPdfIsSearchable true keeps both
            // files eligible without a text check, so the smaller of merged and optimised wins. No
            // Ghostscript candidate is offered here.
            var selectedOutput = ChooseBestOutput(mergedSegmentPath, mergedSegmentPath, optimizedSegmentPath, null, originalPdfIsSearchable: true);
            // Each segment already passed through the branding step inside ProcessCoreAsync. This
            // call applies it to the merged result for non-premium users.
            selectedOutput = ApplyFreeTrialBrandingIfNeeded(selectedOutput, batchDirectory, progress, "Saving result", "Applying Free trial branding to the combined OCR result.");

            // Ensures the destination folder exists before the copy, which overwrites any existing
            // file.
            Directory.CreateDirectory(Path.GetDirectoryName(outputPath)!);
            File.Copy(selectedOutput, outputPath, overwrite: true);
        }
        finally
        {
            TryDeleteDirectory(batchDirectory);
        }
    }

    /// <summary>
    /// Runs one file end to end in its own run directory. It analyses the file, then either runs
    /// OCR or reuses existing text, optimises, optionally tries Ghostscript, picks the smallest
    /// valid searchable candidate, brands if needed and copies to outputPath.
    /// </summary>
    private async Task ProcessCoreAsync(
        string inputPath,
        string outputPath,
        IProgress<SmartOcrProgressUpdate>? progress,
        CancellationToken cancellationToken,
        ProgressContext progressContext)
    {
        // A missing or blank path fails before any temp directory is created, so nothing needs
        // cleanup.
        if (string.IsNullOrWhiteSpace(inputPath) || !File.Exists(inputPath))
        {
            throw new FileNotFoundException(TL("Input file not found."), inputPath);
        }

        ReportProgress(progress, "Analyzing document", FormatStageMessage(progressContext, "Inspecting the selected file."));
        var runDirectory = AppStoragePaths.GetTempDirectory("SmartOcr", Guid.NewGuid().ToString("N"));

        try
        {
            // AnalyzeDocument renders and measures every page even when existing text is found. In
            // that case BuildDocumentAnalysis still forces PreserveQuality.
            var analysis = AnalyzeDocument(inputPath, runDirectory, progress, progressContext);
            LogDecision($"Input={inputPath}");
            LogDecision($"SearchableTextDetected={analysis.HasSearchableText}");
            LogDecision($"SelectedStrategy={analysis.SelectedStrategy}");

            string ocrCandidatePath;
            // Selectable text on any of the first three pages skips OCR entirely. A copy of the
            // input is optimised instead.
            if (analysis.HasSearchableText)
            {
                LogDecision("Skipping OCR because selectable text already exists.");
                ReportProgress(progress, "Optimizing PDF", FormatFileOnlyMessage(progressContext, "Searchable text already exists. Reusing the current document."));
                ocrCandidatePath = PrepareLightOptimizationSource(inputPath, runDirectory);
            }
            else
            {
                // PrepareOcrSource writes the cleaned page images, and RunOcrByPageAsync turns
                // them into the merged OCR PDF.
                var ocrRequest = PrepareOcrSource(inputPath, analysis, runDirectory, progress, progressContext);
                ocrCandidatePath = await RunOcrByPageAsync(ocrRequest, runDirectory, progress, progressContext, cancellationToken);
            }

            ReportProgress(progress, "Optimizing PDF", FormatFileOnlyMessage(progressContext, "Applying compression and resource cleanup."));
            var optimizedCandidatePath = Path.Combine(runDirectory, "syncfusion-optimized.pdf");
            // This output is always produced; ApplyCompressionOptionsIfAvailable picks its image
            // quality from the strategy.
            ApplySyncfusionOptimization(ocrCandidatePath, optimizedCandidatePath, analysis.SelectedStrategy);

            string? ghostscriptCandidatePath = null;
            // Ghostscript is tried only when all four conditions hold, in order: aggressive
            // strategy, an installed executable, a non-blank path and IsGhostscriptWorthTrying.
            // Short-circuiting means gsPath is read only after the install check succeeds.
            if (analysis.SelectedStrategy == OcrStrategy.AggressiveCompression
                && _ghostscriptService.IsGhostscriptInstalled(out var gsPath)
                && !string.IsNullOrWhiteSpace(gsPath)
                && IsGhostscriptWorthTrying(ocrCandidatePath, optimizedCandidatePath))
            {
                try
                {
                    LogDecision($"GhostscriptFound={gsPath}");
                    ghostscriptCandidatePath = Path.Combine(runDirectory, "ghostscript-optimized.pdf");
                    // Ghostscript reads the Syncfusion output rather than the OCR output, so its
                    // result competes against a file that is already compressed.
                    await RunGhostscriptOptimizationAsync(gsPath!, optimizedCandidatePath, ghostscriptCandidatePath, cancellationToken);

                    // The Ghostscript file is rejected unless it opens with at least one page and
                    // is strictly smaller; an equal size keeps the Syncfusion result.
                    if (!IsValidPdf(ghostscriptCandidatePath) ||
                        new FileInfo(ghostscriptCandidatePath).Length >= new FileInfo(optimizedCandidatePath).Length)
                    {
                        LogDecision("Ghostscript output was invalid or larger than Syncfusion output. Keeping Syncfusion result.");
                        ghostscriptCandidatePath = null;
                    }
                    else
                    {
                        LogDecision("Ghostscript output accepted.");
                    }
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    // Any failure other than cancellation, including a non-zero exit, only drops
                    // this candidate; the run continues with the Syncfusion result.
                    LogDecision("Ghostscript skipped after failure: " + ex.Message);
                    ghostscriptCandidatePath = null;
                }
            }
            else
            {
                LogDecision("Ghostscript not used.");
            }

            ReportProgress(progress, "Saving result", FormatFileOnlyMessage(progressContext, "Choosing the smallest valid searchable PDF."));
            // For a searchable PDF input, the original file is also a candidate, so the output can
            // be the untouched input when that is the smallest.
            var selectedOutput = ChooseBestOutput(inputPath, ocrCandidatePath, optimizedCandidatePath, ghostscriptCandidatePath, analysis.HasSearchableText);
            // Branding writes a new file in the run directory, so for non-premium users the copy
            // below takes the branded version.
            selectedOutput = ApplyFreeTrialBrandingIfNeeded(selectedOutput, runDirectory, progress, "Saving result", "Applying Free trial branding to the OCR result.");

            Directory.CreateDirectory(Path.GetDirectoryName(outputPath)!);
            File.Copy(selectedOutput, outputPath, overwrite: true);

            // inputSize falls back to 0 if the input vanished, and the reduction then reports 0
            // instead of dividing by zero.
            var inputSize = File.Exists(inputPath) ? new FileInfo(inputPath).Length : 0L;
            var outputSize = new FileInfo(outputPath).Length;
            // This is the percentage saved, rounded to two places. An input of 1,000,000 bytes and
            // an output of 400,000 give (1 - 0.4) * 100 = 60. A larger output gives a negative
            // value.
            var reduction = inputSize > 0 ? Math.Round((1d - ((double)outputSize / inputSize)) * 100d, 2) : 0d;
            LogDecision($"OriginalSize={inputSize}");
            LogDecision($"FinalSize={outputSize}");
            LogDecision($"ReductionPercent={reduction}");
        }
        finally
        {
            // Removes every intermediate page image and PDF. TryDeleteDirectory swallows its own
            // errors, so cleanup cannot replace an exception already in flight.
            TryDeleteDirectory(runDirectory);
        }
    }

    /// <summary>
    /// For a PDF, this reads selectable text and renders each page for raster measurement. Any
    /// other path is treated as one image page, numbered 1, that carries no text.
    /// </summary>
    private DocumentAnalysis AnalyzeDocument(
        string inputPath,
        string runDirectory,
        IProgress<SmartOcrProgressUpdate>? progress,
        ProgressContext progressContext)
    {
        if (IsPdfPath(inputPath))
        {
            using var sourceStream = new FileStream(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var loadedDocument = new PdfLoadedDocument(sourceStream);
            loadedDocument.EnableMemoryOptimization = true;

            var containsSearchableText = PdfContainsSearchableText(loadedDocument);
            // The page count comes from the loaded document, while RenderAndAnalyzePdfPages opens
            // the file again with its own stream for the image converter.
            var pageAnalyses = RenderAndAnalyzePdfPages(inputPath, loadedDocument.Pages.Count, runDirectory, progress, progressContext);
            return BuildDocumentAnalysis(containsSearchableText, pageAnalyses);
        }

        ReportProgress(progress, "Analyzing document", FormatStageMessage(progressContext, "Inspecting the selected file."));
        var rasterPageAnalysis = AnalyzeRasterPage(inputPath, 1);
        return BuildDocumentAnalysis(false, new[] { rasterPageAnalysis });
    }

    /// <summary>
    /// Returns inputPath unchanged for premium users. Otherwise it writes a branded copy named
    /// free-branded-output.pdf in workingDirectory and returns that path, reporting progress only
    /// in that case.
    /// </summary>
    private string ApplyFreeTrialBrandingIfNeeded(
        string inputPath,
        string workingDirectory,
        IProgress<SmartOcrProgressUpdate>? progress,
        string title,
        string message)
    {
        if (LicenseService.Current.IsPremium)
        {
            return inputPath;
        }

        ReportProgress(progress, title, message);
        var brandedPath = Path.Combine(workingDirectory, "free-branded-output.pdf");
        _pdfService.ApplyFreeTrialBrandingToPdf(inputPath, brandedPath, true);
        return brandedPath;
    }

    /// <summary>
    /// Picks one strategy for the whole document by majority vote over the page flags.
    /// </summary>
    private DocumentAnalysis BuildDocumentAnalysis(bool hasSearchableText, IReadOnlyList<PageAnalysis> pages)
    {
        // Existing text forces PreserveQuality regardless of page content.
        if (hasSearchableText)
        {
            return new DocumentAnalysis(hasSearchableText, OcrStrategy.PreserveQuality, pages);
        }

        // With no measured pages the result falls back to Balanced.
        if (pages.Count == 0)
        {
            return new DocumentAnalysis(false, OcrStrategy.Balanced, pages);
        }

        var blackWhiteCount = pages.Count(page => page.IsMostlyBlackWhite && page.IsMostlyText);
        var colorCount = pages.Count(page => page.HasManyColors || page.IsPhotoHeavy);
        var mixedTextCount = pages.Count(page => !page.HasManyColors && !page.IsMostlyBlackWhite);

        var strategy = OcrStrategy.Balanced;
        // The vote threshold is integer half with a floor of 1. Five pages give 5 / 2 = 2, so two
        // colour or photo pages are enough for PreserveQuality, and one page gives Math.Max(1, 0)
        // = 1. Colour is tested first, so it wins a tie with black-and-white.
        if (colorCount >= Math.Max(1, pages.Count / 2))
        {
            strategy = OcrStrategy.PreserveQuality;
        }
        else if (blackWhiteCount >= Math.Max(1, pages.Count / 2))
        {
            // AggressiveCompression is the only strategy that can lead to binarisation in
            // PreprocessImage and to a Ghostscript pass.
            strategy = OcrStrategy.AggressiveCompression;
        }
        else if (mixedTextCount > 0)
        {
            // This branch and the default both give Balanced, so any document that fails both
            // votes ends up Balanced.
            strategy = OcrStrategy.Balanced;
        }

        return new DocumentAnalysis(false, strategy, pages);
    }

    /// <summary>
    /// Renders each page to analysis-page-N.png in the run directory and measures it.
    /// ExtractPdfPages later renders the pages again for OCR, so an OCR run rasterises each page
    /// twice.
    /// </summary>
    private List<PageAnalysis> RenderAndAnalyzePdfPages(
        string inputPath,
        int pageCount,
        string runDirectory,
        IProgress<SmartOcrProgressUpdate>? progress,
        ProgressContext progressContext)
    {
        using var sourceStream = new FileStream(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var converter = new PdfToImageConverter();
        converter.Load(sourceStream);

        var pageAnalyses = new List<PageAnalysis>(pageCount);
        for (var pageIndex = 0; pageIndex < pageCount; pageIndex++)
        {
            ReportProgress(progress, "Analyzing document", FormatStageMessage(progressContext, "Inspecting document pages."));
            var analysisImagePath = Path.Combine(runDirectory, $"analysis-page-{pageIndex + 1}.png");

            // Pages are rendered by zero-based index, while PageAnalysis numbers start at 1.
            using var renderedStream = converter.Convert(pageIndex, false, false);
            SaveRenderedPageImage(renderedStream, analysisImagePath);

            pageAnalyses.Add(AnalyzeRasterPage(analysisImagePath, pageIndex + 1));
        }

        return pageAnalyses;
    }

    /// <summary>
    /// Classifies one page from a colour image using four measurements taken on a copy scaled to at
    /// most 1400 pixels on the long side. An unreadable image gives all flags false.
    /// </summary>
    private PageAnalysis AnalyzeRasterPage(string imagePath, int pageNumber)
    {
        using var image = Cv2.ImRead(imagePath, ImreadModes.Color);
        if (image.Empty())
        {
            return new PageAnalysis(pageNumber, false, false, false, false);
        }

        using var analysisImage = ResizeForAnalysis(image);
        using var gray = new Mat();
        Cv2.CvtColor(analysisImage, gray, ColorConversionCodes.BGR2GRAY);

        // Only the grey standard deviation is kept; low-contrast pages fall below the text
        // threshold of 22.
        Cv2.MeanStdDev(gray, out _, out var graySigma);

        using var hsv = new Mat();
        Cv2.CvtColor(analysisImage, hsv, ColorConversionCodes.BGR2HSV);
        // Split returns a new Mat per channel, and the loop disposes them by hand because they are
        // not under using. Channel 1 is saturation.
        Cv2.Split(hsv, out var hsvChannels);
        var saturationMean = Cv2.Mean(hsvChannels[1]).Val0;
        foreach (var channel in hsvChannels)
        {
            channel.Dispose();
        }

        using var edges = new Mat();
        Cv2.Canny(gray, edges, 60, 180);
        // This is the share of edge pixels. A 1400 by 1000 image with 70,000 Canny edge pixels
        // gives 0.05, above the 0.045 text threshold and below the 0.085 photo cut-off.
        var edgeDensity = Cv2.CountNonZero(edges) / (double)(edges.Rows * edges.Cols);

        // Measured on the grey image itself: a thresholded copy holds only 0 and 255.
        var nearBinaryRatio = ComputeNearBinaryRatio(gray);

        // A mean saturation from 18 up to below 28 sets neither the black-and-white flag nor the
        // colour flag, and BuildDocumentAnalysis counts such a page as mixed text. Photo-heavy
        // needs the colour flag plus an edge density under 0.085.
        var isMostlyBlackWhite = nearBinaryRatio >= 0.84 && saturationMean < 18;
        var hasManyColors = saturationMean >= 28;
        var isMostlyText = edgeDensity >= 0.045 && graySigma.Val0 >= 22;
        var isPhotoHeavy = hasManyColors && edgeDensity < 0.085;

        return new PageAnalysis(pageNumber, isMostlyText, isMostlyBlackWhite, hasManyColors, isPhotoHeavy);
    }

    /// <summary>
    /// Downscales with area interpolation so the long side becomes 1400, keeping the aspect ratio
    /// and at least one pixel per side. For example, 2800 by 2000 gives scale 0.5 and 1400 by 1000.
    /// Smaller images are cloned, so the caller can always dispose the result on its own.
    /// </summary>
    private static Mat ResizeForAnalysis(Mat source)
    {
        var maxDimension = Math.Max(source.Width, source.Height);
        if (maxDimension <= 1400)
        {
            return source.Clone();
        }

        var scale = 1400d / maxDimension;
        var newSize = new OpenCvSharp.Size(
            Math.Max(1, (int)(source.Width * scale)),
            Math.Max(1, (int)(source.Height * scale)));

        var resized = new Mat();
        Cv2.Resize(source, resized, newSize, 0, 0, InterpolationFlags.Area);
        return resized;
    }

    /// <summary>
    /// Counts the fraction of pixels within 24 of pure black or white. Each pixel is read as a
    /// single byte, so the method expects a one-channel 8-bit image. An empty image returns 0
    /// instead of dividing by zero.
    /// </summary>
    private static double ComputeNearBinaryRatio(Mat image)
    {
        var nearBinaryCount = 0;
        var total = image.Rows * image.Cols;

        for (var y = 0; y < image.Rows; y++)
        {
            for (var x = 0; x < image.Cols; x++)
            {
                var value = image.At<byte>(y, x);
                if (value <= 24 || value >= 231)
                {
                    nearBinaryCount++;
                }
            }
        }

        return total == 0 ? 0d : nearBinaryCount / (double)total;
    }

    /// <summary>
    /// Rasterises PDF pages, or uses the image path directly, and cleans each page into
    /// processed-page-N.png. It saves those pages as prepared-input.pdf and returns a request
    /// holding that PDF path and the ordered image list.
    /// </summary>
    private SearchablePdfOcrRequest PrepareOcrSource(
        string inputPath,
        DocumentAnalysis analysis,
        string runDirectory,
        IProgress<SmartOcrProgressUpdate>? progress,
        ProgressContext progressContext)
    {
        var sourcePageImagePaths = IsPdfPath(inputPath)
            ? ExtractPdfPages(inputPath, runDirectory, progress, progressContext)
            : new List<string> { inputPath };

        var preparedPageImagePaths = new List<string>(sourcePageImagePaths.Count);
        for (var index = 0; index < sourcePageImagePaths.Count; index++)
        {
            // Analyses are matched to pages by index. A page without a matching analysis is
            // treated as mostly text, with every other flag false.
            var pageAnalysis = index < analysis.Pages.Count
                ? analysis.Pages[index]
                : new PageAnalysis(index + 1, true, false, false, false);

            var processedPagePath = Path.Combine(runDirectory, $"processed-page-{index + 1}.png");
            ReportProgress(progress, "Cleaning pages", FormatStageMessage(progressContext, "Preparing pages for OCR."));
            PreprocessImage(sourcePageImagePaths[index], processedPagePath, pageAnalysis, analysis.SelectedStrategy);
            preparedPageImagePaths.Add(processedPagePath);
        }

        var inputPdfPath = Path.Combine(runDirectory, "prepared-input.pdf");
        // The document is saved and closed before the request is returned, so later steps can
        // reopen prepared-input.pdf.
        using var ocrPdf = CreateImagePdfDocument(preparedPageImagePaths);
        using var ocrDocumentStream = new FileStream(inputPdfPath, FileMode.Create, FileAccess.Write, FileShare.None);
        ocrPdf.Save(ocrDocumentStream);
        ocrPdf.Close(true);

        return new SearchablePdfOcrRequest(inputPdfPath, preparedPageImagePaths);
    }

    /// <summary>
    /// Renders every page to source-page-N.png in page order. The list index equals the zero-based
    /// page index that PrepareOcrSource pairs with the analyses.
    /// </summary>
    private List<string> ExtractPdfPages(
        string inputPath,
        string runDirectory,
        IProgress<SmartOcrProgressUpdate>? progress,
        ProgressContext progressContext)
    {
        using var sourceStream = new FileStream(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var converter = new PdfToImageConverter();
        converter.Load(sourceStream);

        var images = new List<string>(converter.PageCount);
        for (var pageIndex = 0; pageIndex < converter.PageCount; pageIndex++)
        {
            ReportProgress(progress, "Cleaning pages", FormatStageMessage(progressContext, "Extracting document pages."));
            var outputPath = Path.Combine(runDirectory, $"source-page-{pageIndex + 1}.png");
            using var renderedStream = converter.Convert(pageIndex, false, false);
            SaveRenderedPageImage(renderedStream, outputPath);
            images.Add(outputPath);
        }

        return images;
    }

    /// <summary>
    /// Colour or photo pages, and every page under PreserveQuality, keep their colour with a light
    /// bilateral filter. Other pages become denoised grey. Black-and-white text under
    /// AggressiveCompression is then binarised and lightly sharpened; everything else is
    /// contrast-limited histogram-equalised, and sharpened too when it is text.
    /// </summary>
    private void PreprocessImage(string sourcePath, string destinationPath, PageAnalysis pageAnalysis, OcrStrategy strategy)
    {
        using var image = Cv2.ImRead(sourcePath, ImreadModes.Color);
        // An image OpenCV cannot decode is copied unchanged, so the page still reaches OCR.
        if (image.Empty())
        {
            File.Copy(sourcePath, destinationPath, overwrite: true);
            return;
        }

        // Deskew runs only on text pages without the colour or photo flags; every other page is
        // cloned unrotated.
        using var alignedImage = pageAnalysis is { IsMostlyText: true, HasManyColors: false, IsPhotoHeavy: false }
            ? Deskew(image)
            : image.Clone();

        if (pageAnalysis.HasManyColors || pageAnalysis.IsPhotoHeavy || strategy == OcrStrategy.PreserveQuality)
        {
            using var conservativeColor = new Mat();
            Cv2.BilateralFilter(alignedImage, conservativeColor, 5, 30, 30);
            Cv2.ImWrite(destinationPath, conservativeColor);
            return;
        }

        using var gray = new Mat();
        Cv2.CvtColor(alignedImage, gray, ColorConversionCodes.BGR2GRAY);

        using var denoised = new Mat();
        // Text pages get the gentler filter strength of 5 and other pages get 10. The template
        // window of 7 and search window of 21 stay fixed.
        var denoiseStrength = pageAnalysis.IsMostlyText ? 5f : 10f;
        Cv2.FastNlMeansDenoising(gray, denoised, denoiseStrength, 7, 21);

        if (pageAnalysis.IsMostlyBlackWhite && pageAnalysis.IsMostlyText && strategy == OcrStrategy.AggressiveCompression)
        {
            using var binarized = new Mat();
            Cv2.AdaptiveThreshold(denoised, binarized, 255, AdaptiveThresholdTypes.GaussianC, ThresholdTypes.Binary, 31, 15);
            using var crispened = ApplyTextSharpening(binarized, strength: 0.3, sigma: 0.75);
            Cv2.ImWrite(destinationPath, crispened);
            return;
        }

        using var equalized = new Mat();
        // Equalised per tile with a clip limit: a plain EqualizeHist on a mostly white page blackens
        // every pixel just below white, such as the ringing JPEG leaves beside glyphs.
        using var clahe = Cv2.CreateCLAHE(2.0, new OpenCvSharp.Size(8, 8));
        clahe.Apply(denoised, equalized);

        if (pageAnalysis.IsMostlyText)
        {
            // Balanced text pages get the strongest sharpening at 0.65. AggressiveCompression text
            // pages that failed the black-and-white test take the default arm of 0.45.
            var detailStrength = strategy switch
            {
                OcrStrategy.PreserveQuality => 0.35,
                OcrStrategy.Balanced => 0.65,
                _ => 0.45
            };
            using var detailed = ApplyTextSharpening(equalized, strength: detailStrength, sigma: 1.1);
            Cv2.ImWrite(destinationPath, detailed);
            return;
        }

        Cv2.ImWrite(destinationPath, equalized);
    }

    /// <summary>
    /// Applies an unsharp mask: result = (1 + strength) * source - strength * blur. With strength
    /// 0.3, a pixel of 200 over a blurred value of 180 becomes 260 - 54 = 206. A kernel size of 0
    /// lets sigma set the blur size. The caller owns the returned Mat.
    /// </summary>
    private static Mat ApplyTextSharpening(Mat source, double strength, double sigma)
    {
        using var blurred = new Mat();
        Cv2.GaussianBlur(source, blurred, new OpenCvSharp.Size(0, 0), sigma);

        var sharpened = new Mat();
        Cv2.AddWeighted(source, 1 + strength, blurred, -strength, 0, sharpened);
        return sharpened;
    }

    /// <summary>
    /// Estimates skew from the minimum-area rectangle around the bright pixels left after inversion
    /// and Otsu thresholding. It rotates about the image centre with replicated borders, so the
    /// corners are filled from edge pixels. Fewer than 64 points returns an unrotated clone.
    /// </summary>
    private static Mat Deskew(Mat source)
    {
        using var gray = new Mat();
        Cv2.CvtColor(source, gray, ColorConversionCodes.BGR2GRAY);

        using var invertedGray = new Mat();
        Cv2.BitwiseNot(gray, invertedGray);

        using var thresholded = new Mat();
        Cv2.Threshold(invertedGray, thresholded, 0, 255, ThresholdTypes.Otsu | ThresholdTypes.Binary);

        using var nonZero = new Mat();
        Cv2.FindNonZero(thresholded, nonZero);
        if (nonZero.Empty() || nonZero.Rows < 64)
        {
            return source.Clone();
        }

        var rect = Cv2.MinAreaRect(nonZero);
        var angle = rect.Angle;
        // An angle below -45 is brought into range by adding 90; for example, -88 becomes 2, which
        // falls inside the rotation window.
        if (angle < -45)
        {
            angle += 90;
        }

        // Angles under 0.25 degrees or over 4 degrees are left alone, so only slight skew is
        // corrected.
        if (Math.Abs(angle) < 0.25 || Math.Abs(angle) > 4)
        {
            return source.Clone();
        }

        using var matrix = Cv2.GetRotationMatrix2D(new Point2f(source.Width / 2f, source.Height / 2f), angle, 1.0);
        var output = new Mat();
        Cv2.WarpAffine(source, output, matrix, new OpenCvSharp.Size(source.Width, source.Height), InterpolationFlags.Linear, BorderTypes.Replicate);
        return output;
    }

    /// <summary>
    /// Loads the PDF, applies compression settings and saves to a separate path. The input file is
    /// never overwritten, so both files stay available as candidates for ChooseBestOutput.
    /// </summary>
    private void ApplySyncfusionOptimization(string inputPdfPath, string outputPdfPath, OcrStrategy strategy)
    {
        using var inputStream = new FileStream(inputPdfPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var document = new PdfLoadedDocument(inputStream);
        document.EnableMemoryOptimization = true;

        ApplyCompressionOptionsIfAvailable(document, strategy);

        using var outputStream = new FileStream(outputPdfPath, FileMode.Create, FileAccess.Write, FileShare.None);
        document.Save(outputStream);
        document.Close(true);
    }

    /// <summary>
    /// Always sets the best compression level. When the document type exposes a CompressionOptions
    /// property, it fills a fresh options object by reflection. A missing or mistyped option
    /// property is skipped on its own instead of failing the whole call.
    /// </summary>
    private static void ApplyCompressionOptionsIfAvailable(PdfLoadedDocument loadedDocument, OcrStrategy strategy)
    {
        // Image quality by strategy is 92 for PreserveQuality, 82 for Balanced and 60 for
        // AggressiveCompression.
        var imageQuality = strategy switch
        {
            OcrStrategy.PreserveQuality => 92,
            OcrStrategy.Balanced => 82,
            _ => 60
        };

        loadedDocument.Compression = PdfCompressionLevel.Best;

        var optionsProperty = loadedDocument.GetType().GetProperty("CompressionOptions");
        if (optionsProperty?.PropertyType is null)
        {
            return;
        }

        // Activator needs a public parameterless constructor on the options type. A null result
        // leaves only the compression level set.
        var optionsInstance = Activator.CreateInstance(optionsProperty.PropertyType);
        if (optionsInstance is null)
        {
            return;
        }

        SetBooleanProperty(optionsInstance, "CompressImages", true);
        SetIntProperty(optionsInstance, "ImageQuality", imageQuality);
        SetBooleanProperty(optionsInstance, "OptimizeFont", true);
        SetBooleanProperty(optionsInstance, "OptimizePageContents", true);
        SetBooleanProperty(optionsInstance, "RemoveMetadata", true);

        optionsProperty.SetValue(loadedDocument, optionsInstance);
    }

    /// <summary>
    /// Writes only when the property exists, is writable and is exactly bool; anything else is
    /// ignored.
    /// </summary>
    private static void SetBooleanProperty(object instance, string propertyName, bool value)
    {
        var property = instance.GetType().GetProperty(propertyName);
        if (property is null || !property.CanWrite || property.PropertyType != typeof(bool))
        {
            return;
        }

        property.SetValue(instance, value);
    }

    /// <summary>
    /// Writes only when the property exists, is writable and is exactly int; anything else is
    /// ignored.
    /// </summary>
    private static void SetIntProperty(object instance, string propertyName, int value)
    {
        var property = instance.GetType().GetProperty(propertyName);
        if (property is null || !property.CanWrite || property.PropertyType != typeof(int))
        {
            return;
        }

        property.SetValue(instance, value);
    }

    /// <summary>
    /// Runs Ghostscript as a pdfwrite pass that downsamples colour and grey images to 150 dpi and
    /// monochrome images to 300 dpi. ArgumentList passes each argument separately, so paths
    /// containing spaces need no quoting.
    /// </summary>
    private async Task RunGhostscriptOptimizationAsync(string gsPath, string inputPdfPath, string outputPdfPath, CancellationToken cancellationToken)
    {
        var startInfo = new ProcessStartInfo
        {
            FileName = gsPath,
            ArgumentList =
            {
                "-sDEVICE=pdfwrite",
                "-dCompatibilityLevel=1.6",
                "-dNOPAUSE",
                "-dQUIET",
                "-dBATCH",
                "-dDownsampleColorImages=true",
                "-dColorImageResolution=150",
                "-dDownsampleGrayImages=true",
                "-dGrayImageResolution=150",
                "-dDownsampleMonoImages=true",
                "-dMonoImageResolution=300",
                $"-sOutputFile={outputPdfPath}",
                inputPdfPath
            },
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardError = true,
            RedirectStandardOutput = true
        };

        using var process = new Process { StartInfo = startInfo };
        if (!process.Start())
        {
            throw new InvalidOperationException(TL("Failed to start Ghostscript."));
        }

        // Both streams are read while the process runs, so a full pipe never blocks Ghostscript.
        process.BeginOutputReadLine();
        var errorTextTask = process.StandardError.ReadToEndAsync(cancellationToken);

        // Cancellation kills the process and ends the wait by throwing OperationCanceledException.
        using var killOnCancel = cancellationToken.Register(() => process.Kill());
        await process.WaitForExitAsync(cancellationToken);

        // A non-zero exit raises an exception with the trimmed standard error text, or with a
        // translated generic message when that text is blank.
        if (process.ExitCode != 0)
        {
            var errorText = await errorTextTask;
            throw new InvalidOperationException(string.IsNullOrWhiteSpace(errorText)
                ? TL("Ghostscript optimization failed.")
                : errorText.Trim());
        }
    }

    /// <summary>
    /// Builds the candidate list and removes duplicate paths, ignoring case. It keeps files that
    /// exist and open with at least one page; unless the source was already searchable, a file must
    /// also show text on its first three pages. The smallest file by byte length wins.
    /// </summary>
    private string ChooseBestOutput(
        string inputPath,
        string ocrCandidatePath,
        string optimizedCandidatePath,
        string? ghostscriptCandidatePath,
        bool originalPdfIsSearchable)
    {
        var candidates = new List<string>();
        // The original input is a candidate only when it is a PDF that already had text, so an
        // image or a text-less PDF is never returned as it is.
        if (originalPdfIsSearchable && IsPdfPath(inputPath))
        {
            candidates.Add(inputPath);
        }

        candidates.Add(ocrCandidatePath);
        candidates.Add(optimizedCandidatePath);

        if (!string.IsNullOrWhiteSpace(ghostscriptCandidatePath))
        {
            candidates.Add(ghostscriptCandidatePath);
        }

        var validCandidates = candidates
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(File.Exists)
            .Where(IsValidPdf)
            .Where(path => originalPdfIsSearchable || HasSearchableText(path))
            .Select(path => new FileInfo(path))
            .OrderBy(file => file.Length)
            .ToList();

        // If no candidate passes the text check, the search runs again without it, so a valid PDF
        // is still returned and the fallback is logged.
        if (validCandidates.Count == 0)
        {
            var fallbackCandidates = candidates
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(File.Exists)
                .Where(IsValidPdf)
                .Select(path => new FileInfo(path))
                .OrderBy(file => file.Length)
                .ToList();

            if (fallbackCandidates.Count == 0)
            {
                // The run fails only when no candidate at all opens as a PDF with pages.
                throw new InvalidOperationException(TL("No valid searchable PDF candidate was produced."));
            }

            LogDecision("Searchable candidate detection failed; falling back to the smallest valid PDF candidate.");
            return fallbackCandidates[0].FullName;
        }

        return validCandidates[0].FullName;
    }

    private bool IsGhostscriptWorthTrying(string ocrCandidatePath, string optimizedCandidatePath)
    {
        // Ghostscript is worth trying only when the Syncfusion file exceeds 512,000 bytes and is
        // no larger than the OCR output. Against an OCR output of 700,000, a file of 600,000
        // passes, while 400,000 or a grown 800,000 does not.
        var ocrSize = new FileInfo(ocrCandidatePath).Length;
        var syncfusionSize = new FileInfo(optimizedCandidatePath).Length;
        return syncfusionSize > 512000 && syncfusionSize <= ocrSize;
    }

    private string PrepareLightOptimizationSource(string inputPath, string runDirectory)
    {
        // Copies the searchable input into the run directory, so optimisation and selection work
        // on a private copy.
        var sourceCopyPath = Path.Combine(runDirectory, "searchable-source.pdf");
        File.Copy(inputPath, sourceCopyPath, overwrite: true);
        return sourceCopyPath;
    }

    /// <summary>
    /// Checks at most the first three pages and returns true as soon as one yields at least 12
    /// characters after trimming; text that appears only from page four on counts as absent. Pages
    /// that are not PdfLoadedPage are skipped.
    /// </summary>
    private static bool PdfContainsSearchableText(PdfLoadedDocument loadedDocument)
    {
        var pagesToCheck = Math.Min(loadedDocument.Pages.Count, 3);
        for (var pageIndex = 0; pageIndex < pagesToCheck; pageIndex++)
        {
            if (loadedDocument.Pages[pageIndex] is not PdfLoadedPage loadedPage)
            {
                continue;
            }

            var extractedText = loadedPage.ExtractText(true);
            if (!string.IsNullOrWhiteSpace(extractedText) && extractedText.Trim().Length >= 12)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Opens the file and applies PdfContainsSearchableText; any exception while loading counts as
    /// no text.
    /// </summary>
    private static bool HasSearchableText(string pdfPath)
    {
        try
        {
            using var stream = new FileStream(pdfPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var loadedDocument = new PdfLoadedDocument(stream);
            loadedDocument.EnableMemoryOptimization = true;
            return PdfContainsSearchableText(loadedDocument);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Valid means the file loads and has at least one page; any exception returns false.
    /// </summary>
    private static bool IsValidPdf(string pdfPath)
    {
        try
        {
            using var stream = new FileStream(pdfPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var loadedDocument = new PdfLoadedDocument(stream);
            loadedDocument.EnableMemoryOptimization = true;
            return loadedDocument.Pages.Count > 0;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Builds one PDF from a mix of PDFs and images. PDF pages are imported whole, each image gets
    /// its own page scaled to fit the way CreateImagePdfDocument does it, and missing paths are
    /// skipped. The file goes to the shared SmartOcr temp folder under a GUID name, outside any run
    /// directory, so the caller must delete it.
    /// </summary>
    private static string CreateCombinedSourcePdf(IReadOnlyList<string> inputPaths)
    {
        var combinedPath = Path.Combine(
            AppStoragePaths.GetTempDirectory("SmartOcr"),
            $"{Guid.NewGuid():N}-combined.pdf");

        using var outputDocument = new PdfDocument();
        outputDocument.EnableMemoryOptimization = true;

        foreach (var inputPath in inputPaths.Where(File.Exists))
        {
            if (IsPdfPath(inputPath))
            {
                using var sourceStream = new FileStream(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                using var loadedDocument = new PdfLoadedDocument(sourceStream);
                loadedDocument.EnableMemoryOptimization = true;
                outputDocument.ImportPageRange(loadedDocument, 0, loadedDocument.Pages.Count - 1);
                continue;
            }

            using var imageStream = CreateOcrInputStream(inputPath);
            using var bitmap = new PdfBitmap(imageStream);
            var page = outputDocument.Pages.Add();
            var graphics = page.Graphics;
            var pageWidth = page.GetClientSize().Width;
            var pageHeight = page.GetClientSize().Height;
            var imageWidth = (float)bitmap.Width;
            var imageHeight = (float)bitmap.Height;

            if (imageWidth > pageWidth || imageHeight > pageHeight)
            {
                var scale = Math.Min(pageWidth / imageWidth, pageHeight / imageHeight);
                imageWidth *= scale;
                imageHeight *= scale;
            }

            graphics.DrawImage(bitmap, 0, 0, imageWidth, imageHeight);
        }

        using var outputStream = new FileStream(combinedPath, FileMode.Create, FileAccess.Write, FileShare.None);
        outputDocument.Save(outputStream);
        outputDocument.Close(true);

        return combinedPath;
    }

    /// <summary>
    /// Appends every page of each existing input, in list order, into one new document; missing
    /// files are skipped without error. Imported pages can still read from their sources, so each
    /// source document and stream stays open until the merged document is saved.
    /// </summary>
    private static void MergePdfSegments(IReadOnlyList<string> inputPaths, string outputPath)
    {
        using var outputDocument = new PdfDocument();
        outputDocument.EnableMemoryOptimization = true;
        var sources = new List<IDisposable>();

        foreach (var inputPath in inputPaths.Where(File.Exists))
        {
            var sourceStream = new FileStream(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            var loadedDocument = new PdfLoadedDocument(sourceStream);
            sources.Add(loadedDocument);
            sources.Add(sourceStream);
            loadedDocument.EnableMemoryOptimization = true;
            outputDocument.ImportPageRange(loadedDocument, 0, loadedDocument.Pages.Count - 1);
        }

        using var outputStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write, FileShare.None);
        outputDocument.Save(outputStream);
        outputDocument.Close(true);
        sources.ForEach(source => source.Dispose());
    }

    /// <summary>
    /// Creates an unsaved document with one page per image, drawn at the top-left and shrunk only
    /// when it overflows the client area, keeping its aspect ratio. A 1000 by 1000 image on a 500
    /// by 700 area scales by min(0.5, 0.7) = 0.5 to 500 by 500, and smaller images keep their size.
    /// The caller saves and disposes it.
    /// </summary>
    private static PdfDocument CreateImagePdfDocument(IEnumerable<string> imagePaths)
    {
        var outputDocument = new PdfDocument();
        outputDocument.EnableMemoryOptimization = true;

        foreach (var imagePath in imagePaths)
        {
            using var imageStream = CreateOcrInputStream(imagePath);
            using var bitmap = new PdfBitmap(imageStream);
            var page = outputDocument.Pages.Add();
            var graphics = page.Graphics;
            var pageWidth = page.GetClientSize().Width;
            var pageHeight = page.GetClientSize().Height;
            var imageWidth = (float)bitmap.Width;
            var imageHeight = (float)bitmap.Height;

            if (imageWidth > pageWidth || imageHeight > pageHeight)
            {
                var scale = Math.Min(pageWidth / imageWidth, pageHeight / imageHeight);
                imageWidth *= scale;
                imageHeight *= scale;
            }

            graphics.DrawImage(bitmap, 0, 0, imageWidth, imageHeight);
        }

        return outputDocument;
    }

    /// <summary>
    /// Prefers a PNG copy with its orientation corrected; if decoding throws, it falls back to the
    /// raw file stream. Either way the caller owns and disposes the returned stream.
    /// </summary>
    private static Stream CreateOcrInputStream(string imagePath)
    {
        try
        {
            return CreateNormalizedPngStream(imagePath);
        }
        catch
        {
            return new FileStream(imagePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }

    /// <summary>
    /// Decodes with System.Drawing and applies the rotation given by the orientation property if
    /// present. It re-encodes the image as PNG into memory and rewinds the stream to position 0.
    /// </summary>
    private static MemoryStream CreateNormalizedPngStream(string imagePath)
    {
        using var sourceStream = new FileStream(imagePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var sourceImage = Image.FromStream(sourceStream, useEmbeddedColorManagement: true, validateImageData: true);

        if (sourceImage.PropertyIdList.Contains(0x0112))
        {
            try
            {
                var orientationItem = sourceImage.GetPropertyItem(0x0112);
                // A missing or empty value is read as 1, which matches no case, so the image is
                // left as it is.
                var orientationValue = orientationItem?.Value is { Length: > 0 } value ? value[0] : (byte)1;

                // Only values 3, 6 and 8 rotate the image, by 180, 90 and 270 degrees; any other
                // value leaves it unchanged.
                switch (orientationValue)
                {
                    case 3:
                        sourceImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        break;
                    case 6:
                        sourceImage.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        break;
                    case 8:
                        sourceImage.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        break;
                }
            }
            catch
            {
                // If the orientation metadata cannot be normalized, keep the original image.
            }
        }

        var normalizedStream = new MemoryStream();
        sourceImage.Save(normalizedStream, System.Drawing.Imaging.ImageFormat.Png);
        normalizedStream.Position = 0;
        return normalizedStream;
    }

    private static bool IsPdfPath(string path)
    {
        // Decides by file extension only, ignoring case, so a PDF with another extension is
        // treated as an image.
        return string.Equals(Path.GetExtension(path), ".pdf", StringComparison.OrdinalIgnoreCase);
    }

    private static void SaveRenderedPageImage(Stream imageStream, string outputPath)
    {
        // Rewinds a seekable stream so the copy starts from the first byte, wherever the converter
        // left the position.
        if (imageStream.CanSeek)
        {
            imageStream.Position = 0;
        }

        using var outputStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write, FileShare.None);
        imageStream.CopyTo(outputStream);
        outputStream.Flush();
    }

    private static void LogDecision(string message)
    {
        SmartOcrLog.Write(message);
    }

    /// <summary>
    /// Sends each prepared page image to the OCR engine as its own one-page PDF, then joins the
    /// per-page outputs into ocr-output.pdf. A single page is copied instead of merged.
    /// Cancellation is checked before every page.
    /// </summary>
    private async Task<string> RunOcrByPageAsync(
        SearchablePdfOcrRequest ocrRequest,
        string runDirectory,
        IProgress<SmartOcrProgressUpdate>? progress,
        ProgressContext progressContext,
        CancellationToken cancellationToken)
    {
        var totalPages = Math.Max(1, ocrRequest.PreparedPageImagePaths.Count);
        var pageOutputPaths = new List<string>(totalPages);

        for (var pageIndex = 0; pageIndex < totalPages; pageIndex++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ReportProgress(progress, "Running OCR", FormatStageMessage(progressContext, "Creating a searchable text layer."));

            // Only the prepared image list is used here, and the file names number pages from 1.
            var pageOcrRequest = CreateSinglePageOcrRequest(ocrRequest.PreparedPageImagePaths[pageIndex], runDirectory, pageIndex + 1);
            var pageOutputPath = Path.Combine(runDirectory, $"ocr-output-page-{pageIndex + 1}.pdf");
            await _ocrEngine.CreateSearchablePdfAsync(pageOcrRequest, pageOutputPath, cancellationToken);
            pageOutputPaths.Add(pageOutputPath);
        }

        var mergedOutputPath = Path.Combine(runDirectory, "ocr-output.pdf");
        if (pageOutputPaths.Count == 1)
        {
            File.Copy(pageOutputPaths[0], mergedOutputPath, overwrite: true);
        }
        else
        {
            ReportProgress(progress, "Running OCR", FormatFileOnlyMessage(progressContext, "Merging OCR pages."));
            MergePdfSegments(pageOutputPaths, mergedOutputPath);
        }

        return mergedOutputPath;
    }

    /// <summary>
    /// Wraps one processed image into prepared-page-N.pdf and returns a request pairing that PDF
    /// with the same image.
    /// </summary>
    private static SearchablePdfOcrRequest CreateSinglePageOcrRequest(string processedImagePath, string runDirectory, int pageNumber)
    {
        var singlePageInputPath = Path.Combine(runDirectory, $"prepared-page-{pageNumber}.pdf");
        using var singlePageDocument = CreateImagePdfDocument(new[] { processedImagePath });
        using var singlePageStream = new FileStream(singlePageInputPath, FileMode.Create, FileAccess.Write, FileShare.None);
        singlePageDocument.Save(singlePageStream);
        singlePageDocument.Close(true);

        return new SearchablePdfOcrRequest(singlePageInputPath, new[] { processedImagePath });
    }

    private static ProgressContext CreateProgressContext(string inputPath, int fileIndex, int totalFiles, int totalPages)
    {
        // The page count is clamped to at least 1, and only the bare file name is kept.
        return new ProgressContext(fileIndex, totalFiles, Math.Max(1, totalPages), Path.GetFileName(inputPath));
    }

    private static int GetTotalPages(string inputPath)
    {
        // Non-PDF inputs count as one page. A PDF that cannot be read or has no pages also gives
        // 1, so setting up progress never throws.
        if (!IsPdfPath(inputPath))
        {
            return 1;
        }

        try
        {
            using var sourceStream = new FileStream(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var loadedDocument = new PdfLoadedDocument(sourceStream);
            loadedDocument.EnableMemoryOptimization = true;
            return Math.Max(1, loadedDocument.Pages.Count);
        }
        catch
        {
            return 1;
        }
    }

    private static void ReportProgress(IProgress<SmartOcrProgressUpdate>? progress, string title, string message)
    {
        // Progress is optional, and a null reporter makes every report a no-op.
        progress?.Report(new SmartOcrProgressUpdate(title, message));
    }

    private static string FormatStageMessage(ProgressContext context, string defaultMessage)
    {
        // Adds a file prefix only in multi-file runs, for example "File 2 of 5 • Preparing pages
        // for OCR."; single-file runs get the bare message.
        if (context.TotalFiles <= 1)
        {
            return defaultMessage;
        }

        return string.Format(TL("File {0} of {1} • {2}"), context.FileIndex, context.TotalFiles, TL(defaultMessage));
    }

    private static string FormatFileOnlyMessage(ProgressContext context, string defaultMessage)
    {
        // Delegates to FormatStageMessage, so both produce the same text.
        return FormatStageMessage(context, defaultMessage);
    }

    /// <summary>
    /// Deletes a file only if it exists and its path starts with the system temp path, compared
    /// ignoring case. Deletion errors are ignored.
    /// </summary>
    private static void TryDeleteIfTemp(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            return;
        }

        var tempRoot = Path.GetTempPath();
        if (!path.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        try
        {
            File.Delete(path);
        }
        catch
        {
        }
    }

/// <summary>
/// Deletes a run or batch directory recursively. Any error, such as a file still open, is
/// swallowed, so cleanup never replaces the outcome of the work.
/// </summary>
private static void TryDeleteDirectory(string directoryPath)
    {
        try
        {
            if (Directory.Exists(directoryPath))
            {
                Directory.Delete(directoryPath, recursive: true);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Sets the mode for the whole document. PreserveQuality keeps colour at quality 92, Balanced
    /// uses 82, and AggressiveCompression allows binarisation, quality 60 and a Ghostscript pass.
    /// </summary>
    internal enum OcrStrategy
    {
        PreserveQuality,
        Balanced,
        AggressiveCompression
    }

    /// <summary>
    /// Result of AnalyzeDocument; PrepareOcrSource indexes Pages by zero-based page position.
    /// </summary>
    private sealed record DocumentAnalysis(
        bool HasSearchableText,
        OcrStrategy SelectedStrategy,
        IReadOnlyList<PageAnalysis> Pages);

    /// <summary>
    /// Four independent flags set by AnalyzeRasterPage; PageNumber starts at 1.
    /// </summary>
    private sealed record PageAnalysis(
        int PageNumber,
        bool IsMostlyText,
        bool IsMostlyBlackWhite,
        bool HasManyColors,
        bool IsPhotoHeavy);

    /// <summary>
    /// FileIndex starts at 1, and a TotalFiles of 1 suppresses the file prefix in messages.
    /// </summary>
    private sealed record ProgressContext(int FileIndex, int TotalFiles, int TotalPages, string FileName);
}
