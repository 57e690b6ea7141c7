using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace BeldeRia.Avalonia.Controls;

public class SectionCard : UserControl
{
	public SectionCard()
	{
		InitializeComponent();
	}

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

	[System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.1.0")]
	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public void InitializeComponent(bool loadXaml = true)
	{
		if (loadXaml)
			AvaloniaXamlLoader.Load(this);
	}
}
