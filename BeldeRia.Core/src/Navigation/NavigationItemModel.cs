/*
 * One sidebar entry: the section it opens, the translation keys and glyph it is built with, and
 * the translated texts and selection flag that change while it is shown.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace BeldeRia.Core.Navigation;

public partial class NavigationItemModel : ObservableObject
{
    public AppSection Section { get; init; }
    public string TitleKey { get; init; } = string.Empty;
    public string SubtitleKey { get; init; } = string.Empty;
    public string Glyph { get; init; } = string.Empty;
    public string? CategoryKey { get; init; }
    public bool IsFooter { get; init; }

    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private string _subtitle = string.Empty;

    [ObservableProperty]
    private string? _category;

    [ObservableProperty]
    private bool _isSelected;
}
