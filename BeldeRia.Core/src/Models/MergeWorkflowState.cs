/*
 * Progress states for the merge tool, from idle through processing to success or error.
 */
namespace BeldeRia.Core.Models;

public enum MergeWorkflowState
{
    Idle,
    Processing,
    Success,
    Error,
}
