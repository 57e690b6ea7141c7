/*
 * Code-behind for the page-numbering screen: it sets up the responsive settings grid and lets the
 * finished-file buttons hand CompletedOutputPath, read from the bound PageNumberViewModel, to the
 * operating system's shell. Handlers do nothing when the view model is absent or the path is
 * missing.
 */
using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using BeldeRia.Avalonia.Services;
using BeldeRia.Core.ViewModels;

namespace BeldeRia.Avalonia.Views;

public partial class PageNumberView : UserControl
{
    public PageNumberView()
    {
        InitializeComponent();
        // Must follow InitializeComponent, which assigns the named ResponsiveLabelFormGrid field
        // used by this width callback.
        ResponsiveViewModeHelper.Attach(this, width => ResponsiveViewModeHelper.ApplyLabelForm(ResponsiveLabelFormGrid, width));
    }

    private void OpenOutputFolder_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not PageNumberViewModel viewModel || string.IsNullOrWhiteSpace(viewModel.CompletedOutputPath))
        {
            return;
        }

        var folder = Path.GetDirectoryName(viewModel.CompletedOutputPath);
        // GetDirectoryName gives null or empty for a root or bare file name, so those are skipped.
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
        {
            return;
        }

        TryOpenPath(folder);
    }

    private void OpenOutputFile_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not PageNumberViewModel viewModel ||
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
            // UseShellExecute hands the path to the shell, which opens folders and documents
            // rather than only executables.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = true
            });
        }
        catch
        {
            // Ignore OS handoff failures; the saved path and in-app status remain visible.
        }
    }
}
