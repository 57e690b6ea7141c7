/*
 * Renders one page of a PDF, by index, into a preview frame under a width limit, or returns null.
 */
using BeldeRia.Core.Models;

namespace BeldeRia.Core.Abstractions;

public interface IPdfPreviewRenderer
{
    PdfPreviewFrame? RenderPagePreview(string inputPath, int pageIndex, int maxWidth = 280);
}
