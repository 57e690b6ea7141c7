/*
 * Defines fire-and-forget notifications; unlike the dialog service, these calls return nothing to
 * await.
 */
namespace BeldeRia.Core.Abstractions;

public interface INotificationService
{
    void Success(string message, string title = "Success", string? outputPath = null);

    void Error(string message, string title = "Error");

    void Info(string message, string title = "Information");
}
