/*
 * Holds one page's state for a reorderable list: its 0-based original index, its 1-based current
 * position, selection and label. The summaries are rebuilt from both positions on every read.
 * Change notices for derived values come from the generated setters or from the two Notify
 * methods.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BeldeRia.Core.Services;

namespace BeldeRia.Core.ViewModels;

/// <summary>
/// OriginalIndex is the page's position in the original loaded document (0-based).
/// DisplayNumber is the current 1-based position in the (potentially reordered) sequence.
/// </summary>
public partial class PageItem : ObservableObject
{
    [ObservableProperty, NotifyPropertyChangedFor(nameof(OriginalNumber), nameof(OriginalPageSummary), nameof(PositionSummary))]
    private int _originalIndex;

    public int OriginalNumber => OriginalIndex + 1;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(PositionSummary))]
    private int _displayNumber;

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private string _label = string.Empty;

    public PageItem(int originalIndex, int displayNumber)
    {
        OriginalIndex = originalIndex;
        Label         = $"Page {originalIndex + 1}";
        DisplayNumber = displayNumber;
    }

    /// <summary>True when this page has been moved from its original position.</summary>
    public bool IsReordered => DisplayNumber != (OriginalIndex + 1);

    /// <summary>
    /// Neither generated setter raises IsReordered, so callers that change either position call
    /// this. For example, original index 2 at position 3 is not reordered, but at position 1 it is.
    /// </summary>
    public void NotifyIsReordered() => OnPropertyChanged(nameof(IsReordered));

    /// <summary>
    /// Uses the English format string when no language service is set or it returns null.
    /// </summary>
    public string OriginalPageSummary => string.Format(LanguageService.Current?.TranslateLiteral("Original page {0}") ?? "Original page {0}", OriginalNumber);

    public string PositionSummary => string.Format(LanguageService.Current?.TranslateLiteral("Original page {0} • Current position {1}") ?? "Original page {0} • Current position {1}", OriginalNumber, DisplayNumber);

    /// <summary>
    /// Raising these after a language switch makes bound views re-read the summaries in the new
    /// language.
    /// </summary>
    public void NotifyLocalizedProperties()
    {
        OnPropertyChanged(nameof(OriginalPageSummary));
        OnPropertyChanged(nameof(PositionSummary));
    }
}
