/*
 * A ResourceDictionary whose constructor sets Source to Light.xaml in the Cybevel.Core assembly,
 * using a pack URI.
 */
namespace Cybevel.Core.ModernWpf.Resources
{
    using System;
    using System.Windows;

    public class CybevelLightThemeResources : ResourceDictionary
    {
        // default constructor
        public CybevelLightThemeResources()
        {
            this.Source = new Uri("pack://application:,,,/Cybevel.Core;component/ModernWpf/Resources/Light.xaml");
        }
    }
}
