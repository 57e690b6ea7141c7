/*
 * Builds the whole reorder screen in code rather than markup. InitializeComponent creates a name
 * scope, adds styles local to this view, and then assembles a header row and a two-column body
 * from helper methods that each return one subtree. Almost every changing value comes from
 * bindings to the DataContext by property path, such as pages, selection, busy and status flags,
 * and commands, so the view keeps no state of its own beyond its controls. Controls that are
 * reached outside bindings are registered by name in the one shared scope, which is attached and
 * completed only after every helper has run. Colours come through resource keys, so they follow
 * resource and theme changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using BeldeRia.Avalonia.Controls;

namespace BeldeRia.Avalonia.Views
{
    public partial class ReorderView : UserControl
    {
        /// <summary>
        /// Shared font for every glyph TextBlock in the view; all the glyph strings below are drawn
        /// with this family, so changing it changes every icon at once.
        /// </summary>
        private static readonly FontFamily IconFont = new FontFamily("Segoe MDL2 Assets");

        /// <summary>
        /// Builds the entire tree and sets it as Content. The root Border gets its padding once
        /// from the application resource Space.PagePadding; it is left unset if the key is missing
        /// or is not a Thickness. Inside it, a Grid puts the header in its Auto row and the body in
        /// its star row. The body splits width 1.7 to 1.1: with 1000 px and 18 px spacing, 982 px
        /// becomes about 596 and 386. The drag canvas is added last with no column set, so it lies
        /// over the queue card in column 0. The scope is completed only after all registering
        /// helpers run.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();
            Name = "RootReorderView";
            nameScope.Register("RootReorderView", this);

            AddViewStyles();

            var rootBorder = new Border();
            Content = rootBorder;
            if (TryGetStaticResource("Space.PagePadding", out var pagePadding) && pagePadding is Thickness padding)
            {
                rootBorder.Padding = padding;
            }

            var layoutGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
                RowSpacing = 18
            };
            rootBorder.Child = layoutGrid;

            layoutGrid.Children.Add(CreateHeader());

            var twoPaneGrid = new Grid
            {
                Name = "ResponsiveTwoPaneGrid",
                ColumnDefinitions = new ColumnDefinitions("1.7*,1.1*"),
                ColumnSpacing = 18
            };
            nameScope.Register("ResponsiveTwoPaneGrid", twoPaneGrid);
            Grid.SetRow(twoPaneGrid, 1);
            layoutGrid.Children.Add(twoPaneGrid);

            twoPaneGrid.Children.Add(CreateQueueCard(nameScope));
            twoPaneGrid.Children.Add(CreateSidePane(nameScope));
            twoPaneGrid.Children.Add(CreateDragCanvas(nameScope));

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Adds styles to this control's own Styles collection, so they reach only this view and
        /// its descendants. Setters that use DynamicResourceExtension look up their key at runtime
        /// and follow resource changes. The rules for page cards, order badges and order text
        /// inside queue-list items come in plain and :selected pairs. The selected rules are added
        /// after the plain ones, so when both match an item the later setters take precedence.
        /// </summary>
        private void AddViewStyles()
        {
            // Child() limits the match to ListBoxItems directly under a queue-list ListBox, and
            // Descendant() then reaches a Border named PageCard at any depth inside the item.
            Styles.Add(CreateStyle(
                x => x.OfType<ListBox>().Class("queue-list").Child().OfType<ListBoxItem>().Descendant().OfType<Border>().Name("PageCard"),
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("ShellSurfaceMutedBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("ShellBorderBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1))));

            // Default badge fill; the selected-state rule added below overrides it for the chosen
            // item.
            Styles.Add(CreateStyle(
                x => x.OfType<ListBox>().Class("queue-list").Child().OfType<ListBoxItem>().Descendant().OfType<Border>().Name("OrderBadge"),
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("BadgeBackgroundBrush"))));

            // Default order-number colour, paired with the selected-state rule that switches it to
            // white.
            Styles.Add(CreateStyle(
                x => x.OfType<ListBox>().Class("queue-list").Child().OfType<ListBoxItem>().Descendant().OfType<TextBlock>().Name("OrderText"),
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("TextPrimaryBrush"))));

            // :selected is a pseudo-class the ListBox sets on the chosen item, so this rule
            // follows selection, including selection pushed in through the SelectedPage binding.
            Styles.Add(CreateStyle(
                x => x.OfType<ListBox>().Class("queue-list").Child().OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Name("PageCard"),
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PreviewSelectedBackgroundBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PreviewSelectedBorderBrush"))));

            // The selected badge takes the accent brush so that it contrasts with the white order
            // text set by the next rule.
            Styles.Add(CreateStyle(
                x => x.OfType<ListBox>().Class("queue-list").Child().OfType<ListBoxItem>().Class(":selected").Descendant().OfType<Border>().Name("OrderBadge"),
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PrimaryBlueBrush"))));

            // A fixed white brush rather than a resource, so it stays white in every theme.
            Styles.Add(CreateStyle(
                x => x.OfType<ListBox>().Class("queue-list").Child().OfType<ListBoxItem>().Class(":selected").Descendant().OfType<TextBlock>().Name("OrderText"),
                new Setter(TextBlock.ForegroundProperty, new ImmutableSolidColorBrush(Colors.White))));

            // The merge-empty-state class styles the card built in CreateEmptyState; its 20 px
            // radius and 1 px border come from here rather than from the control itself.
            Styles.Add(CreateStyle(
                x => x.Is<UserControl>().Descendant().OfType<Border>().Class("merge-empty-state"),
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PreviewCardBackgroundBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PreviewCardBorderBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(20))));

            // Gives the drop zone a floor of 320 by 108 px, so it keeps that size even though its
            // only content, the 72 px orb button, is smaller.
            Styles.Add(CreateStyle(
                x => x.Is<UserControl>().Descendant().OfType<Border>().Class("merge-empty-dropzone"),
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PreviewPanelBackgroundBrush")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PreviewPanelBorderBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(18)),
                new Setter(Layoutable.MinWidthProperty, 320d),
                new Setter(Layoutable.MinHeightProperty, 108d)));

            // A 22 px radius on the 72 by 72 orb rounds its corners without making it a full
            // circle, which would need 36.
            Styles.Add(CreateStyle(
                x => x.Is<UserControl>().Descendant().OfType<Border>().Class("merge-empty-orb"),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(22)),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PreviewPanelBorderBrush")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1))));
        }

        /// <summary>
        /// Builds the title block and a divider.
        /// </summary>
        private static Control CreateHeader()
        {
            var header = new StackPanel { Spacing = 4 };

            header.Children.Add(new TextBlock
            {
                Text = "Reorder Pages",
                Classes = { "hero-title" }
            });

            header.Children.Add(new TextBlock
            {
                Text = "Change page order inside one PDF using queue controls, drag-and-drop, and preview before saving.",
                Classes = { "subtle-text" },
                FontSize = 16
            });

            // A Border 1 px high serves as the rule line under the subtitle, 8 px below it.
            var divider = new Border
            {
                Height = 1,
                Margin = new Thickness(0, 8, 0, 0)
            };
            // Bound to a resource rather than given a fixed brush, so the divider tracks the
            // current ShellBorderBrush.
            BindResource(divider, Border.BackgroundProperty, "ShellBorderBrush");
            header.Children.Add(divider);

            return header;
        }

        /// <summary>
        /// Builds the left card. Its grid holds the command buttons and page count, a drag hint,
        /// the page list sharing one cell with the empty state, and a status line.
        /// </summary>
        private Control CreateQueueCard(NameScope nameScope)
        {
            var queueCard = new SectionCard
            {
                Header = "1. Reorder Page Queue",
                Description = "Select a PDF, then drag pages or use arrow controls for precise moves."
            };
            // Column 0 of the two-pane grid, which is the wider 1.7* side.
            Grid.SetColumn(queueCard, 0);

            // Rows are actions (Auto), drag hint (Auto), list (star, taking the leftover height)
            // and status text (Auto).
            var queueGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
                RowSpacing = 14
            };
            queueCard.Content = queueGrid;

            // Binding IsEnabled here disables both buttons at once whenever CanEditPages is false.
            var actionsGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto"),
                RowSpacing = 12,
                [!InputElement.IsEnabledProperty] = new Binding("CanEditPages")
            };
            queueGrid.Children.Add(actionsGrid);

            // A WrapPanel lets the buttons flow onto a second line when the card is narrow,
            // instead of clipping them.
            var actionButtons = new WrapPanel
            {
                Orientation = Orientation.Horizontal,
                ItemSpacing = 10,
                LineSpacing = 10
            };
            actionsGrid.Children.Add(actionButtons);

            actionButtons.Children.Add(new Button
            {
                Classes = { "primary" },
                Content = "Select PDF",
                [!Button.CommandProperty] = new Binding("PickInputFileCommand")
            });

            actionButtons.Children.Add(new Button
            {
                Classes = { "secondary" },
                Content = "Reset Order",
                [!Button.CommandProperty] = new Binding("ResetOrderCommand")
            });

            // Row 1 of the actions grid, hidden until HasPages is true.
            var statsPanel = new WrapPanel
            {
                Orientation = Orientation.Horizontal,
                ItemSpacing = 10,
                LineSpacing = 10,
                [!Visual.IsVisibleProperty] = new Binding("HasPages")
            };
            Grid.SetRow(statsPanel, 1);
            actionsGrid.Children.Add(statsPanel);

            // The label is fixed; the value is the ready-made PageCount number from the data
            // context.
            statsPanel.Children.Add(new StatBadge
            {
                Label = "Pages",
                [!StatBadge.ValueProperty] = new Binding("PageCount")
            });

            // Sits in queue row 1 and hides with HasPages, so the hint appears only once pages
            // exist.
            var dragHintCard = new Border
            {
                Classes = { "soft-card" },
                Padding = new Thickness(12, 10, 12, 10),
                CornerRadius = new CornerRadius(14),
                [!Visual.IsVisibleProperty] = new Binding("HasPages"),
                Child = new TextBlock
                {
                    Text = "Drag pages to reorder them. Use the arrow controls when you need precise single-step moves.",
                    Classes = { "subtle-text" }
                }
            };
            Grid.SetRow(dragHintCard, 1);
            queueGrid.Children.Add(dragHintCard);

            // MinHeight 280 keeps room for the list even when the star row would get less. The
            // list and the empty state are both children of this grid, stacked in the same cell.
            var listHost = new Grid { MinHeight = 280 };
            Grid.SetRow(listHost, 2);
            queueGrid.Children.Add(listHost);

            // SelectedItem binds two-way by default, so clicking an item writes SelectedPage, and
            // a change to SelectedPage from the data context moves the selection. The list is also
            // disabled while CanEditPages is false.
            var pagesListBox = new ListBox
            {
                Name = "PagesListBox",
                Classes = { "queue-list" },
                [!ItemsControl.ItemsSourceProperty] = new Binding("Pages"),
                [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedPage"),
                [!InputElement.IsEnabledProperty] = new Binding("CanEditPages")
            };
            // Registered so that the list can be found by name in this view's scope.
            nameScope.Register("PagesListBox", pagesListBox);
            // Marks the list as a drop target, so drag-and-drop events are raised on it.
            DragDrop.SetAllowDrop(pagesListBox, true);
            ScrollViewer.SetVerticalScrollBarVisibility(pagesListBox, ScrollBarVisibility.Auto);
            // Horizontal scrolling is disabled, so items are measured to the visible width rather
            // than growing sideways.
            ScrollViewer.SetHorizontalScrollBarVisibility(pagesListBox, ScrollBarVisibility.Disabled);
            // The panel and the item template come from factory methods of this view. The
            // queue-list styles take effect only if the template contains Borders named PageCard
            // and OrderBadge and a TextBlock named OrderText.
            pagesListBox.ItemsPanel = CreatePagesItemsPanel();
            pagesListBox.ItemTemplate = CreatePageItemTemplate();
            listHost.Children.Add(pagesListBox);

            // Added after the list, so it draws on top in the same cell. It binds to !HasPages,
            // the negation of the side pane's flag, so it shows exactly when the side pane is
            // hidden.
            listHost.Children.Add(CreateEmptyState(nameScope));

            // Status line under the list, hidden together with the rest of the page UI until
            // HasPages is true.
            var statusText = new TextBlock
            {
                Classes = { "field-label" },
                [!TextBlock.TextProperty] = new Binding("QueueSummary"),
                [!Visual.IsVisibleProperty] = new Binding("HasPages")
            };
            Grid.SetRow(statusText, 3);
            queueGrid.Children.Add(statusText);

            return queueCard;
        }

        /// <summary>
        /// Builds the centred placeholder for the no-PDF state. The orb and the Browse PDF button
        /// both bind PickInputFileCommand, the same command as the Select PDF button above the
        /// list, so all three act alike.
        /// </summary>
        private static Control CreateEmptyState(NameScope nameScope)
        {
            // MaxWidth 420 and centre alignment keep the card compact inside the large list cell.
            // The -36 top margin raises the card 18 px above true centre: the margin shrinks its
            // arranged height by 36, centring adds half of that back, and the content then starts
            // 36 px above its slot.
            var emptyState = new Border
            {
                Name = "ResponsiveEmptyState",
                Classes = { "merge-empty-state" },
                Padding = new Thickness(28),
                MaxWidth = 420,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, -36, 0, 0),
                [!Visual.IsVisibleProperty] = new Binding("!HasPages")
            };
            // Registered by name; its visibility comes only from the !HasPages binding.
            nameScope.Register("ResponsiveEmptyState", emptyState);

            var emptyStack = new StackPanel
            {
                Spacing = 16,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            emptyState.Child = emptyStack;

            var dropZone = new Border
            {
                Classes = { "merge-empty-dropzone" },
                HorizontalAlignment = HorizontalAlignment.Center
            };
            emptyStack.Children.Add(dropZone);

            var dropZoneGrid = new Grid();
            dropZone.Child = dropZoneGrid;

            // A transparent brush with alpha 0, no border, no padding and no minimum size means
            // only the orb is visible. A transparent brush, unlike no brush at all, still receives
            // pointer hits, so the whole orb area is clickable.
            var orbButton = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Background = new ImmutableSolidColorBrush(Colors.Transparent),
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
                MinWidth = 0,
                MinHeight = 0,
                [!Button.CommandProperty] = new Binding("PickInputFileCommand")
            };
            dropZoneGrid.Children.Add(orbButton);

            // The orb is 72 by 72 px; its radius and border come from the merge-empty-orb style,
            // and its fill from a resource.
            var orb = new Border
            {
                Classes = { "merge-empty-orb" },
                Width = 72,
                Height = 72
            };
            BindResource(orb, Border.BackgroundProperty, "PreviewBadgeActiveBrush");
            orbButton.Content = orb;

            // A glyph from IconFont centred in the orb, with its colour bound to a resource below.
            var orbIcon = new TextBlock
            {
                Text = "\uE8A5",
                FontFamily = IconFont,
                FontSize = 26,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            BindResource(orbIcon, TextBlock.ForegroundProperty, "TextPrimaryBrush");
            orb.Child = orbIcon;

            var messageStack = new StackPanel
            {
                Spacing = 6,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            emptyStack.Children.Add(messageStack);

            messageStack.Children.Add(new TextBlock
            {
                Text = "No PDF loaded",
                Classes = { "section-title" },
                HorizontalAlignment = HorizontalAlignment.Center
            });

            messageStack.Children.Add(new TextBlock
            {
                Text = "Browse a source PDF to load its pages and start arranging the new order.",
                Classes = { "subtle-text" },
                MaxWidth = 360,
                TextAlignment = TextAlignment.Center
            });

            var browseStack = new StackPanel
            {
                Spacing = 8,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            emptyStack.Children.Add(browseStack);

            // A labelled button bound to the same PickInputFileCommand as the orb, with MinWidth
            // 160 keeping it from collapsing to the width of its text.
            browseStack.Children.Add(new Button
            {
                Classes = { "secondary" },
                Content = "Browse PDF",
                HorizontalAlignment = HorizontalAlignment.Center,
                MinWidth = 160,
                [!Button.CommandProperty] = new Binding("PickInputFileCommand")
            });

            var browseHint = new TextBlock
            {
                Text = "The queue and preview will appear once a file is loaded.",
                Classes = { "field-label" },
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center
            };
            // The bound brush applies as a local value, which outranks any foreground that the
            // field-label class sets through a style.
            BindResource(browseHint, TextBlock.ForegroundProperty, "TextMutedBrush");
            browseStack.Children.Add(browseHint);

            return emptyState;
        }

        /// <summary>
        /// Builds the right column, which is visible only when HasPages is true. Row 0 scrolls the
        /// active-page and preview cards. Row 1 holds the actions card outside the scroll viewer,
        /// so the save and status controls stay on screen however tall the content above grows.
        /// Which action controls show depends on IsIdleState, IsProcessingState, IsSuccessState and
        /// IsErrorState.
        /// </summary>
        private Control CreateSidePane(NameScope nameScope)
        {
            // MinWidth 320 keeps the pane's content at least 320 px wide even if the 1.1* column
            // is given less.
            var sidePane = new Grid
            {
                MinWidth = 320,
                MinHeight = 0,
                RowDefinitions = new RowDefinitions("*,Auto"),
                RowSpacing = 12,
                [!Visual.IsVisibleProperty] = new Binding("HasPages")
            };
            Grid.SetColumn(sidePane, 1);

            // Vertical scrolling only; horizontal scrolling is disabled, so the cards are laid out
            // to the pane's width.
            var scrollViewer = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
            };
            Grid.SetRow(scrollViewer, 0);
            sidePane.Children.Add(scrollViewer);

            var cardsStack = new StackPanel { Spacing = 16 };
            scrollViewer.Content = cardsStack;

            cardsStack.Children.Add(CreateActivePageCard());
            cardsStack.Children.Add(CreatePreviewCard(nameScope));

            // Placed in row 1, the Auto row, so this card sits below the scroller at its natural
            // height.
            var actionsCard = new Border
            {
                Classes = { "shell-card" },
                Padding = new Thickness(14)
            };
            Grid.SetRow(actionsCard, 1);
            sidePane.Children.Add(actionsCard);

            var actionsStack = new StackPanel { Spacing = 10 };
            actionsCard.Child = actionsStack;

            // An instruction line shown only while IsIdleState is true, together with the move and
            // save buttons.
            actionsStack.Children.Add(new TextBlock
            {
                Text = "Use the page queue controls to fine-tune order, then save the updated PDF.",
                Classes = { "subtle-text" },
                TextWrapping = TextWrapping.Wrap,
                [!Visual.IsVisibleProperty] = new Binding("IsIdleState")
            });

            // Each of these three cards shows or hides itself through its own flag; they share
            // this stack with the idle-only controls.
            actionsStack.Children.Add(CreateProcessingCard());
            actionsStack.Children.Add(CreateCompletedCard());
            actionsStack.Children.Add(CreateFailedCard());

            // Two equal star columns split the width evenly between the two move buttons.
            var moveGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,*"),
                ColumnSpacing = 8,
                [!Visual.IsVisibleProperty] = new Binding("IsIdleState")
            };
            actionsStack.Children.Add(moveGrid);

            // The button's enabled state follows the CanExecute of the bound command, so whether a
            // move is allowed is decided by the command, not by the view.
            var moveUpButton = CreateIconButton("\uE70E", "MoveSelectedUpCommand");
            Grid.SetColumn(moveUpButton, 0);
            moveGrid.Children.Add(moveUpButton);

            var moveDownButton = CreateIconButton("\uE70D", "MoveSelectedDownCommand");
            Grid.SetColumn(moveDownButton, 1);
            moveGrid.Children.Add(moveDownButton);

            // Stretches to the card width and, like the move buttons, is visible only while
            // IsIdleState is true.
            actionsStack.Children.Add(new Button
            {
                Classes = { "primary" },
                Content = "Save Reordered PDF",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                [!Button.CommandProperty] = new Binding("SaveReorderCommand"),
                [!Visual.IsVisibleProperty] = new Binding("IsIdleState")
            });

            return sidePane;
        }

        /// <summary>
        /// Shows the selected page's title and details, and its original and current positions, all
        /// read through bindings.
        /// </summary>
        private static Control CreateActivePageCard()
        {
            var activePageCard = new SectionCard
            {
                Header = "Active Page",
                Description = "Select a page from the queue to inspect its current position."
            };

            var activePageBorder = new Border
            {
                Classes = { "soft-card" },
                Padding = new Thickness(14),
                CornerRadius = new CornerRadius(14)
            };
            activePageCard.Content = activePageBorder;

            var activePageStack = new StackPanel { Spacing = 14 };
            activePageBorder.Child = activePageStack;

            var titleStack = new StackPanel { Spacing = 4 };
            activePageStack.Children.Add(titleStack);

            titleStack.Children.Add(new TextBlock
            {
                Classes = { "body-text" },
                FontWeight = FontWeight.SemiBold,
                TextWrapping = TextWrapping.Wrap,
                [!TextBlock.TextProperty] = new Binding("SelectedPageLabelDisplay")
            });

            // MaxLines 2 with a character ellipsis caps the details at two lines and trims
            // anything longer.
            titleStack.Children.Add(new TextBlock
            {
                Classes = { "subtle-text" },
                MaxLines = 2,
                TextTrimming = TextTrimming.CharacterEllipsis,
                [!TextBlock.TextProperty] = new Binding("SelectedPageDetailsDisplay")
            });

            var positionBadges = new WrapPanel
            {
                Orientation = Orientation.Horizontal,
                ItemSpacing = 10,
                LineSpacing = 10
            };
            activePageStack.Children.Add(positionBadges);

            // TargetNullValue substitutes "-" when the bound value is null, so the badge shows a
            // dash rather than blank text.
            positionBadges.Children.Add(new StatBadge
            {
                Label = "Original",
                [!StatBadge.ValueProperty] = new Binding("SelectedPage.OriginalNumber") { TargetNullValue = "-" }
            });

            positionBadges.Children.Add(new StatBadge
            {
                Label = "Current",
                [!StatBadge.ValueProperty] = new Binding("SelectedPage.DisplayNumber") { TargetNullValue = "-" }
            });

            return activePageCard;
        }

        /// <summary>
        /// Builds the preview as three layers in one grid cell: an image, a placeholder text and a
        /// loading bar. None of them is bound. They start with the image hidden, the placeholder
        /// shown and the loading bar hidden, and all three are registered by name so their state
        /// can be changed through lookup.
        /// </summary>
        private static Control CreatePreviewCard(NameScope nameScope)
        {
            var previewCard = new SectionCard
            {
                Header = "Preview",
                Description = "Preview the selected page before saving the new order."
            };

            var previewBorder = new Border
            {
                Name = "ResponsivePreviewCard",
                Classes = { "soft-card" },
                Padding = new Thickness(10),
                CornerRadius = new CornerRadius(14)
            };
            // The registration is the only link to this border; it carries no bindings.
            nameScope.Register("ResponsivePreviewCard", previewBorder);
            previewCard.Content = previewBorder;

            var previewGrid = new Grid();
            previewBorder.Child = previewGrid;

            // Uniform stretch fits the whole page inside the card while keeping its aspect ratio.
            var previewImage = new Image
            {
                Name = "ActivePagePreviewImage",
                Stretch = Stretch.Uniform,
                Margin = new Thickness(4),
                IsVisible = false
            };
            nameScope.Register("ActivePagePreviewImage", previewImage);
            previewGrid.Children.Add(previewImage);

            var previewPlaceholder = new TextBlock
            {
                Name = "ActivePagePreviewPlaceholder",
                Text = "Preview not available.",
                Classes = { "subtle-text" },
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Center
            };
            nameScope.Register("ActivePagePreviewPlaceholder", previewPlaceholder);
            previewGrid.Children.Add(previewPlaceholder);

            // An indeterminate bar pinned to the bottom edge, 6 px up, so it overlays the image
            // without covering its centre.
            var previewLoading = new ProgressBar
            {
                Name = "ActivePagePreviewLoading",
                IsIndeterminate = true,
                IsVisible = false,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(0, 0, 0, 6)
            };
            nameScope.Register("ActivePagePreviewLoading", previewLoading);
            previewGrid.Children.Add(previewLoading);

            return previewCard;
        }

        /// <summary>
        /// Status card for IsProcessingState. Its title and detail bind WorkflowTitle and
        /// WorkflowMessage, the same paths the failed card uses, so one pair of properties serves
        /// both states.
        /// </summary>
        private static Control CreateProcessingCard()
        {
            var processingCard = new Border
            {
                Classes = { "soft-card" },
                Padding = new Thickness(12),
                CornerRadius = new CornerRadius(14),
                [!Visual.IsVisibleProperty] = new Binding("IsProcessingState")
            };

            var processingStack = new StackPanel { Spacing = 10 };
            processingCard.Child = processingStack;

            var textStack = new StackPanel { Spacing = 4 };
            processingStack.Children.Add(textStack);

            textStack.Children.Add(new TextBlock
            {
                Classes = { "body-text" },
                FontWeight = FontWeight.SemiBold,
                [!TextBlock.TextProperty] = new Binding("WorkflowTitle")
            });

            textStack.Children.Add(new TextBlock
            {
                Classes = { "subtle-text" },
                [!TextBlock.TextProperty] = new Binding("WorkflowMessage")
            });

            // Indeterminate, so the bar animates continuously and never shows an amount.
            processingStack.Children.Add(new ProgressBar { IsIndeterminate = true });

            return processingCard;
        }

        /// <summary>
        /// Success card for IsSuccessState. It shows CompletedOutputPath, wires the two open
        /// buttons to Click handlers on this view instead of commands, and binds Save Again to
        /// ResetReorderStateCommand.
        /// </summary>
        private Control CreateCompletedCard()
        {
            var completedCard = new Border
            {
                Classes = { "soft-card" },
                Padding = new Thickness(12),
                CornerRadius = new CornerRadius(14),
                [!Visual.IsVisibleProperty] = new Binding("IsSuccessState")
            };

            var completedStack = new StackPanel { Spacing = 10 };
            completedCard.Child = completedStack;

            var textStack = new StackPanel { Spacing = 4 };
            completedStack.Children.Add(textStack);

            // The result text the view model wrote, with the free-plan note when there is one.
            textStack.Children.Add(new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Operation.ResultSummary"),
                TextWrapping = TextWrapping.Wrap,
                Classes = { "body-text" },
                FontWeight = FontWeight.SemiBold
            });

            textStack.Children.Add(new TextBlock
            {
                Text = "Saved to:",
                Classes = { "field-label" }
            });

            // Wraps so that long paths break across lines instead of widening the card.
            textStack.Children.Add(new TextBlock
            {
                Classes = { "subtle-text" },
                TextWrapping = TextWrapping.Wrap,
                [!TextBlock.TextProperty] = new Binding("CompletedOutputPath")
            });

            var completedButtons = new WrapPanel
            {
                Orientation = Orientation.Horizontal,
                ItemSpacing = 8,
                LineSpacing = 8
            };
            completedStack.Children.Add(completedButtons);

            var openFolderButton = new Button
            {
                Classes = { "secondary" },
                Content = "Open Folder"
            };
            // Handled by an event on this view rather than a command binding, unlike the other
            // buttons.
            openFolderButton.Click += OpenOutputFolder_Click;
            completedButtons.Children.Add(openFolderButton);

            var openFileButton = new Button
            {
                Classes = { "secondary" },
                Content = "Open File"
            };
            openFileButton.Click += OpenOutputFile_Click;
            completedButtons.Children.Add(openFileButton);

            completedButtons.Children.Add(new Button
            {
                Classes = { "primary" },
                Content = "Save Again",
                [!Button.CommandProperty] = new Binding("ResetReorderStateCommand")
            });

            return completedCard;
        }

        /// <summary>
        /// Failure card for IsErrorState. It reuses WorkflowTitle and WorkflowMessage for the
        /// heading and the reason, and binds Retry and Choose Location to commands.
        /// </summary>
        private static Control CreateFailedCard()
        {
            var failedCard = new Border
            {
                Classes = { "soft-card" },
                Padding = new Thickness(12),
                CornerRadius = new CornerRadius(14),
                [!Visual.IsVisibleProperty] = new Binding("IsErrorState")
            };

            var failedStack = new StackPanel { Spacing = 10 };
            failedCard.Child = failedStack;

            var textStack = new StackPanel { Spacing = 4 };
            failedStack.Children.Add(textStack);

            textStack.Children.Add(new TextBlock
            {
                Classes = { "body-text" },
                FontWeight = FontWeight.SemiBold,
                [!TextBlock.TextProperty] = new Binding("WorkflowTitle")
            });

            textStack.Children.Add(new TextBlock
            {
                Text = "Reason:",
                Classes = { "field-label" }
            });

            textStack.Children.Add(new TextBlock
            {
                Classes = { "subtle-text" },
                TextWrapping = TextWrapping.Wrap,
                [!TextBlock.TextProperty] = new Binding("WorkflowMessage")
            });

            var failedButtons = new WrapPanel
            {
                Orientation = Orientation.Horizontal,
                ItemSpacing = 8,
                LineSpacing = 8
            };
            failedStack.Children.Add(failedButtons);

            failedButtons.Children.Add(new Button
            {
                Classes = { "primary" },
                Content = "Retry",
                [!Button.CommandProperty] = new Binding("RetrySaveReorderCommand")
            });

            failedButtons.Children.Add(new Button
            {
                Classes = { "secondary" },
                Content = "Choose Location",
                [!Button.CommandProperty] = new Binding("ChooseOutputLocationCommand")
            });

            return failedCard;
        }

        /// <summary>
        /// Builds the drag overlay: a Canvas with hit testing off, so pointer input passes through
        /// to the list beneath it. It holds a ghost card that starts fully transparent at Opacity
        /// 0, laid out with an accent bar, a grip, an order badge and two text lines. The parts
        /// whose content changes are registered by name.
        /// </summary>
        private static Control CreateDragCanvas(NameScope nameScope)
        {
            var dragCanvas = new Canvas
            {
                Name = "DragCanvas",
                IsHitTestVisible = false
            };
            nameScope.Register("DragCanvas", dragCanvas);

            // Width 420 minus 12 px padding on each side leaves 396 px. Subtracting the 3 and 56
            // px columns and three 12 px gaps leaves about 301 px for the text column.
            var dragGhost = new Border
            {
                Name = "DragGhost",
                Opacity = 0,
                Classes = { "soft-card" },
                Padding = new Thickness(12),
                Width = 420,
                CornerRadius = new CornerRadius(14)
            };
            nameScope.Register("DragGhost", dragGhost);
            dragCanvas.Children.Add(dragGhost);

            var ghostGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("3,56,*,Auto"),
                ColumnSpacing = 12
            };
            dragGhost.Child = ghostGrid;

            // 3 px wide and 48 px tall; the 999 radius gives it fully rounded ends.
            var accentBar = new Border
            {
                Width = 3,
                Height = 48,
                CornerRadius = new CornerRadius(999),
                VerticalAlignment = VerticalAlignment.Center
            };
            BindResource(accentBar, Border.BackgroundProperty, "PrimaryBlueBrush");
            ghostGrid.Children.Add(accentBar);

            // 16 + 8 + 32 = 56 px, which matches the 56 px ghost column holding this grid; the
            // middle 8 px column stays empty as a gap.
            var handleGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("16,8,32"),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(handleGrid, 1);
            ghostGrid.Children.Add(handleGrid);

            var gripIcon = new TextBlock
            {
                Text = "\uE784",
                FontFamily = IconFont,
                FontSize = 13,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            BindResource(gripIcon, TextBlock.ForegroundProperty, "TextMutedBrush");
            handleGrid.Children.Add(gripIcon);

            // The 32 by 32 badge fills the 32 px handle column exactly.
            var orderBadge = new Border
            {
                Width = 32,
                Height = 32,
                CornerRadius = new CornerRadius(10),
                VerticalAlignment = VerticalAlignment.Center
            };
            BindResource(orderBadge, Border.BackgroundProperty, "BadgeBackgroundBrush");
            Grid.SetColumn(orderBadge, 2);
            handleGrid.Children.Add(orderBadge);

            // Registered by name so the badge number can be found and set; it starts as "1".
            var ghostOrderText = new TextBlock
            {
                Name = "DragGhostOrderText",
                Text = "1",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontWeight = FontWeight.SemiBold
            };
            nameScope.Register("DragGhostOrderText", ghostOrderText);
            orderBadge.Child = ghostOrderText;

            var ghostTextStack = new StackPanel
            {
                Spacing = 6,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(ghostTextStack, 2);
            ghostGrid.Children.Add(ghostTextStack);

            // A character ellipsis trims long titles to the width of the text column.
            var ghostText = new TextBlock
            {
                Name = "DragGhostText",
                Text = "Page 1",
                Classes = { "body-text" },
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            nameScope.Register("DragGhostText", ghostText);
            ghostTextStack.Children.Add(ghostText);

            // Wrap combined with MaxLines 1 keeps this to a single line, ending with an ellipsis
            // when the text overflows.
            var ghostPositionText = new TextBlock
            {
                Name = "DragGhostPositionText",
                Text = "Original page 1 • Current position 1",
                Classes = { "subtle-text" },
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                MaxLines = 1,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            nameScope.Register("DragGhostPositionText", ghostPositionText);
            ghostTextStack.Children.Add(ghostPositionText);

            return dragCanvas;
        }

        /// <summary>
        /// Makes a stretching button whose content is a single glyph in IconFont and whose Command
        /// binds to the given path on the data context. For example, passing
        /// MoveSelectedDownCommand yields the second move button.
        /// </summary>
        private static Button CreateIconButton(string glyph, string commandPath)
        {
            return new Button
            {
                Classes = { "icon" },
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                [!Button.CommandProperty] = new Binding(commandPath),
                Content = new TextBlock
                {
                    Text = glyph,
                    FontFamily = IconFont,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
        }

        /// <summary>
        /// Wraps the Style constructor that takes a selector builder: the lambda receives the
        /// starting selector and returns the full chain. The setters are then added in the order
        /// given.
        /// </summary>
        private static Style CreateStyle(Func<Selector?, Selector> selector, params SetterBase[] setters)
        {
            var style = new Style(selector);
            foreach (var setter in setters)
            {
                style.Setters.Add(setter);
            }

            return style;
        }

        private static void BindResource(StyledElement element, AvaloniaProperty property, string key)
        {
            // GetResourceObservable looks up the key from the element's place in the tree and
            // pushes a new value when the resource changes, so this acts as a dynamic resource set
            // in code. The binding is local, so it outranks style setters.
            element.Bind(property, element.GetResourceObservable(key));
        }

        /// <summary>
        /// A one-time lookup in the application's resources for the current theme variant, so later
        /// theme switches do not update the value. It returns false, with the value left null, when
        /// there is no Application.
        /// </summary>
        private static bool TryGetStaticResource(string key, out object? value)
        {
            value = null;
            var application = Application.Current;
            return application is not null && application.TryGetResource(key, application.ActualThemeVariant, out value);
        }
    }
}
