/*
 * Small value types that describe candidate output-to-input mappings and the settings used to
 * judge them. A mapping is a list of output/input pairs, bundled with match counts, start and end
 * offsets, an input count and a score. A separate context object carries the sensitivity, the
 * mappable input limit, whether every expected fiber was detected, and the expected mapping
 * flattened into a plain int array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cybevel.Hardware.Devices.Polarity
{
    internal readonly struct OutputToInputMapping
    {
        public OutputToInputMapping(int output, int input)
        {
            this.Output = output;
            this.Input = input;
        }

        public int Output { get; }
        public int Input { get; }
    }

    internal readonly struct MappingCharacteristics
    {
        public MappingCharacteristics(IEnumerable<OutputToInputMapping> mapping, int numberOfMatches, int numberOfInputs, int startOffset, int endOffset, double matchScore)
        {
            // The enumerable is materialized into a list, so later changes to the source don't
            // show through here. A null mapping stays null.
            Mapping = mapping != null ? mapping.ToList() : null;
            NumberOfMatches = numberOfMatches;
            NumberOfInputs = numberOfInputs;
            StartOffset = startOffset;
            EndOffset = endOffset;
            MatchScore = matchScore;
        }

        /// <summary>
        /// Buffer overload. Only the first numberOfMappingEntries items are copied into a new
        /// array, so the buffer can be refilled afterwards without changing this mapping.
        /// Array.Copy throws if the count exceeds the buffer length.
        /// </summary>
        public MappingCharacteristics(OutputToInputMapping[] mappingBuffer, int numberOfMappingEntries, int numberOfMatches, int numberOfInputs, int startOffset, int endOffset, double matchScore)
        {
            if (mappingBuffer != null)
            {
                var actualMapping = new OutputToInputMapping[numberOfMappingEntries];
                Array.Copy(mappingBuffer, actualMapping, numberOfMappingEntries);
                Mapping = actualMapping;
            }
            else
            {
                Mapping = null;
            }
            NumberOfMatches = numberOfMatches;
            NumberOfInputs = numberOfInputs;
            StartOffset = startOffset;
            EndOffset = endOffset;
            MatchScore = matchScore;
        }

        public int StartOffset { get; }
        public int EndOffset { get; }
        public int NumberOfInputs { get; }
        public int NumberOfMatches { get; }
        public double MatchScore { get; }
        public IReadOnlyList<OutputToInputMapping> Mapping { get; }
    }

    internal class MappingCharacteristicsContext
    {
        public MappingCharacteristicsContext(EMappingSensitivity mappingSensitivity, int maximumMappableInputCount, bool allExpectedFibersDetected, List<int?> expectedMapping)
        {
            MappingSensitivity = mappingSensitivity;
            MaximumMappableInputCount = maximumMappableInputCount;
            AllExpectedFibersDetected = allExpectedFibersDetected;
            // With a null expected mapping, ExpectedMappingCount stays 0 and ExpectedMappingValues
            // stays null.
            if (expectedMapping != null)
            {
                ExpectedMappingCount = expectedMapping.Count;
                ExpectedMappingValues = new int[ExpectedMappingCount];
                int index = 0;
                foreach (var entry in expectedMapping)
                {
                    // Null entries are stored as 1000000 so the values fit an int array. For
                    // example, [3, null, 1] becomes [3, 1000000, 1].
                    ExpectedMappingValues[index] = entry ?? 1000000;
                    index++;
                }
            }
        }

        public EMappingSensitivity MappingSensitivity { get; }
        public int MaximumMappableInputCount { get; }
        public bool AllExpectedFibersDetected { get; }
        public int ExpectedMappingCount { get; }
        public int[] ExpectedMappingValues { get; }
    }
}
