/*
 * Answers to the existing-file prompts: abort, replace the file, or save as a copy.
 */
namespace BeldeRia.Core.Abstractions;

public enum ExistingFileResolution
{
    Cancel,
    Overwrite,
    SaveAsCopy,
}
