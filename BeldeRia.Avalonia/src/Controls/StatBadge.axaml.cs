/*
 * Declares a control with two styled string properties, Label and Value, which its markup shows
 * through ancestor bindings; the constructor must load that markup first.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace BeldeRia.Avalonia.Controls
{
    public partial class StatBadge : UserControl
    {
        public StatBadge()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null default, not inherited, one-way by default: bound sources update the caption, and
        /// nothing flows back.
        /// </summary>
        public static readonly StyledProperty<string> LabelProperty =
        AvaloniaProperty.Register<StatBadge, string>(nameof(Label));
        public string Label
        {
            get { return GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public static readonly StyledProperty<string> ValueProperty =
        AvaloniaProperty.Register<StatBadge, string>(nameof(Value));
        public string Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
