/*
 * A crosshair that the user drags with the left mouse button and that can snap to the nearest data
 * point. It hooks the WPF plot's mouse events. A left mouse-down over the crosshair starts a drag
 * and disables the plot's own interaction. Each move during the drag sets Position, snapped if
 * enabled, and raises CrosshairDragged. Mouse-up ends the drag and enables interaction again.
 * Snapping searches either SnapTarget alone or every supported plottable. Stepping to the next or
 * previous point moves along the nearest series by index.
 */
using ScottPlot;
using ScottPlot.Plottables;
using ScottPlot.WPF;
using System;
using System.Windows.Input;

namespace Cybevel.Core.ScottPlot
{
    public class SnappableCrosshair : Crosshair
    {
        public SnappableCrosshair(WpfPlot plot) : base()
        {
            VerticalLine.IsDraggable = true;
            HorizontalLine.IsDraggable = true;

            this.plot = plot;

            plot.MouseDown += Plot_MouseDown;
            plot.MouseMove += Plot_MouseMove;
            plot.MouseUp += Plot_MouseUp;
        }

        public event EventHandler<CrosshairDraggedEventArgs> CrosshairDragged;

        public bool IsSnapEnabled
        {
            get => isSnapEnabled; set
            {
                isSnapEnabled = value;
                // Turning snap on moves the crosshair to the nearest point at once.
                if (value)
                {
                    Position = GetSnapCoordinates(Position);
                }
            }
        }

        /// <summary>
        /// The target that will be snapped to in the snap function.
        /// </summary>
        public IPlottable? SnapTarget { get; set; }

        /// <summary>
        /// Move the crosshair to the next data point of the nearest plot, if snap is enabled.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when <see cref="IsSnapEnabled"/> is <see langword="false"/>.</exception>
        public void TryMoveToNextPoint()
        {
            if (!IsSnapEnabled)
            {
                throw new InvalidOperationException("Can only move to the next point when snap is enabled.");
            }
            else
            {
                // With an infinite radius a series is found wherever the crosshair sits. This
                // search passes processPlotsOnly, so markers are skipped and stepping only follows
                // DataLogger and SignalXY series.
                var nearestPoint = plot.Plot.GetNearestPlotAndPoint(Position, float.PositiveInfinity);

                // The result is null when the plot holds no DataLogger or SignalXY, and then the
                // crosshair stays where it is.
                if (nearestPoint != null)
                {
                    // The index is clamped at the last point, so stepping past the end leaves the
                    // crosshair there. A SignalXY whose data is not a double array throws
                    // NotSupportedException.
                    Position = plot.Plot.TryGetNextPoint(nearestPoint.Plottable, nearestPoint.Point).Coordinates;
                    plot.Refresh();
                }
            }
        }

        /// <summary>
        /// Move the crosshair to the previous data point of the nearest plot, if snap is enabled.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when <see cref="IsSnapEnabled"/> is <see langword="false"/>.</exception>
        public void TryMoveToPreviousPoint()
        {
            if (!IsSnapEnabled)
            {
                throw new InvalidOperationException("Can only move to the previous point when snap is enabled.");
            }
            else
            {
                var nearestPoint = plot.Plot.GetNearestPlotAndPoint(Position, float.PositiveInfinity);

                if (nearestPoint != null)
                {
                    // The index is clamped at 0, so stepping back from the first point keeps the
                    // crosshair on it.
                    Position = plot.Plot.TryGetPreviousPoint(nearestPoint.Plottable, nearestPoint.Point).Coordinates;
                    plot.Refresh();
                }
            }
        }

        private readonly WpfPlot plot;
        /// <summary>
        /// True only from a left mouse-down over the crosshair until the next mouse-up.
        /// </summary>
        private bool isBeingDragged;
        private bool isSnapEnabled;

        private void Plot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button can start a drag.
            if (e.ChangedButton == MouseButton.Left)
            {
                if (CheckIfCrosshairIsUnderMouse(e))
                {
                    isBeingDragged = true;
                    // The plot's own mouse interaction is turned off so it does not act on the
                    // same drag, and Handled stops the routed event from going further.
                    plot.Interaction.Disable();
                    e.Handled = true;
                }
            }
        }

        private void Plot_MouseMove(object sender, MouseEventArgs e)
        {
            // Coordinates are computed on every move but are only used while a drag is in
            // progress.
            var eventCoordinates = plot.GetMouseCoordinates(e);

            if (isBeingDragged)
            {
                if (IsSnapEnabled)
                {
                    eventCoordinates = GetSnapCoordinates(eventCoordinates);
                }

                Position = eventCoordinates;
                plot.Refresh();
                e.Handled = true;

                // When snap is on, listeners receive the snapped position rather than the raw
                // mouse position.
                OnCrosshairDragged(eventCoordinates);
            }
        }

        private Coordinates GetSnapCoordinates(Coordinates coordinates)
        {
            Coordinates result;

            // A set SnapTarget limits the search to that one plottable. It must be a DataLogger or
            // SignalXY, or the search throws NotSupportedException.
            if (SnapTarget != null)
            {
                // With the horizontal line visible, the search measures distance on both axes.
                // With it hidden, only X distance counts, so the vertical line follows the data
                // along X.
                if (HorizontalLine.IsVisible)
                {
                    result = plot.Plot.GetNearestPoint(SnapTarget, coordinates, float.PositiveInfinity).Coordinates;
                }
                else
                {
                    result = plot.Plot.GetNearestPointX(SnapTarget, coordinates, float.PositiveInfinity).Coordinates;
                }
            }
            else
            {
                if (HorizontalLine.IsVisible)
                {
                    // Without a target every plottable is searched, markers included. If nothing
                    // qualifies, the result is the coordinates of DataPoint.None.
                    result = plot.Plot.GetNearestPoint(coordinates, float.PositiveInfinity).Coordinates;
                }
                else
                {
                    result = plot.Plot.GetNearestPointX(coordinates, float.PositiveInfinity).Coordinates;
                }
            }

            return result;
        }

        private void Plot_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A mouse up that ends a drag turns interaction back on.
            if (isBeingDragged)
            {
                isBeingDragged = false;
                plot.Interaction.Enable();
            }
            // The refresh runs on every mouse-up, whether or not a drag was in progress.
            plot.Refresh();
        }

        private bool CheckIfCrosshairIsUnderMouse(MouseEventArgs e)
        {
            var mouseRect = plot.GetMouseCoordinatesRectangle(e);
            // A hidden line is ignored, and every visible line must cross the rectangle around the
            // mouse. With both lines visible, a drag only starts near the point where they cross.
            return (VerticalLine.IsVisible == false || VerticalLine.IsUnderMouse(mouseRect))
                && (HorizontalLine.IsVisible == false || HorizontalLine.IsUnderMouse(mouseRect));
        }

        private void OnCrosshairDragged(Coordinates position)
        {
            // The null-conditional call skips raising the event when it has no subscribers.
            CrosshairDragged?.Invoke(this, new CrosshairDraggedEventArgs(position));
        }
    }
}
