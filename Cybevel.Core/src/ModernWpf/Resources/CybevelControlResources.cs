/*
 * A ResourceDictionary whose constructor sets Source to ControlResources.xaml in the Cybevel.Core
 * assembly via a pack URI.
 */
namespace Cybevel.Core.ModernWpf.Resources
{
    using System;
    using System.Windows;

    public class CybevelControlResources : ResourceDictionary
    {
        // default constructor
        public CybevelControlResources()
        {
            this.Source = new Uri("pack://application:,,,/Cybevel.Core;component/ModernWpf/Resources/ControlResources.xaml");
        }
    }
}
