using System.Windows;
using System.Windows.Controls;

namespace Cybevel.Core.WPF.Controls;

public class SquareWrapPanel : WrapPanel
{
    protected override Size MeasureOverride(Size constraint)
    {
        // Children per row is the ceiling of the square root of the count: 10 children give 4 per
        // row, so rows of 4, 4 and 2.
        var squareWidth = (int)System.Math.Ceiling(System.Math.Sqrt(InternalChildren.Count));
        var height = 0.0;
        var totalHeight = 0.0;
        var localHeight = 0.0;
        var localWidth = 0.0;

        for (int i = 0; i < InternalChildren.Count; i++)
        {
            InternalChildren[i].Measure(constraint);
            // At each row start the previous row is folded in: its tallest child adds to
            // totalHeight and its summed width competes for the widest row.
            if ((i % squareWidth) == 0)
            {
                totalHeight += localHeight;
                height = System.Math.Max(height, localWidth);
                localHeight = 0;
                localWidth = 0;
            }
            localHeight = System.Math.Max(localHeight, InternalChildren[i].DesiredSize.Height);
            localWidth += InternalChildren[i].DesiredSize.Width;
        }
        totalHeight += localHeight;
        height = System.Math.Max(height, localWidth);

        return new Size(height, totalHeight);
    }
}
