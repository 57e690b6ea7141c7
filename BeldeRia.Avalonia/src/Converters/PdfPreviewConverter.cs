/*
 * Produces PDF page preview images for bindings. It renders through the IPdfPreviewRenderer taken
 * from the app's service provider and caches up to 48 bitmaps. Convert picks the file and page
 * from the bound values and asks the renderer for a frame. ToBitmap then either returns the bitmap
 * already cached under the frame's cache key or copies the pixels into a new one. Store and Touch
 * keep the dictionary and recency list in step, evicting and disposing the least recently used
 * bitmap. Any failure returns null, so the bound image shows nothing.
 */
using System.Runtime.InteropServices;
using BeldeRia.Core.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace BeldeRia.Avalonia.Converters;

public class PdfPreviewConverter : IMultiValueConverter
{
    #region Fields

    private const int MaxBitmapCacheEntries = 48;
    private readonly Dictionary<string, Bitmap> _bitmapCache = [];
    private readonly LinkedList<string> _bitmapCacheOrder = [];

    #endregion

    #region Methods

    public object Convert(IList<object?> values, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            // Without the running App there is no service provider, so no renderer can be
            // resolved.
            if (Application.Current is not App app)
            {
                return null!;
            }

            IPdfPreviewRenderer renderer = app.Services.GetRequiredService<IPdfPreviewRenderer>();

            if (values.Count >= 1)
            {
                // A whole-file item previews its first page (index 0), with a larger third
                // argument than the page thumbnails below.
                if (values[0] is PdfFileInfo file)
                {
                    PdfPreviewFrame frame = renderer.RenderPagePreview(file.FilePath, 0, 560);
                    return ToBitmap(frame);
                }
            }

            if (values.Count >= 2)
            {
                // Page thumbnails need the view model as the second value because only it holds
                // the source path; the page number comes from OriginalIndex.
                if (values[0] is PageItem thumb &&
                    values[1] is ReorderViewModel reorderVM)
                {
                    if (string.IsNullOrEmpty(reorderVM.InputPath))
                    {
                        return null!;
                    }

                    PdfPreviewFrame frame = renderer.RenderPagePreview(reorderVM.InputPath, thumb.OriginalIndex, 360);
                    return ToBitmap(frame);
                }
            }

            if (values.Count >= 2)
            {
                if (values[0] is PageItem thumb &&
                    values[1] is RemovePagesViewModel removeVM)
                {
                    if (string.IsNullOrEmpty(removeVM.InputPath))
                    {
                        return null!;
                    }

                    PdfPreviewFrame frame = renderer.RenderPagePreview(removeVM.InputPath, thumb.OriginalIndex, 360);
                    return ToBitmap(frame);
                }
            }

            if (values.Count >= 2)
            {
                if (values[0] is RotatePageItem thumb &&
                    values[1] is RotateViewModel rotateVM)
                {
                    if (string.IsNullOrEmpty(rotateVM.InputPath))
                    {
                        return null!;
                    }

                    PdfPreviewFrame frame = renderer.RenderPagePreview(rotateVM.InputPath, thumb.OriginalIndex, 360);
                    return ToBitmap(frame);
                }
            }

            return null!;
        }
        catch
        {
            return null!;
        }
    }

    private IImage ToBitmap(PdfPreviewFrame frame)
    {
        if (frame == null || frame.Pixels.Length == 0)
        {
            return null!;
        }

        // A cache hit depends only on the renderer's cache key, so the pixel copy is skipped,
        // though the renderer has still produced the frame.
        if (_bitmapCache.TryGetValue(frame.CacheKey, out Bitmap? existing))
        {
            Touch(frame.CacheKey);
            return existing;
        }

        try
        {
            WriteableBitmap bitmap = new(new PixelSize(frame.Width, frame.Height), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Opaque);

            using (ILockedFramebuffer pixels = bitmap.Lock())
            {
                // The copy writes Pixels.Length elements into the framebuffer, so the array must
                // not be larger than the bitmap's buffer; the lock is released before Store runs.
                Marshal.Copy(frame.Pixels, 0, pixels.Address, frame.Pixels.Length);
            }

            Store(frame.CacheKey, bitmap);
            return bitmap;
        }
        catch
        {
            return null!;
        }
    }

    private void Store(string cacheKey, Bitmap bitmap)
    {
        if (_bitmapCache.TryGetValue(cacheKey, out Bitmap? existing))
        {
            existing.Dispose();
            _bitmapCache[cacheKey] = bitmap;
            Touch(cacheKey);
            return;
        }

        _bitmapCache[cacheKey] = bitmap;
        _bitmapCacheOrder.AddFirst(cacheKey);

        // Going past 48 entries removes and disposes the last, least recently used entry until 48
        // remain.
        while (_bitmapCache.Count > MaxBitmapCacheEntries)
        {
            LinkedListNode<string>? oldest = _bitmapCacheOrder.Last;
            if (oldest == null)
            {
                break;
            }

            string oldestKey = oldest.Value;
            if (_bitmapCache.Remove(oldestKey, out Bitmap? oldBitmap))
            {
                oldBitmap.Dispose();
            }

            _bitmapCacheOrder.RemoveLast();
        }
    }

    private void Touch(string cacheKey)
    {
        // Moves an existing key to the front; a missing key, or one that is already first, is left
        // alone.
        LinkedListNode<string>? node = _bitmapCacheOrder.Find(cacheKey);
        if (node == null || node == _bitmapCacheOrder.First)
        {
            return;
        }

        _bitmapCacheOrder.Remove(node);
        _bitmapCacheOrder.AddFirst(node);
    }

    #endregion
}
