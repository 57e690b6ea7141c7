/*
 * Code-behind for a queue card showing one PdfFileInfo. Three command properties let the host
 * supply move-up, move-down and remove actions, and the card's buttons pass the bound file to
 * them. When the data context changes, the card swaps its change subscription to the new file and
 * copies that file's IsSelected flag into the :selected pseudo-class that drives the highlight
 * styles.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using BeldeRia.Core.Models;

namespace BeldeRia.Avalonia.Controls;

public partial class FileQueueItem : UserControl
{
    public static readonly StyledProperty<ICommand?> MoveUpCommandProperty =
        AvaloniaProperty.Register<FileQueueItem, ICommand?>(nameof(MoveUpCommand));

    public static readonly StyledProperty<ICommand?> MoveDownCommandProperty =
        AvaloniaProperty.Register<FileQueueItem, ICommand?>(nameof(MoveDownCommand));

    public static readonly StyledProperty<ICommand?> RemoveCommandProperty =
        AvaloniaProperty.Register<FileQueueItem, ICommand?>(nameof(RemoveCommand));

    /// <summary>
    /// Holds the file currently subscribed to, so its handler can be detached when the context
    /// changes.
    /// </summary>
    private PdfFileInfo? _trackedFile;

    public FileQueueItem()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    public ICommand? MoveUpCommand
    {
        get => GetValue(MoveUpCommandProperty);
        set => SetValue(MoveUpCommandProperty, value);
    }

    public ICommand? MoveDownCommand
    {
        get => GetValue(MoveDownCommandProperty);
        set => SetValue(MoveDownCommandProperty, value);
    }

    public ICommand? RemoveCommand
    {
        get => GetValue(RemoveCommandProperty);
        set => SetValue(RemoveCommandProperty, value);
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        if (_trackedFile is not null)
        {
            // Detaching first stops a reused card from reacting to the file it showed before.
            _trackedFile.PropertyChanged -= OnTrackedFilePropertyChanged;
        }

        _trackedFile = DataContext as PdfFileInfo;

        if (_trackedFile is not null)
        {
            _trackedFile.PropertyChanged += OnTrackedFilePropertyChanged;
            // Sync now, because the new file may already be selected and no change event will
            // report that.
            UpdateSelectionState();
        }
    }

    private void OnTrackedFilePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PdfFileInfo.IsSelected))
        {
            UpdateSelectionState();
        }
    }

    private void UpdateSelectionState()
    {
        PseudoClasses.Set(":selected", _trackedFile?.IsSelected ?? false);
    }
}
