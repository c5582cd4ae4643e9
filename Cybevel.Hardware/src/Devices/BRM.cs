/*
 * Exposes one backreflection instrument as a power meter, laser source, switch controller,
 * darkable detector device, backreflection meter and fiber device over a single connection. Most
 * calls are handed to per-capability delegate objects that the constructor builds around the same
 * connection and this instance. Initialization shortens the connection timeout, runs the base
 * handshake, marks the device initialized, picks IL reference persistence from the firmware
 * version, then refreshes the cached wavelengths, detectors, switches, fiber data and output
 * count. IL compensation and IL reference saving are sent as text commands here. Each async
 * operation has a sync twin with the same steps.
 */
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.InsertionLoss;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;
using Hardware.Generators.Attributes;
using Cybevel.Core;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices
{
    namespace Backreflection
    {
        /// <inheritdoc cref="IBRM" />
        [GenerateSyncMethods]
        public class BRM : CybevelDevice, IBRM
        {
            /// <summary>
            /// Backing field for RequiresILReferenceSave. Initialize sets it from the firmware
            /// version, and both SaveILReferences methods check it before sending the save command.
            /// </summary>
            private bool requiresILSaving;
            /// <summary>
            /// Cached wavelength list, replaced by each Refresh. The Wavelengths getter returns
            /// this same list instance, not a copy.
            /// </summary>
            private List<int> wavelengths;
            private int numberOfDetectors;
            /// <summary>
            /// Detector modules built by Refresh from NumberOfDetectors. Refresh assigns this field
            /// directly because Detectors has no setter.
            /// </summary>
            private IReadOnlyList<DeviceDetector> detectors;
            /// <summary>
            /// Channel count of the switch chosen as laser output during the last Refresh. It is 0
            /// until a Refresh finishes.
            /// </summary>
            private int numberOfOutputs;
            /// <summary>
            /// Cached switch list from the last Refresh. Refresh indexes into it with the resolved
            /// output switch index, so it must be filled before that lookup.
            /// </summary>
            private List<DeviceSwitch> switches;
            private FiberInformation fiber;

            /// <summary>
            /// Capability delegates, each built once in the constructor around the shared
            /// connection. The forwarding methods below pass their work to them.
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
            /// Lowers the connection timeout for initialization and restores the previous value
            /// later. Both Initialize methods must call RestoreTimeout on every exit path, or later
            /// commands run under the initialization timeout.
            /// </summary>
            private readonly InitializationTimeoutConfigurer timeoutConfigurer;
            /// <summary>
            /// Picks which entry of Switches drives the laser output. Refresh calls it with this
            /// device once the switches and fiber data are loaded.
            /// </summary>
            private readonly OutputSwitchIndexResolver outputSwitchIndexResolver;

            /// <summary>
            /// Internal constructor, so instances come from code in this assembly. firmwareVersion
            /// defaults to null and is passed on to the base class.
            /// </summary>
            internal BRM(IConnection connection, string serialNumber, ICatalogProvider catalogProvider, Version firmwareVersion = null)
                : base(connection, serialNumber, firmwareVersion, catalogProvider)
            {
                powerMeterDelegate = new(this, connection, catalogProvider);
                getDetectorsDelegate = new(this, connection, catalogProvider);
                laserSourceDelegate = new(this, connection, catalogProvider);
                switchControllerDelegate = new(this, connection, catalogProvider);
                // The detector delegate gets the dark command templates for this instrument. The
                // first has a {0} slot for one detector and the second darks all detectors in one
                // command.
                detectorDeviceDelegate = new(this, connection, "DARK:DET{0}", "DARK:ALL", catalogProvider);
                backreflectionMeterDelegate = new(this, connection, catalogProvider);
                getFiberInformationDelegate = new(this, connection, catalogProvider);
                // Unlike the other delegates, it gets no connection. It is used here only for the
                // initialization guard in the getters and the direct command methods.
                deviceExceptionDelegate = new(this, catalogProvider);
                timeoutConfigurer = new(connection);
                outputSwitchIndexResolver = new();
            }

            /// <inheritdoc cref="IDevice.Name" />
            public override string Name => "BRM";

            /// <inheritdoc cref="IBRM.Model" />
            public EBRMModel Model
            {
                get
                {
                    // Even this constant throws before initialization, so callers get the same
                    // guard as for the hardware-backed properties.
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    // The model is fixed for this class and is not queried from the device.
                    return EBRMModel.BRM100;
                }
            }

            /// <inheritdoc cref="IDetectorDevice.NumberOfDetectors" />
            public int NumberOfDetectors
            {
                get
                {
                    // The value comes from the last Refresh. It does not change until the next
                    // Refresh, even if the hardware changes.
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    return numberOfDetectors;
                }
                private set => numberOfDetectors = value;
            }

            /// <inheritdoc cref="IDiscretePowerMeter.Detectors" />
            public IReadOnlyList<IModule> Detectors
            {
                get
                {
                    // Returns the DeviceDetector list as IModule items through read-only list
                    // covariance. It is null until a Refresh has run.
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    return detectors;
                }
            }

            /// <inheritdoc cref="ILaserSource.NumberOfOutputs" />
            public int NumberOfOutputs
            {
                get
                {
                    // Derived in Refresh from the channel count of the resolved output switch, not
                    // queried directly.
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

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

                    // The caller receives the cached list itself. Changes made to it stay visible
                    // through this property until Refresh assigns a new list.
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

                    // Like Wavelengths, this returns the cached list reference from the last
                    // Refresh.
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

                    // Constant true after the initialization check. TurnOffLaser passes straight
                    // through to the laser delegate.
                    return true;
                }
            }

            /// <inheritdoc cref="IPowerMeterWithReferencePersistence.RequiresILReferenceSave" />
            public bool RequiresILReferenceSave
            {
                get
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                    // True only when the firmware is 2.8.20 or newer. For example, 2.8.19 gives
                    // false and 2.9.0 gives true. It is meaningful only after Initialize sets it.
                    return requiresILSaving;
                }
                private set => requiresILSaving = value;
            }

            /// <inheritdoc cref="IDevice.InitializeAsync" />
            [GenerateSyncMethod]
            public override async Task InitializeAsync()
            {
                // The timeout is shortened before the base handshake so that an unresponsive
                // device fails quickly during initialization.
                timeoutConfigurer.ConfigureInitiailizationTimeout((int)ETimeout.Initialization_2_5s);

                try
                {
                    // If the base handshake fails, IsInitialized is not set here and the cached
                    // fields keep their previous values.
                    await base.InitializeAsync();
                }
                catch (Exception)
                {
                    // This path never reaches the second try/finally, so the timeout must be
                    // restored here before rethrowing.
                    timeoutConfigurer.RestoreTimeout();
                    throw;
                }

                // Set before RefreshAsync because RefreshAsync begins with the initialization
                // guard and would throw without it.
                IsInitialized = true;
                RequiresILReferenceSave = FirmwareVersion >= new Version(2, 8, 20);

                try
                {
                    // RefreshAsync fills the cached values that the property getters return.
                    await RefreshAsync();
                }
                catch (Exception)
                {
                    // A failed refresh leaves the cache partly filled, so the device is marked
                    // uninitialized again and the getters refuse to expose that state.
                    IsInitialized = false;

                    throw;
                }
                finally
                {
                    // The finally block restores the timeout after both a successful refresh and a
                    // failed one.
                    timeoutConfigurer.RestoreTimeout();
                }
            }

            /// <inheritdoc cref="IDevice.Uninitialize" />
            public override void Uninitialize()
            {
                // Only the base uninitialization runs. The cached lists and counts are not cleared
                // here.
                base.Uninitialize();
            }

            /// <inheritdoc cref="IDevice.RefreshAsync" />
            [GenerateSyncMethod]
            public override async Task RefreshAsync()
            {
                // Refresh is only valid after initialization. InitializeAsync sets IsInitialized
                // beforehand so it can call this method.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                // Each query below runs in turn on the shared connection. An exception leaves the
                // earlier fields updated and the later ones unchanged.
                Wavelengths = await laserSourceDelegate.GetWavelengthsAsync();
                // The detector count is read first because the next call needs it to build that
                // many detector modules.
                NumberOfDetectors = await powerMeterDelegate.GetNumberOfDetectorsAsync();
                // The result is written to the field because Detectors has no setter.
                detectors = await getDetectorsDelegate.GetDetectorsAsync(NumberOfDetectors);
                // Switches must be loaded before the output switch is resolved and indexed below.
                Switches = await switchControllerDelegate.GetSwitchesAsync();
                // Fiber information is loaded before the resolver runs, which receives this
                // instance with its properties already filled.
                Fiber = await getFiberInformationDelegate.GetFiberInformationAsync();

                // The resolver reads this device's refreshed state to choose the output switch
                // index. It must run after all the loads above.
                var activeOutputSwitchIndex = outputSwitchIndexResolver.DetermineOuputSwitchIndex(this);
                // The laser delegate is told which switch carries the outputs, so its output
                // channel calls work on that switch.
                laserSourceDelegate.SetOutputSwitchIndex(activeOutputSwitchIndex);
                // The index must fall inside Switches, or the list indexer throws. For example, if
                // the resolver returns 0 and Switches[0] has 4 channels, NumberOfOutputs becomes
                // 4.
                NumberOfOutputs = Switches[activeOutputSwitchIndex].NumberOfChannels;

                // It is already true when called from InitializeAsync, and it stays true on a
                // direct refresh that succeeds.
                IsInitialized = true;
            }

            /// <inheritdoc cref="ILaserSource.ChangeOutputChannelAsync(int)" />
            [GenerateSyncMethod]
            public Task ChangeOutputChannelAsync(int output, System.Threading.CancellationToken cancellationToken = default)
            {
                // Forwarded to the laser delegate, which Refresh has given the output switch
                // index. The valid range of output depends on that switch.
                return laserSourceDelegate.ChangeOutputChannelAsync(output, cancellationToken);
            }

            /// <inheritdoc cref="ISwitchController.ChangeSwitchChannelAsync(int,int)" />
            [GenerateSyncMethod]
            public Task ChangeSwitchChannelAsync(int switchIndex, int channel, System.Threading.CancellationToken cancellationToken = default)
            {
                // switchIndex addresses an entry of the Switches list as loaded by Refresh.
                return switchControllerDelegate.ChangeSwitchChannelAsync(switchIndex, channel, cancellationToken);
            }

            /// <inheritdoc cref="ISwitchController.ChangeMultipleSwitchesChannelsAsync(IEnumerable{DeviceSwitchAndChannelPair})" />
            [GenerateSyncMethod]
            public Task ChangeMultipleSwitchesChannelsAsync(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels, System.Threading.CancellationToken cancellationToken = default)
            {
                return switchControllerDelegate.ChangeMultipleSwitchesChannelsAsync(deviceSwitchesAndChannels, cancellationToken);
            }

            /// <inheritdoc cref="IDetectorDeviceWithDarking.DarkAllDetectorsAsync" />
            [GenerateSyncMethod]
            public Task DarkAllDetectorsAsync(System.Threading.CancellationToken cancellationToken = default)
            {
                // Uses the all-detectors dark command that the constructor gave the detector
                // delegate.
                return detectorDeviceDelegate.DarkAllDetectorsAsync(cancellationToken);
            }

            /// <inheritdoc cref="IBackreflectionMeter.DarkBRDetectorAsync" />
            [GenerateSyncMethod]
            public Task DarkBRDetectorAsync(System.Threading.CancellationToken cancellationToken = default)
            {
                // The backreflection detector is darked through its own delegate, separate from
                // the power meter detectors.
                return backreflectionMeterDelegate.DarkBRDetectorAsync(cancellationToken);
            }

            /// <inheritdoc cref="IDetectorDeviceWithDarking.DarkDetectorAsync" />
            [GenerateSyncMethod]
            public Task DarkDetectorAsync(int detector, System.Threading.CancellationToken cancellationToken = default)
            {
                return detectorDeviceDelegate.DarkDetectorAsync(detector, cancellationToken);
            }

            /// <inheritdoc cref="ILaserSource.GetActiveLaserAsync" />
            [GenerateSyncMethod]
            public Task<int> GetActiveLaserAsync(System.Threading.CancellationToken cancellationToken = default)
            {
                return laserSourceDelegate.GetActiveLaserAsync(cancellationToken);
            }

            /// <inheritdoc cref="IBackreflectionMeter.GetBRReferenceAsync" />
            [GenerateSyncMethod]
            public Task<double> GetBRReferenceAsync(int wavelength, System.Threading.CancellationToken cancellationToken = default)
            {
                return backreflectionMeterDelegate.GetBRReferenceAsync(wavelength, cancellationToken);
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
                // Unlike the other async methods, the cancellation token here has no default
                // value, so callers must pass one.
                return laserSourceDelegate.GetFactoryPowerAsync(output, wavelength, cancellationToken);
            }

            /// <inheritdoc cref="IPowerMeter.GetILCompensationEnabledAsync" />
            [GenerateSyncMethod]
            public async Task<bool> GetILCompensationEnabledAsync(System.Threading.CancellationToken cancellationToken = default)
            {
                // The check runs before any traffic, so an uninitialized device never receives
                // this query.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                // The query wrapper throws a device timeout exception with this localized text if
                // the device does not answer in time.
                var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"LAS:COMP?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving IL compensation enabled setting.", Name), cancellationToken);

                // The reply is matched as an exact string. Only "1" and "0" are accepted, and
                // anything else, including an empty reply, throws with the received text.
                return response switch
                {
                    "1" => true,
                    "0" => false,
                    _ => throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to IL compensation enabled query. Expected: 0 or 1. Received: {1}.", Name, response)),
                };
            }

            /// <inheritdoc cref="IInsertionLossMeter.GetILReferenceAsync(int,int)" />
            [GenerateSyncMethod]
            public Task<double> GetILReferenceAsync(int detector, int wavelength, System.Threading.CancellationToken cancellationToken = default)
            {
                // Reads the stored IL reference for one detector and wavelength through the power
                // meter delegate.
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

            /// <inheritdoc cref="IBackreflectionMeter.ReadBRAsync" />
            [GenerateSyncMethod]
            public Task<ReadingValue> ReadBRAsync(int wavelength, System.Threading.CancellationToken cancellationToken = default)
            {
                return backreflectionMeterDelegate.ReadBRAsync(wavelength, cancellationToken);
            }

            /// <inheritdoc cref="IPowerMeter.ReadILAsync(int,int)" />
            [GenerateSyncMethod]
            public Task<double> ReadILAsync(int detector, int wavelength, System.Threading.CancellationToken cancellationToken = default)
            {
                // IL readings come from the power meter delegate, relative to the IL reference
                // stored for that detector and wavelength.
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
                // The detectors parameter hides the detectors field inside this method. The
                // sequence goes to the delegate unchanged.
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

            /// <inheritdoc cref="IBackreflectionMeter.ReferenceBRAsync" />
            [GenerateSyncMethod]
            public Task<double> ReferenceBRAsync(int wavelength, System.Threading.CancellationToken cancellationToken = default)
            {
                return backreflectionMeterDelegate.ReferenceBRAsync(wavelength, cancellationToken);
            }

            /// <inheritdoc cref="IInsertionLossMeter.ReferenceILAsync(int,int)" />
            [GenerateSyncMethod]
            public Task<double> ReferenceILAsync(int detector, int wavelength, System.Threading.CancellationToken cancellationToken = default)
            {
                // Takes a new IL reference for a single detector at the given wavelength.
                return powerMeterDelegate.ReferenceILAsync(detector, wavelength, cancellationToken);
            }

            /// <inheritdoc cref="IInsertionLossMeter.ReferenceILAsync(int,int,bool)" />
            [GenerateSyncMethod]
            public Task<double> ReferenceILAsync(int detector, int wavelength, bool applyReferenceToAllDetectors, System.Threading.CancellationToken cancellationToken = default)
            {
                // The flag asks the delegate to apply the new reference to all detectors as well,
                // not just the one given.
                return powerMeterDelegate.ReferenceILAsync(detector, wavelength, applyReferenceToAllDetectors, cancellationToken);
            }

            /// <inheritdoc cref="IPowerMeterWithReferencePersistence.SaveILReferencesAsync" />
            [GenerateSyncMethod]
            public async Task SaveILReferencesAsync(System.Threading.CancellationToken cancellationToken = default)
            {
                // The guard runs first, because RequiresILReferenceSave is only meaningful after
                // Initialize has set it.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                // Firmware older than 2.8.20 cannot store references, so the call fails locally
                // and nothing is sent.
                if (RequiresILReferenceSave == false)
                {
                    // NotSupportedException, rather than a device response error, signals that
                    // this firmware lacks the feature.
                    throw new NotSupportedException(catalogProvider.CurrentCatalog.GetString($"IL Reference Persistence is not supported by firmware versions older than 2.8.20 on {Name} devices."));
                }

                // The save is chained with the IEEE 488.2 *OPC? query, so the single reply arrives
                // only after the save completes. This plain query has no timeout-specific message.
                var response = await connection.QueryAsync($"REF;SAVE;*OPC?{Environment.NewLine}", cancellationToken);
                // int.TryParse accepts surrounding whitespace, so " 1" passes. Non-numeric text
                // such as "ERR" throws here with the raw response.
                if (int.TryParse(response, out var result) == false)
                {
                    throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response saving the IL references. Expected: 1. Received: {1}.", Name, response));
                }

                // A numeric reply other than 1 means the save was not confirmed. For example, "0"
                // parses to 0 and throws with that value.
                if (result != 1)
                {
                    throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response saving the IL references. Expected: 1. Received: {1}.", Name, result));
                }
            }

            /// <inheritdoc cref="IBackreflectionMeter.SetBRReferenceAsync" />
            [GenerateSyncMethod]
            public Task SetBRReferenceAsync(int wavelength, double reference, System.Threading.CancellationToken cancellationToken = default)
            {
                // Stores a backreflection reference value for one wavelength through the
                // backreflection delegate.
                return backreflectionMeterDelegate.SetBRReferenceAsync(wavelength, reference, cancellationToken);
            }

            /// <inheritdoc cref="IPowerMeter.SetILCompensationEnabledAsync" />
            [GenerateSyncMethod]
            public async Task SetILCompensationEnabledAsync(bool enabled, System.Threading.CancellationToken cancellationToken = default)
            {
                // The check runs before any traffic, so an uninitialized device never receives the
                // set command.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                // The requested state is encoded as "1" or "0". This string is both sent and
                // expected back.
                var ilCompensationEnabledValue = enabled ? "1" : "0";
                // Set, wait for completion with *OPC, then read back with LAS:COMP?. The one query
                // therefore returns the setting the device actually holds.
                var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"LAS:COMP {ilCompensationEnabledValue};*OPC;LAS:COMP?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting IL compensation enabled setting.", Name), cancellationToken);

                // A read-back that differs means the setting did not take. For example, asking to
                // enable and getting "0" throws with Expected 1 and Received 0.
                if (response != ilCompensationEnabledValue)
                {
                    // The direction picks the error text, so the message says whether enabling or
                    // disabling failed.
                    if (enabled == true)
                    {
                        throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response enabling IL compensation mode. Expected: {1}. Received: {2}.", Name, ilCompensationEnabledValue, response));
                    }
                    else
                    {
                        throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response disabling IL compensation mode. Expected: {1}. Received: {2}.", Name, ilCompensationEnabledValue, response));
                    }
                }
            }

            /// <inheritdoc cref="IInsertionLossMeter.SetILReferenceAsync(int,int,double)" />
            [GenerateSyncMethod]
            public Task SetILReferenceAsync(int detector, int wavelength, double reference, System.Threading.CancellationToken cancellationToken = default)
            {
                // Writes a given IL reference value instead of measuring one.
                return powerMeterDelegate.SetILReferenceAsync(detector, wavelength, reference, cancellationToken);
            }

            /// <inheritdoc cref="ILaserSource.TurnOffLaserAsync" />
            [GenerateSyncMethod]
            public Task TurnOffLaserAsync(System.Threading.CancellationToken cancellationToken = default)
            {
                // Allowed because SupportsTurningOffLaser is true for this device.
                return laserSourceDelegate.TurnOffLaserAsync(cancellationToken);
            }

            /// <inheritdoc cref="ILaserSource.TurnOnLaserAsync(int)" />
            [GenerateSyncMethod]
            public Task TurnOnLaserAsync(int wavelength, System.Threading.CancellationToken cancellationToken = default)
            {
                // The wavelength selects which laser turns on. Wavelengths lists the values the
                // device reported.
                return laserSourceDelegate.TurnOnLaserAsync(wavelength, cancellationToken);
            }

            /// <inheritdoc cref="BRM.InitializeAsync" />
            public override void Initialize()
            {
                // The sync path mirrors InitializeAsync step for step. The timeout is shortened
                // before the blocking base handshake.
                timeoutConfigurer.ConfigureInitiailizationTimeout((int)ETimeout.Initialization_2_5s);

                try
                {
                    // On failure, the catch below restores the timeout itself, because the later
                    // finally is never reached.
                    base.Initialize();
                }
                catch (Exception)
                {
                    timeoutConfigurer.RestoreTimeout();
                    throw;
                }

                // Set before Refresh so that Refresh's initialization guard passes.
                IsInitialized = true;
                RequiresILReferenceSave = FirmwareVersion >= new Version(2, 8, 20);

                try
                {
                    // Refresh fills the cache with the same query order as RefreshAsync.
                    Refresh();
                }
                catch (Exception)
                {
                    // A failed refresh marks the device uninitialized again so its partial cache
                    // is not exposed.
                    IsInitialized = false;

                    throw;
                }
                finally
                {
                    // The timeout is restored whether the refresh succeeded or threw.
                    timeoutConfigurer.RestoreTimeout();
                }
            }

            /// <inheritdoc cref="BRM.RefreshAsync" />
            public override void Refresh()
            {
                // Same guard and order as RefreshAsync. Initialize sets IsInitialized just before
                // calling this method.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                // The queries are blocking calls on the shared connection, run one after another
                // in the same order as the async version.
                Wavelengths = laserSourceDelegate.GetWavelengths();
                NumberOfDetectors = powerMeterDelegate.GetNumberOfDetectors();
                detectors = getDetectorsDelegate.GetDetectors(NumberOfDetectors);
                Switches = switchControllerDelegate.GetSwitches();
                Fiber = getFiberInformationDelegate.GetFiberInformation();

                // The resolver runs only once switches and fiber data are loaded, as in
                // RefreshAsync.
                var activeOutputSwitchIndex = outputSwitchIndexResolver.DetermineOuputSwitchIndex(this);
                laserSourceDelegate.SetOutputSwitchIndex(activeOutputSwitchIndex);
                // The index must lie inside Switches, or the indexer throws before NumberOfOutputs
                // changes.
                NumberOfOutputs = Switches[activeOutputSwitchIndex].NumberOfChannels;

                // Refresh leaves the device marked initialized once all cached values are loaded.
                IsInitialized = true;
            }

            /// <inheritdoc cref="ILaserSource.ChangeOutputChannel(int)" />
            public void ChangeOutputChannel(int output)
            {
                // Blocking counterpart of ChangeOutputChannelAsync. The switch used depends on the
                // index set during Refresh.
                laserSourceDelegate.ChangeOutputChannel(output);
            }

            /// <inheritdoc cref="ISwitchController.ChangeSwitchChannel(int,int)" />
            public void ChangeSwitchChannel(int switchIndex, int channel)
            {
                switchControllerDelegate.ChangeSwitchChannel(switchIndex, channel);
            }

            /// <inheritdoc cref="ISwitchController.ChangeMultipleSwitchesChannels(IEnumerable{DeviceSwitchAndChannelPair})" />
            public void ChangeMultipleSwitchesChannels(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels)
            {
                switchControllerDelegate.ChangeMultipleSwitchesChannels(deviceSwitchesAndChannels);
            }

            /// <inheritdoc cref="IDetectorDeviceWithDarking.DarkAllDetectors" />
            public void DarkAllDetectors()
            {
                // Blocking form of the all-detectors dark, using the DARK:ALL template from the
                // constructor.
                detectorDeviceDelegate.DarkAllDetectors();
            }

            /// <inheritdoc cref="IBackreflectionMeter.DarkBRDetector" />
            public void DarkBRDetector()
            {
                backreflectionMeterDelegate.DarkBRDetector();
            }

            /// <inheritdoc cref="IDetectorDeviceWithDarking.DarkDetector(int)" />
            public void DarkDetector(int detector)
            {
                detectorDeviceDelegate.DarkDetector(detector);
            }

            /// <inheritdoc cref="ILaserSource.GetActiveLaser" />
            public int GetActiveLaser()
            {
                return laserSourceDelegate.GetActiveLaser();
            }

            /// <inheritdoc cref="IBackreflectionMeter.GetBRReference(int)" />
            public double GetBRReference(int wavelength)
            {
                return backreflectionMeterDelegate.GetBRReference(wavelength);
            }

            /// <inheritdoc cref="IDetectorDevice.GetDetectorDarkState(int)" />
            public EDarkState GetDetectorDarkState(int detector)
            {
                return detectorDeviceDelegate.GetDetectorDarkState(detector);
            }

            /// <inheritdoc cref="ILaserSource.GetFactoryPower(int,int)" />
            public FactoryPowerReading GetFactoryPower(int output, int wavelength)
            {
                // Both output and wavelength are passed to the laser delegate unchanged.
                return laserSourceDelegate.GetFactoryPower(output, wavelength);
            }

            /// <inheritdoc cref="IPowerMeter.GetILCompensationEnabled" />
            public bool GetILCompensationEnabled()
            {
                // Sync twin of GetILCompensationEnabledAsync, with the same guard and the same
                // reply handling.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                // Blocking query. It throws a device timeout exception with this localized message
                // if no reply arrives.
                var response = connection.QueryOrThrowDeviceTimeoutException(this, $"LAS:COMP?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving IL compensation enabled setting.", Name));

                // Only the exact strings "1" and "0" map to a bool. Any other reply throws with
                // the text received.
                return response switch
                {
                    "1" => true,
                    "0" => false,
                    _ => throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to IL compensation enabled query. Expected: 0 or 1. Received: {1}.", Name, response)),
                };
            }

            /// <inheritdoc cref="IInsertionLossMeter.GetILReference(int,int)" />
            public double GetILReference(int detector, int wavelength)
            {
                return powerMeterDelegate.GetILReference(detector, wavelength);
            }

            /// <inheritdoc cref="ILaserSource.GetOutputChannel" />
            public int GetOutputChannel()
            {
                // Returns the current output channel as the laser delegate reports it.
                return laserSourceDelegate.GetOutputChannel();
            }

            /// <inheritdoc cref="ISwitchController.GetSwitchChannel(int)" />
            public int GetSwitchChannel(int switchIndex)
            {
                return switchControllerDelegate.GetSwitchChannel(switchIndex);
            }

            /// <inheritdoc cref="IBackreflectionMeter.ReadBR(int)" />
            public ReadingValue ReadBR(int wavelength)
            {
                return backreflectionMeterDelegate.ReadBR(wavelength);
            }

            /// <inheritdoc cref="IPowerMeter.ReadIL(int,int)" />
            public double ReadIL(int detector, int wavelength)
            {
                return powerMeterDelegate.ReadIL(detector, wavelength);
            }

            /// <inheritdoc cref="ILaserSourceWithMonitor.ReadMonitorPower(int)" />
            public double ReadMonitorPower(int wavelength)
            {
                return laserSourceDelegate.ReadMonitorPower(wavelength);
            }

            /// <inheritdoc cref="IPowerMeter.ReadMultipleILs(IEnumerable{int},int)" />
            public List<double> ReadMultipleILs(IEnumerable<int> detectors, int wavelength)
            {
                // The sequence of detector numbers goes unchanged to the delegate, which returns
                // one value per reading.
                return powerMeterDelegate.ReadMultipleILs(detectors, wavelength);
            }

            /// <inheritdoc cref="IPowerMeter.ReadMultiplePowers(IEnumerable{int},int)" />
            public List<double> ReadMultiplePowers(IEnumerable<int> detectors, int wavelength)
            {
                return powerMeterDelegate.ReadMultiplePowers(detectors, wavelength);
            }

            /// <inheritdoc cref="IPowerMeter.ReadPower(int,int)" />
            public double ReadPower(int detector, int wavelength)
            {
                return powerMeterDelegate.ReadPower(detector, wavelength);
            }

            /// <inheritdoc cref="IBackreflectionMeter.ReferenceBR(int)" />
            public double ReferenceBR(int wavelength)
            {
                return backreflectionMeterDelegate.ReferenceBR(wavelength);
            }

            /// <inheritdoc cref="IInsertionLossMeter.ReferenceIL(int,int)" />
            public double ReferenceIL(int detector, int wavelength)
            {
                return powerMeterDelegate.ReferenceIL(detector, wavelength);
            }

            /// <inheritdoc cref="IInsertionLossMeter.ReferenceIL(int,int,bool)" />
            public double ReferenceIL(int detector, int wavelength, bool applyReferenceToAllDetectors)
            {
                // The flag also applies the new reference to every detector, as in the async
                // overload.
                return powerMeterDelegate.ReferenceIL(detector, wavelength, applyReferenceToAllDetectors);
            }

            /// <inheritdoc cref="IPowerMeterWithReferencePersistence.SaveILReferences" />
            public void SaveILReferences()
            {
                // The initialization guard comes first so that the firmware flag below has been
                // set.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                if (RequiresILReferenceSave == false)
                {
                    throw new NotSupportedException(catalogProvider.CurrentCatalog.GetString($"IL Reference Persistence is not supported by firmware versions older than 2.8.20 on {Name} devices."));
                }

                // The blocking query chains the save with *OPC?, so the reply comes back after the
                // save completes.
                var response = connection.Query($"REF;SAVE;*OPC?{Environment.NewLine}");
                // A reply that does not parse as an integer throws with the raw text.
                if (int.TryParse(response, out var result) == false)
                {
                    throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response saving the IL references. Expected: 1. Received: {1}.", Name, response));
                }

                // Only 1 confirms the save. Any other integer throws with the parsed number.
                if (result != 1)
                {
                    throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response saving the IL references. Expected: 1. Received: {1}.", Name, result));
                }
            }

            /// <inheritdoc cref="IBackreflectionMeter.SetBRReference(int,double)" />
            public void SetBRReference(int wavelength, double reference)
            {
                backreflectionMeterDelegate.SetBRReference(wavelength, reference);
            }

            /// <inheritdoc cref="IPowerMeter.SetILCompensationEnabled(bool)" />
            public void SetILCompensationEnabled(bool enabled)
            {
                // Sync twin of SetILCompensationEnabledAsync: the same guard, command chain and
                // read-back check.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();

                var ilCompensationEnabledValue = enabled ? "1" : "0";
                // One blocking query sets the value, waits with *OPC and reads the setting back.
                var response = connection.QueryOrThrowDeviceTimeoutException(this, $"LAS:COMP {ilCompensationEnabledValue};*OPC;LAS:COMP?{Environment.NewLine}", catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting IL compensation enabled setting.", Name));

                // A mismatch between the read-back and the requested "1" or "0" throws, with the
                // message worded for enabling or disabling.
                if (response != ilCompensationEnabledValue)
                {
                    if (enabled == true)
                    {
                        throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response enabling IL compensation mode. Expected: {1}. Received: {2}.", Name, ilCompensationEnabledValue, response));
                    }
                    else
                    {
                        throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected {0} response disabling IL compensation mode. Expected: {1}. Received: {2}.", Name, ilCompensationEnabledValue, response));
                    }
                }
            }

            /// <inheritdoc cref="IInsertionLossMeter.SetILReference(int,int,double)" />
            public void SetILReference(int detector, int wavelength, double reference)
            {
                // Writes the reference for one detector and wavelength without measuring.
                powerMeterDelegate.SetILReference(detector, wavelength, reference);
            }

            /// <inheritdoc cref="ILaserSource.TurnOffLaser" />
            public void TurnOffLaser()
            {
                laserSourceDelegate.TurnOffLaser();
            }

            /// <inheritdoc cref="ILaserSource.TurnOnLaser(int)" />
            public void TurnOnLaser(int wavelength)
            {
                // Blocking counterpart of TurnOnLaserAsync, forwarded to the laser delegate with
                // the same wavelength.
                laserSourceDelegate.TurnOnLaser(wavelength);
            }
        }
    }
}
