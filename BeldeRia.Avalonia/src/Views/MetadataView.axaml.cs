/*
 * Code-behind for the metadata screen. It re-lays the form grid when the width changes. Its two
 * click handlers take the finished output path from the bound view model, check that it exists on
 * disk, and hand it to the shell to open.
 */
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Interactivity;
using BeldeRia.Avalonia.Services;
using BeldeRia.Core.ViewModels;

namespace BeldeRia.Avalonia.Views;

public partial class MetadataView : UserControl
{
    public MetadataView()
    {
        InitializeComponent();

        // The callback passes each reported width to ApplyLabelForm for the editable-fields grid.
        ResponsiveViewModeHelper.Attach(this, width =>
        {
            ResponsiveViewModeHelper.ApplyLabelForm(ResponsiveLabelFormGrid, width);
        });
    }

    private void OpenOutputFolder_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MetadataViewModel vm || string.IsNullOrWhiteSpace(vm.CompletedOutputPath))
            return;

        var folder = Path.GetDirectoryName(vm.CompletedOutputPath);
        // If the path has no directory part, or the folder no longer exists, the click does
        // nothing.
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            return;

        TryOpenPath(folder);
    }

    private void OpenOutputFile_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MetadataViewModel vm ||
            string.IsNullOrWhiteSpace(vm.CompletedOutputPath) ||
            !File.Exists(vm.CompletedOutputPath))
            return;

        TryOpenPath(vm.CompletedOutputPath);
    }

    private static void TryOpenPath(string path)
    {
        try
        {
            // UseShellExecute lets the operating system pick the app for a folder or PDF, rather
            // than trying to run the path as a program.
            Process.Start(new ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = true
            });
        }
        catch
        {
            // Opening the output is a convenience action.
        }
    }
}
