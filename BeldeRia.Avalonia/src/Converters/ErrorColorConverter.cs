/*
 * Colours an error flag: only a boolean true yields the red brush, while false, null or any other
 * value yields green, and converting back is not supported.
 */
namespace BeldeRia.Avalonia.Converters;

public class ErrorColorConverter : IValueConverter
{
    public object Convert(
        object? value,
        Type targetType,
        object? parameter,
        CultureInfo culture)
    {
        if (value is bool hasError &&
            hasError)
        {
            return Brushes.Red;
        }

        return Brushes.Green;
    }

    public object ConvertBack(
        object? value,
        Type targetType,
        object? parameter,
        CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
