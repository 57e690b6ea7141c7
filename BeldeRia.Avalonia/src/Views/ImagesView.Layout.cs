/*
 * Builds the image-to-PDF screen's control tree in code. Controls bind to view-model properties by
 * name, and named elements are registered so other code can find them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using BeldeRia.Avalonia.Controls;
using BeldeRia.Core.Models;

namespace BeldeRia.Avalonia.Views;

public partial class ImagesView : UserControl
{
    /// <summary>
    /// The named controls the code-behind uses, set as InitializeComponent registers them.
    /// </summary>
    private ListBox FilesListBox;
    /// <summary>
    /// Border created with Opacity 0 and a fixed width of 420, holding the order, name, size and
    /// path text blocks below, so it is invisible until its opacity is raised.
    /// </summary>
    private Border DragGhost;
    /// <summary>
    /// Canvas with hit testing off, so pointer and drop input pass through to the queue beneath it;
    /// it sets no column, so it shares column 0 with the queue card.
    /// </summary>
    private Canvas DragCanvas;
    /// <summary>
    /// Splits width 1.7 to 1.1 between the queue card (column 0) and the details pane (column 1).
    /// </summary>
    private Grid ResponsiveTwoPaneGrid;
    /// <summary>
    /// All four belong to the drag ghost; the path text is kept to one line, trimmed with an
    /// ellipsis.
    /// </summary>
    private TextBlock DragGhostOrderText, DragGhostText, DragGhostSizeText, DragGhostPathText;

    /// <summary>
    /// Registers every named element before attaching and completing the name scope. The drag ghost
    /// starts invisible on a canvas that ignores hits.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();
        Name = "RootImagesView";
        nameScope.Register("RootImagesView", this);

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

        var headerPanel = new StackPanel
        {
            Spacing = 4,
            Children =
            {
                new TextBlock { Text = "Image to PDF", Classes = { "hero-title" } },
                new TextBlock { Text = "Combine images into a standard PDF document.", Classes = { "subtle-text" }, FontSize = 16 },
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
        };

        var toolbarGrid = new Grid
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
                            [!ContentControl.ContentProperty] = new Binding("PickActionLabel"),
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
                        new StatBadge { Label = "Images", [!StatBadge.ValueProperty] = new Binding("ImageCount") },
                        new StatBadge { Label = "Size", [!StatBadge.ValueProperty] = new Binding("TotalSizeFormatted") }
                    }
                }
            }
        };

        var dragHintBorder = new Border
        {
            [Grid.RowProperty] = 1,
            Classes = { "soft-card" },
            Padding = new Thickness(12, 10, 12, 10),
            CornerRadius = new CornerRadius(14),
            [!Visual.IsVisibleProperty] = new Binding("HasFiles"),
            Child = new TextBlock
            {
                Text = "Drag images in from the desktop or reorder the queue here before export.",
                Classes = { "subtle-text" }
            }
        };

        var filesListBox = new ListBox
        {
            Name = "FilesListBox",
            Classes = { "queue-list" },
            [!ItemsControl.ItemsSourceProperty] = new Binding("Files"),
            [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedFile"),
            [!InputElement.IsEnabledProperty] = new Binding("CanInteractWithQueue"),
            [DragDrop.AllowDropProperty] = true,
            [ScrollViewer.VerticalScrollBarVisibilityProperty] = ScrollBarVisibility.Auto,
            [ScrollViewer.HorizontalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
            ItemTemplate = QueueItemTemplate
        };
        nameScope.Register("FilesListBox", FilesListBox = filesListBox);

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
                                            [!TextBlock.TextProperty] = new Binding("WorkflowKindLabel"),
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
                                [!TextBlock.TextProperty] = new Binding("EmptyStateTitle"),
                                Classes = { "section-title" },
                                HorizontalAlignment = HorizontalAlignment.Center
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("EmptyStateMessage"),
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
                                [!ContentControl.ContentProperty] = new Binding("PickActionLabel"),
                                [!Button.CommandProperty] = new Binding("PickImagesCommand"),
                                HorizontalAlignment = HorizontalAlignment.Center,
                                MinWidth = 160
                            },
                            new TextBlock
                            {
                                Text = "You can add more images and reorder them after import.",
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
        nameScope.Register("ResponsiveEmptyState", emptyState);

        var queueGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
            RowSpacing = 14,
            [!InputElement.IsEnabledProperty] = new Binding("CanInteractWithQueue"),
            Children =
            {
                toolbarGrid,
                dragHintBorder,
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
        };

        var queueCard = new SectionCard
        {
            [Grid.ColumnProperty] = 0,
            Header = "1. Build Image to PDF Queue",
            [!SectionCard.DescriptionProperty] = new Binding("QueueDescription"),
            Content = queueGrid
        };

        var activeImageCard = new SectionCard
        {
            Header = "Active Image",
            Description = "Select an image from the queue to inspect it before export.",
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
                            Converter = FindStaticResource("ImagePreviewConverter") as IValueConverter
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
        nameScope.Register("ResponsivePreviewCard", previewCard);

        var previewSectionCard = new SectionCard
        {
            Header = "Preview",
            Description = "Preview the selected image before building the PDF.",
            Content = previewCard
        };

        var busyCard = new Border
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
                                FontWeight = FontWeight.SemiBold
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
        };

        var openFolderButton = new Button { Classes = { "secondary" }, Content = "Open Folder" };
        openFolderButton.Click += OpenOutputFolder_Click;

        var openFileButton = new Button { Classes = { "secondary" }, Content = "Open File" };
        openFileButton.Click += OpenOutputFile_Click;

        var completedCard = new Border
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
                            new TextBlock { Text = "Saved to:", Classes = { "field-label" } },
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
                                [!Button.CommandProperty] = new Binding("ResetImagesStateCommand")
                            }
                        }
                    }
                }
            }
        };

        var failedCard = new Border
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
                            new TextBlock { Text = "Reason:", Classes = { "field-label" } },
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
                                [!Button.CommandProperty] = new Binding("RetryImagesToPdfCommand")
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
        };

        var exportPanel = new Border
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
                        [!TextBlock.TextProperty] = new Binding("IdleActionSummary"),
                        Classes = { "subtle-text" },
                        TextWrapping = TextWrapping.Wrap,
                        [!Visual.IsVisibleProperty] = new Binding("IsIdleState")
                    },
                    busyCard,
                    completedCard,
                    failedCard,
                    new Button
                    {
                        Classes = { "primary" },
                        [!ContentControl.ContentProperty] = new Binding("CreateActionLabel"),
                        [!Button.CommandProperty] = new Binding("ExecuteImagesToPdfCommand"),
                        [!Visual.IsVisibleProperty] = new Binding("IsIdleState"),
                        [!InputElement.IsEnabledProperty] = new Binding("CanCreatePdf"),
                        HorizontalAlignment = HorizontalAlignment.Stretch
                    }
                }
            }
        };

        var detailsGrid = new Grid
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
                        Children = { activeImageCard, previewSectionCard }
                    }
                },
                exportPanel
            }
        };

        var dragGhostOrderText = new TextBlock
        {
            Name = "DragGhostOrderText",
            Text = "1",
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeight.SemiBold
        };
        nameScope.Register("DragGhostOrderText", DragGhostOrderText = dragGhostOrderText);

        var dragGhostText = new TextBlock
        {
            Name = "DragGhostText",
            Text = "Image.png",
            Classes = { "body-text" },
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        nameScope.Register("DragGhostText", DragGhostText = dragGhostText);

        var dragGhostSizeText = new TextBlock
        {
            Name = "DragGhostSizeText",
            Text = "0 B",
            Classes = { "field-label" }
        };
        nameScope.Register("DragGhostSizeText", DragGhostSizeText = dragGhostSizeText);

        var dragGhostPathText = new TextBlock
        {
            Name = "DragGhostPathText",
            Text = "Path",
            Classes = { "subtle-text" },
            MaxLines = 1,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        nameScope.Register("DragGhostPathText", DragGhostPathText = dragGhostPathText);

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
        nameScope.Register("DragGhost", DragGhost = dragGhost);

        var dragCanvas = new Canvas
        {
            Name = "DragCanvas",
            IsHitTestVisible = false,
            Children = { dragGhost }
        };
        nameScope.Register("DragCanvas", DragCanvas = dragCanvas);

        var twoPaneGrid = new Grid
        {
            Name = "ResponsiveTwoPaneGrid",
            [Grid.RowProperty] = 1,
            ColumnDefinitions = new ColumnDefinitions("1.7*,1.1*"),
            ColumnSpacing = 18,
            Children = { queueCard, detailsGrid, dragCanvas }
        };
        nameScope.Register("ResponsiveTwoPaneGrid", ResponsiveTwoPaneGrid = twoPaneGrid);

        var pageBorder = new Border
        {
            Child = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
                RowSpacing = 18,
                Children = { headerPanel, twoPaneGrid }
            }
        };
        if (FindStaticResource("Space.PagePadding") is Thickness pagePadding)
        {
            pageBorder.Padding = pagePadding;
        }

        Content = pageBorder;

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Returns null when there is no current application or the key is missing. The page padding
    /// then stays at its default, and the preview binding gets no converter.
    /// </summary>
    private static object? FindStaticResource(string key) =>
        Application.Current is { } application && application.TryFindResource(key, out var value) ? value : null;
}
