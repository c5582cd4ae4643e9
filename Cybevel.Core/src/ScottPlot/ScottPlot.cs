/*
 * Shows a floating text label on a ScottPlot plot that names the registered plottable nearest the
 * mouse, and defines event args that carry a crosshair position. HoverManager adds one shared Text
 * plottable when it is constructed and keeps a list of target plottables. On each UpdateHoverLabel
 * call it asks the plot for the nearest target within HoverThreshold. The label then takes that
 * target's legend text and the mouse location, or it is hidden. If the label has been taken off
 * the plot, it is added back before it is shown.
 */
using ScottPlot;
using ScottPlot.Plottables;

namespace Cybevel.Core.ScottPlot
{
    public class CrosshairDraggedEventArgs : EventArgs
    {
        public CrosshairDraggedEventArgs(Coordinates position)
        {
            Position = position;
        }

        public Coordinates Position { get; private set; }
    }
    
    public class HoverManager
    {
        private readonly Plot plot;
        private readonly Text hoverLabel;
        private readonly List<IPlottable> hoverLabelTargets;

        public HoverManager(Plot plot, LabelStyle labelStyle)
        {
            this.plot = plot;
            // This default search radius is passed to GetNearestPlottableAndPoint on every update.
            HoverThreshold = 15;

            hoverLabel = plot.Add.Text(string.Empty, new Coordinates());
            hoverLabel.LabelStyle = labelStyle;
            hoverLabel.Alignment = Alignment.LowerLeft;
            hoverLabel.OffsetX = 4;

            hoverLabelTargets = new List<IPlottable>();
        }

        public float HoverThreshold { get; set; }

        public void AddHoverLabel(IHasLegendText target)
        {
            // The cast throws InvalidCastException unless the target is also an IPlottable.
            // Duplicates are kept, and Remove drops only the first occurrence.
            hoverLabelTargets.Add((IPlottable)target);
        }

        public void RemoveHoverLabel(IHasLegendText target)
        {
            hoverLabelTargets.Remove((IPlottable)target);
        }

        public void ClearHoverLabels()
        {
            hoverLabelTargets.Clear();
        }

        public void UpdateHoverLabel(Coordinates mouseCoordinates)
        {
            var target = plot.GetNearestPlottableAndPoint(hoverLabelTargets, mouseCoordinates, HoverThreshold)?.Plottable as IHasLegendText;
            if (target is not null)
            {
                // Moving the label to the front keeps it drawn above the plottable it describes.
                plot.MoveToFront(hoverLabel);
                RestoreLabelIfNeccesary();
                hoverLabel.LabelText = target.LegendText;
                hoverLabel.Location = mouseCoordinates;
                hoverLabel.IsVisible = true;
            }
            else
            {
                hoverLabel.IsVisible = false;
            }
        }
        private void RestoreLabelIfNeccesary()
        {
            // This adds the shared label again if something has removed it from the plot's list.
            if (!plot.PlottableList.Contains(hoverLabel))
            {
                plot.Add.Plottable(hoverLabel);
            }
        }
    }
}
