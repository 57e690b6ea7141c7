/*
 * Progress states for page removal, from idle through processing to success or error.
 */
namespace BeldeRia.Core.Models;

public enum RemovePagesWorkflowState
{
    Idle,
    Processing,
    Success,
    Error,
}
