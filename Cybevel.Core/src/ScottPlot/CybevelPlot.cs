/*
 * A WpfPlot that keeps its styling in step with the application's light or dark theme and updates
 * hover labels as the mouse moves. The initialization handler subscribes to ThemeManager's
 * theme-change event and applies the current theme, and the unload handler removes that
 * subscription. Each theme change reapplies a style and then recolors the plottables already on
 * the plot. Mouse moves are converted to plot coordinates, handed to HoverManager, and followed by
 * a refresh.
 */
using ModernWpf;
using ScottPlot;
using ScottPlot.WPF;
using System.Windows;
using System.Windows.Input;
using static Cybevel.Core.Utility.ResourceDictionaryExtensions;

namespace Cybevel.Core.ScottPlot
{
    public class CybevelPlot : WpfPlot
    {
        /// <summary>
        /// Both styles are built once per plot, reading the theme resources when the control is
        /// created.
        /// </summary>
        private readonly CybevelPlotStyleLight lightStyle = new();
        private readonly CybevelPlotStyleDark darkStyle = new();

        public HoverManager HoverManager { get; private set; }

        public void Clear()
        {
            HoverManager.ClearHoverLabels();
            Plot.Clear();
        }

        private void ThemeChanged(ThemeManager themeManager, object eventArgs)
        {
            SetThemeStyle(themeManager.ActualApplicationTheme);
        }

        private void CybevelPlot_MouseMove(object sender, MouseEventArgs e)
        {
            var coordinates = this.GetMouseCoordinates(e);

            HoverManager.UpdateHoverLabel(coordinates);

            Refresh();
        }

        private void CybevelPlot_Unloaded(object sender, RoutedEventArgs e)
        {
            // The handler is removed because ThemeManager.Current outlives this control and its
            // event would otherwise keep a reference to it.
            ThemeManager.Current.ActualApplicationThemeChanged -= ThemeChanged;
        }

        private void CybevelPlot_Initialized(object? sender, System.EventArgs e)
        {
            ThemeManager.Current.ActualApplicationThemeChanged += ThemeChanged;
            SetThemeStyle(ThemeManager.Current.ActualApplicationTheme);
        }

        private void SetThemeStyle(ApplicationTheme theme)
        {
            PlotStyle selectedStyle;
            // Every theme other than Light gets the dark style.
            if (theme == ApplicationTheme.Light)
            {
                selectedStyle = lightStyle;
            }
            else
            {
                selectedStyle = darkStyle;
            }

            Plot.SetStyle(selectedStyle);
            // This runs after SetStyle because it reads colors from the plot's palette to recolor
            // plottables that are already on the plot.
            Plot.UpdatePlottablesFromStyle(selectedStyle);

            Refresh();
        }
    }
}
