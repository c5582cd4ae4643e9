/*
 * Wraps one detection result and splits its center into a primary and a secondary coordinate, so
 * rows and columns can be handled by the same code in either orientation.
 */
namespace Cybevel.Hardware.Devices.Polarity
{
    internal class OrientationIndependentOutputDetectionData
    {
        public OrientationIndependentOutputDetectionData(OutputDetectionData outputDetectionData, bool isHorizontalOrientation)
        {
            OutputDetectionData = outputDetectionData;

            // In horizontal orientation X is primary; otherwise the two swap. For example, center
            // (12, 40) in vertical orientation gives primary 40 and secondary 12. A null
            // CenterPoint makes Value throw.
            if (isHorizontalOrientation)
            {
                PrimaryCoordinate = outputDetectionData.CenterPoint!.Value.X;
                SecondaryCoordinate = outputDetectionData.CenterPoint!.Value.Y;
            }
            else
            {
                PrimaryCoordinate = outputDetectionData.CenterPoint!.Value.Y;
                SecondaryCoordinate = outputDetectionData.CenterPoint!.Value.X;
            }
        }

        public OutputDetectionData OutputDetectionData { get; private set; }

        public double PrimaryCoordinate { get; private set; }

        public double SecondaryCoordinate { get; private set; }
    }
}
