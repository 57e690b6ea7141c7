/*
 * Builds the controls for the image queue, binding each entry's move-up, move-down and remove
 * commands to the screen's shared commands.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using BeldeRia.Avalonia.Controls;

namespace BeldeRia.Avalonia.Views;

public partial class ImagesView : UserControl
{
    /// <summary>
    /// The template ignores its item and parameter and builds a new entry each time.
    /// </summary>
    private static readonly FuncDataTemplate<object> QueueItemTemplate =
        new FuncDataTemplate<object>((_, _) => BuildQueueItem());

    private static ImageQueueItem BuildQueueItem()
    {
        var item = new ImageQueueItem();
        // The binding finds the enclosing ImagesView, so the commands come from the screen's
        // DataContext rather than the entry's own item.
        item.Bind(ImageQueueItem.MoveUpCommandProperty,
            new Binding("DataContext.MoveImageUpCommand") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ImagesView) } });
        item.Bind(ImageQueueItem.MoveDownCommandProperty,
            new Binding("DataContext.MoveImageDownCommand") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ImagesView) } });
        item.Bind(ImageQueueItem.RemoveCommandProperty,
            new Binding("DataContext.RemoveImageCommand") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ImagesView) } });
        return item;
    }
}
