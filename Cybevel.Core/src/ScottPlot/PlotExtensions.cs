using ScottPlot;
using ScottPlot.DataSources;
using ScottPlot.Plottables;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cybevel.Core.ScottPlot
{
    /// <summary>
    /// A collection of extension methods to handle ScottPlot operations.
    /// </summary>
    internal static class PlotExtensions
    {
        /// <summary>
        /// Update the colors of the plottables added in the code-behind so they can follow the theme.
        /// </summary>
        /// <param name="plot">The plot to be updated.</param>
        /// <param name="plotStyle">The plot style used to update the plot.</param>
        public static void UpdatePlottablesFromStyle(this Plot plot, PlotStyle plotStyle)
        {
            // The palette index is the plottable's position in the list, not a count of coloured
            // plottables, so reordering or inserting a plottable shifts the colours of everything
            // after it.
            for (int i = 0; i < plot.PlottableList.Count(); i++)
            {
                // Marker is tested before IHasLine so that a marker gets all three of its colours
                // set, not only a line colour.
                if (plot.PlottableList[i] is Marker m)
                {
                    var color = plot.Add.Palette.GetColor(i);
                    m.MarkerColor = color;
                    m.MarkerFillColor = color;
                    m.MarkerLineColor = color;
                }
                else if (plot.PlottableList[i] is HorizontalSpan span)
                {
                    var color = plot.Add.Palette.GetColor(i);
                    span.FillColor = color.WithAlpha(0.2);
                    span.LineColor = color.WithAlpha(0.5);
                }
                else if (plot.PlottableList[i] is IHasLine lp)
                {
                    var color = plot.Add.Palette.GetColor(i);
                    lp.LineColor = color;
                }
                else if (plot.PlottableList[i] is Crosshair crosshair)
                {
                    var color = plot.Add.Palette.GetColor(i);
                    crosshair.LineColor = color;
                }
                else if (plot.PlottableList[i] is Text txt)
                {
                    // Text is only recoloured when the style defines a legend font colour;
                    // otherwise it keeps its current colour.
                    if (plotStyle.LegendFontColor != null)
                    {
                        txt.LabelFontColor = plotStyle.LegendFontColor.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Get the nearest data point from a given input while limiting its search to the target plottable.
        /// </summary>
        /// <remarks>
        /// Only works with <see cref="SignalXY"/> and <see cref="DataLogger"/> as of the current version of ScottPlot library.
        /// </remarks>
        /// <param name="plot">The plot to be searched for the nearest point.</param>
        /// <param name="plottable">The target plottable to be looked on.</param>
        /// <param name="mouseCoordinates">The coordinates to be compared with.</param>
        /// <param name="maxDistance">The maximum pixel radius from the coordinates that the plot must have a point to be considered valid.</param>
        /// <exception cref="NotSupportedException">Thrown when a plottable that is not of type <see cref="SignalXY"/> or <see cref="DataLogger"/> was given as a parameter.</exception>
        public static DataPoint GetNearestPoint(this Plot plot, IPlottable plottable, Coordinates mouseCoordinates, float maxDistance = 15)
        {
            // DataLogger takes the data rectangle of the last render, while SignalXY takes the
            // whole render pack; both need a completed render before this is called.
            if (plottable is DataLogger dataLoggerPlottable)
            {
                return dataLoggerPlottable.GetNearest(mouseCoordinates, plot.LastRender.DataRect, maxDistance);
            }
            else if (plottable is SignalXY signalXyPlottable)
            {
                return signalXyPlottable.GetNearest(mouseCoordinates, plot.LastRender, maxDistance);
            }
            else
            {
                throw new NotSupportedException("The target plottable type is not supported");
            }
        }
        /// <summary>
        /// Similar to <see cref="GetNearestPoint(Plot, IPlottable, Coordinates, float)"/>, but only processes the X coordinates of the points.
        /// </summary>
        /// <param name="plot">The plot to be searched for the nearest point.</param>
        /// <param name="plottable">The target plottable to be looked on.</param>
        /// <param name="mouseCoordinates">The coordinates to be compared with.</param>
        /// <param name="maxDistance">The maximum pixel radius from the coordinates that the plot must have a point to be considered valid.</param>
        public static DataPoint GetNearestPointX(this Plot plot, IPlottable plottable, Coordinates mouseCoordinates, float maxDistance = 15)
        {
            // For SignalXY the X-only lookup goes through its data source instead of the
            // plottable.
            if (plottable is DataLogger dataLoggerPlottable)
            {
                return dataLoggerPlottable.GetNearestX(mouseCoordinates, plot.LastRender.DataRect, maxDistance);
            }
            else if (plottable is SignalXY signalXyPlottable)
            {
                return signalXyPlottable.Data.GetNearestX(mouseCoordinates, plot.LastRender, maxDistance);
            }
            else
            {
                throw new NotSupportedException("The target plottable type is not supported");
            }
        }

        /// <summary>
        /// Get the nearest data point from a given input while limiting its search to the supported plottables.
        /// </summary>
        /// <remarks>
        /// Only works with <see cref="SignalXY"/> and <see cref="DataLogger"/> as of the current version of ScottPlot library.
        /// </remarks>
        /// <param name="plot">The plot to be searched for the nearest point.</param>
        /// <param name="mouseCoordinates">The coordinates to be compared with.</param>
        /// <param name="maxDistance">The maximum pixel radius from the coordinates that the plot must have a point to be considered valid.</param>
        public static DataPoint GetNearestPoint(this Plot plot, Coordinates mouseCoordinates, float maxDistance = 15)
        {
            var result = GetNearestPlottableAndPoint(plot, mouseCoordinates, maxDistance);

            // Null means no candidate plottable was found, so DataPoint.None is returned in its
            // place.
            if (result == null)
            {
                return DataPoint.None;
            }
            else
            {
                return result.Point;
            }
        }
        /// <summary>
        /// Similar to <see cref="GetNearestPoint(Plot, Coordinates, float)"/>, but only processes the X coordinates of the points.
        /// </summary>
        /// <param name="plot">The plot to be searched for the nearest point.</param>
        /// <param name="mouseCoordinates">The coordinates to be compared with.</param>
        /// <param name="maxDistance">The maximum pixel radius from the coordinates that the plot must have a point to be considered valid.</param>
        public static DataPoint GetNearestPointX(this Plot plot, Coordinates mouseCoordinates, float maxDistance = 15)
        {
            var result = GetNearestPlottableAndPointX(plot, mouseCoordinates, maxDistance);

            if (result == null)
            {
                return DataPoint.None;
            }
            else
            {
                return result.Point;
            }
        }

        public static PlottableAndPointPair GetNearestPlottableAndPoint(this Plot plot, Coordinates mouseCoordinates, float maxDistance = 15)
        {
            return GetNearestPlottableAndPoint(plot, plot.PlottableList, mouseCoordinates, maxDistance);
        }
        public static PlottableAndPointPair GetNearestPlottableAndPointX(this Plot plot, Coordinates mouseCoordinates, float maxDistance = 15)
        {
            return GetNearestPlottableAndPointX(plot, plot.PlottableList, mouseCoordinates, maxDistance);
        }

        public static PlottableAndPointPair GetNearestPlottableAndPoint(this Plot plot, List<IPlottable> plottables, Coordinates mouseCoordinates, float maxDistance = 15)
        {
            return InternalGetNearestPlottableAndPoint(plot, plottables, mouseCoordinates, maxDistance, false, false);
        }
        public static PlottableAndPointPair GetNearestPlottableAndPointX(this Plot plot, List<IPlottable> plottables, Coordinates mouseCoordinates, float maxDistance = 15)
        {
            return InternalGetNearestPlottableAndPoint(plot, plottables, mouseCoordinates, maxDistance, true, false);
        }

        public static PlottableAndPointPair GetNearestPlotAndPoint(this Plot plot, Coordinates mouseCoordinates, float maxDistance = 15)
        {
            return GetNearestPlotAndPoint(plot, plot.PlottableList, mouseCoordinates, maxDistance);
        }
        public static PlottableAndPointPair GetNearestPlotAndPointX(this Plot plot, Coordinates mouseCoordinates, float maxDistance = 15)
        {
            return GetNearestPlotAndPointX(plot, plot.PlottableList, mouseCoordinates, maxDistance);
        }

        public static PlottableAndPointPair GetNearestPlotAndPoint(this Plot plot, List<IPlottable> plottables, Coordinates mouseCoordinates, float maxDistance = 15)
        {
            return InternalGetNearestPlottableAndPoint(plot, plottables, mouseCoordinates, maxDistance, false, true);
        }
        public static PlottableAndPointPair GetNearestPlotAndPointX(this Plot plot, List<IPlottable> plottables, Coordinates mouseCoordinates, float maxDistance = 15)
        {
            return InternalGetNearestPlottableAndPoint(plot, plottables, mouseCoordinates, maxDistance, true, true);
        }

        /// <summary>
        /// Internal method to check nearest plottable and point, to avoid method doubling.
        /// </summary>
        /// <remarks>
        /// Returns null when no valid plottables are found.
        /// </remarks>
        private static PlottableAndPointPair InternalGetNearestPlottableAndPoint(this Plot plot, List<IPlottable> plottables, Coordinates mouseCoordinates, 
            float maxDistance, bool processXCoordinatesOnly, bool processPlotsOnly)
        {
            // Starting at double.MaxValue lets the first candidate always win the comparison
            // below.
            var minimumDistance = double.MaxValue;
            double candidateDistance;

            DataPoint? nearestPoint = DataPoint.None;
            IPlottable? nearestPlottable = null;

            foreach (IPlottable plottable in plottables)
            {
                DataPoint checkedPoint;

                // Series and markers below are both compared by pixel distance from the mouse, so
                // they share one scale in the same minimum when a plot holds both.
                if (plottable is DataLogger || plottable is SignalXY)
                {
                    if (processXCoordinatesOnly)
                    {
                        checkedPoint = plot.GetNearestPointX(plottable, mouseCoordinates, maxDistance);
                    }
                    else
                    {
                        checkedPoint = plot.GetNearestPoint(plottable, mouseCoordinates, maxDistance);
                    }

                    // A series with no point in range returns DataPoint.None. Its coordinates
                    // still get a distance here, so that result can still become the nearest.
                    var seriesPixelDistanceX = plottable.Axes.XAxis.GetPixelDistance(Math.Abs(checkedPoint.Coordinates.X - mouseCoordinates.X), plot.LastRender.DataRect);
                    var seriesPixelDistanceY = plottable.Axes.YAxis.GetPixelDistance(Math.Abs(checkedPoint.Coordinates.Y - mouseCoordinates.Y), plot.LastRender.DataRect);
                    candidateDistance = Math.Sqrt((seriesPixelDistanceX * seriesPixelDistanceX) + (seriesPixelDistanceY * seriesPixelDistanceY));
                    if (candidateDistance < minimumDistance)
                    {
                        minimumDistance = candidateDistance;
                        nearestPoint = checkedPoint;
                        nearestPlottable = plottable;
                    }
                }
                else if (plottable is Marker marker && !processPlotsOnly)
                {
                    var pixelDistanceX = marker.Axes.XAxis.GetPixelDistance(Math.Abs(marker.Coordinates.X - mouseCoordinates.X), plot.LastRender.DataRect);
                    var pixelDistanceY = marker.Axes.YAxis.GetPixelDistance(Math.Abs(marker.Coordinates.Y - mouseCoordinates.Y), plot.LastRender.DataRect);

                    if (processXCoordinatesOnly)
                    {
                        // In X-only mode the vertical offset is ignored, so a marker directly
                        // above or below the mouse has a distance of zero.
                        candidateDistance = pixelDistanceX;
                    }
                    else
                    {
                        candidateDistance = Math.Sqrt((pixelDistanceX * pixelDistanceX) + (pixelDistanceY * pixelDistanceY));
                    }

                    if (candidateDistance < maxDistance)
                    {
                        if (candidateDistance < minimumDistance)
                        {
                            minimumDistance = candidateDistance;
                            // Markers have no data index, so the point is given index 0.
                            nearestPoint = new DataPoint(marker.Coordinates, 0);
                            nearestPlottable = plottable;
                        }
                    }
                }
            }

            // The plottable, not the point, decides emptiness, because nearestPoint starts as
            // DataPoint.None rather than null.
            if (nearestPlottable == null)
            {
                return null;
            }
            else
            {
                return new PlottableAndPointPair(nearestPlottable, nearestPoint.Value);
            }
        }

        /// <summary>
        /// Attempts to get the next data point of the provided plottable from a given data point.
        /// </summary>
        /// <remarks>
        /// Only works with <see cref="SignalXY"/> and <see cref="DataLogger"/> as of the current version of ScottPlot library.
        /// </remarks>
        /// <param name="plot">The plot to be used as a reference.</param>
        /// <param name="plottable">The plottable to be searched for the next point.</param>
        /// <param name="point">The data point that is used as a reference for the search.</param>
        /// <exception cref="NotSupportedException">Thrown when a plottable that is not of type <see cref="SignalXY"/> or <see cref="DataLogger"/> was given as a parameter.</exception>
        public static DataPoint TryGetNextPoint(this Plot plot, IPlottable plottable, DataPoint point)
        {
            int nextPointIndex;
            if (plottable is DataLogger dataLoggerPlottable)
            {
                // The index is clamped to the last point, so stepping past the end stays on the
                // final point. An empty series gives index -1 and the indexer below fails.
                nextPointIndex = Math.Min(point.Index + 1, dataLoggerPlottable.Data.Coordinates.Count - 1);
                return new DataPoint(dataLoggerPlottable.Data.Coordinates[nextPointIndex], nextPointIndex);
            }
            else if (plottable is SignalXY signalXyPlottable)
            {
                // Only double/double array sources expose Xs and Ys by index here; any other
                // SignalXY source throws.
                if (signalXyPlottable.Data is SignalXYSourceGenericArray<double, double> dataAsArray)
                {
                    nextPointIndex = Math.Min(point.Index + 1, dataAsArray.Xs.Length - 1);
                    return new DataPoint(new Coordinates(dataAsArray.Xs[nextPointIndex], dataAsArray.Ys[nextPointIndex]), nextPointIndex);
                }
                else
                {
                    throw new NotSupportedException("SignalXY data source not supported.");
                }
            }
            else
            {
                throw new NotSupportedException("The target plottable type is not supported");
            }
        }

        /// <summary>
        /// Attempts to get the previous data point of the provided plottable from a given data point.
        /// </summary>
        /// <remarks>
        /// Only works with <see cref="SignalXY"/> and <see cref="DataLogger"/> as of the current version of ScottPlot library.
        /// </remarks>
        /// <param name="plot">The plot to be used as a reference.</param>
        /// <param name="plottable">The plottable to be searched for the previous point.</param>
        /// <param name="point">The data point that is used as a reference for the search.</param>
        /// <exception cref="NotSupportedException">Thrown when a plottable that is not of type <see cref="SignalXY"/> or <see cref="DataLogger"/> was given as a parameter.</exception>
        public static DataPoint TryGetPreviousPoint(this Plot plot, IPlottable plottable, DataPoint point)
        {
            int previousPointIndex;
            if (plottable is DataLogger dataLoggerPlottable)
            {
                // The index is clamped to zero, so stepping back from the first point stays on it.
                previousPointIndex = Math.Max(point.Index - 1, 0);
                return new DataPoint(dataLoggerPlottable.Data.Coordinates[previousPointIndex], previousPointIndex);
            }
            else if (plottable is SignalXY signalXyPlottable)
            {

                if (signalXyPlottable.Data is SignalXYSourceGenericArray<double, double> dataAsArray)
                {
                    previousPointIndex = Math.Max(point.Index - 1, 0);
                    return new DataPoint(new Coordinates(dataAsArray.Xs[previousPointIndex], dataAsArray.Ys[previousPointIndex]), previousPointIndex);
                }
                else
                {
                    throw new NotSupportedException("SignalXY data source not supported.");
                }
            }
            else
            {
                throw new NotSupportedException("The target plottable type is not supported");
            }
        }
    }

    /// <summary>
    /// Pairs a found point with the plottable it came from, so the caller can step along that same
    /// series.
    /// </summary>
    internal class PlottableAndPointPair
    {
        public PlottableAndPointPair(IPlottable plottable, DataPoint point)
        {
            Plottable = plottable;
            Point = point;
        }

        public IPlottable Plottable { get; private set; }
        public DataPoint Point { get; private set; }
    }
}
