/*
 * One file queued for images-to-PDF or OCR: an image, or for OCR also a PDF. Name and size are read
 * from disk when it is built; queue position and selection change while it is shown.
 */
using System;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BeldeRia.Core.Models;

public partial class ImageFileInfo : ObservableObject
{
    public ImageFileInfo(string path)
    {
        var fileInfo = new FileInfo(path);
        FilePath = path;
        FileName = fileInfo.Name;
        FileSizeBytes = fileInfo.Length;
        FileSizeFormatted = PdfFileInfo.FormatFileSize(fileInfo.Length);
        IsPdf = string.Equals(fileInfo.Extension, ".pdf", StringComparison.OrdinalIgnoreCase);
    }

    public string FilePath { get; }
    public string FileName { get; }
    public long FileSizeBytes { get; }
    public string FileSizeFormatted { get; }
    public bool IsPdf { get; }
    public int AddedOrder { get; set; }

    /// <summary>1-based position in the queue as shown.</summary>
    [ObservableProperty]
    private int _orderNumber;

    [ObservableProperty]
    private bool _isSelected;
}
