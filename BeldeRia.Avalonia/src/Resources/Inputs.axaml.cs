/*
 * Builds the input-field style set by loading its paired XAML markup on construction.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia;

namespace BeldeRia.Avalonia.Resources;

public partial class Inputs : Styles
{
    public Inputs()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
