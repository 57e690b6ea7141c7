/*
 * Code-behind for the merge screen: it looks up named controls from the markup, keeps the layout
 * and drop area matched to the window, and records a left-button press on the queue list so a
 * later move past a threshold can count as a drag. Window handlers are attached on load and
 * detached on unload, so the window stops calling into a detached view. File drops are accepted
 * only when the payload carries files, and a release or a drop ends any pending drag.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using BeldeRia.Avalonia.ViewModels;
using BeldeRia.Core.Models;
using BeldeRia.Core.Operations;

namespace BeldeRia.Avalonia.Views;

public partial class MergeView : UserControl
{
    private ListBox? _filesListBox;
    private Grid? _responsiveContentGrid;
    private Border? _emptyStateCard;
    private Border? _previewCard;

    /// <summary>
    /// Stored in this view's coordinates when the button is pressed, then compared against pointer
    /// moves.
    /// </summary>
    private Point _dragStartPoint;
    private bool _isDraggingFile;
    private object? _dragItem;
    private Canvas? _dragCanvas;
    private Border? _dragGhost;

    public MergeView()
    {
        InitializeComponent();
        Loaded += OnViewLoaded;
        Unloaded += OnViewUnloaded;
    }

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
        UpdateDropBounds();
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
        UpdateDropBounds();
    }

    private void OnTopLevelBoundsChanged(object? sender, EventArgs e)
    {
        ApplyResponsiveLayout();
        UpdateDropBounds();
    }

    /// <summary>
    /// Every lookup is required: a name missing from the markup throws during construction instead
    /// of leaving a null field.
    /// </summary>
    private void InitializeComponent()
    {
        global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);

        _filesListBox = this.FindControl<ListBox>("FilesListBox") ?? throw new InvalidOperationException("FilesListBox was not found.");
        _responsiveContentGrid = this.FindControl<Grid>("ResponsiveTwoPaneGrid") ?? throw new InvalidOperationException("ResponsiveTwoPaneGrid was not found.");
        _emptyStateCard = this.FindControl<Border>("ResponsiveEmptyState") ?? throw new InvalidOperationException("ResponsiveEmptyState was not found.");
        _previewCard = this.FindControl<Border>("ResponsivePreviewCard") ?? throw new InvalidOperationException("ResponsivePreviewCard was not found.");
        _dragCanvas = this.FindControl<Canvas>("DragCanvas") ?? throw new InvalidOperationException("DragCanvas was not found.");
        _dragGhost = this.FindControl<Border>("DragGhost") ?? throw new InvalidOperationException("DragGhost was not found.");

        this.AddHandler(DragDrop.DragOverEvent, OnFilesDragOver);
        this.AddHandler(DragDrop.DropEvent, OnFilesDrop);

        _filesListBox.PointerMoved += OnFilesListBoxPointerMoved;
    }

    private void OnPreparedFilesPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not ListBox listBox)
        {
            return;
        }

        var properties = e.GetCurrentPoint(this).Properties;

        if (!properties.IsLeftButtonPressed)
        {
            return;
        }

        _dragStartPoint = e.GetPosition(this);
    }

    private void OnPreparedFilesPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        CancelDrag();
    }

    private void OnFilesListBoxPointerMoved(object? sender, PointerEventArgs e)
    {
        if (DataContext is not MergeViewModel viewModel)
        {
            return;
        }

        var properties = e.GetCurrentPoint(this).Properties;

        // Moving with the left button up ends any drag in progress.
        if (!properties.IsLeftButtonPressed)
        {
            CancelDrag();
            return;
        }

        var currentPoint = e.GetPosition(this);
        var deltaX = Math.Abs(currentPoint.X - _dragStartPoint.X);
        var deltaY = Math.Abs(currentPoint.Y - _dragStartPoint.Y);

        // Example: a press at (100,50) and a move to (103,52) give deltas of 3 and 2; if both are
        // below DragThreshold and no drag has started, the move is ignored.
        if (!_isDraggingFile &&
            deltaX < DragThreshold &&
            deltaY < DragThreshold)
        {
            return;
        }
    }

    private void OnPreparedFilesListDoubleTapped(object? sender, TappedEventArgs e)
    {
        if (DataContext is not MergeViewModel viewModel)
        {
            return;
        }

        if (sender is ListBox listBox &&
            listBox.SelectedItem is PdfFileInfo selectedItem)
        {
            viewModel.SelectedFile = selectedItem;
        }

        // Marked handled even when no file is selected, so the double-tap stops here.
        e.Handled = true;
    }

    private void OnFilesDragOver(object? sender, DragEventArgs e)
    {
        // Starts as Copy and drops to None when the dragged data holds no files.
        e.DragEffects = DragDropEffects.Copy;

        if (!e.Data.Contains(DataFormats.Files))
        {
            e.DragEffects = DragDropEffects.None;
        }

        // Falls back to this view when the canvas field is null.
        UpdateDragGhostPosition(e.GetPosition((Visual?)_dragCanvas ?? this));
    }

    private void OnFilesDrop(object? sender, DragEventArgs e)
    {
        CancelDrag();
    }
}
