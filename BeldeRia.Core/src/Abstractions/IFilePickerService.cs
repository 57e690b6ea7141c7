/*
 * Defines asynchronous pickers for files, folders and save targets; the multi-pick calls return
 * lists and the single picks return a nullable path.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BeldeRia.Core.Abstractions;

public interface IFilePickerService
{
    Task<IReadOnlyList<string>> PickPdfFilesAsync();
    Task<IReadOnlyList<string>> PickImageFilesAsync();
    Task<IReadOnlyList<string>> PickOcrSourceFilesAsync();
    Task<string?> PickPdfFileAsync();
    Task<string?> PickFolderAsync(string? suggestedStartLocation = null);
    /// <summary>
    /// The start location and title are optional hints, and both save pickers take the same set of
    /// parameters.
    /// </summary>
    Task<string?> PickSavePdfFileAsync(string suggestedFileName, string? suggestedStartLocation = null, string title = "Save PDF");
    Task<string?> PickSaveDocxFileAsync(string suggestedFileName, string? suggestedStartLocation = null, string title = "Save Word Document");
}
