/*
 * Loads its paired XAML into this dictionary, supplying the keyed Color entries of the dark
 * palette.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
namespace BeldeRia.Avalonia.Resources
{
    public class Colors : ResourceDictionary
    {
        public Colors()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
