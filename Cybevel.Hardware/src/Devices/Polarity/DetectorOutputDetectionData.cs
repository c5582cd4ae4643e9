/*
 * Groups the per-output detection results from one detector with that detector's combined results
 * image, as a data contract so all three values are serialized members.
 */
using OpenCvSharp;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cybevel.Hardware.Devices.Polarity
{
    [DataContract]
    internal class DetectorOutputDetectionData
    {
        public DetectorOutputDetectionData(int detector, IReadOnlyList<OutputDetectionData> outputDetectionResults, Mat combinedPolarityResultsImage)
        {
            Detector = detector;
            OutputDetectionResults = outputDetectionResults;
            CombinedPolarityResultsImage= combinedPolarityResultsImage;
        }

        [DataMember]
        public int Detector { get; private set; }

        [DataMember]
        public IReadOnlyList<OutputDetectionData> OutputDetectionResults { get; private set; }

        /// <summary>
        /// The Mat is a data member as it stands, while RDPAnalysisData stores these images as
        /// encoded bytes.
        /// </summary>
        [DataMember]
        public Mat CombinedPolarityResultsImage { get; private set; }
    }
}
