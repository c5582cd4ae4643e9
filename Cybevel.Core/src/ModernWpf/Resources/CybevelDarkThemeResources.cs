/*
 * A ResourceDictionary whose constructor sets Source to Dark.xaml in the Cybevel.Core assembly,
 * using a pack URI.
 */
namespace Cybevel.Core.ModernWpf.Resources
{
    using System;
    using System.Windows;

    public class CybevelDarkThemeResources : ResourceDictionary
    {
        // default constructor
        public CybevelDarkThemeResources()
        {
            this.Source = new Uri("pack://application:,,,/Cybevel.Core;component/ModernWpf/Resources/Dark.xaml");
        }
    }
}
