/*
 * Progress states for page rotation, from idle through processing to success or error.
 */
namespace BeldeRia.Core.Models;

public enum RotateWorkflowState
{
    Idle,
    Processing,
    Success,
    Error,
}
