/*
 * Loads the paired XAML so the spacing and corner radius resources exist once constructed.
 */
namespace BeldeRia.Avalonia.Resources;

public class Spacing : ResourceDictionary
{
    public Spacing()
    {
          AvaloniaXamlLoader.Load(this);
    }
}
