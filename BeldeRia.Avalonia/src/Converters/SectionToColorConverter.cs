/*
 * Maps each navigation section to a fixed accent Color for bindings. Metadata and Convert share
 * one value, and any unlisted section or non-section value gets the same fallback colour.
 * ConvertBack is unsupported.
 */
using BeldeRia.Core.Navigation;

namespace BeldeRia.Avalonia.Converters;

public class SectionToColorConverter : IValueConverter
{
    #region Methods

    public object Convert(
        object? value,
        Type targetType,
        object? parameter,
        CultureInfo culture)
    {
        if (value is AppSection section)
        {
            // A new Color is parsed from its hex string on every call; the default arm covers any
            // section not listed here.
            return section switch
            {
                AppSection.Metadata => Color.Parse("#3B82F6"),
                AppSection.Split => Color.Parse("#6366F1"),

                AppSection.Merge => Color.Parse("#10B981"),
                AppSection.Images => Color.Parse("#F59E0B"),
                AppSection.Convert => Color.Parse("#3B82F6"),

                AppSection.Reorder => Color.Parse("#8B5CF6"),
                AppSection.RemovePages => Color.Parse("#EF4444"),

                _ => Color.Parse("#64748B")
            };
        }

        return Color.Parse("#64748B");
    }

    public object ConvertBack(
        object? value,
        Type targetType,
        object? parameter,
        CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    #endregion
}
