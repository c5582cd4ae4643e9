/*
 * Drives a polarization measurement unit over one shared connection. The constructor builds helper
 * delegates that each wrap this device and that connection, and most interface members are
 * one-line forwards to them. InitializeAsync applies a temporary timeout, marks the device
 * initialized and calls RefreshAsync. RefreshAsync caches wavelengths, detectors, switches, fiber
 * data and the output switch index, and a failed refresh clears the initialized flag again.
 * Guarded members run the uninitialized check first, so they need a successful InitializeAsync.
 * Polarizer motor, PER and power extrema calls send text commands directly and validate each
 * reply, raising UnexpectedDeviceResponseException for malformed or out-of-range data.
 */
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Devices.Backreflection;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarization.PEM
{
    /// <summary>
    /// The PEM implementation.
    /// </summary>
    internal class PEM : CybevelDevice, IPEM
    {
        #region private properties.

        /// <summary>
        /// Wavelength list cached by RefreshAsync; GetActiveLaserAsync reports its first entry.
        /// </summary>
        private List<int> wavelengths;

        /// <summary>
        /// Detector count cached by RefreshAsync and passed on to size the detector list fetch.
        /// </summary>
        private int numberOfDetectors;

        /// <summary>
        /// Detector modules fetched in RefreshAsync; written to the field directly because there is
        /// no property setter for it.
        /// </summary>
        private IReadOnlyList<DeviceDetector> detectors;

        /// <summary>
        /// Channel count of the switch resolved as the output switch, set at the end of
        /// RefreshAsync.
        /// </summary>
        private int numberOfOutputs;

        /// <summary>
        /// Switches cached by RefreshAsync; it must be filled before the output switch index is
        /// used to pick an entry from it.
        /// </summary>
        private List<DeviceSwitch> switches;

        private FiberInformation fiber;

        /// <summary>
        /// Translates between EPolarizerSpeed values and the command text that is sent and echoed
        /// for motor speed.
        /// </summary>
        private PolarizerSpeedConverter polarizerSpeedConverter;

        private CybevelPowerMeterDelegate powerMeterDelegate;

        private GetDetectorsDelegate getDetectorsDelegate;

        private CybevelLaserSourceDelegate laserSourceDelegate;

        private SwitchControllerDelegate switchControllerDelegate;

        private DetectorDeviceDelegate detectorDeviceDelegate;

        private BackreflectionMeterDelegate backreflectionMeterDelegate;

        private GetFiberInformationDelegate getFiberInformationDelegate;

        /// <summary>
        /// Source of the guard checks (initialized, wavelength, detector, motor angle) that run
        /// before device queries.
        /// </summary>
        private DeviceExceptionDelegate deviceExceptionDelegate;

        /// <summary>
        /// Applies the initialization timeout, and restores the previous one when asked.
        /// </summary>
        private InitializationTimeoutConfigurer timeoutConfigurer;

        /// <summary>
        /// Chooses which entry of Switches serves as the output switch during RefreshAsync.
        /// </summary>
        private OutputSwitchIndexResolver outputSwitchIndexResolver;

        #endregion private properties.

        #region ecternal properties.

        /// <inheritdoc />
        public override string Name => "PEM";

        /// <inheritdoc />
        public bool SupportsTurningOffLaser
        {
            get
            {
                // The guard runs before the constant answer, so even this fixed value is
                // unavailable until initialization.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return false;
            }
        }

        /// <inheritdoc />
        public int NumberOfDetectors
        {
            get
            {
                // Like the other device-state properties, the read is guarded; the private setter
                // is only used by RefreshAsync and skips the guard.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return numberOfDetectors;
            }
            private set
            {
                numberOfDetectors = value;
            }
        }

        /// <inheritdoc/>
        public IReadOnlyList<IModule> Detectors
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                // IReadOnlyList is covariant, so the cached detector list is returned as modules
                // without building a new list.
                return detectors;
            }
        }

        /// <inheritdoc />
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

        /// <inheritdoc />
        public List<int> Wavelengths
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                // Callers get the cached List instance itself, not a copy, so changes they make to
                // it are seen by later reads here, such as GetActiveLaserAsync.
                return wavelengths;
            }
            private set
            {
                wavelengths = value;
            }
        }

        /// <inheritdoc />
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

        /// <inheritdoc />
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

        #endregion ecternal properties.

        /// <summary>
        /// Initializes a new instance of the <see cref="PEM"/> class.
        /// </summary>
        /// <param name="connection">Connection to use.</param>
        /// <param name="serialNumber">Serial number of device.</param>
        /// <param name="catalogProvider">The provider of catalogs for resource translation.</param>
        /// <param name="firmwareVersion">Firmware version of the mainframe.</param>
        internal PEM(IConnection connection, string serialNumber, ICatalogProvider catalogProvider, Version firmwareVersion = null)
            : base(connection, serialNumber, firmwareVersion, catalogProvider)
        {
            // Every delegate except the exception delegate gets this device and the same
            // connection, so they share one command channel with the direct queries further down.
            powerMeterDelegate = new CybevelPowerMeterDelegate(this, connection, catalogProvider);
            getDetectorsDelegate = new GetDetectorsDelegate(this, connection, catalogProvider);
            laserSourceDelegate = new CybevelLaserSourceDelegate(this, connection, catalogProvider);
            switchControllerDelegate = new SwitchControllerDelegate(this, connection, catalogProvider);
            // The two strings are command texts handed to the dark delegate: a per-detector one
            // with a composite-format placeholder at {0}, and one for all detectors.
            detectorDeviceDelegate = new DetectorDeviceDelegate(this, connection, "DARK:DET{0}", "DARK:ALL", catalogProvider);
            backreflectionMeterDelegate = new BackreflectionMeterDelegate(this, connection, catalogProvider);
            getFiberInformationDelegate = new GetFiberInformationDelegate(this, connection, catalogProvider);
            // This delegate is built without the connection; it supplies the guard checks used
            // throughout the class.
            deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
            timeoutConfigurer = new InitializationTimeoutConfigurer(connection);
            outputSwitchIndexResolver = new OutputSwitchIndexResolver();
            polarizerSpeedConverter = new PolarizerSpeedConverter();
        }

        /// <inheritdoc />
        public override async Task InitializeAsync()
        {
            // The timeout covers the base initialization and the refresh, and the finally block
            // below restores it once the refresh ends, whether it succeeds or fails.
            timeoutConfigurer.ConfigureInitiailizationTimeout(2500);

            await base.InitializeAsync();
            // The flag is raised before refreshing because RefreshAsync starts with the
            // uninitialized guard and reads guarded properties such as NumberOfDetectors.
            IsInitialized = true;

            try
            {
                await RefreshAsync();
            }
            catch (Exception ex)
            {
                // Clearing the flag makes the guarded members reject calls after a failed refresh,
                // even though base initialization already ran.
                IsInitialized = false;
                throw ex;
            }
            finally
            {
                // Runs on both success and failure of RefreshAsync, so the initialization timeout
                // does not stay in place after the refresh attempt.
                timeoutConfigurer.RestoreTimeout();
            }
        }

        /// <inheritdoc />
        public override void Uninitialize()
        {
            base.Uninitialize();
        }

        /// <inheritdoc />
        public override async Task RefreshAsync()
        {
            // Can be called again after initialization to reload every cached value; the steps
            // below run in order because later ones read earlier results.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            Wavelengths = await laserSourceDelegate.GetWavelengthsAsync();
            NumberOfDetectors = await powerMeterDelegate.GetNumberOfDetectorsAsync();
            // Read back through the guarded property, which passes because the initialized flag is
            // already set.
            int numberOfDetectors = NumberOfDetectors;
            detectors = await getDetectorsDelegate.GetDetectorsAsync(numberOfDetectors);
            Switches = await switchControllerDelegate.GetSwitchesAsync();
            Fiber = await getFiberInformationDelegate.GetFiberInformationAsync();
            // Resolved only after Switches is loaded, since the index picks an entry from that
            // list two lines below.
            int outputSwitchIndex = outputSwitchIndexResolver.DetermineOuputSwitchIndex(this);
            // Hands the resolved index to the laser delegate before the output count is taken from
            // the same switch.
            laserSourceDelegate.SetOutputSwitchIndex(outputSwitchIndex);
            // Example: if the resolver returns 1 and Switches[1] has 8 channels, NumberOfOutputs
            // becomes 8; an index outside Switches makes the list indexer throw.
            NumberOfOutputs = Switches[outputSwitchIndex].NumberOfChannels;
            // Set again at the end; after a successful InitializeAsync it is already true.
            IsInitialized = true;
        }

        /// <inheritdoc />
        public Task ChangeMultipleSwitchesChannelsAsync(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels, CancellationToken cancellationToken = default)
        {
            // Like most members below, this forwards without the local initialization guard, so
            // any argument or state checking happens inside the delegate rather than here.
            return switchControllerDelegate.ChangeMultipleSwitchesChannelsAsync(deviceSwitchesAndChannels, cancellationToken);
        }

        /// <inheritdoc />
        public Task ChangeOutputChannelAsync(int output, CancellationToken cancellationToken = default)
        {
            return laserSourceDelegate.ChangeOutputChannelAsync(output, cancellationToken);
        }

        /// <inheritdoc />
        public Task ChangeSwitchChannelAsync(int switchIndex, int channel, CancellationToken cancellationToken = default)
        {
            return switchControllerDelegate.ChangeSwitchChannelAsync(switchIndex, channel, cancellationToken);
        }

        /// <inheritdoc />
        public Task DarkAllDetectorsAsync(CancellationToken cancellationToken = default)
        {
            return detectorDeviceDelegate.DarkAllDetectorsAsync(cancellationToken);
        }

        /// <inheritdoc />
        public Task DarkBRDetectorAsync(CancellationToken cancellationToken = default)
        {
            return backreflectionMeterDelegate.DarkBRDetectorAsync(cancellationToken);
        }

        /// <inheritdoc />
        public Task DarkDetectorAsync(int detector, CancellationToken cancellationToken = default)
        {
            return detectorDeviceDelegate.DarkDetectorAsync(detector, cancellationToken);
        }

        /// <inheritdoc />
        public Task<int> GetActiveLaserAsync(CancellationToken cancellationToken = default)
        {
            // Not an async method, so a guard failure throws at call time rather than through the
            // returned task.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Answered from the cache without a device query; the first refreshed wavelength is
            // reported, and an empty list would make the indexer throw.
            return Task.FromResult(Wavelengths[0]);
        }

        /// <inheritdoc />
        public Task<double> GetBRReferenceAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            return backreflectionMeterDelegate.GetBRReferenceAsync(wavelength, cancellationToken);
        }

        /// <inheritdoc />
        public Task<EDarkState> GetDetectorDarkStateAsync(int detector, CancellationToken cancellationToken = default)
        {
            return detectorDeviceDelegate.GetDetectorDarkStateAsync(detector, cancellationToken);
        }

        /// <inheritdoc />
        public Task<FactoryPowerReading> GetFactoryPowerAsync(int output, int wavelength, CancellationToken cancellationToken)
        {
            return laserSourceDelegate.GetFactoryPowerAsync(output, wavelength, cancellationToken);
        }

        /// <inheritdoc />
        public Task<double> GetILReferenceAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            return powerMeterDelegate.GetILReferenceAsync(detector, wavelength, cancellationToken);
        }

        /// <inheritdoc />
        public Task<int> GetOutputChannelAsync(CancellationToken cancellationToken = default)
        {
            return laserSourceDelegate.GetOutputChannelAsync(cancellationToken);
        }

        /// <inheritdoc />
        public Task<int> GetSwitchChannelAsync(int switchIndex, CancellationToken cancellationToken = default)
        {
            return switchControllerDelegate.GetSwitchChannelAsync(switchIndex, cancellationToken);
        }

        /// <inheritdoc />
        public Task<double> ReadBRAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            return backreflectionMeterDelegate.ReadBRAsync(wavelength, cancellationToken);
        }

        /// <inheritdoc />
        public Task<double> ReadILAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            return powerMeterDelegate.ReadILAsync(detector, wavelength, cancellationToken);
        }

        /// <inheritdoc />
        public Task<double> ReadMonitorPowerAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            return laserSourceDelegate.ReadMonitorPowerAsync(wavelength, cancellationToken);
        }

        /// <inheritdoc />
        public Task<double> ReadPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            return powerMeterDelegate.ReadPowerAsync(detector, wavelength, cancellationToken);
        }

        /// <inheritdoc />
        public Task<double> ReferenceBRAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            return backreflectionMeterDelegate.ReferenceBRAsync(wavelength, cancellationToken);
        }

        /// <inheritdoc />
        public Task<double> ReferenceILAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            return powerMeterDelegate.ReferenceILAsync(detector, wavelength, cancellationToken);
        }

        /// <inheritdoc />
        public Task<double> ReferenceILAsync(int detector, int wavelength, bool applyReferenceToAllDetectors, CancellationToken cancellationToken = default)
        {
            return powerMeterDelegate.ReferenceILAsync(detector, wavelength, applyReferenceToAllDetectors, cancellationToken);
        }

        /// <inheritdoc />
        public Task SetBRReferenceAsync(int wavelength, double reference, CancellationToken cancellationToken = default)
        {
            return backreflectionMeterDelegate.SetBRReferenceAsync(wavelength, reference, cancellationToken);
        }

        /// <inheritdoc />
        public Task SetILReferenceAsync(int detector, int wavelength, double reference, CancellationToken cancellationToken = default)
        {
            return powerMeterDelegate.SetILReferenceAsync(detector, wavelength, reference, cancellationToken);
        }

        /// <inheritdoc />
        public Task TurnOffLaserAsync(CancellationToken cancellationToken = default)
        {
            return laserSourceDelegate.TurnOffLaserAsync(cancellationToken);
        }

        /// <inheritdoc />
        public Task TurnOnLaserAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            // Only validates: once the initialized and wavelength checks pass, no command is sent
            // and an already completed task is returned; a failed check throws at call time
            // because the method is not async.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public async Task<double> GetPolarizerAngleAsync(CancellationToken cancellationToken = default)
        {
            // This method is async, so unlike the forwards above, a failed guard surfaces through
            // the returned task.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // The doubled braces leave a literal {0} in the interpolated text, which GetString
            // then fills with Name; the command ends with the host's Environment.NewLine.
            string response = await connection
                .QueryOrThrowDeviceTimeoutExceptionAsync(this, $"PER:POL:POS?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString($"{{0}} connection timed out retrieving polarizer motor angle.", Name), cancellationToken);

            // Parsed with the invariant culture so a decimal point is expected whatever the host
            // locale; for example "123.45" yields 123.45.
            if (!double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out double angle))
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to polarizer motor angle query. Response is not a valid number. Received: {1}.", Name, response));
            }

            // Both ends are inclusive: 0 and 360 are accepted, while -0.5 or 360.1 are rejected.
            if (angle < 0 || angle > 360)
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to polarizer motor angle query. Response is not a valid angle. Expected: Value between 0 and 360. Received: {1}.", Name, angle));
            }

            return angle;
        }

        /// <inheritdoc />
        public async Task<EPolarizerSpeed> GetPolarizerSpeedAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            string response = await connection
                .QueryOrThrowDeviceTimeoutExceptionAsync(this, $"PER:POL:SPEED?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString($"{{0}} connection timed out retrieving polarizer motor speed.", Name), cancellationToken);
            try
            {
                // Any ArgumentException from the converter is turned into a device response error
                // that quotes the raw reply.
                EPolarizerSpeed polarizerSpeed = polarizerSpeedConverter.ToEnum(response);
                return polarizerSpeed;
            }
            catch (ArgumentException)
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to polarizer motor speed query. Expected: 1, 2, or 3. Received: {1}.", Name, response));
            }
        }

        /// <inheritdoc />
        public async Task<PERReading> ReadPERAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            // Checks run in the order initialized, wavelength, detector, so an uninitialized
            // device reports that first even when the arguments are also bad.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            // The detector number is embedded in the command and the wavelength follows after a
            // space; detector 2 at 1550 sends "READ:PER:DET2? 1550".
            string response = await connection
                .QueryOrThrowDeviceTimeoutExceptionAsync(this, $"READ:PER:DET{detector}? {wavelength}{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString($"{{0}} connection timed out reading PER.", Name), cancellationToken);

            // Split without trimming; number parsing with NumberStyles.Float tolerates surrounding
            // whitespace, but the "--" and "nan" comparisons below are exact.
            string[] perValues = response.Split(',');
            // Exactly three fields are required; the third is parsed below as the polarization
            // angle.
            if (perValues.Length != 3)
            {
                // As with the timeout texts, the doubled braces become placeholders that GetString
                // fills with Name and the raw reply.
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString($"Unexpected {{0}} response reading PER. Response does not match the \"IL,PER,Length\" format expected. Received: {{1}}.", Name, response));
            }

            double il;
            // "--" or "nan" become NaN instead of an error; for example "0.52,--,nan" yields IL
            // 0.52 with PER and angle both NaN.
            if (perValues[0] == "--" || perValues[0] == "nan")
            {
                il = double.NaN;
            }
            else if (!double.TryParse(perValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out il))
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString($"Unexpected {{0}} response reading PER. IL value is not a valid number. Received: {{1}}. Full response: {{2}}.", Name, perValues[0], response));
            }

            double per;
            // Same placeholder handling as for IL, applied to the second field.
            if (perValues[1] == "--" || perValues[1] == "nan")
            {
                per = double.NaN;
            }
            else if (!double.TryParse(perValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out per))
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString($"Unexpected {{0}} response reading PER. PER value is not a valid number. Received: {{1}}. Full response: {{2}}.", Name, perValues[1], response));
            }

            double angle;
            // Same placeholder handling, applied to the third field.
            if (perValues[2] == "--" || perValues[2] == "nan")
            {
                angle = double.NaN;
            }
            else if (!double.TryParse(perValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out angle))
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString($"Unexpected {{0}} response reading PER. Angle value is not a valid number. Received: {{1}}. Full response: {{2}}.", Name, perValues[2], response));
            }

            // Comparisons with NaN are false, so a NaN angle from a placeholder passes this range
            // check and reaches the reading.
            if (angle < 0 || angle > 360)
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString($"Unexpected {{0}} response reading PER. Angle value is not a valid polarization angle. Angle must be between 0 and 360. Angle: {{1}}. Full response: {{2}}.", Name, angle, response));
            }

            // Values are stored in reply order: IL, PER, angle.
            return new PERReading(il, per, angle);
        }

        /// <inheritdoc />
        public async Task<PowerExtremaReading> ReadPowerExtremaAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            // Same guard order as ReadPERAsync.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            string response = await connection
                .QueryOrThrowDeviceTimeoutExceptionAsync(this, $"READ:POW:EXTR:DET{detector}? {wavelength}{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString($"{{0}} connection timed out reading power extrema.", Name), cancellationToken);

            // Two fields are required, minimum first and then maximum.
            string[] powerValues = response.Split(',');
            if (powerValues.Length != 2)
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString($"Unexpected {{0}} response reading power extrema. Response does not match the \"Minimum Power,Maximum Power\" format expected. Received: {{1}}.", Name, response));
            }

            double minimumPower;
            // There is no "--" or "nan" placeholder handling here, so such a field fails parsing
            // and throws.
            if (!double.TryParse(powerValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out minimumPower))
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString($"Unexpected {{0}} response reading power extrema. Minimum power value is not a valid number. Received: {{1}}. Full response: {{2}}.", Name, powerValues[0], response));
            }

            double maximumPower;
            if (!double.TryParse(powerValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out maximumPower))
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString($"Unexpected {{0}} response reading power extrema. Maximum power value is not a valid number. Received: {{1}}. Full response: {{2}}.", Name, powerValues[1], response));
            }

            // Equal values pass; for example "-30.1,-29.8" is accepted while "-29.8,-30.1" is
            // rejected.
            if (minimumPower > maximumPower)
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString($"Unexpected {{0}} response reading power extrema. Maximum power cannot be less than minimum power. Minimum Power: {{1}}. Maximum Power: {{2}}. Full response: {{3}}.", Name, minimumPower, maximumPower, response));
            }

            return new PowerExtremaReading(minimumPower, maximumPower);
        }

        /// <inheritdoc />
        public async Task SetPolarizerAngleAsync(double angle, CancellationToken cancellationToken = default)
        {
            // The range check is left to the guard; this method adds the formatting and the echo
            // check.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfPolarizerMotorAngleOutOfRange(angle);
            // One line sets the position, waits with *OPC, then queries the position back, so the
            // reply is the read-back angle; the angle is sent with two decimals in invariant
            // culture.
            string response = await connection
                .QueryOrThrowDeviceTimeoutExceptionAsync(this, $"PER:POL:POS {angle.ToString("F2", CultureInfo.InvariantCulture)};*OPC;PER:POL:POS?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString($"{{0}} connection timed out setting polarizer motor angle.", Name), cancellationToken);

            // Exact text comparison with the same two-decimal formatting: setting 45 expects
            // "45.00", and a reply of "45.0" or "45" throws.
            if (response != angle.ToString("F2", CultureInfo.InvariantCulture))
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting polarizer motor angle. Expected: {1}. Received: {2}.", Name, angle.ToString("F2", CultureInfo.InvariantCulture), response));
            }
        }

        /// <inheritdoc />
        public async Task SetPolarizerSpeedAsync(EPolarizerSpeed speed, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // The same converter text is both sent and used as the expected echo.
            string polarizerSpeedCommandValue = polarizerSpeedConverter.ToString(speed);
            string response = await connection
                .QueryOrThrowDeviceTimeoutExceptionAsync(this, $"PER:POL:SPEED {polarizerSpeedCommandValue};*OPC;PER:POL:SPEED?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString($"{{0}} connection timed out setting polarizer motor speed.", Name), cancellationToken);

            // Plain string equality, so any difference in the echoed text throws; there is no
            // numeric or case-insensitive comparison.
            if (response != polarizerSpeedCommandValue)
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting polarizer motor speed. Expected: {1}. Received: {2}.", Name, polarizerSpeedCommandValue, response));
            }
        }

        /// <inheritdoc />
        public async Task TurnOffPolarizerAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // The stop command is followed by the *OPC? query, so the reply checked below is the
            // operation-complete value.
            string response = await connection
                .QueryOrThrowDeviceTimeoutExceptionAsync(this, $"PER:POL:STOP;*OPC?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString($"{{0}} connection timed out turning off polarizer motor.", Name), cancellationToken);

            // int.TryParse here uses the current culture; a non-integer reply and an integer other
            // than 1 raise separate errors, so "0" fails only the second check.
            if (!int.TryParse(response, out var queriedOPC))
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning off polarizer motor. Expected: 1. Received: {1}.", Name, response));
            }

            if (queriedOPC != 1)
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning off polarizer motor. Expected: 1. Received: {1}.", Name, queriedOPC));
            }
        }

        /// <inheritdoc />
        public async Task TurnOnPolarizerAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Mirrors TurnOffPolarizerAsync with the start command, using the same two-stage check
            // of the *OPC? reply.
            string response = await connection
                .QueryOrThrowDeviceTimeoutExceptionAsync(this, $"PER:POL:START;*OPC?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString($"{{0}} connection timed out turning on polarizer motor.", Name), cancellationToken);

            if (!int.TryParse(response, out var queriedOPC))
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning on polarizer motor. Expected: 1. Received: {1}.", Name, response));
            }

            if (queriedOPC != 1)
            {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response turning on polarizer motor. Expected: 1. Received: {1}.", Name, queriedOPC));
            }
        }
    }
}
