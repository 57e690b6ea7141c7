/*
 * Builds the page list's templates: every Build call creates a new VirtualizingStackPanel for
 * laying out items, and each page gets the row card whose markup is ReorderPageCard.axaml.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace BeldeRia.Avalonia.Views
{
    public partial class ReorderView : UserControl
    {
        private static ITemplate<Panel?> CreatePagesItemsPanel()
        {
            return new FuncTemplate<Panel?>(() => new VirtualizingStackPanel());
        }

        private static IDataTemplate CreatePageItemTemplate()
        {
            return new FuncDataTemplate<PageItem>((_, _) => new ReorderPageCard());
        }
    }

    public partial class ReorderPageCard : UserControl
    {
        public ReorderPageCard()
        {
            InitializeComponent();
        }
    }
}
