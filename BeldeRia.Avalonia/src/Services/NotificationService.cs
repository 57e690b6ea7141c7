/*
 * Shows short-lived toasts in the top-right corner of a window once a visual inside that window
 * has been registered as host. Until SetHost finds a top level, every Success, Error and Info call
 * is silently dropped. A success toast can also open the output file's folder when clicked.
 */
using Avalonia.Controls.Notifications;
using BeldeRia.Core.Abstractions;
using System.Diagnostics;
using System.IO;

namespace BeldeRia.Avalonia.Services;

public class NotificationService : INotificationService
{
    private WindowNotificationManager? _notificationManager;

    /// <summary>
    /// Each successful call replaces the manager; a host not yet in a window gives no top level and
    /// leaves the previous manager in place.
    /// </summary>
    public void SetHost(global::Avalonia.Visual host)
    {
        var topLevel = global::Avalonia.Controls.TopLevel.GetTopLevel(host);
        if (topLevel is not null)
        {
            // At most three toasts are shown at once.
            _notificationManager = new WindowNotificationManager(topLevel)
            {
                Position = NotificationPosition.TopRight,
                MaxItems = 3
            };
        }
    }

    public void Success(string message, string title = "Success", string? outputPath = null)
    {
        _notificationManager?.Show(new Notification(
            title: title,
            message: message,
            type: NotificationType.Success,
            onClick: () =>
            {
                // Clicking does nothing without an output path; with one, its parent folder opens
                // through the shell.
                if (outputPath != null)
                {
                    var folder = Path.GetDirectoryName(outputPath);
                    if (!string.IsNullOrEmpty(folder))
                    {
                        Process.Start(new ProcessStartInfo(folder)
                        {
                            UseShellExecute = true,
                            Verb = "open"
                        });
                    }
                }
            }));
    }

    public void Error(string message, string title = "Error")
    {
        _notificationManager?.Show(new Notification(
            title: title,
            message: message,
            type: NotificationType.Error));
    }

    public void Info(string message, string title = "Information")
    {
        _notificationManager?.Show(new Notification(
            title: title,
            message: message,
            type: NotificationType.Information));
    }
}
