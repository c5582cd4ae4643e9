/*
 * Adds a PlottableAdder method that builds a SnappableCrosshair bound to the plot's WPF control.
 * It colors the lines, text and marker with one palette color and appends the crosshair to the
 * plot. Any other kind of plot control gets a NotSupportedException, because the crosshair needs a
 * WpfPlot to hook its mouse events.
 */
using ScottPlot;
using ScottPlot.WPF;
using System;

namespace Cybevel.Core.ScottPlot
{
    public static class PlottableAdderExtensions
    {
        public static SnappableCrosshair SnappableCrosshair(this PlottableAdder adder, bool isSnapEnabled, IPlottable? snapTarget = null)
        {
            if (adder.Plot.PlotControl is WpfPlot wpfPlot)
            {
                // One color is taken from the palette and shared by the lines, text and marker so
                // that they match.
                var color = adder.Plot.Add.GetNextColor(true);
                var result = new SnappableCrosshair(wpfPlot)
                {
                    LineColor = color,
                    TextColor = color,
                    IsSnapEnabled = isSnapEnabled,
                    SnapTarget = snapTarget,
                    MarkerColor = color,
                    MarkerShape = MarkerShape.FilledCircle,
                    LineWidth = 2
                };

                // Appending straight to PlottableList makes the crosshair part of later passes
                // over that list, such as the theme recolor, which picks colors by list position.
                adder.Plot.PlottableList.Add(result);

                return result;
            }
            throw new NotSupportedException("Snappable crosshair is only supported for WpfPlot.");
        }
    }
}
