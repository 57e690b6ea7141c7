/*
 * Builds the whole rotate-pages screen in code and wires every part to a view model through
 * bindings on the DataContext. The constructor calls one layout builder, which first adds styles,
 * then assembles the controls. The styles colour the page queue and the empty-state card, and
 * selected queue items get stronger colours. The controls are a header with a status line, a page
 * queue with an empty state, a rotated preview, and status panels for processing, completion and
 * failure. Panel visibility and enabled state follow view-model flags such as HasPages,
 * IsIdleState, IsProcessingState, IsSuccessState and IsErrorState. The builder ends by registering
 * the key controls in a name scope, so they can be looked up by name afterwards.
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
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using BeldeRia.Avalonia.Controls;
using BeldeRia.Core.ViewModels;

namespace BeldeRia.Avalonia.Views;

public partial class RotateView : UserControl
{
    /// <summary>
    /// Matches each ListBoxItem that is a direct child of a ListBox with the queue-list class. The
    /// nullable parameter is the selector a Style lambda passes in, and the chain is built on top
    /// of it. The queue list below carries that class, so these rules reach only its items.
    /// </summary>
    private static Selector QueueItem(Selector? selector) =>
        selector.OfType<ListBox>().Class("queue-list").Child().OfType<ListBoxItem>();

    /// <summary>
    /// Narrows QueueItem to items in Avalonia's :selected pseudo-class, which the ListBox sets on
    /// the item matching SelectedItem. The leading colon is what makes Class treat it as a
    /// pseudo-class instead of an ordinary class.
    /// </summary>
    private static Selector SelectedQueueItem(Selector? selector) =>
        QueueItem(selector).Class(":selected");

    /// <summary>
    /// Matches any Border with the given class at any depth inside a UserControl. Because the
    /// styles are added to this view's own Styles, the rules only ever reach Borders inside this
    /// view, such as the empty-state card and its parts.
    /// </summary>
    private static Selector EmptyStateBorder(Selector? selector, string className) =>
        selector.Is<UserControl>().Descendant().OfType<Border>().Class(className);

    /// <summary>
    /// Builds the styles first and the controls after, then assigns Content and registers the name
    /// scope last. The scope is attached and completed only once every named control exists.
    /// </summary>
    private void BuildLayout()
    {
        // A fresh scope holds the names of this view and its key controls, so code can find them
        // by name even though no markup file defines them.
        var nameScope = new NameScope();
        // The root is given a name and registered under the same string, so a lookup for
        // RootRotateView in this scope returns this view.
        Name = "RootRotateView";
        nameScope.Register("RootRotateView", this);

        // Base look of the page card in an unselected queue item: muted surface, shell border
        // colour and a 1-pixel border. DynamicResourceExtension as a setter value resolves the
        // brush from the resources at run time, so it follows theme changes.
        Styles.Add(new Style(x => QueueItem(x).Descendant().OfType<Border>().Name("PageCard"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("ShellSurfaceMutedBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("ShellBorderBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1))
            }
        });
        // Page-number and angle badges in unselected items share the same badge background brush.
        // The selected-item rules below swap both to blue.
        Styles.Add(new Style(x => QueueItem(x).Descendant().OfType<Border>().Name("PageBadge"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("BadgeBackgroundBrush")) }
        });
        Styles.Add(new Style(x => QueueItem(x).Descendant().OfType<Border>().Name("AngleBadge"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("BadgeBackgroundBrush")) }
        });
        // Unselected badge text uses the primary text brush and is matched by the badge-text
        // class, not by a control name.
        Styles.Add(new Style(x => QueueItem(x).Descendant().OfType<TextBlock>().Class("badge-text"))
        {
            Setters = { new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush")) }
        });
        // Added after the unselected rule for the same PageCard border. When both match, this
        // later rule's background and border brush take effect, while the 1-pixel thickness from
        // the base rule still applies.
        Styles.Add(new Style(x => SelectedQueueItem(x).Descendant().OfType<Border>().Name("PageCard"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PreviewSelectedBackgroundBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PreviewSelectedBorderBrush"))
            }
        });
        // On the selected item the page badge turns the primary blue, so the current page stands
        // out in the queue. The angle badge gets the same change next.
        Styles.Add(new Style(x => SelectedQueueItem(x).Descendant().OfType<Border>().Name("PageBadge"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PrimaryBlueBrush")) }
        });
        Styles.Add(new Style(x => SelectedQueueItem(x).Descendant().OfType<Border>().Name("AngleBadge"))
        {
            Setters = { new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PrimaryBlueBrush")) }
        });
        // White text for the selected item, applied only to TextBlocks of class badge-text within the
        // selected item. An immutable brush is used because white never changes with the theme.
        Styles.Add(new Style(x => SelectedQueueItem(x).Descendant().OfType<TextBlock>().Class("badge-text"))
        {
            Setters = { new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(Colors.White)) }
        });
        // Outer empty-state card: panel-style background and border with a 20-pixel corner radius.
        // It is matched through EmptyStateBorder by its merge-empty-state class.
        Styles.Add(new Style(x => EmptyStateBorder(x, "merge-empty-state"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PreviewCardBackgroundBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PreviewCardBorderBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(20))
            }
        });
        // The drop-zone frame around the orb has a minimum size of 320 by 108, so it keeps its
        // shape even when the orb inside is small. Its 18-pixel radius sits just inside the outer
        // card's 20.
        Styles.Add(new Style(x => EmptyStateBorder(x, "merge-empty-dropzone"))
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
        // Gives the 72-pixel orb a 22-pixel corner radius and a thin border. Its background is set
        // directly on the orb border, from the active badge brush.
        Styles.Add(new Style(x => EmptyStateBorder(x, "merge-empty-orb"))
        {
            Setters =
            {
                new Setter(Border.CornerRadiusProperty, new CornerRadius(22)),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PreviewPanelBorderBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1))
            }
        });

        // Header stack: title, subtitle and a 1-pixel divider.
        var header = new StackPanel
        {
            Spacing = 4,
            Children =
            {
                new TextBlock { Text = "Rotate Pages", Classes = { "hero-title" } },
                new TextBlock
                {
                    Text = "Rotate pages inside a PDF, inspect the result visually, and save the updated document.",
                    Classes = { "subtle-text" },
                    FontSize = 16
                },
                new Border
                {
                    Height = 1,
                    [!Border.BackgroundProperty] = new DynamicResourceExtension("ShellBorderBrush"),
                    Margin = new Thickness(0, 8, 0, 0)
                }
            }
        };

        // The page queue. Pages feeds the items, and SelectedItem is bound to SelectedPage, which
        // drives the preview, the Active Page badges and the selected styling. CanEditInputs
        // disables the whole list while work runs. Horizontal scrolling is turned off, so the panel
        // from PagesItemsPanel is measured against the visible width. Each RotatePageItem is drawn
        // by CreatePageItemView.
        var pagesListBox = new ListBox
        {
            Name = "PagesListBox",
            Classes = { "queue-list" },
            [!ItemsControl.ItemsSourceProperty] = new Binding("Pages"),
            [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedPage"),
            [!InputElement.IsEnabledProperty] = new Binding("CanEditInputs"),
            [ScrollViewer.VerticalScrollBarVisibilityProperty] = ScrollBarVisibility.Auto,
            [ScrollViewer.HorizontalScrollBarVisibilityProperty] = ScrollBarVisibility.Disabled,
            ItemsPanel = PagesItemsPanel,
            ItemTemplate = new FuncDataTemplate<RotatePageItem>((item, scope) => CreatePageItemView(item, scope))
        };

        // Shown only while HasPages is false; the leading "!" in the binding path negates the
        // value. It shares a grid cell with the queue list and is added after it, so it draws on
        // top of the empty list. The -36 top margin lifts it slightly above centre.
        var emptyState = new Border
        {
            Name = "ResponsiveEmptyState",
            [!Visual.IsVisibleProperty] = new Binding("!HasPages"),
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
                        // Holds a borderless button whose only visible content is the round orb
                        // with the ↻ glyph. Zero padding, thickness and minimum sizes make the
                        // clickable area match the 72 by 72 orb.
                        Classes = { "merge-empty-dropzone" },
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Child = new Grid
                        {
                            Children =
                            {
                                new Button
                                {
                                    // The orb, the Browse PDF button below and the Select PDF
                                    // button in the card all bind PickInputFileCommand. Any of them
                                    // starts the same document selection.
                                    [!Button.CommandProperty] = new Binding("PickInputFileCommand"),
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    Background = new ImmutableSolidColorBrush(Colors.Transparent),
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
                                            Text = "↻",
                                            FontSize = 24,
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
                                // Heading and explanation for the empty state, centred, with the
                                // explanation capped at 360 pixels wide.
                                Text = "No PDF loaded",
                                Classes = { "section-title" },
                                HorizontalAlignment = HorizontalAlignment.Center
                            },
                            new TextBlock
                            {
                                Text = "Browse a source PDF to start queueing per-page rotations.",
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
                                // A second way into PickInputFileCommand, given a 160-pixel minimum
                                // width. It sits above a muted note that the queue and preview
                                // appear after loading.
                                Classes = { "secondary" },
                                Content = "Browse PDF",
                                [!Button.CommandProperty] = new Binding("PickInputFileCommand"),
                                HorizontalAlignment = HorizontalAlignment.Center,
                                MinWidth = 160
                            },
                            new TextBlock
                            {
                                Text = "The queue and preview will appear once the document is loaded.",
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

        // Left pane in column 0. Its rows are Auto, Auto, *, Auto: the buttons and stats, a hint,
        // the list or empty state taking all remaining height, and the queue summary at the
        // bottom.
        var selectionCard = new SectionCard
        {
            [Grid.ColumnProperty] = 0,
            Header = "1. Select PDF and Rotate Pages",
            Description = "Choose the source PDF, then rotate pages one by one from the queue.",
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
                RowSpacing = 14,
                Children =
                {
                    new Grid
                    {
                        // The IsEnabled binding on this grid disables both action buttons and the
                        // stat row while CanEditInputs is false. The user cannot pick another file
                        // or reset while a save runs.
                        RowDefinitions = new RowDefinitions("Auto,Auto"),
                        RowSpacing = 12,
                        [!InputElement.IsEnabledProperty] = new Binding("CanEditInputs"),
                        Children =
                        {
                            new WrapPanel
                            {
                                // The WrapPanel lets the Select and Reset buttons move onto a
                                // second line when the pane is narrow, with 10 pixels between
                                // items and between lines.
                                Orientation = Orientation.Horizontal,
                                ItemSpacing = 10,
                                LineSpacing = 10,
                                Children =
                                {
                                    new Button
                                    {
                                        // Select PDF triggers PickInputFileCommand. Reset Rotation
                                        // triggers ResetRotationStateCommand, the same command the
                                        // Rotate Again button uses after a successful save.
                                        Classes = { "primary" },
                                        Content = "Select PDF",
                                        [!Button.CommandProperty] = new Binding("PickInputFileCommand")
                                    },
                                    new Button
                                    {
                                        Classes = { "secondary" },
                                        Content = "Reset Rotation",
                                        [!Button.CommandProperty] = new Binding("ResetRotationStateCommand")
                                    }
                                }
                            },
                            new WrapPanel
                            {
                                [Grid.RowProperty] = 1,
                                Orientation = Orientation.Horizontal,
                                ItemSpacing = 10,
                                LineSpacing = 10,
                                [!Visual.IsVisibleProperty] = new Binding("HasPages"),
                                Children =
                                {
                                    new StatBadge
                                    {
                                        // Page count badge, shown only once a document is loaded.
                                        // PageCount is bound as it is, so the view does no
                                        // formatting.
                                        Label = "Pages",
                                        [!StatBadge.ValueProperty] = new Binding("PageCount")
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
                        [!Visual.IsVisibleProperty] = new Binding("HasPages"),
                        Child = new TextBlock
                        {
                            Text = "Click rotate on any page to cycle 0°, 90°, 180°, and 270°. The preview follows the selected page.",
                            Classes = { "subtle-text" }
                        }
                    },
                    new Grid
                    {
                        [Grid.RowProperty] = 2,
                        MinHeight = 280,
                        Children = { pagesListBox, emptyState }
                    },
                    new TextBlock
                    {
                        [Grid.RowProperty] = 3,
                        [!TextBlock.TextProperty] = new Binding("QueueSummary"),
                        Classes = { "field-label" },
                        [!Visual.IsVisibleProperty] = new Binding("HasPages")
                    }
                }
            }
        };

        // Preview area, named so it can be found through the name scope. The image and the
        // "Preview not available." text share one grid cell, and which one shows depends on
        // whether SelectedPage is null.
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
                    new LayoutTransformControl
                    {
                        // A LayoutTransformControl rotates during layout, not only at render time,
                        // so a 90 or 270 degree page is measured with its width and height swapped
                        // and still fits the card. The angle comes from SelectedPage.RotationAngle. The
                        // string "0" is used as fallback and null value, so an unselected page
                        // previews unrotated. For example, Angle 90 turns the image a quarter turn
                        // clockwise.
                        LayoutTransform = new RotateTransform
                        {
                            // A transform has no data context of its own, so the path starts at
                            // this view.
                            [!RotateTransform.AngleProperty] = new Binding("DataContext.SelectedPage.RotationAngle")
                            {
                                Source = this,
                                FallbackValue = "0",
                                TargetNullValue = "0"
                            }
                        },
                        Child = new Image
                        {
                            Stretch = Stretch.Uniform,
                            Margin = new Thickness(4),
                            [!Image.SourceProperty] = new MultiBinding
                            {
                                Converter = Application.Current?.FindResource("PdfPreviewConverter") as IMultiValueConverter,
                                Bindings =
                                {
                                    new Binding("SelectedPage"),
                                    new Binding("DataContext")
                                    {
                                        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                                        {
                                            AncestorType = typeof(UserControl)
                                        }
                                    }
                                }
                            }
                        }
                    },
                    new TextBlock
                    {
                        Text = "Preview not available.",
                        Classes = { "subtle-text" },
                        [!Visual.IsVisibleProperty] = new Binding("SelectedPage") { Converter = ObjectConverters.IsNull },
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        TextAlignment = TextAlignment.Center
                    }
                }
            }
        };

        // The open-output buttons use Click handlers, not command bindings. OpenOutputFolder_Click
        // and OpenOutputFile_Click react to them. They are built here so they can be placed in the
        // completion panel further down.
        var openFolderButton = new Button { Classes = { "secondary" }, Content = "Open Folder" };
        openFolderButton.Click += OpenOutputFolder_Click;
        var openFileButton = new Button { Classes = { "secondary" }, Content = "Open File" };
        openFileButton.Click += OpenOutputFile_Click;

        // Right pane in column 1, hidden until a document is loaded, with a 320-pixel minimum
        // width. The star row holds the scrolling details and the Auto row pins the action card at
        // the bottom. MinHeight 0 lets the star row shrink below its content, so the ScrollViewer
        // scrolls instead of pushing the action card off screen.
        var detailsGrid = new Grid
        {
            [Grid.ColumnProperty] = 1,
            MinWidth = 320,
            MinHeight = 0,
            RowDefinitions = new RowDefinitions("*,Auto"),
            RowSpacing = 12,
            [!Visual.IsVisibleProperty] = new Binding("HasPages"),
            Children =
            {
                new ScrollViewer
                {
                    // Vertical scrolling only, so the Active Page and Preview cards stack and wrap
                    // within the pane width.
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
                                // Summarises the loaded document and the page chosen in the queue:
                                // how many pages are rotated, the file name and path, and the
                                // selected page's number and angle.
                                Header = "Active Page",
                                Description = "Select a page from the queue to inspect it before saving.",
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
                                            new WrapPanel
                                            {
                                                Orientation = Orientation.Horizontal,
                                                ItemSpacing = 10,
                                                LineSpacing = 10,
                                                Children =
                                                {
                                                    new StatBadge
                                                    {
                                                        // RotatedPageCount is shown as given, so the count
                                                        // of changed pages appears as a plain number.
                                                        Label = "Rotated",
                                                        [!StatBadge.ValueProperty] = new Binding("RotatedPageCount")
                                                    }
                                                }
                                            },
                                            new StackPanel
                                            {
                                                Spacing = 4,
                                                Children =
                                                {
                                                    new TextBlock
                                                    {
                                                        // The file name is wrapped in full. The path below
                                                        // it stops after two lines with an ellipsis, so a
                                                        // deep path cannot push the badges down.
                                                        [!TextBlock.TextProperty] = new Binding("SelectedFile.FileName"),
                                                        Classes = { "body-text" },
                                                        FontWeight = FontWeight.SemiBold,
                                                        TextWrapping = TextWrapping.Wrap
                                                    },
                                                    new TextBlock
                                                    {
                                                        [!TextBlock.TextProperty] = new Binding("SelectedFile.FilePath"),
                                                        Classes = { "subtle-text" },
                                                        MaxLines = 2,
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
                                                        // When the bound value is null, the page badge shows
                                                        // "-" and the angle badge shows "0°", matching the
                                                        // unrotated fallback used by the preview transform.
                                                        Label = "Page",
                                                        [!StatBadge.ValueProperty] = new Binding("SelectedPage.OriginalNumber") { TargetNullValue = "-" }
                                                    },
                                                    new StatBadge
                                                    {
                                                        Label = "Angle",
                                                        [!StatBadge.ValueProperty] = new Binding("SelectedPage.RotationText") { TargetNullValue = "0°" }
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
                                Description = "Preview the selected page before saving the rotated output.",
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
                                // Hint above the Rotate PDF button. It shares the IsIdleState
                                // flag with that button, so the two always appear and disappear
                                // together.
                                Text = "Queue the page rotations you need, then save the updated PDF.",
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
                                                    // WorkflowTitle and WorkflowMessage are also bound
                                                    // by the failure panel. Which meaning they carry
                                                    // depends on which state flag is currently showing
                                                    // its panel.
                                                    [!TextBlock.TextProperty] = new Binding("WorkflowTitle"),
                                                    Classes = { "body-text" },
                                                    FontWeight = FontWeight.SemiBold
                                                },
                                                new TextBlock
                                                {
                                                    [!TextBlock.TextProperty] = new Binding("WorkflowMessage"),
                                                    Classes = { "subtle-text" }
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
                                                    // The result text the view model wrote, with the
                                                    // free-plan note when there is one.
                                                    [!TextBlock.TextProperty] = new Binding("Operation.ResultSummary"),
                                                    TextWrapping = TextWrapping.Wrap,
                                                    Classes = { "body-text" },
                                                    FontWeight = FontWeight.SemiBold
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
                                                    [!Button.CommandProperty] = new Binding("ResetRotationStateCommand"),
                                                    Content = "Rotate Again"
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
                                                    // Retry runs RetryRotateCommand. Choose Location runs
                                                    // ChooseOutputLocationCommand, offered next to it as
                                                    // another way out of a failed save.
                                                    Classes = { "primary" },
                                                    [!Button.CommandProperty] = new Binding("RetryRotateCommand"),
                                                    Content = "Retry"
                                                },
                                                new Button
                                                {
                                                    Classes = { "secondary" },
                                                    [!Button.CommandProperty] = new Binding("ChooseOutputLocationCommand"),
                                                    Content = "Choose Location"
                                                }
                                            }
                                        }
                                    }
                                }
                            },
                            new Button
                            {
                                Classes = { "primary" },
                                [!Button.CommandProperty] = new Binding("ExecuteRotateCommand"),
                                Content = "Rotate PDF",
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                [!Visual.IsVisibleProperty] = new Binding("IsIdleState"),
                                [!InputElement.IsEnabledProperty] = new Binding("CanRotatePages")
                            }
                        }
                    }
                }
            }
        };

        // Second row of the root grid, splitting the width 1.7 to 1.1 after the 18-pixel spacing.
        // For 1000 pixels, 982 remain, giving the left pane about 596 and the right about 386. The
        // right pane's 320 minimum holds when the window narrows.
        var twoPaneGrid = new Grid
        {
            Name = "ResponsiveTwoPaneGrid",
            [Grid.RowProperty] = 1,
            ColumnDefinitions = new ColumnDefinitions("1.7*,1.1*"),
            ColumnSpacing = 18,
            Children = { selectionCard, detailsGrid }
        };

        // The outer grid puts the header in an Auto row and the two panes in the star row, so the
        // panes take all height left below the header.
        var root = new Border
        {
            Child = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
                RowSpacing = 18,
                Children = { header, twoPaneGrid }
            }
        };
        // Page padding is read once from the application resources and only used if it is a
        // Thickness. If it is missing or of another type, the root keeps zero padding, and a later
        // change to the resource is not picked up.
        if (Application.Current?.FindResource("Space.PagePadding") is Thickness pagePadding)
        {
            root.Padding = pagePadding;
        }
        // The finished tree becomes the view's content before the names are registered, so every
        // control exists by the time the scope is attached.
        Content = root;

        // Each string matches the Name given to the control above, so a lookup by either route
        // finds the same instance.
        nameScope.Register("ResponsiveTwoPaneGrid", twoPaneGrid);
        nameScope.Register("PagesListBox", pagesListBox);
        nameScope.Register("ResponsiveEmptyState", emptyState);
        nameScope.Register("ResponsivePreviewCard", previewCard);
        // The scope is attached to this view and then completed. After Complete, no further names
        // can be registered in this scope, so any new named control must be registered before this
        // point.
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }
}
