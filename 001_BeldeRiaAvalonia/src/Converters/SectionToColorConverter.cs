/*
 * Maps each navigation section to a fixed accent Color for bindings. Inspect and ConvertPdf share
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
                AppSection.Inspect => Color.Parse("#3B82F6"),
                AppSection.Assemble => Color.Parse("#6366F1"),

                AppSection.MergeFiles => Color.Parse("#10B981"),
                AppSection.ConvertImage => Color.Parse("#F59E0B"),
                AppSection.ConvertPdf => Color.Parse("#3B82F6"),

                AppSection.OrganizePages => Color.Parse("#8B5CF6"),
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
