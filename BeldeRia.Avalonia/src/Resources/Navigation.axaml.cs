/*
 * Builds the sidebar list and entry styles from the matching XAML whenever an instance is created.
 */
using Avalonia.Markup.Xaml;

namespace BeldeRia.Avalonia.Resources;

public partial class Navigation : global::Avalonia.Styling.Styles
{
    public Navigation()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
