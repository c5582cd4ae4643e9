using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarity
{
    /// <summary>
    /// Represents a simulated device with <see cref="ISimulatedPolarityMeter"/> capabilities.
    /// </summary>
    [GenerateSyncMethods]
    public class SimulatedPTM : SimulatedCybevelDevice, ISimulatedPolarityMeter, IPTM<EPTMModel>
    {
        #region Instance fields
        /// <summary>
        /// The number of channels in the device.
        /// </summary>
        private int numberOfChannels;

        /// <summary>
        /// The random number generator.
        /// </summary>
        private readonly Random random;

        /// <summary>
        /// The object for the simulated delegation of polarimeter functions.
        /// </summary>
        private readonly SimulatedPolarityMeterDelegate simulatedPolarityMeterDelegate;

        /// <summary>
        /// The object that throws device exceptions.
        /// </summary>
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a simulated PTM.
        /// </summary>
        /// <param name="serialNumber">The serial number of the device.</param>
        /// <param name="numberOfChannels">The number of channels in the simulated PTM.</param>
        /// <param name="catalogProvider">The catalog provider to use.</param>
        /// <param name="firmwareVersion">The firmware version of the device.</param>
        internal SimulatedPTM(string serialNumber, int numberOfChannels, ICatalogProvider catalogProvider, Version? firmwareVersion = null) : base(serialNumber, catalogProvider, firmwareVersion)
        {
            // check below than 1 channels
            if (numberOfChannels < 1)
            {
                // At least one channel is required so the default one-to-one mapping below is
                // never empty.
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid number of channels. The simulated PTM must have 1 or more channels. Number of channels: {0}.", numberOfChannels));
            }

            NumberOfChannels = numberOfChannels;
            simulatedPolarityMeterDelegate = new SimulatedPolarityMeterDelegate(this, catalogProvider);
            deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);

            // create random number generator
            random = new Random();

            // create default polarity mapping
            var defaultPolarityMapping = new List<int?>();
            // The default mapping is straight-through: channel i lands on detector i, e.g. 3
            // channels give 1, 2, 3.
            for (int i = 1; i <= numberOfChannels; ++i)
            {
                defaultPolarityMapping.Add(i);
            }

            // set default parameters
            ConfigureFailureChance(0);
            // This runs while creatingDevice is still true, which lets NumberOfChannels be read
            // before initialization.
            ConfigureMapping(defaultPolarityMapping);
            SetTimeout(ETimeout.Long_20s); // match physical device timeout

            // From here on, reading NumberOfChannels requires the device to be initialized, as
            // with the physical PTM.
            creatingDevice = false;
        }
        #endregion

        /// <inheritdoc />
        public override string Name
        {
            get
            {
                return "PTM";
            }
        }

        /// <inheritdoc />
        public EPTMModel Model
        {
            get
            {
                // check if uninitialized
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                // Note - PTM only has the PTM100 model available
                return EPTMModel.PTM100;
            }
        }

        /// <inheritdoc />
        public int NumberOfChannels
        {
            get
            {
                // check if uninitialized - don't if currently being created (normally, props can only be accessed after construction)
                if (!creatingDevice)
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                }

                return numberOfChannels;
            }
            private set
            {
                numberOfChannels = value;
            }
        }

        /// <inheritdoc />
        public IReadOnlyList<int?> PolarityMapping
        {
            get { return simulatedPolarityMeterDelegate.PolarityMapping; }
        }

        /// <inheritdoc />
        public int FailureChance
        {
            get { return simulatedPolarityMeterDelegate.FailureChance; }
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<int?> MapOutputAsync(int channel, CancellationToken cancellationToken = default)
        {
            return await simulatedPolarityMeterDelegate.MapOutputAsync(channel, cancellationToken);
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<IReadOnlyList<int?>> MapPolarityAsync(int numberOfChannels, CancellationToken cancellationToken = default)
        {
            return await simulatedPolarityMeterDelegate.MapPolarityAsync(numberOfChannels, cancellationToken);
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task TurnOffLaserAsync(CancellationToken cancellationToken = default)
        {
            await simulatedPolarityMeterDelegate.TurnOffLaserAsync(cancellationToken);
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task TurnOnFlashingVFLModeAsync(int channel, CancellationToken cancellationToken = default)
        {
            await simulatedPolarityMeterDelegate.TurnOnFlashingVFLModeAsync(channel, cancellationToken);
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task TurnOnVFLModeAsync(int channel, CancellationToken cancellationToken = default)
        {
            await simulatedPolarityMeterDelegate.TurnOnVFLModeAsync(channel, cancellationToken);
        }

        /// <inheritdoc />
        public void ConfigureMapping(IEnumerable<int?> mapping)
        {
            simulatedPolarityMeterDelegate.ConfigureMapping(mapping);
        }

        /// <inheritdoc />
        public void ConfigureFailureChance(int failureChance)
        {
            simulatedPolarityMeterDelegate.ConfigureFailureChance(failureChance);
        }

        /// <inheritdoc />
        public int? MapOutput(int channel)
        {
            return simulatedPolarityMeterDelegate.MapOutput(channel);
        }

        /// <inheritdoc />
        public IReadOnlyList<int?> MapPolarity(int numberOfChannels)
        {
            return simulatedPolarityMeterDelegate.MapPolarity(numberOfChannels);
        }

        /// <inheritdoc />
        public void TurnOffLaser()
        {
            simulatedPolarityMeterDelegate.TurnOffLaser();
        }

        /// <inheritdoc />
        public void TurnOnFlashingVFLMode(int channel)
        {
            simulatedPolarityMeterDelegate.TurnOnFlashingVFLMode(channel);
        }

        /// <inheritdoc />
        public void TurnOnVFLMode(int channel)
        {
            simulatedPolarityMeterDelegate.TurnOnVFLMode(channel);
        }
    }
}
