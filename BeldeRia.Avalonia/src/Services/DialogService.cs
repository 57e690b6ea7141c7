/*
 * Builds modal dialogs in code for plain messages, merge results and overwrite choices, all
 * through one window factory that places the caller's content above a right-aligned row of
 * buttons. Each public method looks up the desktop main window as owner and wires its button
 * clicks to close the dialog. The dialog is shown modally when an owner exists, or as an ordinary
 * window otherwise. The overwrite prompts hand back the user's choice through a completion source,
 * so they wait for an answer even when there is no owner and the window is not modal.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using BeldeRia.Core.Abstractions;
using System.Diagnostics;
using System.IO;

namespace BeldeRia.Avalonia.Services;

public class DialogService : IDialogService
{
    /// <summary>
    /// Yields the main window only under the classic desktop lifetime; under any other lifetime, or
    /// before a main window is set, it yields null and callers fall back to a non-modal Show.
    /// </summary>
    private Window? GetOwner()
    {
        return global::Avalonia.Application.Current?.ApplicationLifetime
            is global::Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime lifetime
            ? lifetime.MainWindow
            : null;
    }

    private static Window CreateDialogWindow(string title, Control content, params Button[] buttons)
    {
        var buttonPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 10
        };

        // Buttons appear left to right in the order passed, so callers list the rightmost button
        // last.
        foreach (var button in buttons)
            buttonPanel.Children.Add(button);

        // The width is fixed at 460 and the height is sized to the content, so a longer message
        // makes the dialog taller rather than scrolling.
        var window = new Window
        {
            Title = title,
            Width = 460,
            SizeToContent = SizeToContent.Height,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };

        var chrome = new Border
        {
            Padding = new Thickness(24)
        };

        chrome.Child = new StackPanel
        {
            Spacing = 18,
            Children =
            {
                content,
                buttonPanel
            }
        };

        window.Content = chrome;
        return window;
    }

    private async Task ShowSimpleAsync(string title, string message)
    {
        var owner = GetOwner();
        var closeButton = new Button { Content = "Close", MinWidth = 96 };
        var content = new TextBlock
        {
            Text = message,
            TextWrapping = TextWrapping.Wrap
        };
        var dialog = CreateDialogWindow(title, content, closeButton);

        closeButton.Click += (_, _) => dialog.Close();

        // Without an owner, Show returns at once, so this task completes while the dialog is still
        // open.
        if (owner is not null)
            await dialog.ShowDialog(owner);
        else
            dialog.Show();
    }

    public Task ShowInfoAsync(string title, string message) => ShowSimpleAsync(title, message);
    public Task ShowErrorAsync(string title, string message) => ShowSimpleAsync(title, message);

    public async Task ShowSuccessAsync(string title, string message, string? outputPath = null)
    {
        // When an output path is given, the title and message passed in are not shown; the merge
        // result dialog is used instead.
        if (string.IsNullOrWhiteSpace(outputPath))
        {
            await ShowSimpleAsync(title, message);
            return;
        }

        await ShowMergeCompletedAsync(outputPath);
    }

    public async Task ShowMergeCompletedAsync(string outputPath)
    {
        var owner = GetOwner();
        var closeButton = new Button { Content = "Close", MinWidth = 96 };
        var openFolderButton = new Button { Content = "Open Folder", MinWidth = 110 };
        var openFileButton = new Button { Content = "Open File", MinWidth = 96 };

        var content = new StackPanel
        {
            Spacing = 10,
            Children =
            {
                new TextBlock
                {
                    Text = "Merge complete",
                    FontSize = 18,
                    FontWeight = FontWeight.SemiBold
                },
                new TextBlock
                {
                    Text = "Saved to: " + outputPath,
                    TextWrapping = TextWrapping.Wrap
                }
            }
        };

        var dialog = CreateDialogWindow(
            title: "Merge complete",
            content: content,
            buttons: [openFolderButton, openFileButton, closeButton]);

        openFolderButton.Click += (_, _) =>
        {
            // For example, C:\out\merged.pdf gives C:\out; a root path gives null and a bare file
            // name gives empty, and in both cases nothing opens.
            var folder = Path.GetDirectoryName(outputPath);
            if (!string.IsNullOrWhiteSpace(folder))
            {
                // Shell execute lets the OS open the folder with its default handler; without it
                // the path would be started as a program.
                Process.Start(new ProcessStartInfo
                {
                    FileName = folder,
                    UseShellExecute = true
                });
            }
        };

        openFileButton.Click += (_, _) =>
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = outputPath,
                UseShellExecute = true
            });
        };

        closeButton.Click += (_, _) => dialog.Close();

        if (owner is not null)
            await dialog.ShowDialog(owner);
        else
            dialog.Show();
    }

    public async Task<ExistingFileResolution> ConfirmExistingFileAsync(string filePath)
    {
        return await ShowExistingFileDialogAsync(
            "File Already Exists",
            $"The file '{Path.GetFileName(filePath)}' already exists. What would you like to do?");
    }

    public async Task<ExistingFileResolution> ConfirmExistingFilesAsync(string outputFolder, int conflictCount, string samplePath)
    {
        return await ShowExistingFileDialogAsync(
            "Files Already Exist",
            $"{conflictCount} files already exist in the output folder. What would you like to do?");
    }

    private async Task<ExistingFileResolution> ShowExistingFileDialogAsync(string title, string message)
    {
        var owner = GetOwner();

        // Completes exactly once: TrySetResult lets the first of a button click or the window
        // closing win, and later calls are ignored.
        var tcs = new TaskCompletionSource<ExistingFileResolution>();

        var overwriteBtn = new Button { Content = "Overwrite", MinWidth = 96 };
        var copyBtn = new Button { Content = "Save as Copy", MinWidth = 110 };
        var cancelBtn = new Button { Content = "Cancel", MinWidth = 96 };

        var content = new TextBlock
        {
            Text = message,
            TextWrapping = TextWrapping.Wrap
        };

        var dialog = CreateDialogWindow(title, content, overwriteBtn, copyBtn, cancelBtn);

        overwriteBtn.Click += (_, _) =>
        {
            tcs.TrySetResult(ExistingFileResolution.Overwrite);
            dialog.Close();
        };

        copyBtn.Click += (_, _) =>
        {
            tcs.TrySetResult(ExistingFileResolution.SaveAsCopy);
            dialog.Close();
        };

        cancelBtn.Click += (_, _) =>
        {
            tcs.TrySetResult(ExistingFileResolution.Cancel);
            dialog.Close();
        };

        // Closing through the title bar reports Cancel; after a button click the result is already
        // set, so this call changes nothing.
        dialog.Closed += (_, _) => tcs.TrySetResult(ExistingFileResolution.Cancel);

        if (owner is not null)
            await dialog.ShowDialog(owner);
        else
            dialog.Show();

        // Awaiting the completion source rather than the show call keeps the owner-less path
        // waiting for the user's choice.
        return await tcs.Task;
    }
}
