/*
 * Runs the merge screen's file list: a left press on a row, followed by a move of more than 10
 * units, starts a drag that reorders rows. During that drag a floating ghost card shows the row's
 * details. PDFs dropped from outside are added through the view model, and two buttons open the
 * finished output. The press handler fills the drag fields, the move handler uses them to start
 * the drag, and the drag-over and drop handlers read them. ResetDragVisualState then clears them
 * so the next press starts clean. Every handler does nothing while the view model reports IsBusy.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using BeldeRia.Avalonia.Services;
using BeldeRia.Core.Models;
using BeldeRia.Core.Services;
using BeldeRia.Core.ViewModels;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace BeldeRia.Avalonia.Views;

public partial class MergeView : UserControl
{
    /// <summary>
    /// Press point in FilesListBox coordinates, the origin for measuring the drag threshold.
    /// </summary>
    private Point _mousePressPosition;
    /// <summary>
    /// Where the pointer sits inside the pressed row, so the ghost keeps that grab point under the
    /// cursor.
    /// </summary>
    private Point _dragAnchorOffset;
    /// <summary>
    /// The original press event is kept because DoDragDropAsync must be started from a
    /// pointer-pressed event.
    /// </summary>
    private PointerPressedEventArgs? _dragTriggerEvent;
    private PdfFileInfo? _draggedData;
    private ListBoxItem? _draggedContainer;
    /// <summary>
    /// Set on a left press and cleared when the drag starts or the button is released, so one press
    /// can start at most one drag.
    /// </summary>
    private bool _isPressed;

    public MergeView()
    {
        InitializeComponent();
        Loaded += OnViewLoaded;
        Unloaded += OnViewUnloaded;
        FilesListBox.ItemTemplate = new FuncDataTemplate<PdfFileInfo>((_, _) => CreateFileQueueItem());

        ResponsiveViewModeHelper.Attach(this, width =>
        {
            ResponsiveViewModeHelper.ApplyTwoPane(
                ResponsiveTwoPaneGrid,
                width);
        });

        // Tunnel routing lets the view see pointer events on the way down, before the rows and
        // their children can handle them.
        FilesListBox.AddHandler(
            InputElement.PointerPressedEvent,
            OnPointerPressed,
            RoutingStrategies.Tunnel);

        FilesListBox.AddHandler(
            InputElement.PointerMovedEvent,
            OnPointerMoved,
            RoutingStrategies.Tunnel);

        FilesListBox.AddHandler(
            InputElement.PointerReleasedEvent,
            OnPointerReleased,
            RoutingStrategies.Tunnel);

        // Registered on the whole view, so outside files dropped anywhere on it are caught as well
        // as row drops on the list.
        AddHandler(DragDrop.DragOverEvent, OnDragOver);
        AddHandler(DragDrop.DropEvent, OnDrop);
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is MergeViewModel vm && vm.IsBusy)
        {
            return;
        }

        var point = e.GetCurrentPoint(FilesListBox);

        if (point.Properties.IsLeftButtonPressed)
        {
            _mousePressPosition = e.GetPosition(FilesListBox);
            _dragTriggerEvent = e;

            // Walks up from the hit element to its row; pressing empty list space leaves this
            // null, and the move handler then never starts a drag.
            _draggedContainer = (e.Source as Visual)?
                .GetVisualAncestors()
                .OfType<ListBoxItem>()
                .FirstOrDefault();

            _draggedData = _draggedContainer?.DataContext as PdfFileInfo;

            if (_draggedContainer is not null)
            {
                // Raw offset inside the row; PopulateDragGhost clamps it once the ghost width is
                // known.
                _dragAnchorOffset = e.GetPosition(_draggedContainer);
            }

            _isPressed = true;
        }
    }

    private async void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (DataContext is MergeViewModel vm && vm.IsBusy)
        {
            return;
        }

        if (!_isPressed || _draggedData is null || _draggedContainer is null || _dragTriggerEvent is null)
        {
            return;
        }

        var currentPosition = e.GetPosition(FilesListBox);
        var dx = currentPosition.X - _mousePressPosition.X;
        var dy = currentPosition.Y - _mousePressPosition.Y;
        var distance = Math.Sqrt(dx * dx + dy * dy);

        // Straight-line distance must exceed 10: a move of dx 6, dy 8 is exactly 10 and does not
        // start a drag.
        if (distance > 10)
        {
            // Cleared first so further move events during the drag cannot start a second one.
            _isPressed = false;

            PopulateDragGhost(_draggedData);
            ApplyDragSourceVisual();
            DragGhost.Opacity = 0.92;
            UpdateGhostPosition(e.GetPosition(DragCanvas));

            // The payload carries only the path as text; the drop handler finds the row through
            // _draggedData instead.
            var data = new DataTransfer();
            data.Add(DataTransferItem.CreateText(_draggedData.FilePath));
            _draggedContainer.Classes.Add("Dragging");

            // Waits until the drop or cancel finishes, so the reset below runs in both cases.
            await DragDrop.DoDragDropAsync(
                _dragTriggerEvent,
                data,
                DragDropEffects.Move);

            ResetDragVisualState();
        }
    }

    private void PopulateDragGhost(PdfFileInfo file)
    {
        if (_draggedContainer is not null)
        {
            // The ghost is at least 320 wide. The anchor is clamped to 18 from the sides and 12
            // from the top and bottom, and Math.Max keeps each upper bound at or above its lower
            // one. For a 300-wide row, the ghost is 320 and an anchor X of 5 becomes 18.
            DragGhost.Width = Math.Max(320, _draggedContainer.Bounds.Width);
            _dragAnchorOffset = new Point(
                Math.Clamp(_dragAnchorOffset.X, 18, Math.Max(18, DragGhost.Width - 18)),
                Math.Clamp(_dragAnchorOffset.Y, 12, Math.Max(12, _draggedContainer.Bounds.Height - 12)));
        }

        DragGhostOrderText.Text = file.OrderNumber.ToString();
        DragGhostText.Text = file.FileName;
        DragGhostSizeText.Text = file.FileSizeFormatted;
        // The format string is translated first, then the page count is filled in.
        DragGhostPagesText.Text = string.Format(T("Page count: {0}"), file.PageCount);
        DragGhostPathText.Text = file.FilePath;
    }

    /// <summary>
    /// Falls back to the untranslated text when there is no language service or no translation.
    /// </summary>
    private static string T(string text) => LanguageService.Current?.TranslateLiteral(text) ?? text;

    private void UpdateGhostPosition(Point pos)
    {
        // Subtracting the anchor keeps the grabbed spot of the card under the pointer.
        Canvas.SetLeft(DragGhost, pos.X - _dragAnchorOffset.X);
        Canvas.SetTop(DragGhost, pos.Y - _dragAnchorOffset.Y);
    }

    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // A release before the threshold ends the pending press without a drag.
        _isPressed = false;
        _dragTriggerEvent = null;
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        if (DataContext is MergeViewModel vm && vm.IsBusy)
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }

        // Dragged-in files only choose between Copy and None; the ghost and row markers are left
        // alone.
        var files = e.DataTransfer.TryGetFiles();
        if (files is { Length: > 0 })
        {
            e.DragEffects = HasSupportedPdfFiles(files)
                ? DragDropEffects.Copy
                : DragDropEffects.None;
            return;
        }

        var pos = e.GetPosition(FilesListBox);
        UpdateGhostPosition(e.GetPosition(DragCanvas));

        var hovered = (FilesListBox.InputHitTest(pos) as Visual)?
            .GetVisualAncestors()
            .OfType<ListBoxItem>()
            .FirstOrDefault();

        // Cleared before marking, so at most one row shows an insert marker.
        ClearAllDropClasses();

        if (hovered is not null && hovered != _draggedContainer)
        {
            var hoverPos = e.GetPosition(hovered);
            // The upper half means insert above: in a 40-high row, a pointer at Y 15 marks the
            // top.
            if (hoverPos.Y < hovered.Bounds.Height / 2)
                hovered.Classes.Add("DragOverTop");
            else
                hovered.Classes.Add("DragOverBottom");

            // Hovering the dragged row itself, or no row, gives None.
            e.DragEffects = DragDropEffects.Move;
        }
        else
        {
            e.DragEffects = DragDropEffects.None;
        }
    }

    private async void OnDrop(object? sender, DragEventArgs e)
    {
        if (DataContext is MergeViewModel vm && vm.IsBusy)
        {
            ResetDragVisualState();
            return;
        }

        // Each existing .pdf path is added in drop order, one awaited call at a time; other items
        // are skipped.
        var files = e.DataTransfer.TryGetFiles();
        if (files is { Length: > 0 } && DataContext is MergeViewModel fileVm)
        {
            foreach (var file in files)
            {
                var localPath = file.TryGetLocalPath();
                if (!string.IsNullOrWhiteSpace(localPath) &&
                    File.Exists(localPath) &&
                    string.Equals(Path.GetExtension(localPath), ".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    await fileVm.AddFile(localPath);
                }
            }

            ResetDragVisualState();
            return;
        }

        var pos = e.GetPosition(FilesListBox);
        var hovered = (FilesListBox.InputHitTest(pos) as Visual)?
            .GetVisualAncestors()
            .OfType<ListBoxItem>()
            .FirstOrDefault();

        if (hovered is not null && _draggedData is not null)
        {
            if (DataContext is MergeViewModel reorderVm)
            {
                // This index is looked up from the hovered row, while the source index comes from
                // the view model's Files list.
                var targetIndex = FilesListBox.IndexFromContainer(hovered);
                var sourceIndex = reorderVm.Files.IndexOf(_draggedData);

                var hoverPos = e.GetPosition(hovered);
                var insertBefore = hoverPos.Y < hovered.Bounds.Height / 2;

                if (targetIndex != -1 && sourceIndex != -1)
                {
                    // Removing the source shifts later items up by one, hence the decrement. With
                    // 5 files, dragging index 1 onto the lower half of index 3 gives 4, then 3.
                    // Dragging index 4 onto the top half of index 0 gives 0, unchanged.
                    var newIndex = insertBefore ? targetIndex : targetIndex + 1;
                    if (sourceIndex < newIndex)
                    {
                        newIndex--;
                    }
                    // Clamping keeps the target between 0 and the last index.
                    newIndex = Math.Clamp(newIndex, 0, reorderVm.Files.Count - 1);

                    reorderVm.MoveFile(sourceIndex, newIndex);

                    // Reselects the moved file so the selection follows it.
                    reorderVm.SelectedFile = _draggedData;
                }
            }
        }

        // Runs whether or not a move happened, also ending the drag visuals.
        ResetDragVisualState();
    }

    /// <summary>
    /// True when any item has a .pdf extension in any letter case; unlike the drop handler, it does
    /// not check that the file exists.
    /// </summary>
    private static bool HasSupportedPdfFiles(IStorageItem[] files) =>
        files.Any(file =>
        {
            var localPath = file.TryGetLocalPath();
            return !string.IsNullOrWhiteSpace(localPath) &&
                   string.Equals(Path.GetExtension(localPath), ".pdf", StringComparison.OrdinalIgnoreCase);
        });

    private void ClearAllDropClasses()
    {
        // Only rows that currently have containers are visited.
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
        if (_draggedContainer is null)
        {
            return;
        }

        _draggedContainer.Opacity = 0.38;
        _draggedContainer.RenderTransformOrigin = RelativePoint.Center;
        // Shrinks the source row slightly around its centre while it is being dragged.
        _draggedContainer.RenderTransform = new ScaleTransform(0.985, 0.985);
        _draggedContainer.Classes.Add("Dragging");
    }

    /// <summary>
    /// Restores the source row, hides the ghost and clears the drag fields so a later press starts
    /// fresh.
    /// </summary>
    private void ResetDragVisualState()
    {
        if (_draggedContainer is not null)
        {
            _draggedContainer.Classes.Remove("Dragging");
            _draggedContainer.Opacity = 1;
            _draggedContainer.RenderTransform = null;
        }

        DragGhost.Opacity = 0;

        ClearAllDropClasses();
        _draggedData = null;
        _draggedContainer = null;
        _dragTriggerEvent = null;
        _dragAnchorOffset = new Point();
    }

    private void OpenOutputFolder_Click(object? sender, RoutedEventArgs e)
    {
        // Needs a non-blank output path whose folder still exists; otherwise the click does
        // nothing.
        if (DataContext is not MergeViewModel vm || string.IsNullOrWhiteSpace(vm.CompletedOutputPath))
        {
            return;
        }

        var directory = Path.GetDirectoryName(vm.CompletedOutputPath);
        if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
        {
            return;
        }

        TryOpenPath(directory);
    }

    private void OpenOutputFile_Click(object? sender, RoutedEventArgs e)
    {
        // Opens the output only while the file still exists on disk.
        if (DataContext is not MergeViewModel vm ||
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
            // Shell execute hands the path to the system's default handler for files or folders;
            // any failure is swallowed, so the click simply does nothing.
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
