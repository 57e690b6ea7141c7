/*
 * Builds the shared button styles from the matching XAML whenever an instance is created.
 */
using Avalonia.Markup.Xaml;

namespace BeldeRia.Avalonia.Resources
{
    public partial class Buttons : global::Avalonia.Styling.Styles
    {
        public Buttons()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
