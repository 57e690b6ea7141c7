/*
 * Code-behind for the split screen that turns on responsive layout and opens the finished output
 * folder in the system shell from the completion card's button.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using BeldeRia.Avalonia.Services;
using BeldeRia.Core.ViewModels;
using System.Diagnostics;
using System.IO;

namespace BeldeRia.Avalonia.Views;

public partial class SplitView : UserControl
{
    public SplitView()
    {
        InitializeComponent();
        ResponsiveViewModeHelper.Attach(this);
    }

    private void OpenOutputFolder_Click(object sender, RoutedEventArgs e)
    {
        // Returns early unless a split finished with an output path that still exists on disk.
        if (DataContext is not SplitViewModel vm || string.IsNullOrWhiteSpace(vm.CompletedOutputPath) || !Directory.Exists(vm.CompletedOutputPath))
            return;
        TryOpenPath(vm.CompletedOutputPath);
    }

    private static void TryOpenPath(string path)
    {
        try
        {
            // Shell execute hands the folder path to the operating system to open.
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
