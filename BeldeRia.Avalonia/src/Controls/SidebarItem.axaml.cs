/*
 * One sidebar entry: a glyph and a title, highlighted while IsActive is set. The markup binds to
 * these properties by walking up to the enclosing SidebarItem.
 */
using Avalonia;
using Avalonia.Controls;

namespace BeldeRia.Avalonia.Controls;

public partial class SidebarItem : UserControl
{
    public static readonly StyledProperty<string?> TitleProperty =
        AvaloniaProperty.Register<SidebarItem, string?>(nameof(Title));

    public static readonly StyledProperty<string?> GlyphProperty =
        AvaloniaProperty.Register<SidebarItem, string?>(nameof(Glyph));

    public static readonly StyledProperty<bool> IsActiveProperty =
        AvaloniaProperty.Register<SidebarItem, bool>(nameof(IsActive));

    public SidebarItem()
        => InitializeComponent();

    public string? Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string? Glyph
    {
        get => GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public bool IsActive
    {
        get => GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }
}
