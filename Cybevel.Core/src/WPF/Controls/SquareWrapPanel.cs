/*
 * Wrap panel that reports a desired size assuming the children sit in rows of ceil(sqrt(n)),
 * giving a roughly square grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cybevel.Core.WPF.Controls;

public class SquareWrapPanel : WrapPanel
{
    protected override Size MeasureOverride(Size constraint)
    {
        // Five children give ceil(2.24) = 3 per row, so rows of 3 and 2. With no children the
        // count is 0, but the loop never runs, so no modulo by zero occurs.
        var childrenPerRow = (int)System.Math.Ceiling(System.Math.Sqrt(InternalChildren.Count));
        var maxRowWidth = 0.0;
        var totalHeight = 0.0;
        var rowHeight = 0.0;
        var rowWidth = 0.0;

        for (int i = 0; i < InternalChildren.Count; i++)
        {
            InternalChildren[i].Measure(constraint);
            if ((i % childrenPerRow) == 0)
            {
                totalHeight += rowHeight;
                maxRowWidth = System.Math.Max(maxRowWidth, rowWidth);
                rowHeight = 0;
                rowWidth = 0;
            }
            rowHeight = System.Math.Max(rowHeight, InternalChildren[i].DesiredSize.Height);
            rowWidth += InternalChildren[i].DesiredSize.Width;
        }
        totalHeight += rowHeight;
        maxRowWidth = System.Math.Max(maxRowWidth, rowWidth);

        return new Size(maxRowWidth, totalHeight);
    }
}
