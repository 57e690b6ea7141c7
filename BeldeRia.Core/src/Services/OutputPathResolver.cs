/*
 * Decides where to write output when a target already exists, asking the user through the dialog
 * service only when there is a clash. A single file can be overwritten or redirected to a unique
 * copy name. A batch gets one decision for every file, and choosing SaveAsCopy there only reports
 * no overwrite, which leaves the caller to pick the copy names.
 */
using System.IO;
using System.Linq;
using BeldeRia.Core.Abstractions;

namespace BeldeRia.Core.Services;

public readonly record struct OutputPathResolution(string Path, bool OverwriteExisting, bool IsCancelled);

public readonly record struct OutputBatchResolution(bool OverwriteExisting, bool IsCancelled);

public static class OutputPathResolver
{
    /// <summary>
    /// No dialog appears when the file is absent; any choice other than Overwrite or SaveAsCopy
    /// counts as cancel and keeps the original path.
    /// </summary>
    public static async Task<OutputPathResolution> ResolveAsync(IDialogService dialogs, string outputPath)
    {
        if (!File.Exists(outputPath))
        {
            return new OutputPathResolution(outputPath, false, false);
        }

        ExistingFileResolution resolution = await dialogs.ConfirmExistingFileAsync(outputPath);
        return resolution switch
        {
            ExistingFileResolution.Overwrite => new OutputPathResolution(outputPath, true, false),
            ExistingFileResolution.SaveAsCopy => new OutputPathResolution(PdfService.GetUniqueFilePath(outputPath), false, false),
            _ => new OutputPathResolution(outputPath, false, true)
        };
    }

    public static async Task<OutputBatchResolution> ResolveBatchAsync(
        IDialogService dialogs,
        IEnumerable<string> outputPaths,
        string outputFolder)
    {
        // Only files already on disk count, and paths that differ only in letter case are merged,
        // so the count reflects distinct clashes.
        var existingOutputs = outputPaths
            .Where(File.Exists)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (existingOutputs.Count == 0)
        {
            return new OutputBatchResolution(false, false);
        }

        // The dialog receives the folder, the number of clashes and the first clashing path as an
        // example.
        ExistingFileResolution resolution = await dialogs.ConfirmExistingFilesAsync(outputFolder, existingOutputs.Count, existingOutputs[0]);
        return resolution switch
        {
            ExistingFileResolution.Overwrite => new OutputBatchResolution(true, false),
            ExistingFileResolution.SaveAsCopy => new OutputBatchResolution(false, false),
            _ => new OutputBatchResolution(false, true)
        };
    }
}
