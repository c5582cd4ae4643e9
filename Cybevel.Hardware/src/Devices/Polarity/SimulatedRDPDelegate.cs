using Hardware.Generators.Attributes;
using OpenCvSharp;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Polarity.RD_P.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;


namespace Cybevel.Hardware.Devices.Polarity
{
    using Cybevel.Hardware.Devices.Polarity.RD_P;

    /// <summary>
    /// RDP device simulated delegate (runs without hardware).
    /// </summary>
    [GenerateSyncMethods]
    internal partial class SimulatedRDPDelegate : ISimulatedRDP, IInternalRDP
    {
        private readonly IRDP parentDevice;
        private readonly IRDPCore rdpCore;
        private readonly ICatalogProvider catalogProvider;
        private readonly SimulatedPolarityMeterDelegate simulatedPolarityMeterDelegate;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        private readonly bool creatingDevice;

        private EMappingMode mappingMode;
        private EMappingSensitivity mappingSensitivity;
        private readonly CameraSettings cameraSettings;
        private bool mappingInProgress;
        private bool segmentedMappingInProgress;
        private bool multiCableMappingInProgress;
        private List<CableInformation> cables;
        private List<List<int?>> mappings;
        private List<bool[]> dataCollected;

        /// <summary>
        /// Creates the device.
        /// </summary>
        public SimulatedRDPDelegate(IRDP parentDevice, IRDPCore rdpCore, ICatalogProvider catalogProvider)
        {
            // The flag lets NumberOfChannels skip the initialization check while the constructor
            // runs. It is cleared on the last line, so every later read of NumberOfChannels
            // requires an initialized device.
            creatingDevice = true;

            this.parentDevice = parentDevice;
            this.rdpCore = rdpCore;
            this.catalogProvider = catalogProvider;

            deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);

            // The core is refreshed before the polarity meter delegate is built, so anything that
            // delegate reads from the core during its own construction sees current values.
            rdpCore.RefreshCore();
            // The parent device must also implement ISimulatedPolarityMeter. Otherwise this cast
            // throws InvalidCastException and the simulated device cannot be created.
            simulatedPolarityMeterDelegate = new SimulatedPolarityMeterDelegate((ISimulatedPolarityMeter)parentDevice, catalogProvider);
            // Defaults until changed: MPO mode, Connector sensitivity and a fresh CameraSettings.
            // None of these values are used by the mapping simulation itself.
            mappingMode = EMappingMode.MPO;
            mappingSensitivity = EMappingSensitivity.Connector;
            cameraSettings = new CameraSettings();

            creatingDevice = false;
        }

