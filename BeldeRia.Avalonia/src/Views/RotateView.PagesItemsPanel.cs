/*
 * Defines the rotate view's panel template for its page list.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace BeldeRia.Avalonia.Views;

public partial class RotateView : UserControl
{
	/// <summary>
	/// Every build returns a new VirtualizingStackPanel, never a shared one.
	/// </summary>
	private static readonly ITemplate<Panel?> PagesItemsPanel =
		new FuncTemplate<Panel?>(() => new VirtualizingStackPanel());
}
