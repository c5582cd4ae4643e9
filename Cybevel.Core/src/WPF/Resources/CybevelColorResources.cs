using System;
using System.Windows;

namespace Cybevel.Core.WPF.Resources
{
    /// <summary>
    /// The Cybevel base color scheme.
    /// </summary>
    public class CybevelColorResources : ResourceDictionary
    {
        /// <summary>
        /// Creates an instance of <see cref="CybevelColorResources"/> and loads the respective <see cref="Uri"/>.
        /// </summary>
        public CybevelColorResources()
        {
            // This pack URI requires the XAML file to be compiled as a resource at this path in
            // the Cybevel.Core assembly.
            Source = new Uri("pack://application:,,,/Cybevel.Core;component/WPF/Resources/ColorResources.xaml");
        }
    }
}
