using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Devices.Modular.Modules.Power;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Power
{
    /// <summary>
    /// CYBEVEL optical power meter: a modular instrument whose modules are its detectors. Detector
    /// <c>d</c> is <c>Detectors[d]</c>, the module in slot <c>d</c> (<c>:MOD{d}</c>, <c>:Sense{d}</c>),
    /// counted from 0 as on the other modular instruments. Detector members check initialization and
    /// the detector number, then hand the call to that module; the "All" members go through every
    /// module in slot order.
    /// </summary>
    /// <remarks>
    /// Sync twins of the members marked GenerateSyncMethod are generated; Initialize and Refresh are
    /// written by hand and must be kept in step with their async versions.
    /// </remarks>
    [GenerateSyncMethods]
    public partial class OPM : CybevelDevice, IOPM
    {
        /// <summary>
        /// The detectors read by the last refresh, in slot order; replaced only when a refresh has
        /// read every module.
        /// </summary>
        private List<IOPMModule> modules = new();

        private readonly ModuleControllerDelegate moduleControllerDelegate;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        private readonly InitializationTimeoutConfigurer timeoutConfigurer;
        private readonly ModuleFactory moduleFactory;

        /// <summary>
        /// Creates the meter on a connection; nothing is sent until it is initialized.
        /// </summary>
        internal OPM(IConnection connection, string serialNumber, ICatalogProvider catalogProvider, Version? firmwareVersion = null)
            : base(connection, serialNumber, firmwareVersion, catalogProvider)
        {
            this.moduleControllerDelegate = new ModuleControllerDelegate(this, connection, catalogProvider);
            this.deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
            this.timeoutConfigurer = new InitializationTimeoutConfigurer(connection);
            this.moduleFactory = new ModuleFactory(catalogProvider);
        }

        /// <inheritdoc />
        public override string Name => "OPM";

        /// <summary>
        /// Always OPM200 once initialized; the instrument is not asked for its model.
        /// </summary>
        public EOPMModel Model
        {
            get
            {
                this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return EOPMModel.OPM200;
            }
        }

        /// <inheritdoc />
        public IReadOnlyList<IOPMModule> Detectors
        {
            get
            {
                this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return this.modules;
            }
        }

        /// <inheritdoc />
        IReadOnlyList<IModule> IDetectorDevice.Detectors => this.Detectors;

        /// <inheritdoc />
        public IReadOnlyList<IModule> Modules => this.Detectors;

        /// <inheritdoc />
        public int NumberOfDetectors => this.Detectors.Count;

        /// <inheritdoc />
        public int NumberOfModules => this.Detectors.Count;

        #region Lifecycle

        /// <inheritdoc />
        [GenerateSyncMethod]
        public override async Task InitializeAsync()
        {
            // Initialization may take longer than normal commands; the usual timeout comes back
            // whether or not it succeeds.
            this.timeoutConfigurer.ConfigureInitiailizationTimeout((int)ETimeout.Initialization_2_5s);
            try
            {
                await base.InitializeAsync();
                // Set before refreshing because RefreshAsync throws while uninitialized; cleared
                // again if the refresh fails.
                this.IsInitialized = true;
                await this.RefreshAsync();
            }
            catch (Exception)
            {
                this.IsInitialized = false;
                throw;
            }
            finally
            {
                this.timeoutConfigurer.RestoreTimeout();
            }
        }

        /// <inheritdoc />
        public override void Uninitialize() => base.Uninitialize();

        /// <inheritdoc />
        [GenerateSyncMethod]
        public override async Task RefreshAsync()
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            var numberOfModules = await this.moduleControllerDelegate.GetNumberOfModulesAsync();
            var detectors = new List<IOPMModule>();
            for (int i = 0; i < numberOfModules; i++)
            {
                var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                    this,
                    $":MOD{i}:INFO?{Environment.NewLine}",
                    this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving detector {1} information.", this.Name, i));
                detectors.Add(this.moduleFactory.CreateOPMModule(this, i, response, this.connection, true));
            }

            this.modules = detectors;
            this.IsInitialized = true;
        }

        /// <summary>
        /// Blocking twin of <see cref="InitializeAsync"/>, with the same timeout handling and the
        /// same rollback of IsInitialized on failure.
        /// </summary>
        public override void Initialize()
        {
            this.timeoutConfigurer.ConfigureInitiailizationTimeout((int)ETimeout.Initialization_2_5s);
            try
            {
                base.Initialize();
                this.IsInitialized = true;
                this.Refresh();
            }
            catch (Exception)
            {
                this.IsInitialized = false;
                throw;
            }
            finally
            {
                this.timeoutConfigurer.RestoreTimeout();
            }
        }

        /// <summary>
        /// Blocking twin of <see cref="RefreshAsync"/>; keep the queries and the module order the
        /// same in both.
        /// </summary>
        public override void Refresh()
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            var numberOfModules = this.moduleControllerDelegate.GetNumberOfModules();
            var detectors = new List<IOPMModule>();
            for (int i = 0; i < numberOfModules; i++)
            {
                var response = this.connection.QueryOrThrowDeviceTimeoutException(
                    this,
                    $":MOD{i}:INFO?{Environment.NewLine}",
                    this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving detector {1} information.", this.Name, i));
                detectors.Add(this.moduleFactory.CreateOPMModule(this, i, response, this.connection, true));
            }

            this.modules = detectors;
            this.IsInitialized = true;
        }

        #endregion

        #region Detector settings

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<int> GetDetectorWavelengthAsync(int detector, CancellationToken cancellationToken = default)
            => this.Detector(detector).GetWavelengthAsync(cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetDetectorWavelengthAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
            => this.Detector(detector).SetWavelengthAsync(wavelength, cancellationToken);

        /// <summary>
        /// Sets every detector's wavelength. The wavelength is checked against every detector's
        /// range before any is changed.
        /// </summary>
        /// <param name="wavelength">The wavelength, in nanometers.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        [GenerateSyncMethod]
        public async Task SetAllDetectorWavelengthsAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            foreach (var module in this.Detectors)
                this.deviceExceptionDelegate.ThrowExceptionIfModuleWavelengthOutOfRange(module, wavelength, true);
            foreach (var module in this.Detectors)
                await module.SetWavelengthAsync(wavelength, cancellationToken);
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<EResolution> GetDetectorResolutionAsync(int detector, CancellationToken cancellationToken = default)
            => this.Detector(detector).GetResolutionAsync(cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetDetectorResolutionAsync(int detector, EResolution resolution, CancellationToken cancellationToken = default)
            => this.Detector(detector).SetResolutionAsync(resolution, cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task SetAllDetectorResolutionsAsync(EResolution resolution, CancellationToken cancellationToken = default)
        {
            foreach (var module in this.Detectors)
                await module.SetResolutionAsync(resolution, cancellationToken);
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> GetDetectorAveragingTimeAsync(int detector, CancellationToken cancellationToken = default)
            => this.Detector(detector).GetAveragingTimeAsync(cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetDetectorAveragingTimeAsync(int detector, double averagingTime, CancellationToken cancellationToken = default)
            => this.Detector(detector).SetAveragingTimeAsync(averagingTime, cancellationToken);

        /// <summary>
        /// Sets every detector's averaging time. The time is checked against every detector's
        /// limits before any is changed.
        /// </summary>
        /// <param name="averagingTime">The averaging time, in milliseconds.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        [GenerateSyncMethod]
        public async Task SetAllDetectorAveragingTimesAsync(double averagingTime, CancellationToken cancellationToken = default)
        {
            foreach (var module in this.Detectors)
                this.deviceExceptionDelegate.ThrowExceptionIfModuleAveragingTimeOutOfRange(module, averagingTime, true);
            foreach (var module in this.Detectors)
                await module.SetAveragingTimeAsync(averagingTime, cancellationToken);
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<EReadingMode> GetDetectorReadingModeAsync(int detector, CancellationToken cancellationToken = default)
            => this.Detector(detector).GetReadingModeAsync(cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetDetectorReadingModeAsync(int detector, EReadingMode readingMode, CancellationToken cancellationToken = default)
            => this.Detector(detector).SetReadingModeAsync(readingMode, cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task SetAllDetectorReadingModesAsync(EReadingMode readingMode, CancellationToken cancellationToken = default)
        {
            foreach (var module in this.Detectors)
                await module.SetReadingModeAsync(readingMode, cancellationToken);
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<GainRange> GetDetectorGainRangeAsync(int detector, CancellationToken cancellationToken = default)
            => this.Detector(detector).GetGainRangeAsync(cancellationToken);

        /// <summary>
        /// Sets a detector's gain range (one of <c>Detectors[detector].GainRanges</c>), which turns
        /// its automatic gain ranging off.
        /// </summary>
        /// <param name="detector">The detector index.</param>
        /// <param name="gainRange">The gain range.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        [GenerateSyncMethod]
        public Task SetDetectorGainRangeAsync(int detector, GainRange gainRange, CancellationToken cancellationToken = default)
            => this.Detector(detector).SetGainRangeAsync(gainRange, cancellationToken);

        #endregion

        #region References

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetILReferenceAsync(int detector, double reference, CancellationToken cancellationToken = default)
            => this.Detector(detector).SetILReferenceAsync(reference, cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetILReferenceAsync(int detector, int wavelength, double reference, CancellationToken cancellationToken = default)
            => this.Detector(detector).SetILReferenceAsync(wavelength, reference, cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> GetILReferenceAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
            => this.Detector(detector).GetILReferenceAsync(wavelength, cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReferenceILAsync(int detector, CancellationToken cancellationToken = default)
            => this.ReferenceILAsync(detector, false, cancellationToken);

        /// <summary>
        /// Takes the reference on a detector; when <paramref name="applyReferenceToAllDetectors"/>
        /// is set, the same reference is then set on every other detector.
        /// </summary>
        /// <param name="detector">The detector index.</param>
        /// <param name="applyReferenceToAllDetectors">Whether to apply the reference to all detectors.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The reference taken on <paramref name="detector"/>, in dBm.</returns>
        [GenerateSyncMethod]
        public async Task<double> ReferenceILAsync(int detector, bool applyReferenceToAllDetectors, CancellationToken cancellationToken = default)
        {
            var reference = await this.Detector(detector).ReferenceILAsync(cancellationToken);
            if (applyReferenceToAllDetectors)
            {
                for (int other = 0; other < this.Detectors.Count; other++)
                {
                    if (other != detector)
                        await this.Detectors[other].SetILReferenceAsync(reference, cancellationToken);
                }
            }

            return reference;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReferenceILAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
            => this.ReferenceILAsync(detector, wavelength, false, cancellationToken);

        /// <summary>
        /// Takes the reference on a detector at a wavelength; when
        /// <paramref name="applyReferenceToAllDetectors"/> is set, the same reference is then set on
        /// every other detector at that wavelength.
        /// </summary>
        /// <param name="detector">The detector index.</param>
        /// <param name="wavelength">The wavelength, in nanometers.</param>
        /// <param name="applyReferenceToAllDetectors">Whether to apply the reference to all detectors.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The reference taken on <paramref name="detector"/>, in dBm.</returns>
        [GenerateSyncMethod]
        public async Task<double> ReferenceILAsync(int detector, int wavelength, bool applyReferenceToAllDetectors, CancellationToken cancellationToken = default)
        {
            var reference = await this.Detector(detector).ReferenceILAsync(wavelength, cancellationToken);
            if (applyReferenceToAllDetectors)
            {
                for (int other = 0; other < this.Detectors.Count; other++)
                {
                    if (other != detector)
                        await this.Detectors[other].SetILReferenceAsync(wavelength, reference, cancellationToken);
                }
            }

            return reference;
        }

        #endregion

        #region Readings

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadDetectorAsync(int detector, CancellationToken cancellationToken = default)
            => this.Detector(detector).ReadAsync(cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadDetectorAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
            => this.Detector(detector).ReadAsync(wavelength, cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadILAsync(int detector, CancellationToken cancellationToken = default)
            => this.Detector(detector).ReadILAsync(cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadILAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
            => this.Detector(detector).ReadILAsync(wavelength, cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadPowerAsync(int detector, CancellationToken cancellationToken = default)
            => this.Detector(detector).ReadPowerAsync(cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
            => this.Detector(detector).ReadPowerAsync(wavelength, cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadPowerInWattsAsync(int detector, CancellationToken cancellationToken = default)
            => this.Detector(detector).ReadPowerInWattsAsync(cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<double> ReadPowerInWattsAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
            => this.Detector(detector).ReadPowerInWattsAsync(wavelength, cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<List<double>> ReadAllDetectorsAsync(CancellationToken cancellationToken = default)
        {
            var readings = new List<double>();
            foreach (var module in this.Detectors)
                readings.Add(await module.ReadAsync(cancellationToken));
            return readings;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<List<double>> ReadAllDetectorsAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            var readings = new List<double>();
            foreach (var module in this.Detectors)
                readings.Add(await module.ReadAsync(wavelength, cancellationToken));
            return readings;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<List<double>> ReadAllPowersAsync(CancellationToken cancellationToken = default)
        {
            var powers = new List<double>();
            foreach (var module in this.Detectors)
                powers.Add(await module.ReadPowerAsync(cancellationToken));
            return powers;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<List<double>> ReadAllPowersAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            var powers = new List<double>();
            foreach (var module in this.Detectors)
                powers.Add(await module.ReadPowerAsync(wavelength, cancellationToken));
            return powers;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<List<double>> ReadAllPowersInWattsAsync(CancellationToken cancellationToken = default)
        {
            var powers = new List<double>();
            foreach (var module in this.Detectors)
                powers.Add(await module.ReadPowerInWattsAsync(cancellationToken));
            return powers;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<List<double>> ReadAllPowersInWattsAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            var powers = new List<double>();
            foreach (var module in this.Detectors)
                powers.Add(await module.ReadPowerInWattsAsync(wavelength, cancellationToken));
            return powers;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<List<double>> ReadAllILsAsync(CancellationToken cancellationToken = default)
        {
            var ils = new List<double>();
            foreach (var module in this.Detectors)
                ils.Add(await module.ReadILAsync(cancellationToken));
            return ils;
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task<List<double>> ReadAllILsAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            var ils = new List<double>();
            foreach (var module in this.Detectors)
                ils.Add(await module.ReadILAsync(wavelength, cancellationToken));
            return ils;
        }

        #endregion

        #region Logging and dark

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<IReadOnlyList<double>> LogDetectorAsync(int detector, int numberOfPoints, GainRange gainRange, double averagingTime, ETriggerEdge triggerEdge, ETriggerBehaviourMode triggerBehaviourMode, CancellationToken cancellationToken = default)
            => this.Detector(detector).LogDetectorAsync(numberOfPoints, gainRange, averagingTime, triggerEdge, triggerBehaviourMode, cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<IReadOnlyList<double>> LogDetectorAsync(int detector, int numberOfPoints, int wavelength, GainRange gainRange, double averagingTime, ETriggerEdge triggerEdge, ETriggerBehaviourMode triggerBehaviourMode, CancellationToken cancellationToken = default)
            => this.Detector(detector).LogDetectorAsync(numberOfPoints, wavelength, gainRange, averagingTime, triggerEdge, triggerBehaviourMode, cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SendDetectorSoftwareTriggerAsync(int detector, CancellationToken cancellationToken = default)
            => this.Detector(detector).SendSoftwareTriggerAsync(cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task DarkDetectorAsync(int detector, CancellationToken cancellationToken = default)
            => this.Detector(detector).DarkAsync(cancellationToken);

        /// <inheritdoc />
        [GenerateSyncMethod]
        public async Task DarkAllDetectorsAsync(CancellationToken cancellationToken = default)
        {
            foreach (var module in this.Detectors)
                await module.DarkAsync(cancellationToken);
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<EDarkState> GetDetectorDarkStateAsync(int detector, CancellationToken cancellationToken = default)
            => this.Detector(detector).GetDarkStateAsync(cancellationToken);

        #endregion

        /// <summary>
        /// Checks that the meter is initialized and has the detector, then returns it.
        /// </summary>
        private IOPMModule Detector(int detector)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
            return this.modules[detector];
        }
    }
}
