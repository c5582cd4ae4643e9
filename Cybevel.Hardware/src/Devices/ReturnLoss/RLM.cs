/*
 * Drives a return-loss meter over a text command connection. Power meter, laser source, switch,
 * detector darking and fibre queries go to helper delegates that are built on the same connection
 * and catalog, and return-loss commands are sent from this class itself. InitializeAsync widens
 * the connection timeout, runs the base initialization and then RefreshAsync, which caches
 * wavelengths, detectors, switches, fibre data and supported modes; the model comes from
 * HandleIDNResponse. The cached properties and most commands go through the uninitialized check
 * first. Setters send a command, "*OPC" and a read-back query in one line and compare the echoed
 * value. Replies are parsed with the invariant culture, and malformed replies become
 * UnexpectedDeviceResponseException.
 */
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.InsertionLoss;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;
using Cybevel.Hardware.Devices.ReturnLoss.Trace;
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices
{
    namespace ReturnLoss
    {
        /// <inheritdoc cref="IRLM" />
        [GenerateSyncMethods]
        public partial class RLM : CybevelDevice, IRLM
        {
            /// <summary>
            /// Cached device state. RefreshAsync fills most of these fields, InitializeAsync sets
            /// requiresILSaving and HandleIDNResponse sets model; the public getters return them
            /// only after the uninitialized check.
            /// </summary>
            private bool requiresILSaving;
            private List<int> wavelengths;
            private int numberOfDetectors;
            private IReadOnlyList<DeviceDetector> detectors;
            private ERLMModel model;
            private IReadOnlyList<ERLMode> supportedRLModes;
            private IReadOnlyList<ELengthMode> supportedLengthModes;
            private int numberOfOutputs;
            /// <summary>
            /// Holds the switches read during refresh; RefreshAsync indexes into it with the
            /// resolved output switch index to get NumberOfOutputs.
            /// </summary>
            private List<DeviceSwitch> switches;
            private FiberInformation fiber;

            /// <summary>
            /// Helpers that get this device, its connection and the catalog provider; the interface
            /// methods below forward to them.
            /// </summary>
            private readonly CybevelPowerMeterDelegate powerMeterDelegate;
            private readonly GetDetectorsDelegate getDetectorsDelegate;
            private readonly CybevelLaserSourceDelegate laserSourceDelegate;
            private readonly SwitchControllerDelegate switchControllerDelegate;
            private readonly DetectorDeviceDelegate detectorDeviceDelegate;
            private readonly GetFiberInformationDelegate getFiberInformationDelegate;
            private readonly DeviceExceptionDelegate deviceExceptionDelegate;
            /// <summary>
            /// Raises the connection timeout for initialization and later puts it back;
            /// InitializeAsync pairs every Configure call with a RestoreTimeout on each exit path.
            /// </summary>
            private readonly InitializationTimeoutConfigurer timeoutConfigurer;
            private readonly OutputSwitchIndexResolver outputSwitchIndexResolver;
            private readonly RLMSupportedModesResolver supportedModesResolver;
            /// <summary>
            /// Converters between the device's text tokens and the mode enums; ParseMode and
            /// SetModeAsync use them in both directions.
            /// </summary>
            private readonly RLModeConverter rlModeConverter;
            private readonly LengthModeConverter lengthModeConverter;
            private readonly GainModeConverter gainModeConverter;
            private readonly PositionBConverter positionBConverter;
            private readonly ResolutionConverter resolutionConverter;

            internal RLM(IConnection connection, string serialNumber, ICatalogProvider catalogProvider, Version firmwareVersion = null)
                : base(connection, serialNumber, firmwareVersion, catalogProvider)
            {
                // All the delegates share this device and its connection, so their commands travel
                // on the same connection as the commands sent directly from this class.
                powerMeterDelegate = new(this, connection, catalogProvider);
                getDetectorsDelegate = new(this, connection, catalogProvider);
                laserSourceDelegate = new(this, connection, catalogProvider);
                switchControllerDelegate = new(this, connection, catalogProvider);
                // The darking delegate gets a format template with a placeholder for the detector,
                // plus the command that darks all detectors.
                detectorDeviceDelegate = new(this, connection, "DARK:DET{0}", "DARK:ALL", catalogProvider);
                getFiberInformationDelegate = new(this, connection, catalogProvider);
                deviceExceptionDelegate = new(this, catalogProvider);
                // Needs only the connection, because its job is to change and restore that
                // connection's timeout.
                timeoutConfigurer = new(connection);
                outputSwitchIndexResolver = new();
                supportedModesResolver = new();
                rlModeConverter = new();
                lengthModeConverter = new();
                gainModeConverter = new();
                positionBConverter = new();
                resolutionConverter = new();
            }

            /// <inheritdoc cref="IDevice.Name" />
            public override string Name => "RLM";

            /// <inheritdoc cref="IDevice{ERLMModel}.Model" />
            public ERLMModel Model
            {
                get
                {
                    // This guard comes before the return, so reading Model before initialization
                    // throws instead of returning the enum's default value.
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    return model;
                }
            }

            /// <inheritdoc cref="IRLM.SupportsILResolution" />
            public bool SupportsILResolution
            {
                get
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    // System.Version compares component by component, so for example firmware
                    // 2.10.0 counts as newer than 2.3.0, which a plain string comparison would get
                    // wrong.
                    return FirmwareVersion >= new Version(2, 3, 0);
                }
            }

            /// <inheritdoc cref="IRLM.SupportsMaximumResolutionRL" />
            public bool SupportsMaximumResolutionRL
            {
                get
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    // The numeric comparison means firmware 2.8.20 passes the 2.8.5 threshold,
                    // because its third component is 20, which is larger than 5.
                    return FirmwareVersion >= new Version(2, 8, 5);
                }
            }

            /// <inheritdoc cref="IRLM.SupportedRLModes" />
            public IReadOnlyList<ERLMode> SupportedRLModes
            {
                get
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    // Set by RefreshAsync from the model, fibre type and firmware version, so the
                    // list can change after a refresh.
                    return supportedRLModes;
                }
            }

            /// <inheritdoc cref="IRLM.SupportedLengthModes" />
            public IReadOnlyList<ELengthMode> SupportedLengthModes
            {
                get
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    return supportedLengthModes;
                }
            }

            /// <inheritdoc cref="IDetectorDevice.NumberOfDetectors" />
            public int NumberOfDetectors
            {
                get
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    return numberOfDetectors;
                }
                // The private setter writes the field directly, bypassing the guard, so
                // RefreshAsync can set it.
                private set => numberOfDetectors = value;
            }

            /// <inheritdoc cref="IRLM.Detectors" />
            public IReadOnlyList<DeviceDetector> Detectors
            {
                get
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    // Refresh builds this list from NumberOfDetectors, so its count follows the
                    // detector count reported by the device.
                    return detectors;
                }
            }

            /// <summary>
            /// Explicit interface member that hands back the same list typed as IModule. This
            /// compiles through IReadOnlyList covariance, because DeviceDetector converts to
            /// IModule.
            /// </summary>
            IReadOnlyList<IModule> IDetectorDevice.Detectors => Detectors;

            /// <inheritdoc cref="ILaserSource.NumberOfOutputs" />
            public int NumberOfOutputs
            {
                get
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    // Equals the channel count of the switch chosen as the output switch during
                    // the last refresh.
                    return numberOfOutputs;
                }
                private set => numberOfOutputs = value;
            }

            /// <inheritdoc cref="IWavelengthDevice.Wavelengths" />
            public List<int> Wavelengths
            {
                get
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    // The list returned here is the cached instance itself, not a copy.
                    return wavelengths;
                }
                private set => wavelengths = value;
            }

            /// <inheritdoc cref="ISwitchController.Switches" />
            public List<DeviceSwitch> Switches
            {
                get
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    return switches;
                }
                private set => switches = value;
            }

            /// <inheritdoc cref="IFiberDevice.Fiber" />
            public FiberInformation Fiber
            {
                get
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    return fiber;
                }
                private set => fiber = value;
            }

            /// <inheritdoc cref="ILaserSourceWithMonitor.SupportsTurningOffLaser" />
            public bool SupportsTurningOffLaser
            {
                get
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    // The answer is always true, but it still fails before initialization, like
                    // the other cached properties.
                    return true;
                }
            }

            /// <inheritdoc cref="IPowerMeterWithReferencePersistence.RequiresILReferenceSave" />
            public bool RequiresILReferenceSave
            {
                get
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    // Set during InitializeAsync from firmware 2.8.20 or newer;
                    // SaveILReferencesAsync refuses to run when it is false.
                    return requiresILSaving;
                }
                private set => requiresILSaving = value;
            }

            /// <inheritdoc cref="IDevice.InitializeAsync" />
            [GenerateSyncMethod]
            public override async Task InitializeAsync()
            {
                // The longer timeout is set before base initialization, so the identification
                // exchange and the refresh run under it.
                timeoutConfigurer.ConfigureInitiailizationTimeout((int)ETimeout.Initialization_2_5s);

                try
                {
                    await base.InitializeAsync();
                }
                catch (Exception)
                {
                    // If base initialization throws, the timeout is restored here before
                    // rethrowing, because the finally below covers only the refresh step.
                    timeoutConfigurer.RestoreTimeout();
                    throw;
                }

                // Set before RefreshAsync because the refresh starts with the uninitialized check;
                // a refresh failure clears the flag again.
                IsInitialized = true;
                // Decided once at initialization from the firmware version; a later refresh does
                // not change it.
                RequiresILReferenceSave = FirmwareVersion >= new Version(2, 8, 20);

                try
                {
                    await RefreshAsync();
                }
                catch (Exception)
                {
                    // Clearing the flag makes the cached properties fail again, because a partly
                    // finished refresh may have left some fields filled and others stale.
                    IsInitialized = false;

                    throw;
                }
                finally
                {
                    // Runs on both success and failure of the refresh, so the connection goes back
                    // to its usual timeout either way.
                    timeoutConfigurer.RestoreTimeout();
                }
            }

            /// <inheritdoc cref="IDevice.Uninitialize" />
            public override void Uninitialize()
            {
                // Only defers to the base; this class keeps no extra teardown.
                base.Uninitialize();
            }

            /// <inheritdoc cref="IDevice.RefreshAsync" />
            [GenerateSyncMethod]
            public override async Task RefreshAsync()
            {
                // Refresh needs initialization, so on its own it can only re-read a device that is
                // already initialized; InitializeAsync sets the flag first to get past this check.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                Wavelengths = await laserSourceDelegate.GetWavelengthsAsync();
                // The detector count is read before the detector list because GetDetectorsAsync
                // takes it as its argument.
                NumberOfDetectors = await powerMeterDelegate.GetNumberOfDetectorsAsync();
                detectors = await getDetectorsDelegate.GetDetectorsAsync(NumberOfDetectors);
                Switches = await switchControllerDelegate.GetSwitchesAsync();
                // The fibre information must be read before the supported modes are resolved,
                // because both resolver calls take its fibre type.
                Fiber = await getFiberInformationDelegate.GetFiberInformationAsync();
                // The supported modes follow the model, the fibre and the firmware read above.
                supportedRLModes = supportedModesResolver.DetermineSupportedRLModes(model, Fiber.FiberType, FirmwareVersion);
                // Length modes depend on the model and fibre type only, while RL modes also take
                // the firmware version.
                supportedLengthModes = supportedModesResolver.DetermineSupportedLengthModes(model, Fiber.FiberType);

                // The resolver receives the whole device; it runs after Switches is filled and
                // while the initialized flag is set.
                var activeOutputSwitchIndex = outputSwitchIndexResolver.DetermineOuputSwitchIndex(this);
                // The chosen index is handed to the laser source delegate so that it knows which
                // switch is the output switch.
                laserSourceDelegate.SetOutputSwitchIndex(activeOutputSwitchIndex);
                // The list indexer throws ArgumentOutOfRangeException if the resolved index is
                // outside the switches read above, for example an index of 0 when the device
                // reports no switches.
                NumberOfOutputs = Switches[activeOutputSwitchIndex].NumberOfChannels;

                IsInitialized = true;
            }

            /// <inheritdoc cref="ILaserSource.ChangeOutputChannelAsync(int)" />
            [GenerateSyncMethod]
            public Task ChangeOutputChannelAsync(int output, System.Threading.CancellationToken cancellationToken = default)
            {
                // Output changes, like the other pass-through methods below, are left entirely to
                // the delegate; this class adds no checks of its own.
                return laserSourceDelegate.ChangeOutputChannelAsync(output, cancellationToken);
            }

            /// <inheritdoc cref="ISwitchController.ChangeSwitchChannelAsync(int,int)" />
            [GenerateSyncMethod]
            public Task ChangeSwitchChannelAsync(int switchIndex, int channel, System.Threading.CancellationToken cancellationToken = default)
            {
                // Switch indices here refer to the same switch list that RefreshAsync cached in
                // Switches.
                return switchControllerDelegate.ChangeSwitchChannelAsync(switchIndex, channel, cancellationToken);
            }

            /// <inheritdoc cref="ISwitchController.ChangeMultipleSwitchesChannelsAsync(IEnumerable{DeviceSwitchAndChannelPair})" />
            [GenerateSyncMethod]
            public Task ChangeMultipleSwitchesChannelsAsync(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels, System.Threading.CancellationToken cancellationToken = default)
            {
                // The whole set of switch and channel pairs goes to the switch delegate in one
                // call.
                return switchControllerDelegate.ChangeMultipleSwitchesChannelsAsync(deviceSwitchesAndChannels, cancellationToken);
            }

            /// <inheritdoc cref="IDetectorDeviceWithDarking.DarkAllDetectorsAsync" />
            [GenerateSyncMethod]
            public Task DarkAllDetectorsAsync(System.Threading.CancellationToken cancellationToken = default)
            {
                // Darking goes through the delegate built with the darking command templates in
                // the constructor.
                return detectorDeviceDelegate.DarkAllDetectorsAsync(cancellationToken);
            }

            /// <inheritdoc cref="IDetectorDeviceWithDarking.DarkDetectorAsync" />
            [GenerateSyncMethod]
            public Task DarkDetectorAsync(int detector, System.Threading.CancellationToken cancellationToken = default)
            {
                // The detector number fills the placeholder in the darking template given to the
                // delegate.
                return detectorDeviceDelegate.DarkDetectorAsync(detector, cancellationToken);
            }

            /// <inheritdoc cref="ILaserSource.GetActiveLaserAsync" />
            [GenerateSyncMethod]
            public Task<int> GetActiveLaserAsync(System.Threading.CancellationToken cancellationToken = default)
            {
                return laserSourceDelegate.GetActiveLaserAsync(cancellationToken);
            }

            /// <inheritdoc cref="IDetectorDevice.GetDetectorDarkStateAsync" />
            [GenerateSyncMethod]
            public Task<EDarkState> GetDetectorDarkStateAsync(int detector, System.Threading.CancellationToken cancellationToken = default)
            {
                return detectorDeviceDelegate.GetDetectorDarkStateAsync(detector, cancellationToken);
            }

            /// <inheritdoc cref="ILaserSource.GetFactoryPowerAsync(int,int)" />
            [GenerateSyncMethod]
            public Task<FactoryPowerReading> GetFactoryPowerAsync(int output, int wavelength, System.Threading.CancellationToken cancellationToken)
            {
                // Unlike its neighbours, this method has no default for the cancellation token, so
                // callers must pass one.
                return laserSourceDelegate.GetFactoryPowerAsync(output, wavelength, cancellationToken);
            }

            /// <inheritdoc cref="IInsertionLossMeter.GetILReferenceAsync(int,int)" />
            [GenerateSyncMethod]
            public Task<double> GetILReferenceAsync(int detector, int wavelength, System.Threading.CancellationToken cancellationToken = default)
            {
                // Reads back the IL reference for one detector and wavelength; setting and taking
                // references also go to the power meter delegate.
                return powerMeterDelegate.GetILReferenceAsync(detector, wavelength, cancellationToken);
            }

            /// <inheritdoc cref="ILaserSource.GetOutputChannelAsync" />
            [GenerateSyncMethod]
            public Task<int> GetOutputChannelAsync(System.Threading.CancellationToken cancellationToken = default)
            {
                return laserSourceDelegate.GetOutputChannelAsync(cancellationToken);
            }

            /// <inheritdoc cref="ISwitchController.GetSwitchChannelAsync(int)" />
            [GenerateSyncMethod]
            public Task<int> GetSwitchChannelAsync(int switchIndex, System.Threading.CancellationToken cancellationToken = default)
            {
                return switchControllerDelegate.GetSwitchChannelAsync(switchIndex, cancellationToken);
            }

            /// <inheritdoc cref="IPowerMeter.ReadILAsync(int,int)" />
            [GenerateSyncMethod]
            public Task<double> ReadILAsync(int detector, int wavelength, System.Threading.CancellationToken cancellationToken = default)
            {
                return powerMeterDelegate.ReadILAsync(detector, wavelength, cancellationToken);
            }

            /// <inheritdoc cref="ILaserSourceWithMonitor.ReadMonitorPowerAsync(int)" />
            [GenerateSyncMethod]
            public Task<double> ReadMonitorPowerAsync(int wavelength, System.Threading.CancellationToken cancellationToken = default)
            {
                return laserSourceDelegate.ReadMonitorPowerAsync(wavelength, cancellationToken);
            }

            /// <inheritdoc cref="IPowerMeter.ReadMultipleILsAsync(IEnumerable{int},int)" />
            [GenerateSyncMethod]
            public Task<List<double>> ReadMultipleILsAsync(IEnumerable<int> detectors, int wavelength, System.Threading.CancellationToken cancellationToken = default)
            {
                // The detector list and the wavelength are forwarded unchanged; the power meter
                // delegate shapes the returned list.
                return powerMeterDelegate.ReadMultipleILsAsync(detectors, wavelength, cancellationToken);
            }

            /// <inheritdoc cref="IPowerMeter.ReadMultiplePowersAsync(IEnumerable{int},int)" />
            [GenerateSyncMethod]
            public Task<List<double>> ReadMultiplePowersAsync(IEnumerable<int> detectors, int wavelength, System.Threading.CancellationToken cancellationToken = default)
            {
                return powerMeterDelegate.ReadMultiplePowersAsync(detectors, wavelength, cancellationToken);
            }

            /// <inheritdoc cref="IPowerMeter.ReadPowerAsync(int,int)" />
            [GenerateSyncMethod]
            public Task<double> ReadPowerAsync(int detector, int wavelength, System.Threading.CancellationToken cancellationToken = default)
            {
                return powerMeterDelegate.ReadPowerAsync(detector, wavelength, cancellationToken);
            }

            /// <inheritdoc cref="IInsertionLossMeter.ReferenceILAsync(int,int)" />
            [GenerateSyncMethod]
            public Task<double> ReferenceILAsync(int detector, int wavelength, System.Threading.CancellationToken cancellationToken = default)
            {
                return powerMeterDelegate.ReferenceILAsync(detector, wavelength, cancellationToken);
            }

            /// <inheritdoc cref="IInsertionLossMeter.ReferenceILAsync(int,int,bool)" />
            [GenerateSyncMethod]
            public Task<double> ReferenceILAsync(int detector, int wavelength, bool applyReferenceToAllDetectors, System.Threading.CancellationToken cancellationToken = default)
            {
                // The flag that applies one reference to all detectors is passed straight through
                // to the power meter delegate.
                return powerMeterDelegate.ReferenceILAsync(detector, wavelength, applyReferenceToAllDetectors, cancellationToken);
            }

            /// <inheritdoc cref="IPowerMeterWithReferencePersistence.SaveILReferencesAsync" />
            [GenerateSyncMethod]
            public async Task SaveILReferencesAsync(System.Threading.CancellationToken cancellationToken = default)
            {
                // Both checks run before anything is sent, so on old firmware the device never
                // receives the save command.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                if (RequiresILReferenceSave == false)
                {
                    // The same firmware threshold that set RequiresILReferenceSave appears in this
                    // message.
                    throw new NotSupportedException(catalogProvider.CurrentCatalog.GetString($"IL Reference Persistence is not supported by firmware versions older than 2.8.20 on {Name} devices."));
                }

                // "*OPC?" follows the save, so the reply arrives only after the device finishes,
                // and a successful save answers "1".
                var response = await connection.QueryAsync($"REF;SAVE;*OPC?{Environment.NewLine}", cancellationToken);
                // A reply that is not an integer fails here. An integer reply other than 1, such
                // as "0", passes this parse and fails the next check instead.
                if (int.TryParse(response, out var result) == false)
                {
                    throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response saving the IL references. Expected: 1. Received: {1}.", Name, response));
                }

                if (result != 1)
                {
                    throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response saving the IL references. Expected: 1. Received: {1}.", Name, result));
                }
            }

            /// <inheritdoc cref="IInsertionLossMeter.SetILReferenceAsync(int,int,double)" />
            [GenerateSyncMethod]
            public Task SetILReferenceAsync(int detector, int wavelength, double reference, System.Threading.CancellationToken cancellationToken = default)
            {
                // The reference value is forwarded as a double; its formatting on the wire is done
                // by the power meter delegate.
                return powerMeterDelegate.SetILReferenceAsync(detector, wavelength, reference, cancellationToken);
            }

            /// <inheritdoc cref="ILaserSource.TurnOffLaserAsync" />
            [GenerateSyncMethod]
            public Task TurnOffLaserAsync(System.Threading.CancellationToken cancellationToken = default)
            {
                // SupportsTurningOffLaser reports true, and the actual command comes from the
                // laser source delegate.
                return laserSourceDelegate.TurnOffLaserAsync(cancellationToken);
            }

            /// <inheritdoc cref="ILaserSource.TurnOnLaserAsync(int)" />
            [GenerateSyncMethod]
            public Task TurnOnLaserAsync(int wavelength, System.Threading.CancellationToken cancellationToken = default)
            {
                // The wavelength is forwarded without being checked against Wavelengths here.
                return laserSourceDelegate.TurnOnLaserAsync(wavelength, cancellationToken);
            }


            /// <summary>
            /// The *IDN? model field names the model: one containing "110" is an RLM110, any other
            /// an RLM100.
            /// </summary>
            protected internal override void HandleIDNResponse(string[] idnResponseParts)
            {
                // The model field is the second element of the split reply, so the array needs at
                // least two entries or the indexer throws.
                model = idnResponseParts[1].Contains("110") ? ERLMModel.RLM110 : ERLMModel.RLM100;
            }

            /// <inheritdoc cref="IRLM.GetRLModeAsync" />
            [GenerateSyncMethod]
            public async Task<ERLMode> GetRLModeAsync(CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                // The query helper turns a timeout into a device exception carrying the localized
                // message built here.
                var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"RL:MODE?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving RL mode.", Name), cancellationToken);

                // A reply the converter does not recognize becomes an
                // UnexpectedDeviceResponseException rather than an ArgumentException.
                return ParseMode(response, rlModeConverter, "RL mode");
            }

            /// <inheritdoc cref="IRLM.SetRLModeAsync" />
            [GenerateSyncMethod]
            public async Task SetRLModeAsync(ERLMode rlMode, CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                // All four checks run before any command goes out, so a rejected mode leaves the
                // device's current mode unchanged.
                deviceExceptionDelegate.ThrowExceptionIfRLModeIsUnknown(rlMode);
                deviceExceptionDelegate.ThrowExceptionIfSingleModeAndMaximumResolutionRLNotSupported(rlMode);
                // This check uses the SupportedRLModes computed at the last refresh, so changing
                // the fibre needs a refresh before new modes are accepted.
                deviceExceptionDelegate.ThrowExceptionIfRLModeNotSupported(rlMode);

                await SetModeAsync("RL:MODE", rlModeConverter.ToString(rlMode), "RL mode", cancellationToken);
            }

            /// <inheritdoc cref="IRLM.GetPositionBModeAsync" />
            [GenerateSyncMethod]
            public async Task<EPositionBMode> GetPositionBModeAsync(CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"RL:POSB?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving position B mode.", Name), cancellationToken);

                return ParseMode(response, positionBConverter, "position B mode");
            }

            /// <inheritdoc cref="IRLM.SetPositionBModeAsync" />
            [GenerateSyncMethod]
            public async Task SetPositionBModeAsync(EPositionBMode positionBMode, CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                // Position B is not checked against any supported list; whatever the converter
                // produces is sent and must be echoed back exactly.
                await SetModeAsync("RL:POSB", positionBConverter.ToString(positionBMode), "position B mode", cancellationToken);
            }

            /// <inheritdoc cref="IRLM.GetGainModeAsync" />
            [GenerateSyncMethod]
            public async Task<EGainMode> GetGainModeAsync(CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"RL:GAIN?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving gain mode.", Name), cancellationToken);

                return ParseMode(response, gainModeConverter, "gain mode");
            }

            /// <inheritdoc cref="IRLM.SetGainModeAsync" />
            [GenerateSyncMethod]
            public async Task SetGainModeAsync(EGainMode gainMode, CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                // Like position B, the gain mode is sent without a supported-mode check.
                await SetModeAsync("RL:GAIN", gainModeConverter.ToString(gainMode), "gain mode", cancellationToken);
            }

            /// <inheritdoc cref="IRLM.GetLengthModeAsync" />
            [GenerateSyncMethod]
            public async Task<ELengthMode> GetLengthModeAsync(CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"RL:LENG?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving length mode.", Name), cancellationToken);

                return ParseMode(response, lengthModeConverter, "length mode");
            }

            /// <inheritdoc cref="IRLM.SetLengthModeAsync" />
            [GenerateSyncMethod]
            public async Task SetLengthModeAsync(ELengthMode lengthMode, CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                // The check against the supported length modes comes before the set command,
                // mirroring the supported-mode check in SetRLModeAsync.
                deviceExceptionDelegate.ThrowExceptionIfLengthModeNotSupported(lengthMode);

                await SetModeAsync("RL:LENG", lengthModeConverter.ToString(lengthMode), "length mode", cancellationToken);
            }

            /// <inheritdoc cref="IRLM.GetILResolutionAsync" />
            [GenerateSyncMethod]
            public async Task<EResolution> GetILResolutionAsync(CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                // Both getter and setter require firmware that supports IL resolution; on older
                // firmware they throw before any query.
                deviceExceptionDelegate.ThrowExceptionIfILResolutionNotSupported();

                var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"IL:RES?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving IL resolution.", Name), cancellationToken);

                return ParseMode(response, resolutionConverter, "IL resolution");
            }

            /// <inheritdoc cref="IRLM.SetILResolutionAsync" />
            [GenerateSyncMethod]
            public async Task SetILResolutionAsync(EResolution resolution, CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                deviceExceptionDelegate.ThrowExceptionIfILResolutionNotSupported();
                // The setter adds a check on the requested resolution that the getter does not
                // have.
                deviceExceptionDelegate.ThrowExceptionIfILResolutionIs1Digit(resolution);

                await SetModeAsync("IL:RES", resolutionConverter.ToString(resolution), "IL resolution", cancellationToken);
            }

            /// <inheritdoc cref="IRLM.GetDUTILAsync" />
            [GenerateSyncMethod]
            public async Task<double> GetDUTILAsync(int wavelength, CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                // The wavelength is validated locally before the query, so an unsupported
                // wavelength never reaches the device.
                deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

                var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"RL:DUTIL? {wavelength}{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving DUT IL.", Name), cancellationToken);

                return ParseNumber(response, "DUT IL");
            }

            /// <inheritdoc cref="IRLM.SetDUTILAsync" />
            [GenerateSyncMethod]
            public async Task SetDUTILAsync(int wavelength, double il, CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

                // The value is rounded to two decimals with a dot separator; for example 1.234 is
                // sent as "1.23", whatever the current culture.
                var value = il.ToString("F2", CultureInfo.InvariantCulture);
                // Set, "*OPC" and the read-back query go in one line, so the reply is the value
                // the device holds after the change.
                var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"RL:DUTIL {wavelength},{value};*OPC;RL:DUTIL? {wavelength}{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting DUT IL.", Name), cancellationToken);

                // The read-back is compared at two decimals. A reply of "1.2300" parses to 1.23
                // and formats as "1.23", which matches the "1.23" that was sent.
                ThrowExceptionIfNotSet(ParseNumber(response, "DUT IL"), value, response, "DUT IL");
            }

            /// <inheritdoc cref="IRLM.GetRLReferenceAsync" />
            [GenerateSyncMethod]
            public async Task<double> GetRLReferenceAsync(CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"REF:RL?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving RL reference.", Name), cancellationToken);

                return ParseNumber(response, "RL reference");
            }

            /// <inheritdoc cref="IRLM.SetRLReferenceAsync" />
            [GenerateSyncMethod]
            public async Task SetRLReferenceAsync(double reference, CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                // Formatted the same way as the DUT IL value, so the read-back comparison uses the
                // same two-decimal string.
                var value = reference.ToString("F2", CultureInfo.InvariantCulture);
                var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"REF:RL {value};*OPC;REF:RL?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting RL reference.", Name), cancellationToken);

                ThrowExceptionIfNotSet(ParseNumber(response, "RL reference"), value, response, "RL reference");
            }

            /// <inheritdoc cref="IRLM.ReferenceRLAsync" />
            [GenerateSyncMethod]
            public async Task<double> ReferenceRLAsync(CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                // With no argument, the reference command takes a new reference; the trailing
                // query returns the value that was just stored.
                var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"REF:RL;*OPC;REF:RL?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out referencing RL.", Name), cancellationToken);

                return ParseNumber(response, "RL reference");
            }

            /// <inheritdoc cref="IRLM.ReadRLAsync(int, CancellationToken)" />
            [GenerateSyncMethod]
            public Task<RLReading> ReadRLAsync(int wavelength, CancellationToken cancellationToken = default)
            {
                // With only a wavelength, the argument text is just the wavelength.
                return InternalReadRLAsync(wavelength, $"{wavelength}", cancellationToken);
            }

            /// <inheritdoc cref="IRLM.ReadRLAsync(int, double, CancellationToken)" />
            [GenerateSyncMethod]
            public Task<RLReading> ReadRLAsync(int wavelength, double lengthReference, CancellationToken cancellationToken = default)
            {
                // Formatting with the invariant culture keeps a decimal dot; for example 1310 and
                // 2.5 become "1310,2.5", whereas a comma decimal culture would give "1310,2,5" and
                // shift the arguments.
                return InternalReadRLAsync(wavelength, string.Create(CultureInfo.InvariantCulture, $"{wavelength},{lengthReference}"), cancellationToken);
            }

            /// <inheritdoc cref="IRLM.ReadRLAsync(int, double, double, CancellationToken)" />
            [GenerateSyncMethod]
            public Task<RLReading> ReadRLAsync(int wavelength, double lengthReferenceA, double lengthReferenceB, CancellationToken cancellationToken = default)
            {
                // Two length references give three comma-separated arguments, for example
                // "1310,2.5,3" for 1310, 2.5 and 3.0.
                return InternalReadRLAsync(wavelength, string.Create(CultureInfo.InvariantCulture, $"{wavelength},{lengthReferenceA},{lengthReferenceB}"), cancellationToken);
            }

            /// <inheritdoc cref="IRLM.GetTraceDiagnosticsAsync" />
            [GenerateSyncMethod]
            public async Task<TraceDiagnostics> GetTraceDiagnosticsAsync(CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"RL:TRAC:DIAG?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving trace diagnostics.", Name), cancellationToken);

                try
                {
                    // A reply of "null" deserializes to null; turning that into a JsonException
                    // sends it through the same wrapping as malformed JSON.
                    return JsonSerializer.Deserialize<TraceDiagnostics>(response) ?? throw new JsonException();
                }
                catch (Exception ex) when (ex is JsonException or NotImplementedException)
                {
                    // Only JSON and NotImplementedException failures are wrapped with the raw
                    // reply; any other exception passes through unchanged.
                    throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to trace diagnostics query. Response is not valid trace diagnostics. Received: {1}.", Name, response), ex);
                }
            }

            /// <summary>
            /// Reads RL with "READ:RL? {arguments}"; the reply is "RLa,RLb,RLtotal,length", where
            /// "--" is no reading and a leading "&lt;" is below the range.
            /// </summary>
            [GenerateSyncMethod]
            private async Task<RLReading> InternalReadRLAsync(int wavelength, string arguments, CancellationToken cancellationToken = default)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                // The wavelength is checked for all three ReadRLAsync overloads, since they all
                // end up here.
                deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

                var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"READ:RL? {arguments}{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading RL.", Name), cancellationToken);

                // A reply such as "45.2,--,<60,12.5" splits into four fields: RLa 45.2 in range,
                // RLb with no reading, a total of 60 below range, and a length of 12.5.
                var values = response.Split(',');
                // Any other field count is rejected before parsing, so the fixed indices below are
                // always valid.
                if (values.Length != 4)
                {
                    throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading RL. Response does not match the \"RLa,RLb,RLtotal,Length\" format expected. Received: {1}.", Name, response));
                }

                // The first three fields may carry the "--" or "<" markers, while the length field
                // must be a plain number.
                return new RLReading(ParseReading(values[0]), ParseReading(values[1]), ParseReading(values[2]), ParseNumber(values[3], "RL length"));
            }

            /// <summary>
            /// Sends "{header} {value};*OPC;{header}?" and checks that the device reports the value.
            /// </summary>
            [GenerateSyncMethod]
            private async Task SetModeAsync(string header, string value, string modeName, CancellationToken cancellationToken = default)
            {
                // One line sets the value, waits for completion and reads it back, so the reply is
                // the device's value after the change.
                var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"{header} {value};*OPC;{header}?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting {1}.", Name, modeName), cancellationToken);

                // The comparison is exact and character for character; a reply that differs in
                // case or spacing from the converter's token is reported as unexpected.
                if (response != value)
                {
                    throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting {1}. Expected: {2}. Received: {3}.", Name, modeName, value, response));
                }
            }

            /// <summary>
            /// Turns the converter's ArgumentException into a device response exception that
            /// carries the raw reply. Other exception types are not caught.
            /// </summary>
            private TEnum ParseMode<TEnum>(string response, IEnumConverter<TEnum> converter, string modeName) where TEnum : Enum
            {
                try
                {
                    return converter.ToEnum(response);
                }
                catch (ArgumentException ex)
                {
                    throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to {1} query. Received: {2}.", Name, modeName, response), ex);
                }
            }

            private double ParseNumber(string response, string valueName)
            {
                // NumberStyles.Float accepts a sign, a decimal dot, an exponent and surrounding
                // spaces but no thousands separators, so "1.5e-3" parses and "1,500" does not.
                if (!double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                {
                    throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading {1}. Response is not a valid number. Received: {2}.", Name, valueName, response));
                }
                return value;
            }

            private ReadingValue ParseReading(string value)
            {
                // "--" means there is no reading; it becomes NaN with range status None instead of
                // a parse failure.
                if (value == "--")
                {
                    return new ReadingValue(double.NaN, ERangeStatus.None);
                }

                // One leading "<" is removed before parsing; for example "<60.00" parses as 60 and
                // is flagged OutOfLowerRange.
                var reading = ParseNumber(value.TrimStart('<'), "RL");
                // The range status is taken from the original text, because the trimmed copy no
                // longer has the "<".
                return new ReadingValue(reading, value.StartsWith('<') ? ERangeStatus.OutOfLowerRange : ERangeStatus.InRange);
            }

            private void ThrowExceptionIfNotSet(double reportedValue, string value, string response, string valueName)
            {
                // The number the device reports is reformatted to two decimals and compared with
                // the string that was sent, so differences beyond the second decimal do not cause
                // a failure.
                if (reportedValue.ToString("F2", CultureInfo.InvariantCulture) != value)
                {
                    throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting {1}. Expected: {2}. Received: {3}.", Name, valueName, value, response));
                }
            }
        }
    }
}
