/*
 * Builds the settings page from its markup, then attaches ResponsiveViewModeHelper to it.
 */
using Avalonia.Controls;
using BeldeRia.Avalonia.Services;

namespace BeldeRia.Avalonia.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
        ResponsiveViewModeHelper.Attach(this);
    }
}
