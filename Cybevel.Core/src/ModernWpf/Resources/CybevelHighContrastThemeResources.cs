/*
 * A ResourceDictionary whose constructor sets Source to HighContrast.xaml in the Cybevel.Core
 * assembly, using a pack URI.
 */
namespace Cybevel.Core.ModernWpf.Resources
{
    using System;
    using System.Windows;

    public class CybevelHighContrastThemeResources : ResourceDictionary
    {
        // default constructor
        public CybevelHighContrastThemeResources()
        {
            this.Source = new Uri("pack://application:,,,/Cybevel.Core;component/ModernWpf/Resources/HighContrast.xaml");
        }
    }
}
