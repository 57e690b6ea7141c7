/*
 * Lets the user reorder the image list by dragging its entries, add image files dropped from
 * outside, and open the finished PDF or its folder. A left press on a list item records the item,
 * its data and the grip point in shared fields. Moving more than 10 pixels then starts the drag
 * and shows a floating ghost copy of the entry. DragOver moves the ghost and marks the item under
 * the cursor, and Drop either adds external files or computes a new index and moves the entry.
 * ResetDragVisualState clears every shared field, and all drag handlers stop while the view model
 * is busy.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using BeldeRia.Core.Models;
using BeldeRia.Core.ViewModels;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace BeldeRia.Avalonia.Views;

public partial class ImagesView : UserControl
{
    /// <summary>
    /// Press point in list coordinates, used to measure how far the pointer has moved before a drag
    /// starts.
    /// </summary>
    private Point _mousePressPosition;
    /// <summary>
    /// Grip point inside the pressed item, so the ghost keeps the cursor at the same spot it was
    /// grabbed.
    /// </summary>
    private Point _dragAnchorOffset;

    /// <summary>
    /// The press event is kept because DoDragDropAsync must be started from the pointer event that
    /// began the gesture.
    /// </summary>
    private PointerPressedEventArgs? _dragTriggerEvent;
    private ImageFileInfo? _draggedData;
    private ListBoxItem? _draggedContainer;

    /// <summary>
    /// True only between a press and either the drag starting or the button being released.
    /// </summary>
    private bool _isPressed;

    public ImagesView()
    {
        InitializeComponent();

        Services.ResponsiveViewModeHelper.Attach(this, width =>
        {
            Services.ResponsiveViewModeHelper.ApplyTwoPane(ResponsiveTwoPaneGrid, width);
        });

        // Tunnel routing lets these handlers see pointer events on the way down, before the items
        // inside the list get them.
        FilesListBox.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Tunnel);
        FilesListBox.AddHandler(InputElement.PointerMovedEvent, OnPointerMoved, RoutingStrategies.Tunnel);
        FilesListBox.AddHandler(InputElement.PointerReleasedEvent, OnPointerReleased, RoutingStrategies.Tunnel);

        AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is ImagesViewModel vm && vm.IsBusy)
            return;

        var point = e.GetCurrentPoint(FilesListBox);
        if (!point.Properties.IsLeftButtonPressed)
            return;

        _mousePressPosition = e.GetPosition(FilesListBox);
        _dragTriggerEvent = e;

        // The source may be an inner element of the item template, so the visual ancestors are
        // walked to find the ListBoxItem; on empty list space this is null and no drag can start.
        _draggedContainer = (e.Source as Visual)?.GetVisualAncestors().OfType<ListBoxItem>().FirstOrDefault();
        _draggedData = _draggedContainer?.DataContext as ImageFileInfo;

        if (_draggedContainer != null)
        {
            _dragAnchorOffset = e.GetPosition(_draggedContainer);
        }

        _isPressed = true;
    }

    private async void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (DataContext is ImagesViewModel vm && vm.IsBusy)
            return;

        if (!_isPressed || _draggedData == null || _draggedContainer == null || _dragTriggerEvent == null)
            return;

        var currentPos = e.GetPosition(FilesListBox);
        // Straight-line distance from the press point, for example a move of (6, 8) is exactly 10
        // and does not yet start a drag.
        var dist = Math.Sqrt(Math.Pow(currentPos.X - _mousePressPosition.X, 2) + Math.Pow(currentPos.Y - _mousePressPosition.Y, 2));

        if (dist > 10)
        {
            // Cleared first so that further move events during the awaited drag cannot start a
            // second one.
            _isPressed = false;

            PopulateDragGhost(_draggedData);
            ApplyDragSourceVisual();

            DragGhost.Opacity = 0.92;
            UpdateGhostPosition(e.GetPosition(DragCanvas));

            var data = new DataTransfer();
            data.Add(DataTransferItem.CreateText(_draggedData.FilePath));

            _draggedContainer.Classes.Add("Dragging");

            // Awaits until the drop or a cancel, and the reset after it restores the visuals in
            // both cases.
            await DragDrop.DoDragDropAsync(_dragTriggerEvent, data, DragDropEffects.Move);

            ResetDragVisualState();
        }
    }

    private void PopulateDragGhost(ImageFileInfo file)
    {
        if (_draggedContainer != null)
        {
            // The ghost is at least 320 wide, and the grip is clamped 18 from its sides and 12
            // from its top and bottom; on a 400-wide item, a press at x 5 becomes 18 and one at x
            // 395 becomes 382.
            DragGhost.Width = Math.Max(320, _draggedContainer.Bounds.Width);
            _dragAnchorOffset = new Point(
                Math.Clamp(_dragAnchorOffset.X, 18, Math.Max(18, DragGhost.Width - 18)),
                Math.Clamp(_dragAnchorOffset.Y, 12, Math.Max(12, _draggedContainer.Bounds.Height - 12)));
        }

        DragGhostOrderText.Text = file.OrderNumber.ToString();
        DragGhostText.Text = file.FileName;
        DragGhostSizeText.Text = file.FileSizeFormatted;
        DragGhostPathText.Text = file.FilePath;
    }

    private void UpdateGhostPosition(Point pos)
    {
        // Offsetting by the grip keeps the cursor at the same spot inside the ghost.
        Canvas.SetLeft(DragGhost, pos.X - _dragAnchorOffset.X);
        Canvas.SetTop(DragGhost, pos.Y - _dragAnchorOffset.Y);
    }

    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // Releasing before the 10-pixel threshold cancels the pending drag, because the move
        // handler needs the pressed flag.
        _isPressed = false;
        _dragTriggerEvent = null;
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        if (DataContext is ImagesViewModel vm && vm.IsBusy)
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }

        // External files are checked first; any drag that carries files is treated as an add,
        // never as a reorder.
        var externalFiles = e.DataTransfer.TryGetFiles();
        if (externalFiles is { Length: > 0 })
        {
            e.DragEffects = HasSupportedImageFiles(externalFiles)
                ? DragDropEffects.Copy
                : DragDropEffects.None;
            return;
        }

        var pos = e.GetPosition(FilesListBox);
        // The ghost is moved here, in DragOver, as the drag proceeds.
        UpdateGhostPosition(e.GetPosition(DragCanvas));

        var hit = (FilesListBox.InputHitTest(pos) as Visual)
                  ?.GetVisualAncestors().OfType<ListBoxItem>().FirstOrDefault();

        // Markers on every item are cleared before one is set, so at most one top or bottom marker
        // shows.
        ClearAllDropClasses();

        // Hovering over the dragged item itself or over empty space refuses the drop.
        if (hit != null && hit != _draggedContainer)
        {
            var relativeY = e.GetPosition(hit).Y;

            if (relativeY < hit.Bounds.Height / 2)
                hit.Classes.Add("DragOverTop");
            else
                hit.Classes.Add("DragOverBottom");

            e.DragEffects = DragDropEffects.Move;
        }
        else
        {
            e.DragEffects = DragDropEffects.None;
        }
    }

    private async void OnDrop(object? sender, DragEventArgs e)
    {
        if (DataContext is ImagesViewModel vm && vm.IsBusy)
        {
            ResetDragVisualState();
            return;
        }

        var externalFiles = e.DataTransfer.TryGetFiles();
        if (externalFiles is { Length: > 0 } && DataContext is ImagesViewModel fileVm)
        {
            // Files are added one at a time in drop order; blank paths, missing files and
            // unsupported extensions are skipped without notice.
            foreach (var file in externalFiles)
            {
                var path = file.TryGetLocalPath();
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path) || !IsSupportedImagePath(path))
                    continue;

                await fileVm.AddImage(path);
            }

            ResetDragVisualState();
            return;
        }

        var pos = e.GetPosition(FilesListBox);
        var hit = (FilesListBox.InputHitTest(pos) as Visual)
                  ?.GetVisualAncestors().OfType<ListBoxItem>().FirstOrDefault();

        if (hit != null && _draggedData != null && DataContext is ImagesViewModel reorderVm)
        {
            // Example with A, B, C, D: dropping A (index 0) on the lower half of C (index 2) gives
            // insert 3, and since 0 is below 3 it becomes 2.
            var hitIndex = FilesListBox.IndexFromContainer(hit);
            var oldIndex = reorderVm.Files.IndexOf(_draggedData);

            var relativeY = e.GetPosition(hit).Y;
            var dropToTop = relativeY < hit.Bounds.Height / 2;

            if (hitIndex != -1 && oldIndex != -1)
            {
                var insertIndex = dropToTop ? hitIndex : hitIndex + 1;

                // Taking the item out of an earlier slot moves every later item up by one, so the
                // target index is lowered to match.
                if (oldIndex < insertIndex)
                    insertIndex--;

                // Keeps the index within 0 to Count - 1, since the lower half of an item gives
                // hitIndex + 1.
                insertIndex = Math.Clamp(insertIndex, 0, reorderVm.Files.Count - 1);
                reorderVm.MoveFile(oldIndex, insertIndex);
                // The moved entry is selected again so the selection follows it to its new place.
                reorderVm.SelectedFile = _draggedData;
            }
        }

        ResetDragVisualState();
    }

    private static bool HasSupportedImageFiles(IStorageItem[] files)
    {
        // One supported file is enough to accept the drag; OnDrop filters each file on its own.
        return files.Any(file =>
        {
            var path = file.TryGetLocalPath();
            return !string.IsNullOrWhiteSpace(path) && IsSupportedImagePath(path);
        });
    }

    private static bool IsSupportedImagePath(string path)
    {
        var ext = Path.GetExtension(path);
        // Comparison ignores letter case, so "photo.JPG" is accepted.
        return ext.Equals(".png", StringComparison.OrdinalIgnoreCase) ||
               ext.Equals(".jpg", StringComparison.OrdinalIgnoreCase) ||
               ext.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) ||
               ext.Equals(".bmp", StringComparison.OrdinalIgnoreCase) ||
               ext.Equals(".gif", StringComparison.OrdinalIgnoreCase) ||
               ext.Equals(".tif", StringComparison.OrdinalIgnoreCase) ||
               ext.Equals(".tiff", StringComparison.OrdinalIgnoreCase) ||
               ext.Equals(".webp", StringComparison.OrdinalIgnoreCase);
    }

    private void ClearAllDropClasses()
    {
        // Only realized containers are visited, since entries that are not realized have no
        // container to carry a marker.
        foreach (var container in FilesListBox.GetRealizedContainers())
        {
            if (container is ListBoxItem item)
            {
                item.Classes.Remove("DragOverTop");
                item.Classes.Remove("DragOverBottom");
            }
        }
    }

    private void ApplyDragSourceVisual()
    {
        if (_draggedContainer is not { } container)
            return;

        // The source item fades and shrinks slightly around its centre while its ghost is shown.
        container.Opacity = 0.38;
        container.RenderTransformOrigin = RelativePoint.Center;
        container.RenderTransform = new ScaleTransform(0.985, 0.985);
        container.Classes.Add("Dragging");
    }

    private void ResetDragVisualState()
    {
        if (_draggedContainer != null)
        {
            _draggedContainer.Classes.Remove("Dragging");
            _draggedContainer.Opacity = 1.0;
            _draggedContainer.RenderTransform = null;
        }

        // The ghost is hidden through opacity only; it stays in the canvas for the next drag.
        DragGhost.Opacity = 0;

        ClearAllDropClasses();
        // Clearing the shared fields makes the next press start from a clean state.
        _draggedData = null;
        _draggedContainer = null;
        _dragTriggerEvent = null;
        _dragAnchorOffset = default;
    }

    private void OpenOutputFolder_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ImagesViewModel vm ||
            string.IsNullOrWhiteSpace(vm.CompletedOutputPath))
            return;

        // The folder is taken from the output path and must exist before it is opened.
        var folder = Path.GetDirectoryName(vm.CompletedOutputPath);
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            return;

        TryOpenPath(folder);
    }

    private void OpenOutputFile_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ImagesViewModel vm ||
            string.IsNullOrWhiteSpace(vm.CompletedOutputPath) ||
            !File.Exists(vm.CompletedOutputPath))
            return;

        TryOpenPath(vm.CompletedOutputPath);
    }

    private static void TryOpenPath(string path)
    {
        try
        {
            // Shell execution hands the path to the system, which opens a folder in the file
            // manager and a file in its default application; any failure is ignored.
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
