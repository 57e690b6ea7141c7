/*
 * Loads its paired XAML, which merges brush and spacing dictionaries and styles Borders by class.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
namespace BeldeRia.Avalonia.Resources
{
    public class Cards : Styles
    {
        public Cards()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
