/*
 * Maps a boolean to one of two opacities that XAML can set: true gives TrueOpacity (default 1.0),
 * while false, null or any non-bool gives FalseOpacity (default 0.5).
 */
namespace BeldeRia.Avalonia.Controls;

public class BoolToOpacityConverter : IValueConverter
{
    #region Properties

    public double TrueOpacity { get; set; } = 1.0;
    public double FalseOpacity { get; set; } = 0.5;

    #endregion

    #region Methods

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is bool b)
        {
            return b ? TrueOpacity : FalseOpacity;
        }

        return FalseOpacity;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    #endregion
}
