/*
 * Implements each document operation of the toolkit as a synchronous method on one service, built
 * on the PDF, OCR, Word and rasterizing libraries. Nearly every public operation follows the same
 * path. It opens the input on a shared-read stream and asks the freemium policy whether the file
 * or batch is allowed, throwing InvalidOperationException with the policy's message when it is
 * not. It then transforms pages, stamps the free-plan notice last, and saves either to the exact
 * output path or to a uniquely suffixed one. The only state shared across calls is the injected
 * preview renderer and the policy instance captured at construction. Images for OCR are first
 * normalized through System.Drawing, and rendered or extracted images are re-encoded as PNG with a
 * raw-byte fallback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using BeldeRia.Core.Abstractions;
using BeldeRia.Core.Models;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.Drawing;
using Syncfusion.OCRProcessor;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Exporting;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf.Security;
using Syncfusion.PdfToImageConverter;
using Image = System.Drawing.Image;
using PropertyItem = System.Drawing.Imaging.PropertyItem;
using RotateFlipType = System.Drawing.RotateFlipType;
using SdImageFormat = System.Drawing.Imaging.ImageFormat;

namespace BeldeRia.Core.Services
{
    /// <summary>
    /// Restricted to Windows because the System.Drawing decoding, rotation and PNG encoding used
    /// for OCR input and image output is only supported on Windows in current .NET.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class PdfService
    {
        /// <summary>
        /// Does the actual page rasterizing for previews; RenderPagePreview only wraps it in a
        /// retry.
        /// </summary>
        private readonly IPdfPreviewRenderer _previewRenderer;
        /// <summary>
        /// Read once from FreemiumPolicyService.Current in the constructor, so replacing that
        /// current instance later does not affect an existing PdfService; every gate and branding
        /// decision below goes through this field.
        /// </summary>
        private readonly FreemiumPolicyService _freemiumPolicy;

        /// <summary>
        /// Passes a user-facing literal through the current language service and falls back to the
        /// literal itself when no service is set or it returns null, so messages never become null.
        /// </summary>
        private static string TL(string text)
        {
            return LanguageService.Current?.TranslateLiteral(text) ?? text;
        }

        /// <summary>
        /// Uses the Pdfium-based renderer for previews when none is supplied.
        /// </summary>
        public PdfService() : this(new PdfiumPreviewRenderer())
        {
        }

        /// <summary>
        /// Lets a caller supply a different preview renderer; the freemium policy is still taken
        /// from the global current instance, not injected.
        /// </summary>
        public PdfService(IPdfPreviewRenderer previewRenderer)
        {
            _previewRenderer = previewRenderer;
            _freemiumPolicy = FreemiumPolicyService.Current;
        }

        /// <summary>
        /// Returns the path unchanged when nothing exists there; otherwise it tries _1, _2 and so
        /// on before the extension until a free name turns up. Example: with report.pdf and
        /// report_1.pdf present, the loop tests report_1.pdf, moves on, and returns report_2.pdf.
        /// </summary>
        public static string GetUniqueFilePath(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return filePath;
            }

            // Falls back to "." only when the directory part is null; a bare file name yields an
            // empty directory, and Path.Combine then leaves the candidate relative.
            string directory = Path.GetDirectoryName(filePath) ?? ".";
            string filename = Path.GetFileNameWithoutExtension(filePath);
            string extension = Path.GetExtension(filePath);
            int count = 1;
            string newPath;

            do
            {
                newPath = Path.Combine(directory, $"{filename}_{count}{extension}");
                count++;
            }
            while (File.Exists(newPath));

            return newPath;
        }

        /// <summary>
        /// Stamps the free-version notice on every page when the policy requires branding. Callers
        /// run it after their own drawing and right before saving, so the notice lies above all
        /// other content. A PdfDocumentBase that is neither a new nor a loaded document is left
        /// untouched.
        /// </summary>
        private void ApplyBranding(PdfDocumentBase document)
        {
            if (!_freemiumPolicy.RequiresBranding) return;

            string text = TL("Generated with BeldeRia Free Version");
            PdfStandardFont font = new(PdfFontFamily.Helvetica, 10);
            PdfBrush brush = new PdfSolidBrush(Color.Black);

            // New and loaded documents expose their pages through different collection types,
            // hence two branches doing the same work.
            if (document is PdfDocument pdfDoc)
            {
                foreach (PdfPageBase page in pdfDoc.Pages)
                {
                    ApplyBrandingToPage(page, text, font, brush, isPdfOutput: true);
                }
            }
            else if (document is PdfLoadedDocument loadedDoc)
            {
                foreach (PdfPageBase page in loadedDoc.Pages)
                {
                    ApplyBrandingToPage(page, text, font, brush, isPdfOutput: true);
                }
            }
        }

        /// <summary>
        /// Branding for documents that will be rasterized in PdfToImages: a larger 12-point notice,
        /// placed bottom-right, and applied only to loaded documents.
        /// </summary>
        private void ApplyImageBranding(PdfDocumentBase document)
        {
            if (!_freemiumPolicy.RequiresBranding) return;

            string text = TL("Generated with BeldeRia Free Version");
            PdfStandardFont font = new(PdfFontFamily.Helvetica, 12);
            PdfBrush brush = new PdfSolidBrush(Color.Black);

            if (document is PdfLoadedDocument loadedDoc)
            {
                foreach (PdfPageBase page in loadedDoc.Pages)
                {
                    ApplyBrandingToPage(page, text, font, brush, isPdfOutput: false);
                }
            }
        }

        /// <summary>
        /// Draws inside a saved graphics state so the transparency change does not carry over to
        /// later drawing on the page. Positions come from the page's client size. For PDF output
        /// the text is centred 10 points above the bottom at 25% opacity. For image output it sits
        /// 20 points in from the right and bottom at 40% opacity. Example: a 595-wide client area
        /// and a 200-wide text give x = (595 - 200) / 2 = 197.5.
        /// </summary>
        private void ApplyBrandingToPage(PdfPageBase page, string text, PdfFont font, PdfBrush brush, bool isPdfOutput)
        {
            PdfGraphics graphics = page.Graphics;
            PdfGraphicsState state = graphics.Save();

            // Measure text to position it at the bottom
            SizeF textSize = font.MeasureString(text);
            SizeF pageSize = graphics.ClientSize;

            float x, y;
            if (isPdfOutput)
            {
                // Draw centered at the bottom.
                graphics.SetTransparency(0.25f);
                x = (pageSize.Width - textSize.Width) / 2;
                y = pageSize.Height - textSize.Height - 10; // 10 is padding from bottom edge
            }
            else
            {
                // Image output: bottom-right corner
                graphics.SetTransparency(0.4f);
                x = pageSize.Width - textSize.Width - 20;
                y = pageSize.Height - textSize.Height - 20;
            }

            graphics.DrawString(text, font, brush, new PointF(x, y));

            graphics.Restore(state);
        }

        /// <summary>
        /// Merges the existing inputs in the order given; paths that do not exist are dropped
        /// silently. The batch size is checked first, then each file with its own page count, so
        /// nothing is opened for merging or written unless every input passes.
        /// </summary>
        public void MergePdfs(IEnumerable<string> inputPaths, string outputPath, bool overwriteExisting = false)
        {
            List<string> paths = [.. inputPaths.Where(File.Exists)];
            FreemiumDecision batchDecision = _freemiumPolicy.EvaluateBatch(FreemiumFeature.Merge, paths.Count);
            if (!batchDecision.IsAllowed)
            {
                throw new InvalidOperationException(batchDecision.UserMessage);
            }

            foreach (string path in paths)
            {
                // GetPageCount returns 0 for unreadable files, so a damaged input reaches the
                // policy as a zero-page file instead of failing here.
                FreemiumDecision fileDecision = _freemiumPolicy.EvaluatePdfInput(FreemiumFeature.Merge, path, GetPageCount(path));
                if (!fileDecision.IsAllowed)
                {
                    throw new InvalidOperationException(fileDecision.UserMessage);
                }
            }

            // Source streams and loaded documents are kept open until the merged document has been
            // saved, then released together in the finally block, including when a load or import
            // throws.
            List<IDisposable> resources = [];
            try
            {
                using PdfDocument doc = new();
                doc.EnableMemoryOptimization = true;
                foreach (string path in paths)
                {
                    // A path listed twice is opened twice and its pages are imported twice.
                    FileStream sourceStream = new(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    resources.Add(sourceStream);

                    PdfLoadedDocument loaded = new(sourceStream);
                    loaded.EnableMemoryOptimization = true;
                    resources.Add(loaded);

                    // The range 0 to Count - 1 is inclusive, so the whole source document is
                    // appended.
                    doc.ImportPageRange(loaded, 0, loaded.Pages.Count - 1);
                }

                ApplyBranding(doc);

                // The output stream is created only after every input has been imported, so a
                // failing input leaves no output file behind.
                string targetPath = overwriteExisting ? outputPath : GetUniqueFilePath(outputPath);
                using FileStream outputStream = new(targetPath, FileMode.Create, FileAccess.Write);
                doc.Save(outputStream);
            }
            finally
            {
                // Loaded documents are closed with true before disposal, and every collected
                // resource is released whether or not saving succeeded.
                foreach (IDisposable resource in resources)
                {
                    if (resource is PdfLoadedDocument loaded)
                    {
                        loaded.Close(true);
                    }

                    resource.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns 0 both for a missing file and for any file that fails to load. A load failure
        /// appends the exception type and message to debug_log.txt in app data, and a failure to
        /// write that log is swallowed, so counting never throws.
        /// </summary>
        public int GetPageCount(string filePath)
        {
            if (!File.Exists(filePath)) return 0;
            try
            {
                using FileStream fs = new(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                using PdfLoadedDocument doc = new(fs);
                doc.EnableMemoryOptimization = true;
                int count = doc.Pages.Count;
                doc.Close(true);
                return count;
            }
            catch (Exception ex)
            {
                try
                {
                    File.AppendAllText(AppStoragePaths.GetAppDataFilePath("debug_log.txt"), $"[{DateTime.Now}] GetPageCount failed for '{filePath}': {ex.GetType().Name}: {ex.Message}\n");
                }
                catch
                {
                }

                return 0;
            }
        }

        /// <summary>
        /// Rebrands an already written PDF in place, only when branding is required; a blank path
        /// or a missing file also returns without work. A branded copy is saved next to the
        /// original, then the original is deleted and the copy is moved into its name.
        /// </summary>
        public void ApplyFreePlanBrandingToPdf(string outputPath)
        {
            if (string.IsNullOrWhiteSpace(outputPath) || !File.Exists(outputPath) || !_freemiumPolicy.RequiresBranding)
            {
                return;
            }

            using FileStream sourceStream = new(outputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PdfLoadedDocument loadedDocument = new(sourceStream);
            loadedDocument.EnableMemoryOptimization = true;
            ApplyBranding(loadedDocument);

            // The copy is written into the same directory so the final move stays on one volume;
            // only a null directory part sends it to the system temp folder.
            string tempPath = Path.Combine(Path.GetDirectoryName(outputPath) ?? Path.GetTempPath(), ".tmp-branded-" + Path.GetFileName(outputPath));
            using FileStream targetStream = new(tempPath, FileMode.Create, FileAccess.Write);
            loadedDocument.Save(targetStream);
            loadedDocument.Close(true);
            // Both streams are closed explicitly here, before the using declarations end, because
            // the original cannot be deleted while the source stream still holds it open.
            targetStream.Close();
            sourceStream.Close();

            File.Delete(outputPath);
            File.Move(tempPath, outputPath);
        }

        /// <summary>
        /// Gives the renderer two tries. An exception on the first attempt is swallowed and
        /// followed by a 120 ms pause. The filter only matches attempt 0, so an exception on the
        /// second attempt reaches the caller.
        /// </summary>
        public PdfPreviewFrame? RenderPagePreview(string inputPath, int pageIndex, int maxWidth = 280)
        {
            const int attempts = 2;
            for (int attempt = 0; attempt < attempts; attempt++)
            {
                try
                {
                    return _previewRenderer.RenderPagePreview(inputPath, pageIndex, maxWidth);
                }
                catch when (attempt == 0)
                {
                    Thread.Sleep(120);
                }
            }

            return null;
        }

        /// <summary>
        /// Writes one PDF per page into outputDir, each single-page document branded on its own. A
        /// missing input returns without output, and the policy is checked against the whole page
        /// count before any file is written.
        /// </summary>
        public void SplitPdf(string inputPath, string outputDir, bool overwriteExisting = false)
        {
            if (!File.Exists(inputPath)) return;

            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read);
            using PdfLoadedDocument loadedDoc = new(fs);
            loadedDoc.EnableMemoryOptimization = true;
            FreemiumDecision decision = _freemiumPolicy.EvaluatePdfInput(FreemiumFeature.Split, inputPath, loadedDoc.Pages.Count);
            if (!decision.IsAllowed)
            {
                throw new InvalidOperationException(decision.UserMessage);
            }

            string baseName = Path.GetFileNameWithoutExtension(inputPath);
            string ext = Path.GetExtension(inputPath);

            for (int i = 0; i < loadedDoc.Pages.Count; i++)
            {
                using PdfDocument newDoc = new();
                newDoc.EnableMemoryOptimization = true;
                newDoc.ImportPageRange(loadedDoc, i, i);
                ApplyBranding(newDoc);

                // Page numbers in names are one-based. Example: index 2 of scan.pdf becomes
                // scan_page3.pdf, or scan_page3_1.pdf when that exists and overwriting is off.
                string filename = $"{baseName}_page{i + 1}{ext}";
                string outputPath = Path.Combine(outputDir, filename);
                if (!overwriteExisting)
                {
                    outputPath = GetUniqueFilePath(outputPath);
                }

                using FileStream newFs = new(outputPath, FileMode.Create, FileAccess.Write);
                newDoc.Save(newFs);
                newDoc.Close(true);
            }

            loadedDoc.Close(true);
        }

        /// <summary>
        /// Rotates every page by the same angle. Any multiple of 90 is accepted, including negative
        /// values and values past 360, which ToRotateAngle normalizes.
        /// </summary>
        public void RotatePdf(string inputPath, string outputPath, int angle, bool overwriteExisting = false)
        {
            if (!File.Exists(inputPath)) return;
            // Checked before the file is opened so a bad angle fails without loading anything;
            // ToRotateAngle repeats the check per page.
            if (angle % 90 != 0) throw new ArgumentException(TL("Rotation must be multiple of 90"));

            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PdfLoadedDocument loadedDoc = new(fs);
            loadedDoc.EnableMemoryOptimization = true;
            FreemiumDecision decision = _freemiumPolicy.EvaluatePdfInput(FreemiumFeature.Rotate, inputPath, loadedDoc.Pages.Count);
            if (!decision.IsAllowed)
            {
                throw new InvalidOperationException(decision.UserMessage);
            }

            // Expands the single angle to one entry per page so the shared per-page routine can
            // apply it.
            int[] rotations = [.. Enumerable.Repeat(angle, loadedDoc.Pages.Count)];
            ApplyPageRotations(loadedDoc, rotations);

            string finalOutput = overwriteExisting ? outputPath : GetUniqueFilePath(outputPath);
            ApplyBranding(loadedDoc);
            using FileStream newFs = new(finalOutput, FileMode.Create, FileAccess.Write);
            loadedDoc.Save(newFs);
            loadedDoc.Close(true);
        }

        /// <summary>
        /// Applies a separate angle to each page by index, and pages beyond the end of
        /// pageRotations get 0. A non-multiple of 90 throws ArgumentException part way through the
        /// pages, before the output stream exists, so nothing is written.
        /// </summary>
        public void RotatePdfByPage(string inputPath, string outputPath, IReadOnlyList<int> pageRotations, bool overwriteExisting = false)
        {
            if (!File.Exists(inputPath)) return;

            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PdfLoadedDocument loadedDoc = new(fs);
            loadedDoc.EnableMemoryOptimization = true;
            FreemiumDecision decision = _freemiumPolicy.EvaluatePdfInput(FreemiumFeature.Rotate, inputPath, loadedDoc.Pages.Count);
            if (!decision.IsAllowed)
            {
                throw new InvalidOperationException(decision.UserMessage);
            }

            ApplyPageRotations(loadedDoc, pageRotations);
            string finalOutput = overwriteExisting ? outputPath : GetUniqueFilePath(outputPath);
            ApplyBranding(loadedDoc);
            using FileStream newFs = new(finalOutput, FileMode.Create, FileAccess.Write);
            loadedDoc.Save(newFs);
            loadedDoc.Close(true);
        }

        /// <summary>
        /// Sets each page's rotation outright, replacing whatever rotation the page had rather than
        /// adding to it; surplus entries in rotations are ignored.
        /// </summary>
        private static void ApplyPageRotations(PdfLoadedDocument loadedDocument, IReadOnlyList<int> rotations)
        {
            for (int i = 0; i < loadedDocument.Pages.Count; i++)
            {
                int angle = i < rotations.Count ? rotations[i] : 0;
                loadedDocument.Pages[i].Rotation = ToRotateAngle(angle);
            }
        }

        private static PdfPageRotateAngle ToRotateAngle(int angle)
        {
            if (angle % 90 != 0)
            {
                throw new ArgumentException(TL("Rotation must be multiple of 90"));
            }

            // Maps any multiple of 90 into 0..270, negatives included. Example: -90 gives ((-90 %
            // 360) + 360) % 360 = (-90 + 360) % 360 = 270, and 450 gives 90.
            int normalized = ((angle % 360) + 360) % 360;
            return normalized switch
            {
                90 => PdfPageRotateAngle.RotateAngle90,
                180 => PdfPageRotateAngle.RotateAngle180,
                270 => PdfPageRotateAngle.RotateAngle270,
                _ => PdfPageRotateAngle.RotateAngle0
            };
        }

        /// <summary>
        /// Writes watermarked_&lt;name&gt; into outputDir. The name is made unique here, and
        /// overwriteExisting true is then passed so the other overload does not suffix it a second
        /// time.
        /// </summary>
        public void WatermarkPdf(string inputPath, string outputDir, string text)
        {
            string filename = Path.GetFileName(inputPath);
            string outputPath = GetUniqueFilePath(Path.Combine(outputDir, "watermarked_" + filename));
            WatermarkPdf(inputPath, outputPath, text, overwriteExisting: true);
        }

        public void WatermarkPdf(string inputPath, string outputPath, string text, bool overwriteExisting = false)
        {
            if (!File.Exists(inputPath)) return;

            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PdfLoadedDocument loadedDoc = new(fs);
            loadedDoc.EnableMemoryOptimization = true;
            FreemiumDecision decision = _freemiumPolicy.EvaluatePdfInput(FreemiumFeature.Watermark, inputPath, loadedDoc.Pages.Count);
            if (!decision.IsAllowed)
            {
                throw new InvalidOperationException(decision.UserMessage);
            }

            // 40-point bold Helvetica in light grey, drawn at 30% opacity below.
            PdfFont font = new PdfStandardFont(PdfFontFamily.Helvetica, 40, PdfFontStyle.Bold);
            PdfBrush brush = new PdfSolidBrush(Color.FromArgb(255, 192, 192, 192));

            foreach (PdfPageBase page in loadedDoc.Pages)
            {
                PdfGraphics graphics = page.Graphics;
                PdfGraphicsState state = graphics.Save();

                graphics.SetTransparency(0.3f);

                // Rotates about the page centre: move the origin to the centre, turn by -45
                // degrees, then move back, so text centred in page coordinates ends up tilted
                // around the middle of the page.
                graphics.TranslateTransform(page.Size.Width / 2, page.Size.Height / 2);
                graphics.RotateTransform(-45f);
                graphics.TranslateTransform(-page.Size.Width / 2, -page.Size.Height / 2);

                // Centring is computed in unrotated page coordinates, and the transform then tilts
                // the text about that same centre. Example: a 612 x 792 page and a 300 x 48 text
                // give the draw point ((612 - 300) / 2, (792 - 48) / 2) = (156, 372).
                SizeF textSize = font.MeasureString(text);
                float x = (page.Size.Width - textSize.Width) / 2;
                float y = (page.Size.Height - textSize.Height) / 2;

                graphics.DrawString(text, font, brush, new PointF(x, y));
                graphics.Restore(state);
            }

            // Branding is drawn after the watermark so the notice lies above it.
            ApplyBranding(loadedDoc);

            string targetPath = overwriteExisting ? outputPath : GetUniqueFilePath(outputPath);
            using FileStream newFs = new(targetPath, FileMode.Create, FileAccess.Write);
            loadedDoc.Save(newFs);
            loadedDoc.Close(true);
        }

        /// <summary>
        /// Writes protected_&lt;name&gt; into outputDir and leaves suffixing to ProtectPdfToPath,
        /// which honours overwriteExisting itself.
        /// </summary>
        public void ProtectPdf(string inputPath, string outputDir, string password, bool overwriteExisting = false)
        {
            string filename = Path.GetFileName(inputPath);
            string outputPath = Path.Combine(outputDir, "protected_" + filename);
            ProtectPdfToPath(inputPath, outputPath, password, overwriteExisting);
        }

        public void ProtectPdfToPath(string inputPath, string outputPath, string password, bool overwriteExisting = false)
        {
            if (!File.Exists(inputPath)) return;

            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PdfLoadedDocument loadedDoc = new(fs);
            loadedDoc.EnableMemoryOptimization = true;
            FreemiumDecision decision = _freemiumPolicy.EvaluatePdfInput(FreemiumFeature.Security, inputPath, loadedDoc.Pages.Count);
            if (!decision.IsAllowed)
            {
                throw new InvalidOperationException(decision.UserMessage);
            }

            // Uses 256-bit AES and sets one password as both user and owner password, so the same
            // password opens the file and grants full permissions.
            PdfSecurity security = loadedDoc.Security;
            security.KeySize = PdfEncryptionKeySize.Key256Bit;
            security.Algorithm = PdfEncryptionAlgorithm.AES;
            security.UserPassword = password;
            security.OwnerPassword = password;

            // Branding is drawn before saving, so it is encrypted together with the page content.
            ApplyBranding(loadedDoc);
            string targetPath = overwriteExisting ? outputPath : GetUniqueFilePath(outputPath);
            using FileStream newFs = new(targetPath, FileMode.Create, FileAccess.Write);
            loadedDoc.Save(newFs);
            loadedDoc.Close(true);
        }

        /// <summary>
        /// Writes unlocked_&lt;name&gt; into outputDir and leaves suffixing to UnlockPdfToPath.
        /// </summary>
        public void UnlockPdf(string inputPath, string outputDir, string password, bool overwriteExisting = false)
        {
            string filename = Path.GetFileName(inputPath);
            string outputPath = Path.Combine(outputDir, "unlocked_" + filename);
            UnlockPdfToPath(inputPath, outputPath, password, overwriteExisting);
        }

        public void UnlockPdfToPath(string inputPath, string outputPath, string password, bool overwriteExisting = false)
        {
            if (!File.Exists(inputPath)) return;

            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            PdfLoadedDocument loadedDoc;
            try
            {
                // A wrong password makes the load throw PdfException, which is turned into a
                // translated message; other exception types pass through unchanged.
                loadedDoc = new PdfLoadedDocument(fs, password);
                loadedDoc.EnableMemoryOptimization = true;
            }
            catch (PdfException)
            {
                throw new InvalidOperationException(TL("The password you entered is incorrect. Please try again."));
            }

            using PdfLoadedDocument unlockedDocument = loadedDoc;
            FreemiumDecision decision = _freemiumPolicy.EvaluatePdfInput(FreemiumFeature.Security, inputPath, unlockedDocument.Pages.Count);
            if (!decision.IsAllowed)
            {
                throw new InvalidOperationException(decision.UserMessage);
            }

            // Both passwords are cleared so the saved copy opens without one.
            unlockedDocument.Security.OwnerPassword = string.Empty;
            unlockedDocument.Security.UserPassword = string.Empty;
            ApplyBranding(unlockedDocument);

            string targetPath = overwriteExisting ? outputPath : GetUniqueFilePath(outputPath);
            using FileStream newFs = new(targetPath, FileMode.Create, FileAccess.Write);
            unlockedDocument.Save(newFs);
            unlockedDocument.Close(true);
        }

        /// <summary>
        /// Places each existing image on its own new page at the top-left corner, drawn at its
        /// pixel size in points and shrunk to the client area when it is too large. Missing paths
        /// are dropped before the batch check, so the policy counts only real files.
        /// </summary>
        public void ImagesToPdf(IEnumerable<string> imagePaths, string outputPath, bool overwriteExisting = false)
        {
            List<string> paths = [.. imagePaths.Where(File.Exists)];
            FreemiumDecision decision = _freemiumPolicy.EvaluateBatch(FreemiumFeature.ImagesToPdf, paths.Count);
            if (!decision.IsAllowed)
            {
                throw new InvalidOperationException(decision.UserMessage);
            }

            using PdfDocument doc = new();
            doc.EnableMemoryOptimization = true;
            foreach (string path in paths)
            {
                using FileStream fs = new(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                using PdfBitmap bitmap = new(fs);

                PdfPage page = doc.Pages.Add();
                PdfGraphics graphics = page.Graphics;

                // Check if image fits, scale if needed
                float pageWidth = page.GetClientSize().Width;
                float pageHeight = page.GetClientSize().Height;
                float imageWidth = bitmap.Width;
                float imageHeight = bitmap.Height;

                // The smaller of the two ratios keeps the aspect ratio while both sides fit.
                // Example: a 1200 x 800 image on a 515 x 762 area gives ratios 0.429 and 0.953, so
                // it is drawn at about 515 x 343.
                if (imageWidth > pageWidth || imageHeight > pageHeight)
                {
                    float widthRatio = pageWidth / imageWidth;
                    float heightRatio = pageHeight / imageHeight;
                    float ratio = Math.Min(widthRatio, heightRatio);

                    imageWidth *= ratio;
                    imageHeight *= ratio;
                }

                graphics.DrawImage(bitmap, 0, 0, imageWidth, imageHeight);
            }

            ApplyBranding(doc);

            using FileStream outputStream = new(overwriteExisting ? outputPath : GetUniqueFilePath(outputPath), FileMode.Create, FileAccess.Write);
            doc.Save(outputStream);
            doc.Close(true);
        }

        /// <summary>
        /// Builds an intermediate PDF from the supplied images, runs Syncfusion OCR against it, and saves the searchable PDF.
        /// </summary>
        public void ImagesToSearchablePdf(IEnumerable<string> imagePaths, string outputPath, bool overwriteExisting = false)
        {
            // An empty list of existing images is rejected here, before any document is built.
            List<string> paths = [.. imagePaths.Where(File.Exists)];
            if (paths.Count == 0)
            {
                throw new InvalidOperationException(TL("No valid image files were provided for OCR."));
            }

            using PdfDocument imageOnlyDocument = CreateImagePdfDocument(paths);
            using MemoryStream imageOnlyStream = new();
            // The image-only document is saved to memory and reloaded because the OCR processor
            // works on a loaded document, not on one being built; the stream is rewound so loading
            // starts at the first byte.
            imageOnlyDocument.Save(imageOnlyStream);
            imageOnlyStream.Position = 0;

            using PdfLoadedDocument loadedDocument = new(imageOnlyStream);
            loadedDocument.EnableMemoryOptimization = true;
            using OCRProcessor ocrProcessor = CreateOcrProcessor();

            try
            {
                // Passes the tessdata folder explicitly only when CreateOcrProcessor found one on
                // disk; otherwise the processor uses its own default lookup.
                if (!string.IsNullOrWhiteSpace(ocrProcessor.TessDataPath) && Directory.Exists(ocrProcessor.TessDataPath))
                {
                    ocrProcessor.PerformOCR(loadedDocument, ocrProcessor.TessDataPath);
                }
                else
                {
                    ocrProcessor.PerformOCR(loadedDocument);
                }
            }
            catch (Exception ex)
            {
                // Any OCR failure is rethrown as InvalidOperationException with a translated
                // prefix, keeping the original as the inner exception.
                throw new InvalidOperationException(TL("OCR failed while processing the image queue:") + " " + ex.Message, ex);
            }

            // Branding is applied after recognition, so the notice is drawn over the finished
            // pages and is not itself run through OCR.
            ApplyBranding(loadedDocument);
            using FileStream outputStream = new(overwriteExisting ? outputPath : GetUniqueFilePath(outputPath), FileMode.Create, FileAccess.Write);
            loadedDocument.Save(outputStream);
            loadedDocument.Close(true);
        }

        /// <summary>
        /// Brands a copy of any input PDF without a freemium gate. Unlike
        /// ApplyFreePlanBrandingToPdf, it throws FileNotFoundException for a missing input and
        /// writes to a separate output. When branding is not required, the output is a plain
        /// re-save.
        /// </summary>
        public void ApplyFreeTrialBrandingToPdf(string inputPath, string outputPath, bool overwriteExisting = false)
        {
            if (!File.Exists(inputPath))
            {
                throw new FileNotFoundException(TL("Input file not found."), inputPath);
            }

            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PdfLoadedDocument loadedDocument = new(fs);
            loadedDocument.EnableMemoryOptimization = true;
            ApplyBranding(loadedDocument);

            string targetPath = overwriteExisting ? outputPath : GetUniqueFilePath(outputPath);
            using FileStream targetStream = new(targetPath, FileMode.Create, FileAccess.Write);
            loadedDocument.Save(targetStream);
            loadedDocument.Close(true);
        }

        /// <summary>
        /// Configures English recognition with automatic page segmentation and image straightening.
        /// Grayscale, deskew, denoise and contrast enhancement are on and binarization is off, and
        /// the output is PDF/A-1b. The Tesseract and tessdata folders are assigned only when they
        /// exist beside the application; otherwise those properties keep the processor's defaults.
        /// </summary>
        private static OCRProcessor CreateOcrProcessor()
        {
            OCRProcessor ocrProcessor = new();
            ocrProcessor.Settings.Language = "eng";
            ocrProcessor.Settings.Conformance = PdfConformanceLevel.Pdf_A1B;
            ocrProcessor.Settings.PageSegment = PageSegMode.Auto;
            ocrProcessor.Settings.IsImageStraighteningEnabled = true;
            ocrProcessor.Settings.TempFolder = GetOcrTempFolder();
            ocrProcessor.Settings.ImageEnhancementOptions = new OcrImageEnhancementOptions
            {
                IsGrayscaleEnabled = true,
                IsDeskewEnabled = true,
                IsDenoiseEnabled = true,
                IsConstrastEnabled = true,
                IsBinarizeEnabled = false
            };

            string runtimeFolder = GetOcrRuntimeFolder();
            string tessDataFolder = GetOcrTessDataFolder();

            if (Directory.Exists(runtimeFolder))
            {
                ocrProcessor.TesseractPath = runtimeFolder;
            }

            if (Directory.Exists(tessDataFolder))
            {
                ocrProcessor.TessDataPath = tessDataFolder;
            }

            return ocrProcessor;
        }

        /// <summary>
        /// Builds the intermediate document for OCR with the same top-left placement and
        /// fit-to-page scaling as ImagesToPdf, but reads each image through CreateOcrInputStream.
        /// The caller owns the returned document and must dispose it.
        /// </summary>
        private PdfDocument CreateImagePdfDocument(IEnumerable<string> imagePaths)
        {
            PdfDocument doc = new()
            {
                EnableMemoryOptimization = true
            };

            foreach (string path in imagePaths)
            {
                using Stream imageStream = CreateOcrInputStream(path);
                using PdfBitmap bitmap = new(imageStream);

                PdfPage page = doc.Pages.Add();
                PdfGraphics graphics = page.Graphics;

                float pageWidth = page.GetClientSize().Width;
                float pageHeight = page.GetClientSize().Height;
                float imageWidth = bitmap.Width;
                float imageHeight = bitmap.Height;

                if (imageWidth > pageWidth || imageHeight > pageHeight)
                {
                    float widthRatio = pageWidth / imageWidth;
                    float heightRatio = pageHeight / imageHeight;
                    float ratio = Math.Min(widthRatio, heightRatio);

                    imageWidth *= ratio;
                    imageHeight *= ratio;
                }

                graphics.DrawImage(bitmap, 0, 0, imageWidth, imageHeight);
            }

            return doc;
        }

        private static string GetOcrTempFolder()
        {
            return AppStoragePaths.GetTempDirectory("Ocr");
        }

        /// <summary>
        /// Chooses the native runtime folder for the process architecture, treating every
        /// architecture other than x86 and Arm64 as x64. It prefers the 5.0 subfolder and otherwise
        /// returns the 4.0 path without checking it; CreateOcrProcessor checks existence before
        /// using it.
        /// </summary>
        private static string GetOcrRuntimeFolder()
        {
            string architectureFolder = RuntimeInformation.ProcessArchitecture switch
            {
                Architecture.X86 => "win-x86",
                Architecture.Arm64 => "win-arm64",
                _ => "win-x64"
            };

            string officialFolder = Path.Combine(AppContext.BaseDirectory, "runtimes", architectureFolder, "native", "5.0");
            if (Directory.Exists(officialFolder))
            {
                return officialFolder;
            }

            return Path.Combine(AppContext.BaseDirectory, "runtimes", architectureFolder, "native", "4.0");
        }

        private static string GetOcrTessDataFolder()
        {
            return Path.Combine(AppContext.BaseDirectory, "runtimes", "tessdata");
        }

        /// <summary>
        /// Prefers an upright PNG copy of the image. If System.Drawing cannot open or decode the
        /// file, the raw file stream goes to PdfBitmap instead. The caller disposes whichever
        /// stream comes back.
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
        /// Decodes with embedded colour management and data validation, applies the stored
        /// orientation so the pixels are upright, and re-encodes as PNG into a memory stream.
        /// </summary>
        private static MemoryStream CreateNormalizedPngStream(string imagePath)
        {
            using FileStream sourceStream = new(imagePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using Image image = Image.FromStream(sourceStream, true, true);

            // Only the first byte of the orientation property (id 0x0112) is read. Values 3, 6 and
            // 8 rotate the image clockwise by 180, 90 and 270 degrees. Any other value leaves the
            // image as decoded, and any error reading the property is swallowed.
            if (Array.Exists(image.PropertyIdList, id => id == 0x0112))
            {
                try
                {
                    PropertyItem? orientation = image.GetPropertyItem(0x0112);
                    byte[]? orientationValue = orientation?.Value;
                    if (orientationValue is { Length: > 0 })
                    {
                        switch (orientationValue[0])
                        {
                            case 3:
                                image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                break;
                            case 6:
                                image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                break;
                            case 8:
                                image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                break;
                        }
                    }
                }
                catch
                {
                }
            }

            // The stream is rewound and returned undisposed; the caller takes ownership.
            MemoryStream normalizedStream = new();
            image.Save(normalizedStream, SdImageFormat.Png);
            normalizedStream.Position = 0;
            return normalizedStream;
        }

        /// <summary>
        /// Saves embedded images from all pages into outputDir as extracted_image_&lt;n&gt;.png,
        /// numbered across the whole document from 1. Extraction stops once the policy's
        /// LimitedItems count is reached, and a null limit means no cap. Per-page errors are
        /// appended to one log file and any error escaping the page loop is written to another,
        /// instead of being thrown.
        /// </summary>
        public void ExtractImages(string inputPath, string outputDir, bool overwriteExisting = false)
        {
            if (!File.Exists(inputPath)) return;

            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PdfLoadedDocument loadedDoc = new(fs);
            loadedDoc.EnableMemoryOptimization = true;
            FreemiumDecision decision = _freemiumPolicy.EvaluatePdfInput(FreemiumFeature.ExtractImages, inputPath, loadedDoc.Pages.Count);
            if (!decision.IsAllowed)
            {
                throw new InvalidOperationException(decision.UserMessage);
            }

            int imageCount = 0;
            int? imageLimit = decision.LimitedItems;

            // When not overwriting, log names are made unique up front so a run never appends to
            // an earlier run's log; neither file is created unless an error occurs.
            string errorLog = Path.Combine(outputDir, "extraction_errors.txt");
            string fatalErrorLog = Path.Combine(outputDir, "extraction_fatal_error.txt");

            if (!overwriteExisting)
            {
                errorLog = GetUniqueFilePath(errorLog);
                fatalErrorLog = GetUniqueFilePath(fatalErrorLog);
            }

            try
            {
                for (int i = 0; i < loadedDoc.Pages.Count; i++)
                {
                    try
                    {
                        Stream[]? images = PdfImageExtractor.ExtractImages(loadedDoc.Pages[i]);
                        if (images != null)
                        {
                            foreach (var imgStream in images)
                            {
                                if (imgStream != null)
                                {
                                    // Checked before incrementing: with a limit of 3 the fourth
                                    // image breaks the inner loop, and the identical check after
                                    // that loop then ends the page loop too.
                                    if (imageLimit.HasValue && imageCount >= imageLimit.Value)
                                    {
                                        break;
                                    }

                                    imageCount++;
                                    string filename = Path.Combine(outputDir, $"extracted_image_{imageCount}.png");
                                    if (!overwriteExisting)
                                    {
                                        filename = GetUniqueFilePath(filename);
                                    }

                                    // Each extracted stream is disposed after writing. Images are
                                    // decoded and re-saved as PNG; if decoding fails, the original
                                    // bytes are copied as-is under the .png name.
                                    using (imgStream)
                                    using (FileStream outFs = new(filename, FileMode.Create, FileAccess.Write))
                                    {
                                        try
                                        {
                                            if (imgStream.CanSeek) imgStream.Position = 0;
                                            using (Image img = Image.FromStream(imgStream))
                                            {
                                                img.Save(outFs, SdImageFormat.Png);
                                            }
                                        }
                                        catch
                                        {
                                            if (imgStream.CanSeek) imgStream.Position = 0;
                                            imgStream.CopyTo(outFs);
                                        }
                                    }
                                }
                            }
                            if (imageLimit.HasValue && imageCount >= imageLimit.Value)
                            {
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Log the error and continue with the next page
                        File.AppendAllText(errorLog, $"Error extracting from page {i + 1}: {ex.Message}\n");
                    }
                    finally
                    {
                        // Force a full collection every five pages
                        if (i % 5 == 0) 
                        {
                             // Runs on page indexes 0, 5, 10 and so on as a blocking, compacting
                             // collection, so the very first page also triggers one.
                             GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // WriteAllText replaces the fatal log each time, so it holds only the latest fatal
                // message.
                File.WriteAllText(fatalErrorLog, "Fatal error during image extraction: " + ex.Message);
            }
            finally
            {
                loadedDoc.Close(true);
            }
        }

        /// <summary>
        /// Extracts from one page, naming files from imageStartIndex and writing at most imageLimit
        /// images, with null meaning no cap. It returns how many were written, which lets a caller
        /// continue the numbering and the remaining limit on the next page. A missing file returns
        /// 0 before anything is opened.
        /// </summary>
        public int ExtractImagesFromPage(string inputPath, string outputDir, int pageIndex, int imageStartIndex, int? imageLimit, bool overwriteExisting = false)
        {
            // With a null imageLimit the comparison is false, so null passes through as unlimited
            // while 0 or a negative limit returns 0.
            if (!File.Exists(inputPath) || imageLimit <= 0)
            {
                return 0;
            }

            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PdfLoadedDocument loadedDoc = new(fs);
            loadedDoc.EnableMemoryOptimization = true;
            // An out-of-range page index throws rather than returning 0, unlike the missing-file
            // case.
            if (pageIndex < 0 || pageIndex >= loadedDoc.Pages.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(pageIndex), TL("Page index is outside the PDF page range."));
            }

            int extractedCount = 0;
            Stream[]? images = PdfImageExtractor.ExtractImages(loadedDoc.Pages[pageIndex]);
            if (images == null)
            {
                loadedDoc.Close(true);
                return 0;
            }

            foreach (var imgStream in images)
            {
                if (imgStream != null)
                {
                    if (imageLimit.HasValue && extractedCount >= imageLimit.Value)
                    {
                        break;
                    }

                    // Example: imageStartIndex 7 and two images give extracted_image_7.png and
                    // extracted_image_8.png, and the method returns 2.
                    int imageNumber = imageStartIndex + extractedCount;
                    string filename = Path.Combine(outputDir, $"extracted_image_{imageNumber}.png");
                    if (!overwriteExisting)
                    {
                        filename = GetUniqueFilePath(filename);
                    }

                    using (imgStream)
                    using (FileStream outFs = new(filename, FileMode.Create, FileAccess.Write))
                    {
                        try
                        {
                            if (imgStream.CanSeek) imgStream.Position = 0;
                            using (Image img = Image.FromStream(imgStream))
                            {
                                img.Save(outFs, SdImageFormat.Png);
                            }
                        }
                        catch
                        {
                            if (imgStream.CanSeek) imgStream.Position = 0;
                            imgStream.CopyTo(outFs);
                        }
                    }

                    extractedCount++;
                }
            }

            loadedDoc.Close(true);
            return extractedCount;
        }

        /// <summary>
        /// Rebuilds the document by importing all pages into a new one, saved with the best
        /// compression level and with the six text fields of the document information blanked. The
        /// result is written as optimized_&lt;name&gt; into outputDir.
        /// </summary>
        public void OptimizePdf(string inputPath, string outputDir, bool overwriteExisting = false)
        {
            if (!File.Exists(inputPath)) return;
            
            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PdfLoadedDocument loadedDoc = new(fs);
            loadedDoc.EnableMemoryOptimization = true;
            
            using PdfDocument newDoc = new();
            newDoc.EnableMemoryOptimization = true;
            newDoc.ImportPageRange(loadedDoc, 0, loadedDoc.Pages.Count - 1);

            // Apply highest compression level.
            newDoc.Compression = PdfCompressionLevel.Best;

            // Clear metadata to save space.
            newDoc.DocumentInformation.Title = "";
            newDoc.DocumentInformation.Author = "";
            newDoc.DocumentInformation.Subject = "";
            newDoc.DocumentInformation.Keywords = "";
            newDoc.DocumentInformation.Creator = "";
            newDoc.DocumentInformation.Producer = "";

            ApplyBranding(newDoc);

            string filename = Path.GetFileName(inputPath);
            string outputPath = Path.Combine(outputDir, "optimized_" + filename);
            string targetPath = overwriteExisting ? outputPath : GetUniqueFilePath(outputPath);
            using FileStream newFs = new(targetPath, FileMode.Create, FileAccess.Write);
            newDoc.Save(newFs);
            newDoc.Close(true);
            loadedDoc.Close(true);
        }

        /// <summary>
        /// Derives &lt;name&gt;.docx in outputDir and resolves uniqueness here, because the
        /// path-taking overload always creates or overwrites its target.
        /// </summary>
        public void ConvertToWord(string inputPath, string outputDir, bool overwriteExisting = false)
        {
            string filename = Path.GetFileNameWithoutExtension(inputPath);
            string outputPath = Path.Combine(outputDir, filename + ".docx");
            string targetPath = overwriteExisting ? outputPath : GetUniqueFilePath(outputPath);
            ConvertToWord(inputPath, targetPath);
        }

        /// <summary>
        /// Renders each page to an image and places it as a picture in its own Word section, sized
        /// to the page with zero margins, so the Word file holds page pictures rather than editable
        /// text. The page count is the policy's LimitedPages when set, otherwise all pages. Every
        /// exception, including a policy refusal, is rewrapped as a plain Exception with a
        /// translated prefix.
        /// </summary>
        public void ConvertToWord(string inputPath, string outputPath)
        {
            if (!File.Exists(inputPath)) return;

            try
            {
                using Stream inputStream = new FileStream(inputPath, FileMode.Open, FileAccess.Read);
                using PdfLoadedDocument loadedDoc = new(inputStream);
                loadedDoc.EnableMemoryOptimization = true;
                FreemiumDecision decision = _freemiumPolicy.EvaluatePdfInput(FreemiumFeature.ConvertToWord, inputPath, loadedDoc.Pages.Count);
                if (!decision.IsAllowed)
                {
                    throw new InvalidOperationException(decision.UserMessage);
                }

                int pageCount = decision.LimitedPages ?? loadedDoc.Pages.Count;
                // The same stream is read first by the loaded document and then by the converter,
                // so it is rewound; the loaded document is still used afterwards for page sizes.
                inputStream.Position = 0; // Reset for Converter

                using PdfToImageConverter converter = new();
                converter.Load(inputStream);

                using WordDocument wordDoc = new();
                
                // Convert pages to images and add to Word
                for (int i = 0; i < pageCount; i++)
                {
                    // Pages that are not PdfLoadedPage are skipped and produce no section.
                    if (loadedDoc.Pages[i] is PdfLoadedPage loadedPage)
                    {
                        using var imageStream = converter.Convert(i, false, false);
                        
                        IWSection section = wordDoc.AddSection();
                        // The PDF page size in points is used directly as both section size and
                        // picture size, so each picture fills its page exactly.
                        section.PageSetup.PageSize = new SizeF(loadedPage.Size.Width, loadedPage.Size.Height);
                        section.PageSetup.Margins.All = 0;
                        
                        IWParagraph paragraph = section.AddParagraph();
                        IWPicture picture = paragraph.AppendPicture(imageStream);
                        picture.Width = loadedPage.Size.Width;
                        picture.Height = loadedPage.Size.Height;
                    }
                }

                using FileStream outputStream = new(outputPath, FileMode.Create, FileAccess.Write);
                wordDoc.Save(outputStream, FormatType.Docx);
                loadedDoc.Close(true);
            }
            catch (Exception ex)
            {
                throw new Exception(TL("Conversion failed:") + " " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes a copy without the one-based pages named in pattern, as parsed by
        /// ParsePagePattern. A blank or wholly unparsable pattern removes nothing and copies every
        /// page.
        /// </summary>
        public void RemovePages(string inputPath, string outputPath, string pattern, bool overwriteExisting = false)
        {
            if (!File.Exists(inputPath)) throw new FileNotFoundException(TL("Input file not found."), inputPath);

            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PdfLoadedDocument loadedDoc = new(fs);
            loadedDoc.EnableMemoryOptimization = true;
            int totalPages = loadedDoc.Pages.Count;
            FreemiumDecision decision = _freemiumPolicy.EvaluatePdfInput(FreemiumFeature.RemovePages, inputPath, totalPages);
            if (!decision.IsAllowed)
            {
                throw new InvalidOperationException(decision.UserMessage);
            }

            // Parse the pattern
            HashSet<int> pagesToRemove = ParsePagePattern(pattern, totalPages);

            using PdfDocument newDoc = new();
            newDoc.EnableMemoryOptimization = true;
            // Import pages that are not marked for removal
            for (int i = 1; i <= totalPages; i++)
            {
                if (!pagesToRemove.Contains(i))
                {
                    newDoc.ImportPage(loadedDoc, i - 1);
                }
            }

            // Checked before the output stream is opened, so removing every page throws without
            // leaving an empty file.
            if (newDoc.Pages.Count == 0)
            {
                throw new InvalidOperationException(TL("Cannot remove all pages from the PDF. At least one page must remain."));
            }

            ApplyBranding(newDoc);
            using FileStream newFs = new(overwriteExisting ? outputPath : GetUniqueFilePath(outputPath), FileMode.Create, FileAccess.Write);
            newDoc.Save(newFs);
            newDoc.Close(true);
            loadedDoc.Close(true);
        }

        /// <summary>
        /// Parses comma-separated one-based page numbers and ranges into a set, clipping ranges to
        /// 1..totalPages. Out-of-range single numbers and parts that do not parse are dropped
        /// silently. Example with totalPages 12 and "2, 5-7, -1, 10-": {2}, {5, 6, 7}, {1} and {10,
        /// 11, 12}.
        /// </summary>
        private HashSet<int> ParsePagePattern(string pattern, int totalPages)
        {
            HashSet<int> pages = [];

            if (string.IsNullOrWhiteSpace(pattern))
                return pages;

            string[] parts = pattern.Split(',', StringSplitOptions.RemoveEmptyEntries);

            foreach (string part in parts)
            {
                string trimmedPart = part.Trim();
                if (string.IsNullOrEmpty(trimmedPart))
                    continue;

                try
                {
                    // The order of tests matters: a trailing dash is checked first, so "5-" is
                    // open-ended, and a bare "-" trims to an empty string that fails to parse and
                    // adds nothing.
                    if (trimmedPart.EndsWith("-"))
                    {
                        // Open-ended range like "5-"
                        if (int.TryParse(trimmedPart.TrimEnd('-'), out int start))
                        {
                            for (int i = Math.Max(1, start); i <= totalPages; i++)
                            {
                                pages.Add(i);
                            }
                        }
                    }
                    else if (trimmedPart.StartsWith("-"))
                    {
                        // Range from the first page like "-10"
                        if (int.TryParse(trimmedPart.TrimStart('-'), out int end))
                        {
                            // Example: "-10" on a 4-page file adds 1 through 4, while "-0" adds
                            // nothing.
                            for (int i = 1; i <= Math.Min(end, totalPages); i++)
                            {
                                pages.Add(i);
                            }
                        }
                    }
                    else if (trimmedPart.Contains("-"))
                    {
                        // Range like "5-10"
                        string[] rangeParts = trimmedPart.Split('-');
                        // Reversed ranges are accepted, so "10-5" acts as 5-10. A part with two
                        // dashes such as "1-2-3" splits into three pieces and is ignored.
                        if (rangeParts.Length == 2 &&
                            int.TryParse(rangeParts[0], out int start) &&
                            int.TryParse(rangeParts[1], out int end))
                        {
                            int realStart = Math.Max(1, Math.Min(start, end));
                            int realEnd = Math.Min(totalPages, Math.Max(start, end));
                            for (int i = realStart; i <= realEnd; i++)
                            {
                                pages.Add(i);
                            }
                        }
                    }
                    else
                    {
                        // Single page like "5"
                        if (int.TryParse(trimmedPart, out int page) && page >= 1 && page <= totalPages)
                        {
                            pages.Add(page);
                        }
                    }
                }
                catch
                {
                    // Skip invalid patterns
                }
            }

            return pages;
        }

        /// <summary>
        /// Returns the eight document information fields as strings: null text fields become empty,
        /// and dates equal to DateTime.MinValue become empty. There is no existence check, so a
        /// missing file throws from the stream constructor.
        /// </summary>
        public Dictionary<string, string> ReadMetadata(string inputPath)
        {
            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PdfLoadedDocument loadedDoc = new(fs);
            loadedDoc.EnableMemoryOptimization = true;
            PdfDocumentInformation info = loadedDoc.DocumentInformation;

            Dictionary<string, string> metadata = new()
            {
                ["Title"] = info.Title ?? "",
                ["Author"] = info.Author ?? "",
                ["Subject"] = info.Subject ?? "",
                ["Keywords"] = info.Keywords ?? "",
                ["Creator"] = info.Creator ?? "",
                ["Producer"] = info.Producer ?? "",
                // Dates equal to DateTime.MinValue are reported as empty strings.
                ["CreationDate"] = info.CreationDate != DateTime.MinValue
                    ? info.CreationDate.ToString("yyyy-MM-dd HH:mm:ss")
                    : "",
                ["ModificationDate"] = info.ModificationDate != DateTime.MinValue
                    ? info.ModificationDate.ToString("yyyy-MM-dd HH:mm:ss")
                    : ""
            };

            loadedDoc.Close(true);
            return metadata;
        }

        /// <summary>
        /// Writes metadata_&lt;name&gt; into outputDir through SaveMetadataToPath.
        /// </summary>
        public void SaveMetadata(string inputPath, string outputDir, Dictionary<string, string> metadata, bool overwriteExisting = false)
        {
            string outputPath = Path.Combine(outputDir, "metadata_" + Path.GetFileName(inputPath));
            SaveMetadataToPath(inputPath, outputPath, metadata, overwriteExisting);
        }

        /// <summary>
        /// Writes only Title, Author, Subject and Keywords. A key absent from the dictionary clears
        /// that field rather than keeping the old value. Creator, Producer and the dates are left
        /// as they were.
        /// </summary>
        public void SaveMetadataToPath(string inputPath, string outputPath, Dictionary<string, string> metadata, bool overwriteExisting = false)
        {
            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PdfLoadedDocument loadedDoc = new(fs);
            loadedDoc.EnableMemoryOptimization = true;
            FreemiumDecision decision = _freemiumPolicy.EvaluatePdfInput(FreemiumFeature.Metadata, inputPath, loadedDoc.Pages.Count);
            if (!decision.IsAllowed)
            {
                throw new InvalidOperationException(decision.UserMessage);
            }

            PdfDocumentInformation info = loadedDoc.DocumentInformation;

            info.Title = metadata.GetValueOrDefault("Title", "");
            info.Author = metadata.GetValueOrDefault("Author", "");
            info.Subject = metadata.GetValueOrDefault("Subject", "");
            info.Keywords = metadata.GetValueOrDefault("Keywords", "");

            ApplyBranding(loadedDoc);
            using FileStream newFs = new(overwriteExisting ? outputPath : GetUniqueFilePath(outputPath), FileMode.Create, FileAccess.Write);
            loadedDoc.Save(newFs);
            loadedDoc.Close(true);
        }

        /// <summary>
        /// Writes stripped_metadata_&lt;name&gt; into outputDir through StripMetadataToPath.
        /// </summary>
        public void StripMetadata(string inputPath, string outputDir, bool overwriteExisting = false)
        {
            string outputPath = Path.Combine(outputDir, "stripped_metadata_" + Path.GetFileName(inputPath));
            StripMetadataToPath(inputPath, outputPath, overwriteExisting);
        }

        /// <summary>
        /// Blanks the same four fields that SaveMetadataToPath writes; Creator, Producer and the
        /// dates keep their values.
        /// </summary>
        public void StripMetadataToPath(string inputPath, string outputPath, bool overwriteExisting = false)
        {
            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PdfLoadedDocument loadedDoc = new(fs);
            loadedDoc.EnableMemoryOptimization = true;
            FreemiumDecision decision = _freemiumPolicy.EvaluatePdfInput(FreemiumFeature.Metadata, inputPath, loadedDoc.Pages.Count);
            if (!decision.IsAllowed)
            {
                throw new InvalidOperationException(decision.UserMessage);
            }

            PdfDocumentInformation info = loadedDoc.DocumentInformation;

            info.Title = "";
            info.Author = "";
            info.Subject = "";
            info.Keywords = "";

            ApplyBranding(loadedDoc);
            using FileStream newFs = new(overwriteExisting ? outputPath : GetUniqueFilePath(outputPath), FileMode.Create, FileAccess.Write);
            loadedDoc.Save(newFs);
            loadedDoc.Close(true);
        }

        /// <summary>
        /// Resolves uniqueness here because the path-taking overload always creates or overwrites
        /// its target.
        /// </summary>
        public void ReorderPages(string inputPath, string outputDir, int[] pageOrder, bool overwriteExisting = false)
        {
            string outputPath = Path.Combine(outputDir, "reordered_" + Path.GetFileName(inputPath));
            string targetPath = overwriteExisting ? outputPath : GetUniqueFilePath(outputPath);
            ReorderPages(inputPath, targetPath, pageOrder);
        }

        /// <summary>
        /// pageOrder goes unchanged to the library's ReArrange; this method does not validate its
        /// length or indexes.
        /// </summary>
        public void ReorderPages(string inputPath, string outputPath, int[] pageOrder)
        {
            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PdfLoadedDocument loadedDoc = new(fs);
            loadedDoc.EnableMemoryOptimization = true;
            FreemiumDecision decision = _freemiumPolicy.EvaluatePdfInput(FreemiumFeature.Reorder, inputPath, loadedDoc.Pages.Count);
            if (!decision.IsAllowed)
            {
                throw new InvalidOperationException(decision.UserMessage);
            }

            loadedDoc.Pages.ReArrange(pageOrder);

            ApplyBranding(loadedDoc);
            using FileStream newFs = new(outputPath, FileMode.Create, FileAccess.Write);
            loadedDoc.Save(newFs);
            loadedDoc.Close(true);
        }

        /// <summary>
        /// Renders every permitted page to &lt;base&gt;_page&lt;n&gt;.png in outputDir. For
        /// non-premium users the input is first branded and saved to a temp file, and the converter
        /// renders that copy, so the notice appears in the images. Per-page errors are logged and
        /// the loop continues; any other error is logged and rethrown.
        /// </summary>
        public void PdfToImages(string inputPath, string outputDir, bool overwriteExisting = false)
        {
            string logPath = AppStoragePaths.GetAppDataFilePath("debug_log.txt");
            try
            {
                using PdfToImageConverter converter = new();

                Stream? pdfStreamToUse = null;
                PdfLoadedDocument? loadedDoc = null;
                FileStream? baseStream = null;
                string? tempFile = null;

                try
                {
                    // Whether a branded copy is made depends on the license service.
                    // ApplyImageBranding then also checks the policy's RequiresBranding, so text
                    // is drawn only when the user is not premium and the policy requires branding.
                    if (!LicenseService.Current.IsPremium)
                    {
                        baseStream = new FileStream(inputPath, FileMode.Open, FileAccess.Read);
                        loadedDoc = new PdfLoadedDocument(baseStream);
                        loadedDoc.EnableMemoryOptimization = true;
                        ApplyImageBranding(loadedDoc);
                        // GetTempFileName creates an empty file, hence OpenOrCreate; the file is
                        // deleted in the finally block.
                        tempFile = Path.GetTempFileName();
                        using (FileStream tempFs = new(tempFile, FileMode.OpenOrCreate, FileAccess.Write))
                            loadedDoc.Save(tempFs);
                        pdfStreamToUse = new FileStream(tempFile, FileMode.Open, FileAccess.Read);
                    }
                    else
                    {
                        baseStream = new FileStream(inputPath, FileMode.Open, FileAccess.Read);
                        pdfStreamToUse = baseStream;
                    }

                    converter.Load(pdfStreamToUse);
                    // The page count comes from the converter, which for non-premium users has
                    // loaded the branded temp copy.
                    FreemiumDecision decision = _freemiumPolicy.EvaluatePdfInput(FreemiumFeature.PdfToImages, inputPath, converter.PageCount);
                    if (!decision.IsAllowed)
                    {
                        throw new InvalidOperationException(decision.UserMessage);
                    }

                    // LimitedPages caps how many leading pages are rendered. Example: a limit of 3
                    // on a 10-page file writes only page1 to page3.
                    int pageCount = decision.LimitedPages ?? converter.PageCount;
                    for (int i = 0; i < pageCount; i++)
                        {
                            try
                            {
                                Stream img = converter.Convert(i, false, false);
                                if (img.CanSeek)
                                    img.Position = 0;

                                string baseName = Path.GetFileNameWithoutExtension(inputPath);
                                string filename = Path.Combine(outputDir, $"{baseName}_page{i + 1}.png");
                                if (!overwriteExisting)
                                {
                                    filename = GetUniqueFilePath(filename);
                                }

                                // Save as PNG
                                using (FileStream fs = new(filename, FileMode.Create, FileAccess.Write))
                                {
                                    // Use System.Drawing via Image.FromStream to re-encode as PNG
                                    try
                                    {
                                        // Re-encodes through System.Drawing; if decoding fails,
                                        // the converter's bytes are rewound and copied unchanged
                                        // into the .png file.
                                        using (Image img2 = Image.FromStream(img))
                                        {
                                            img2.Save(fs, System.Drawing.Imaging.ImageFormat.Png);
                                        }
                                    }
                                    catch
                                    {
                                        // Fallback—write as-is
                                        if (img.CanSeek) img.Position = 0;
                                        img.CopyTo(fs);
                                        fs.Flush();
                                    }
                                }
                                img.Dispose();
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    File.AppendAllText(logPath, $"[{DateTime.Now}] Error converting page {i}: {ex.Message}\n{ex.StackTrace}\n");
                                }
                                catch { }
                            }
                            finally
                            {
                                // The same forced full collection as in ExtractImages, on page
                                // indexes 0, 5, 10 and so on.
                                if (i % 5 == 0)
                                {
                                    GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);
                                }
                            }
                        }
                }
                finally
                {
                    // For non-premium users the temp stream and the original stream are distinct,
                    // and both are closed before the temp file is deleted. For premium users both
                    // variables refer to one stream, and its second Dispose has no effect.
                    pdfStreamToUse?.Dispose();
                    baseStream?.Dispose();
                    loadedDoc?.Close(true);
                    if (tempFile != null && File.Exists(tempFile))
                    {
                        try { File.Delete(tempFile); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    File.AppendAllText(logPath, $"[{DateTime.Now}] General Error in PdfToImages: {ex.Message}\n{ex.StackTrace}\n");
                }
                catch { }
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Writes numbered_&lt;name&gt; into outputDir, resolving uniqueness here and passing
        /// overwriteExisting true so the name is not suffixed twice.
        /// </summary>
        public void AddPageNumbers(string inputPath, string outputDir, string position, string alignment, int startPage, int startNumber)
        {
            string filename = Path.GetFileName(inputPath);
            string outputPath = GetUniqueFilePath(Path.Combine(outputDir, "numbered_" + filename));
            AddPageNumbers(inputPath, outputPath, position, alignment, startPage, startNumber, overwriteExisting: true);
        }

        /// <summary>
        /// Numbers pages from the one-based page startPage onward, labelled from startNumber;
        /// earlier pages stay unnumbered.
        /// </summary>
        public void AddPageNumbers(string inputPath, string outputPath, string position, string alignment, int startPage, int startNumber, bool overwriteExisting = false)
        {
            if (!File.Exists(inputPath)) return;

            using FileStream fs = new(inputPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using PdfLoadedDocument loadedDoc = new(fs);
            loadedDoc.EnableMemoryOptimization = true;
            FreemiumDecision decision = _freemiumPolicy.EvaluatePdfInput(FreemiumFeature.PageNumbering, inputPath, loadedDoc.Pages.Count);
            if (!decision.IsAllowed)
            {
                throw new InvalidOperationException(decision.UserMessage);
            }

            PdfStandardFont font = new(PdfFontFamily.Helvetica, 10);
            PdfBrush brush = new PdfSolidBrush(Color.Black);

            for (int i = 0; i < loadedDoc.Pages.Count; i++)
            {
                int currentPageNum = i + 1;
                if (currentPageNum < startPage) continue;

                // Example: startPage 3 and startNumber 1 label page 3 as 1 and page 4 as 2, while
                // startPage 1 and startNumber 5 label the first page 5.
                int displayNum = currentPageNum - startPage + startNumber;
                PdfGraphics graphics = loadedDoc.Pages[i].Graphics;
                PdfGraphicsState state = graphics.Save();

                string text = displayNum.ToString();
                SizeF textSize = font.MeasureString(text);
                SizeF pageSize = graphics.ClientSize;

                float x = 0;
                float y = 0;
                float margin = 20;

                // Matching is case-insensitive. Any position other than Top means bottom, and any
                // alignment other than Left or Center means right, so unknown values fall back to
                // bottom-right with a 20-point margin.
                if (position.Equals("Top", StringComparison.OrdinalIgnoreCase))
                    y = margin;
                else
                    y = pageSize.Height - textSize.Height - margin;

                if (alignment.Equals("Left", StringComparison.OrdinalIgnoreCase))
                    x = margin;
                else if (alignment.Equals("Center", StringComparison.OrdinalIgnoreCase))
                    x = (pageSize.Width - textSize.Width) / 2;
                else
                    x = pageSize.Width - textSize.Width - margin;

                graphics.DrawString(text, font, brush, new PointF(x, y));

                graphics.Restore(state);
            }

            // Branding is drawn after the numbers, so the centred notice lies above any
            // bottom-centre number it overlaps.
            ApplyBranding(loadedDoc);
            using FileStream newFs = new(overwriteExisting ? outputPath : GetUniqueFilePath(outputPath), FileMode.Create, FileAccess.Write);
            loadedDoc.Save(newFs);
            loadedDoc.Close(true);
        }
    }
}
