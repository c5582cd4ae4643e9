/*
 * Single-detector analysis record that shares the data contract name RDPAnalysisData. Data written
 * from it lacks the per-detector member that RDPAnalysisData checks after deserializing. It holds
 * one flat result list and one encoded image, and ConvertToLatestVersion turns it into the
 * per-detector form.
 */
using OpenCvSharp;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Cybevel.Hardware.Devices.Polarity
{
    [DataContract(Name = "RDPAnalysisData")]
    [KnownType(typeof(OutputDetectionData))]
    [KnownType(typeof(List<int?>))]
    [KnownType(typeof(List<OutputDetectionData>))]
    internal class RDPAnalysisDataV1
    {
        public RDPAnalysisDataV1(IEnumerable<OutputDetectionData> outputDetectionResults, int mappingOffset, EMappingMode mappingMode, EMappingSensitivity mappingSensitivity, IEnumerable<int?> expectedMapping, Mat polarityResultsImage)
        {
            // Results are copied into a list and the image is encoded with ToBytes, so the
            // caller's Mat isn't kept.
            OutputDetectionResults = outputDetectionResults.ToList();
            MappingOffset = mappingOffset;
            MappingMode = mappingMode;
            MappingSensitivity = mappingSensitivity;
            ExpectedMapping = expectedMapping?.ToList();
            PolarityResultsImageData = polarityResultsImage.ToBytes();
        }

        [DataMember]
        public IReadOnlyList<OutputDetectionData> OutputDetectionResults { get; private set; }

        [DataMember]
        public EMappingMode MappingMode { get; private set; }

        [DataMember]
        public EMappingSensitivity MappingSensitivity { get; private set; }

        [DataMember]
        public IReadOnlyList<int?>? ExpectedMapping { get; private set; }

        [DataMember]
        public byte[] PolarityResultsImageData { get; private set; }

        [DataMember]
        public int MappingOffset { get; private set; }

        /// <summary>
        /// Wraps the single result list and the grayscale-decoded image as detector 1, the number
        /// RDPAnalysisData rebuilds for its first entry. The settings and expected mapping pass
        /// through unchanged.
        /// </summary>
        public RDPAnalysisData ConvertToLatestVersion()
        {
            return new RDPAnalysisData(new List<DetectorOutputDetectionData>() { new DetectorOutputDetectionData(1, OutputDetectionResults, Mat.FromImageData(PolarityResultsImageData, ImreadModes.Grayscale)) }, MappingOffset, MappingMode, MappingSensitivity, ExpectedMapping);
        }
    }
}
