/*
 * Serializable detection result for one output channel: the channel number with an optional center
 * point and radius.
 */
using OpenCvSharp;
using System.Runtime.Serialization;

namespace Cybevel.Hardware.Devices.Polarity
{
    [DataContract]
    internal class OutputDetectionData
    {
        /// <summary>
        /// Center and radius may be null, but OrientationIndependentOutputDetectionData requires a
        /// center.
        /// </summary>
        public OutputDetectionData(int outputChannel, Point2f? centerPoint, float? radius)
        {
            OutputChannel = outputChannel;
            CenterPoint = centerPoint;
            Radius = radius;
        }

        [DataMember]
        public int OutputChannel { get; private set; }

        [DataMember]
        public Point2f? CenterPoint { get; private set; }

        [DataMember]
        public float? Radius { get; private set; }
    }
}
