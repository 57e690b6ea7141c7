/*
 * A shared four-stage state with the same values as the per-tool workflow enums.
 */
namespace BeldeRia.Core.Models;

public enum ToolWorkflowState
{
    Idle,
    Processing,
    Success,
    Error,
}
