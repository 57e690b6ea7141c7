/*
 * Builds a template whose every Build call creates a new VirtualizingStackPanel for laying out
 * items.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace BeldeRia.Avalonia.Views
{
    public partial class ReorderView : UserControl
    {
        private static ITemplate<Panel?> CreateItemsPanel()
        {
            return new FuncTemplate<Panel?>(() => new VirtualizingStackPanel());
        }
    }
}
