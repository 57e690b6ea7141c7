/*
 * Code-behind for the page-removal list. It keeps the items control pointed at the view model's
 * pages and refreshes it when the data context or relevant view model properties change. Presses
 * anywhere in a row are resolved to a page number and sent to the select command. It subscribes to
 * the current view model's PropertyChanged and unsubscribes on detach, so a view that has left the
 * tree stops reacting.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using BeldeRia.Avalonia.Services;
using BeldeRia.Avalonia.ViewModels;
using System.ComponentModel;

namespace BeldeRia.Avalonia.Views;

public partial class RemovePagesView : UserControl
{
    public RemovePagesView()
    {
        InitializeComponent();
        // handledEventsToo lets this handler still see presses that a child, such as the row's
        // button, has already handled.
        AddHandler(InputElement.PointerPressedEvent, OnPagePointerPressed, handledEventsToo: true);
        AddHandler(DragDrop.DragOverEvent, OnPageDragOver);
        AddHandler(DragDrop.DropEvent, OnPageDrop);
        AttachedToVisualTree += (_, _) => UpdateSelectionVisuals();
        DetachedFromVisualTree += (_, _) => ClearPropertyChanged();
    }

    private RemovePagesViewModel? Vm => DataContext as RemovePagesViewModel;
    /// <summary>
    /// A missing or different data context yields false.
    /// </summary>
    public bool ActionEnabled => Vm?.HasRemovedPages == true;

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property != DataContextProperty)
        {
            return;
        }

        if (change.OldValue is INotifyPropertyChanged previous)
        {
            previous.PropertyChanged -= OnViewModelPropertyChanged;
        }

        // Removing the handler from the new context before adding it keeps the subscription
        // single, even if it was already attached.
        ClearPropertyChanged();

        if (DataContext is INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += OnViewModelPropertyChanged;
        }

        UpdateSelectionVisuals();
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Other property changes are ignored because they don't alter the list's contents.
        if (e.PropertyName is nameof(RemovePagesViewModel.RemovedPageNumbers)
            or nameof(RemovePagesViewModel.PageCount)
            or nameof(RemovePagesViewModel.HasDocument))
        {
            UpdateSelectionVisuals();
        }
    }

    private void ClearPropertyChanged()
    {
        if (DataContext is INotifyPropertyChanged changed)
        {
            changed.PropertyChanged -= OnViewModelPropertyChanged;
        }
    }

    private void UpdateSelectionVisuals()
    {
        PageItems.ItemsSource = Vm?.Pages;
        PageItems.InvalidateVisual();
    }

    private void OnPagePointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Right-button presses never change the selection.
        if (Vm is null || e.GetCurrentPoint(this).Properties.IsRightButtonPressed)
        {
            return;
        }

        // A null result means the press landed outside any page row, so nothing is selected.
        var pageNumber = PdfPageDragDrop.FindPageNumber(e.Source as Control ?? sender as Control ?? this);
        if (pageNumber is { } currentPage)
        {
            Vm.SelectPageCommand.Execute(currentPage);
        }
    }

    private void OnPageDragOver(object? sender, DragEventArgs e)
    {
        OrderReorderDragDrop.UpdateDragFeedback(this, e);
    }

    private void OnPageDrop(object? sender, DragEventArgs e)
    {
        // OR adds Move to the effects already set instead of replacing them.
        e.DragEffects |= DragDropEffects.Move;
    }
}
