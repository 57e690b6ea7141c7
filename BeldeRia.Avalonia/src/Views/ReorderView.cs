/*
 * Lets the user reorder pages by dragging them in a list box and shows a rendered preview of the
 * selected page. Tunnel pointer handlers record a press, and moving more than 10 pixels starts a
 * drag. During the drag a ghost card on a canvas follows the pointer, and style classes on the
 * hovered item mark where the page will land. On drop, an insert index is worked out and handed to
 * the view model's MovePage. The preview listens for SelectedPage and InputPath changes, renders
 * on a background thread, and uses a cancellation source plus a version counter so that stale
 * results are discarded.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.VisualTree;
using BeldeRia.Avalonia;
using BeldeRia.Avalonia.Services;
using BeldeRia.Core.Services;
using BeldeRia.Core.Models;
using BeldeRia.Core.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace BeldeRia.Avalonia.Views;

public partial class ReorderView : UserControl
{
    /// <summary>
    /// Taken from the application's service provider and may be null despite the `!`;
    /// RefreshActivePreviewAsync checks for null and shows a placeholder instead.
    /// </summary>
    private readonly PdfService _pdfService;
    /// <summary>
    /// Press position in list box coordinates, used only for the 10-pixel drag threshold.
    /// </summary>
    private Point _mousePressPosition;
    /// <summary>
    /// Pointer position inside the pressed item, so the ghost keeps the same grip point under the
    /// pointer.
    /// </summary>
    private Point _dragAnchorOffset;
    /// <summary>
    /// The original press event is kept because DoDragDropAsync must be started from the pointer
    /// event that began the gesture.
    /// </summary>
    private PointerPressedEventArgs? _dragTriggerEvent;
    private PageItem? _draggedData;
    private ListBoxItem? _draggedContainer;
    private bool _isPressed;
    private CancellationTokenSource? _previewLoadCts;
    /// <summary>
    /// Bumped by every preview request; a render whose captured version no longer matches is
    /// discarded.
    /// </summary>
    private int _previewRequestVersion;
    /// <summary>
    /// Together with _lastPreviewPageIndex, this caches what the current image shows; -1 means
    /// nothing is cached.
    /// </summary>
    private string? _lastPreviewPath;
    private int _lastPreviewPageIndex = -1;
    /// <summary>
    /// The view model actually subscribed to, kept so it can be unsubscribed after DataContext has
    /// already changed.
    /// </summary>
    private ReorderViewModel? _attachedViewModel;

    // Controls that InitializeComponent registers in this view's name scope.
    private Grid ResponsiveTwoPaneGrid => this.FindControl<Grid>("ResponsiveTwoPaneGrid");
    private ListBox PagesListBox => this.FindControl<ListBox>("PagesListBox");
    private Border DragGhost => this.FindControl<Border>("DragGhost");
    private Canvas DragCanvas => this.FindControl<Canvas>("DragCanvas");
    private TextBlock DragGhostOrderText => this.FindControl<TextBlock>("DragGhostOrderText");
    private TextBlock DragGhostText => this.FindControl<TextBlock>("DragGhostText");
    private TextBlock DragGhostPositionText => this.FindControl<TextBlock>("DragGhostPositionText");
    private Image ActivePagePreviewImage => this.FindControl<Image>("ActivePagePreviewImage");
    private TextBlock ActivePagePreviewPlaceholder => this.FindControl<TextBlock>("ActivePagePreviewPlaceholder");
    private ProgressBar ActivePagePreviewLoading => this.FindControl<ProgressBar>("ActivePagePreviewLoading");

    public ReorderView()
    {
        InitializeComponent();
        ResponsiveViewModeHelper.Attach(this, width => ResponsiveViewModeHelper.ApplyTwoPane(ResponsiveTwoPaneGrid, width));
        _pdfService = (Application.Current as App)?.Services.GetService<PdfService>()!;

        // Tunnel routing lets these handlers see presses before the list items handle them.
        PagesListBox.AddHandler(PointerPressedEvent, OnPointerPressed, RoutingStrategies.Tunnel);
        PagesListBox.AddHandler(PointerMovedEvent, OnPointerMoved, RoutingStrategies.Tunnel);
        PagesListBox.AddHandler(PointerReleasedEvent, OnPointerReleased, RoutingStrategies.Tunnel);
        // Registered on the whole view, so the ghost keeps following the pointer outside the list.
        AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        AttachedToVisualTree += OnAttachedToVisualTree;
        DetachedFromVisualTree += OnDetachedFromVisualTree;
        DataContextChanged += OnDataContextChanged;

        SetPreviewPlaceholder(T("Select a page to preview it here."));
    }

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is ReorderViewModel vm && vm.IsBusy)
        {
            return;
        }

        var point = e.GetCurrentPoint(PagesListBox);
        if (point.Properties.IsLeftButtonPressed)
        {
            _mousePressPosition = e.GetPosition(PagesListBox);
            _dragTriggerEvent = e;

            // Null when the press lands outside any item, such as on a scroll bar; OnPointerMoved
            // then never starts a drag.
            _draggedContainer = (e.Source as Visual)?.GetVisualAncestors().OfType<ListBoxItem>().FirstOrDefault();
            _draggedData = _draggedContainer?.DataContext as PageItem;
            if (_draggedContainer != null)
            {
                _dragAnchorOffset = e.GetPosition(_draggedContainer);
                // A press anywhere in a row, its arrow buttons included, selects that row's page,
                // so the arrows move the page they sit on.
                if (DataContext is ReorderViewModel pressedVm)
                {
                    pressedVm.SelectedPage = _draggedData;
                }
            }
            _isPressed = true;
        }
    }

    private async void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (DataContext is ReorderViewModel vm && vm.IsBusy)
        {
            return;
        }

        // All four are set only by a left-button press on an item that has not yet been released
        // or turned into a drag.
        if (!_isPressed || _draggedData == null || _draggedContainer == null || _dragTriggerEvent == null) return;

        var pos = e.GetPosition(PagesListBox);
        // Euclidean distance: a move of 6 right and 8 down gives exactly 10, which does not pass
        // the strict > 10 test.
        double dist = Math.Sqrt(Math.Pow(pos.X - _mousePressPosition.X, 2) + Math.Pow(pos.Y - _mousePressPosition.Y, 2));

        if (dist > 10)
        {
            // Cleared before awaiting, so moves during the drag cannot start a second one.
            _isPressed = false;
            PopulateDragGhost(_draggedData);
            ApplyDragSourceVisual();
            DragGhost.Opacity = 0.92;
            UpdateGhostPosition(e.GetPosition(DragCanvas));
            var data = new DataTransfer();
            // OnDrop finds the page through _draggedData, not through this text.
            data.Add(DataTransferItem.CreateText($"page:{_draggedData.OriginalIndex}"));
            await DragDrop.DoDragDropAsync(_dragTriggerEvent, data, DragDropEffects.Move);
            // Runs once the drag ends, whether dropped or cancelled; OnDrop also resets, and
            // repeating the reset does no harm.
            ResetDragVisualState();
        }
    }

    private void PopulateDragGhost(PageItem page)
    {
        if (_draggedContainer != null)
        {
            // The ghost is at least 320 wide, and the anchor is clamped into it: with width 320,
            // an anchor X of 5 becomes 18 and 400 becomes 302; Math.Max keeps the upper bound from
            // falling below the lower one for small items.
            DragGhost.Width = Math.Max(320, _draggedContainer.Bounds.Width);
            _dragAnchorOffset = new Point(
                Math.Clamp(_dragAnchorOffset.X, 18, Math.Max(18, DragGhost.Width - 18)),
                Math.Clamp(_dragAnchorOffset.Y, 12, Math.Max(12, _draggedContainer.Bounds.Height - 12)));
        }

        DragGhostOrderText.Text = page.DisplayNumber.ToString();
        DragGhostText.Text = page.Label;
        DragGhostPositionText.Text = page.PositionSummary;
    }

    private void UpdateGhostPosition(Point pos)
    {
        // The ghost's top-left corner is the pointer minus the anchor, so the grip point stays
        // under the cursor.
        Canvas.SetLeft(DragGhost, pos.X - _dragAnchorOffset.X);
        Canvas.SetTop(DragGhost, pos.Y - _dragAnchorOffset.Y);
    }

    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // A release before the threshold ends the press without a drag; _draggedData stays until
        // the next press or reset.
        _isPressed = false;
        _dragTriggerEvent = null;
    }

    private void OnAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        AttachViewModelHandlers(DataContext as ReorderViewModel);
        _ = RefreshActivePreviewAsync();
    }

    private void OnDetachedFromVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        DetachViewModelHandlers(DataContext as ReorderViewModel);
        CancelPreviewLoad();
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        if (sender is not ReorderView view)
        {
            return;
        }

        // Unsubscribes the stored view model, since DataContext already holds the new one.
        DetachViewModelHandlers(_attachedViewModel);
        AttachViewModelHandlers(view.DataContext as ReorderViewModel);
        _ = RefreshActivePreviewAsync();
    }

    private void AttachViewModelHandlers(ReorderViewModel? vm)
    {
        // The reference check stops a double subscription when both the attach and
        // DataContext-changed events fire.
        if (vm == null || ReferenceEquals(_attachedViewModel, vm))
        {
            return;
        }

        _attachedViewModel = vm;
        vm.PropertyChanged += OnViewModelPropertyChanged;
    }

    private void DetachViewModelHandlers(ReorderViewModel? vm)
    {
        if (vm == null)
        {
            return;
        }

        vm.PropertyChanged -= OnViewModelPropertyChanged;
        if (ReferenceEquals(_attachedViewModel, vm))
        {
            _attachedViewModel = null;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only these two properties change what the preview shows.
        if (e.PropertyName is nameof(ReorderViewModel.SelectedPage) or nameof(ReorderViewModel.InputPath))
        {
            _ = RefreshActivePreviewAsync();
        }
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        if (DataContext is ReorderViewModel vm && vm.IsBusy)
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }

        var pos = e.GetPosition(PagesListBox);
        UpdateGhostPosition(e.GetPosition(DragCanvas));
        var target = PagesListBox.InputHitTest(pos) as Visual;
        var container = target?.GetVisualAncestors().OfType<ListBoxItem>().FirstOrDefault();

        // Cleared first so that only the hovered item carries a marker.
        ClearAllDropClasses();

        // Hovering over the dragged item itself shows no marker and refuses the move.
        if (container != null && container != _draggedContainer)
        {
            var localPos = e.GetPosition(container);
            // Upper half marks insert above, lower half below; OnDrop splits the item the same
            // way.
            if (localPos.Y < container.Bounds.Height / 2) container.Classes.Add("DragOverTop");
            else container.Classes.Add("DragOverBottom");
            e.DragEffects = DragDropEffects.Move;
        }
        else
        {
            e.DragEffects = DragDropEffects.None;
        }
    }

    private void OnDrop(object? sender, DragEventArgs e)
    {
        // While busy the drop is ignored and only the visuals are reset.
        if (DataContext is ReorderViewModel busyVm && busyVm.IsBusy)
        {
            ResetDragVisualState();
            return;
        }

        var pos = e.GetPosition(PagesListBox);
        var target = PagesListBox.InputHitTest(pos) as Visual;
        var container = target?.GetVisualAncestors().OfType<ListBoxItem>().FirstOrDefault();

        if (container != null && _draggedData != null && DataContext is ReorderViewModel vm)
        {
            // The target comes from the container's position in the list and the source from
            // vm.Pages, so both must index the same order.
            int targetIdx = PagesListBox.IndexFromContainer(container);
            int sourceIdx = vm.Pages.IndexOf(_draggedData);

            var localPos = e.GetPosition(container);
            bool isAfter = localPos.Y >= container.Bounds.Height / 2;

            if (targetIdx != -1 && sourceIdx != -1)
            {
                int insertIdx = isAfter ? targetIdx + 1 : targetIdx;
                // Compensates for the slot the source leaves: dropping index 1 after index 3 gives
                // 4, then 3; dropping index 4 before index 1 stays 1.
                if (sourceIdx < insertIdx) insertIdx--;

                // Keeps the index within 0 to Count-1, so dropping after the last item never
                // passes Count.
                insertIdx = Math.Clamp(insertIdx, 0, vm.Pages.Count - 1);
                vm.MovePage(sourceIdx, insertIdx);
                // Reselects the moved page so the preview follows it.
                vm.SelectedPage = _draggedData;
            }
        }
        ResetDragVisualState();
    }

    private void ClearAllDropClasses()
    {
        // Only realized containers carry classes; virtualized items have none to clear.
        foreach (var c in PagesListBox.GetRealizedContainers())
        {
            if (c is ListBoxItem item)
            {
                item.Classes.Remove("DragOverTop");
                item.Classes.Remove("DragOverBottom");
                item.Classes.Remove("Dragging");
            }
        }
    }

    private void ApplyDragSourceVisual()
    {
        if (_draggedContainer == null)
        {
            return;
        }

        // Dims and slightly shrinks the source item around its centre while it is dragged.
        _draggedContainer.Opacity = 0.38;
        _draggedContainer.RenderTransformOrigin = RelativePoint.Center;
        _draggedContainer.RenderTransform = new ScaleTransform(0.985, 0.985);
        _draggedContainer.Classes.Add("Dragging");
    }

    private void ResetDragVisualState()
    {
        if (_draggedContainer != null)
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
        _dragAnchorOffset = default;
    }

    private void OpenOutputFolder_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ReorderViewModel vm || string.IsNullOrWhiteSpace(vm.CompletedOutputPath))
        {
            return;
        }

        // The folder opens only if the output path has a directory part that still exists.
        var folder = Path.GetDirectoryName(vm.CompletedOutputPath);
        if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
        {
            return;
        }

        TryOpenPath(folder);
    }

    private void OpenOutputFile_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ReorderViewModel vm || string.IsNullOrWhiteSpace(vm.CompletedOutputPath) || !File.Exists(vm.CompletedOutputPath))
        {
            return;
        }

        TryOpenPath(vm.CompletedOutputPath);
    }

    private static void TryOpenPath(string path)
    {
        try
        {
            // UseShellExecute hands the path to the operating system, which opens a folder or file
            // with its default handler.
            Process.Start(new ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = true
            });
        }
        catch
        {
            // Silently ignore file manager launch issues.
        }
    }

    private async Task RefreshActivePreviewAsync()
    {
        // Any render still running is cancelled before a new request is judged.
        CancelPreviewLoad();

        if (DataContext is not ReorderViewModel vm || _pdfService == null)
        {
            SetPreviewPlaceholder(T("Preview not available."));
            return;
        }

        var page = vm.SelectedPage;
        var inputPath = vm.InputPath;

        if (page == null || string.IsNullOrWhiteSpace(inputPath) || !File.Exists(inputPath))
        {
            SetPreviewPlaceholder(T("Select a page to preview it here."));
            return;
        }

        // Cache hit: the same file (case-insensitive) and the same original page index are already
        // shown, so only visibility is restored.
        if (ActivePagePreviewImage.Source != null &&
            string.Equals(_lastPreviewPath, inputPath, StringComparison.OrdinalIgnoreCase) &&
            _lastPreviewPageIndex == page.OriginalIndex)
        {
            ActivePagePreviewPlaceholder.IsVisible = false;
            ActivePagePreviewImage.IsVisible = true;
            ActivePagePreviewLoading.IsVisible = false;
            return;
        }

        var previewCts = new CancellationTokenSource();
        _previewLoadCts = previewCts;
        // Captured locally; a later request bumps the field and makes this result stale.
        var requestVersion = ++_previewRequestVersion;
        ActivePagePreviewLoading.IsVisible = true;
        // An existing image stays visible while loading; the loading text appears only when
        // nothing is shown.
        if (ActivePagePreviewImage.Source == null)
        {
            ActivePagePreviewPlaceholder.Text = T("Loading preview...");
            ActivePagePreviewPlaceholder.IsVisible = true;
        }

        try
        {
            // The token only stops the task from starting; the check after the await drops the
            // result of a request that was cancelled meanwhile.
            var frame = await Task.Run(() => _pdfService.RenderPagePreview(inputPath, page.OriginalIndex, 360), previewCts.Token);
            // Read without Token, which throws once CancelPreviewLoad has disposed the source.
            if (previewCts.IsCancellationRequested || requestVersion != _previewRequestVersion)
            {
                return;
            }

            var bitmap = ToBitmap(frame);
            if (bitmap == null)
            {
                // A failed conversion keeps any earlier image instead of replacing it with an
                // error.
                if (ActivePagePreviewImage.Source == null)
                {
                    SetPreviewPlaceholder(T("Preview not available."));
                }

                return;
            }

            // The replaced bitmap is disposed, as SetPreviewPlaceholder disposes it.
            (ActivePagePreviewImage.Source as IDisposable)?.Dispose();
            ActivePagePreviewImage.Source = bitmap;
            ActivePagePreviewImage.IsVisible = true;
            ActivePagePreviewPlaceholder.IsVisible = false;
            _lastPreviewPath = inputPath;
            _lastPreviewPageIndex = page.OriginalIndex;
        }
        catch (OperationCanceledException)
        {
            // A newer preview request superseded this one.
        }
        catch
        {
            // The error text appears only if this is still the latest request and no image is
            // shown.
            if (requestVersion == _previewRequestVersion && ActivePagePreviewImage.Source == null)
            {
                SetPreviewPlaceholder(T("Preview not available."));
            }
        }
        finally
        {
            // Only the current request hides the indicator, so a superseded one cannot hide the
            // indicator of the newer load.
            if (ReferenceEquals(_previewLoadCts, previewCts))
            {
                ActivePagePreviewLoading.IsVisible = false;
            }

            previewCts.Dispose();
            if (ReferenceEquals(_previewLoadCts, previewCts))
            {
                _previewLoadCts = null;
            }
        }
    }

    private void CancelPreviewLoad()
    {
        if (_previewLoadCts == null)
        {
            return;
        }

        _previewLoadCts.Cancel();
        _previewLoadCts.Dispose();
        _previewLoadCts = null;
        ActivePagePreviewLoading.IsVisible = false;
    }

    private void SetPreviewPlaceholder(string message)
    {
        // The old bitmap is disposed before it is dropped.
        if (ActivePagePreviewImage.Source is IDisposable disposable)
        {
            disposable.Dispose();
        }

        ActivePagePreviewImage.Source = null;
        ActivePagePreviewImage.IsVisible = false;
        ActivePagePreviewPlaceholder.Text = message;
        ActivePagePreviewPlaceholder.IsVisible = true;
        ActivePagePreviewLoading.IsVisible = false;
        // Clearing the cache forces the next request to render again.
        _lastPreviewPath = null;
        _lastPreviewPageIndex = -1;
    }

    private static string T(string text)
    {
        // Falls back to the English literal when no language service or translation exists.
        return LanguageService.Current?.TranslateLiteral(text) ?? text;
    }

    private static Bitmap? ToBitmap(PdfPreviewFrame? frame)
    {
        // A missing or empty frame yields null, which the caller treats as no preview.
        if (frame == null || frame.Pixels.Length == 0)
        {
            return null;
        }

        try
        {
            // 96-DPI opaque BGRA bitmap; the frame's pixels are copied as one block, so their byte
            // layout must match the locked buffer.
            var bitmap = new WriteableBitmap(
                new PixelSize(frame.Width, frame.Height),
                new Vector(96, 96),
                PixelFormat.Bgra8888,
                AlphaFormat.Opaque);

            // Disposing the lock at the end of scope unlocks the bitmap before it is returned.
            using var framebuffer = bitmap.Lock();
            Marshal.Copy(frame.Pixels, 0, framebuffer.Address, frame.Pixels.Length);
            return bitmap;
        }
        catch
        {
            return null;
        }
    }
}
