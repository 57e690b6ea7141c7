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
            InitializeComponent(true);
        }

        /// <summary>
        /// Null default, not inherited, one-way by default: bound sources update the caption, and
        /// nothing flows back.
        /// </summary>
        public static readonly StyledProperty<string> LabelProperty =
        AvaloniaProperty.Register<StatBadge, string>("Label", default(string), false, global::Avalonia.Data.BindingMode.OneWay, null, null, false);
        public string Label
        {
            get { return GetValue<string>(LabelProperty); }
            set { SetValue<string>(LabelProperty, value); }
        }

        public static readonly StyledProperty<string> ValueProperty =
        AvaloniaProperty.Register<StatBadge, string>("Value", default(string), false, global::Avalonia.Data.BindingMode.OneWay, null, null, false);
        public string Value
        {
            get { return GetValue<string>(ValueProperty); }
            set { SetValue<string>(ValueProperty, value); }
        }
    }
}
