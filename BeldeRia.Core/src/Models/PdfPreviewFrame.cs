/*
 * Holds one rendered page preview: a cache key, the pixel size, the row stride and a raw pixel
 * buffer.
 */
namespace BeldeRia.Core.Models;

public sealed record PdfPreviewFrame(string CacheKey, int Width, int Height, int Stride, byte[] Pixels);
