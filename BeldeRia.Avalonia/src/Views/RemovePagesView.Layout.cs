/*
 * Builds the whole page-removal screen in code: a header with a warning strip, a left card holding
 * the page queue and an empty-state prompt, and a right panel with the active page details, a
 * preview image and a status and action area. Every live value comes from bindings to property and
 * command names on the DataContext, so the controls themselves keep no screen state. Choosing an
 * item in the queue writes SelectedPage back, and that one value feeds the active-page text, the
 * page badge, the preview converter and the "Preview not available" overlay. BuildLayout drives
 * the other builders and owns the name scope they register into. The processing, completed and
 * error blocks are each shown by their own boolean binding.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using BeldeRia.Avalonia.Controls;
using BeldeRia.Core.ViewModels;

namespace BeldeRia.Avalonia.Views;

public partial class RemovePagesView : UserControl
{
    /// <summary>
    /// Runs the builders and assembles their results into a two-row layout. The header goes in the
    /// Auto row and the two-pane grid in the star row. The new name scope is passed into the queue
    /// and side builders so each can register its named controls. Only after every builder has
    /// returned is the scope attached to this control and completed.
    /// </summary>
    private void BuildLayout()
    {
        // One scope is shared by all builders so that every registered name is resolved through
        // this view. Registrations must all happen before Complete is called at the end.
        var nameScope = new NameScope();
        // The view is registered under its own name so that name lookups inside this scope can
        // resolve to the view itself.
        Name = "RootRemovePagesView";
        nameScope.Register("RootRemovePagesView", this);

        // Styles are added before any child control exists, so the queue items and empty-state
        // borders already match them when they are first styled.
        AddViewStyles();

        // The page padding is applied only when the resource resolves to a Thickness. A missing
        // key, or a value of another type, leaves the default zero padding in place.
        var root = new Border();
        if (FindStaticResource("Space.PagePadding") is Thickness pagePadding)
            root.Padding = pagePadding;

        // Goes in row 1 of the outer grid, below the header. The column ratio gives the queue a
        // little over 60% of the width. Worked example: in a 1000 px area, the 18 px spacing
        // leaves 982 px, which splits as 982 × 1.7 / 2.8 ≈ 596 px for the queue and 982 × 1.1 /
        // 2.8 ≈ 386 px for the side panel.
        var twoPaneGrid = new Grid
        {
            Name = "ResponsiveTwoPaneGrid",
            [Grid.RowProperty] = 1,
            ColumnDefinitions = new ColumnDefinitions("1.7*,1.1*"),
            ColumnSpacing = 18,
        };
        // Registered so that this grid, and the other controls named "Responsive…", can be looked
        // up by name through the view's scope.
        nameScope.Register("ResponsiveTwoPaneGrid", twoPaneGrid);
        // The queue card sets column 0 and the side panel sets column 1 on themselves, so the
        // order of these two Add calls does not decide where they appear.
        twoPaneGrid.Children.Add(BuildQueueCard(nameScope));
        twoPaneGrid.Children.Add(BuildSidePanel(nameScope));

        // Row spacing of 18 matches the two-pane grid's column spacing, which keeps the gaps even
        // between the header and the panes and between the two panes.
        root.Child = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            RowSpacing = 18,
            Children =
            {
                BuildHeader(),
                twoPaneGrid,
            },
        };

        // Replaces any earlier Content. Calling BuildLayout a second time would rebuild the tree
        // and add the same styles again.
        Content = root;

        // The scope is attached before it is completed, so controls inside the view can find names
        // through it as soon as it is frozen.
        NameScope.SetNameScope(this, nameScope);
        // Marks the scope as finished. Registrations are expected to be complete at this point.
        nameScope.Complete();
    }

    /// <summary>
    /// Adds view-local styles. The queue-item styles are keyed on element names (PageCard,
    /// OrderBadge, OrderText) inside items of the ListBox that has the queue-list class. The
    /// empty-state styles are keyed on the merge-empty-* classes. Brushes are set with
    /// DynamicResourceExtension so they follow resource or theme changes while the view is open.
    /// </summary>
    private void AddViewStyles()
    {
        // The base look for every queue card: a muted surface with a 1 px border. The
        // selected-state style added further down overrides the background and border brush for
        // the chosen item.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("queue-list").Child().OfType<ListBoxItem>().Descendant().OfType<Border>().Name("PageCard"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("ShellSurfaceMutedBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("ShellBorderBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
            },
        });

        // The unselected order badge background. It is overridden when its item carries the
        // selected pseudo-class.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("queue-list").Child().OfType<ListBoxItem>().Descendant().OfType<Border>().Name("OrderBadge"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("BadgeBackgroundBrush")),
            },
        });

        // The unselected badge text colour, paired with the badge background above so the text
        // stays readable on it.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("queue-list").Child().OfType<ListBoxItem>().Descendant().OfType<TextBlock>().Name("OrderText"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush")),
            },
        });

        // Matches the same PageCard border, but only under a ListBoxItem with the selected
        // pseudo-class. It is added after the base style, so for the selected item its background
        // and border win over the base values. The 1 px thickness set by the base style still
        // applies.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("queue-list").Child().OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Name("PageCard"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PreviewSelectedBackgroundBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PreviewSelectedBorderBrush")),
            },
        });

        // The selected badge switches to the primary blue background, and the text style that
        // follows turns its text white to contrast with it.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("queue-list").Child().OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Name("OrderBadge"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PrimaryBlueBrush")),
            },
        });

        // A fixed white brush is used here instead of a resource, so this text colour stays white
        // on the selected badge even when the theme resources change.
        Styles.Add(new Style(x => x.OfType<ListBox>().Class("queue-list").Child().OfType<ListBoxItem>().Class(":selected").Descendant().OfType<TextBlock>().Name("OrderText"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, Brushes.White),
            },
        });

        // Used by the empty-state border that the queue card shows while no document is loaded.
        // The selector matches it anywhere under a UserControl.
        Styles.Add(new Style(x => x.Is<UserControl>().Descendant().OfType<Border>().Class("merge-empty-state"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PreviewCardBackgroundBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PreviewCardBorderBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(20)),
            },
        });

        // The inner drop-zone frame of the empty state. The minimum sizes keep it at least 320 by
        // 108 even though its only content is a 72 px orb button.
        Styles.Add(new Style(x => x.Is<UserControl>().Descendant().OfType<Border>().Class("merge-empty-dropzone"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PreviewPanelBackgroundBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PreviewPanelBorderBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(18)),
                new Setter(Layoutable.MinWidthProperty, 320d),
                new Setter(Layoutable.MinHeightProperty, 108d),
            },
        });

        // Corner radius 22 on a 72 px square rounds the orb's corners without turning it into a
        // full circle. The empty-state builder sets its background separately.
        Styles.Add(new Style(x => x.Is<UserControl>().Descendant().OfType<Border>().Class("merge-empty-orb"))
        {
            Setters =
            {
                new Setter(Border.CornerRadiusProperty, new CornerRadius(22)),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PreviewPanelBorderBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
            },
        });
    }

    /// <summary>
    /// Builds the title block and a 1 px divider line.
    /// </summary>
    private Control BuildHeader()
    {
        return new StackPanel
        {
            Spacing = 4,
            Children =
            {
                new TextBlock
                {
                    Text = "Remove Pages",
                    Classes = { "hero-title" },
                },
                new TextBlock
                {
                    Text = "Delete selected pages from a PDF, review the result, and save a cleaned document.",
                    Classes = { "subtle-text" },
                    FontSize = 16,
                },
                new Border
                {
                    Height = 1,
                    [!Border.BackgroundProperty] = new DynamicResourceExtension("ShellBorderBrush"),
                    Margin = new Thickness(0, 8, 0, 0),
                },
            },
        };
    }

    /// <summary>
    /// Builds the left card. It has a toolbar row, a hint row, the queue list overlaid with the
    /// empty state, and a source-path row. The list box and the empty-state border are registered
    /// in the shared name scope.
    /// </summary>
    private Control BuildQueueCard(NameScope nameScope)
    {
        // SelectedItem binds to SelectedPage. This is the two-way link that lets a click in the
        // list drive the whole side panel. IsEnabled follows CanEditInputs, so selection is locked
        // while work is running. The item template ignores its arguments and builds the same tree
        // for every item; each PageItem reaches that tree through the DataContext.
        var pagesListBox = new ListBox
        {
            Name = "PagesListBox",
            Classes = { "queue-list" },
            [!ItemsControl.ItemsSourceProperty] = new Binding("Pages"),
            [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedPage"),
            [!InputElement.IsEnabledProperty] = new Binding("CanEditInputs"),
            ItemsPanel = new FuncTemplate<Panel?>(BuildPagesItemsPanel),
            ItemTemplate = new FuncDataTemplate<PageItem>((_, _) => BuildPageItemTemplate()),
        };
        // Registered by name so this list can be found through the view's scope.
        nameScope.Register("PagesListBox", pagesListBox);
        // Attached ScrollViewer properties are used because the list's scroll viewer sits inside
        // its template and cannot be set directly here.
        ScrollViewer.SetVerticalScrollBarVisibility(pagesListBox, ScrollBarVisibility.Auto);
        // With horizontal scrolling disabled, the items panel is measured against the list's real
        // width instead of an unbounded one. The items therefore lay out within the card rather
        // than growing sideways.
        ScrollViewer.SetHorizontalScrollBarVisibility(pagesListBox, ScrollBarVisibility.Disabled);

        // The empty state uses the "!HasDocument" negation binding, so it shows exactly while the
        // side panel and the document-only rows are hidden. It shares a grid cell with the list
        // box. Because it is the later child it draws on top, and the -36 top margin lifts it
        // above the cell's vertical centre.
        var emptyState = new Border
        {
            Name = "ResponsiveEmptyState",
            [!Visual.IsVisibleProperty] = new Binding("!HasDocument"),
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
                        // The drop-zone frame contains only the orb button. Its size comes from
                        // the merge-empty-dropzone style minimums.
                        Classes = { "merge-empty-dropzone" },
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Child = new Grid
                        {
                            Children =
                            {
                                new Button
                                {
                                    // The orb is itself a button bound to PickInputFileCommand, so
                                    // clicking the icon does the same thing as the "Browse PDF"
                                    // and "Select PDF" buttons. Its transparent background, zero
                                    // border, zero padding and zero minimum sizes strip the button
                                    // chrome, so only the orb border shows.
                                    [!Button.CommandProperty] = new Binding("PickInputFileCommand"),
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
                                            Text = "\uE74D",
                                            FontFamily = new FontFamily("Segoe MDL2 Assets"),
                                            FontSize = 24,
                                            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextPrimaryBrush"),
                                            HorizontalAlignment = HorizontalAlignment.Center,
                                            VerticalAlignment = VerticalAlignment.Center,
                                        },
                                    },
                                },
                            },
                        },
                    },
                    new StackPanel
                    {
                        Spacing = 6,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Children =
                        {
                            new TextBlock
                            {
                                // Static prompt text. Nothing in this block is bound except the
                                // commands and visibility, so the empty state carries no document
                                // data.
                                Text = "No PDF loaded",
                                Classes = { "section-title" },
                                HorizontalAlignment = HorizontalAlignment.Center,
                            },
                            new TextBlock
                            {
                                Text = "Browse a source PDF to start marking pages for removal.",
                                Classes = { "subtle-text" },
                                MaxWidth = 360,
                                TextAlignment = TextAlignment.Center,
                            },
                        },
                    },
                    new StackPanel
                    {
                        Spacing = 8,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Children =
                        {
                            new Button
                            {
                                // A second entry point to PickInputFileCommand inside the empty
                                // state. It sits outside the CanEditInputs-gated toolbar, so its
                                // availability depends on the command itself.
                                Classes = { "secondary" },
                                Content = "Browse PDF",
                                [!Button.CommandProperty] = new Binding("PickInputFileCommand"),
                                HorizontalAlignment = HorizontalAlignment.Center,
                                MinWidth = 160,
                            },
                            new TextBlock
                            {
                                Text = "The queue and preview will appear once the document is loaded.",
                                Classes = { "field-label" },
                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextMutedBrush"),
                                HorizontalAlignment = HorizontalAlignment.Center,
                                TextAlignment = TextAlignment.Center,
                            },
                        },
                    },
                },
            },
        };
        // Registered by name so the empty state can be found through the view's scope.
        nameScope.Register("ResponsiveEmptyState", emptyState);

        // The rows are Auto, Auto, star, Auto. The toolbar, hint and path size to their content,
        // and the list cell takes all remaining height, with a minimum height of 280.
        return new SectionCard
        {
            [Grid.ColumnProperty] = 0,
            Header = "1. Select PDF and Mark Pages",
            Description = "Choose the source PDF, then delete pages one by one from the queue.",
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
                RowSpacing = 14,
                Children =
                {
                    new Grid
                    {
                        // The whole toolbar block is disabled while CanEditInputs is false. This
                        // blocks loading another PDF or restoring pages during processing,
                        // alongside the CanEditInputs gate on the list.
                        RowDefinitions = new RowDefinitions("Auto,Auto"),
                        RowSpacing = 12,
                        [!InputElement.IsEnabledProperty] = new Binding("CanEditInputs"),
                        Children =
                        {
                            new WrapPanel
                            {
                                // A wrap panel lets the two buttons drop onto a second line when
                                // the queue column is narrow.
                                Orientation = Orientation.Horizontal,
                                ItemSpacing = 10,
                                LineSpacing = 10,
                                Children =
                                {
                                    new Button
                                    {
                                        // The primary button for choosing the source PDF. It is
                                        // bound to the same command as the empty-state buttons.
                                        Classes = { "primary" },
                                        Content = "Select PDF",
                                        [!Button.CommandProperty] = new Binding("PickInputFileCommand"),
                                    },
                                    new Button
                                    {
                                        Classes = { "secondary" },
                                        Content = "Restore All",
                                        [!Button.CommandProperty] = new Binding("RestoreAllPagesCommand"),
                                    },
                                },
                            },
                            new WrapPanel
                            {
                                [Grid.RowProperty] = 1,
                                Orientation = Orientation.Horizontal,
                                ItemSpacing = 10,
                                LineSpacing = 10,
                                [!Visual.IsVisibleProperty] = new Binding("HasDocument"),
                                Children =
                                {
                                    new StatBadge
                                    {
                                        // The page-count badge sits in a row that appears only
                                        // with a loaded document. Its value text comes
                                        // from PageCount.
                                        Label = "Pages",
                                        [!StatBadge.ValueProperty] = new Binding("PageCount"),
                                    },
                                },
                            },
                        },
                    },
                    new Border
                    {
                        [Grid.RowProperty] = 1,
                        Classes = { "soft-card" },
                        Padding = new Thickness(12, 10, 12, 10),
                        CornerRadius = new CornerRadius(14),
                        [!Visual.IsVisibleProperty] = new Binding("HasDocument"),
                        Child = new TextBlock
                        {
                            Text = "Remove pages directly from the queue. The right side will reflect the active page and removal count.",
                            Classes = { "subtle-text" },
                        },
                    },
                    new Grid
                    {
                        [Grid.RowProperty] = 2,
                        MinHeight = 280,
                        Children =
                        {
                            pagesListBox,
                            emptyState,
                        },
                    },
                    new TextBlock
                    {
                        [Grid.RowProperty] = 3,
                        [!TextBlock.TextProperty] = new Binding("InputPath"),
                        Classes = { "field-label" },
                        [!Visual.IsVisibleProperty] = new Binding("HasDocument"),
                    },
                },
            },
        };
    }

    /// <summary>
    /// Builds the right column: a scrollable stack with the active-page card and the preview card,
    /// plus the action panel pinned below it. The whole column is hidden until HasDocument is true.
    /// </summary>
    private Control BuildSidePanel(NameScope nameScope)
    {
        // The preview frame. It stacks the page image and a "Preview not available." message in
        // one grid cell, so whichever is present fills the same space.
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
                        // The image source is produced by a multi-value converter from two inputs:
                        // the selected page and the DataContext of the nearest UserControl
                        // ancestor, which is this view's DataContext. The converter is resolved
                        // once while the tree is built. If the key is missing or is not an
                        // IMultiValueConverter, the converter is null.
                        Stretch = Stretch.Uniform,
                        Margin = new Thickness(4),
                        [!Image.SourceProperty] = new MultiBinding
                        {
                            Converter = FindStaticResource("PdfPreviewConverter") as IMultiValueConverter,
                            Bindings =
                            {
                                new Binding("SelectedPage"),
                                new Binding("DataContext")
                                {
                                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                                    {
                                        AncestorType = typeof(UserControl),
                                    },
                                },
                            },
                        },
                    },
                    new TextBlock
                    {
                        Text = "Preview not available.",
                        Classes = { "subtle-text" },
                        [!Visual.IsVisibleProperty] = new Binding("SelectedPage") { Converter = ObjectConverters.IsNull },
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        TextAlignment = TextAlignment.Center,
                    },
                },
            },
        };
        // Registered by name so the preview card can be found through the view's scope.
        nameScope.Register("ResponsivePreviewCard", previewCard);

        // The star row holds the scrolling content and the Auto row holds the action panel. The
        // Remove Pages button and the status blocks therefore stay visible however long the cards
        // above become. The column will not shrink below 320 px.
        return new Grid
        {
            [Grid.ColumnProperty] = 1,
            MinWidth = 320,
            MinHeight = 0,
            RowDefinitions = new RowDefinitions("*,Auto"),
            RowSpacing = 12,
            [!Visual.IsVisibleProperty] = new Binding("HasDocument"),
            Children =
            {
                new ScrollViewer
                {
                    // Vertical scrolling only. Horizontal scrolling is disabled so the cards wrap
                    // to the column width instead of extending past it.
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
                                // Shows counts and text for the page currently selected in the
                                // queue. The title and description come preformatted from the
                                // DataContext.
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
                                                // The removed and remaining counts sit side by side
                                                // and wrap onto a new line when the column is
                                                // narrow.
                                                Orientation = Orientation.Horizontal,
                                                ItemSpacing = 10,
                                                LineSpacing = 10,
                                                Children =
                                                {
                                                    new StatBadge
                                                    {
                                                        // Both badges bind to preformatted text properties,
                                                        // so any number formatting is done before the value
                                                        // reaches this view.
                                                        Label = "Removed",
                                                        [!StatBadge.ValueProperty] = new Binding("RemovedPageCount"),
                                                    },
                                                    new StatBadge
                                                    {
                                                        Label = "Remain",
                                                        [!StatBadge.ValueProperty] = new Binding("RemainingPageCount"),
                                                    },
                                                },
                                            },
                                            new StackPanel
                                            {
                                                Spacing = 4,
                                                Children =
                                                {
                                                    new TextBlock
                                                    {
                                                        // The title wraps freely. The description below it
                                                        // is capped at two lines and trimmed with an
                                                        // ellipsis, which keeps the card height stable for
                                                        // long text.
                                                        [!TextBlock.TextProperty] = new Binding("SelectedPageLabelDisplay"),
                                                        Classes = { "body-text" },
                                                        FontWeight = FontWeight.SemiBold,
                                                        TextWrapping = TextWrapping.Wrap,
                                                    },
                                                    new TextBlock
                                                    {
                                                        [!TextBlock.TextProperty] = new Binding("SelectedPageDetailsDisplay"),
                                                        Classes = { "subtle-text" },
                                                        MaxLines = 2,
                                                        TextTrimming = TextTrimming.CharacterEllipsis,
                                                    },
                                                },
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
                                                        // Reads OriginalNumber through SelectedPage and
                                                        // shows "-" in place of a null page number.
                                                        Label = "Page",
                                                        [!StatBadge.ValueProperty] = new Binding("SelectedPage.OriginalNumber") { TargetNullValue = "-" },
                                                    },
                                                },
                                            },
                                        },
                                    },
                                },
                            },
                            new SectionCard
                            {
                                Header = "Preview",
                                Description = "Preview the selected page before saving the removed-page output.",
                                Content = previewCard,
                            },
                        },
                    },
                },
                BuildActionPanel(),
            },
        };
    }

    /// <summary>
    /// Builds the action area. It holds a hint and the Remove Pages button (shown by
    /// IsIdleState and enabled by CanRemovePages), a processing block (IsProcessingState), a
    /// completed block (IsSuccessState) and an error block (IsErrorState). Each block has its own
    /// visibility binding, so which combination appears depends entirely on how those flags are set.
    /// </summary>
    private Control BuildActionPanel()
    {
        // The open-folder and open-file buttons use Click handlers rather than command bindings,
        // so their behaviour lives in this view.
        var openFolderButton = new Button
        {
            Classes = { "secondary" },
            Content = "Open Folder",
        };
        // Wired once when the panel is built. Rebuilding the layout creates new buttons with their
        // own subscriptions.
        openFolderButton.Click += OpenOutputFolder_Click;

        // The matching open-file button, also handled in the view through a Click handler.
        var openFileButton = new Button
        {
            Classes = { "secondary" },
            Content = "Open File",
        };
        // Like the folder button, this is only reachable through the completed block, which shows
        // only while IsSuccessState is true.
        openFileButton.Click += OpenOutputFile_Click;

        // The panel goes in row 1 of the side grid, under the scroll viewer. The final Remove
        // Pages button has an explicit IsEnabled binding to CanRemovePages, so it is enabled only
        // when both CanRemovePages and its command allow it.
        return new Border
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
                        // This hint and the Remove Pages button share the IsIdleState
                        // binding, so they appear and disappear together.
                        Text = "Mark pages for removal from the queue, then save the cleaned PDF.",
                        Classes = { "subtle-text" },
                        TextWrapping = TextWrapping.Wrap,
                        [!Visual.IsVisibleProperty] = new Binding("IsIdleState"),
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
                                    // The processing block shows the current status text over an
                                    // indeterminate progress bar. No percentage is reported, only
                                    // that work is in progress.
                                    Spacing = 4,
                                    Children =
                                    {
                                        new TextBlock
                                        {
                                            // WorkflowTitle and WorkflowMessage are also bound by
                                            // the error block. Both blocks show the same text
                                            // whenever both flags are set.
                                            [!TextBlock.TextProperty] = new Binding("WorkflowTitle"),
                                            Classes = { "body-text" },
                                            FontWeight = FontWeight.SemiBold,
                                        },
                                        new TextBlock
                                        {
                                            [!TextBlock.TextProperty] = new Binding("WorkflowMessage"),
                                            Classes = { "subtle-text" },
                                        },
                                    },
                                },
                                new ProgressBar
                                {
                                    IsIndeterminate = true,
                                },
                            },
                        },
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
                                    // The completed block confirms the save, shows CompletedOutputPath
                                    // with wrapping for long paths, and offers the open-folder,
                                    // open-file and Remove Again actions.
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
                                            FontWeight = FontWeight.SemiBold,
                                        },
                                        new TextBlock
                                        {
                                            Text = "Saved to:",
                                            Classes = { "field-label" },
                                        },
                                        new TextBlock
                                        {
                                            [!TextBlock.TextProperty] = new Binding("CompletedOutputPath"),
                                            Classes = { "subtle-text" },
                                            TextWrapping = TextWrapping.Wrap,
                                        },
                                    },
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
                                            [!Button.CommandProperty] = new Binding("ResetRemoveStateCommand"),
                                            Content = "Remove Again",
                                        },
                                    },
                                },
                            },
                        },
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
                                    // The error block reuses WorkflowTitle as its heading and shows
                                    // WorkflowMessage under a "Reason:" label. Unlike the processing
                                    // block, it wraps the message so longer error text stays
                                    // readable.
                                    Spacing = 4,
                                    Children =
                                    {
                                        new TextBlock
                                        {
                                            // The same binding as the processing block's title, so
                                            // the heading shows whatever status title is current.
                                            [!TextBlock.TextProperty] = new Binding("WorkflowTitle"),
                                            Classes = { "body-text" },
                                            FontWeight = FontWeight.SemiBold,
                                        },
                                        new TextBlock
                                        {
                                            Text = "Reason:",
                                            Classes = { "field-label" },
                                        },
                                        new TextBlock
                                        {
                                            [!TextBlock.TextProperty] = new Binding("WorkflowMessage"),
                                            Classes = { "subtle-text" },
                                            TextWrapping = TextWrapping.Wrap,
                                        },
                                    },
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
                                            // Retry and Choose Location are both plain command
                                            // bindings. Whether each is allowed depends on that
                                            // command's own availability.
                                            Classes = { "primary" },
                                            [!Button.CommandProperty] = new Binding("RetryRemoveCommand"),
                                            Content = "Retry",
                                        },
                                        new Button
                                        {
                                            Classes = { "secondary" },
                                            [!Button.CommandProperty] = new Binding("ChooseOutputLocationCommand"),
                                            Content = "Choose Location",
                                        },
                                    },
                                },
                            },
                        },
                    },
                    new Button
                    {
                        Classes = { "primary" },
                        [!Button.CommandProperty] = new Binding("ExecuteRemoveCommand"),
                        Content = "Remove Pages",
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        [!Visual.IsVisibleProperty] = new Binding("IsIdleState"),
                        [!InputElement.IsEnabledProperty] = new Binding("CanRemovePages"),
                    },
                },
            },
        };
    }

    /// <summary>
    /// Resolves a resource once, by key, at build time. The lookup starts from this control and
    /// then falls back to the application. The result is not updated if the resource changes later,
    /// unlike the DynamicResourceExtension setters used in the styles.
    /// </summary>
    private object? FindStaticResource(string key)
    {
        // This lookup searches this control's resources and, once the view is attached, its
        // ancestors' resources.
        if (this.TryFindResource(key, out var value))
            return value;
        // Falls back to the application resources, which covers the case where the layout is built
        // before the view is attached to a tree. Returns null when neither source has the key, and
        // callers then skip the value or get a null converter.
        return Application.Current != null && Application.Current.TryFindResource(key, out value) ? value : null;
    }
}
