/*
 * Drives a polarization-and-loss meter that combines a laser source, power meter detectors,
 * optical switches, dark calibration, backreflection readings and a polarization controller behind
 * one device object. Most operations are forwarded to capability delegates that the constructor
 * builds around the same connection, while PDL readings, PDL references and the polarization mode
 * are sent here as text commands whose comma-separated replies are parsed locally. InitializeAsync
 * must run first: it lengthens the connection timeout, runs the base initialization, then
 * RefreshAsync caches wavelengths, detectors, switches, fiber data and the output switch index.
 * Every public property except Name throws until the device is initialized.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Devices.Backreflection;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Devices.InsertionLoss;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarization
{
    [GenerateSyncMethods]
    public partial class PLM : CybevelDevice, IPLM
    {
        #region Fields

        /// <summary>
        /// Supported laser wavelengths from the laser source delegate, filled by RefreshAsync; the
        /// guarded property keeps callers from seeing the value before initialization.
        /// </summary>
        private List<int> wavelengths;
        private int numberOfDetectors;
        /// <summary>
        /// Switch list from the switch controller; RefreshAsync indexes it with the resolved output
        /// switch index, so that index must exist in this list.
        /// </summary>
        private List<DeviceSwitch> switches;
        private IReadOnlyList<DeviceDetector> detectors;
        /// <summary>
        /// Channel count of the switch resolved as the output switch, taken from that switch rather
        /// than queried on its own.
        /// </summary>
        private int numberOfOutputs;
        private FiberInformation fiber;

        /// <summary>
        /// Maps between EPolarizationMode values and the text tokens used in POL:SENS commands and
        /// replies.
        /// </summary>
        private readonly PolarizationModeConverter polarizationModeConverter;
        private readonly PolarizationStateConverter polarizationStateConverter;

        /// <summary>
        /// Each delegate implements one capability family over the shared connection and receives
        /// this device, so the PLM methods below can forward calls to it unchanged.
        /// </summary>
        private readonly CybevelPowerMeterDelegate powerMeterDelegate;
        private readonly GetDetectorsDelegate getDetectorsDelegate;
        private readonly CybevelLaserSourceDelegate laserSourceDelegate;
        private readonly SwitchControllerDelegate switchControllerDelegate;
        private readonly DetectorDeviceDelegate detectorDeviceDelegate;
        private readonly BackreflectionMeterDelegate backreflectionMeterDelegate;
        private readonly GetFiberInformationDelegate getFiberInformationDelegate;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        /// <summary>
        /// Swaps the connection timeout for the duration of InitializeAsync and puts the previous
        /// value back afterwards.
        /// </summary>
        private readonly InitializationTimeoutConfigurer timeoutConfigurer;
        private readonly PolarizationControllerDelegate polarizationControllerDelegate;
        /// <summary>
        /// Chooses which entry of Switches feeds the device outputs; RefreshAsync hands it this
        /// device once the switches are loaded.
        /// </summary>
        private readonly OutputSwitchIndexResolver outputSwitchIndexResolver;

        #endregion

        #region Constructors
        /// <summary>
        /// Builds the helpers only and sends nothing to the device, so the instance stays
        /// uninitialized until InitializeAsync is awaited.
        /// </summary>
        internal PLM(IConnection connection, string serialNumber, ICatalogProvider catalogProvider, Version firmwareVersion = null)
            : base(connection, serialNumber, firmwareVersion, catalogProvider)
        {
            polarizationModeConverter = new PolarizationModeConverter();
            polarizationStateConverter = new PolarizationStateConverter();

            powerMeterDelegate = new CybevelPowerMeterDelegate(this, connection, catalogProvider);
            getDetectorsDelegate = new GetDetectorsDelegate(this, connection, catalogProvider);
            laserSourceDelegate = new CybevelLaserSourceDelegate(this, connection, catalogProvider);
            switchControllerDelegate = new SwitchControllerDelegate(this, connection, catalogProvider);
            // The detector delegate gets its dark command formats here: "{0}" is the format
            // placeholder for a single detector, and the second string is the form used for all
            // detectors at once.
            detectorDeviceDelegate = new DetectorDeviceDelegate(this, connection, "DARK:DET{0}", "DARK:ALL", catalogProvider);
            backreflectionMeterDelegate = new BackreflectionMeterDelegate(this, connection, catalogProvider);
            getFiberInformationDelegate = new GetFiberInformationDelegate(this, connection, catalogProvider);
            deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
            timeoutConfigurer = new InitializationTimeoutConfigurer(connection);
            // The polarization controller delegate is created with a null index and two fixed
            // flags.
            polarizationControllerDelegate = new PolarizationControllerDelegate(this, default(int?), connection, true, false, catalogProvider);
            outputSwitchIndexResolver = new OutputSwitchIndexResolver();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Name is constant and unguarded, so the error and timeout messages below can use it
        /// before initialization.
        /// </summary>
        public override string Name { get { return "PLM"; } }
        /// <summary>
        /// Always reports PLM100, but only once the uninitialized check passes.
        /// </summary>
        public EPLMModel Model
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return EPLMModel.PLM100;
            }
        }

        /// <summary>
        /// Always true after the uninitialized check; TurnOffLaserAsync forwards to the laser
        /// source delegate.
        /// </summary>
        public bool SupportsTurningOffLaser
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return true;
            }
        }

        public int NumberOfDetectors
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return numberOfDetectors;
            }

            private set
            {
                numberOfDetectors = value;
            }
        }

        public IReadOnlyList<DeviceDetector> Detectors
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return detectors;
            }

            private set
            {
                detectors = value;
            }
        }

        /// <summary>
        /// The explicit interface member reads through the public getter, so it also throws before
        /// initialization.
        /// </summary>
        IReadOnlyList<IModule> IDetectorDevice.Detectors => Detectors;

        public int NumberOfOutputs
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return numberOfOutputs;
            }

            private set
            {
                numberOfOutputs = value;
            }
        }

        /// <summary>
        /// Returns the cached list instance itself, the same one RefreshAsync used to compute
        /// NumberOfOutputs.
        /// </summary>
        public List<DeviceSwitch> Switches
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return switches;
            }

            private set
            {
                switches = value;
            }
        }

        public List<int> Wavelengths
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return wavelengths;
            }

            private set
            {
                wavelengths = value;
            }
        }

        public FiberInformation Fiber
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return fiber;
            }

            private set
            {
                fiber = value;
            }
        }
        #endregion

        #region Initialization Methods
        [GenerateSyncMethod]
        public override async Task InitializeAsync()
        {
            // Raises the connection timeout before the base initialization so the slower start-up
            // exchanges are given the longer limit; the enum is cast to pass its numeric value.
            timeoutConfigurer.ConfigureInitiailizationTimeout((int)ETimeout.Initialization_2_5s);

            try
            {
                // A failure here restores the timeout and rethrows before either initialization
                // flag has been touched.
                await base.InitializeAsync();
            }
            catch (Exception)
            {
                timeoutConfigurer.RestoreTimeout();
                throw;
            }

            // Marks the device as initializing before RefreshAsync, whose first step is the
            // uninitialized check.
            IsInitializing = true;
            try
            {
                await RefreshAsync();
                // RefreshAsync has already set IsInitialized; setting it again here pairs it with
                // clearing IsInitializing.
                IsInitialized = true;
                IsInitializing = false;
            }
            catch (Exception)
            {
                // On a failed refresh both flags are cleared, so the guarded properties keep
                // throwing instead of exposing partly refreshed fields.
                IsInitialized = false;
                IsInitializing = false;
                throw;
            }
            finally
            {
                // Runs on both success and failure of the refresh, so the longer initialization
                // timeout never outlives InitializeAsync.
                timeoutConfigurer.RestoreTimeout();
            }
        }

        /// <summary>
        /// Only defers to the base class; the cached wavelengths, detectors, switches and fiber
        /// fields are not cleared here.
        /// </summary>
        public override void Uninitialize()
        {
            base.Uninitialize();
        }

        /// <summary>
        /// Reads the device configuration in a fixed order: wavelengths, detector count, then
        /// detectors for that count, switches, fiber, and finally the output switch, which depends
        /// on the switches already being stored.
        /// </summary>
        [GenerateSyncMethod]
        public override async Task RefreshAsync()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            Wavelengths = await laserSourceDelegate.GetWavelengthsAsync();
            NumberOfDetectors = await powerMeterDelegate.GetNumberOfDetectorsAsync();
            // The detector list is requested for the count fetched just above, so with 4 detectors
            // the delegate is asked for 4.
            Detectors = await getDetectorsDelegate.GetDetectorsAsync(NumberOfDetectors);
            Switches = await switchControllerDelegate.GetSwitchesAsync();
            Fiber = await getFiberInformationDelegate.GetFiberInformationAsync();

            // The resolver gets this device after Switches is set; the laser delegate is told the
            // same index so its output channel operations target that switch.
            int outputSwitchIndex = outputSwitchIndexResolver.DetermineOuputSwitchIndex(this);
            laserSourceDelegate.SetOutputSwitchIndex(outputSwitchIndex);
            // Throws ArgumentOutOfRangeException if the resolved index is outside the switch list;
            // for example, an index of 1 pointing at an 8-channel switch gives NumberOfOutputs 8.
            NumberOfOutputs = Switches[outputSwitchIndex].NumberOfChannels;

            // Also marks the device initialized, so a refresh that completes leaves IsInitialized
            // true even when called outside InitializeAsync.
            IsInitialized = true;
        }
        #endregion

        #region Laser Source Methods

        /// <summary>
        /// The laser source methods below forward directly, leaving argument checks and command
        /// formatting to the laser source delegate.
        /// </summary>
        [GenerateSyncMethod]
        public Task ChangeOutputChannelAsync(int output, CancellationToken cancellationToken = default(CancellationToken)) => laserSourceDelegate.ChangeOutputChannelAsync(output, cancellationToken);


        [GenerateSyncMethod]
        public Task<int> GetActiveLaserAsync(CancellationToken cancellationToken = default(CancellationToken)) => laserSourceDelegate.GetActiveLaserAsync(cancellationToken);


        [GenerateSyncMethod]
        public Task<FactoryPowerReading> GetFactoryPowerAsync(int output, int wavelength, CancellationToken cancellationToken = default(CancellationToken)) => laserSourceDelegate.GetFactoryPowerAsync(output, wavelength, cancellationToken);


        [GenerateSyncMethod]
        public Task<int> GetOutputChannelAsync(CancellationToken cancellationToken = default(CancellationToken)) => laserSourceDelegate.GetOutputChannelAsync(cancellationToken);


        [GenerateSyncMethod]
        public Task<double> ReadMonitorPowerAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken)) => laserSourceDelegate.ReadMonitorPowerAsync(wavelength, cancellationToken);


        [GenerateSyncMethod]
        public Task TurnOffLaserAsync(CancellationToken cancellationToken = default(CancellationToken)) => laserSourceDelegate.TurnOffLaserAsync(cancellationToken);

        [GenerateSyncMethod]
        public Task TurnOnLaserAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken)) => laserSourceDelegate.TurnOnLaserAsync(wavelength, cancellationToken);

        #endregion

        #region Power Meter Methods

        /// <summary>
        /// The insertion-loss and power reads below forward to the power meter delegate, which
        /// handles detector and wavelength checks.
        /// </summary>
        [GenerateSyncMethod]
        public Task<double> GetILReferenceAsync(int detector, int wavelength, CancellationToken cancellationToken = default(CancellationToken)) => powerMeterDelegate.GetILReferenceAsync(detector, wavelength, cancellationToken);


        [GenerateSyncMethod]
        public Task<double> ReadILAsync(int detector, int wavelength, CancellationToken cancellationToken = default(CancellationToken)) => powerMeterDelegate.ReadILAsync(detector, wavelength, cancellationToken);


        [GenerateSyncMethod]
        public Task<List<double>> ReadMultipleILsAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default(CancellationToken)) => powerMeterDelegate.ReadMultipleILsAsync(detectors, wavelength, cancellationToken);


        [GenerateSyncMethod]
        public Task<List<double>> ReadMultiplePowersAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default(CancellationToken)) => powerMeterDelegate.ReadMultiplePowersAsync(detectors, wavelength, cancellationToken);


        [GenerateSyncMethod]
        public Task<double> ReadPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default(CancellationToken)) => powerMeterDelegate.ReadPowerAsync(detector, wavelength, cancellationToken);


        [GenerateSyncMethod]
        public Task<double> ReferenceILAsync(int detector, int wavelength, CancellationToken cancellationToken = default(CancellationToken)) => powerMeterDelegate.ReferenceILAsync(detector, wavelength, cancellationToken);

        /// <summary>
        /// This overload passes applyReferenceToAllDetectors through; the shorter overload above
        /// uses the delegate's own default behaviour.
        /// </summary>
        [GenerateSyncMethod]
        public Task<double> ReferenceILAsync(int detector, int wavelength, bool applyReferenceToAllDetectors, CancellationToken cancellationToken = default(CancellationToken)) => powerMeterDelegate.ReferenceILAsync(detector, wavelength, applyReferenceToAllDetectors, cancellationToken);


        /// <summary>
        /// Checks initialization, wavelength and detector before any I/O, so a bad argument throws
        /// without touching the device.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<List<double>> ReferencePDLAsync(int detector, int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            var references = new List<double>();
            // One line sets the PDL reference, sends *OPC, and then queries the stored reference,
            // so a single round trip both performs the reference and returns its values.
            var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"REF:PDL:DET{detector} {wavelength};*OPC;REF:PDL:DET{detector}? {wavelength}{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out referencing PDL.", Name), cancellationToken);
            // The count of comma-separated values is not checked; every value returned becomes one
            // list entry.
            var responseValues = response.Split(',');

            foreach (var responseValue in responseValues)
            {
                double reference;

                // Parses with invariant culture and Float style so "0.12" or "1.5E-3" read the
                // same on any locale; a value of "--" is not special here and throws
                // UnexpectedDeviceResponseException, unlike in GetPDLReferencesAsync.
                if (!double.TryParse(responseValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out reference))
                {
                    var message = catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response performing PDL reference. One of the response values to the PDL reference query is not a valid number. " +
                        "Received: {1}. Full response: {2}.",
                        Name, responseValue, response);
                    throw new UnexpectedDeviceResponseException(this, message);
                }
                references.Add(reference);
            }

            // Values are returned in the order the device sent them.
            return references;
        }


        [GenerateSyncMethod]
        public Task SetILReferenceAsync(int detector, int wavelength, double reference, CancellationToken cancellationToken = default(CancellationToken)) => powerMeterDelegate.SetILReferenceAsync(detector, wavelength, reference, cancellationToken);
        #endregion

        #region Switch Methods

        /// <summary>
        /// Switch operations forward to the switch controller delegate, including switch index and
        /// channel checks.
        /// </summary>
        [GenerateSyncMethod]
        public Task<int> GetSwitchChannelAsync(int switchIndex, CancellationToken cancellationToken = default(CancellationToken)) => switchControllerDelegate.GetSwitchChannelAsync(switchIndex, cancellationToken);

        [GenerateSyncMethod]
        public Task ChangeSwitchChannelAsync(int switchIndex, int channel, CancellationToken cancellationToken = default(CancellationToken)) => switchControllerDelegate.ChangeSwitchChannelAsync(switchIndex, channel, cancellationToken);

        [GenerateSyncMethod]
        public Task ChangeMultipleSwitchesChannelsAsync(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels, CancellationToken cancellationToken = default(CancellationToken)) => switchControllerDelegate.ChangeMultipleSwitchesChannelsAsync(deviceSwitchesAndChannels, cancellationToken);

        #endregion

        #region Detector Device Methods

        /// <summary>
        /// Dark operations for the power meter detectors go through the detector delegate, while
        /// the backreflection detector is darkened through the backreflection delegate instead.
        /// </summary>
        [GenerateSyncMethod]
        public Task DarkAllDetectorsAsync(CancellationToken cancellationToken = default(CancellationToken)) => detectorDeviceDelegate.DarkAllDetectorsAsync(cancellationToken);


        [GenerateSyncMethod]
        public Task DarkBRDetectorAsync(CancellationToken cancellationToken = default(CancellationToken)) => backreflectionMeterDelegate.DarkBRDetectorAsync(cancellationToken);


        [GenerateSyncMethod]
        public Task DarkDetectorAsync(int detector, CancellationToken cancellationToken = default(CancellationToken)) => detectorDeviceDelegate.DarkDetectorAsync(detector, cancellationToken);


        [GenerateSyncMethod]
        public Task<EDarkState> GetDetectorDarkStateAsync(int detector, CancellationToken cancellationToken = default(CancellationToken)) => detectorDeviceDelegate.GetDetectorDarkStateAsync(detector, cancellationToken);
        #endregion

        #region Backreflection Meter Methods
        /// <summary>
        /// Backreflection reference, reading and setting forward to the backreflection meter
        /// delegate.
        /// </summary>
        [GenerateSyncMethod]
        public Task<double> GetBRReferenceAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken)) => backreflectionMeterDelegate.GetBRReferenceAsync(wavelength, cancellationToken);


        [GenerateSyncMethod]
        public Task<ReadingValue> ReadBRAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken)) => backreflectionMeterDelegate.ReadBRAsync(wavelength, cancellationToken);


        [GenerateSyncMethod]
        public Task<double> ReferenceBRAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken)) => backreflectionMeterDelegate.ReferenceBRAsync(wavelength, cancellationToken);


        [GenerateSyncMethod]
        public Task SetBRReferenceAsync(int wavelength, double reference, CancellationToken cancellationToken = default(CancellationToken)) => backreflectionMeterDelegate.SetBRReferenceAsync(wavelength, reference, cancellationToken);
        #endregion

        #region PDL + BR Methods
        /// <summary>
        /// Sends a single PDL query and expects an "ILavg,PDL" pair in reply.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<PDLReading> ReadPDLAsync(int detector, int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
            var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"READ:PDL:DET{detector}? {wavelength}{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading PDL.", Name), cancellationToken);
            var tokens = response.Split(',');

            // Exactly two fields are required, so "1.20,0.05" passes while "1.20" or "1.20,0.05,x"
            // throws UnexpectedDeviceResponseException.
            if (tokens.Length != 2)
            {
                var errorMessage = catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading PDL. Response does not match the \"ILavg,PDL\" format expected. Received: {1}.", Name, response);
                throw new UnexpectedDeviceResponseException(this, errorMessage);
            }

            // A "--" field means no PDL reference exists yet; this is reported as
            // InvalidOperationException and is checked before parsing so it is not mistaken for a
            // malformed number.
            if (tokens[0] == "--" || tokens[1] == "--")
            {
                var errorMessage = catalogProvider.CurrentCatalog.GetString("Cannot read {0} PDL for detector {1} at {2} nm. A PDL reference has not been performed.", Name, detector, wavelength);
                throw new InvalidOperationException(errorMessage);
            }

            double ILAverage;
            double PDL;

            // Both fields are parsed with invariant culture, and a failure reports which field was
            // bad along with the full response.
            if (!double.TryParse(tokens[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ILAverage))
            {
                var errorMessage = catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading PDL. IL average value is not a valid number. Received: {1}. Full response: {2}.", Name, tokens[0], response);
                throw new UnexpectedDeviceResponseException(this, errorMessage);
            }

            if (!double.TryParse(tokens[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out PDL))
            {
                var errorMessage = catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading PDL. PDL value is not a valid number. Received: {1}. Full response: {2}.", Name, tokens[1], response);
                throw new UnexpectedDeviceResponseException(this, errorMessage);
            }

            return new PDLReading(ILAverage, PDL);
        }


        /// <summary>
        /// Same steps as ReadPDLAsync, but the query returns a third field with the backreflection
        /// value.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<PDLAndBRReading> ReadPDLAndBRAsync(int detector, int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
            var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"READ:PDLB:DET{detector}? {wavelength}{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading PDL and BR.", Name), cancellationToken);
            var tokens = response.Split(',');

            // Exactly three fields are required, for example "1.20,0.05,-55.3"; any other count
            // throws UnexpectedDeviceResponseException.
            if (tokens.Length != 3)
            {
                var errorMessage = catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading PDL and BR. Response does not match the \"ILavg,PDL,BR\" format expected. Received: {1}.", Name, response);
                throw new UnexpectedDeviceResponseException(this, errorMessage);
            }

            // Only the IL and PDL fields are checked for "--"; the backreflection field is left to
            // ParseBRValue.
            if (tokens[0] == "--" || tokens[1] == "--")
            {
                var errorMessage = catalogProvider.CurrentCatalog.GetString("Cannot read {0} PDL and BR for detector {1} at {2} nm. A PDL reference has not been performed.", Name, detector, wavelength);
                throw new InvalidOperationException(errorMessage);
            }

            double ILAverage;
            double PDL;

            if (!double.TryParse(tokens[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ILAverage))
            {
                var errorMessage = catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading PDL and BR. IL average value is not a valid number. Received: {1}. Full response: {2}.", Name, tokens[0], response);
                throw new UnexpectedDeviceResponseException(this, errorMessage);
            }

            if (!double.TryParse(tokens[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out PDL))
            {
                var errorMessage = catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading PDL and BR. PDL value is not a valid number. Received: {1}. Full response: {2}.", Name, tokens[1], response);
                throw new UnexpectedDeviceResponseException(this, errorMessage);
            }

            // The backreflection field is parsed by the backreflection delegate's ParseBRValue and
            // passed into the reading in the form that method returns.
            var BR = backreflectionMeterDelegate.ParseBRValue(tokens[2]);
            return new PDLAndBRReading(ILAverage, PDL, BR);
        }
        #endregion

        #region Fiber Properties Methods
        /// <summary>
        /// Waveplate position reads and writes forward to the polarization controller delegate.
        /// </summary>
        [GenerateSyncMethod]
        public Task<double> GetWaveplatePositionAsync(int waveplateIndex, CancellationToken cancellationToken = default(CancellationToken)) => polarizationControllerDelegate.GetWaveplatePositionAsync(waveplateIndex, cancellationToken);


        [GenerateSyncMethod]
        public Task SetWaveplatePositionAsync(int waveplateIndex, double position, CancellationToken cancellationToken = default(CancellationToken)) => polarizationControllerDelegate.SetWaveplatePositionAsync(waveplateIndex, position, cancellationToken);

        #endregion

        #region PLM Specific Polarization Methods

        /// <summary>
        /// Queries the current polarization mode and converts the reply text to an enum value.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<EPolarizationMode> GetPolarizationModeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"POL:SENS?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving polarization mode.", Name), cancellationToken);

            try
            {
                // The converter signals an unknown token with ArgumentException, which is turned
                // into UnexpectedDeviceResponseException carrying the raw reply.
                return polarizationModeConverter.ToEnum(response);
            }
            catch (ArgumentException)
            {
                var errorMessage = catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to polarization mode query. Expected: fast or standard. Received: {1}.", Name, response);
                throw new UnexpectedDeviceResponseException(this, errorMessage);
            }
        }


        /// <summary>
        /// Only queries the stored PDL references for a detector and wavelength, without performing
        /// a new reference as ReferencePDLAsync does.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<List<double>> GetPDLReferencesAsync(int detector, int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            var references = new List<double>();
            var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"REF:PDL:DET{detector}? {wavelength}{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving PDL references.", Name), cancellationToken);
            var responseValues = response.Split(',');

            foreach (var responseValue in responseValues)
            {
                // A single "--" anywhere aborts the whole read, so "0.10,--,0.30" throws
                // InvalidOperationException even though two of its values are valid.
                if (responseValue == "--")
                {
                    var errorMessage = catalogProvider.CurrentCatalog.GetString("No {0} PDL reference for detector {1} at {2} nm. A PDL reference must be performed before PDL references can be retrieved.", Name, detector, wavelength);
                    throw new InvalidOperationException(errorMessage);
                }

                double reference;

                // Any other value that does not parse as a number is treated as a malformed reply
                // rather than a missing reference.
                if (!double.TryParse(responseValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out reference))
                {
                    var message = catalogProvider.CurrentCatalog.GetString(
                        "Unexpected {0} response to PDL reference query. One of the response reference values is not a valid number. " +
                        "Received: {1}. Full response: {2}.",
                        Name, responseValue, response);
                    throw new UnexpectedDeviceResponseException(this, message);
                }
                references.Add(reference);
            }

            return references;
        }
        #endregion

        #region IPolarizationController Methods

        /// <summary>
        /// Polarization state reads and writes use the controller delegate, while the polarization
        /// mode is handled directly in this class.
        /// </summary>
        [GenerateSyncMethod]
        public Task<EPolarizationState> GetPolarizationStateAsync(CancellationToken cancellationToken = default(CancellationToken)) => polarizationControllerDelegate.GetPolarizationStateAsync(cancellationToken);


        [GenerateSyncMethod]
        public async Task SetPolarizationModeAsync(EPolarizationMode polarizationMode, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // The same converter produces the command token and the value the echoed reply is
            // later compared against.
            var polarizationModeCommandValue = polarizationModeConverter.ToString(polarizationMode);
            // Sets the mode, sends *OPC, then reads the mode back, so one round trip both applies
            // and confirms the change.
            var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"POL:SENS {polarizationModeCommandValue};*OPC;POL:SENS?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting polarization mode.", Name), cancellationToken);

            // The read-back must equal the sent token exactly, since the string comparison is
            // ordinal and case-sensitive; any other reply throws
            // UnexpectedDeviceResponseException.
            if (response != polarizationModeCommandValue)
            {
                var errorMessage = catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting polarization mode. Expected: {1}. Received: {2}.", Name, polarizationModeCommandValue, response);
                throw new UnexpectedDeviceResponseException(this, errorMessage);
            }
        }


        /// <summary>
        /// Forwards to the polarization controller delegate, which handles mapping the state to its
        /// command text.
        /// </summary>
        [GenerateSyncMethod]
        public Task SetPolarizationStateAsync(EPolarizationState polarizationState, CancellationToken cancellationToken = default(CancellationToken)) => polarizationControllerDelegate.SetPolarizationStateAsync(polarizationState, cancellationToken);

        #endregion
    }
}
