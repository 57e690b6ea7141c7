/*
 * Wraps the main window's storage provider to run native open, folder and save pickers, and turns
 * the chosen items into local file-system paths. Every method first looks up the provider. If
 * there is none, it returns an empty list or null, the same result a cancelled picker gives, so
 * callers treat both cases alike. Open pickers filter by file patterns. Save pickers also set a
 * default extension and MIME type; they and the folder picker start in the suggested folder when
 * one can be resolved.
 */
using Avalonia.Platform.Storage;
using BeldeRia.Core.Abstractions;

namespace BeldeRia.Avalonia.Services;

public class FilePickerService : IFilePickerService
{
    /// <summary>
    /// Null when the app is not running under the classic desktop lifetime or no main window exists
    /// yet.
    /// </summary>
    private IStorageProvider? GetStorageProvider()
    {
        return global::Avalonia.Application.Current?.ApplicationLifetime
            is global::Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime lifetime
            ? lifetime.MainWindow?.StorageProvider
            : null;
    }

    public async Task<IReadOnlyList<string>> PickPdfFilesAsync()
    {
        var sp = GetStorageProvider();
        if (sp is null) return Array.Empty<string>();

        var files = await sp.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select PDF Files",
            AllowMultiple = true,
            FileTypeFilter = new[]
            {
                    new FilePickerFileType("PDF Files")
                    {
                        Patterns = new[] { "*.pdf" }
                    }
                }
        });

        // LocalPath turns each picked item's file URI into a plain OS path; a cancelled picker
        // gives an empty list here.
        return files.Select(f => f.Path.LocalPath).ToList();
    }

    public async Task<IReadOnlyList<string>> PickImageFilesAsync()
    {
        var storageProvider = GetStorageProvider();
        if (storageProvider is null) return Array.Empty<string>();

        // The built-in all-images file type supplies the filter, instead of an explicit pattern
        // list like the other pickers use.
        var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select Image Files",
            AllowMultiple = true,
            FileTypeFilter = new[] { FilePickerFileTypes.ImageAll }
        });

        return files.Select(f => f.Path.LocalPath).ToList();
    }

    public async Task<IReadOnlyList<string>> PickOcrSourceFilesAsync()
    {
        var storageProvider = GetStorageProvider();
        if (storageProvider is null) return Array.Empty<string>();

        var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select Images or PDF Files",
            AllowMultiple = true,
            FileTypeFilter = new[]
            {
            new FilePickerFileType("PDF and Image Files")
            {
                // One combined filter, so PDFs and images can be chosen together in a single
                // selection.
                Patterns = new[] { "*.pdf", "*.png", "*.jpg", "*.jpeg", "*.bmp", "*.gif", "*.tif", "*.tiff", "*.webp" }
            }
        }
        });

        return files.Select(f => f.Path.LocalPath).ToList();
    }

    public async Task<string?> PickPdfFileAsync()
    {
        var sp = GetStorageProvider();
        if (sp is null) return null;

        var files = await sp.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select PDF File",
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                    new FilePickerFileType("PDF Files")
                    {
                        Patterns = new[] { "*.pdf" }
                    }
                }
        });

        // AllowMultiple is false, so at most one item comes back; FirstOrDefault yields null on
        // cancel.
        return files.FirstOrDefault()?.Path.LocalPath;
    }

    public async Task<string?> PickFolderAsync(string? suggestedStartLocation = null)
    {
        var sp = GetStorageProvider();
        if (sp is null) return null;

        IStorageFolder? startLocation = null;

        // Same start-folder rule as the save pickers.
        if (!string.IsNullOrWhiteSpace(suggestedStartLocation) &&
            Uri.TryCreate(suggestedStartLocation, UriKind.Absolute, out var uri))
        {
            startLocation = await sp.TryGetFolderFromPathAsync(uri);
        }

        var options = new FolderPickerOpenOptions
        {
            Title = "Select Folder",
            AllowMultiple = false,
            SuggestedStartLocation = startLocation
        };

        IReadOnlyList<IStorageFolder> folders;
        try
        {
            folders = await sp.OpenFolderPickerAsync(options);
        }
        catch (ArgumentException)
        {
            // A typed folder that doesn't exist can't become a storage folder: no path, as on cancel.
            return null;
        }

        // Null when the dialog is cancelled or nothing is chosen.
        return folders.FirstOrDefault()?.Path.LocalPath;
    }

    public async Task<string?> PickSavePdfFileAsync(
     string suggestedFileName,
     string? suggestedStartLocation = null,
     string title = "Save PDF")
    {
        var sp = GetStorageProvider();
        if (sp is null) return null;

        IStorageFolder? startLocation = null;

        // The start folder is used only when the string parses as an absolute URI and the provider
        // resolves it; otherwise it stays null and the platform picks the initial folder.
        if (!string.IsNullOrWhiteSpace(suggestedStartLocation) &&
            Uri.TryCreate(suggestedStartLocation, UriKind.Absolute, out var uri))
        {
            startLocation = await sp.TryGetFolderFromPathAsync(uri);
        }

        // Both a pattern and a MIME type are given, so the single file-type choice can be matched
        // by extension or by MIME type.
        var options = new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = suggestedFileName,
            DefaultExtension = "pdf",
            ShowOverwritePrompt = true,
            SuggestedStartLocation = startLocation,
            FileTypeChoices = new[]
            {
            new FilePickerFileType("PDF Files")
            {
                Patterns = new[] { "*.pdf" },
                MimeTypes = new[] { "application/pdf" }
            }
        }
        };

        var file = await sp.SaveFilePickerAsync(options);
        // Null when the save dialog is cancelled.
        return file?.Path.LocalPath;
    }

    public async Task<string?> PickSaveDocxFileAsync(
     string suggestedFileName,
     string? suggestedStartLocation = null,
     string title = "Save Word Document")
    {
        var sp = GetStorageProvider();
        if (sp is null) return null;

        IStorageFolder? startLocation = null;

        // Same start-folder rule as the PDF save picker: it is used only if the string parses as
        // an absolute URI and resolves to a folder.
        if (!string.IsNullOrWhiteSpace(suggestedStartLocation) &&
            Uri.TryCreate(suggestedStartLocation, UriKind.Absolute, out var uri))
        {
            startLocation = await sp.TryGetFolderFromPathAsync(uri);
        }

        // Mirrors the PDF save options, using the .docx extension and its Office Open XML MIME
        // type.
        var options = new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = suggestedFileName,
            DefaultExtension = "docx",
            ShowOverwritePrompt = true,
            SuggestedStartLocation = startLocation,
            FileTypeChoices = new[]
            {
            new FilePickerFileType("Word Documents")
            {
                Patterns = new[] { "*.docx" },
                MimeTypes = new[] { "application/vnd.openxmlformats-officedocument.wordprocessingml.document" }
            }
        }
        };

        var file = await sp.SaveFilePickerAsync(options);
        return file?.Path.LocalPath;
    }
}
