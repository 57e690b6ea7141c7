/*
 * Code-behind for the rotation screen: the constructor makes the grid switch between its pane
 * layouts as the width changes, and both click handlers read the view model's completed output
 * path, check that it exists on disk, and pass it to the operating system to open.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using BeldeRia.Core.ViewModels;
using BeldeRia.Avalonia.Services;

namespace BeldeRia.Avalonia.Views;

public partial class RotateView : UserControl
{
    public RotateView()
    {
        BuildLayout();

        // The callback reads ResponsiveTwoPaneGrid, which BuildLayout registers, so this call
        // must follow it.
        ResponsiveViewModeHelper.Attach(this,
            width => ResponsiveViewModeHelper.ApplyTwoPane(ResponsiveTwoPaneGrid, width));
    }

    private Grid ResponsiveTwoPaneGrid => this.FindControl<Grid>("ResponsiveTwoPaneGrid");

    private void OpenOutputFolder_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not RotateViewModel vm)
            return;

        if (string.IsNullOrWhiteSpace(vm.CompletedOutputPath))
            return;

        // For example, "C:\out\a.pdf" gives "C:\out"; a root path gives null, which the next check
        // rejects.
        var folder = System.IO.Path.GetDirectoryName(vm.CompletedOutputPath);

        if (string.IsNullOrWhiteSpace(folder) || !System.IO.Directory.Exists(folder))
            return;

        TryOpenPath(folder);
    }

    private void OpenOutputFile_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not RotateViewModel vm)
            return;

        if (string.IsNullOrWhiteSpace(vm.CompletedOutputPath) || !System.IO.File.Exists(vm.CompletedOutputPath))
            return;

        TryOpenPath(vm.CompletedOutputPath);
    }

    private static void TryOpenPath(string path)
    {
        try
        {
            // With UseShellExecute the shell opens the file or folder in its default program
            // instead of running the path as an executable.
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo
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
