/*
 * Converts WPF mouse event positions into plot coordinates. It scales WPF positions into render
 * pixels and can also build a small rectangle around the mouse for hit testing.
 */
using ScottPlot;
using ScottPlot.WPF;
using System.Windows.Input;

namespace Cybevel.Core.ScottPlot
{
    internal static class WpfPlotExtensions
    {
        public static CoordinateRect GetMouseCoordinatesRectangle(this WpfPlot plot, MouseEventArgs e)
        { 
            // The rectangle is built around the mouse coordinates with 10 as its radius.
            return plot.Plot.GetCoordinateRect(plot.GetMouseCoordinates(e), 10);
        }

        public static Coordinates GetMouseCoordinates(this WpfPlot plot, MouseEventArgs e)
        {
            var eventPoint = e.GetPosition(plot);
            // WPF positions are in device-independent units, and multiplying by DisplayScale gives
            // pixels: X = 100 at a scale of 1.5 becomes 150.
            var mousePixel = new Pixel(eventPoint.X * plot.DisplayScale, eventPoint.Y * plot.DisplayScale);
            return plot.Plot.GetCoordinates(mousePixel.X, mousePixel.Y);
        }
    }
}
