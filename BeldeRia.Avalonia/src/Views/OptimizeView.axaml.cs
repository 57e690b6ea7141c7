/*
 * Code-behind for the optimize page that opens the finished file or its folder through the system
 * shell and keeps the view model's Ghostscript status current. Attaching to the visual tree hooks
 * the host window's Activated event and runs one refresh. Detaching unhooks that event. Every
 * refresh passes showNotification false, so focusing the window shows no notification.
 */
using CommunityToolkit.Mvvm.Input;
using BeldeRia.Avalonia.Services;
using BeldeRia.Core.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Diagnostics;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace BeldeRia.Avalonia.Views;

public partial class OptimizeView : UserControl
{
    /// <summary>
    /// Kept from attach time so detach unsubscribes from the same window it subscribed to.
    /// </summary>
    private Window? _window;
    public OptimizeView()
    {
        InitializeComponent();
        ResponsiveViewModeHelper.Attach(this);

        AttachedToVisualTree += OnAttachedToVisualTree;
        DetachedFromVisualTree += OnDetachedFromVisualTree;
    }

    private void OpenOutputFolder_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not OptimizeViewModel vm ||
            string.IsNullOrWhiteSpace(vm.CompletedOutputPath))
        {
            return;
        }

        // A root or bare path can yield null or empty here, and then nothing is launched.
        var folder = Path.GetDirectoryName(vm.CompletedOutputPath);

        if (!string.IsNullOrWhiteSpace(folder) &&
            Directory.Exists(folder))
        {
            // UseShellExecute lets the operating system open a directory or file with its default
            // application; a failed launch is ignored, so the page stays open.
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = folder,
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
            catch
            {
            }
        }
    }

    private void OpenOutputFile_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not OptimizeViewModel vm ||
            string.IsNullOrWhiteSpace(vm.CompletedOutputPath))
        {
            return;
        }

        if (File.Exists(vm.CompletedOutputPath))
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = vm.CompletedOutputPath,
                    UseShellExecute = true,
                    Verb = "open"
                });
            }
            catch
            {
            }
        }
    }
    private void OnAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        // A top level that is not a Window gets no activation hook but still gets the single
        // refresh below.
        _window = TopLevel.GetTopLevel(this) as Window;

        if (_window is not null)
        {
            _window.Activated += OnWindowActivated;
        }

        RefreshGhostscriptStatusSilently();
    }

    private void OnDetachedFromVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        if (_window is not null)
        {
            _window.Activated -= OnWindowActivated;
            _window = null;
        }
    }

    /// <summary>
    /// Re-checking on focus lets the page see a Ghostscript install finished in another window.
    /// </summary>
    private void OnWindowActivated(object? sender, EventArgs e)
    {
        RefreshGhostscriptStatusSilently();
    }

    private void RefreshGhostscriptStatusSilently()
    {
        // If the DataContext is not yet this view model, the refresh is simply skipped.
        if (DataContext is OptimizeViewModel vm)
        {
            vm.RefreshGhostscriptStatus(showNotification: false);
        }
    }
}
