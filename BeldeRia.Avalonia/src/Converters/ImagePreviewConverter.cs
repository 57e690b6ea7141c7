/*
 * Turns an image-file item into a preview bitmap and keeps up to 48 decoded bitmaps keyed by file
 * path. Convert checks the path, then either reuses a cached bitmap and moves its key to the front
 * of the recency list, or decodes the file and hands it to Store. Store inserts the key and evicts
 * from the back of the list. The dictionary and the linked list must always hold the same keys.
 */
namespace BeldeRia.Avalonia.Converters;

public class ImagePreviewConverter : IValueConverter
{
    #region Fields

    private const int MaxBitmapCacheEntries = 48;
    /// <summary>
    /// The cache owns every bitmap here and disposes it when it is evicted or replaced.
    /// </summary>
    private readonly Dictionary<string, Bitmap> _bitmapCache = [];
    private readonly LinkedList<string> _bitmapCacheOrder = [];

    #endregion

    #region Methods

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            ImageFileInfo? image = value as ImageFileInfo;
            if (image == null)
            {
                return null!;
            }

            if (string.IsNullOrWhiteSpace(image.FilePath) ||
                !File.Exists(image.FilePath))
            {
                return null!;
            }

            if (_bitmapCache.TryGetValue(image.FilePath, out Bitmap? existing))
            {
                Touch(image.FilePath);
                return existing;
            }

            // Decoding errors fall to the catch below and give null rather than an exception in
            // the binding.
            Bitmap bitmap = new(image.FilePath);
            Store(image.FilePath, bitmap);
            return bitmap;
        }
        catch
        {
            return null!;
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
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

        // Example: inserting a 49th key makes Count 49, so the last, least recently used key is
        // removed and its bitmap disposed, leaving 48.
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
