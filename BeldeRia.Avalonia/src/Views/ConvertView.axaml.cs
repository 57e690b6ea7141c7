/*
 * Handles the success area's Open Folder and Open File buttons by taking CompletedOutputPath from
 * the bound ConvertViewModel and passing it to the operating system shell. Each handler returns
 * silently if the context is another type or the path is blank or missing.
 */
using System.Diagnostics;
using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using BeldeRia.Avalonia.Services;
using BeldeRia.Core.ViewModels;

namespace BeldeRia.Avalonia.Views;

public partial class ConvertView : UserControl
{
    public ConvertView()
    {
        InitializeComponent();
        ResponsiveViewModeHelper.Attach(this, null);
    }

    private void OpenOutputFolder_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ConvertViewModel viewModel || string.IsNullOrWhiteSpace(viewModel.CompletedOutputPath))
            return;

        // A path that is itself a folder opens directly, while a file path such as C:\out\a.docx
        // opens C:\out.
        var path = Directory.Exists(viewModel.CompletedOutputPath)
            ? viewModel.CompletedOutputPath
            : Path.GetDirectoryName(viewModel.CompletedOutputPath);

        // The directory name can be null for a root path.
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            return;

        TryOpenPath(path);
    }

    private void OpenOutputFile_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ConvertViewModel viewModel ||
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
            // UseShellExecute makes the shell open the path with its default application instead
            // of running it as a program.
            Process.Start(new ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = true,
            });
        }
        catch
        {
            // Ignore launch failures; the action area still lets the user retry manually.
        }
    }
}
