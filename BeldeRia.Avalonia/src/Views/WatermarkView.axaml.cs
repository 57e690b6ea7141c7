/*
 * Code-behind for the watermark screen: it sets up responsive layout and handles the success
 * panel's two buttons, which open the finished copy or its folder through the OS shell.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using BeldeRia.Avalonia.Services;
using BeldeRia.Core.ViewModels;
using System.Diagnostics;
using System.IO;

namespace BeldeRia.Avalonia.Views;

public partial class WatermarkView : UserControl
{
    public WatermarkView()
    {
        InitializeComponent();
        ResponsiveViewModeHelper.Attach(this);
    }

    private void OpenOutputFolder_Click(object? sender, RoutedEventArgs e)
    {
        // Does nothing unless the bound view model has recorded a completed output path.
        if (DataContext is not WatermarkViewModel vm || string.IsNullOrWhiteSpace(vm.CompletedOutputPath))
            return;

        var folder = Path.GetDirectoryName(vm.CompletedOutputPath);

        // Also returns if the folder was removed after the watermark finished.
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            return;

        TryOpenPath(folder);
    }

    private void OpenOutputFile_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not WatermarkViewModel vm)
            return;

        if (string.IsNullOrWhiteSpace(vm.CompletedOutputPath) || !File.Exists(vm.CompletedOutputPath))
            return;

        TryOpenPath(vm.CompletedOutputPath);
    }

    /// <summary>
    /// Shell execution opens folders in the file browser and PDFs in the default viewer; any launch
    /// failure is swallowed.
    /// </summary>
    private static void TryOpenPath(string path)
    {
        try
        {
            Process.Start(new ProcessStartInfo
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
