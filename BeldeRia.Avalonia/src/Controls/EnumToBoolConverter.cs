/*
 * Lets a toggle bind to the enum value named by the converter parameter by comparing the ToString
 * results of value and parameter.
 */
namespace BeldeRia.Avalonia.Controls;

public class EnumToBoolConverter : IValueConverter
{
    #region Methods

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value == null || parameter == null)
        {
            return false;
        }

        return value.ToString() == parameter.ToString();
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only a true toggle writes back, parsing the parameter as a member of targetType; false
        // returns DoNothing, so unchecking leaves the bound value unchanged.
        if (value is bool b &&
            b &&
            parameter != null)
        {
            return Enum.Parse(targetType, parameter.ToString()!);
        }

        return BindingOperations.DoNothing!;
    }

    #endregion
}
