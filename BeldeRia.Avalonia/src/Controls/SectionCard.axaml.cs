/*
 * A reusable card control exposing two nullable text properties that markup can set, bind or
 * style, because each is registered as an Avalonia styled property and read through the property
 * system.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace BeldeRia.Avalonia.Controls;

public partial class SectionCard : UserControl
{
	public SectionCard()
	{
		// Loads the paired XAML layout.
		InitializeComponent();
	}

	/// <summary>
	/// No default is given, so the value is null until set.
	/// </summary>
	public static readonly StyledProperty<string?> HeaderProperty =
		AvaloniaProperty.Register<SectionCard, string?>(nameof(Header));

	public static readonly StyledProperty<string?> DescriptionProperty =
		AvaloniaProperty.Register<SectionCard, string?>(nameof(Description));

	public string? Header
	{
		get => GetValue(HeaderProperty);
		set => SetValue(HeaderProperty, value);
	}

	public string? Description
	{
		get => GetValue(DescriptionProperty);
		set => SetValue(DescriptionProperty, value);
	}

}
