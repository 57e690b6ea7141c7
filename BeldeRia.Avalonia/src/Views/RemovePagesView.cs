/*
 * Lets the user open a finished job's saved file or its folder. The constructor hooks the two-pane
 * layout to window width changes. Each click handler reads the output path from the bound view
 * model, returns silently if the file or folder is missing, and otherwise passes it to the shell.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using BeldeRia.Avalonia.Services;
using BeldeRia.Core.ViewModels;
using System.Diagnostics;
using System.IO;

namespace BeldeRia.Avalonia.Views;

public partial class RemovePagesView : UserControl
{
    public RemovePagesView()
    {
        BuildLayout();
        // handledEventsToo lets this handler still see presses that a child, such as the row's
        // button, has already handled.
        AddHandler(InputElement.PointerPressedEvent, OnPagePointerPressed, handledEventsToo: true);

        // Each width handed to this callback is reapplied to the two-pane grid.
        ResponsiveViewModeHelper.Attach(this, width =>
        {
            ResponsiveViewModeHelper.ApplyTwoPane(
                ResponsiveTwoPaneGrid,
                width);
        });
    }

    private Grid ResponsiveTwoPaneGrid => this.FindControl<Grid>("ResponsiveTwoPaneGrid");

    private void OpenOutputFolder_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not RemovePagesViewModel viewModel ||
            string.IsNullOrWhiteSpace(viewModel.CompletedOutputPath))
        {
            return;
        }

        // For "C:\out\doc.pdf" this yields "C:\out"; a bare file name gives an empty directory,
        // which the next check rejects.
        var directory = Path.GetDirectoryName(viewModel.CompletedOutputPath);

        if (string.IsNullOrWhiteSpace(directory) ||
            !Directory.Exists(directory))
        {
            return;
        }

        TryOpenPath(directory);
    }

    private void OpenOutputFile_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not RemovePagesViewModel viewModel ||
            string.IsNullOrWhiteSpace(viewModel.CompletedOutputPath) ||
            !File.Exists(viewModel.CompletedOutputPath))
        {
            return;
        }

        TryOpenPath(viewModel.CompletedOutputPath);
    }

    private static void TryOpenPath(string path)
    {
        try
        {
            // UseShellExecute lets the operating system choose the default handler for a document
            // or folder.
            Process.Start(new ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = true
            });
        }
        catch
        {
            // External open failures should remain non-blocking for the user.
        }
    }
}
