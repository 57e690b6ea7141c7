/*
 * Builds a queue entry control whose move and remove commands come from this view's data context.
 */
using Avalonia.Controls;
using Avalonia.Data;
using BeldeRia.Avalonia.Controls;

namespace BeldeRia.Avalonia.Views;

public partial class ImageOcrView : UserControl
{
    private ImageQueueItem CreateQueueItem()
    {
        var item = new ImageQueueItem();
        // Setting Source to the view makes each path read the view's DataContext, not the item's
        // own, and rebind when that changes.
        item.Bind(ImageQueueItem.MoveUpCommandProperty, new Binding("DataContext.MoveImageUpCommand") { Source = this });
        item.Bind(ImageQueueItem.MoveDownCommandProperty, new Binding("DataContext.MoveImageDownCommand") { Source = this });
        item.Bind(ImageQueueItem.RemoveCommandProperty, new Binding("DataContext.RemoveImageCommand") { Source = this });
        return item;
    }
}
