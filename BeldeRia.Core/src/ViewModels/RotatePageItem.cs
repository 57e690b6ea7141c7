/*
 * Holds one page's state for a rotation screen. Generated observable properties raise change
 * events for the derived text and flags, and the translated summary is raised again on demand
 * after a language switch.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using BeldeRia.Core.Services;

namespace BeldeRia.Core.ViewModels;

public partial class RotatePageItem : ObservableObject
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OriginalPageSummary))]
    private int _originalIndex;

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RotationText))]
    [NotifyPropertyChangedFor(nameof(IsRotated))]
    private int _rotationAngle;

    public int OriginalNumber => OriginalIndex + 1;

    public string RotationText => $"{RotationAngle}°";

    public bool IsRotated => RotationAngle != 0;

    /// <summary>
    /// Falls back to the untranslated pattern when no language service is current. For example,
    /// index 2 gives "Original page 3".
    /// </summary>
    public string OriginalPageSummary =>
        string.Format(LanguageService.Current?.TranslateLiteral("Original page {0}") ?? "Original page {0}", OriginalNumber);

    [ObservableProperty]
    private string _label = string.Empty;

    public RotatePageItem(int originalIndex)
    {
        OriginalIndex = originalIndex;
        Label = $"Page {originalIndex + 1}";
        RotationAngle = 0;
    }

    public void RotateClockwise()
    {
        // The modulo keeps the angle at 0, 90, 180 or 270. From 270 it wraps to 0, which makes
        // IsRotated false again.
        RotationAngle = (RotationAngle + 90) % 360;
    }

    public void NotifyLocalizedProperties()
    {
        OnPropertyChanged(nameof(OriginalPageSummary));
    }
}
