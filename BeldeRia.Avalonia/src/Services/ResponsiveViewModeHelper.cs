/*
 * Switches a view between compact, standard and wide layouts at widths of 1220 and 1500. Attach
 * tags the control with the matching style class and runs an optional callback, once straight away
 * and again on every resize. The callback can call the grid helpers, which use the same
 * breakpoints to set column ratios, label widths and a one- or two-column split.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using System;
using System.Collections.Generic;

namespace BeldeRia.Avalonia.Services;

public static class ResponsiveViewModeHelper
{
    public static void Attach(UserControl control, Action<double>? applyLayout = null)
    {
        void Update(double width)
        {
            Apply(control, width);
            applyLayout?.Invoke(width);
        }

        control.SizeChanged += (_, e) => Update(e.NewSize.Width);
        // Runs once at attach time; if the control has not been laid out yet, its width of 0
        // selects the compact layout.
        Update(control.Bounds.Width);
    }

    public static void ApplyTwoPane(Grid grid, double width)
    {
        // Example: 1300 is below 1500 but at least 1220, so the columns become 1.7*:1.1* with
        // spacing 18.
        if (width >= 1500)
        {
            grid.ColumnDefinitions = new ColumnDefinitions("1.85*,1*");
            grid.ColumnSpacing = 22;
        }
        else if (width >= 1220)
        {
            grid.ColumnDefinitions = new ColumnDefinitions("1.7*,1.1*");
            grid.ColumnSpacing = 18;
        }
        else
        {
            grid.ColumnDefinitions = new ColumnDefinitions("1.65*,1.15*");
            grid.ColumnSpacing = 16;
        }
    }

    public static void ApplyLabelForm(Grid grid, double width)
    {
        if (width >= 1500)
            grid.ColumnDefinitions = new ColumnDefinitions("148,*");
        else if (width >= 1220)
            grid.ColumnDefinitions = new ColumnDefinitions("132,*");
        else
            grid.ColumnDefinitions = new ColumnDefinitions("120,*");
    }

    /// <summary>
    /// Only the secondary panel is moved; other children keep the cells they already have.
    /// </summary>
    public static void ApplySecurity(Grid grid, Control secondaryPanel, double width)
    {
        if (width >= 1220)
        {
            grid.ColumnDefinitions = new ColumnDefinitions("*,*");
            grid.RowDefinitions = new RowDefinitions("Auto");
            grid.RowSpacing = 0;
            Grid.SetColumn(secondaryPanel, 1);
            Grid.SetRow(secondaryPanel, 0);
        }
        else
        {
            grid.ColumnDefinitions = new ColumnDefinitions("*");
            grid.RowDefinitions = new RowDefinitions("Auto,Auto");
            grid.RowSpacing = 12;
            Grid.SetColumn(secondaryPanel, 0);
            Grid.SetRow(secondaryPanel, 1);
        }
    }

    private static void Apply(UserControl control, double width)
    {
        // All three classes are removed first so exactly one remains after each call.
        control.Classes.Remove("compact");
        control.Classes.Remove("standard");
        control.Classes.Remove("wide");

        if (width >= 1500)
            control.Classes.Add("wide");
        else if (width >= 1220)
            control.Classes.Add("standard");
        else
            control.Classes.Add("compact");
    }
}
