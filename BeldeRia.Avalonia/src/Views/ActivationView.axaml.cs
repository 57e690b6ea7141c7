/*
 * Builds the activation screen's control from its markup, then passes the finished control to
 * ResponsiveViewModeHelper.Attach.
 */
using Avalonia.Controls;
using Avalonia.Input;
using BeldeRia.Avalonia.Services;

namespace BeldeRia.Avalonia.Views;

public partial class ActivationView : UserControl
{
    public ActivationView()
    {
        InitializeComponent();
        ResponsiveViewModeHelper.Attach(this);
    }
}
