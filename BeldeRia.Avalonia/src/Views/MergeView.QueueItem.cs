/*
 * Builds merge-queue entries whose move-up, move-down and remove commands are all bound to the
 * view model held by the enclosing MergeView.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using BeldeRia.Avalonia.Controls;

namespace BeldeRia.Avalonia.Views;

public partial class MergeView : UserControl
{
    // Builds one entry of the merge queue; its commands come from the view's data context.
    private static FileQueueItem CreateFileQueueItem()
    {
        var item = new FileQueueItem();
        // All three bindings read through the enclosing MergeView's DataContext, so every entry
        // resolves the same commands and picks up new ones if that DataContext is replaced.
        item.Bind(FileQueueItem.MoveUpCommandProperty,
            new Binding("DataContext.MoveFileUpCommand") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(MergeView) } });
        item.Bind(FileQueueItem.MoveDownCommandProperty,
            new Binding("DataContext.MoveFileDownCommand") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(MergeView) } });
        item.Bind(FileQueueItem.RemoveCommandProperty,
            new Binding("DataContext.RemoveFileCommand") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(MergeView) } });
        return item;
    }
}
