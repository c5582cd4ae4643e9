/*
 * A plot style for the dark theme. It reads three colors from the "Dark" theme dictionary in the
 * application resources and applies them to the axes, grid and legend. Series colors come from the
 * library's Category20 palette.
 */
using ModernWpf;
using ScottPlot;
using System.Windows;
using static Cybevel.Core.Utility.ResourceDictionaryExtensions;

namespace Cybevel.Core.ScottPlot
{
    internal class CybevelPlotStyleDark : PlotStyle
    {
        public CybevelPlotStyleDark()
        {
            // The lookups run in the constructor, so the application resources must already hold
            // the theme dictionaries when this style is created.
            var themeDictionary = FindThemeDictionary(Application.Current.Resources, "Dark");
            var colorPalette = FindColorPalette(themeDictionary);

            var SystemBaseHighColor = FindColorAsScottPlotColor(colorPalette, "SystemBaseHighColor");
            var SystemBaseLowColor = FindColorAsScottPlotColor(colorPalette, "SystemBaseLowColor");
            var SystemAltHighColor = FindColorAsScottPlotColor(colorPalette, "SystemAltHighColor");

            // The dark theme uses this built-in 20-color palette, whereas the light style uses
            // CybevelPaletteLight.
            Palette = new global::ScottPlot.Palettes.Category20();
            // A transparent figure background lets the background behind the control show through.
            FigureBackgroundColor = Colors.Transparent;
            AxisColor = SystemBaseHighColor;
            GridMajorLineColor = SystemBaseLowColor;
            LegendFontColor = SystemBaseHighColor; // label text color
            LegendOutlineColor = SystemBaseHighColor; // label outline color
            LegendBackgroundColor = SystemAltHighColor; // label box color
        }
    }
}
