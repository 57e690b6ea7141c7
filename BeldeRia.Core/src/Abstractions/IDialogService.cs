/*
 * Defines awaitable dialogs that show messages and ask what to do when an output file already
 * exists.
 */
using System.Threading.Tasks;

namespace BeldeRia.Core.Abstractions;

public interface IDialogService
{
    Task ShowInfoAsync(string title, string message);
    Task ShowErrorAsync(string title, string message);
    Task ShowSuccessAsync(string title, string message, string? outputPath = null);
    Task ShowMergeCompletedAsync(string outputPath);
    Task<ExistingFileResolution> ConfirmExistingFileAsync(string filePath);
    /// <summary>
    /// One prompt covers a whole batch, where conflictCount gives how many files clash in
    /// outputFolder and samplePath shows one of them.
    /// </summary>
    Task<ExistingFileResolution> ConfirmExistingFilesAsync(string outputFolder, int conflictCount, string samplePath);
}
