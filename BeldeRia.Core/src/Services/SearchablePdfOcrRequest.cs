/*
 * What an OCR engine turns into a searchable PDF: a PDF with one page per prepared page image, and
 * those images in page order.
 */
using System.Collections.Generic;

namespace BeldeRia.Core.Services;

public sealed record SearchablePdfOcrRequest(string InputPdfPath, IReadOnlyList<string> PreparedPageImagePaths);
