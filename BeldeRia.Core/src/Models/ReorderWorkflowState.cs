/*
 * Progress states for page reordering, from idle through processing to success or error.
 */
namespace BeldeRia.Core.Models;

public enum ReorderWorkflowState
{
    Idle,
    Processing,
    Success,
    Error,
}
