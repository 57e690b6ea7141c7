/*
 * Presents a clickable card with an accent-coloured icon badge, a title and a description, stacked
 * and centred. Each value lives in an Avalonia styled property, and the markup binds to it by
 * walking up to the enclosing ToolCard. Clicks go to an inner Button that runs Command with
 * CommandParameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System.Windows.Input;

namespace BeldeRia.Avalonia.Controls;

public partial class ToolCard : UserControl
{
    /// <summary>
    /// No default is registered, so a card with no title set shows an empty heading.
    /// </summary>
    public static readonly StyledProperty<string?> TitleProperty =
        AvaloniaProperty.Register<ToolCard, string?>(nameof(Title));

    public static readonly StyledProperty<string?> DescriptionProperty =
        AvaloniaProperty.Register<ToolCard, string?>(nameof(Description));

    /// <summary>
    /// Drawn in the Segoe MDL2 Assets font, white, on the accent badge.
    /// </summary>
    public static readonly StyledProperty<string?> GlyphProperty =
        AvaloniaProperty.Register<ToolCard, string?>(nameof(Glyph));

    /// <summary>
    /// When null, the badge has no background behind the white glyph.
    /// </summary>
    public static readonly StyledProperty<IBrush?> AccentBrushProperty =
        AvaloniaProperty.Register<ToolCard, IBrush?>(nameof(AccentBrush));

    /// <summary>
    /// The inner Button follows this command's CanExecute for its enabled state, and a click does
    /// nothing when it is null.
    /// </summary>
    public static readonly StyledProperty<ICommand?> CommandProperty =
        AvaloniaProperty.Register<ToolCard, ICommand?>(nameof(Command));

    /// <summary>
    /// Passed unchanged to both CanExecute and Execute.
    /// </summary>
    public static readonly StyledProperty<object?> CommandParameterProperty =
        AvaloniaProperty.Register<ToolCard, object?>(nameof(CommandParameter));

    /// <summary>
    /// The markup's bindings find this card through the parent chain, so the card needs no
    /// DataContext to fill them.
    /// </summary>
    public ToolCard()
        => InitializeComponent();

    public string? Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string? Description
    {
        get => GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    public string? Glyph
    {
        get => GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }

    public IBrush? AccentBrush
    {
        get => GetValue(AccentBrushProperty);
        set => SetValue(AccentBrushProperty, value);
    }

    public ICommand? Command
    {
        get => GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

}
