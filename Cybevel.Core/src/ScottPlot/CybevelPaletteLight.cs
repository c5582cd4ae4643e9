/*
 * A fixed palette of 20 colors for light-themed plots, whose colors repeat in order once an index
 * runs past the end.
 */
using ScottPlot;

namespace Cybevel.Core.ScottPlot
{
    /// <summary>
    /// Default light palette for the graph.
    /// </summary>
    internal class CybevelPaletteLight : IPalette
    {
        static readonly string[] hexColors = new string[]
        {
            "#ff8f78",
            "#9555ff",
            "#84bc04",
            "#6c218e",
            "#949cc1",
            "#374475",
            "#d383c2",
            "#088490",
            "#11c385",
            "#9b233d",
            "#1e7b20",
            "#ff1c5d",
            "#0ec61c",
            "#79452b",
            "#cca37e",
            "#3f4c08",
            "#2282f5",
            "#fa41c7",
            "#2b19d9",
            "#f79302",
    };

        /// <summary>
        /// The array is rebuilt from the hex strings each time this property is read.
        /// </summary>
        public Color[] Colors => Color.FromHex(hexColors);

        public string Name => "Cybevel Light";

        public string Description => "";

        public Color GetColor(int index)
        {
            // The index wraps by remainder: with 20 colors, index 23 gives the fourth color (23 %
            // 20 = 3). It expects a non-negative index, since a negative one leaves a negative
            // remainder.
            return Colors[index % Colors.Length];
        }
    }
}
