/*
 * Code-behind for a queue entry that exposes three bindable commands and mirrors the bound
 * ImageFileInfo's IsSelected into a ":selected" pseudo-class. The markup's styles use that
 * pseudo-class to recolour the card and badge and show the indicator bar. Each time DataContext
 * changes, the control moves its PropertyChanged subscription to the new item.
 */
using Avalonia.Controls;
using Avalonia;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using BeldeRia.Core.Models;
using System.Windows.Input;

namespace BeldeRia.Avalonia.Controls;

public partial class ImageQueueItem : UserControl
{
	public ImageQueueItem()
	{
		InitializeComponent();
		DataContextChanged += OnDataContextChanged;
	}

	/// <summary>
	/// The entry's buttons reach this through a $parent binding and pass their own data item as the
	/// command parameter.
	/// </summary>
	public static readonly StyledProperty<ICommand?> MoveUpCommandProperty =
		AvaloniaProperty.Register<ImageQueueItem, ICommand?>(nameof(MoveUpCommand));

	public ICommand? MoveUpCommand
	{
		get => GetValue(MoveUpCommandProperty);
		set => SetValue(MoveUpCommandProperty, value);
	}

	public static readonly StyledProperty<ICommand?> MoveDownCommandProperty =
		AvaloniaProperty.Register<ImageQueueItem, ICommand?>(nameof(MoveDownCommand));

	public ICommand? MoveDownCommand
	{
		get => GetValue(MoveDownCommandProperty);
		set => SetValue(MoveDownCommandProperty, value);
	}

	public static readonly StyledProperty<ICommand?> RemoveCommandProperty =
		AvaloniaProperty.Register<ImageQueueItem, ICommand?>(nameof(RemoveCommand));

	public ICommand? RemoveCommand
	{
		get => GetValue(RemoveCommandProperty);
		set => SetValue(RemoveCommandProperty, value);
	}

	private void OnDataContextChanged(object? sender, System.EventArgs e)
	{
		// Detach from the previous item first, so later changes to that item no longer restyle
		// this control.
		if (_trackedFile is not null)
			_trackedFile.PropertyChanged -= OnTrackedFilePropertyChanged;

		_trackedFile = DataContext as ImageFileInfo;

		if (_trackedFile is not null)
		{
			_trackedFile.PropertyChanged += OnTrackedFilePropertyChanged;
			UpdateSelectionState();
		}
	}

	private void OnTrackedFilePropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// Other property changes are ignored because only IsSelected affects the highlight.
		if (e.PropertyName == nameof(ImageFileInfo.IsSelected))
			UpdateSelectionState();
	}

	private void UpdateSelectionState()
	{
		// With no tracked item, the ?. comparison yields false, so the entry is shown unselected.
		PseudoClasses.Set(":selected", _trackedFile?.IsSelected == true);
	}

	private ImageFileInfo? _trackedFile;
}
