/*
 * Holds detection results already split into rows or columns, together with the range of their
 * primary coordinates. It can produce a separate instance for any single row or column.
 */
using System.Linq;

namespace Cybevel.Hardware.Devices.Polarity
{
    internal class ProcessedOutputDetectionData
    {
        public ProcessedOutputDetectionData(OrientationIndependentOutputDetectionData[][] outputDetectionResultsDividedIntoRowsOrColumns, double minimumPrimaryCoordinate, double maximumPrimaryCoordinate, bool isSortedInAscendingOrder)
        {
            OutputDetectionResultsDividedIntoRowsOrColumns = outputDetectionResultsDividedIntoRowsOrColumns;
            // This is the outer array length, and a null array throws here.
            NumberOfRowsOrColumns = outputDetectionResultsDividedIntoRowsOrColumns.Length;
            IsSortedInAscendingOrder = isSortedInAscendingOrder;

            // For descending data the two bounds are swapped, so Minimum and Maximum follow the
            // sort direction rather than numeric order. Passing 10 and 90 with descending order
            // stores Minimum 90 and Maximum 10.
            if (isSortedInAscendingOrder)
            {
                MinimumPrimaryCoordinate = minimumPrimaryCoordinate;
                MaximumPrimaryCoordinate = maximumPrimaryCoordinate;
            }
            else
            {
                MaximumPrimaryCoordinate = minimumPrimaryCoordinate;
                MinimumPrimaryCoordinate = maximumPrimaryCoordinate;
            }
        }

        public OrientationIndependentOutputDetectionData[][] OutputDetectionResultsDividedIntoRowsOrColumns { get; private set; }
        public int NumberOfRowsOrColumns { get; private set; }
        public bool IsSortedInAscendingOrder { get; private set; }
        public double MinimumPrimaryCoordinate { get; private set; }
        public double MaximumPrimaryCoordinate { get; private set; }

        /// <summary>
        /// Builds a one-row instance from the row at index, recomputing the bounds from that row
        /// and keeping the sort flag, so the same swap applies. The inner array is shared rather
        /// than copied. An empty row makes Min throw, and an index out of range also throws.
        /// </summary>
        public ProcessedOutputDetectionData GetIsolatedProcessedOutputDetectionDataForRowOrColumn(int index)
        {
            var rowOrColumnResults = OutputDetectionResultsDividedIntoRowsOrColumns[index];
            return new ProcessedOutputDetectionData(
                new OrientationIndependentOutputDetectionData[][] { rowOrColumnResults },
                rowOrColumnResults.Min(data => data.PrimaryCoordinate),
                rowOrColumnResults.Max(data => data.PrimaryCoordinate),
                IsSortedInAscendingOrder);
        }
    }
}
