/*
 * A plot style for the light theme. It reads three colors from the "Light" theme dictionary and
 * applies them to the axes, grid and legend, just as the dark style does. Series colors come from
 * CybevelPaletteLight.
 */
using ModernWpf;
using ScottPlot;
using System.Windows;
using static Cybevel.Core.Utility.ResourceDictionaryExtensions;

namespace Cybevel.Core.ScottPlot
{
    internal class CybevelPlotStyleLight : PlotStyle
    {
        public CybevelPlotStyleLight()
        {
            var themeDictionary = FindThemeDictionary(Application.Current.Resources, "Light");
            var colorPalette = FindColorPalette(themeDictionary);

            var SystemBaseHighColor = FindColorAsScottPlotColor(colorPalette, "SystemBaseHighColor");
            var SystemBaseLowColor = FindColorAsScottPlotColor(colorPalette, "SystemBaseLowColor");
            var SystemAltHighColor = FindColorAsScottPlotColor(colorPalette, "SystemAltHighColor");

            Palette = new CybevelPaletteLight();
            FigureBackgroundColor = Colors.Transparent;
            // The axes, legend text and legend outline share one color, the grid uses a second and
            // the legend box a third, all from the same theme palette.
            AxisColor = SystemBaseHighColor;
            GridMajorLineColor = SystemBaseLowColor;
            LegendFontColor = SystemBaseHighColor; // label text color
            LegendOutlineColor = SystemBaseHighColor; // label outline color
            LegendBackgroundColor = SystemAltHighColor; // label box color
        }
    }
}
