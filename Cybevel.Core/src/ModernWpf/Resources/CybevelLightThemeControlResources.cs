/*
 * A ResourceDictionary whose constructor sets Source to LightThemeControlResources.xaml inside the
 * Cybevel.Core assembly, using a pack URI.
 */
namespace Cybevel.Core.ModernWpf.Resources
{
    using System;
    using System.Windows;

    public class CybevelLightThemeControlResources : ResourceDictionary
    {
        // default constructor
        public CybevelLightThemeControlResources()
        {
            this.Source = new Uri("pack://application:,,,/Cybevel.Core;component/ModernWpf/Resources/LightThemeControlResources.xaml");
        }
    }
}
