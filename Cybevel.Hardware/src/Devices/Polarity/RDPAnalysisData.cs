/*
 * Serializable snapshot of a mapping analysis. It stores the detection results per detector, the
 * mapping mode, sensitivity and offset, the expected mapping, and each detector's combined results
 * image as encoded bytes. It is built from DetectorOutputDetectionData and can rebuild that form,
 * numbering detectors from 1 by list position. The KnownType attributes name the concrete
 * collection types the data contract serializer finds behind the read-only list properties.
 */
using OpenCvSharp;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Cybevel.Hardware.Devices.Polarity
{
    [DataContract]
    [KnownType(typeof(List<int?>))]
    [KnownType(typeof(List<OutputDetectionData>))]
    [KnownType(typeof(List<IReadOnlyList<OutputDetectionData>>))]
    [KnownType(typeof(List<byte[]>))]
    internal class RDPAnalysisData
    {
        public RDPAnalysisData(IReadOnlyList<DetectorOutputDetectionData> outputDetectionResultsByDetector, int mappingOffset, EMappingMode mappingMode, EMappingSensitivity mappingSensitivity, IEnumerable<int?> expectedMapping)
        {
            // Only the result lists are kept, and detector numbers are dropped. Because numbers
            // are rebuilt from position, the input order decides which detector becomes 1, 2 and
            // so on.
            OutputDetectionResultsByDetector = outputDetectionResultsByDetector.Select(detectorOutputDetectionResults => detectorOutputDetectionResults.OutputDetectionResults).ToList();

            MappingOffset = mappingOffset;
            MappingMode = mappingMode;
            MappingSensitivity = mappingSensitivity;
            // A null expected mapping stays null; any other value is copied into a list.
            ExpectedMapping = expectedMapping?.ToList();

            // Each image is encoded with ToBytes so it serializes as a byte array. Both lists are
            // built from the same input, so they line up by index.
            DetectorPolarityResultsImagesData = outputDetectionResultsByDetector.Select(detectorOutputDetectionResults => detectorOutputDetectionResults.CombinedPolarityResultsImage.ToBytes()).ToList();
        }

        [DataMember]
        public IReadOnlyList<IReadOnlyList<OutputDetectionData>> OutputDetectionResultsByDetector { get; private set; }

        [DataMember]
        public EMappingMode MappingMode { get; private set; }

        [DataMember]
        public EMappingSensitivity MappingSensitivity { get; private set; }

        [DataMember]
        public IReadOnlyList<int?>? ExpectedMapping { get; private set; }

        [DataMember]
        public int MappingOffset { get; private set; }

        [DataMember]
        public IReadOnlyList<byte[]> DetectorPolarityResultsImagesData { get; private set; }

        public IReadOnlyList<DetectorOutputDetectionData> GetDetectorOutputDetectionResultsByDetector()
        {
            // Result lists and images are paired by index, so both lists need the same length.
            // Images are decoded as grayscale whatever their channel count was when stored.
            return OutputDetectionResultsByDetector.Select((outputDetectionResults, index) => new DetectorOutputDetectionData(index + 1, outputDetectionResults, Mat.FromImageData(DetectorPolarityResultsImagesData[index], ImreadModes.Grayscale))).ToList();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // RDPAnalysisDataV1 uses the same contract name but lacks this member, so reading its
            // data here leaves the member null. That case is turned into a SerializationException.
            if (OutputDetectionResultsByDetector == null!)
            {
                throw new SerializationException("Deserialization failed. Data is most likely using an older format of the data. Deserialize to the correct version of the RD-P analysis data.");
            }
        }
    }
}
