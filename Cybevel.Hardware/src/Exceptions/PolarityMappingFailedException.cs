/*
 * Exception that keeps a copy of a failed polarity mapping: the detected fiber numbers and a clone
 * of each detector image. The copies are taken at construction, so callers can dispose their own
 * images. The finalizer disposes the clones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;

namespace Cybevel.Hardware.Exceptions
{
    public class PolarityMappingFailedException : Exception
    {
        public PolarityMappingFailedException(IEnumerable<int> detectedFibers, List<Mat> polarityMappingDetectorImages)
        {
            // Null entries stay null in the copied list, but a null list throws from Select.
            PolarityMappingDetectorImages = polarityMappingDetectorImages.Select(image => image?.Clone()).ToList();
            // ToList reads the sequence now, so later changes to a lazy or mutable source do not
            // show up here.
            DetectedFibers = detectedFibers.ToList();
        }

        public PolarityMappingFailedException(string message, IEnumerable<int> detectedFibers, List<Mat> polarityMappingDetectorImages) : base(message)
        {
            PolarityMappingDetectorImages = polarityMappingDetectorImages.Select(image => image?.Clone()).ToList();
            DetectedFibers = detectedFibers.ToList();
        }

        public PolarityMappingFailedException(string message, Exception innerException, IEnumerable<int> detectedFibers, List<Mat> polarityMappingDetectorImages) : base(message, innerException)
        {
            PolarityMappingDetectorImages = polarityMappingDetectorImages.Select(image => image?.Clone()).ToList();
            DetectedFibers = detectedFibers.ToList();
        }

        ~PolarityMappingFailedException()
        {
            foreach (var image in PolarityMappingDetectorImages)
            {
                image?.Dispose();
            }
        }

        public IReadOnlyList<Mat> PolarityMappingDetectorImages { get; private set; }

        public IReadOnlyList<int> DetectedFibers { get; private set; }
    }
}
