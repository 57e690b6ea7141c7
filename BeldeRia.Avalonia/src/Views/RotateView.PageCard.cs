/*
 * Builds in code the card for one page of the rotation list: a grid with a selection bar, a
 * numbered badge, title and subtitle text, an angle badge and a rotate button. Per-page values
 * come from bindings resolved against the card's inherited data context. The rotate command is
 * read from the view's own data context and receives that page item as its parameter. Brushes are
 * looked up by resource key, and the named parts are registered in the supplied scope so styles
 * and lookups can find them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace BeldeRia.Avalonia.Views;

public partial class RotateView : UserControl
{
    /// <summary>
    /// Each call needs a scope where PageCard, PageBadge and AngleBadge are not already registered
    /// to other elements, because registering a taken name throws.
    /// </summary>
    private Control CreatePageItemView(object? page, INameScope nameScope)
    {
        var pageCard = new Border
        {
            Name = "PageCard",
            Padding = new Thickness(10),
            CornerRadius = new CornerRadius(14)
        };
        nameScope.Register("PageCard", pageCard);
        pageCard.Classes.Add("soft-card");

        // Columns: 3 for the selection bar, 48 for the number block, a star column for the text so
        // long titles wrap, and Auto for the angle badge and button.
        var layout = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("3,48,*,Auto"),
            ColumnSpacing = 10
        };
        pageCard.Child = layout;

        var selectionBar = new Border
        {
            Width = 3,
            Height = 48,
            CornerRadius = new CornerRadius(999),
            VerticalAlignment = VerticalAlignment.Center
        };
        // A resource observable, not a one-time lookup, lets the brush resolve once the card is in
        // the visual tree and follow later changes to that resource.
        selectionBar.Bind(Border.BackgroundProperty, selectionBar.GetResourceObservable("PrimaryBlueBrush"));
        // The bar is only hidden when the page is not selected, and column 0 keeps its fixed width
        // of 3, so the rest of the card never shifts.
        selectionBar.Bind(Visual.IsVisibleProperty, new Binding("IsSelected"));
        layout.Children.Add(selectionBar);

        var pageColumn = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("12,4,32"),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(pageColumn, 1);
        layout.Children.Add(pageColumn);

        var pageIcon = new TextBlock
        {
            Text = "\uE7C3",
            FontFamily = new FontFamily("Segoe MDL2 Assets"),
            FontSize = 13,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        pageIcon.Bind(TextBlock.ForegroundProperty, pageIcon.GetResourceObservable("TextMutedBrush"));
        // With no column set, the icon falls into column 0, the 12-wide slot.
        pageColumn.Children.Add(pageIcon);

        var pageBadge = new Border
        {
            Name = "PageBadge",
            Width = 32,
            Height = 32,
            CornerRadius = new CornerRadius(10),
            VerticalAlignment = VerticalAlignment.Center
        };
        nameScope.Register("PageBadge", pageBadge);
        Grid.SetColumn(pageBadge, 2);
        pageColumn.Children.Add(pageBadge);

        var pageNumberText = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeight.SemiBold
        };
        pageNumberText.Classes.Add("badge-text");
        pageNumberText.Bind(TextBlock.TextProperty, new Binding("OriginalNumber"));
        pageBadge.Child = pageNumberText;

        var textColumn = new StackPanel
        {
            Spacing = 6,
            MinWidth = 0,
            VerticalAlignment = VerticalAlignment.Center
        };
        // This is column 2 of the outer layout, the star column, not column 2 of the inner number
        // grid.
        Grid.SetColumn(textColumn, 2);
        layout.Children.Add(textColumn);

        var titleText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        titleText.Bind(TextBlock.TextProperty, new Binding("Label"));
        titleText.Classes.Add("body-text");
        textColumn.Children.Add(titleText);

        var subtitleText = new TextBlock
        {
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        };
        subtitleText.Bind(TextBlock.TextProperty, new Binding("OriginalPageSummary"));
        subtitleText.Classes.Add("subtle-text");
        textColumn.Children.Add(subtitleText);

        var actionColumn = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(actionColumn, 3);
        layout.Children.Add(actionColumn);

        var angleBadge = new Border
        {
            Name = "AngleBadge",
            Width = 48,
            Height = 32,
            CornerRadius = new CornerRadius(10),
            VerticalAlignment = VerticalAlignment.Center
        };
        nameScope.Register("AngleBadge", angleBadge);
        actionColumn.Children.Add(angleBadge);

        var angleText = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeight.SemiBold
        };
        angleText.Classes.Add("badge-text");
        angleText.Bind(TextBlock.TextProperty, new Binding("RotationText"));
        angleBadge.Child = angleText;

        var rotateButton = new Button
        {
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(8, 4, 8, 4)
        };
        rotateButton.Classes.Add("secondary");
        // With Source set to the view, the path starts at the view rather than at the page item,
        // so the command comes from the view's data context.
        rotateButton.Bind(Button.CommandProperty, new Binding("DataContext.RotatePageCommand") { Source = this });
        // An empty binding yields the card's own data context, so the command receives the page
        // whose button was clicked.
        rotateButton.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(rotateButton, "Rotate Clockwise");
        actionColumn.Children.Add(rotateButton);

        var buttonContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        rotateButton.Content = buttonContent;

        buttonContent.Children.Add(new TextBlock
        {
            Text = "\uE7AD",
            FontFamily = new FontFamily("Segoe MDL2 Assets"),
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Center
        });
        buttonContent.Children.Add(new TextBlock
        {
            Text = "Rotate",
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 13
        });

        return pageCard;
    }
}
