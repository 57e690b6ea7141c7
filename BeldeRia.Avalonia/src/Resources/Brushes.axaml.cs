/*
 * Loads this dictionary's Dark and Light brush sets from its markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace BeldeRia.Avalonia.Resources
{
    public class Brushes : ResourceDictionary
    {
        public Brushes()
        {
            // Without this call the dictionary holds no brushes.
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
