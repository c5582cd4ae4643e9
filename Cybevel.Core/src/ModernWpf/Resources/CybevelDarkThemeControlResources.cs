/*
 * A ResourceDictionary whose constructor sets Source to DarkThemeControlResources.xaml inside the
 * Cybevel.Core assembly, using a pack URI.
 */
namespace Cybevel.Core.ModernWpf.Resources
{
    using System;
    using System.Windows;

    public class CybevelDarkThemeControlResources : ResourceDictionary
    {
        // default constructor
        public CybevelDarkThemeControlResources()
        {
            this.Source = new Uri("pack://application:,,,/Cybevel.Core;component/ModernWpf/Resources/DarkThemeControlResources.xaml");
        }
    }
}
