/*
 * Code-behind for the image extraction screen. It builds the XAML tree and attaches responsive
 * layout. The Open Folder click handler opens the view model's completed output folder in the
 * system shell, and does nothing if the view model, path or folder is missing.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using BeldeRia.Avalonia.Services;
using BeldeRia.Core.ViewModels;
using System.Diagnostics;
using System.IO;
using Avalonia;

namespace BeldeRia.Avalonia.Views;

public partial class ExtractImagesView : UserControl
{
    public ExtractImagesView()
    {
        InitializeComponent();

        ResponsiveViewModeHelper.Attach(
            this,
            null);
    }
    private void OpenOutputFolder_Click(
        object? sender,
        RoutedEventArgs e)
    {
        if (DataContext is not ExtractImagesViewModel vm)
            return;

        if (string.IsNullOrWhiteSpace(
            vm.CompletedOutputPath))
        {
            return;
        }

        // The folder is checked when the button is clicked, so a folder removed after extraction
        // is skipped without error.
        if (!Directory.Exists(
            vm.CompletedOutputPath))
        {
            return;
        }

        TryOpenPath(
            vm.CompletedOutputPath);
    }

    private static void TryOpenPath(
        string path)
    {
        try
        {
            // UseShellExecute lets the operating system open a directory path with its default
            // handler, and any exception is swallowed so the click never throws.
            Process.Start(
                new ProcessStartInfo
                {
                    FileName = path,
                    UseShellExecute = true
                });
        }
        catch
        {
        }
    }
}
