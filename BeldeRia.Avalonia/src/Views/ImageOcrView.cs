/*
 * Handles two kinds of drag on the file list: files dragged in from outside, which are filtered by
 * extension and added through the view model, and rows dragged inside the list, which reorder it.
 * A left press on a row records the press point, the row and its item. Once the pointer moves more
 * than 10 units, a drag starts and a floating ghost follows the pointer. DragOver marks the top or
 * bottom half of the hovered row, and Drop turns that half into a target index. Every handler does
 * nothing while the view model is busy, and ResetDragVisualState clears the shared drag fields
 * after each drag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using BeldeRia.Avalonia.Services;
using BeldeRia.Core.ViewModels;
using BeldeRia.Core.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace BeldeRia.Avalonia.Views
{
    public partial class ImageOcrView : UserControl
    {
        /// <summary>
        /// Press point relative to FilesListBox; later moves are measured from it to decide when a
        /// drag starts.
        /// </summary>
        private Point _mousePressPosition;
        /// <summary>
        /// Where the pointer sits inside the pressed row; it is subtracted from the pointer so the
        /// ghost keeps the grabbed spot under the cursor.
        /// </summary>
        private Point _dragAnchorOffset;
        /// <summary>
        /// Kept because DoDragDropAsync is started later from this press event, not from the move
        /// event.
        /// </summary>
        private PointerPressedEventArgs? _dragTriggerEvent;
        private ImageFileInfo? _draggedData;
        private ListBoxItem? _draggedContainer;
        /// <summary>
        /// True only between a left press and either the release or the start of a drag, so one
        /// press starts at most one drag.
        /// </summary>
        private bool _isPressed;

        public ImageOcrView()
        {
            InitializeComponent();

            ResponsiveViewModeHelper.Attach(this, width =>
            {
                ResponsiveViewModeHelper.ApplyTwoPane(ResponsiveTwoPaneGrid, width);
            });

            // Tunnel routing delivers these pointer events to the view before they reach the rows;
            // because handledEventsToo is false, events already marked handled are skipped.
            FilesBox.AddHandler(PointerPressedEvent, OnPointerPressed, RoutingStrategies.Tunnel, handledEventsToo: false);
            FilesBox.AddHandler(PointerMovedEvent, OnPointerMoved, RoutingStrategies.Tunnel, handledEventsToo: false);
            FilesBox.AddHandler(PointerReleasedEvent, OnPointerReleased, RoutingStrategies.Tunnel, handledEventsToo: false);

            // Registered on the whole control, so both external file drops and row reorders arrive
            // at the same two handlers.
            AddHandler(DragDrop.DragOverEvent, OnDragOver);
            AddHandler(DragDrop.DropEvent, OnDrop);

            // Clears any ghost, index or Tag left from an earlier drag when the view is attached again.
            AttachedToVisualTree += (_, _) => Cleanup();
            SizeChanged += (_, _) => UpdateResponsiveLayout();
        }

        private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (DataContext is ImageOcrViewModel vm && vm.IsBusy)
            {
                return;
            }

            var properties = e.GetCurrentPoint(FilesBox).Properties;
            if (!properties.IsLeftButtonPressed)
            {
                return;
            }

            _mousePressPosition = e.GetPosition(FilesBox);
            _dragTriggerEvent = e;
            // Walks up from the pressed visual to the nearest row; a press outside any row leaves
            // both container and data null, so OnPointerMoved never starts a drag.
            _draggedContainer = (e.Source as Visual)
                                ?.GetVisualAncestors()
                                .OfType<ListBoxItem>()
                                .FirstOrDefault();

            _draggedData = _draggedContainer?.DataContext as ImageFileInfo;

            if (_draggedContainer != null)
            {
                _dragAnchorOffset = e.GetPosition(_draggedContainer);
            }

            _isPressed = true;
        }

        private async void OnPointerMoved(object? sender, PointerEventArgs e)
        {
            if (DataContext is ImageOcrViewModel vm && vm.IsBusy)
            {
                return;
            }

            if (!_isPressed || _draggedData is null || _draggedContainer is null || _dragTriggerEvent is null)
            {
                return;
            }

            var pos = e.GetPosition(FilesBox);
            // Straight-line distance from the press point. Moving from (100,50) to (106,58) gives
            // exactly 10, which still does not start a drag; only more than 10 does.
            var dist = Math.Sqrt(
                Math.Pow(pos.X - _mousePressPosition.X, 2) +
                Math.Pow(pos.Y - _mousePressPosition.Y, 2));

            if (dist <= 10)
            {
                return;
            }

            // Cleared before awaiting, so further move events during the drag cannot start a
            // second drag.
            _isPressed = false;

            PopulateDragGhost(_draggedData);
            ApplyDragSourceVisual();

            DragGhost.Opacity = 0.92;
            UpdateGhostPosition(e.GetPosition(DragCanvas));

            // The payload is the file path as text. OnDragOver and OnDrop treat any drag without
            // files as a reorder, and they use _draggedData rather than this text.
            var data = new DataTransfer();
            data.Add(DataTransferItem.CreateText(_draggedData.FilePath));
            _draggedContainer.Classes.Add("Dragging");

            await DragDrop.DoDragDropAsync(_dragTriggerEvent, data, DragDropEffects.Move);

            // Runs once the awaited drag ends, whether it was dropped or cancelled, so the row and
            // ghost are restored even after a drop outside the list.
            ResetDragVisualState();
        }

        private void PopulateDragGhost(ImageFileInfo file)
        {
            if (_draggedContainer != null)
            {
                // The ghost is at least 320 wide. The anchor is clamped 18 units inside
                // horizontally and 12 vertically: a grab at X=5 becomes 18, and a row under 24
                // high pins Y at 12.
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
            Canvas.SetLeft(DragGhost, pos.X - _dragAnchorOffset.X);
            Canvas.SetTop(DragGhost, pos.Y - _dragAnchorOffset.Y);
        }

        private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            _isPressed = false;
            _dragTriggerEvent = null;
        }

        private void OnDragOver(object? sender, DragEventArgs e)
        {
            if (DataContext is ImageOcrViewModel vm && vm.IsBusy)
            {
                e.DragEffects = DragDropEffects.None;
                return;
            }

            // External files are judged only by extension. The drag is accepted as Copy if at
            // least one file is supported; OnDrop later skips the rest.
            var files = e.DataTransfer.TryGetFiles();
            if (files is not null && files.Length > 0)
            {
                e.DragEffects = HasSupportedOcrFiles(files)
                    ? DragDropEffects.Copy
                    : DragDropEffects.None;
                return;
            }

            var pos = e.GetPosition(FilesBox);
            // From here on the drag is treated as an internal reorder, and the ghost follows each
            // drag-over position.
            UpdateGhostPosition(e.GetPosition(DragCanvas));

            var hit = FilesBox.InputHitTest(pos) as Visual;
            var targetContainer = hit?
                .GetVisualAncestors()
                .OfType<ListBoxItem>()
                .FirstOrDefault();

            // Removes marks from every realized row first, so at most one insertion marker shows.
            ClearAllDropClasses();

            // Hovering the dragged row itself, or space outside any row, refuses the move.
            if (targetContainer != null && targetContainer != _draggedContainer)
            {
                var itemPos = e.GetPosition(targetContainer);
                // The top half means insert before and the bottom half means insert after; OnDrop
                // repeats the same half test.
                if (itemPos.Y < targetContainer.Bounds.Height / 2)
                {
                    targetContainer.Classes.Add("DragOverTop");
                }
                else
                {
                    targetContainer.Classes.Add("DragOverBottom");
                }

                e.DragEffects = DragDropEffects.Move;
            }
            else
            {
                e.DragEffects = DragDropEffects.None;
            }
        }

        private async void OnDrop(object? sender, DragEventArgs e)
        {
            if (DataContext is ImageOcrViewModel busyVm && busyVm.IsBusy)
            {
                ResetDragVisualState();
                return;
            }

            var files = e.DataTransfer.TryGetFiles();
            if (files is not null && files.Length > 0)
            {
                if (DataContext is ImageOcrViewModel fileVm)
                {
                    // Each file is awaited in turn, so additions keep the dropped order. Entries
                    // with no local path, a missing file or an unsupported extension are skipped.
                    foreach (var file in files)
                    {
                        var path = file.TryGetLocalPath();
                        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path) || !IsSupportedOcrPath(path))
                        {
                            continue;
                        }

                        await fileVm.AddImage(path);
                    }

                    ResetDragVisualState();
                    return;
                }
            }

            var pos = e.GetPosition(FilesBox);
            var hit = FilesBox.InputHitTest(pos) as Visual;
            var targetContainer = hit?
                .GetVisualAncestors()
                .OfType<ListBoxItem>()
                .FirstOrDefault();

            if (targetContainer != null && _draggedData != null)
            {
                if (DataContext is ImageOcrViewModel vm)
                {
                    var targetIndex = FilesBox.IndexFromContainer(targetContainer);
                    var sourceIndex = vm.Files.IndexOf(_draggedData);
                    var dropPos = e.GetPosition(targetContainer);
                    bool insertBefore = dropPos.Y < targetContainer.Bounds.Height / 2;

                    if (targetIndex != -1 && sourceIndex != -1)
                    {
                        // Subtracting one when the source lies before the target allows for the
                        // item leaving its old slot. With five items, dragging index 1 onto the
                        // bottom half of index 3 gives 4, then 3, so it lands right after the old
                        // third item.
                        var newIndex = insertBefore ? targetIndex : targetIndex + 1;
                        if (sourceIndex < newIndex)
                        {
                            newIndex--;
                        }

                        // Bounds the result to the valid range 0..Count-1 before moving.
                        newIndex = Math.Clamp(newIndex, 0, vm.Files.Count - 1);
                        vm.MoveFile(sourceIndex, newIndex);
                        // Keeps the moved item selected at its new position.
                        vm.SelectedFile = _draggedData;
                    }
                }
            }

            ResetDragVisualState();
        }

        private static bool HasSupportedOcrFiles(IReadOnlyList<IStorageItem> files)
        {
            // True if any item has a local path with a supported extension; items without a local
            // path count as unsupported.
            return files.Any(file =>
            {
                var path = file.TryGetLocalPath();
                return !string.IsNullOrWhiteSpace(path) && IsSupportedOcrPath(path);
            });
        }

        private static bool IsSupportedOcrPath(string path)
        {
            // The comparison ignores case, so "SCAN.TIFF" is accepted; a path without an extension
            // yields an empty extension and matches nothing.
            var extension = Path.GetExtension(path);
            return extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".png", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".bmp", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".gif", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".tif", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".tiff", StringComparison.OrdinalIgnoreCase)
                || extension.Equals(".webp", StringComparison.OrdinalIgnoreCase);
        }

        private void ClearAllDropClasses()
        {
            // Only containers currently realized by the list are cleared.
            foreach (var container in FilesBox.GetRealizedContainers())
            {
                if (container is ListBoxItem li)
                {
                    li.Classes.Remove("DragOverTop");
                    li.Classes.Remove("DragOverBottom");
                }
            }
        }

        private void ApplyDragSourceVisual()
        {
            if (_draggedContainer is null)
            {
                return;
            }

            // The source row is dimmed and shrunk to 0.985 around its center during the drag;
            // ResetDragVisualState restores opacity 1 and removes the transform.
            _draggedContainer.Opacity = 0.38;
            _draggedContainer.RenderTransformOrigin = RelativePoint.Center;
            _draggedContainer.RenderTransform = new global::Avalonia.Media.ScaleTransform(0.985, 0.985);
            _draggedContainer.Classes.Add("Dragging");
        }

        private void ResetDragVisualState()
        {
            if (_draggedContainer is not null)
            {
                _draggedContainer.Classes.Remove("Dragging");
                _draggedContainer.Opacity = 1;
                _draggedContainer.RenderTransform = null;
            }

            // The ghost is hidden through opacity, so the next drag reuses it.
            DragGhost.Opacity = 0;
            ClearAllDropClasses();

            // With these cleared, a later drop that was not started by a new press cannot reorder
            // anything.
            _draggedData = null;
            _draggedContainer = null;
            _dragTriggerEvent = null;
            _dragAnchorOffset = default;
        }

        private void OpenOutputFolder_Click(object? sender, RoutedEventArgs e)
        {
            if (DataContext is not ImageOcrViewModel vm || string.IsNullOrWhiteSpace(vm.CompletedOutputPath))
            {
                return;
            }

            // Opens the folder that holds the output file, and only if that folder exists.
            var folder = Path.GetDirectoryName(vm.CompletedOutputPath);
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            {
                return;
            }

            TryOpenPath(folder);
        }

        private void OpenOutputFile_Click(object? sender, RoutedEventArgs e)
        {
            // Does nothing unless the completed output file exists on disk.
            if (DataContext is not ImageOcrViewModel vm ||
                string.IsNullOrWhiteSpace(vm.CompletedOutputPath) ||
                !File.Exists(vm.CompletedOutputPath))
            {
                return;
            }

            TryOpenPath(vm.CompletedOutputPath);
        }

        private static void TryOpenPath(string path)
        {
            try
            {
                // UseShellExecute lets the operating system open the path with its default
                // handler: a folder opens in the file manager, a file in its associated app. Any
                // exception is swallowed so that a failed open leaves the view running.
                _ = Process.Start(new ProcessStartInfo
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
}
