/*
 * Builds a new SolidColorBrush from a colour string on each call; null, non-string or unparseable
 * values give a transparent brush instead of an error.
 */
namespace BeldeRia.Avalonia.Converters;

public sealed class StringToBrushConverter : IValueConverter
{
    #region Methods

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is string str &&
            Color.TryParse(str, out Color color))
        {
            return new SolidColorBrush(color);
        }
        return Brushes.Transparent;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    #endregion
}
