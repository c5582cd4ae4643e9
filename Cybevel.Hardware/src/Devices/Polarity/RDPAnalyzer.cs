/*
 * Maps the fiber outputs seen by one or more detectors to numbered inputs, and keeps debug images
 * and analysis data for each cable. ProcessDetectionData is the entry point. It starts saving the
 * analysis data in the background and calls MapOutputs. It then either throws a
 * PolarityMappingFailedException holding cropped images, or returns the mapping while a background
 * task labels and saves the full images. MapOutputs groups each detector's detected outputs into
 * rows or columns through ProcessAndGroupOutputDetectionDataIntoRowsOrColumns, scores many
 * candidate input counts, shifts and inversions in parallel through
 * CalculateMappingCharacteristics, and keeps the best one per group. Input numbering carries over
 * from one group to the next, so groups are mapped strictly in list order.
 */
namespace Cybevel.Hardware.Devices.Polarity
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using OpenCvSharp;
	using Cybevel.Core.Localization;
	using Cybevel.Core.Utility;
	using Cybevel.Hardware.Exceptions;

	class RDPAnalyzer
	{
		/// <summary>
		/// Supplies the current localized catalog for every exception message raised here.
		/// </summary>
		readonly ICatalogProvider catalogProvider;
		/// <summary>
		/// Persists the analysis-data snapshot written by TrySaveAnalysisData.
		/// </summary>
		readonly ISaveService saveService;

		public RDPAnalyzer(ISaveService saveService, ICatalogProvider catalogProvider)
		{
			this.catalogProvider = catalogProvider;
			this.saveService = saveService;
		}

		/// <summary>
		/// Returns one entry per output in the first detector's OutputDetectionResults, in that
		/// list's order, holding the mapped input number or null for an unmapped output. Takes
		/// ownership of every detector's CombinedPolarityResultsImage. On failure the images are
		/// labelled, saved and disposed before the exception is thrown. On success a background
		/// task disposes them later, so the caller must not touch them after this call.
		/// </summary>
		public List<int?> ProcessDetectionData(int numberOfChannels, IReadOnlyList<DetectorOutputDetectionData> outputDetectionResultsByDetector,
			int mappingOffset, EMappingMode mappingMode, EMappingSensitivity mappingSensitivity, List<int?> expectedMapping,
			string rdpName, string rdpSerialNumber, int cable)
		{
			List<int?> mappedInputs = null;
			bool mappingSuccessful = false;
			bool mappingThrewException = false;
			HersheyFonts labelFont = HersheyFonts.HersheySimplex;

			// The analysis data is saved in parallel with the mapping. Both exit paths wait for
			// this task before drawing on or disposing any image, because the saved data is built
			// from the same detector list.
			var saveAnalysisDataTask = Task.Run(
				() => TrySaveAnalysisData(rdpSerialNumber, cable, outputDetectionResultsByDetector, mappingOffset, mappingMode, mappingSensitivity, expectedMapping));

			try
			{
				// Any exception from MapOutputs, including its own PolarityMappingFailedException,
				// is dropped here and replaced by the one built below, which carries cropped
				// images instead of the full ones.
				mappedInputs = MapOutputs(outputDetectionResultsByDetector, mappingOffset, mappingMode, mappingSensitivity, expectedMapping);
				mappingSuccessful = true;
			}
			catch (Exception)
			{
				mappingThrewException = true;
			}

			if (mappingThrewException || mappingSuccessful == false)
			{
				// Ensures the analysis-data save has finished before the detector images are
				// labelled and disposed below.
				saveAnalysisDataTask.Wait();

				List<Mat> modifiedDetectorImages = new List<Mat>();
				foreach (DetectorOutputDetectionData detectorOutputDetectionResults in outputDetectionResultsByDetector)
				{
					Mat thresholdedCombinedPolarityResultsImage = new Mat();
					Mat thresholdedCombinedPolarityResultsImageNonZeroLocations = new Mat();
					// ToZero keeps pixels above 127 and sets the rest to zero, so the bounding
					// rectangle taken next covers only the bright marks in the combined result
					// image.
					Cv2.Threshold(detectorOutputDetectionResults.CombinedPolarityResultsImage, thresholdedCombinedPolarityResultsImage, 127, 255, ThresholdTypes.Tozero);
					Cv2.FindNonZero(thresholdedCombinedPolarityResultsImage, thresholdedCombinedPolarityResultsImageNonZeroLocations);
					Rect roi = Cv2.BoundingRect(thresholdedCombinedPolarityResultsImageNonZeroLocations);

					Mat croppedCombinedPolarityResultsImage;
					// With no pixel above the threshold the rectangle has zero width and height,
					// and the whole image is used uncropped.
					if (roi.Width == 0 && roi.Height == 0)
					{
						croppedCombinedPolarityResultsImage = detectorOutputDetectionResults.CombinedPolarityResultsImage;
					}
					else
					{
						// Grows the rectangle by a 25 pixel margin clamped to the image: X and Y
						// move back by 25 or to 0, then width and height grow by 50 or stop at the
						// far edge. Example: in a 100 pixel wide image, X 10 and width 40 become X
						// 0 and width 90.
						if (roi.X > 25)
						{
							roi.X -= 25;
						}
						else
						{
							roi.X = 0;
						}

						if (roi.Y > 25)
						{
							roi.Y -= 25;
						}
						else
						{
							roi.Y = 0;
						}

						// The far-edge test uses the already moved X, so a rectangle pulled back
						// to 0 can gain more than 25 pixels on its right.
						if ((roi.X + roi.Width + 50) <= detectorOutputDetectionResults.CombinedPolarityResultsImage.Width)
						{
							roi.Width += 50;
						}
						else
						{
							roi.Width = detectorOutputDetectionResults.CombinedPolarityResultsImage.Width - roi.X;
						}

						if ((roi.Y + roi.Height + 50) <= detectorOutputDetectionResults.CombinedPolarityResultsImage.Height)
						{
							roi.Height += 50;
						}
						else
						{
							roi.Height = detectorOutputDetectionResults.CombinedPolarityResultsImage.Height - roi.Y;
						}

						croppedCombinedPolarityResultsImage = detectorOutputDetectionResults.CombinedPolarityResultsImage[roi];
					}

					modifiedDetectorImages.Add(croppedCombinedPolarityResultsImage);
					thresholdedCombinedPolarityResultsImage.Dispose();
					thresholdedCombinedPolarityResultsImageNonZeroLocations.Dispose();
				}

				// Built before the text is drawn on the full images, so the crops given to the
				// exception are taken from unlabelled images.
				PolarityMappingFailedException exceptionToThrow = new PolarityMappingFailedException(
					catalogProvider.CurrentCatalog.GetString("{0} polarity mapping operation failed. Could not map outputs to inputs.", rdpName)
					, GetDetectedFibers(outputDetectionResultsByDetector), modifiedDetectorImages);

				// On exception, every detector image should be updated to reflect what failed and the debug image should be saved.
				foreach (DetectorOutputDetectionData detectorOutputDetectionResults in outputDetectionResultsByDetector)
				{
					// Draws the failure text at (10, 25) with value 255 in the first channel, the
					// same spot the success path uses for the mapping text.
					Cv2.PutText(detectorOutputDetectionResults.CombinedPolarityResultsImage, string.Format("Could not map outputs to inputs."), new OpenCvSharp.Point(10, 25), labelFont, 0.5, new Scalar(255));
					try
					{
						// Each detector has its own file name, so the images from one run do not
						// collide.
						detectorOutputDetectionResults.CombinedPolarityResultsImage.SaveImage(GetSavePath(rdpSerialNumber, cable, detectorOutputDetectionResults.Detector));
					}
					catch (Exception)
					{
						// Ignore it.  If we fail to save the image the user will get an exception saying the mapping failed; don't also complain about being unable to save the debug image.
					}

					// Disposed here because this method owns the detector images once it has been
					// called.
					detectorOutputDetectionResults.CombinedPolarityResultsImage.Dispose();
				}

				// The exception holds its own clones of the crops, so the crops are disposed before
				// it is thrown.
				foreach (Mat detectorImage in modifiedDetectorImages)
				{
					detectorImage.Dispose();
				}

				throw exceptionToThrow;
			}

			// Not awaited: the mapping is returned at once, and labelling and saving finish in the
			// background, with save errors for each image caught inside.
			_ = Task.Run(async () =>
			{
				// Set up the mapping message to add to the debug image.
				string mappingMessage = string.Empty;
				// Builds a comma-separated list in output order with a dash for each unmapped
				// output; for example 3, null and 1 give 3,-,1.
				foreach (int? mappedInput in mappedInputs)
				{
					if (mappedInput.HasValue == false)
					{
						mappingMessage += "-,";
						continue;
					}

					mappingMessage += mappedInput.Value + ",";
				}

				// Drops the trailing comma left by the loop.
				mappingMessage = mappingMessage.Substring(0, mappingMessage.Length - 1);

				// The analysis-data save was handed the same detector list, so it must finish
				// before the images are drawn on and disposed.
				await saveAnalysisDataTask;

				// Add the message and save the debug image.
				foreach (DetectorOutputDetectionData detectorOutputDetectionResults in outputDetectionResultsByDetector)
				{
					Mat debugImage = detectorOutputDetectionResults.CombinedPolarityResultsImage;
					string savePath = GetSavePath(rdpSerialNumber, cable, detectorOutputDetectionResults.Detector);
					try
					{
						Cv2.PutText(debugImage, string.Format("Mapping: {0}", mappingMessage), new OpenCvSharp.Point(10, 25), labelFont, 0.5, new Scalar(255));
						debugImage.SaveImage(savePath);
					}
					catch (Exception)
					{
						// Ignore it.  If we fail to save the image the user has the option of saving the image manually.  Mapping has already succeeded, so no need to prompt the user,
						// we can just fail silently.  We shouldn't throw an exception here because this portion of the code is running asynchronously from the main testing flow and
						// the user would need to cancel a run to clear the exception if it is encountered.
					}
					finally
					{
						// Disposed whether or not labelling and saving worked, which ends this
						// method's ownership of each image.
						debugImage.Dispose();
					}
				}
			});

			return mappedInputs;
		}

		/// <summary>
		/// Returns the same Mat instances held by the detector data, for the exceptions MapOutputs
		/// throws.
		/// </summary>
		List<Mat> GetPolarityMappingDetectorImages(IReadOnlyList<DetectorOutputDetectionData> outputDetectionResultsByDetector)
		{
			return outputDetectionResultsByDetector.Select(detectorOutputDetectionResults =>
			{
				return detectorOutputDetectionResults.CombinedPolarityResultsImage;
			}).ToList();
		}

		/// <summary>
		/// Fills an array sized to the first detector's output list by matching each chosen
		/// candidate's output channels back to positions in that list; outputs no candidate covers
		/// stay null. Detectors, and outside bare-fiber mode each row or column, each consume a run
		/// of input numbers starting where the previous group ended. Throws
		/// PolarityMappingFailedException when outputs are missing, when a group has no usable
		/// candidate, or when too few expected inputs match.
		/// </summary>
		List<int?> MapOutputs(IReadOnlyList<DetectorOutputDetectionData> outputDetectionResultsByDetector, int mappingOffset, EMappingMode mappingMode,
			EMappingSensitivity mappingSensitivity, List<int?> expectedMapping)
		{
			int minimumMappableInputCount = 2;
			int mappableInputCount = minimumMappableInputCount;
			int maximumMappableInputCount;

			// Caps how many inputs one group may span: 2 for duplex, 36 for bare fiber and 18
			// otherwise. Candidate counts run from 2 up to this cap.
			if (mappingMode == EMappingMode.Duplex)
			{
				maximumMappableInputCount = 2;
			}
			else if (mappingSensitivity == EMappingSensitivity.BareFiber)
			{
				maximumMappableInputCount = 36;
			}
			else
			{
				maximumMappableInputCount = 18;
			}

			// A match score of 10000.0 marks a result with no usable candidate and is checked for
			// after each selection.
			MappingCharacteristics bestMappingCharacteristicsForCable = new MappingCharacteristics(null, -1, 0, 0, 0, 10000.0);
			MappingCharacteristics lastGoodMappingCharacteristicsForCable = new MappingCharacteristics(null, -1, 0, 0, 0, 10000.0);
			// Input numbers start at 1 and are moved by mappingOffset, so an offset of 4 makes the
			// first group start at input 5.
			int mappingStartIndex = 1 + mappingOffset;
			int minimumStartOffset = 0;

			int numberOfMatches = 0;
			// Outputs are counted on the first detector only, and every result is written back by
			// position in that detector's list.
			int numberOfExpectedFibers = outputDetectionResultsByDetector.First().OutputDetectionResults.Count;
			List<(int, int, bool)> mappingCandidates = new List<(int, int, bool)>();
			int?[] mappingForOutputs = new int?[numberOfExpectedFibers];
			List<int> detectedFibers = GetDetectedFibers(outputDetectionResultsByDetector).ToList();

			// Without an expected mapping, every output has to be detected unless nothing was detected at all.
			if (expectedMapping == null)
			{
				// Example: with channels 1 to 8 and only 1 to 7 detected this throws. With nothing
				// detected it continues, and the method later returns all nulls.
				if (outputDetectionResultsByDetector.First().OutputDetectionResults.Select(detectionResult => detectionResult.OutputChannel)
					.Any(outputChannel => !detectedFibers.Contains(outputChannel)) && detectedFibers.Count > 0)
				{
					throw new PolarityMappingFailedException(catalogProvider.CurrentCatalog.GetString("Could not map outputs to inputs."),
						detectedFibers, GetPolarityMappingDetectorImages(outputDetectionResultsByDetector));
				}
			}

			bool allExpectedFibersDetected = true;

			if (expectedMapping != null)
			{
				// expectedMapping is indexed by channel minus one, so channels count from 1 and
				// the list must reach the highest channel. Channels with no expected input are
				// ignored.
				allExpectedFibersDetected = outputDetectionResultsByDetector.First().OutputDetectionResults.Select(detectionResult => detectionResult.OutputChannel)
					.All(outputChannel => !expectedMapping[outputChannel - 1].HasValue || detectedFibers.Contains(outputChannel));
			}

			// Carries the sensitivity, cap, detection flag and expected mapping into every
			// candidate evaluation below.
			MappingCharacteristicsContext mappingCharacteristicsContext = new MappingCharacteristicsContext(mappingSensitivity, maximumMappableInputCount, allExpectedFibersDetected, expectedMapping);

			List<ProcessedOutputDetectionData> processedOutputDetectionDataList = outputDetectionResultsByDetector.Select(detectorOutputDetectionResults =>
			{
				return ProcessAndGroupOutputDetectionDataIntoRowsOrColumns(detectorOutputDetectionResults.OutputDetectionResults, mappingMode, mappingSensitivity);
			}).ToList();

			// A null entry means that detector had no detected outputs. When every entry is null,
			// the all-null result is returned without any search.
			if (processedOutputDetectionDataList.All(detectorProcessedOutputDetectionResults => detectorProcessedOutputDetectionResults == null))
			{
				return mappingForOutputs.ToList();
			}

			if (mappingSensitivity == EMappingSensitivity.BareFiber)
			{
				// In bare-fiber mode each detector is fitted in one candidate search that covers
				// all of its rows or columns together.
				using var detectorProcessedOutputDetectionDataEnumerator = processedOutputDetectionDataList.GetEnumerator();
				while (detectorProcessedOutputDetectionDataEnumerator.MoveNext())
				{
					ProcessedOutputDetectionData detectorProcessedOutputDetectionResults = detectorProcessedOutputDetectionDataEnumerator.Current;
					if (detectorProcessedOutputDetectionResults == null)
					{
						continue;
					}

					// When the previous group's best fit left unused trailing inputs, this group
					// may start that many inputs earlier. An EndOffset of 2 gives a minimum start
					// offset of -2.
					minimumStartOffset = lastGoodMappingCharacteristicsForCable.EndOffset > 0 ? -lastGoodMappingCharacteristicsForCable.EndOffset : 0;
					bestMappingCharacteristicsForCable = new MappingCharacteristics(null, 0, -1, 0, 0, 10000.0);

					mappingCandidates.Clear();
					// Candidates are listed by input count from smallest to largest. An inverted
					// variant of each is added only when an expected mapping exists, and no shift
					// is tried in this mode.
					for (mappableInputCount = minimumMappableInputCount; mappableInputCount <= maximumMappableInputCount; mappableInputCount++)
					{
						mappingCandidates.Add((mappableInputCount, 0, false));
						if (expectedMapping != null)
						{
							mappingCandidates.Add((mappableInputCount, 0, true));
						}
					}

					MappingCharacteristics[] mappingCandidateResults = new MappingCharacteristics[mappingCandidates.Count];

					// Each iteration writes only its own slot, so the results keep candidate order
					// regardless of scheduling.
					Parallel.For(0, mappingCandidates.Count, index =>
					{
						var mappingCandidate = mappingCandidates[index];
						mappingCandidateResults[index] = CalculateMappingCharacteristics(
							detectorProcessedOutputDetectionResults, mappingCandidate.Item1, mappingStartIndex, minimumStartOffset, expectedMapping, mappingCandidate.Item2, mappingCandidate.Item3,
							mappingCharacteristicsContext);
					});

					foreach (MappingCharacteristics candidateMappingCharacteristics in mappingCandidateResults)
					{
						// The lowest score wins, and a later candidate must beat it by more than
						// 0.01, so near ties go to the earlier, smaller input count.
						if (candidateMappingCharacteristics.MatchScore < bestMappingCharacteristicsForCable.MatchScore - 0.01)
						{
							bestMappingCharacteristicsForCable = candidateMappingCharacteristics;
						}
					}

					// Still at the placeholder score means every candidate was rejected.
					if (bestMappingCharacteristicsForCable.MatchScore == 10000.0)
					{
						throw new PolarityMappingFailedException(catalogProvider.CurrentCatalog.GetString("Could not map outputs to inputs."),
							detectedFibers, GetPolarityMappingDetectorImages(outputDetectionResultsByDetector));
					}

					lastGoodMappingCharacteristicsForCable = bestMappingCharacteristicsForCable;
					foreach (OutputToInputMapping outputToInputMapping in bestMappingCharacteristicsForCable.Mapping)
					{
						// Writes each output's chosen input at that output's position in the first
						// detector's list.
						mappingForOutputs[GetOutputMappingIndex(outputDetectionResultsByDetector.First().OutputDetectionResults, outputToInputMapping)] = outputToInputMapping.Input;
					}

					numberOfMatches += bestMappingCharacteristicsForCable.NumberOfMatches;
					lastGoodMappingCharacteristicsForCable = bestMappingCharacteristicsForCable;
					// The next group starts after this group's inputs, and a negative start offset
					// moves it back by the overlap. Example: start index 1, 12 inputs and start
					// offset -2 give a next start index of 11.
					mappingStartIndex += bestMappingCharacteristicsForCable.NumberOfInputs;
					if (bestMappingCharacteristicsForCable.StartOffset < 0)
					{
						mappingStartIndex += bestMappingCharacteristicsForCable.StartOffset;
					}
				}
			}
			else
			{
				// Outside bare-fiber mode, every row or column of each detector gets its own
				// candidate search, in order.
				foreach (ProcessedOutputDetectionData detectorProcessedOutputDetectionResults in processedOutputDetectionDataList)
				{
					if (detectorProcessedOutputDetectionResults == null)
					{
						continue;
					}

					for (int rowOrColumn = 0; rowOrColumn < detectorProcessedOutputDetectionResults.OutputDetectionResultsDividedIntoRowsOrColumns.Length; rowOrColumn++)
					{
						minimumStartOffset = lastGoodMappingCharacteristicsForCable.EndOffset > 0 ? -lastGoodMappingCharacteristicsForCable.EndOffset : 0;
						bestMappingCharacteristicsForCable = new MappingCharacteristics(null, 0, -1, 0, 0, 10000.0);
						ProcessedOutputDetectionData isolatedRowOrColumnOutputDetectionData =
							detectorProcessedOutputDetectionResults.GetIsolatedProcessedOutputDetectionDataForRowOrColumn(rowOrColumn);

						mappingCandidates.Clear();
						for (mappableInputCount = minimumMappableInputCount; mappableInputCount <= maximumMappableInputCount; mappableInputCount++)
						{
							// Without an expected mapping every mappableInputCount is tested as is.  With one, every shift across the
							// rows/columns is tested as well, both with and without inverting each row/column.
							if (expectedMapping == null)
							{
								mappingCandidates.Add((mappableInputCount, 0, false));
							}
							else
							{
								// Shifts run from -(N-1) to N-1 for N rows or columns, each with
								// and without inversion. With 3 rows and a cap of 18, that is 5
								// shifts, 10 candidates per count and 170 candidates in all.
								for (int mappingShift = -(detectorProcessedOutputDetectionResults.NumberOfRowsOrColumns - 1);
									mappingShift < detectorProcessedOutputDetectionResults.NumberOfRowsOrColumns; mappingShift++)
								{
									mappingCandidates.Add((mappableInputCount, mappingShift, false));
									mappingCandidates.Add((mappableInputCount, mappingShift, true));
								}
							}
						}

						MappingCharacteristics[] mappingCandidateResults = new MappingCharacteristics[mappingCandidates.Count];
						Parallel.For(0, mappingCandidates.Count, index =>
						{
							var mappingCandidate = mappingCandidates[index];
							mappingCandidateResults[index] = CalculateMappingCharacteristics(isolatedRowOrColumnOutputDetectionData, mappingCandidate.Item1, mappingStartIndex,
								minimumStartOffset, expectedMapping, mappingCandidate.Item2, mappingCandidate.Item3, mappingCharacteristicsContext);
						});

						// Here we find what row/column mapping worked best.
						// If no mapping file, just find the highest matching result.
						if (expectedMapping == null)
						{
							foreach (MappingCharacteristics candidateMappingCharacteristics in mappingCandidateResults)
							{
								// Without an expected mapping, every accepted candidate reports 0
								// matches, so in practice the first score lower by more than 0.01
								// wins.
								if (candidateMappingCharacteristics.NumberOfMatches > bestMappingCharacteristicsForCable.NumberOfMatches
									|| (candidateMappingCharacteristics.NumberOfMatches == bestMappingCharacteristicsForCable.NumberOfMatches
									&& candidateMappingCharacteristics.MatchScore < bestMappingCharacteristicsForCable.MatchScore - 0.01))
								{
									bestMappingCharacteristicsForCable = candidateMappingCharacteristics;
								}
							}
						}
						else
						{
							foreach (MappingCharacteristics candidateMappingCharacteristics in mappingCandidateResults)
							{
								// More matches always win. A tie on matches with a better score is
								// blocked when the current best's input count divides the expected
								// mapping length and the candidate's does not. Example: with 12
								// entries, a best of 6 inputs is not replaced by 5 inputs at a
								// lower score.
								if (candidateMappingCharacteristics.NumberOfMatches > bestMappingCharacteristicsForCable.NumberOfMatches
									|| (candidateMappingCharacteristics.NumberOfMatches == bestMappingCharacteristicsForCable.NumberOfMatches
									&& candidateMappingCharacteristics.MatchScore < bestMappingCharacteristicsForCable.MatchScore - 0.01
									&& (expectedMapping.Count % bestMappingCharacteristicsForCable.NumberOfInputs != 0 || expectedMapping.Count % candidateMappingCharacteristics.NumberOfInputs == 0)))
								{
									bestMappingCharacteristicsForCable = candidateMappingCharacteristics;
								}
							}
						}

						if (bestMappingCharacteristicsForCable.MatchScore == 10000.0)
						{
							throw new PolarityMappingFailedException(catalogProvider.CurrentCatalog.GetString("Could not map outputs to inputs."),
								detectedFibers, GetPolarityMappingDetectorImages(outputDetectionResultsByDetector));
						}

						// Writes back by position in the first detector's list, exactly as in the
						// bare-fiber path.
						foreach (OutputToInputMapping outputToInputMapping in bestMappingCharacteristicsForCable.Mapping)
						{
							mappingForOutputs[GetOutputMappingIndex(outputDetectionResultsByDetector.First().OutputDetectionResults, outputToInputMapping)] = outputToInputMapping.Input;
						}

						numberOfMatches += bestMappingCharacteristicsForCable.NumberOfMatches;
						lastGoodMappingCharacteristicsForCable = bestMappingCharacteristicsForCable;
						// Advanced the same way as in the bare-fiber path, so the next row or
						// column continues the input numbering.
						mappingStartIndex += bestMappingCharacteristicsForCable.NumberOfInputs;
						if (bestMappingCharacteristicsForCable.StartOffset < 0)
						{
							mappingStartIndex += bestMappingCharacteristicsForCable.StartOffset;
						}
					}
				}
			}

			// When some expected fibers were not detected, at least half of the expected outputs must still match.
			if (!allExpectedFibersDetected && numberOfMatches < ((outputDetectionResultsByDetector.First().OutputDetectionResults.Count(detectionResult => expectedMapping[detectionResult.OutputChannel - 1].HasValue) - 1) / 2 + 1))
			{
				throw new PolarityMappingFailedException(catalogProvider.CurrentCatalog.GetString("Could not map outputs to inputs."),
					detectedFibers, GetPolarityMappingDetectorImages(outputDetectionResultsByDetector));
			}

			return mappingForOutputs.ToList();
		}

		/// <summary>
		/// Returns null when no output has a center point. Otherwise it counts Y bands and X bands
		/// to decide whether outputs lie in rows or in columns, splits them into groups in that
		/// order, and returns the groups with the overall primary-coordinate range and sort
		/// direction used for the spacing fit.
		/// </summary>
		ProcessedOutputDetectionData ProcessAndGroupOutputDetectionDataIntoRowsOrColumns(IReadOnlyList<OutputDetectionData> outputDetectionResults, EMappingMode mappingMode,
			EMappingSensitivity mappingSensitivity)
		{
			// Ascending order starts true only in MPO mode, and is forced true below when the
			// columns orientation is chosen.
			bool sortedAscendingOrder = mappingMode == EMappingMode.MPO;
			// Found rows and columns contain at least 1, no matter what.
			int foundRows = 1;
			int foundColumns = 1;
			// Coordinates closer than this count as the same row or column: 35 for bare fiber or
			// duplex, 10 otherwise.
			int rowOrColumnThreshold = mappingSensitivity == EMappingSensitivity.BareFiber || mappingMode == EMappingMode.Duplex ? 35 : 10;

			// Detected outputs, to be sorted along the primary axis.
			List<OutputDetectionData> validOutputDetectionResults = outputDetectionResults.Where(detectionResult => detectionResult.CenterPoint.HasValue).ToList();
			// Detected outputs, to be sorted along the secondary axis.
			List<OutputDetectionData> validOutputDetectionResultsSortedSecondaryAxis = outputDetectionResults.Where(detectionResult => detectionResult.CenterPoint.HasValue).ToList();

			// If there are no detected outputs (for detection failures or user error), just don't attempt to map those outputs and move on.
			if (validOutputDetectionResults.Any() == false)
			{
				return null;
			}

			// Sort the detection results by primary coordinates, then lock stepped along the secondary coordinates
			validOutputDetectionResults.Sort((output1DetectionData, output2DetectionData) =>
			{
				// Outputs more than the threshold apart in X are ordered by X, descending unless
				// the mode is MPO with bare fiber. Closer ones are ordered by Y ascending.
				if (Math.Abs(output1DetectionData.CenterPoint.Value.X - output2DetectionData.CenterPoint.Value.X) > rowOrColumnThreshold)
				{
					if (sortedAscendingOrder && mappingSensitivity == EMappingSensitivity.BareFiber)
					{
						return output1DetectionData.CenterPoint.Value.X.CompareTo(output2DetectionData.CenterPoint.Value.X);
					}
					else
					{
						return output2DetectionData.CenterPoint.Value.X.CompareTo(output1DetectionData.CenterPoint.Value.X);
					}
				}

				return output1DetectionData.CenterPoint.Value.Y.CompareTo(output2DetectionData.CenterPoint.Value.Y);
			});

			validOutputDetectionResultsSortedSecondaryAxis.Sort((output1DetectionData, output2DetectionData) =>
			{
				// The second copy is ordered by Y bands first, and by X within a band, ascending
				// only in MPO mode.
				if (Math.Abs(output1DetectionData.CenterPoint.Value.Y - output2DetectionData.CenterPoint.Value.Y) > rowOrColumnThreshold)
				{
					return output1DetectionData.CenterPoint.Value.Y.CompareTo(output2DetectionData.CenterPoint.Value.Y);
				}

				if (sortedAscendingOrder)
				{
					return output1DetectionData.CenterPoint.Value.X.CompareTo(output2DetectionData.CenterPoint.Value.X);
				}

				return output2DetectionData.CenterPoint.Value.X.CompareTo(output1DetectionData.CenterPoint.Value.X);
			});

			// Now we use those coordinates to count the rows and columns.
			double lastChosenOutputCenterXCoordinate = validOutputDetectionResults.First().CenterPoint.Value.X;
			double lastChosenOutputCenterYCoordinate = validOutputDetectionResultsSortedSecondaryAxis.First().CenterPoint.Value.Y;

			foreach (OutputDetectionData outputDetectionData in validOutputDetectionResultsSortedSecondaryAxis)
			{
				// A new row is counted each time Y moves beyond the threshold from the Y that
				// opened the current row. With threshold 10, Y values 0, 4, 9, 30 and 33 give 2
				// rows.
				if (Math.Abs(outputDetectionData.CenterPoint.Value.Y - lastChosenOutputCenterYCoordinate) > rowOrColumnThreshold)
				{
					lastChosenOutputCenterYCoordinate = outputDetectionData.CenterPoint.Value.Y;
					foundRows++;
				}
			}

			foreach (OutputDetectionData outputDetectionData in validOutputDetectionResults)
			{
				// Columns are counted the same way along the X-sorted list, starting from its
				// first X.
				if (Math.Abs(outputDetectionData.CenterPoint.Value.X - lastChosenOutputCenterXCoordinate) > rowOrColumnThreshold)
				{
					lastChosenOutputCenterXCoordinate = outputDetectionData.CenterPoint.Value.X;
					foundColumns++;
				}
			}

			// If row and column is equal, just choose the orientation that was sorted along the secondary axis.  This is a default in case neither is definitively determined
			// to be the winner.
			List<OrientationIndependentOutputDetectionData> orientationIndependentOutputDetectionData;
			// A single output gives one row and one column, so it also takes this branch.
			if (foundRows <= foundColumns)
			{
				orientationIndependentOutputDetectionData = validOutputDetectionResultsSortedSecondaryAxis.Select(outputDetectionData =>
					new OrientationIndependentOutputDetectionData(outputDetectionData, isHorizontalOrientation: true)).ToList();
			}
			else
			{
				orientationIndependentOutputDetectionData = validOutputDetectionResults.Select(outputDetectionData =>
					new OrientationIndependentOutputDetectionData(outputDetectionData, isHorizontalOrientation: false)).ToList();
				sortedAscendingOrder = true;
			}

			// Now that we have the orientation, we can organize the rows and columns using primary and secondary coordinates
			List<List<OrientationIndependentOutputDetectionData>> outputDetectionDataRows = new List<List<OrientationIndependentOutputDetectionData>>();
			List<OrientationIndependentOutputDetectionData> currentRow = new List<OrientationIndependentOutputDetectionData>();
			// Each group is split by comparing against the secondary coordinate of its first
			// output, not the previous one, so a slow drift within the threshold stays in one
			// group.
			double lastUsedSecondaryCoordinate = orientationIndependentOutputDetectionData.First().SecondaryCoordinate;
			// The range is taken across all of the detector's outputs, not per group.
			double minimumPrimaryCoordinate = orientationIndependentOutputDetectionData.Min(outputDetectionData => outputDetectionData.PrimaryCoordinate);
			double maximumPrimaryCoordinate = orientationIndependentOutputDetectionData.Max(outputDetectionData => outputDetectionData.PrimaryCoordinate);

			foreach (OrientationIndependentOutputDetectionData outputDetectionData in orientationIndependentOutputDetectionData)
			{
				if (Math.Abs(outputDetectionData.SecondaryCoordinate - lastUsedSecondaryCoordinate) > rowOrColumnThreshold)
				{
					lastUsedSecondaryCoordinate = outputDetectionData.SecondaryCoordinate;
					outputDetectionDataRows.Add(currentRow);
					currentRow = new List<OrientationIndependentOutputDetectionData>() { outputDetectionData };
					continue;
				}

				currentRow.Add(outputDetectionData);
			}

			// Adds the last open group, which the loop never closes itself.
			if (currentRow.Any())
			{
				outputDetectionDataRows.Add(currentRow);
			}

			return new ProcessedOutputDetectionData(outputDetectionDataRows.Select(row => row.ToArray()).ToArray(), minimumPrimaryCoordinate, maximumPrimaryCoordinate, sortedAscendingOrder);
		}

		/// <summary>
		/// Fits evenly spaced inputs to the given rows or columns and scores each trial by the
		/// summed distance of the outputs from their assigned input positions. Returns the best
		/// accepted trial. If no trial is accepted and all expected fibers were detected, it
		/// returns the unshifted control trial; otherwise it returns the placeholder with score
		/// 10000.
		/// </summary>
		MappingCharacteristics CalculateMappingCharacteristics(ProcessedOutputDetectionData processedOutputDetectionData, int mappableInputCount, int mappingStartIndex,
			int minimumStartOffset, List<int?> expectedMapping, int mappingShift, bool applyRowOrColumnInversion, MappingCharacteristicsContext mappingCharacteristicsContext)
		{
			MappingCharacteristics bestMappingCharacteristics = new MappingCharacteristics(null, -1, 0, 0, 0, 10000.0);
			MappingCharacteristics controlMappingCharacteristics = new MappingCharacteristics(null, -1, 0, 0, 0, 10000.0);

			EMappingSensitivity mappingSensitivity = mappingCharacteristicsContext.MappingSensitivity;
			int maximumMappableInputCount = mappingCharacteristicsContext.MaximumMappableInputCount;
			bool allExpectedFibersDetected = mappingCharacteristicsContext.AllExpectedFibersDetected;
			int expectedMappingCount = mappingCharacteristicsContext.ExpectedMappingCount;

			int[] mappingToUse = null;
			double testStartCoordinate;
			double testSpacingAjustment;
			double rowOrColumnTestCoordinate;
			int rowOrColumnTestStartInput;
			double currentRowOrColumnMatchScore;
			int currentRowOrColumnNumberOfMatches;
			bool passBasedOffAllExpectedFibersDetectedIgnoringMatchingInputs;
			int[] possibleMapping = null;
			int possibleMappingIndex;
			int numberOfExpectedOutputs = 0;
			double lastOutputPrimaryCoordinate;
			bool mapped;
			double measurementDeviation;
			int numberOfInputsPerRowOrColumn;

			int numberOfDetectedOutputs = 0;
			// First pass: count the detected outputs to size the buffer, and count those with an
			// expected input, which sets the acceptance threshold below.
			for (int rowOrColumn = 0; rowOrColumn < processedOutputDetectionData.NumberOfRowsOrColumns; rowOrColumn++)
			{
				OrientationIndependentOutputDetectionData[] orientationIndependentOutputDetectionDataRow = processedOutputDetectionData.OutputDetectionResultsDividedIntoRowsOrColumns[rowOrColumn];
				numberOfDetectedOutputs += orientationIndependentOutputDetectionDataRow.Length;
				foreach (OrientationIndependentOutputDetectionData orientationIndependentOutputDetectionData in orientationIndependentOutputDetectionDataRow)
				{
					if (expectedMapping != null)
					{
						if (expectedMapping[orientationIndependentOutputDetectionData.OutputDetectionData.OutputChannel - 1].HasValue)
						{
							numberOfExpectedOutputs++;
						}
					}
				}
			}

			OutputToInputMapping[] mappingBuffer = new OutputToInputMapping[numberOfDetectedOutputs];

			if (expectedMapping != null)
			{
				mappingToUse = mappingCharacteristicsContext.ExpectedMappingValues;
				possibleMapping = new int[expectedMappingCount];
			}

			int startMappingOffsetIterations;
			int endMappingOffsetIterations;
			if (mappingSensitivity == EMappingSensitivity.BareFiber)
			{
				startMappingOffsetIterations = 0;
				endMappingOffsetIterations = 0;
			}
			else
			{
				// Outside bare fiber, the fitted span's start and end are each moved by -8, -4, 0,
				// 4 or 8, giving 25 spacing trials. Bare fiber tries only the measured span.
				startMappingOffsetIterations = -8;
				endMappingOffsetIterations = 8;
			}

			for (int startMappingOffset = startMappingOffsetIterations; startMappingOffset <= endMappingOffsetIterations; startMappingOffset += 4)
			{
				for (int endMappingOffset = startMappingOffsetIterations; endMappingOffset <= endMappingOffsetIterations; endMappingOffset += 4)
				{
					testStartCoordinate = processedOutputDetectionData.MinimumPrimaryCoordinate + startMappingOffset;
					// Example: a span from 100 to 300 with 5 inputs gives a spacing of 50, so
					// inputs are expected at 100, 150, 200, 250 and 300.
					testSpacingAjustment = (processedOutputDetectionData.MaximumPrimaryCoordinate + endMappingOffset - testStartCoordinate) / (mappableInputCount - 1);
					testSpacingAjustment = EnsureMinimumTestSpacing(testSpacingAjustment, processedOutputDetectionData.IsSortedInAscendingOrder);

					// Without an expected mapping, both offset loops run a single zero trial. With
					// one, a non-negative start offset plus the end offset add at most the cap
					// minus the candidate count.
					int startingControlMappingStartOffset = expectedMapping != null ? maximumMappableInputCount - mappableInputCount : 0;
					for (int testStartOffset = minimumStartOffset; testStartOffset <= startingControlMappingStartOffset; testStartOffset++)
					{
						int endingControlMappingStartOffset = expectedMapping != null ? maximumMappableInputCount - mappableInputCount - testStartOffset : 0;
						for (int testEndOffset = 0; testEndOffset <= endingControlMappingStartOffset; testEndOffset++)
						{
							numberOfDetectedOutputs = 0;
							passBasedOffAllExpectedFibersDetectedIgnoringMatchingInputs = true;
							currentRowOrColumnMatchScore = 0;
							rowOrColumnTestStartInput = mappingStartIndex + testStartOffset;
							currentRowOrColumnNumberOfMatches = 0;
							// Inputs spanned per row or column are the candidate count plus the
							// end offset, plus the start offset only when it is not negative.
							// Count 10, start 2 and end 1 give 13.
							numberOfInputsPerRowOrColumn = mappableInputCount + testEndOffset;
							if (testStartOffset >= 0)
							{
								numberOfInputsPerRowOrColumn += testStartOffset;
							}
							mapped = false;

							if (expectedMapping != null)
							{
								// Each shift step moves every expected input by one full row or
								// column of inputs. With 12 inputs per row, a shift of -1
								// subtracts 12.
								int mappingShiftOffset = numberOfInputsPerRowOrColumn * mappingShift;
								for (int i = 0; i < expectedMappingCount; i++)
								{
									possibleMapping[i] = mappingToUse[i] + mappingShiftOffset;
								}

								if (applyRowOrColumnInversion)
								{
									int start = 0;
									while (start < expectedMappingCount)
									{
										// Reverses each block of that many entries, the last block
										// possibly shorter. With 12 entries and 5 per row,
										// positions 0-4, 5-9 and 10-11 are reversed.
										Array.Reverse(possibleMapping, start, start + numberOfInputsPerRowOrColumn <= expectedMappingCount ? numberOfInputsPerRowOrColumn : expectedMappingCount - start);
										start += numberOfInputsPerRowOrColumn;
									}
								}
							}

							foreach (OrientationIndependentOutputDetectionData[] orientationIndependentOutputDetectionDataRow in processedOutputDetectionData.OutputDetectionResultsDividedIntoRowsOrColumns)
							{
								// The last output's coordinate bounds the walk: passing it by one
								// spacing rejects the whole trial.
								lastOutputPrimaryCoordinate = orientationIndependentOutputDetectionDataRow[orientationIndependentOutputDetectionDataRow.Length - 1].PrimaryCoordinate;

								rowOrColumnTestCoordinate = testStartCoordinate;
								possibleMappingIndex = rowOrColumnTestStartInput;
								// -1 marks the row's first output, which keeps the start input
								// instead of advancing.
								double previousPrimaryCoordinate = -1;
								foreach (OrientationIndependentOutputDetectionData orientationIndependentOutputDetectionData in orientationIndependentOutputDetectionDataRow)
								{
									// An output within 2.5 of the previous one shares its input,
									// and only its deviation is recomputed.
									if (Math.Abs(orientationIndependentOutputDetectionData.PrimaryCoordinate - previousPrimaryCoordinate) >= 2.5)
									{
										if (previousPrimaryCoordinate != -1)
										{
											// Move on to the next input.
											possibleMappingIndex++;
											rowOrColumnTestCoordinate += testSpacingAjustment;
										}

										// A close output that hits the expected input is a direct match.
										measurementDeviation = Math.Abs(orientationIndependentOutputDetectionData.PrimaryCoordinate - rowOrColumnTestCoordinate);
										// With spacing 50, a deviation up to 37.5 counts as a
										// direct hit, while the general search below only settles
										// within 25.
										bool directHit = measurementDeviation <= Math.Abs(testSpacingAjustment) * 0.75 && possibleMapping != null
											&& possibleMappingIndex == possibleMapping[orientationIndependentOutputDetectionData.OutputDetectionData.OutputChannel - 1];

										// The search keeps advancing inputs until the output lies
										// within half a spacing or reaches its expected input
										// within three quarters. Overrunning the row's last output
										// by a spacing instead rejects the trial with score 10000
										// and -1 matches.
										if (!directHit)
										{
											// Shift to the next input as long as the current one does not line up with the output.
											while (measurementDeviation > Math.Abs(testSpacingAjustment) / 2)
											{
												possibleMappingIndex++;
												rowOrColumnTestCoordinate += testSpacingAjustment;

												if (processedOutputDetectionData.IsSortedInAscendingOrder && rowOrColumnTestCoordinate > lastOutputPrimaryCoordinate + testSpacingAjustment)
												{
													possibleMappingIndex = -1;
													currentRowOrColumnMatchScore = 10000;
													currentRowOrColumnNumberOfMatches = -1;
													passBasedOffAllExpectedFibersDetectedIgnoringMatchingInputs = false;
													break;
												}

												if (!processedOutputDetectionData.IsSortedInAscendingOrder && rowOrColumnTestCoordinate < lastOutputPrimaryCoordinate + testSpacingAjustment)
												{
													possibleMappingIndex = -1;
													currentRowOrColumnMatchScore = 10000;
													currentRowOrColumnNumberOfMatches = -1;
													passBasedOffAllExpectedFibersDetectedIgnoringMatchingInputs = false;
													break;
												}

												// Stop as soon as the output hits the expected input.
												measurementDeviation = Math.Abs(orientationIndependentOutputDetectionData.PrimaryCoordinate - rowOrColumnTestCoordinate);
												if (measurementDeviation <= Math.Abs(testSpacingAjustment) * 0.75 && possibleMapping != null && possibleMappingIndex == possibleMapping[orientationIndependentOutputDetectionData.OutputDetectionData.OutputChannel - 1])
												{
													break;
												}
											}
										}

										// If the output is off centre and the next input is the expected one, use the next input.
										if (measurementDeviation > Math.Abs(testSpacingAjustment / 4) && possibleMapping != null && possibleMappingIndex + 1 == possibleMapping[orientationIndependentOutputDetectionData.OutputDetectionData.OutputChannel - 1])
										{
											// The nudge applies only beyond a quarter spacing, for
											// example beyond 12.5 when the spacing is 50.
											possibleMappingIndex++;
											rowOrColumnTestCoordinate += testSpacingAjustment;
											measurementDeviation = Math.Abs(orientationIndependentOutputDetectionData.PrimaryCoordinate - rowOrColumnTestCoordinate);
										}

										previousPrimaryCoordinate = orientationIndependentOutputDetectionData.PrimaryCoordinate;
									}
									else
									{
										measurementDeviation = Math.Abs(orientationIndependentOutputDetectionData.PrimaryCoordinate - rowOrColumnTestCoordinate);
									}

									// Matches are counted only with an expected mapping; without
									// one, every trial reports 0 matches.
									if (possibleMapping != null && possibleMappingIndex == possibleMapping[orientationIndependentOutputDetectionData.OutputDetectionData.OutputChannel - 1])
									{
										currentRowOrColumnNumberOfMatches++;
									}

									// A rejected trial stops adding scores and mappings at once.
									if (currentRowOrColumnMatchScore == 10000)
									{
										break;
									}

									currentRowOrColumnMatchScore += measurementDeviation;
									// numberOfDetectedOutputs is reused here as the fill count of
									// mappingBuffer for this trial.
									mappingBuffer[numberOfDetectedOutputs++] = new OutputToInputMapping(orientationIndependentOutputDetectionData.OutputDetectionData.OutputChannel, possibleMappingIndex);
									// A trial counts as mapped only if some output lands on its
									// row's first input; otherwise it is rejected below.
									if (possibleMappingIndex == rowOrColumnTestStartInput)
									{
										mapped = true;
									}
								}

								if (currentRowOrColumnMatchScore == 10000)
								{
									break;
								}

								// The next row or column starts one full block of inputs later.
								rowOrColumnTestStartInput += numberOfInputsPerRowOrColumn;
							}

							// Even input counts get 5 off their score, so with equal matches they
							// beat odd counts unless those fit more than 5 better.
							if ((numberOfInputsPerRowOrColumn % 2 == 0) && currentRowOrColumnMatchScore != 10000)
							{
								currentRowOrColumnMatchScore -= 5;
							}

							// The control trial uses zero offsets everywhere, and is recorded
							// before the mapped check, so that check does not reject it.
							if (testStartOffset == 0 && testEndOffset == 0 && startMappingOffset == 0 && endMappingOffset == 0)
							{
								controlMappingCharacteristics = new MappingCharacteristics(passBasedOffAllExpectedFibersDetectedIgnoringMatchingInputs ? mappingBuffer : null,
									numberOfDetectedOutputs, currentRowOrColumnNumberOfMatches, numberOfInputsPerRowOrColumn, 0, 0, currentRowOrColumnMatchScore);
							}

							if (mapped == false)
							{
								currentRowOrColumnMatchScore = 10000;
								currentRowOrColumnNumberOfMatches = -1;
								passBasedOffAllExpectedFibersDetectedIgnoringMatchingInputs = false;
							}

							// With an expected mapping, a trial needs at least 2 matches and at
							// least half of the expected outputs rounded up, for example 4 of 7.
							if (expectedMapping == null ||
								(currentRowOrColumnNumberOfMatches > 1 && currentRowOrColumnNumberOfMatches >= (numberOfExpectedOutputs - 1) / 2 + 1))
							{
								// More matches win. Equal matches take a lower score or, with an
								// expected mapping, a score within 0.01 when the trial's input
								// count divides the expected mapping length and the best one's
								// does not.
								if (currentRowOrColumnNumberOfMatches > bestMappingCharacteristics.NumberOfMatches
									|| (currentRowOrColumnNumberOfMatches == bestMappingCharacteristics.NumberOfMatches
									&& currentRowOrColumnMatchScore < bestMappingCharacteristics.MatchScore)
									|| (expectedMapping != null && currentRowOrColumnNumberOfMatches == bestMappingCharacteristics.NumberOfMatches
									&& currentRowOrColumnMatchScore <= bestMappingCharacteristics.MatchScore + 0.01
									&& expectedMappingCount % numberOfInputsPerRowOrColumn == 0 && expectedMappingCount % bestMappingCharacteristics.NumberOfInputs != 0))
								{
									bestMappingCharacteristics = new MappingCharacteristics(passBasedOffAllExpectedFibersDetectedIgnoringMatchingInputs ? mappingBuffer : null,
										numberOfDetectedOutputs, currentRowOrColumnNumberOfMatches, numberOfInputsPerRowOrColumn, testStartOffset, testEndOffset, currentRowOrColumnMatchScore);
								}
							}
						}
					}
				}
			}

			// Fall back to the unshifted result when nothing better was found and all expected fibers were detected.
			if (bestMappingCharacteristics.Mapping == null && allExpectedFibersDetected)
			{
				bestMappingCharacteristics = controlMappingCharacteristics;
			}

			return bestMappingCharacteristics;
		}

		/// <summary>
		/// Keeps the step at least 5 in the sort direction. Ascending values below 5 become 5. For
		/// descending order, any value above -5, positive ones included, becomes -5.
		/// </summary>
		double EnsureMinimumTestSpacing(double testSpacing, bool sortedAscendingOrder)
		{
			if (sortedAscendingOrder)
			{
				if (testSpacing < 5)
				{
					return 5;
				}
			}
			else
			{
				if (testSpacing > -5)
				{
					return -5;
				}
			}

			return testSpacing;
		}

		void TrySaveAnalysisData(string rdpSerialNumber, int cable, IReadOnlyList<DetectorOutputDetectionData> outputDetectionResultsByDetector,
			int offset, EMappingMode mappingMode, EMappingSensitivity mappingSensitivity, IEnumerable<int?> expectedMapping)
		{
			// The file is named by serial number and cable in the system temp folder. Failures
			// while building or saving the data are ignored.
			string savePath = Path.Combine(Path.GetTempPath(), string.Format("{0}-AnalysisData-{1}", rdpSerialNumber, cable));
			try
			{
				var data = new RDPAnalysisData(outputDetectionResultsByDetector, offset, mappingMode, mappingSensitivity, expectedMapping);
				saveService.Save(data, savePath);
			}
			catch (Exception)
			{
			}
		}

		IEnumerable<int> GetDetectedFibers(IReadOnlyList<DetectorOutputDetectionData> outputDetectionResultsByDetector)
		{
			// Deferred query: the channels that have a center point in any detector, each listed
			// once, re-evaluated every time it is enumerated.
			return outputDetectionResultsByDetector.SelectMany(detectorOutputDetectionData =>
			{
				return detectorOutputDetectionData.OutputDetectionResults;
			}).Where(outputDetectionData =>
			{
				return outputDetectionData.CenterPoint.HasValue;
			}).Select(detectionResult => detectionResult.OutputChannel).Distinct();
		}

		string GetSavePath(string rdpSerialNumber, int cable, int detector)
		{
			// The same serial number, cable and detector always give the same file name in the
			// temp folder.
			return Path.Combine(Path.GetTempPath(),
				string.Format("{0}-PolarityMapping-Cable {1}-Detector {2}.png", rdpSerialNumber, cable, detector));
		}

		int GetOutputMappingIndex(IReadOnlyList<OutputDetectionData> outputDetectionResults, OutputToInputMapping outputToInputMapping)
		{
			// Finds the position of the mapping's output channel in the given list; MapOutputs
			// always passes the first detector's list.
			return EnumerableFindIndex.FindIndex(outputDetectionResults, outputDetectionResult => outputDetectionResult.OutputChannel == outputToInputMapping.Output);
		}
	}
}
