/*
 * Code-behind for the page-removal list. Presses anywhere in a row, including on its delete
 * button, select that row's page; each row is the page card whose markup is RemovePagesPageCard.axaml.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace BeldeRia.Avalonia.Views;

public partial class RemovePagesView : UserControl
{
    private RemovePagesViewModel? Vm => DataContext as RemovePagesViewModel;
    /// <summary>
    /// A missing or different data context yields false.
    /// </summary>
    public bool ActionEnabled => Vm?.RemovedPageCount > 0;

    private static Panel? BuildPagesItemsPanel() => new VirtualizingStackPanel();

    private static Control BuildPageItemTemplate() => new RemovePagesPageCard();

    private void OnPagePointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Right-button presses never change the selection.
        if (Vm is null || e.GetCurrentPoint(this).Properties.IsRightButtonPressed)
        {
            return;
        }

        // A press outside any page row has no page as its data context, so nothing is selected.
        if ((e.Source as Control)?.DataContext is PageItem page)
        {
            Vm.SelectedPage = page;
        }
    }
}

public partial class RemovePagesPageCard : UserControl
{
    public RemovePagesPageCard()
    {
        InitializeComponent();
    }
}