        /// <summary>
        /// Gets the device name.
        /// </summary>
        public string Name
        {
            // Identity, network, lifetime and raw-command members have no simulated behaviour and
            // throw NotSupportedException.
            get => throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Gets the device wavelength.
        /// </summary>
        public int Wavelength
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                return rdpCore.Wavelength;
            }
        }

        /// <summary>
        /// Gets the device subdevices.
        /// </summary>
        public IReadOnlyList<IDevice> Subdevices
        {
            get => throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Gets the current polarity mapping configured in the polarity meter (indexed by external channel).
        /// </summary>
        public IReadOnlyList<int?> PolarityMapping
        {
            // Reads whatever mapping the meter currently holds. After ConfigureMappings or
            // ProcessMappingData, that is the first cable's mapping.
            get => simulatedPolarityMeterDelegate.PolarityMapping;
        }

        /// <summary>
        /// Gets the current polarity mappings configured in the polarity meter (indexed by cable by external channel).
        /// </summary>
        public IReadOnlyList<IReadOnlyList<int?>> PolarityMappings
        {
            // Returns the stored per-cable lists. The value is null until ConfigureMapping or
            // ConfigureMappings has been called.
            get => mappings;
        }

        /// <summary>
        /// Gets the polarity mapping failure chance.
        /// </summary>
        public int FailureChance
        {
            get => simulatedPolarityMeterDelegate.FailureChance;
        }

        /// <summary>
        /// Gets the number of channels supported by the device.
        /// </summary>
        public int NumberOfChannels
        {
            get
            {
                if (!creatingDevice)
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                }

                return rdpCore.NumberOfChannels;
            }
        }

        /// <summary>
        /// Gets the device serial number.
        /// </summary>
        public string SerialNumber
        {
            get => throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Gets the device firmware version.
        /// </summary>
        public Version FirmwareVersion
        {
            get => throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Gets the device network address.
        /// </summary>
        public string Address
        {
            get => throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Gets a flag indicating whether or not the device is initialized.
        /// </summary>
        public bool IsInitialized
        {
            get => throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Gets whether or not a segmented mapping operation is in progress.
        /// </summary>
        bool IInternalRDP.SegmentedMappingInProgress
        {
            get => segmentedMappingInProgress;
        }

        /// <summary>
        /// Gets whether or not a multi cable mapping operation is in progress.
        /// </summary>
        bool IInternalRDP.MultiCableMappingInProgress
        {
            // Set only by the cables overload of StartMappingPolarityAsync.
            get => multiCableMappingInProgress;
        }

        /// <summary>
        /// Clears output mapping data.
        /// </summary>
        public void ClearOutputMappingData()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress("clear output mapping data");
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress("clear output mapping data");

            foreach (var dataCollectedForCable in dataCollected)
            {
                Array.Clear(dataCollectedForCable, 0, dataCollectedForCable.Length);
            }
        }

        /// <summary>
        /// Gets whether output mapping data has been collected for a channel.
        /// </summary>
        public bool GetOutputMappingDataCollected(int channel)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress("get whether output mapping data has been collected");
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress("get whether output mapping data has been collected");
            // The range check runs against the total fiber count across all cables. This keeps the
            // channel inside the bounds that the conversion loop below needs.
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingChannelOutOfRange(channel, CalculateTotalNumberOfFibers());

            // Channels are 1-based across all cables and are concatenated in cable order. They are
            // turned into a zero-based index before conversion.
            var (cableIndex, fiberIndex) = ConvertChannelIndexToCableIndexAndFiberIndex(channel - 1);

            return dataCollected[cableIndex][fiberIndex];
        }

        /// <summary>
        /// Gets whether output mapping data has been collected for a cable number and fiber number.
        /// </summary>
        public bool GetOutputMappingDataCollected(int cable, int fiber)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress("get whether output mapping data has been collected");
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress("get whether output mapping data has been collected");
            deviceExceptionDelegate.ThrowExceptionIfMultiCableMappingNotInProgress("get whether output mapping data has been collected");
            deviceExceptionDelegate.ThrowExceptionIfCableOutOfRange(cable, cables.Count());
            deviceExceptionDelegate.ThrowExceptionIfFiberOutOfRange(cable, fiber, cables[cable - 1].NumberOfFibers);

            return dataCollected[cable - 1][fiber - 1];
        }

        /// <summary>
        /// Gets output mapping images for a channel.
        /// </summary>
        public IReadOnlyList<Mat> GetOutputMappingImages(int channel)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress("get output mapping images");
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress("get output mapping images");
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingChannelOutOfRange(channel, CalculateTotalNumberOfFibers());

            // Calls the public overload, which repeats the state and range checks before reading
            // the flag.
            if (!GetOutputMappingDataCollected(channel))
            {
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("Cannot get output mapping images. Output mapping data has not been collected for channel {0}.", channel));
            }

            var images = new List<Mat>();

            // Generate one mat with a 1080p resolution and a monochrome bit depth.
            images.Add(new Mat(new Size(1920, 1080), MatType.CV_8UC1, new Scalar(0)));

            return images;
        }

        /// <summary>
        /// Gets output mapping images for a cable and fiber.
        /// </summary>
        public IReadOnlyList<Mat> GetOutputMappingImages(int cable, int fiber)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress("get output mapping images");
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress("get output mapping images");
            deviceExceptionDelegate.ThrowExceptionIfMultiCableMappingNotInProgress("get output mapping images");
            deviceExceptionDelegate.ThrowExceptionIfCableOutOfRange(cable, cables.Count());
            deviceExceptionDelegate.ThrowExceptionIfFiberOutOfRange(cable, fiber, cables[cable - 1].NumberOfFibers);

            // Images are only returned for outputs whose data has already been collected through
            // CollectOutputMappingDataAsync.
            if (!GetOutputMappingDataCollected(cable, fiber))
            {
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("Cannot get output mapping images. Output mapping data has not been collected for cable {0} fiber {1}.", cable, fiber));
            }

            var images = new List<Mat>();

            // Generate one mat with a 1080p resolution and a monochrome bit depth.
            images.Add(new Mat(new Size(1920, 1080), MatType.CV_8UC1, new Scalar(0)));

            return images;
        }

        /// <summary>
        /// Collects output mapping data for a channel.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<bool> CollectOutputMappingDataAsync(int channel, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress("collect output mapping data");
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress("collect output mapping data");
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingChannelOutOfRange(channel, CalculateTotalNumberOfFibers());

            // Pretend to do some processing time.
            await Task.Delay(50);

            // Uses the same 1-based-to-index conversion as GetOutputMappingDataCollected(int), so
            // a channel marked here reads back as collected there.
            var (cableIndex, fiberIndex) = ConvertChannelIndexToCableIndexAndFiberIndex(channel - 1);

            // The output is marked collected even when its configured mapping is null. The return
            // value only reports whether that fiber has a mapped channel.
            dataCollected[cableIndex][fiberIndex] = true;

            // The mappings for each cable must have at least as many entries as that cable has
            // fibers, or this indexer throws.
            return mappings[cableIndex][fiberIndex].HasValue;
        }

        /// <summary>
        /// Collects output mapping data for a cable number and fiber number.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<bool> CollectOutputMappingDataAsync(int cable, int fiber, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress("collect output mapping data");
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress("collect output mapping data");
            deviceExceptionDelegate.ThrowExceptionIfMultiCableMappingNotInProgress("collect output mapping data");
            deviceExceptionDelegate.ThrowExceptionIfCableOutOfRange(cable, cables.Count());
            deviceExceptionDelegate.ThrowExceptionIfFiberOutOfRange(cable, fiber, cables[cable - 1].NumberOfFibers);

            // Pretend to do some processing time.
            await Task.Delay(50);

            // Cable and fiber are both 1-based here, so they are shifted to zero-based indices
            // into the per-cable arrays.
            dataCollected[cable - 1][fiber - 1] = true;

            return mappings[cable - 1][fiber - 1].HasValue;
        }

        /// <summary>
        /// Configures polarity mapping failures.
        /// </summary>
        public void ConfigureFailureChance(int failureChance)
        {
            simulatedPolarityMeterDelegate.ConfigureFailureChance(failureChance);
        }

        /// <summary>
        /// Configures the polarity mapping for the polarity meter (mapped by number of mapped ports).
        /// </summary>
        public void ConfigureMapping(IEnumerable<int?> mapping)
        {
            // A single mapping is treated as a one-cable configuration.
            ConfigureMappings(new List<IEnumerable<int?>> { mapping });
        }

        /// <summary>
        /// Configures the polarity mappings for the polarity meter using an array of cables (mapped by number of mapped ports).
        /// </summary>
        public void ConfigureMappings(IEnumerable<IEnumerable<int?>> mappings)
        {
            // Every mapping passes through the meter's ConfigureMapping before any is stored. If
            // that call throws for one cable, this.mappings keeps its previous value.
            foreach (var mapping in mappings)
            {
                simulatedPolarityMeterDelegate.ConfigureMapping(mapping);
            }

            // Each inner sequence is copied into its own list. Later changes to the caller's
            // sequences don't reach the stored mappings, and deferred sequences are enumerated
            // now.
            this.mappings = mappings.Select(mapping => mapping.ToList()).ToList();

            // The meter is left holding the first cable's mapping, which is what PolarityMapping
            // reports. An empty outer sequence makes First throw InvalidOperationException after
            // the empty list has already been stored.
            simulatedPolarityMeterDelegate.ConfigureMapping(this.mappings.First());
        }

        /// <summary>
        /// Disposes the current instance.
        /// </summary>
        public void Dispose()
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Disposes the current instance.
        /// </summary>
        public void Dispose(bool disposeSubdevices)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Gets the device timeout.
        /// </summary>
        public ETimeout GetTimeout()
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Sets the device timeout.
        /// </summary>
        public void SetTimeout(ETimeout timeout)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Sets the network address for the device to use DHCP.
        /// This will reboot the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task EnableDHCPAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Ends polarity mapping.
        /// </summary>
        [GenerateSyncMethod]
        public Task EndMappingPolarityAsync()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress("finish mapping polarity");
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress("finish mapping polarity");

            // Ending a mapping only clears the flags. The cables and collection arrays are kept
            // until the next start replaces them.
            mappingInProgress = false;
            segmentedMappingInProgress = false;
            multiCableMappingInProgress = false;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the network gateway address for the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task<IPAddress> GetGatewayAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Gets the network hostname for the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task<string> GetHostnameAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Gets the interaction mode of the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task<EInteractionMode> GetInteractionModeAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Gets the network address for the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task<IPAddress> GetIPAddressAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Gets the current camera mode.
        /// </summary>
        public ECameraMode GetCameraMode()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            return cameraSettings.Mode;
        }

        /// <summary>
        /// Gets the current custom camera settings.
        /// </summary>
        public LegacyCustomCameraSettings GetCustomCameraSettings()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            return cameraSettings.CustomSettings;
        }

        /// <summary>
        /// Gets the current loss compensation value.
        /// </summary>
        public int GetLossCompensation()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            return cameraSettings.LossCompensation;
        }

        /// <summary>
        /// Gets whether or not mapping is in progress.
        /// </summary>
        public bool GetMappingInProgress()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            return mappingInProgress;
        }

        /// <summary>
        /// Gets the mapping mode of the polarity tester.
        /// </summary>
        public EMappingMode GetMappingMode()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            return mappingMode;
        }

        /// <summary>
        /// Gets the mapping sensitivity of the polarity tester.
        /// </summary>
        public EMappingSensitivity GetMappingSensitivity()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            return mappingSensitivity;
        }

        /// <summary>
        /// Gets the network subnet prefix length for the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task<int> GetSubnetPrefixLengthAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Initializes the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task InitializeAsync()
        {
            rdpCore.RefreshCore();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Maps output for a channel.
        /// </summary>
        [GenerateSyncMethod]
        public Task<int?> MapOutputAsync(int channel, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Map output"));

            return Task.FromResult<int?>(default);
        }

        /// <summary>
        /// Maps polarity asynchronously.
        /// </summary>
        [GenerateSyncMethod]
        public Task<IReadOnlyList<int?>> MapPolarityAsync(int numberOfChannels, IEnumerable<int?> expectedMapping, CancellationToken cancellationToken = default)
        {
            // The expected mapping is not used. The call behaves exactly like the overload without
            // it.
            return MapPolarityAsync(numberOfChannels, cancellationToken);
        }

        /// <summary>
        /// Maps polarity asynchronously.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<IReadOnlyList<int?>> MapPolarityAsync(int numberOfChannels, CancellationToken cancellationToken = default)
        {
            // The simulated mapping time shrinks by 50 ms per channel. For example, 12 channels
            // give 2500 - 600 = 1900 ms, and 60 channels take the zero branch. The duration is set
            // before the initialization check, so it changes even when the call then throws.
            if ((2500 - (numberOfChannels * 50)) < 0)
            {
                simulatedPolarityMeterDelegate.ConfigurePolarityMappingDuration(0);
            }
            else
            {
                simulatedPolarityMeterDelegate.ConfigurePolarityMappingDuration(2500 - (numberOfChannels * 50));
            }

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // The core decides whether a one-shot map is allowed. That check comes after the
            // duration is set but before any simulated work starts.
            deviceExceptionDelegate.ThrowExceptionIfMapPolarityOperationNotSupported(rdpCore.SupportsMapPolarityOperation);

            // The mapping result comes from the meter delegate. The image-collection steps that
            // follow only exercise the core and do not change the result.
            var results = await simulatedPolarityMeterDelegate.MapPolarityAsync(numberOfChannels, cancellationToken);

            await rdpCore.InitializeImageCollectionAsync(cancellationToken);

            // Outputs are prepared 1-based and in order, between image-collection initialize and
            // cleanup.
            for (int i = 0; i < numberOfChannels; i++)
            {
                // Don't check the mapping results since we can't tell if the camera captured a connector with lens washing.
                await rdpCore.PrepareOutputForImageCollectionAsync(i + 1, cancellationToken);
            }

            await rdpCore.CleanupImageCollectionAsync(cancellationToken);


            return results;
        }

        /// <summary>
        /// Pings the device and returns whether or not the operation was successful.
        /// </summary>
        [GenerateSyncMethod]
        public Task<bool> PingAsync()
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Processes mapping data.
        /// </summary>
        public IReadOnlyList<int?> ProcessMappingData(IEnumerable<int?> expectedMapping = null)
        {
            var actualMapping = new List<int?>();

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress("process mapping data");
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress("process mapping data");

            // Every output of every cable must have been collected first. A single missing fiber
            // rejects the whole call before any mapping is generated.
            if (dataCollected.Any(cableDataCollected => cableDataCollected.Any(fiberDataCollected => !fiberDataCollected)))
            {
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("Cannot process mapping data. Data is missing for one or more outputs."));
            }

            // Same duration rule as MapPolarityAsync, but based on the fiber total across all
            // cables. For example, 12 + 8 fibers give 2500 - 1000 = 1500 ms.
            var totalNumberOfFibers = CalculateTotalNumberOfFibers();
            if ((2500 - (totalNumberOfFibers * 50)) < 0)
            {
                simulatedPolarityMeterDelegate.ConfigurePolarityMappingDuration(0);
            }
            else
            {
                simulatedPolarityMeterDelegate.ConfigurePolarityMappingDuration(2500 - (totalNumberOfFibers * 50));
            }

            try
            {
                // Each cable's mapping is loaded into the meter in turn, and the generated results
                // are appended in cable order. Each mapped channel is shifted by the cable's
                // Offset, while a null entry stays null. For example, with an offset of 12, mapped
                // channel 3 becomes 15.
                for (int i = 0; i < cables.Count(); ++i)
                {
                    simulatedPolarityMeterDelegate.ConfigureMapping(mappings[i]);

                    actualMapping.AddRange(simulatedPolarityMeterDelegate.GeneratePolarityMapping(cables[i].NumberOfFibers).Select(mappedChannel => mappedChannel + cables[i].Offset));
                }
            }
            finally
            {
                // The meter is always restored to the first cable's mapping, even if generation
                // throws. PolarityMapping then stays consistent with ConfigureMappings.
                simulatedPolarityMeterDelegate.ConfigureMapping(mappings.First());
            }

            return actualMapping;
        }

        /// <summary>
        /// Processes mapping data for a cable.
        /// </summary>
        public IReadOnlyList<int?> ProcessMappingData(int cable, IEnumerable<int?> expectedMapping = null)
        {
            // Cables are 1-based. The index is only used after the range check below.
            var cableIndex = cable - 1;

            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfMappingNotInProgress("process mapping data");
            deviceExceptionDelegate.ThrowExceptionIfSegmentedMappingNotInProgress("process mapping data");
            deviceExceptionDelegate.ThrowExceptionIfMultiCableMappingNotInProgress("process mapping data");
            deviceExceptionDelegate.ThrowExceptionIfCableOutOfRange(cable, cables.Count());

            if (dataCollected[cableIndex].Any(fiberDataCollected => !fiberDataCollected))
            {
                throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("Cannot process mapping data. Data is missing for one or more outputs."));
            }

            // Same duration rule, based on this cable's fiber count alone. For example, 8 fibers
            // give 2100 ms.
            var numberOfFibers = cables[cableIndex].NumberOfFibers;
            if ((2500 - (numberOfFibers * 50)) < 0)
            {
                simulatedPolarityMeterDelegate.ConfigurePolarityMappingDuration(0);
            }
            else
            {
                simulatedPolarityMeterDelegate.ConfigurePolarityMappingDuration(2500 - (numberOfFibers * 50));
            }

            simulatedPolarityMeterDelegate.ConfigureMapping(mappings[cableIndex]);

            try
            {
                // The result is materialized with ToList inside the try, so the Offset projection
                // runs while this cable's mapping is still loaded in the meter.
                return simulatedPolarityMeterDelegate.GeneratePolarityMapping(numberOfFibers).Select(mappedChannel => mappedChannel + cables[cableIndex].Offset).ToList();
            }
            finally
            {
                // Restores the first cable's mapping once this cable's result has been built.
                simulatedPolarityMeterDelegate.ConfigureMapping(mappings.First());
            }
        }

        /// <summary>
        /// Sends an SCPI query to the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task<string> QueryAsync(string command, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Reads a response from the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task<string> ReadAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Refreshes the device configuration. This must be called if the device is reset or the configuration is modified using SCPI commands.
        /// </summary>
        [GenerateSyncMethod]
        public Task RefreshAsync()
        {
            rdpCore.RefreshCore();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Resets the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task ResetAsync()
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Sets the network gateway address for the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task SetGatewayAsync(IPAddress address, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Sets the network hostname for the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task SetHostnameAsync(string hostname, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Sets the interaction mode of the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task SetInteractionModeAsync(EInteractionMode interactionMode, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Sets the network address for the device.
        /// This will reboot the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task SetIPAddressAsync(IPAddress address, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Sets the camera mode.
        /// </summary>
        [GenerateSyncMethod]
        public Task SetCameraModeAsync(ECameraMode mode)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            cameraSettings.Mode = mode;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the camera mode to custom using the provided input parameters.
        /// </summary>
        [GenerateSyncMethod]
        public Task SetCustomCameraSettingsAsync(int gain, int exposure)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // Gain must be 0 to 480 inclusive. The message treats a unit as a tenth of a dB, so
            // 480 means 48 dB.
            if (gain < 0 || gain > 480)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid {0} custom gain. Gain must be between 0 (0dB) and 480 (48dB). Gain: {1}.", parentDevice.Name, gain));
            }

            // Exposure must be -16 to 5 inclusive. Both values are checked before either is
            // written, so a rejected call leaves the camera settings unchanged.
            if (exposure < -16 || exposure > 5)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid {0} custom exposure. Exposure must be between -16 (~15µs) and 5 (32s). Exposure: {1}.", parentDevice.Name, exposure));
            }

            cameraSettings.CustomSettings.Gain = gain;
            cameraSettings.CustomSettings.Exposure = exposure;

            // Storing custom values also switches the mode to Custom.
            cameraSettings.Mode = ECameraMode.Custom;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the poler input power value.
        /// </summary>
        [GenerateSyncMethod]
        public Task SetLossCompensationAsync(int inputPower)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // Input power is stored as a positive magnitude, 0 to 22. Per the message, 22 stands
            // for -22 dBm.
            if (inputPower < 0 || inputPower > 22)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid {0} loss compensation. Input power must be between 0dBm and -22dBm. Input Power: {1}.", parentDevice.Name, inputPower));
            }

            cameraSettings.LossCompensation = inputPower;

            // Setting loss compensation switches the camera mode as well.
            cameraSettings.Mode = ECameraMode.LossCompensation;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the mapping mode of the polarity tester.
        /// </summary>
        public void SetMappingMode(EMappingMode mappingMode)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            this.mappingMode = mappingMode;
        }

        /// <summary>
        /// Sets the mapping sensitivity of the polarity tester.
        /// </summary>
        public void SetMappingSensitivity(EMappingSensitivity mappingSensitivity)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            this.mappingSensitivity = mappingSensitivity;
        }

        /// <summary>
        /// Sets the network subnet prefix length for the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task SetSubnetPrefixLengthAsync(int prefixLength, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Starts mapping polarity.
        /// </summary>
        [GenerateSyncMethod]
        public Task StartMappingPolarityAsync(int numberOfChannels)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Only one mapping session may be active at a time. EndMappingPolarityAsync must run
            // before starting another.
            deviceExceptionDelegate.ThrowExceptionIfMappingInProgress("start mapping polarity");
            deviceExceptionDelegate.ThrowExceptionIfPTMNumberOfChannelsOutOfRange(numberOfChannels);

            mappingInProgress = true;
            segmentedMappingInProgress = true;

            // A plain channel count is modelled as one cable with offset 0, so channel numbers and
            // fiber numbers match.
            cables = new List<CableInformation>
            {
                new CableInformation(numberOfChannels, 0)
            };

            // A new flag array replaces any earlier one, so no output counts as collected at the
            // start.
            dataCollected = new List<bool[]>
            {
                new bool[numberOfChannels]
            };
            for (int i = 0; i < dataCollected[0].Length; ++i)
            {
                dataCollected[0][i] = false;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Starts mapping polarity for an array of cables.
        /// </summary>
        [GenerateSyncMethod]
        public Task StartMappingPolarityAsync(IEnumerable<CableInformation> cables)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfMappingInProgress("start mapping polarity");

            this.cables = cables.ToList();

            // Cables are reported 1-based in the validation errors. Fiber counts and offsets are
            // checked for every cable before the session begins.
            for (var i = 0; i < cables.Count(); i++)
            {
                deviceExceptionDelegate.ThrowExceptionIfCableNumberOfFibersOutOfRange(i + 1, this.cables[i].NumberOfFibers);
                deviceExceptionDelegate.ThrowExceptionIfCableOffsetIsLessThanZero(i + 1, this.cables[i].Offset);
            }

            // ConfigureMappings must already have supplied at least one mapping per cable. Extra
            // mappings are allowed and ignored.
            if (cables.Count() > mappings.Count())
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("{0} polarity mapping operation number of cables is greater than the configured number of cable mappings. Number of Cables: {1}. Number of Mappings: {2}.", parentDevice.Name, cables.Count(), mappings.Count()));
            }

            // The in-progress flags are set only after all validation passes, so a rejected start
            // leaves no session open.
            mappingInProgress = true;
            segmentedMappingInProgress = true;
            multiCableMappingInProgress = true;

            // One flag array is built per cable, sized to that cable's fiber count.
            // CalculateTotalNumberOfFibers sums these sizes.
            dataCollected = new List<bool[]>();
            foreach (var cable in cables)
            {
                var dataCollectedForCable = new bool[cable.NumberOfFibers];

                for (int i = 0; i < dataCollectedForCable.Length; ++i)
                {
                    dataCollectedForCable[i] = false;
                }

                dataCollected.Add(dataCollectedForCable);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Turns off the laser.
        /// </summary>
        [GenerateSyncMethod]
        public Task TurnOffLaserAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException("Turn off laser");

            return Task.CompletedTask;
        }

        /// <summary>
        /// Turns on flashing VFL mode.
        /// </summary>
        [GenerateSyncMethod]
        public Task TurnOnFlashingVFLModeAsync(int channel, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException("Turn on flashing VFL mode");

            return Task.CompletedTask;
        }

        /// <summary>
        /// Turns on VFL mode.
        /// </summary>
        [GenerateSyncMethod]
        public Task TurnOnVFLModeAsync(int channel, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException("Turn on VFL mode");

            return Task.CompletedTask;
        }

        /// <summary>
        /// Uninitializes the device.
        /// </summary>
        public void Uninitialize()
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Uninitializes the device.
        /// </summary>
        public void Uninitialize(bool uninitializeSubdevices)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        /// <summary>
        /// Sends an SCPI command to the device.
        /// </summary>
        [GenerateSyncMethod]
        public Task WriteAsync(string command, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException($"This is not supported for the simulated RD-P delegate.");
        }

        // Converts the provided channel index to a cable index and fiber index.
        private (int cableIndex, int fiberIndex) ConvertChannelIndexToCableIndexAndFiberIndex(int channelIndex)
        {
            // Walks the cables in order, subtracting each cable's fiber count until the index
            // falls inside one cable. For example, with cables of 12 and 8 fibers, index 14 skips
            // the first 12 and gives (cable 1, fiber 2), both zero-based. The index must be below
            // the total fiber count, or the loop runs past the last cable and the list indexer
            // throws.
            int cableIndex = 0;
            while (channelIndex >= cables[cableIndex].NumberOfFibers)
            {
                channelIndex -= cables[cableIndex].NumberOfFibers;
                ++cableIndex;
            }

            return (cableIndex, channelIndex);
        }

        // Calculates the total number of fibers.
        private int CalculateTotalNumberOfFibers()
        {
            // The total comes from the collection arrays rather than the cable list. Both are
            // built together when a mapping session starts, so they have the same shape.
            return dataCollected.Sum(cableDataCollected => cableDataCollected.Length);
        }
    }
}
