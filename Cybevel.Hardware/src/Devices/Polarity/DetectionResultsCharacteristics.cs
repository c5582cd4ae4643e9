/*
 * Immutable summary of detection results laid out in rows. It holds the horizontal extent of the
 * detected spots, their average vertical position, their average radius and spacing, the row
 * count, and the largest number of input locations found in any single row. Every value is set
 * once in the constructor and is read-only afterwards.
 */
namespace Cybevel.Hardware.Devices.Polarity
{
    internal class DetectionResultsCharacteristics
    {
        public DetectionResultsCharacteristics(double minimumXLocation, double maximumXLocation, double averageYLocation, double averageRadius, int numberOfRows, int maximumInputLocationsPerRow, double averageSpacing)
        {
            MinimumXLocation = minimumXLocation;
            MaximumXLocation = maximumXLocation;
            AverageYLocation = averageYLocation;
            AverageRadius = averageRadius;
            NumberOfRows = numberOfRows;
            MaximumInputLocationsPerRow = maximumInputLocationsPerRow;
            AverageSpacing = averageSpacing;
        }

        public double MinimumXLocation { get; private set; }

        public double MaximumXLocation { get; private set; }

        public double AverageYLocation { get; private set; }

        public double AverageRadius { get; private set; }

        public int NumberOfRows { get; private set; }

        public int MaximumInputLocationsPerRow { get; private set; }

        public double AverageSpacing { get; private set; }
    }
}
