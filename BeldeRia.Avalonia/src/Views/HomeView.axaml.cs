/*
 * Switches the home page between three sizing tiers by rewriting paddings, spacings, maximum
 * sizes, grid columns and the placement of the three privacy taglines from code. The constructor
 * applies a tier once from the current bounds, then subscribes to SizeChanged so every later
 * resize goes through ApplyResponsiveLayout with the new width. ApplyResponsiveLayout picks
 * exactly one Apply method. Each Apply method sets the same full set of properties, so moving
 * between any two tiers leaves no value from the previous one behind.
 */
using Avalonia;
using Avalonia.Controls;

namespace BeldeRia.Avalonia.Views;

/// <summary>
/// Displays the home landing page with application overview and action navigation.
/// </summary>
public partial class HomeView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HomeView"/> class.
    /// </summary>
    public HomeView()
    {
        // Must run first because it loads the markup and assigns the named elements that every
        // Apply method writes to; without it those fields are still unset when the layout runs.
        InitializeComponent();
        SizeChanged += OnSizeChanged;
        // Before the first layout pass Bounds is empty, so the width here is 0 and the compact
        // tier applies until SizeChanged reports the real size.
        ApplyResponsiveLayout(Bounds.Width);
    }

    /// <summary>
    /// Applies responsive layout changes when the view size changes.
    /// </summary>
    private void OnSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // Only the width decides the tier, so a height-only resize re-applies the same tier with
        // identical values.
        ApplyResponsiveLayout(e.NewSize.Width);
    }

    /// <summary>
    /// Applies layout changes based on the current view width.
    /// </summary>
    private void ApplyResponsiveLayout(double width)
    {
        // Tiers are tested from widest down and each returns early, so a width matches one tier
        // only: 1600 gives wide, 1220 or 1499 give standard, 1219 or 0 give compact.
        if (width >= 1500)
        {
            ApplyWideLayout();
            return;
        }

        if (width >= 1220)
        {
            ApplyStandardLayout();
            return;
        }

        ApplyCompactLayout();
    }

    /// <summary>
    /// Applies compact layout constraints for smaller windows.
    /// </summary>
    private void ApplyCompactLayout()
    {
        ContentStack.Margin = new Thickness(22, 18, 22, 40);
        ContentStack.Spacing = 18;

        HeroCard.MinHeight = 188;
        HeroCard.Padding = new Thickness(24, 18);
        // The definitions are replaced on every call because each tier uses its own ratio; here
        // the text column gets 1.55 of 2.3 stars, about 67 percent of the width left after
        // spacing.
        HeroLayoutGrid.ColumnDefinitions = new ColumnDefinitions("1.55*,0.75*");
        HeroLayoutGrid.ColumnSpacing = 18;
        HeroTextStack.Spacing = 8;
        HeroTextStack.MaxWidth = 560;
        HeroTitleBlock.MaxWidth = 460;
        HeroSubtitleBlock.MaxWidth = 440;
        HeroSubtitleBlock.FontSize = 15;
        HeroArtViewbox.MaxWidth = 270;
        HeroArtViewbox.MaxHeight = 184;

        // Card width is set per tier: 266 here, 250 in standard and 238 in wide, while ItemHeight
        // stays 168 in every tier.
        QuickToolsPanel.ItemWidth = 266;
        QuickToolsPanel.ItemHeight = 168;

        PrivacyCard.Padding = new Thickness(18, 14);
        PrivacyLayoutGrid.ColumnDefinitions = new ColumnDefinitions("72,*");
        PrivacyLayoutGrid.ColumnSpacing = 16;
        PrivacyTaglineGrid.ColumnDefinitions = new ColumnDefinitions("*");
        PrivacyTaglineGrid.ColumnSpacing = 0;
        PrivacyTaglineGrid.RowDefinitions = new RowDefinitions("Auto,Auto,Auto");
        PrivacyTaglineGrid.RowSpacing = 8;
        // Children are addressed by index, so the grid must hold at least three tagline panels in
        // markup order or these calls throw; compact stacks them in one column, rows 0 to 2.
        PrivacyTaglineGrid.Children[0].SetValue(Grid.ColumnProperty, 0);
        PrivacyTaglineGrid.Children[0].SetValue(Grid.RowProperty, 0);
        PrivacyTaglineGrid.Children[1].SetValue(Grid.ColumnProperty, 0);
        PrivacyTaglineGrid.Children[1].SetValue(Grid.RowProperty, 1);
        PrivacyTaglineGrid.Children[2].SetValue(Grid.ColumnProperty, 0);
        PrivacyTaglineGrid.Children[2].SetValue(Grid.RowProperty, 2);
    }

    /// <summary>
    /// Applies standard layout constraints for typical window sizes.
    /// </summary>
    private void ApplyStandardLayout()
    {
        ContentStack.Margin = new Thickness(24, 22, 24, 36);
        ContentStack.Spacing = 22;

        HeroCard.MinHeight = 224;
        HeroCard.Padding = new Thickness(30, 24);
        HeroLayoutGrid.ColumnDefinitions = new ColumnDefinitions("1.35*,0.9*");
        HeroLayoutGrid.ColumnSpacing = 24;
        HeroTextStack.Spacing = 12;
        HeroTextStack.MaxWidth = 620;
        HeroTitleBlock.MaxWidth = 560;
        HeroSubtitleBlock.MaxWidth = 520;
        HeroSubtitleBlock.FontSize = 17;
        HeroArtViewbox.MaxWidth = 320;
        HeroArtViewbox.MaxHeight = 220;

        QuickToolsPanel.ItemWidth = 250;
        QuickToolsPanel.ItemHeight = 168;

        PrivacyCard.Padding = new Thickness(22, 18);
        PrivacyLayoutGrid.ColumnDefinitions = new ColumnDefinitions("84,*");
        PrivacyLayoutGrid.ColumnSpacing = 18;
        PrivacyTaglineGrid.ColumnDefinitions = new ColumnDefinitions("*,*");
        PrivacyTaglineGrid.ColumnSpacing = 20;
        PrivacyTaglineGrid.RowDefinitions = new RowDefinitions("Auto,Auto");
        PrivacyTaglineGrid.RowSpacing = 10;
        // The standard tier puts the first two taglines side by side in row 0 and moves the third
        // to row 1, column 0.
        PrivacyTaglineGrid.Children[0].SetValue(Grid.ColumnProperty, 0);
        PrivacyTaglineGrid.Children[0].SetValue(Grid.RowProperty, 0);
        PrivacyTaglineGrid.Children[1].SetValue(Grid.ColumnProperty, 1);
        PrivacyTaglineGrid.Children[1].SetValue(Grid.RowProperty, 0);
        PrivacyTaglineGrid.Children[2].SetValue(Grid.ColumnProperty, 0);
        PrivacyTaglineGrid.Children[2].SetValue(Grid.RowProperty, 1);
    }

    /// <summary>
    /// Applies wide layout constraints for larger windows.
    /// </summary>
    private void ApplyWideLayout()
    {
        ContentStack.Margin = new Thickness(28, 24, 28, 36);
        ContentStack.Spacing = 24;

        HeroCard.MinHeight = 252;
        HeroCard.Padding = new Thickness(36, 30);
        HeroLayoutGrid.ColumnDefinitions = new ColumnDefinitions("1.25*,1*");
        HeroLayoutGrid.ColumnSpacing = 28;
        HeroTextStack.Spacing = 16;
        HeroTextStack.MaxWidth = 760;
        HeroTitleBlock.MaxWidth = 720;
        HeroSubtitleBlock.MaxWidth = 620;
        HeroSubtitleBlock.FontSize = 18;
        HeroArtViewbox.MaxWidth = 360;
        HeroArtViewbox.MaxHeight = 240;

        QuickToolsPanel.ItemWidth = 238;
        QuickToolsPanel.ItemHeight = 168;

        PrivacyCard.Padding = new Thickness(24, 22);
        PrivacyLayoutGrid.ColumnDefinitions = new ColumnDefinitions("84,*");
        PrivacyLayoutGrid.ColumnSpacing = 20;
        PrivacyTaglineGrid.ColumnDefinitions = new ColumnDefinitions("*,*,*");
        PrivacyTaglineGrid.ColumnSpacing = 24;
        PrivacyTaglineGrid.RowDefinitions = new RowDefinitions("Auto");
        PrivacyTaglineGrid.RowSpacing = 10;
        // The wide tier places all three taglines in a single Auto row, in columns 0 to 2.
        PrivacyTaglineGrid.Children[0].SetValue(Grid.ColumnProperty, 0);
        PrivacyTaglineGrid.Children[0].SetValue(Grid.RowProperty, 0);
        PrivacyTaglineGrid.Children[1].SetValue(Grid.ColumnProperty, 1);
        PrivacyTaglineGrid.Children[1].SetValue(Grid.RowProperty, 0);
        PrivacyTaglineGrid.Children[2].SetValue(Grid.ColumnProperty, 2);
        PrivacyTaglineGrid.Children[2].SetValue(Grid.RowProperty, 0);
    }
}
