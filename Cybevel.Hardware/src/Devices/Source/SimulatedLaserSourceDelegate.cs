/*
 * Simulates a laser source for a parent device that must also be a switch controller.
 * Output-channel changes and queries go to the parent's switch at the stored output switch index.
 * Laser state and power readings are produced locally, after a short fixed delay that mimics
 * device latency. Initialization, wavelength and output checks are handed to a
 * DeviceExceptionDelegate built from the parent. Factory powers are drawn at random once for each
 * output/wavelength pair and then cached, while monitor power is drawn fresh on every read from
 * the range set by ConfigureMonitorPower, which is 0 to 0 until it is called. Identity,
 * connection, timeout and raw-command members throw NotSupportedException.
 */
using Hardware.Generators.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Switching;

namespace Cybevel.Hardware.Devices.Source
{
    [GenerateSyncMethods]
    internal partial class SimulatedLaserSourceDelegate : ISimulatedLaserSourceWithMonitor
    {
        /// <summary>
        /// The same object as parentSwitchController. It is also passed to the
        /// DeviceExceptionDelegate, which runs the guard checks.
        /// </summary>
        private readonly ILaserSource parentDevice;
        /// <summary>
        /// The parent device cast to a switch controller, so output channels are the channels of
        /// one of its switches.
        /// </summary>
        private readonly ISwitchController parentSwitchController;
        private readonly ICatalogProvider catalogProvider;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;

        /// <summary>
        /// Holds at most one entry per output/wavelength pair, so repeated factory-power queries
        /// for a pair return the same values for the life of this delegate.
        /// </summary>
        private readonly List<FactoryPower> factoryPowers;
        /// <summary>
        /// Wavelength of the laser last turned on, or 0 when no laser is on, which is the state at
        /// construction and after TurnOffLaserAsync.
        /// </summary>
        private int activeLaser;
        private readonly Random random;
        /// <summary>
        /// Index of the parent switch that carries the laser outputs. It is 0 unless
        /// SetOutputSwitchIndex changes it.
        /// </summary>
        private int outputSwitchIndex;

        public SimulatedLaserSourceDelegate(ILaserSource parentDevice, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.catalogProvider = catalogProvider;
            deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);

            try
            {
                // A direct cast throws InvalidCastException when the parent lacks
                // ISwitchController. That exception is rethrown as a localized ArgumentException,
                // so construction fails at once rather than on the first channel call.
                parentSwitchController = (ISwitchController)this.parentDevice;
            }
            catch (Exception)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Parent laser source must also be a switch controller."));
            }

            activeLaser = 0;
            factoryPowers = new List<FactoryPower>();
            random = new Random();

            SetOutputSwitchIndex(0);
        }

        public void Dispose()
        {
            //does nothing
        }

        public void SetOutputSwitchIndex(int outputSwitchIndex)
        {
            this.outputSwitchIndex = outputSwitchIndex;
        }

        #region Properties

        public bool SupportsTurningOffLaser
        {
            get => throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        public int NumberOfOutputs
        {
            get => throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        public List<int> Wavelengths
        {
            get => throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        public string Name
        {
            get => throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        public string SerialNumber
        {
            get => throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        public Version FirmwareVersion
        {
            get => throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        public string Address
        {
            get => throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        public bool IsInitialized
        {
            get => throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        /// <summary>
        /// Stays 0 until ConfigureMonitorPower is called. With both bounds at 0, every generated
        /// monitor power is 0.
        /// </summary>
        public double MonitorPowerMin { get; private set; }

        public double MonitorPowerMax { get; private set; }

        #endregion

        #region Device Functions Asynchronous
        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task ChangeOutputChannelAsync(int output, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            deviceExceptionDelegate.ThrowExceptionIfOutputChannelOutOfRange(output);

            // No local channel state is kept. The output number is used directly as the channel of
            // the switch at outputSwitchIndex.
            await parentSwitchController.ChangeSwitchChannelAsync(outputSwitchIndex, output, cancellationToken);
        }

        /// <inheritdoc />
        public void ConfigureMonitorPower(double monitorPowerMin, double monitorPowerMax)
        {
            // Equal bounds are allowed and make every reading constant: with 2 and 2, each read
            // returns 2.
            if (monitorPowerMin > monitorPowerMax)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Monitor power minimum value must be less than monitor power maximum value."));
            }

            MonitorPowerMin = monitorPowerMin;
            MonitorPowerMax = monitorPowerMax;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<int> GetActiveLaserAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // If the token is cancelled during the delay, the call throws before anything is
            // returned.
            await Task.Delay(10, cancellationToken);

            return activeLaser;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<FactoryPowerReading> GetFactoryPowerAsync(int output, int wavelength, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfOutputChannelOutOfRange(output);

            await Task.Delay(10, cancellationToken);

            // Matches on both output and wavelength. Only a miss generates and stores new values.
            var factoryPower = factoryPowers.FirstOrDefault(power => power.Output == output && power.Wavelength == wavelength);
            if (factoryPower == null)
            {
                // Detector power is -1 - 4r with r in [0,1), so it falls in (-5, -1]; r = 0.25
                // gives -2. Monitor power is min + r'(max - min); with min 1, max 3 and r' = 0.5
                // it is 2. The cached entry keeps the range in effect when it was created, so a
                // later ConfigureMonitorPower does not change it.
                factoryPower = new FactoryPower(output, wavelength, -1 + (random.NextDouble() * (-4)), MonitorPowerMin + (random.NextDouble() * (MonitorPowerMax - MonitorPowerMin)));
                factoryPowers.Add(factoryPower);
            }

            // Each call gets a new reading object built from the cached entry's two values.
            return new FactoryPowerReading(factoryPower.DetectorPower, factoryPower.MonitorPower);
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<int> GetOutputChannelAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // The channel is read back from the parent's switch, so it also reflects changes made
            // through the parent directly.
            return await parentSwitchController.GetSwitchChannelAsync(outputSwitchIndex, cancellationToken);
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task InitializeAsync()
        {
            throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        public ETimeout GetTimeout()
        {
            throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        public void SetTimeout(ETimeout timeout)
        {
            throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<bool> PingAsync()
        {
            throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<double> ReadMonitorPowerAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

            // Drawn anew on every call and independent of the factory-power cache and the active
            // laser. The value is computed before the delay, so cancelling during the delay throws
            // and the value is discarded.
            var monitorPower = MonitorPowerMin + (random.NextDouble() * (MonitorPowerMax - MonitorPowerMin));

            await Task.Delay(100, cancellationToken);

            return monitorPower;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task RefreshAsync()
        {
            throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task ResetAsync()
        {
            throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task TurnOffLaserAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // This check comes after the initialization check and before the delay, so a rejected
            // call leaves activeLaser unchanged.
            deviceExceptionDelegate.ThrowExceptionIfTurningOffLaserNotSupported();

            await Task.Delay(10, cancellationToken);

            // Zero marks that no laser is on, which is what GetActiveLaserAsync then returns.
            activeLaser = 0;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task TurnOnLaserAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

            // Cancellation here throws before the assignment, so the previous active laser is
            // kept.
            await Task.Delay(10, cancellationToken);

            // Replaces any previously active wavelength directly, without needing a turn-off
            // first.
            activeLaser = wavelength;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<string> QueryAsync(string command, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task WriteAsync(string command, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<string> ReadAsync(CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }

        public void Uninitialize()
        {
            throw new NotSupportedException("This is not supported for the simulated laser source delegate.");
        }
        #endregion
    }
}
