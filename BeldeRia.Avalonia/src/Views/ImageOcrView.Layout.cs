/*
 * Builds the OCR queue screen in code and connects it to an ImageOcrViewModel taken from
 * DataContext. Pointer handlers let the user reorder the queue by dragging. A press on a drag
 * handle arms the drag, movement past a small threshold starts it, and the target index travels in
 * FilesBox.Tag as "insert:N" until release, which calls MoveFile. The drag-over check accepts
 * supported files and folders holding them. Width changes switch between a wide and a compact layout.
 * The drag fields are shared across these handlers, and Cleanup resets them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using BeldeRia.Core.Models;
using BeldeRia.Avalonia.Controls;

namespace BeldeRia.Avalonia.Views;

public partial class ImageOcrView : UserControl
{
  /// <summary>
  /// Each access looks the control up by name in the scope that InitializeComponent registers, so
  /// these return null until that scope exists, and every caller checks for null.
  /// </summary>
  private ListBox? FilesBox => this.FindControl<ListBox>("FilesListBox");
  /// <summary>
  /// The ghost card sits on DragCanvas, which is built with IsHitTestVisible false, so moving the
  /// ghost under the pointer never blocks hit tests on the queue rows beneath it.
  /// </summary>
  private Border? DragGhost => this.FindControl<Border>("DragGhost");
  private TextBlock? DragGhostText => this.FindControl<TextBlock>("DragGhostText");
  private TextBlock? DragGhostSizeText => this.FindControl<TextBlock>("DragGhostSizeText");
  private TextBlock? DragGhostPathText => this.FindControl<TextBlock>("DragGhostPathText");
  private TextBlock? DragGhostOrderText => this.FindControl<TextBlock>("DragGhostOrderText");
  /// <summary>
  /// UpdateGhostPos receives pointer positions relative to this canvas, so the ghost's Left and Top
  /// are canvas coordinates.
  /// </summary>
  private Canvas? DragCanvas => this.FindControl<Canvas>("DragCanvas");
  private Grid? ResponsiveTwoPaneGrid => this.FindControl<Grid>("ResponsiveTwoPaneGrid");
  private Border? ResponsiveEmptyState => this.FindControl<Border>("ResponsiveEmptyState");
  private Border? ResponsivePreviewCard => this.FindControl<Border>("ResponsivePreviewCard");
  /// <summary>
  /// MouseDownReorderArmed is set on press over a drag handle, and IsDraggingForReorder once the
  /// pointer moves far enough; the two index fields use -1 for "none".
  /// </summary>
  private bool IsDraggingForReorder;
  private bool MouseDownReorderArmed;
  /// <summary>
  /// Stored relative to the whole view, and PointerMoved measures against it in the same coordinate
  /// space, so the threshold check is not affected by the list scrolling.
  /// </summary>
  private Point MouseDownStart;
  /// <summary>
  /// Set from Vm.Files.IndexOf on an armed press, so it stays -1 if the pressed item is not in
  /// Files, and the release handler then skips MoveFile.
  /// </summary>
  private int DragFromIndex = -1;
  /// <summary>
  /// Holds the last insertion index computed during a drag, so PointerMoved can tell when the
  /// target row changes.
  /// </summary>
  private int DragOverIndex = -1;
  /// <summary>
  /// Widths are in device-independent pixels; for example, 800 is compact and 1000 is not. Only the
  /// empty state and preview card change here; the columns follow ResponsiveViewModeHelper.
  /// </summary>
  private const double CompactLayoutBreakpoint = 880d;
  private bool IsCompactLayout;
  /// <summary>
  /// Null whenever DataContext is not an ImageOcrViewModel, and every handler returns early in that
  /// case.
  /// </summary>
  private ImageOcrViewModel? Vm => DataContext as ImageOcrViewModel;
  protected override void OnLoaded(RoutedEventArgs e)
  {
    base.OnLoaded(e);
    // IsCompactLayout starts false, so at wide sizes this returns early and keeps the wide layout
    // that InitializeComponent already built.
    UpdateResponsiveLayout();
  }

  /// <summary>
  /// Width is read from the current Bounds, so a width of 879.5 counts as compact and exactly 880
  /// counts as wide.
  /// </summary>
  private void UpdateResponsiveLayout()
  {
    // Comparing with the cached flag means the sizes are reset only when the width crosses the
    // breakpoint, not on every resize.
    bool compact = Bounds.Width < CompactLayoutBreakpoint;
    if (IsCompactLayout == compact)
      return;
    IsCompactLayout = compact;
    // Either control can be missing before the name scope is complete, so each one is updated only
    // if it is found.
    if(ResponsiveEmptyState != null)
    {
      if(compact)
      {
        // Compact mode lifts the 420 px cap and the upward offset, so the empty state can use the
        // full pane width.
        ResponsiveEmptyState.MaxWidth = double.PositiveInfinity;
        ResponsiveEmptyState.Margin = new global::Avalonia.Thickness(0);
      }
      else
      {
        // These are the same values InitializeComponent gives the empty state, so switching back
        // restores the original wide look.
        ResponsiveEmptyState.MaxWidth = 420;
        ResponsiveEmptyState.Margin = new global::Avalonia.Thickness(0, -36, 0, 0);
      }
    }
    if(ResponsivePreviewCard != null)
    {
      if(compact)
      {
        // The compact layout swaps the width floor for a 220 px height floor on the preview card.
        ResponsivePreviewCard.MinWidth = 0;
        ResponsivePreviewCard.MinHeight = 220;
      }
      else
      {
        ResponsivePreviewCard.MinWidth = 320;
        ResponsivePreviewCard.MinHeight = 0;
      }
    }
    // Both the measure and the arrange passes are forced so the new sizes apply at once.
    InvalidateMeasure();
    InvalidateArrange();
  }

  /// <summary>
  /// Hit-tests at the pointer and walks up the Parent chain to the element whose DataContext is an
  /// ImageFileInfo, which is the queue row, then focuses that item.
  /// </summary>
  private void FilesBox_DoubleTapped(object? sender, global::Avalonia.Input.TappedEventArgs e)
  {
    if (FilesBox == null || Vm == null)
      return;
    // Taken relative to FilesBox because InputHitTest expects coordinates in that control's own
    // space.
    var p = e.GetPosition(FilesBox);
    // The hit is usually a text block or border inside the row template, not the row itself, which
    // is why the loop climbs through parents.
    var hit = FilesBox.InputHitTest(p) as global::Avalonia.StyledElement;
    while (hit != null)
    {
      if (hit.DataContext is ImageFileInfo f)
      {
        Vm.SelectedFile = f;
        e.Handled = true;
        return;
      }
      // The loop ends at null above the root, so a double tap on the list background changes
      // nothing and leaves the event unhandled.
      hit = hit.Parent as global::Avalonia.StyledElement;
    }
  }

  /// <summary>
  /// Uses the same parent walk. Reordering arms only when the hit element is named DragGrip or lies
  /// inside a ToggleButton, and the queue can be reordered. Capturing the pointer keeps move and
  /// release events coming to the list even outside its bounds.
  /// </summary>
  private void FilesBox_PointerPressed(object? sender, global::Avalonia.Input.PointerPressedEventArgs e)
  {
    if (FilesBox == null || Vm == null)
      return;
    var p = e.GetPosition(FilesBox);
    if (FilesBox.InputHitTest(p) is not global::Avalonia.StyledElement hit)
      return;
    while (hit != null)
    {
      if (hit.DataContext is ImageFileInfo f)
      {
        // Recorded even when the press does not arm a drag, and overwritten by the next press over
        // a row.
        MouseDownStart = e.GetPosition(this);
        bool dragHandle =
            hit.Name == "DragGrip"
            || (hit as global::Avalonia.Visual)?.FindAncestorOfType<global::Avalonia.Controls.Primitives.ToggleButton>() != null;
        MouseDownReorderArmed = CanReorderQueue() && dragHandle;
        if (MouseDownReorderArmed)
        {
          Vm.SelectedFile = f;
          DragFromIndex = Vm.Files.IndexOf(f);
          // Capture must be released elsewhere; nothing in these handlers releases it explicitly.
          e.Pointer.Capture(FilesBox);
        }
        // Returns at the first row found, whether or not the press armed a drag, so outer elements
        // are never checked.
        return;
      }
      hit = hit.Parent as global::Avalonia.StyledElement;
    }
  }

  private void FilesBox_PointerMoved(object? sender, global::Avalonia.Input.PointerEventArgs e)
  {
    if (FilesBox == null || Vm == null)
      return;
    if (MouseDownReorderArmed)
    {
      var p = e.GetPosition(this);
      // The threshold is 6 px on either axis. For example, a press at (100,50) followed by a move
      // to (104,57) starts the drag because the Y difference is 7. Arming is then cleared so this
      // check does not run again.
      if (Math.Abs(p.X - MouseDownStart.X) > 6 || Math.Abs(p.Y - MouseDownStart.Y) > 6)
      {
        IsDraggingForReorder = true;
        MouseDownReorderArmed = false;
      }
    }
    // Checked again on every move, so if the queue drops below two files during a drag, the
    // handler stops updating the ghost and the tag.
    if (!IsDraggingForReorder || !CanReorderQueue())
      return;
    UpdateGhostPos(e.GetPosition(DragCanvas));
    // The items are copied into a list so that ComputeInsertionIndex can call IndexOf on a fixed
    // set while hit-testing.
    int insertionIndex = ComputeInsertionIndex(e.GetPosition(FilesBox), FilesBox.Items.OfType<ImageFileInfo>().ToList());
    if (insertionIndex != DragOverIndex)
    {
      DragOverIndex = insertionIndex;
      ClearReorderClasses();
    }
    // The release handler reads the target index back from this string.
    FilesBox.Tag = $"insert:{insertionIndex}";
    // Only moves during an active reorder are marked handled, so ordinary hovering still reaches
    // the ListBox.
    e.Handled = true;
  }

  private void FilesBox_PointerReleased(object? sender, global::Avalonia.Input.PointerReleasedEventArgs e)
  {
    if (MouseDownReorderArmed)
    {
      MouseDownReorderArmed = false;
    }
    // A press that never moved has only disarmed by this point, so nothing is moved.
    if (!IsDraggingForReorder || !CanReorderQueue())
      return;
    // The drag flag is cleared before the tag is validated, so a missing or malformed tag ends the
    // drag without moving anything.
    IsDraggingForReorder = false;
    string? tag = FilesBox?.Tag as string;
    if (string.IsNullOrWhiteSpace(tag) || !tag.StartsWith("insert:") || Vm == null)
      return;
    // Skips the 7 characters of "insert:" before parsing the number.
    if (!int.TryParse(tag[7..], out int insertionIndex))
      return;
    // Example: dragging row 0 over row 2 leaves "insert:2" in the tag and calls MoveFile(0, 2);
    // releasing over empty space gives DragFromIndex back, so toIndex equals it and nothing moves.
    int lastIndex = Vm.Files.Count - 1;
    // CanReorderQueue ensures there are at least two files, so the range is valid; for example,
    // index 5 with four files becomes 3.
    int toIndex = Math.Clamp(insertionIndex, 0, lastIndex);
    if (DragFromIndex >= 0 && toIndex != DragFromIndex)
    {
      Vm.MoveFile(DragFromIndex, toIndex);
    }
    // Drag state is reset only on this successful path; the early returns above leave the indices
    // and the tag as they were.
    DragFromIndex = -1;
    DragOverIndex = -1;
    ClearReorderClasses();
    if (FilesBox != null)
      FilesBox.Tag = null;
  }

  private void FilesBox_DragEnter(object? sender, DragEventArgs e)
  {
    if (!ContainsSupportedFiles(e))
      return;
  }

  /// <summary>
  /// Runs for every drag-over event, so the supported-file check, including any folder scan,
  /// repeats while the pointer moves.
  /// </summary>
  private void FilesBox_DragOver(object? sender, DragEventArgs e)
  {
    // Shows the copy cursor only while the dragged data passes the supported-file check.
    e.DragEffects = ContainsSupportedFiles(e)
        ? DragDropEffects.Copy
        : DragDropEffects.None;
    e.Handled = true;
  }

  /// <summary>
  /// Returns true at the first file with a listed extension, compared case-insensitively, or the
  /// first folder that has such a file anywhere below it. Returns false when there is no view model
  /// or CanInteractWithQueue is false.
  /// </summary>
  private bool ContainsSupportedFiles(DragEventArgs e)
  {
    // This matches the list's IsEnabled binding to CanInteractWithQueue, so drops are refused
    // while the queue is locked.
    if (Vm == null || !Vm.CanInteractWithQueue)
      return false;
    // Returns null when the drag carries no storage items, such as plain text.
    var files = e.DataTransfer.TryGetFiles();
    if (files == null)
      return false;
    foreach (var item in files)
    {
      if (item is IStorageFile file)
      {
        string path = file.Path.LocalPath;
        if (!string.IsNullOrWhiteSpace(path)
            && IsSupportedOcrPath(path))
        {
          return true;
        }
      }
      else if (item is IStorageFolder folder)
      {
        string path = folder.Path.LocalPath;
        // EnumerateFiles is lazy and Any stops at the first supported file, but a folder with no
        // match is walked through every subfolder before returning false.
        if (!string.IsNullOrWhiteSpace(path)
            && Directory.Exists(path)
            && Directory.EnumerateFiles(path, "*.*", SearchOption.AllDirectories)
                .Any(IsSupportedOcrPath))
        {
          return true;
        }
      }
    }
    return false;
  }

  /// <summary>
  /// Puts the reorder drag back to idle by clearing the drag flag, both indices, the ghost's
  /// visibility and the list's insertion tag.
  /// </summary>
  private void Cleanup()
  {
    IsDraggingForReorder = false;
    DragFromIndex = -1;
    DragOverIndex = -1;
    if (DragGhost != null)
      DragGhost.Opacity = 0;
    ClearReorderClasses();
    if (FilesBox != null)
      FilesBox.Tag = null;
  }

  /// <summary>
  /// Reordering requires at least two files.
  /// </summary>
  private bool CanReorderQueue() =>
      Vm != null
      && Vm.Files.Count > 1;

  /// <summary>
  /// Returns the index of the hovered row, or falls back to DragFromIndex when the pointer is over
  /// a gap or the list background. For example, a row dragged from index 2 and released over empty
  /// space leaves the order unchanged.
  /// </summary>
  private int ComputeInsertionIndex(Point pointer, List<ImageFileInfo> items)
  {
    // An empty snapshot gives 0; with a non-empty list the result always falls within 0 to Count -
    // 1, or is the fallback.
    if (FilesBox == null || items.Count == 0)
      return 0;
    // The hit test runs before the drag check, but its result is used only during an active drag.
    var current = FilesBox.InputHitTest(pointer);
    if (!IsDraggingForReorder)
      return FallbackInsertionIndex();
    var currentStyled = current as global::Avalonia.StyledElement;
    // The walk stops at FilesBox itself, so a pointer over the list background resolves to the
    // fallback, not to anything above the list.
    while (currentStyled != null
           && currentStyled.DataContext is not ImageFileInfo
           && currentStyled != FilesBox)
    {
      currentStyled = currentStyled.Parent as global::Avalonia.StyledElement;
    }
    int index = currentStyled?.DataContext is ImageFileInfo hoveredItem
        ? items.IndexOf(hoveredItem)
        : FallbackInsertionIndex();
    // IndexOf gives -1 when the hovered item is missing from the snapshot, which also falls back
    // to the original index.
    if (index < 0)
      return FallbackInsertionIndex();
    return Math.Clamp(index, 0, items.Count - 1);
  }

  /// <summary>
  /// Using the start index as the fallback makes a release over a gap a no-op, because toIndex then
  /// equals DragFromIndex.
  /// </summary>
  private int FallbackInsertionIndex() => DragFromIndex;

  private void ClearReorderClasses()
  {
    if (FilesBox == null)
      return;
  }

  private void UpdateGhostPos(Point position)
  {
    // The ghost can be positioned only once both controls exist in the name scope.
    if (DragGhost == null || DragCanvas == null)
      return;
    // Offsets the ghost 14 px right and down from the pointer in canvas coordinates, and shows it
    // at 0.92 opacity only during a drag.
    Canvas.SetLeft(DragGhost, position.X + 14);
    Canvas.SetTop(DragGhost, position.Y + 14);
    DragGhost.Opacity = IsDraggingForReorder ? 0.92 : 0;
  }

  private void Retry_Click(object? sender, RoutedEventArgs e)
  {
    Vm?.ResetImageOcrState();
  }

  /// <summary>
  /// Builds the whole visual tree in code, with bindings by property name against DataContext. It
  /// ends by registering the named controls in a NameScope, which the FindControl properties depend
  /// on.
  /// </summary>
  private void InitializeComponent()
  {
    var nameScope = new NameScope();
    Name = "RootImageOcrView";
    nameScope.Register("RootImageOcrView", this);

    Styles.Add(new Style(x => x.Is<UserControl>().Descendant().OfType<Border>().Class("merge-empty-state"))
    {
      Setters =
      {
        new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PreviewCardBackgroundBrush")),
        new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PreviewCardBorderBrush")),
        new Setter(Border.BorderThicknessProperty, new Thickness(1)),
        new Setter(Border.CornerRadiusProperty, new CornerRadius(20))
      }
    });
    Styles.Add(new Style(x => x.Is<UserControl>().Descendant().OfType<Border>().Class("merge-empty-dropzone"))
    {
      Setters =
      {
        new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PreviewPanelBackgroundBrush")),
        new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PreviewPanelBorderBrush")),
        new Setter(Border.BorderThicknessProperty, new Thickness(1)),
        new Setter(Border.CornerRadiusProperty, new CornerRadius(18)),
        new Setter(Layoutable.MinWidthProperty, 320d),
        new Setter(Layoutable.MinHeightProperty, 108d)
      }
    });
    Styles.Add(new Style(x => x.Is<UserControl>().Descendant().OfType<Border>().Class("merge-empty-orb"))
    {
      Setters =
      {
        new Setter(Border.CornerRadiusProperty, new CornerRadius(22)),
        new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PreviewPanelBorderBrush")),
        new Setter(Border.BorderThicknessProperty, new Thickness(1))
      }
    });

    var filesListBox = new ListBox
    {
      Name = "FilesListBox",
      Classes = { "queue-list" },
      [!ListBox.ItemsSourceProperty] = new Binding("Files"),
      [!ListBox.SelectedItemProperty] = new Binding("SelectedFile"),
      [!InputElement.IsEnabledProperty] = new Binding("CanInteractWithQueue"),
      [DragDrop.AllowDropProperty] = true,
      [ScrollViewer.VerticalScrollBarVisibilityProperty] = ScrollBarVisibility.Auto,
      [ScrollViewer.HorizontalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
      ItemTemplate = new FuncDataTemplate<ImageFileInfo>((_, _) => CreateQueueItem())
    };

    var emptyState = new Border
    {
      Name = "ResponsiveEmptyState",
      [!Visual.IsVisibleProperty] = new Binding("!HasFiles"),
      Classes = { "merge-empty-state" },
      Padding = new Thickness(28),
      MaxWidth = 420,
      HorizontalAlignment = HorizontalAlignment.Center,
      VerticalAlignment = VerticalAlignment.Center,
      Margin = new Thickness(0, -36, 0, 0),
      Child = new StackPanel
      {
        Spacing = 16,
        HorizontalAlignment = HorizontalAlignment.Center,
        Children =
        {
          new Border
          {
            Classes = { "merge-empty-dropzone" },
            HorizontalAlignment = HorizontalAlignment.Center,
            Child = new Grid
            {
              Children =
              {
                new Button
                {
                  [!Button.CommandProperty] = new Binding("PickImagesCommand"),
                  HorizontalAlignment = HorizontalAlignment.Center,
                  VerticalAlignment = VerticalAlignment.Center,
                  Background = Brushes.Transparent,
                  BorderThickness = new Thickness(0),
                  Padding = new Thickness(0),
                  MinWidth = 0,
                  MinHeight = 0,
                  Content = new Border
                  {
                    Classes = { "merge-empty-orb" },
                    Width = 72,
                    Height = 72,
                    [!Border.BackgroundProperty] = new DynamicResourceExtension("PreviewBadgeActiveBrush"),
                    Child = new TextBlock
                    {
                      Text = "OCR",
                      FontSize = 18,
                      [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush"),
                      HorizontalAlignment = HorizontalAlignment.Center,
                      VerticalAlignment = VerticalAlignment.Center
                    }
                  }
                }
              }
            }
          },
          new StackPanel
          {
            Spacing = 6,
            HorizontalAlignment = HorizontalAlignment.Center,
            Children =
            {
              new TextBlock
              {
                Text = "No files loaded",
                Classes = { "section-title" },
                HorizontalAlignment = HorizontalAlignment.Center
              },
              new TextBlock
              {
                Text = "Drag scanned image or PDF files here, or browse to start building the searchable PDF queue.",
                Classes = { "subtle-text" },
                MaxWidth = 360,
                TextAlignment = TextAlignment.Center
              }
            }
          },
          new StackPanel
          {
            Spacing = 8,
            HorizontalAlignment = HorizontalAlignment.Center,
            Children =
            {
              new Button
              {
                Classes = { "secondary" },
                Content = "Browse Files",
                [!Button.CommandProperty] = new Binding("PickImagesCommand"),
                HorizontalAlignment = HorizontalAlignment.Center,
                MinWidth = 160
              },
              new TextBlock
              {
                Text = "You can add more images and adjust order after import.",
                Classes = { "field-label" },
                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextMutedBrush"),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center
              }
            }
          }
        }
      }
    };

    var previewCard = new Border
    {
      Name = "ResponsivePreviewCard",
      Classes = { "soft-card" },
      Padding = new Thickness(10),
      CornerRadius = new CornerRadius(14),
      Child = new Grid
      {
        Children =
        {
          new Image
          {
            [!Image.SourceProperty] = new Binding("SelectedFile")
            {
              Converter = Application.Current?.FindResource("ImagePreviewConverter") as IValueConverter
            },
            Stretch = Stretch.Uniform,
            Margin = new Thickness(4)
          },
          new TextBlock
          {
            Text = "Preview not available.",
            Classes = { "subtle-text" },
            [!Visual.IsVisibleProperty] = new Binding("SelectedFile") { Converter = ObjectConverters.IsNull },
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            TextAlignment = TextAlignment.Center
          }
        }
      }
    };

    var openFolderButton = new Button { Classes = { "secondary" }, Content = "Open Folder" };
    openFolderButton.Click += OpenOutputFolder_Click;
    var openFileButton = new Button { Classes = { "secondary" }, Content = "Open File" };
    openFileButton.Click += OpenOutputFile_Click;

    var dragGhostOrderText = new TextBlock
    {
      Name = "DragGhostOrderText",
      Text = "1",
      HorizontalAlignment = HorizontalAlignment.Center,
      VerticalAlignment = VerticalAlignment.Center,
      FontWeight = FontWeight.SemiBold
    };
    var dragGhostText = new TextBlock
    {
      Name = "DragGhostText",
      Text = "Image.png",
      Classes = { "body-text" },
      FontWeight = FontWeight.SemiBold,
      TextTrimming = TextTrimming.CharacterEllipsis
    };
    var dragGhostSizeText = new TextBlock
    {
      Name = "DragGhostSizeText",
      Text = "0 B",
      Classes = { "field-label" }
    };
    var dragGhostPathText = new TextBlock
    {
      Name = "DragGhostPathText",
      Text = "Path",
      Classes = { "subtle-text" },
      MaxLines = 1,
      TextTrimming = TextTrimming.CharacterEllipsis
    };
    var dragGhost = new Border
    {
      Name = "DragGhost",
      Opacity = 0,
      Classes = { "soft-card" },
      Padding = new Thickness(12),
      Width = 420,
      CornerRadius = new CornerRadius(14),
      Child = new Grid
      {
        ColumnDefinitions = new ColumnDefinitions("3,56,*,Auto"),
        ColumnSpacing = 12,
        Children =
        {
          new Border
          {
            Width = 3,
            Height = 48,
            [!Border.BackgroundProperty] = new DynamicResourceExtension("PrimaryBlueBrush"),
            CornerRadius = new CornerRadius(999),
            VerticalAlignment = VerticalAlignment.Center
          },
          new StackPanel
          {
            [Grid.ColumnProperty] = 1,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center,
            Children =
            {
              new TextBlock
              {
                Text = "\uE8A5",
                FontFamily = new FontFamily("Segoe MDL2 Assets"),
                FontSize = 13,
                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextMutedBrush")
              },
              new Border
              {
                Width = 32,
                Height = 32,
                [!Border.BackgroundProperty] = new DynamicResourceExtension("BadgeBackgroundBrush"),
                CornerRadius = new CornerRadius(10),
                Child = dragGhostOrderText
              }
            }
          },
          new StackPanel
          {
            [Grid.ColumnProperty] = 2,
            Spacing = 3,
            Children = { dragGhostText, dragGhostSizeText, dragGhostPathText }
          }
        }
      }
    };
    var dragCanvas = new Canvas
    {
      Name = "DragCanvas",
      IsHitTestVisible = false,
      Children = { dragGhost }
    };

    var twoPaneGrid = new Grid
    {
      Name = "ResponsiveTwoPaneGrid",
      [Grid.RowProperty] = 1,
      ColumnDefinitions = new ColumnDefinitions("1.7*,1.1*"),
      ColumnSpacing = 18,
      Children =
      {
        new SectionCard
        {
          [Grid.ColumnProperty] = 0,
          Header = "1. Build Scan Queue",
          Description = "Add scanned images or scanned PDFs in the order you want them processed into one searchable optimized PDF.",
          Content = new Grid
          {
            RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
            RowSpacing = 14,
            [!InputElement.IsEnabledProperty] = new Binding("CanInteractWithQueue"),
            Children =
            {
              new Grid
              {
                RowDefinitions = new RowDefinitions("Auto,Auto"),
                RowSpacing = 12,
                Children =
                {
                  new WrapPanel
                  {
                    Orientation = Orientation.Horizontal,
                    ItemSpacing = 10,
                    LineSpacing = 10,
                    Children =
                    {
                      new Button
                      {
                        Classes = { "primary" },
                        Content = "Select Files",
                        [!Button.CommandProperty] = new Binding("PickImagesCommand")
                      },
                      new Button
                      {
                        Classes = { "secondary" },
                        Content = "Reset Order",
                        [!Button.CommandProperty] = new Binding("ResetOrderCommand")
                      },
                      new Button
                      {
                        Classes = { "secondary" },
                        Content = "Clear Queue",
                        [!Button.CommandProperty] = new Binding("ClearImagesCommand")
                      }
                    }
                  },
                  new WrapPanel
                  {
                    [Grid.RowProperty] = 1,
                    Orientation = Orientation.Horizontal,
                    ItemSpacing = 10,
                    LineSpacing = 10,
                    [!Visual.IsVisibleProperty] = new Binding("HasFiles"),
                    Children =
                    {
                      new StatBadge
                      {
                        Label = "Images",
                        [!StatBadge.ValueProperty] = new Binding("ImageCount")
                      },
                      new StatBadge
                      {
                        Label = "Size",
                        [!StatBadge.ValueProperty] = new Binding("TotalSizeFormatted")
                      }
                    }
                  }
                }
              },
              new Border
              {
                [Grid.RowProperty] = 1,
                Classes = { "soft-card" },
                Padding = new Thickness(12, 10, 12, 10),
                CornerRadius = new CornerRadius(14),
                [!Visual.IsVisibleProperty] = new Binding("HasFiles"),
                Child = new TextBlock
                {
                  Text = "Drop scanned images or PDFs in from the desktop, or reorder the queue before OCR runs.",
                  Classes = { "subtle-text" }
                }
              },
              new Grid
              {
                [Grid.RowProperty] = 2,
                MinHeight = 280,
                Children = { filesListBox, emptyState }
              },
              new TextBlock
              {
                [Grid.RowProperty] = 3,
                [!TextBlock.TextProperty] = new Binding("QueueSummary"),
                Classes = { "field-label" },
                [!Visual.IsVisibleProperty] = new Binding("HasFiles")
              }
            }
          }
        },
        new Grid
        {
          [Grid.ColumnProperty] = 1,
          MinWidth = 320,
          MinHeight = 0,
          RowDefinitions = new RowDefinitions("*,Auto"),
          RowSpacing = 12,
          [!Visual.IsVisibleProperty] = new Binding("HasFiles"),
          Children =
          {
            new ScrollViewer
            {
              [Grid.RowProperty] = 0,
              VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
              HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
              Content = new StackPanel
              {
                Spacing = 16,
                Children =
                {
                  new SectionCard
                  {
                    Header = "Selected File",
                    Description = "Select a queued file to inspect it before OCR runs.",
                    Content = new Border
                    {
                      Classes = { "soft-card" },
                      Padding = new Thickness(14),
                      CornerRadius = new CornerRadius(14),
                      Child = new StackPanel
                      {
                        Spacing = 14,
                        Children =
                        {
                          new StackPanel
                          {
                            Spacing = 4,
                            Children =
                            {
                              new TextBlock
                              {
                                [!TextBlock.TextProperty] = new Binding("SelectedFileLabelDisplay"),
                                Classes = { "body-text" },
                                FontWeight = FontWeight.SemiBold,
                                TextWrapping = TextWrapping.Wrap
                              },
                              new TextBlock
                              {
                                [!TextBlock.TextProperty] = new Binding("SelectedFileDetailsDisplay"),
                                Classes = { "subtle-text" },
                                MaxLines = 3,
                                TextTrimming = TextTrimming.CharacterEllipsis
                              }
                            }
                          },
                          new WrapPanel
                          {
                            Orientation = Orientation.Horizontal,
                            ItemSpacing = 10,
                            LineSpacing = 10,
                            Children =
                            {
                              new StatBadge
                              {
                                Label = "Order",
                                [!StatBadge.ValueProperty] = new Binding("SelectedFile.OrderNumber") { TargetNullValue = "-" }
                              },
                              new StatBadge
                              {
                                Label = "Size",
                                [!StatBadge.ValueProperty] = new Binding("SelectedFile.FileSizeFormatted") { TargetNullValue = "-" }
                              }
                            }
                          }
                        }
                      }
                    }
                  },
                  new SectionCard
                  {
                    Header = "Preview",
                    Description = "Preview is shown for image files before OCR runs.",
                    Content = previewCard
                  }
                }
              }
            },
            new Border
            {
              [Grid.RowProperty] = 1,
              Classes = { "shell-card" },
              Padding = new Thickness(14),
              Child = new StackPanel
              {
                Spacing = 10,
                Children =
                {
                  new TextBlock
                  {
                    Text = "Creates a searchable PDF and reduces file size when possible.",
                    Classes = { "subtle-text" },
                    TextWrapping = TextWrapping.Wrap,
                    [!Visual.IsVisibleProperty] = new Binding("IsIdleState")
                  },
                  new Border
                  {
                    Classes = { "soft-card" },
                    Padding = new Thickness(12),
                    CornerRadius = new CornerRadius(14),
                    [!Visual.IsVisibleProperty] = new Binding("IsProcessingState"),
                    Child = new StackPanel
                    {
                      Spacing = 10,
                      Children =
                      {
                        new StackPanel
                        {
                          Spacing = 4,
                          Children =
                          {
                            new TextBlock
                            {
                              [!TextBlock.TextProperty] = new Binding("WorkflowTitle"),
                              Classes = { "body-text" },
                              FontWeight = FontWeight.SemiBold,
                              TextWrapping = TextWrapping.Wrap
                            },
                            new TextBlock
                            {
                              [!TextBlock.TextProperty] = new Binding("WorkflowMessage"),
                              Classes = { "subtle-text" },
                              TextWrapping = TextWrapping.Wrap
                            },
                            new TextBlock
                            {
                              [!TextBlock.TextProperty] = new Binding("WorkflowDurationText"),
                              Classes = { "field-label" },
                              [!Visual.IsVisibleProperty] = new Binding("HasWorkflowDuration")
                            }
                          }
                        },
                        new ProgressBar { IsIndeterminate = true }
                      }
                    }
                  },
                  new Border
                  {
                    Classes = { "soft-card" },
                    Padding = new Thickness(12),
                    CornerRadius = new CornerRadius(14),
                    [!Visual.IsVisibleProperty] = new Binding("IsSuccessState"),
                    Child = new StackPanel
                    {
                      Spacing = 10,
                      Children =
                      {
                        new StackPanel
                        {
                          Spacing = 4,
                          Children =
                          {
                            new TextBlock
                            {
                              Text = "✓ Searchable PDF created",
                              Classes = { "body-text" },
                              FontWeight = FontWeight.SemiBold
                            },
                            new TextBlock
                            {
                              [!TextBlock.TextProperty] = new Binding("WorkflowDurationText"),
                              Classes = { "field-label" },
                              [!Visual.IsVisibleProperty] = new Binding("HasWorkflowDuration")
                            },
                            new TextBlock
                            {
                              Text = "Saved to:",
                              Classes = { "field-label" }
                            },
                            new TextBlock
                            {
                              [!TextBlock.TextProperty] = new Binding("CompletedOutputPath"),
                              Classes = { "subtle-text" },
                              TextWrapping = TextWrapping.Wrap
                            }
                          }
                        },
                        new WrapPanel
                        {
                          Orientation = Orientation.Horizontal,
                          ItemSpacing = 8,
                          LineSpacing = 8,
                          Children =
                          {
                            openFolderButton,
                            openFileButton,
                            new Button
                            {
                              Classes = { "primary" },
                              Content = "Create Again",
                              [!Button.CommandProperty] = new Binding("ResetImageOcrStateCommand")
                            }
                          }
                        }
                      }
                    }
                  },
                  new Border
                  {
                    Classes = { "soft-card" },
                    Padding = new Thickness(12),
                    CornerRadius = new CornerRadius(14),
                    [!Visual.IsVisibleProperty] = new Binding("IsErrorState"),
                    Child = new StackPanel
                    {
                      Spacing = 10,
                      Children =
                      {
                        new StackPanel
                        {
                          Spacing = 4,
                          Children =
                          {
                            new TextBlock
                            {
                              [!TextBlock.TextProperty] = new Binding("WorkflowTitle"),
                              Classes = { "body-text" },
                              FontWeight = FontWeight.SemiBold
                            },
                            new TextBlock
                            {
                              [!TextBlock.TextProperty] = new Binding("WorkflowDurationText"),
                              Classes = { "field-label" },
                              [!Visual.IsVisibleProperty] = new Binding("HasWorkflowDuration")
                            },
                            new TextBlock
                            {
                              Text = "Reason:",
                              Classes = { "field-label" }
                            },
                            new TextBlock
                            {
                              [!TextBlock.TextProperty] = new Binding("WorkflowMessage"),
                              Classes = { "subtle-text" },
                              TextWrapping = TextWrapping.Wrap
                            }
                          }
                        },
                        new WrapPanel
                        {
                          Orientation = Orientation.Horizontal,
                          ItemSpacing = 8,
                          LineSpacing = 8,
                          Children =
                          {
                            new Button
                            {
                              Classes = { "primary" },
                              Content = "Retry",
                              [!Button.CommandProperty] = new Binding("RetryImageOcrCommand")
                            },
                            new Button
                            {
                              Classes = { "secondary" },
                              Content = "Choose Location",
                              [!Button.CommandProperty] = new Binding("ChooseOutputLocationCommand")
                            }
                          }
                        }
                      }
                    }
                  },
                  new Button
                  {
                    Classes = { "primary" },
                    [!ContentControl.ContentProperty] = new Binding("CreateActionLabel"),
                    [!Button.CommandProperty] = new Binding("ExecuteImageOcrCommand"),
                    [!Visual.IsVisibleProperty] = new Binding("IsIdleState"),
                    [!InputElement.IsEnabledProperty] = new Binding("CanCreatePdf"),
                    HorizontalAlignment = HorizontalAlignment.Stretch
                  }
                }
              }
            }
          }
        },
        dragCanvas
      }
    };

    var pageBorder = new Border
    {
      Child = new Grid
      {
        RowDefinitions = new RowDefinitions("Auto,*"),
        RowSpacing = 18,
        Children =
        {
          new StackPanel
          {
            Spacing = 4,
            Children =
            {
              new TextBlock
              {
                Text = "Searchable PDF",
                Classes = { "hero-title" }
              },
              new TextBlock
              {
                Text = "Create a searchable PDF from scanned images or scanned PDF files, with automatic optimization.",
                Classes = { "subtle-text" },
                FontSize = 16
              },
              new Border
              {
                Height = 1,
                [!Border.BackgroundProperty] = new DynamicResourceExtension("ShellBorderBrush"),
                Margin = new Thickness(0, 8, 0, 0)
              },
              new Border
              {
                Classes = { "shell-card" },
                [!Visual.IsVisibleProperty] = new Binding("IsFreeTrial"),
                Child = new Grid
                {
                  ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                  ColumnSpacing = 12,
                  Children =
                  {
                    new Border
                    {
                      [!Border.BackgroundProperty] = new DynamicResourceExtension("WarningBrush"),
                      Width = 10,
                      Height = 10,
                      CornerRadius = new CornerRadius(999),
                      VerticalAlignment = VerticalAlignment.Center
                    },
                    new TextBlock
                    {
                      [Grid.ColumnProperty] = 1,
                      [!TextBlock.TextProperty] = new Binding("FreePlanSummary"),
                      Classes = { "subtle-text" },
                      FontSize = 15,
                      TextWrapping = TextWrapping.Wrap,
                      VerticalAlignment = VerticalAlignment.Center
                    }
                  }
                }
              }
            }
          },
          twoPaneGrid
        }
      }
    };
    if (Application.Current?.FindResource("Space.PagePadding") is Thickness pagePadding)
      pageBorder.Padding = pagePadding;
    Content = pageBorder;

    foreach (var named in new Control[]
             {
               twoPaneGrid, filesListBox, emptyState, previewCard, dragCanvas, dragGhost,
               dragGhostOrderText, dragGhostText, dragGhostSizeText, dragGhostPathText
             })
    {
      nameScope.Register(named.Name!, named);
    }
    NameScope.SetNameScope(this, nameScope);
    nameScope.Complete();
  }
}
