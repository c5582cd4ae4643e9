using ModernWpf;
using Cybevel.Core.Exceptions;
using System.Windows;
using System.Windows.Media;

namespace Cybevel.Core.Utility
{
    internal static class ResourceDictionaryExtensions
    {
        /// <summary>
        /// Finds a color palette inside the provided <see cref="ResourceDictionary"/> and its nested <see cref="ResourceDictionary"/>. 
        /// </summary>
        /// <param name="themeKey">The key of the provided resource dictionary which contains the color palette we want to find. </param>
        /// <returns>A <see cref="ColorPaletteResources"/> object containg the search result</returns>
        /// <exception cref="ResourceNotFoundException">Is thrown if the <see cref="ColorPaletteResources"/> cant be found with the provided theme key  </exception>
        public static ColorPaletteResources FindColorPalette(this ResourceDictionary resourceDictionary, string themeKey)
        {

            // Looks up the theme dictionary first and then searches only inside it for the
            // palette, so a palette in another theme is never returned.
            var themeDictionary = FindThemeDictionaryInternal(resourceDictionary, themeKey);

            // Both lookups return null rather than throwing, so each failure gets its own
            // exception message here.
            if (themeDictionary == null)
            {
                throw new ResourceNotFoundException($"Theme dictionary with key '{themeKey}' not found.");
            }

            var colorPalette = FindColorPaletteRecursive(themeDictionary);

            if (colorPalette == null)
            {
                throw new ResourceNotFoundException($"Color palette not found in theme dictionary with key '{themeKey}'.");
            }

            return colorPalette;
        }

        /// <summary>
        ///  Finds a color palette inside the provided <see cref="ResourceDictionary"/> and its nested <see cref="ResourceDictionary"/>.
        /// </summary>
        /// <returns>A <see cref="ColorPaletteResources"/> object containg the search result</returns>
        /// <exception cref="ResourceNotFoundException">Is thrown if the <see cref="ColorPaletteResources"/> cant be found in the resource dictionary  </exception>
        public static ColorPaletteResources FindColorPalette(this ResourceDictionary resourceDictionary)
        {

            // Searches depth first: the dictionary itself, then its merged dictionaries in order,
            // returning the first palette found.
            var colorPalette = FindColorPaletteRecursive(resourceDictionary);

            if (colorPalette == null)
            {
                throw new ResourceNotFoundException("Color palette not found in the resource dictionary.");
            }

            return colorPalette;
        }

        public static ResourceDictionary FindThemeDictionary(this ResourceDictionary resourceDictionary, string themeKey)
        {
            ResourceDictionary dictionary = FindThemeDictionaryInternal(resourceDictionary, themeKey);

            if (dictionary == null)
            {
                throw new ResourceNotFoundException($"Theme dictionary with key '{themeKey}' not found.");
            }

            return dictionary;
        }

        public static global::ScottPlot.Color FindColorAsScottPlotColor(this ResourceDictionary resourceDictionary, string key)
        {
            // Throws if the key is missing or the resource is not a WPF Color; the ARGB channels
            // are copied one by one into the ScottPlot colour.
            Color result = (Color)resourceDictionary[key];
            return global::ScottPlot.Color.FromColor(System.Drawing.Color.FromArgb(result.A, result.R, result.G, result.B));
        }

        // Recursive helper method to find the theme dictionary within merged dictionaries.
        private static ResourceDictionary FindThemeDictionaryInternal(ResourceDictionary resourceDictionary, string themeKey)
        {
            // Check if the current resource dictionary holds the theme dictionaries.
            if (resourceDictionary is ThemeResources themeResources)
            {
                // Stops at the first ThemeResources found, even if that resource has no entry for
                // the key; in that case the indexer's result is returned and the merged
                // dictionaries are not searched.
                return themeResources.ThemeDictionaries[themeKey];
            }

            // Recurse through merged dictionaries if the current one doesn't contain the theme dictionary.
            foreach (var mergedResourceDictionary in resourceDictionary.MergedDictionaries)
            {
                // Merged dictionaries are searched in declaration order, so the first match in
                // that order wins.
                ResourceDictionary dictionary = FindThemeDictionaryInternal(mergedResourceDictionary, themeKey);
                if (dictionary != null)
                {
                    return dictionary; // Return the theme dictionary if found.
                }
            }

            return null; // Return null when the dictionary is not found within the entire dictionary hierarchy.
        }

        // Recursive helper method to find the color palette within merged dictionaries.
        private static ColorPaletteResources FindColorPaletteRecursive(ResourceDictionary resourceDictionary)
        {
            if (resourceDictionary is ColorPaletteResources colorPalette)
            {
                return colorPalette;
            }

            // Recurse through merged dictionaries if the current one doesn't contain the color palette.
            foreach (var mergedResourceDictionary in resourceDictionary.MergedDictionaries)
            {
                ColorPaletteResources colorPaletteResult = FindColorPaletteRecursive(mergedResourceDictionary);
                if (colorPaletteResult != null)
                {
                    return colorPaletteResult; // Return the color palette if found.
                }
            }

            return null; // Return null when the color palette is not found within the entire dictionary hierarchy.
        }
    }
}
