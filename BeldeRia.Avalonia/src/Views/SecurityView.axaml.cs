/*
 * Code-behind for the PDF security screen. It hooks a width-driven layout change onto the settings
 * grid, and handles the completion card's Open Folder and Open File buttons. Both buttons read the
 * view model's completed output path, check that it exists on disk, and hand it to the operating
 * system shell.
 */
using System.Diagnostics;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using BeldeRia.Avalonia.Services;
using BeldeRia.Core.ViewModels;

namespace BeldeRia.Avalonia.Views;

public partial class SecurityView : UserControl
{
    public SecurityView()
    {
        InitializeComponent();

        // This must run after InitializeComponent, because the grid and panel fields are filled
        // from the markup there.
        ResponsiveViewModeHelper.Attach(
            this,
            width => ResponsiveViewModeHelper.ApplySecurity(
                ResponsiveSecurityGrid,
                ResponsiveSecuritySecondaryPanel,
                width));
    }

    private void OpenOutputFolder_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SecurityViewModel viewModel
            || string.IsNullOrWhiteSpace(viewModel.CompletedOutputPath))
        {
            return;
        }

        // For a root or bare path this can return null or empty, which the next check catches.
        var folder = Path.GetDirectoryName(viewModel.CompletedOutputPath);
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
        {
            return;
        }

        TryOpenPath(folder);
    }

    private void OpenOutputFile_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not SecurityViewModel viewModel
            || string.IsNullOrWhiteSpace(viewModel.CompletedOutputPath)
            || !File.Exists(viewModel.CompletedOutputPath))
        {
            return;
        }

        TryOpenPath(viewModel.CompletedOutputPath);
    }

    private static void TryOpenPath(string path)
    {
        try
        {
            // UseShellExecute lets the shell open a folder or document with its default handler
            // instead of running it as a program.
            Process.Start(new ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = true
            });
        }
        catch
        {
            // Ignore failures to open the path.
        }
    }
}
