/*
 * Implements the RD-P polarity-mapping operations over a set of camera detectors and a core object
 * that drives the outputs; the device-information, communication and low-level I/O members of its
 * interfaces throw NotSupportedException. Two mapping styles share one set of flags.
 * MapPolarityAsync runs a whole capture in one call, while the segmented flow is
 * StartMappingPolarityAsync, then CollectOutputMappingDataAsync per channel or per cable and
 * fiber, then ProcessMappingData, and finally EndMappingPolarityAsync. Segmented results are kept
 * in mappingOperationData, indexed by cable, then detector, then fiber, and the cables list maps
 * global 1-based channels onto that layout. Each capture snaps a camera frame, thresholds it and
 * looks for a single light spot inside a fixed window, falling back to a local-variance image when
 * none is found; the per-detector spot data then goes to RDPAnalyzer.ProcessDetectionData, whose
 * list of nullable ints is returned.
 */
using Hardware.Generators.Attributes;
using NGettext;
using OpenCvSharp;
using Cybevel.Core.Localization;
using Cybevel.Core.Utility;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarity
{
    [GenerateSyncMethods]
    internal partial class RDPDelegate : IInternalRDP, RD_P.IRDPPolarityMappingCapabilities
    {
        private readonly List<RDPDetector> detectors; // List for each detector in the RD-P
        private readonly IRDP parentDevice; // RD-P as IRDP for the uninitialized check and device information
        private readonly RD_P.Core.IRDPCore rdpCore; // RD-P core wrapper
        /// <summary>
        /// Set by both StartMappingPolarityAsync overloads and, for the length of one call, by
        /// MapPolarityAsync; cleared by EndMappingPolarityAsync or by MapPolarityAsync's finally
        /// block. It is also passed to CheckCameraConnectionAndFixIfPossibleAsync on every capture
        /// and settings update.
        /// </summary>
        private bool mappingInProgress;
        /// <summary>
        /// Set only by the StartMappingPolarityAsync overloads, so the collect, clear and process
        /// methods refuse to run during a one-shot MapPolarityAsync, which raises mappingInProgress
        /// alone.
        /// </summary>
        private bool segmentedMappingInProgress;
        /// <summary>
        /// Marks a run started from an explicit cable list; the cable-and-fiber overloads require
        /// it, so after the channel-count start they throw even though cables then holds one entry.
        /// </summary>
        private bool multiCableMappingInProgress;
        private readonly CameraSettings cameraSettings; // Master settings for all detectors
        /// <summary>
        /// Defaults to MPO in the constructor. The analyzer calls read mode and sensitivity through
        /// parentDevice.GetMappingMode and GetMappingSensitivity, not from these fields directly.
        /// </summary>
        private EMappingMode mappingMode;
        private EMappingSensitivity mappingSensitivity;
        /// <summary>
        /// Cable layout of the current segmented run, in order; a global channel counts through the
        /// fibers of cable 1, then cable 2, and so on. Null until the first start.
        /// </summary>
        private List<CableInformation> cables;
        /// <summary>
        /// Outer index is the cable, middle index is detector.Index - 1, and the inner array holds
        /// one entry per fiber of that cable; a null entry means that slot has not been captured
        /// yet. Rebuilt on every start.
        /// </summary>
        private List<List<OutputDetectionData[]>> mappingOperationData;
        private readonly ICatalogProvider catalogProvider;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        /// <summary>
        /// Receives the per-detector spot data for each cable and produces the mapping list
        /// returned by ProcessMappingData and MapPolarityAsync.
        /// </summary>
        private readonly RDPAnalyzer rdpAnalyzer;

        /// <summary>
        /// Creates one detector per camera name in list order with 1-based indices, so
        /// detector.Index - 1 equals its position in detectors; every per-detector lookup in
        /// mappingOperationData and in the capture lists relies on that. Cameras are not refreshed
        /// or initialized here; that is done by InitializeAsync.
        /// </summary>
        public RDPDelegate(List<string> cameraNames, IRDP parentDevice, RD_P.Core.IRDPCore rdpCore, ICatalogProvider catalogProvider)
        {
            this.catalogProvider = catalogProvider;
            this.rdpCore = rdpCore;

            detectors = new List<RDPDetector>();
            for (int i = 0; i < cameraNames.Count; i++)
            {
                detectors.Add(new RDPDetector(i + 1, cameraNames[i], rdpCore));
            }

            this.parentDevice = parentDevice;
            rdpAnalyzer = new RDPAnalyzer(new SaveService(string.Empty), catalogProvider);
            // deviceExceptionDelegate is built on parentDevice; its state checks below take only a
            // message or a value and are given none of this class's flags.
            deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
            mappingMode = EMappingMode.MPO;
            mappingSensitivity = EMappingSensitivity.Connector;
            cameraSettings = new CameraSettings();
        }

        /// <summary>
        /// Disposes each detector; the core, analyzer and exception delegate are not disposed here.
        /// </summary>
        public void Dispose()
        {
            foreach (RDPDetector detector in detectors)
            {
                detector.Dispose();
            }
        }
        /// <summary>
        /// The overload with a subdevice flag is refused, so only the parameterless Dispose
        /// releases the detectors.
        /// </summary>
        public void Dispose(bool disposeSubdevices)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }
        /// <summary>
        /// Device information is not kept on the delegate; the messages below read the name and
        /// serial number from parentDevice instead.
        /// </summary>
        public int Wavelength => throw new NotSupportedException("This is not supported for the RD-P delegate.");
        public int NumberOfChannels => throw new NotSupportedException("This is not supported for the RD-P delegate.");
        public IReadOnlyList<IDevice> Subdevices => throw new NotSupportedException("This is not supported for the RD-P delegate.");
        public string Name => throw new NotSupportedException("This is not supported for the RD-P delegate.");
        public string SerialNumber => throw new NotSupportedException("This is not supported for the RD-P delegate.");
        public Version FirmwareVersion => throw new NotSupportedException("This is not supported for the RD-P delegate.");
        public string Address => throw new NotSupportedException("This is not supported for the RD-P delegate.");
        public bool IsInitialized => throw new NotSupportedException("This is not supported for the RD-P delegate.");

        /// <summary>
        /// Refreshes the core first and then each detector with the settings given by the caller,
        /// which may differ from the master settings. No initialization check is made here;
        /// RefreshAsync adds one and passes the master settings.
        /// </summary>
        public void RefreshRDP(CameraSettings cameraSettings)
        {
            rdpCore.RefreshCore();
            foreach (RDPDetector detector in detectors)
            {
                detector.Refresh(cameraSettings);
            }
        }

        #region Tunable ID
        /// <summary>
        /// MapPolarityAsync refuses to run when this is false, while the segmented flow does not
        /// check it.
        /// </summary>
        public bool SupportsMapPolarityOperation => rdpCore.SupportsMapPolarityOperation;
        #endregion

        #region RD-P

        public EMappingMode GetMappingMode()
        {
            // Each getter and setter in this group checks initialization first and otherwise only
            // reads or stores the value.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return mappingMode;
        }
        public void SetMappingMode(EMappingMode mappingMode)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.mappingMode = mappingMode;
        }
        public EMappingSensitivity GetMappingSensitivity()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return mappingSensitivity;
        }
        public void SetMappingSensitivity(EMappingSensitivity mappingSensitivity)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.mappingSensitivity = mappingSensitivity;
        }

        public ECameraMode GetCameraMode()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return cameraSettings.Mode;
        }
        [GenerateSyncMethod]
        public async Task SetCameraModeAsync(ECameraMode cameraMode)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            cameraSettings.Mode = cameraMode;
            await UpdateDetectorSettingsAsync(cameraSettings);
        }

        public LegacyCustomCameraSettings GetCustomCameraSettings()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return cameraSettings.CustomSettings;
        }
        [GenerateSyncMethod]
        public async Task SetCustomCameraSettingsAsync(int gain, int exposure)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            if (gain < 0 || gain > 480)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid {0} custom gain. Gain must be between 0 (0dB) and 480 (48dB). Gain: {1}.", parentDevice.Name, gain));
            }
            if (exposure < -16 || exposure > 5)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid {0} custom exposure. Exposure must be between -16 (~15µs) and 5 (32s). Exposure: {1}.", parentDevice.Name, exposure));
            }

            cameraSettings.CustomSettings.Gain = gain;
            cameraSettings.CustomSettings.Exposure = exposure;
            cameraSettings.Mode = ECameraMode.Custom;
            await UpdateDetectorSettingsAsync(cameraSettings);
        }

        public int GetLossCompensation()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return cameraSettings.LossCompensation;
        }
        [GenerateSyncMethod]
        public async Task SetLossCompensationAsync(int inputPower)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            if (inputPower < 0 || inputPower > 22)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid {0} loss compensation. Input power must be between 0dBm and -22dBm. Input Power: {1}.", parentDevice.Name, inputPower));
            }

            cameraSettings.LossCompensation = inputPower;
            cameraSettings.Mode = ECameraMode.LossCompensation;
            await UpdateDetectorSettingsAsync(cameraSettings);
        }

        /// <summary>
        /// True during a segmented run and for the duration of a MapPolarityAsync call.
        /// </summary>
        public bool GetMappingInProgress()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return mappingInProgress;
        }
        /// <summary>
        /// These explicit members expose the other two flags without the initialization check that
        /// GetMappingInProgress makes.
        /// </summary>
        bool IInternalRDP.SegmentedMappingInProgress => segmentedMappingInProgress;
        bool IInternalRDP.MultiCableMappingInProgress => multiCableMappingInProgress;

        /// <summary>
        /// Joins each camera's serial number with hyphens in detector order, e.g. two cameras
        /// reporting A1 and B2 give A1-B2. No initialization check is made, so each detector's
        /// current camera device must be reachable.
        /// </summary>
        public string GetSerialNumber()
        {
            return string.Join("-", detectors.Select(detector => detector.ImagingControl.DeviceCurrent.GetSerialNumber()));
        }

        [GenerateSyncMethod]
        public async Task StartMappingPolarityAsync(int numberOfChannels)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfMappingInProgress(catalogProvider.CurrentCatalog.GetString("start mapping polarity"));
            // The count is validated with the segmented-range check, while MapPolarityAsync uses a
            // separate PTM-range check, so the two entry points may accept different counts.
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNumberOfChannelsOutOfRange(numberOfChannels);

            // A single-channel run is stored as one cable with offset 0. This lets the segmented
            // and multi-cable paths share the same channel/cable conversion. The field is assigned
            // after the checks, so a refused start leaves a running mapping's cables alone.
            cables = new List<CableInformation> { new CableInformation(numberOfChannels, 0) };

            //(re)Start live mode in all cameras
            foreach (RDPDetector detector in detectors)
            {
                // The flag passed here is still false, because a running mapping was refused above
                // and the flags are raised only after every camera is live; if a camera fails to
                // start, the flags stay false and mappingOperationData is not rebuilt.
                await detector.CheckCameraConnectionAndFixIfPossibleAsync(cameraSettings, mappingInProgress);
                await detector.StartCameraLiveFeedAsync();
            }

            mappingInProgress = true;
            segmentedMappingInProgress = true;
            mappingOperationData = new List<List<OutputDetectionData[]>>();
            // Gives each cable one array per detector, sized to that cable's fiber count and
            // filled with nulls; e.g. 12 channels and two detectors give two arrays of 12 nulls.
            foreach (CableInformation cable in cables)
            {
                mappingOperationData.Add(detectors.Select(_ => new OutputDetectionData[cable.NumberOfFibers]).ToList());
            }
        }

        [GenerateSyncMethod]
        public async Task StartMappingPolarityAsync(IEnumerable<CableInformation> cables)
        {
            // The cables are copied into a list before validation so that the checks and all later
            // index lookups see one fixed snapshot, which replaces the field only after the checks.
            // Cable numbers in the error messages are 1-based.
            var cableList = cables.ToList();

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfMappingInProgress(catalogProvider.CurrentCatalog.GetString("start mapping polarity"));
            for (int i = 0; i < cables.Count(); i++)
            {
                deviceExceptionDelegate.ThrowExceptionIfCableNumberOfFibersOutOfRange(i + 1, cableList[i].NumberOfFibers);
                deviceExceptionDelegate.ThrowExceptionIfCableOffsetIsLessThanZero(i + 1, cableList[i].Offset);
            }
            this.cables = cableList;

            //(re)Start live mode in all cameras
            foreach (RDPDetector detector in detectors)
            {
                // As in the channel-count start, the mapping flag is still false here, so the
                // detector receives false for every camera it checks.
                await detector.CheckCameraConnectionAndFixIfPossibleAsync(cameraSettings, mappingInProgress);
                await detector.StartCameraLiveFeedAsync();
            }

            mappingInProgress = true;
            segmentedMappingInProgress = true;
            // The multi-cable flag is set only by this overload, and EndMappingPolarityAsync clears
            // it with the other flags.
            multiCableMappingInProgress = true;
            // Arrays are sized per cable, so cables of 12 and 8 fibers with two detectors give two
            // arrays of 12 and two of 8 null slots, and the global channel count becomes 20.
            mappingOperationData = new List<List<OutputDetectionData[]>>();
            foreach (CableInformation cable in cables)
            {
                mappingOperationData.Add(detectors.Select(_ => new OutputDetectionData[cable.NumberOfFibers]).ToList());
            }
        }

        [GenerateSyncMethod]
        public async Task EndMappingPolarityAsync()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("finish mapping polarity"));
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("finish mapping polarity"));

            mappingInProgress = false;
            segmentedMappingInProgress = false;
            multiCableMappingInProgress = false;

            //End live mode in all cameras
            foreach (RDPDetector detector in detectors)
            {
                // Each detector has its own try, so one failing camera does not keep the remaining
                // ones from being stopped.
                try
                {
                    await detector.CheckCameraConnectionAndFixIfPossibleAsync(cameraSettings, mappingInProgress);
                    await detector.StopCameraLiveFeedAsync();
                }
                catch (Exception)
                {
                    //Do nothing on exception, exception may be a result of the camera being in a bad state.
                }
            }
        }

        /// <summary>
        /// Sets every captured slot back to null while keeping the array sizes, so the layout from
        /// the start stays valid and GetOutputMappingDataCollected reports false everywhere until
        /// new captures are made.
        /// </summary>
        public void ClearOutputMappingData()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("clear output mapping data"));
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("clear output mapping data"));

            foreach (List<OutputDetectionData[]> cableMappingOperationData in mappingOperationData)
            {
                foreach (OutputDetectionData[] outputDetectionDataArray in cableMappingOperationData)
                {
                    Array.Clear(outputDetectionDataArray, 0, outputDetectionDataArray.Length);
                }
            }
        }

        public bool GetOutputMappingDataCollected(int channel)
        {
            int numberOfChannels;
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("get whether output mapping data has been collected"));
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("get whether output mapping data has been collected"));
            // The channel total is the sum over cables of the first detector's array length, which
            // is each cable's fiber count; with 12 and 8 fibers, channels 1 to 20 are valid. The
            // range check also keeps ConvertChannelIndexToCableIndexAndFiberIndex inside the
            // cables list.
            numberOfChannels = mappingOperationData.Sum(cableMappingOperationData => cableMappingOperationData.First().Length);
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingChannelOutOfRange(channel, numberOfChannels);

            (int cableIndex, int fiberIndex) = ConvertChannelIndexToCableIndexAndFiberIndex(channel - 1);

            foreach (RDPDetector detector in detectors)
            {
                if (mappingOperationData[cableIndex][detector.Index - 1][fiberIndex] == null)
                {
                    return false;
                }
            }
            return true;
        }

        public bool GetOutputMappingDataCollected(int cable, int fiber)
        {
            int cableIndex = cable - 1;
            int fiberIndex = fiber - 1;
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("get whether output mapping data has been collected"));
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("get whether output mapping data has been collected"));
            deviceExceptionDelegate.ThrowExceptionIfMultiCableMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("get whether output mapping data has been collected"));
            deviceExceptionDelegate.ThrowExceptionIfCableOutOfRange(cable, cables.Count());
            deviceExceptionDelegate.ThrowExceptionIfFiberOutOfRange(cable, fiber, cables[cableIndex].NumberOfFibers);

            foreach (RDPDetector detector in detectors)
            {
                if (mappingOperationData[cableIndex][detector.Index - 1][fiberIndex] == null)
                {
                    return false;
                }
            }
            return true;
        }

        public IReadOnlyList<Mat> GetOutputMappingImages(int channel)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("get output mapping images"));
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("get output mapping images"));
            int numberOfChannels = mappingOperationData.Sum(cableMappingOperationData => cableMappingOperationData.First().Length);
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingChannelOutOfRange(channel, numberOfChannels);
            (int cableIndex, int fiberIndex) = ConvertChannelIndexToCableIndexAndFiberIndex(channel - 1);

            // The same state and range checks run again inside this call; a channel that is in
            // range but not yet captured by every detector leads to InvalidOperationException.
            if (!GetOutputMappingDataCollected(channel))
            {
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("Cannot get output mapping images. Output mapping data has not been collected for channel {0}.", channel));
            }
            return detectors
                .Select(detector => mappingOperationData[cableIndex][detector.Index - 1][fiberIndex])
                .Select(detectionData =>
                {
                    // Each image is created anew on every call; the stored slot data is only read.
                    Mat formattedImage = new Mat(new Size(1920, 1080), MatType.CV_8UC1, Scalar.All(0));
                    AddFiberToImage(formattedImage, detectionData);
                    return formattedImage;
                })
                .ToList();
        }

        public IReadOnlyList<Mat> GetOutputMappingImages(int cable, int fiber)
        {
            int cableIndex = cable - 1;
            int fiberIndex = fiber - 1;
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("get output mapping images"));
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("get output mapping images"));
            deviceExceptionDelegate.ThrowExceptionIfCableOutOfRange(cable, cables.Count());
            deviceExceptionDelegate.ThrowExceptionIfFiberOutOfRange(cable, fiber, cables[cableIndex].NumberOfFibers);

            if (!GetOutputMappingDataCollected(cable, fiber))
            {
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("Cannot get output mapping images. Output mapping data has not been collected for cable {0} fiber {1}.", cable, fiber));
            }
            return detectors
                .Select(detector => mappingOperationData[cableIndex][detector.Index - 1][fiberIndex])
                .Select(detectionData =>
                {
                    Mat formattedImage = new Mat(new Size(1920, 1080), MatType.CV_8UC1, Scalar.All(0));
                    AddFiberToImage(formattedImage, detectionData);
                    return formattedImage;
                })
                .ToList();
        }

        [GenerateSyncMethod]
        public async Task<bool> CollectOutputMappingDataAsync(int channel, CancellationToken cancellationToken = default)
        {
            bool fiberDetected = false;
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("collect output mapping data"));
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("collect output mapping data"));
            int numberOfChannels = mappingOperationData.Sum(cableMappingOperationData => cableMappingOperationData.First().Length);
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingChannelOutOfRange(channel, numberOfChannels);

            foreach (RDPDetector detector in detectors)
            {
                // The 1-based global channel is passed on and becomes the label and OutputChannel
                // of the stored data.
                OutputDetectionData detectionData = await CollectAndProcessMappingImageAsync(detector, channel, cancellationToken);
                (int cableIndex, int fiberIndex) = ConvertChannelIndexToCableIndexAndFiberIndex(channel - 1);
                mappingOperationData[cableIndex][detector.Index - 1][fiberIndex] = detectionData;
                fiberDetected |= detectionData.CenterPoint != null;
            }
            return fiberDetected;
        }

        [GenerateSyncMethod]
        public async Task<bool> CollectOutputMappingDataAsync(int cable, int fiber, CancellationToken cancellationToken = default)
        {
            bool fiberDetected = false;
            int cableIndex = cable - 1;
            int fiberIndex = fiber - 1;
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("collect output mapping data"));
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("collect output mapping data"));
            deviceExceptionDelegate.ThrowExceptionIfMultiCableMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("collect output mapping data"));
            deviceExceptionDelegate.ThrowExceptionIfCableOutOfRange(cable, cables.Count());
            deviceExceptionDelegate.ThrowExceptionIfFiberOutOfRange(cable, fiber, cables[cableIndex].NumberOfFibers);

            int channelIndex = ConvertCableIndexAndFiberIndexToChannelIndex(cableIndex, fiberIndex);
            foreach (RDPDetector detector in detectors)
            {
                OutputDetectionData detectionData = await CollectAndProcessMappingImageAsync(detector, channelIndex + 1, cancellationToken);
                mappingOperationData[cableIndex][detector.Index - 1][fiberIndex] = detectionData;
                fiberDetected |= detectionData.CenterPoint != null;
            }
            return fiberDetected;
        }

        public IReadOnlyList<int?> ProcessMappingData(IEnumerable<int?> expectedMapping = null)
        {
            List<int?> output = new List<int?>();
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("process mapping data"));
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("process mapping data"));

            foreach (List<OutputDetectionData[]> cableMappingOperationData in mappingOperationData)
            {
                foreach (OutputDetectionData[] outputDetectionDataArray in cableMappingOperationData)
                {
                    foreach (OutputDetectionData outputDetectionData in outputDetectionDataArray)
                    {
                        if (outputDetectionData == null)
                        {
                            throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("Cannot process mapping data. Data is missing for one or more outputs."));
                        }
                    }
                }
            }

            // For each detector a combined image is drawn with all of that cable's spots, and the
            // detector's data list and image go to the analyzer together with the cable's fiber
            // count, offset and 1-based cable number.
            for (int cableIndex = 0; cableIndex < cables.Count; ++cableIndex)
            {
                List<DetectorOutputDetectionData> detectorOutputDetectionData = new List<DetectorOutputDetectionData>();
                for (int detectorIndex = 0; detectorIndex < detectors.Count; ++detectorIndex)
                {
                    Mat combinedImage = new Mat(new Size(1920, 1080), MatType.CV_8UC1, Scalar.All(0));
                    // Null slots cannot reach AddFiberToImage after the check above, but slots
                    // with no spot add nothing to the combined image.
                    foreach (OutputDetectionData outputDetectionData in mappingOperationData[cableIndex][detectorIndex])
                    {
                        AddFiberToImage(combinedImage, outputDetectionData);
                    }
                    detectorOutputDetectionData.Add(new DetectorOutputDetectionData(detectors[detectorIndex].Index, mappingOperationData[cableIndex][detectorIndex].ToList(), combinedImage));
                }

                // The same expectedMapping list is passed for each cable; it is not split per
                // cable here.
                output.AddRange(rdpAnalyzer.ProcessDetectionData(cables[cableIndex].NumberOfFibers, detectorOutputDetectionData, cables[cableIndex].Offset, parentDevice.GetMappingMode(), parentDevice.GetMappingSensitivity(), expectedMapping?.ToList(), parentDevice.Name, parentDevice.SerialNumber, cableIndex + 1));
            }

            return output;
        }

        public IReadOnlyList<int?> ProcessMappingData(int cable, IEnumerable<int?> expectedMapping = null)
        {
            List<int?> output = new List<int?>();
            List<DetectorOutputDetectionData> detectorOutputDetectionData = new List<DetectorOutputDetectionData>();
            int cableIndex = cable - 1;
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("process mapping data"));
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("process mapping data"));
            deviceExceptionDelegate.ThrowExceptionIfMultiCableMappingNotInProgress(catalogProvider.CurrentCatalog.GetString("process mapping data"));
            deviceExceptionDelegate.ThrowExceptionIfCableOutOfRange(cable, cables.Count());

            foreach (OutputDetectionData[] outputDetectionDataArray in mappingOperationData[cableIndex])
            {
                foreach (OutputDetectionData outputDetectionData in outputDetectionDataArray)
                {
                    if (outputDetectionData == null)
                    {
                        throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("Cannot process mapping data. Data is missing for one or more outputs."));
                    }
                }
            }

            for (int detectorIndex = 0; detectorIndex < detectors.Count; ++detectorIndex)
            {
                Mat combinedImage = new Mat(new Size(1920, 1080), MatType.CV_8UC1, Scalar.All(0));
                foreach (OutputDetectionData outputDetectionData in mappingOperationData[cableIndex][detectorIndex])
                {
                    AddFiberToImage(combinedImage, outputDetectionData);
                }
                detectorOutputDetectionData.Add(new DetectorOutputDetectionData(detectors[detectorIndex].Index, mappingOperationData[cableIndex][detectorIndex].ToList(), combinedImage));
            }

            // The 1-based cable number is passed as given, matching the cableIndex + 1 used in the
            // all-cable overload.
            output.AddRange(rdpAnalyzer.ProcessDetectionData(cables[cableIndex].NumberOfFibers, detectorOutputDetectionData, cables[cableIndex].Offset, parentDevice.GetMappingMode(), parentDevice.GetMappingSensitivity(), expectedMapping?.ToList(), parentDevice.Name, parentDevice.SerialNumber, cable));

            return output;
        }

        [GenerateSyncMethod]
        public Task<IReadOnlyList<int?>> MapPolarityAsync(int numberOfChannels, CancellationToken cancellationToken = default)
        {
            return MapPolarityAsync(numberOfChannels, expectedMapping: null, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<IReadOnlyList<int?>> MapPolarityAsync(int numberOfChannels, IEnumerable<int?> expectedMapping = null, CancellationToken cancellationToken = default)
        {
            List<int?> detectionResults = new List<int?>();
            // The expected mapping is copied to a list once, so the same list is checked against
            // the channel count and passed to the analyzer.
            List<int?> expectedMappingList = expectedMapping?.ToList();
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfMapPolarityOperationNotSupported(rdpCore.SupportsMapPolarityOperation);
            deviceExceptionDelegate.ThrowExceptionIfMappingInProgress(catalogProvider.CurrentCatalog.GetString("map polarity"));
            deviceExceptionDelegate.ThrowExceptionIfPTMNumberOfChannelsOutOfRange(numberOfChannels);
            deviceExceptionDelegate.ThrowExceptionIfNumberOfChannelsDoesNotMatchExpectedMapping(numberOfChannels, expectedMappingList);
            mappingInProgress = true;

            try
            {
                List<DetectorOutputDetectionData> outputDetectionDataByDetector = await CollectAndProcessMappingImagesAsync(numberOfChannels, cancellationToken);
                // Mode and sensitivity are read through parentDevice, as in ProcessMappingData.
                detectionResults.AddRange(rdpAnalyzer.ProcessDetectionData(numberOfChannels, outputDetectionDataByDetector, 0, parentDevice.GetMappingMode(), parentDevice.GetMappingSensitivity(), expectedMappingList, parentDevice.Name, parentDevice.SerialNumber, 1));
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                mappingInProgress = false;
            }
            return detectionResults;
        }
        #endregion

        [GenerateSyncMethod]
        public Task TurnOnVFLModeAsync(int channel, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Turn on VFL mode"));
            return Task.CompletedTask;
        }

        [GenerateSyncMethod]
        public Task TurnOnFlashingVFLModeAsync(int channel, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Turn on flashing VFL mode"));
            return Task.CompletedTask;
        }

        #region IRDP

        /// <summary>
        /// Timeout, laser, IP, hostname and interaction-mode members are refused outright with
        /// NotSupportedException.
        /// </summary>
        public ETimeout GetTimeout()
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }
        public void SetTimeout(ETimeout timeout)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        [GenerateSyncMethod]
        public Task TurnOffLaserAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        [GenerateSyncMethod]
        public Task<int?> MapOutputAsync(int channel, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Map output"));
            return Task.FromResult<int?>(null);
        }
        #endregion

        #region ICommunication

        [GenerateSyncMethod]
        public Task<System.Net.IPAddress> GetIPAddressAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        [GenerateSyncMethod]
        public Task SetIPAddressAsync(System.Net.IPAddress address, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        [GenerateSyncMethod]
        public Task EnableDHCPAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        [GenerateSyncMethod]
        public Task<System.Net.IPAddress> GetGatewayAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        [GenerateSyncMethod]
        public Task SetGatewayAsync(System.Net.IPAddress address, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        [GenerateSyncMethod]
        public Task<int> GetSubnetPrefixLengthAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        [GenerateSyncMethod]
        public Task SetSubnetPrefixLengthAsync(int prefixLength, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        [GenerateSyncMethod]
        public Task<string> GetHostnameAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        [GenerateSyncMethod]
        public Task SetHostnameAsync(string hostname, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        [GenerateSyncMethod]
        public Task<EInteractionMode> GetInteractionModeAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        [GenerateSyncMethod]
        public Task SetInteractionModeAsync(EInteractionMode interactionMode, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }
        #endregion

        #region IDevice

        [GenerateSyncMethod]
        public async Task InitializeAsync()
        {
            try
            {
                rdpCore.RefreshCore();
                foreach (RDPDetector detector in detectors)
                {
                    await detector.InitializeAsync(cameraSettings);
                }
            }
            catch (Exception)
            {
                foreach (RDPDetector detector in detectors)
                {
                    detector.Uninitialize();
                }
                throw;
            }
        }

        [GenerateSyncMethod]
        public Task<string> QueryAsync(string command, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        [GenerateSyncMethod]
        public Task WriteAsync(string command, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        [GenerateSyncMethod]
        public Task<string> ReadAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        public void Uninitialize()
        {
            Uninitialize(true);
        }
        public void Uninitialize(bool uninitializeSubdevices)
        {
            foreach (RDPDetector detector in detectors)
            {
                detector.Uninitialize();
            }
        }

        [GenerateSyncMethod]
        public Task ResetAsync()
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }

        [GenerateSyncMethod]
        public Task RefreshAsync()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            RefreshRDP(cameraSettings);
            return Task.CompletedTask;
        }

        [GenerateSyncMethod]
        public Task<bool> PingAsync()
        {
            throw new NotSupportedException("This is not supported for the RD-P delegate.");
        }
        #endregion

        #region Private

        [GenerateSyncMethod]
        private async Task<List<DetectorOutputDetectionData>> CollectAndProcessMappingImagesAsync(int numberOfChannels, CancellationToken cancellationToken)
        {
            List<DetectorOutputDetectionData> outputDetectionResultsByDetector = new List<DetectorOutputDetectionData>();
            List<List<OutputDetectionData>> detectorDetectionResults = detectors.Select(_ => new List<OutputDetectionData>()).ToList();
            // One black 1920 by 1080 image per detector accumulates all of that detector's spots
            // across the channels.
            List<Mat> detectorCombinedImages = detectors.Select(_ => new Mat(new Size(1920, 1080), MatType.CV_8UC1, Scalar.All(0))).ToList();
            try
            {
                // Ensure all cameras are in live mode
                foreach (RDPDetector detector in detectors)
                {
                    // Cameras are live before the core is prepared and stay live across every
                    // channel; they are stopped only after the last channel.
                    await detector.StartCameraLiveFeedAsync();
                }

                await rdpCore.InitializeImageCollectionAsync(cancellationToken);
                for (int channelIndex = 0; channelIndex < numberOfChannels; ++channelIndex)
                {
                    // The output for the channel is prepared on the core before any detector
                    // captures, so all detectors capture the same output for a given channel.
                    await rdpCore.PrepareOutputForImageCollectionAsync(channelIndex + 1, cancellationToken);
                    foreach (RDPDetector detector in detectors)
                    {
                        // A throw from one capture, such as ambient light seen by one detector,
                        // aborts the whole run through the catch below; no partial result is
                        // returned.
                        OutputDetectionData currentDetectionData = await CollectAndProcessMappingImageAsync(detector, channelIndex + 1, cancellationToken);
                        detectorDetectionResults[detector.Index - 1].Add(currentDetectionData);
                        AddFiberToImage(detectorCombinedImages[detector.Index - 1], currentDetectionData);
                    }
                }
                // End live mode
                foreach (RDPDetector detector in detectors)
                {
                    await detector.StopCameraLiveFeedAsync();
                }
                await rdpCore.CleanupImageCollectionAsync(cancellationToken);
            }
            catch (Exception)
            {
                // The combined images are released because nothing is returned on failure.
                foreach (Mat detectorCombinedImage in detectorCombinedImages)
                {
                    detectorCombinedImage.Dispose();
                }
                // A failed or cancelled collection also stops the cameras and cleans up the core.
                // Errors from this are ignored, as in EndMappingPolarityAsync, so the collection's
                // own exception is the one thrown.
                foreach (RDPDetector detector in detectors)
                {
                    try
                    {
                        await detector.StopCameraLiveFeedAsync();
                    }
                    catch (Exception)
                    {
                    }
                }
                try
                {
                    // CancellationToken.None keeps a cancelled run from handing its
                    // already-cancelled token to the cleanup.
                    await rdpCore.CleanupImageCollectionAsync(CancellationToken.None);
                }
                catch (Exception)
                {
                }
                throw;
            }
            // Reached only on success; each detector's list and combined image are paired by
            // position, which matches detector.Index - 1.
            for (int detectorIndex = 0; detectorIndex < detectors.Count; ++detectorIndex)
            {
                outputDetectionResultsByDetector.Add(new DetectorOutputDetectionData(detectors[detectorIndex].Index, detectorDetectionResults[detectorIndex], detectorCombinedImages[detectorIndex]));
            }
            return outputDetectionResultsByDetector;
        }

        /// <summary>
        /// Uses only the first contour; ProcessContours calls this only when exactly one contour
        /// survived filtering. The circle and label are drawn onto the image passed in, so that
        /// image is changed.
        /// </summary>
        private (Point2f circleCenter, float circleRadius) ProcessContoursAndLabelFiber(Mat image, Mat[] imageContours, int outputChannel)
        {
            using (InputArray imageContourQuery = InputArray.Create(imageContours[0]))
            {
                Cv2.MinEnclosingCircle(imageContourQuery, out Point2f circleCenter, out float circleRadius);
                CircleFiberAndLabel(image, circleCenter, circleRadius, outputChannel);
                return (circleCenter, circleRadius);
            }
        }

        /// <summary>
        /// Draws a gray (150) outline of thickness 2 around the spot and writes the channel number
        /// in white, centred horizontally above it. The text origin, which OpenCV takes as the
        /// bottom-left of the text, sits 5 pixels above the circle's top; e.g. center (800, 500),
        /// radius 10 and a 14-pixel-wide label give an origin of (793, 485).
        /// </summary>
        private void CircleFiberAndLabel(Mat image, Point2f center, float radius, int outputChannel)
        {
            HersheyFonts outputTextFont = HersheyFonts.HersheySimplex;
            double outputTextScale = 0.3;
            using (InputOutputArray formattedImageIoa = InputOutputArray.Create(image))
            {
                // Convert.ToInt32 rounds to the nearest integer with halves going to the even
                // value, so a radius of 10.5 draws as 10 and 11.5 as 12.
                Cv2.Circle(formattedImageIoa, Convert.ToInt32(center.X), Convert.ToInt32(center.Y), Convert.ToInt32(radius), new Scalar(150), 2, LineTypes.Link8);
            }
            Size outputTextSize = Cv2.GetTextSize(outputChannel.ToString(), outputTextFont, outputTextScale, 1, out int outputTextBaseLine);
            using (InputOutputArray formattedImageIoa = InputOutputArray.Create(image))
            {
                Cv2.PutText(formattedImageIoa, outputChannel.ToString(), new Point(center.X - (outputTextSize.Width / 2), center.Y - radius - 5), outputTextFont, outputTextScale, new Scalar(255), 1, LineTypes.Link8);
            }
        }

        /// <summary>
        /// Does nothing for a missing slot or for data with no spot, so empty captures leave the
        /// image untouched. Otherwise it fills a white disk of the detected radius and then draws
        /// the gray outline and label over it; ProcessContours pairs every non-null center with a
        /// radius, which Radius.Value relies on.
        /// </summary>
        private void AddFiberToImage(Mat image, OutputDetectionData outputDetectionData)
        {
            if (outputDetectionData != null)
            {
                if (outputDetectionData.CenterPoint != null)
                {
                    using (InputOutputArray formattedImageIoa = InputOutputArray.Create(image))
                    {
                        Cv2.Circle(formattedImageIoa, Convert.ToInt32(outputDetectionData.CenterPoint.Value.X), Convert.ToInt32(outputDetectionData.CenterPoint.Value.Y), Convert.ToInt32(outputDetectionData.Radius), new Scalar(255), -1, LineTypes.Link8);
                    }
                    CircleFiberAndLabel(image, outputDetectionData.CenterPoint.Value, outputDetectionData.Radius.Value, outputDetectionData.OutputChannel);
                }
            }
        }

        [GenerateSyncMethod]
        private async Task<OutputDetectionData> CollectAndProcessMappingImageAsync(RDPDetector detector, int channel, CancellationToken cancellationToken)
        {
            // 2073600 bytes is 1920 × 1080, the exact length later copied from the frame and
            // viewed as an 8-bit Mat of 1080 rows and 1920 columns.
            byte[] imageBytes = new byte[2073600];
            Mat[] contours = null;
            Mat[] filteredContours;
            OutputDetectionData returnValue = null;

            // Create resource tracker and allocate the Mat images on it.
            ResourcesTracker managedResources = new ResourcesTracker();
            // Mats from NewMat belong to managedResources and are released by its Dispose in the
            // finally block, so none of them may be kept after the call.
            Mat flippedMat = managedResources.NewMat();
            Mat gaussianBlurMat = managedResources.NewMat();
            Mat filteredMatPart1 = managedResources.NewMat();
            Mat mapMat = managedResources.NewMat();
            // Track the 16-bit Mat used by the 16-bit process (if 8-bit process fails)
            Mat mat16 = managedResources.NewMat();
            Mat mat16Squared = managedResources.NewMat();
            Mat mat16SquaredBlur = managedResources.NewMat();
            Mat mat16BlurSquared = managedResources.NewMat();
            Mat mat16BlurMat = managedResources.NewMat();
            Mat matVariance = managedResources.NewMat();
            // Track the 8-bit Mat used by the 8-bit process
            Mat mat8 = managedResources.NewMat();
            Mat filteredMat2 = managedResources.NewMat();
            Mat mapMat2 = managedResources.NewMat();
            // Track final mat used by the either the 8-bit or 16-bit process
            Mat returnMat = new Mat(1080, 1920, MatType.CV_8UC1);
            // returnMat is allocated at full size up front so the contour paths can copy into it.
            managedResources.T(returnMat);

            try
            {
                TIS.Imaging.IFrameQueueBuffer nextFrame;
                try
                {
                    // Check the connection and fix it if possible. It will throw an exception if it can't be repaired.
                    // IMPORTANT NOTE: It uses the global "MappingInProgress" flag to determine if it is okay to refresh
                    // the camera parameters or not. This only works because this function is called internally only
                    // when mapping polarization. Any externally called functions should not use this function.
                    await detector.CheckCameraConnectionAndFixIfPossibleAsync(cameraSettings, mappingInProgress);

                    nextFrame = detector.FrameSnapSink.SnapSingle(TimeSpan.FromSeconds(1));
                    nextFrame.Dispose(); // Image appears to be stale the first acquisition, throw it away.
                    nextFrame = detector.FrameSnapSink.SnapSingle(TimeSpan.FromSeconds(1));
                }
                catch (TIS.Imaging.ICException)
                {
                    // One retry is made after an imaging error: the error flag is set on the
                    // detector, the connection check runs again and the two-snap sequence repeats;
                    // a second error sets the flag again and rethrows.
                    detector.CameraHasError = true;
                    try
                    {
                        // Check the connection and fix it if possible. It will throw an exception if it can't be repaired.
                        // IMPORTANT NOTE: It uses the global "MappingInProgress" flag to determine if it is okay to refresh
                        // the camera parameters or not. This only works because this function is called internally only
                        // when mapping polarization. Any externally called functions should not use this function.
                        await detector.CheckCameraConnectionAndFixIfPossibleAsync(cameraSettings, mappingInProgress);

                        nextFrame = detector.FrameSnapSink.SnapSingle(TimeSpan.FromSeconds(1));
                        nextFrame.Dispose(); // Image appears to be stale the first acquisition, throw it away.
                        nextFrame = detector.FrameSnapSink.SnapSingle(TimeSpan.FromSeconds(1));
                    }
                    catch (TIS.Imaging.ICException)
                    {
                        detector.CameraHasError = true;
                        throw;
                    }
                }
                // Only 1920 × 1080 bytes behind the frame pointer are copied, one byte per pixel,
                // matching the single-channel 8-bit Mat built from the buffer.
                Marshal.Copy(nextFrame.GetIntPtr(), imageBytes, 0, 1920 * 1080);
                Mat originalMat = Mat.FromPixelData(1080, 1920, MatType.CV_8UC1, imageBytes);
                managedResources.T(originalMat);
                nextFrame.Dispose(); // Free up the IFrameQueueBuffer.
                if (originalMat.Empty())
                {
                    throw new CompositeDeviceHardwareException(catalogProvider.CurrentCatalog.GetString("Failed to capture image from the {0} camera.", parentDevice.Name));
                }
                using (InputArray imageQueryIa = InputArray.Create(originalMat))
                using (OutputArray flippedMatIa = OutputArray.Create(flippedMat))
                {
                    // FlipMode.XY flips both axes, turning the frame by 180 degrees, so capture
                    // pixel (0, 0) becomes (1919, 1079); the location window in FilterContours
                    // applies to the flipped image.
                    Cv2.Flip(imageQueryIa, flippedMatIa, FlipMode.XY); // Mat.Type == CV_8UC1 and Mat has 1920 x 1080 resolution and 8-bit depth
                }
                using (InputArray flippedMatQueryIa = InputArray.Create(flippedMat))
                using (OutputArray gaussianBlurMatIa = OutputArray.Create(gaussianBlurMat))
                {
                    // A sigma of 0 lets OpenCV derive sigma from the 5 × 5 kernel; the blur
                    // smooths isolated bright pixels before thresholding.
                    Cv2.GaussianBlur(flippedMatQueryIa, gaussianBlurMatIa, new Size(5, 5), 0, borderType: BorderTypes.Default); // Mat.Type remains CV_8UC1 and Mat remains 1920 x 1080 resolution and 8-bit depth
                }
                using (InputArray gaussianBlurMatQueryIa = InputArray.Create(gaussianBlurMat))
                using (OutputArray filteredMatPart1Ia = OutputArray.Create(filteredMatPart1))
                {
                    // Pixels above 127 become 255 and the rest 0, e.g. 128 becomes white and 127
                    // black, so only bright regions survive as contours.
                    Cv2.Threshold(gaussianBlurMatQueryIa, filteredMatPart1Ia, 127, 255, ThresholdTypes.Binary);  // Mat remains 1920 x 1080 resolution, now 8-bit depth
                }
                // Find Contours 8-bit process first.
                using (InputArray filteredMatPart1QueryIa = InputArray.Create(filteredMatPart1))
                using (OutputArray mapMatIa = OutputArray.Create(mapMat))
                {
                    // External retrieval returns outer outlines only, so a spot with a dark hole
                    // inside still yields one contour.
                    Cv2.FindContours(filteredMatPart1QueryIa, out contours, mapMatIa, RetrievalModes.External, ContourApproximationModes.ApproxSimple);
                }
                managedResources.T(contours);

                // Contours outside the location window are dropped before counting, so light
                // elsewhere in the frame neither becomes a spot nor counts as a second source. Two
                // or more surviving contours go to ProcessContours, which throws; the variance
                // fallback runs only when none survive.
                filteredContours = FilterContours(contours);
                if (filteredContours.Length >= 1)
                {
                    // On this path returnMat receives the thresholded, labelled image from
                    // ProcessContours.
                    returnValue = ProcessContours(filteredMatPart1, filteredContours, channel, returnMat);
                }
                else
                {
                    // Begin the final image processing attempt, to get a good edge-detected image of the laser beam, we'll have to dig into
                    // the 16-bit realm to get the initially processed image back to pristine form.
                    // Despite taking multiple passes at it, the technique of finding the original pixel data a single source of bloom for bright spot (laser beam)
                    // wasn't apparent, nor common/accepted practice via forum web search and a few youtube videos, but a quick check of the original unprocessed image
                    // shows visibly consistent data (at least in test environment).
                    using (OutputArray mat16Ia = OutputArray.Create(mat16))
                    {
                        // The fallback starts again from the flipped, unblurred image widened to
                        // 16 bits, so squares of 8-bit values (at most 255² = 65025) fit without
                        // saturating at 65535.
                        flippedMat.ConvertTo(mat16Ia, MatType.CV_16UC1, 1, 0); // Mat remains 1920 x 1080 resolution, now 16-bit depth
                    }
                    using (InputArray mat16QueryIa = InputArray.Create(mat16))
                    using (OutputArray mat16BlurMatIa = OutputArray.Create(mat16BlurMat))
                    {
                        Cv2.Blur(mat16QueryIa, mat16BlurMatIa, new Size(10, 10), borderType: BorderTypes.Default); // Mat remains 1920 x 1080 resolution and 16-bit depth
                    }
                    using (InputArray mat16BlurMatQueryIa = InputArray.Create(mat16BlurMat))
                    using (OutputArray mat16BlurSquaredIa = OutputArray.Create(mat16BlurSquared))
                    {
                        Cv2.Multiply(mat16BlurMatQueryIa, mat16BlurMatQueryIa, mat16BlurSquaredIa, 1, -1); // Mat remains 1920 x 1080 resolution and 16-bit depth
                    }
                    using (InputArray mat16QueryIa = InputArray.Create(mat16))
                    using (OutputArray mat16SquaredIa = OutputArray.Create(mat16Squared))
                    {
                        Cv2.Multiply(mat16QueryIa, mat16QueryIa, mat16SquaredIa, 1, -1); // Mat remains 1920 x 1080 resolution and 16-bit depth
                    }
                    using (InputArray mat16SquaredQueryIa = InputArray.Create(mat16Squared))
                    using (OutputArray mat16SquaredBlurIa = OutputArray.Create(mat16SquaredBlur))
                    {
                        Cv2.Blur(mat16SquaredQueryIa, mat16SquaredBlurIa, new Size(10, 10), borderType: BorderTypes.Default); // Mat remains 1920 x 1080 resolution and 16-bit depth
                    }
                    using (InputArray mat16SquareBlurQuaryIa = InputArray.Create(mat16SquaredBlur))
                    using (InputArray mat16BlurSquaredQueryIa = InputArray.Create(mat16BlurSquared))
                    using (OutputArray matVarianceIa = OutputArray.Create(matVariance))
                    {
                        // Blurring the squares and squaring the blur give the mean of squares and
                        // the square of the mean over a 10 × 10 window, and their difference is
                        // the local variance. A flat area of value 200 gives 40000 - 40000 = 0 and
                        // stays black, while a bright-to-dark edge gives a large value; negative
                        // differences saturate to 0 in the unsigned type.
                        Cv2.Subtract(mat16SquareBlurQuaryIa, mat16BlurSquaredQueryIa, matVarianceIa); // Mat remains 1920 x 1080 resolution and 16-bit depth
                    }
                    using (OutputArray mat8Ia = OutputArray.Create(mat8))
                    {
                        // Converting to 8 bits saturates, so any variance above 255 becomes 255;
                        // after the threshold, pixels with a variance above 127 are white,
                        // outlining the edges of the spot.
                        matVariance.ConvertTo(mat8Ia, MatType.CV_8UC1, 1, 0); // Mat remains 1920 x 1080 resolution, now 8-bit depth
                    }
                    using (InputArray mat8QueryIa = InputArray.Create(mat8))
                    using (OutputArray filteredMat2Ia = OutputArray.Create(filteredMat2))
                    {
                        Cv2.Threshold(mat8QueryIa, filteredMat2Ia, 127, 255, ThresholdTypes.Binary);  // Mat remains 1920 x 1080 resolution and 8-bit depth
                    }
                    // 8-bit process failed, now try the EdgeDetection
                    using (InputArray filteredMat2QueryIa = InputArray.Create(filteredMat2))
                    using (OutputArray mapMat2Ia = OutputArray.Create(mapMat2))
                    {
                        Cv2.FindContours(filteredMat2QueryIa, out contours, mapMat2Ia, RetrievalModes.External, ContourApproximationModes.ApproxSimple);
                    }
                    managedResources.T(contours);

                    filteredContours = FilterContours(contours);
                    // The variance mask is judged by the same filter, count and radius rules as
                    // the first pass.
                    if (filteredContours.Length >= 1)
                    {
                        returnValue = ProcessContours(filteredMat2, filteredContours, channel, returnMat);
                    }
                    else
                    {
                        // Both processes failed
                        returnValue = new OutputDetectionData(channel, null, null);
                    }
                    // Copies the variance mask into returnMat even when no contour survived, so
                    // returnMat is filled on every branch of the fallback.
                    Cv2.CopyTo(filteredMat2, returnMat);
                }
                // By making sure mat16Squared and matVariance are 16-bit, the edge detection works much better
                return returnValue;
            }
            finally
            {
                // Deterministically release any image buffers held by the Managed Pointer
                managedResources.Dispose();
            }
        }

        /// <summary>
        /// Keeps a contour only when the center of its minimum enclosing circle lies strictly
        /// inside x 525 to 1400 and y 75 to 925; e.g. a center at (600, 80) is kept, while (500,
        /// 500) or (600, 925) is dropped. The order of kept contours is preserved.
        /// </summary>
        private Mat[] FilterContours(Mat[] imageContours)
        {
            return imageContours.Where(imageContour =>
            {
                using (InputArray imageContourQuery = InputArray.Create(imageContour))
                {
                    Cv2.MinEnclosingCircle(imageContourQuery, out Point2f circleCenter, out float circleRadius);
                    return circleCenter.X > 525 && circleCenter.X < 1400 && circleCenter.Y > 75 && circleCenter.Y < 925;
                }
            }).ToArray();
        }

        /// <summary>
        /// Turns the filtered contours into one spot or an exception. With exactly one contour it
        /// draws the circle and label onto the filtered image, copies that image into returnMat and
        /// then rejects a radius above 17 pixels, e.g. radius 12 returns data while 17.5 throws.
        /// With more than one, the unlabelled image is copied and a multiple-light-sources
        /// exception is thrown; either exception carries the channel and returnMat.
        /// </summary>
        private OutputDetectionData ProcessContours(Mat filteredImage, Mat[] imageContours, int channel, Mat returnMat)
        {
            Point2f circleCenter;
            float circleRadius;
            //Exactly one contour is expected after the Find Contours; more than one means multiple light sources were detected.

            if (imageContours.Length == 1)
            {
                (circleCenter, circleRadius) = ProcessContoursAndLabelFiber(filteredImage, imageContours, channel);
                // The copy is made after drawing, so returnMat shows the circle and channel label,
                // including when the radius check then throws.
                using (InputArray filteredMatQueryIa = InputArray.Create(filteredImage))
                using (OutputArray returnMatIa = OutputArray.Create(returnMat))
                {
                    Cv2.CopyTo(filteredMatQueryIa, returnMatIa);
                }
                if (circleRadius > 17)// 17 is large enough for visibly running with a 100mW in the desired location, but is visibly erroneous data with normal ambient light/camera results.
                {
                    throw new AmbientLightDetectedException(catalogProvider.CurrentCatalog.GetString("Ambient light source detected."), channel, returnMat);
                }
            }
            else
            {
                using (InputArray filteredMatQueryIa = InputArray.Create(filteredImage))
                using (OutputArray returnMatIa = OutputArray.Create(returnMat))
                {
                    Cv2.CopyTo(filteredMatQueryIa, returnMatIa);
                }
                throw new AmbientLightDetectedException(catalogProvider.CurrentCatalog.GetString("Multiple light sources detected."), channel, returnMat);
            }

            return new OutputDetectionData(channel, circleCenter, circleRadius);
        }

        /// <summary>
        /// Walks the cables in order, subtracting each fiber count until the remainder fits; e.g.
        /// with fibers 12 and 8, channel index 14 becomes 14 - 12 = 2 on cable index 1, giving (1,
        /// 2). The caller must check the index against the total first, because an index past the
        /// last fiber would run beyond the cables list.
        /// </summary>
        private (int cableIndex, int fiberIndex) ConvertChannelIndexToCableIndexAndFiberIndex(int channelIndex)
        {
            int cableIndex = 0;
            while (channelIndex >= cables[cableIndex].NumberOfFibers)
            {
                channelIndex -= cables[cableIndex].NumberOfFibers;
                ++cableIndex;
            }
            return (cableIndex, channelIndex);
        }

        /// <summary>
        /// Inverse of the conversion above: it adds the fiber counts of all earlier cables to the
        /// fiber index, so (1, 2) with cables of 12 and 8 gives 14. The caller checks the inputs.
        /// </summary>
        private int ConvertCableIndexAndFiberIndexToChannelIndex(int cableIndex, int fiberIndex)
        {
            int channelIndex = 0;
            for (int i = 0; i < cableIndex; ++i)
            {
                channelIndex += cables[i].NumberOfFibers;
            }
            channelIndex += fiberIndex;
            return channelIndex;
        }

        [GenerateSyncMethod]
        private async Task UpdateDetectorSettingsAsync(CameraSettings cameraSettings)
        {
            foreach (RDPDetector detector in detectors)
            {
                await detector.CheckCameraConnectionAndFixIfPossibleAsync(cameraSettings, mappingInProgress);
                detector.ConfigureCameraLossCompensationSettings(cameraSettings);
            }
        }
        #endregion
    }
}
