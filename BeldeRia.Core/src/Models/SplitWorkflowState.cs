/*
 * Progress states for splitting, from idle through processing to success or error.
 */
namespace BeldeRia.Core.Models;

public enum SplitWorkflowState
{
    Idle,
    Processing,
    Success,
    Error,
}
