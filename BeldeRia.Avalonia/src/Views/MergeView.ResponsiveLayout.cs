/*
 * Code-behind for the merge screen: it keeps the two-pane layout matched to the window. Window
 * handlers are attached on load and detached on unload, so the window stops calling into a
 * detached view.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using BeldeRia.Avalonia.Services;

namespace BeldeRia.Avalonia.Views;

public partial class MergeView : UserControl
{
    private void OnViewLoaded(object? sender, RoutedEventArgs e)
    {
        // Null when the view is not attached to a window; only the initial layout pass then runs.
        var topLevel = TopLevel.GetTopLevel(this);

        if (topLevel is not null)
        {
            // Any window property change re-runs the layout, not just a size change.
            topLevel.PropertyChanged += OnTopLevelPropertyChanged;
            topLevel.SizeChanged += OnTopLevelBoundsChanged;
        }

        // Runs once on load so the first layout matches the current size before any resize event.
        ApplyResponsiveLayout();
    }

    private void OnViewUnloaded(object? sender, RoutedEventArgs e)
    {
        // Repeats the lookup to remove the same handlers that OnViewLoaded added.
        var topLevel = TopLevel.GetTopLevel(this);

        if (topLevel is not null)
        {
            topLevel.PropertyChanged -= OnTopLevelPropertyChanged;
            topLevel.SizeChanged -= OnTopLevelBoundsChanged;
        }
    }

    private void OnTopLevelPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        ApplyResponsiveLayout();
    }

    private void OnTopLevelBoundsChanged(object? sender, EventArgs e)
    {
        ApplyResponsiveLayout();
    }

    private void ApplyResponsiveLayout() => ResponsiveViewModeHelper.ApplyTwoPane(ResponsiveTwoPaneGrid, Bounds.Width);
}
