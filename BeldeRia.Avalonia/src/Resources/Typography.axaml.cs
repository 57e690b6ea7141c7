/*
 * Loading the paired XAML builds the text styles and merges in the brush dictionary they
 * reference.
 */
namespace BeldeRia.Avalonia.Resources;

public class Typography : Styles
{
    public Typography()
    {
          AvaloniaXamlLoader.Load(this);
    }
}
