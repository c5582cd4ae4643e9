/*
 * Drives a polarization measurement device over a text command connection and exposes its
 * detectors, switches, wavelengths and PER (polarization extinction ratio) readings. The
 * constructor builds one helper delegate per capability, and every helper shares the same
 * connection. Each public member except Name and the three methods that throw
 * NotSupportedException either forwards to one of these delegates or sends its own query and
 * parses the reply. InitializeAsync must run before anything else: it marks the device initialized
 * and calls RefreshAsync. RefreshAsync fills the cached fields that the uninitialized-guarded
 * properties then return.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Globalization;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.InsertionLoss;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;
using Cybevel.Hardware.Exceptions;
using Cybevel.Hardware.Connections;
using Cybevel.Core.Localization;
using Hardware.Generators.Attributes;

namespace Cybevel.Hardware.Devices.Polarization;

/// <summary>
/// Represents a Cybevel Polarization Controller
/// </summary>
[GenerateSyncMethods]
public partial class PEM : CybevelDevice, IPEM
{
    /// <summary>
    /// Cached by RefreshAsync on every refresh. GetActiveLaserAsync reads its first entry, so after
    /// a refresh it is expected to hold at least one wavelength.
    /// </summary>
    private List<int> wavelengths;
    private int numberOfDetectors;
    /// <summary>
    /// Built from the detector count read in the same refresh. It is never assigned through a
    /// property because Detectors only has a getter.
    /// </summary>
    private IReadOnlyList<DeviceDetector> detectors;
    private int numberOfOutputs;
    /// <summary>
    /// The first switch here supplies NumberOfOutputs, so a refresh expects this list to have at
    /// least one entry.
    /// </summary>
    private List<DeviceSwitch> switches;
    private FiberInformation fiber;
    /// <summary>
    /// Maps EPERMode values to and from the device's text tokens. The get and set PER mode methods
    /// share it, so the token that is sent and the token that is compared on read-back come from
    /// one place.
    /// </summary>
    private readonly PERModeConverter perModeConverter;
    private readonly AutoPowerAdjustmentStateConverter autoPowerAdjustmentStateConverter;
    private readonly CybevelPowerMeterDelegate powerMeterDelegate;
    private readonly GetDetectorsDelegate getDetectorsDelegate;
    private readonly CybevelLaserSourceDelegate laserSourceDelegate;
    private readonly SwitchControllerDelegate switchControllerDelegate;
    private readonly DetectorDeviceDelegate detectorDeviceDelegate;
    private readonly DeviceExceptionDelegate deviceExceptionDelegate;
    /// <summary>
    /// Sets a longer connection timeout for the initialization window only. InitializeAsync
    /// restores the timeout on every exit path.
    /// </summary>
    private readonly InitializationTimeoutConfigurer timeoutConfigurer;

    /// <summary>
    /// Constructs a <see cref="PEM"/>
    /// </summary>
    /// <param name="connection">The <see cref="IConnection"/> used to communicate with the device</param>
    /// <param name="serialNumber">The device serial number</param>
    /// <param name="catalogProvider">The <see cref="ICatalogProvider"/> used for translating device response values and error messages</param>
    /// <param name="firmwareVersion">The device firmware version</param>
    internal PEM(IConnection connection, string serialNumber, ICatalogProvider catalogProvider, Version firmwareVersion = null) : base(connection, serialNumber, firmwareVersion, catalogProvider)
    {
        // Every delegate gets this device and the shared connection, plus the command strings it
        // uses. The laser source and the switch controller are both given "ROUT:CHAN", so output
        // channel changes and switch channel changes address the same command.
        this.powerMeterDelegate = new CybevelPowerMeterDelegate(this, connection, "SENS:POW:NUM?", "REF:IL", catalogProvider);
        this.getDetectorsDelegate = new GetDetectorsDelegate(this, connection, 0, "SENS:POW:INFO?", catalogProvider);
        this.laserSourceDelegate = new CybevelLaserSourceDelegate(this, connection, "ROUT:CHAN", catalogProvider);
        this.switchControllerDelegate = new SwitchControllerDelegate(this, connection, 0, "ROUT:INFO?", "ROUT:CHAN", false, catalogProvider);
        // The first template takes a detector number through string.Format, so detector 2 becomes
        // "DARK:DET2". The second string is passed as a fixed command with no placeholder.
        this.detectorDeviceDelegate = new DetectorDeviceDelegate(this, connection, "DARK:DET{0}", "DARK:DET0", catalogProvider);
        this.deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
        this.timeoutConfigurer = new InitializationTimeoutConfigurer(connection);
        this.perModeConverter = new PERModeConverter();
        this.autoPowerAdjustmentStateConverter = new AutoPowerAdjustmentStateConverter();
    }

    /// <inheritdoc />
    public override string Name => "PEM";

    /// <inheritdoc />
    public EPEMModel Model
    {
        // Returns a fixed model once the guard passes. No device query is made.
        get
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return EPEMModel.PEM400;
        }
    }

    /// <inheritdoc />
    public bool SupportsTurningOffLaser
    {
        // Reports false after the guard, even though TurnOffLaserAsync still forwards to the laser
        // source delegate.
        get
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return false;
        }
    }

    /// <inheritdoc />
    public int NumberOfDetectors
    {
        get
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return this.numberOfDetectors;
        }
        private set
        {
            this.numberOfDetectors = value;
        }
    }

    /// <inheritdoc />
    public IReadOnlyList<Modular.Modules.IModule> Detectors
    {
        // Returns the list built by the last RefreshAsync. The list is typed as modules, but it
        // holds DeviceDetector entries.
        get
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return this.detectors;
        }
    }

    /// <inheritdoc />
    public int NumberOfOutputs
    {
        get
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return this.numberOfOutputs;
        }
        private set
        {
            this.numberOfOutputs = value;
        }
    }

    /// <inheritdoc />
    public List<int> Wavelengths
    {
        get
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized(); 
            return this.wavelengths;
        }
        private set
        {
            this.wavelengths = value;
        }
    }

    /// <inheritdoc />
    public List<DeviceSwitch> Switches
    {
        get
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return this.switches;
        }
        private set
        {
            this.switches = value;
        }
    }

    /// <inheritdoc />
    public FiberInformation Fiber
    {
        get
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return this.fiber;
        }
        private set
        {
            this.fiber = value;
        }
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public override async Task InitializeAsync()
    {
        // The timeout is raised before base initialization so that the base handshake and the
        // refresh queries both run under it.
        this.timeoutConfigurer.ConfigureInitiailizationTimeout((int)ETimeout.Initialization_2_5s);
        try
        {
            // If base initialization fails, the timeout is restored here and the exception is
            // rethrown. IsInitialized is never set in that case, and the finally block below is
            // never reached.
            await base.InitializeAsync();
        }
        catch (Exception)
        {
            this.timeoutConfigurer.RestoreTimeout();
            throw;
        }
        // The flag is set before RefreshAsync because RefreshAsync starts with the uninitialized
        // guard and would reject the call otherwise.
        this.IsInitialized = true;
        try
        {
            await RefreshAsync();
        }
        catch (Exception)
        {
            // A failed refresh leaves the cached fields partly filled. Clearing the flag makes
            // every guarded member reject calls until initialization succeeds.
            this.IsInitialized = false;
            throw;
        }
        finally
        {
            // Runs on both success and refresh failure, so the raised timeout never outlives
            // InitializeAsync.
            this.timeoutConfigurer.RestoreTimeout();
        }
    }

    /// <inheritdoc />
    public override void Uninitialize()
    {
        // Only defers to the base class. The cached wavelengths, detectors and switches stay in
        // place and are overwritten by the next refresh.
        base.Uninitialize();
    }

    /// <summary>
    /// Reinitializes the device, refreshing the detectors, outputs, switches, wavelengths, and fiber information
    /// </summary>
    [GenerateSyncMethod]
    public override async Task RefreshAsync()
    {        
        // Refreshing requires a device that is already initialized. InitializeAsync sets the flag
        // just before calling this method.
        this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        // The steps run in order, and each one awaits the device before the next begins. If any
        // step throws, the fields already assigned keep their new values and the later fields keep
        // their old ones.
        this.Wavelengths = await this.laserSourceDelegate.GetWavelengthsAsync();
        this.NumberOfDetectors = await this.powerMeterDelegate.GetNumberOfDetectorsAsync();
        // The detector list is fetched for the count just read, so the number of detectors and the
        // list agree after each refresh.
        // Assigned through the field because Detectors has no setter.
        this.detectors = await this.getDetectorsDelegate.GetDetectorsAsync(this.NumberOfDetectors);
        // The switch list must be read before NumberOfOutputs, which indexes into it below.
        this.Switches = await this.switchControllerDelegate.GetSwitchesAsync();
        // The fiber description is fixed rather than queried from the device.
        this.Fiber = new FiberInformation(EFiberType.Panda, ECoreSize.Unknown);
        // Selects the first switch as the output switch used by the laser source delegate. This
        // pairs with reading the output count from Switches[0].
        this.laserSourceDelegate.SetOutputSwitchIndex(0);
	    // Requires at least one switch: indexing an empty list throws ArgumentOutOfRangeException
	    // and ends the refresh at this point. The count is the number of channels on that first
	    // switch.
	    this.NumberOfOutputs = this.Switches[0].NumberOfChannels;
        // Set again so that a direct refresh call ends in the initialized state as well.
        this.IsInitialized = true;
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public async Task<EPERMode> GetPERModeAsync(CancellationToken cancellationToken = default)
    {
        this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        // The query is newline-terminated, and the timeout message passed in is raised if the
        // device does not answer in time. The raw reply is handed to the converter unmodified.
        var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, "PER:SENS?" + Environment.NewLine, this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving PER mode.", this.Name), cancellationToken);
        try
        {
            // The converter signals an unknown token with ArgumentException. That exception is
            // turned into UnexpectedDeviceResponseException, which carries the raw reply.
            return this.perModeConverter.ToEnum(response);
        }
        catch (ArgumentException)
        {
            throw new UnexpectedDeviceResponseException(this, this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to PER mode query. Expected: fast or standard. Received: {1}.", this.Name, response));
        }
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public async Task SetPERModeAsync(EPERMode perMode, CancellationToken cancellationToken = default)
    {
        this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        // The enum is converted first, so a value the converter cannot map fails before anything
        // is sent.
        var perModeCommandValue = this.perModeConverter.ToString(perMode);
        // Set, wait for completion through *OPC, and read back are all sent in one line. If the
        // converter yields "fast", the line is "PER:SENS fast;*OPC;PER:SENS?". The single reply
        // checked below is the read-back value.
        var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, "PER:SENS " + perModeCommandValue + ";*OPC;PER:SENS?" + Environment.NewLine, this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting PER mode.", this.Name), cancellationToken);
        // The read-back must equal the sent token exactly, using ordinal and case-sensitive string
        // equality, or the set is treated as failed.
        if (response != perModeCommandValue)
        {
            throw new UnexpectedDeviceResponseException(this, this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting PER mode. Expected: {1}. Received: {2}.", this.Name, perModeCommandValue, response));
        }
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public async Task<double> ReadMinimumPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
    {
        this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        // The wavelength is validated before the detector, so a call where both are bad reports
        // the wavelength.
        this.deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
        this.deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
        // For detector 1 at 1550, the command is "READ:PER:MIN:DET1? 1550" followed by the
        // newline.
        var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"READ:PER:MIN:DET{detector}? {wavelength}" + Environment.NewLine, this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading minimum power.", this.Name), cancellationToken);
        // Parsing uses the invariant culture, so "1.5E-3" parses the same on any machine locale. A
        // reply like "1,5" fails, because NumberStyles.Float does not allow a comma separator.
        if (!double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out var minimumPower))
        {
            throw new UnexpectedDeviceResponseException(this, this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading minimum power. Response is not a valid number. Received: {1}.", this.Name, response));
        }
        return minimumPower;
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public async Task<double> ReadMaximumPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
    {
        this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        this.deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
        this.deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
        // This mirrors ReadMinimumPowerAsync with the MAX query. The guards, parsing and error
        // handling are the same.
        var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"READ:PER:MAX:DET{detector}? {wavelength}" + Environment.NewLine, this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading maximum power.", this.Name), cancellationToken);
        if (!double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out var maximumPower))
        {
            throw new UnexpectedDeviceResponseException(this, this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading maximum power. Response is not a valid number. Received: {1}.", this.Name, response));
        }
        return maximumPower;
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public async Task SetAutoPowerAdjustmentStateAsync(EAutoPowerAdjustmentState autoPowerAdjustmentState, CancellationToken cancellationToken = default)
    {
        this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        var autoPowerAdjustmentStateCommandValue = this.autoPowerAdjustmentStateConverter.ToString(autoPowerAdjustmentState);
        // The same set, *OPC, read-back pattern as SetPERModeAsync. The reply must match the
        // converter's token exactly.
        var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, "SOURce:POW:AUTO " + autoPowerAdjustmentStateCommandValue + ";*OPC;SOURce:POW:AUTO?" + Environment.NewLine, this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting auto power adjustment state.", this.Name), cancellationToken);
        if (response != autoPowerAdjustmentStateCommandValue)
        {
            throw new UnexpectedDeviceResponseException(this, this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting auto power adjustment state. Expected: {1}. Received: {2}.", this.Name, autoPowerAdjustmentStateCommandValue, response));
        }
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public async Task<EAutoPowerAdjustmentState> GetAutoPowerAdjustmentStateAsync(CancellationToken cancellationToken = default)
    {
        this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, "SOURce:POW:AUTO?" + Environment.NewLine, this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving auto power adjustment state.", this.Name), cancellationToken);
        try
        {
            // Per the error message, the expected tokens are "0" or "1". Anything else raises
            // ArgumentException from the converter, which is rewrapped below.
            return this.autoPowerAdjustmentStateConverter.ToEnum(response);
        }
        catch (ArgumentException)
        {
            throw new UnexpectedDeviceResponseException(this, this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to auto power adjustment state query. Expected: 0 or 1. Received: {1}.", this.Name, response));
        }
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task ChangeMultipleSwitchesChannelsAsync(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels, CancellationToken cancellationToken = default)
    {
        // This and the other one-line forwarders do no guard checks of their own. Validation and
        // the device exchange happen entirely in the delegate that receives the call.
        return this.switchControllerDelegate.ChangeMultipleSwitchesChannelsAsync(deviceSwitchesAndChannels, cancellationToken);
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task ChangeOutputChannelAsync(int output, CancellationToken cancellationToken = default)
    {
        return this.laserSourceDelegate.ChangeOutputChannelAsync(output, cancellationToken);
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task ChangeSwitchChannelAsync(int switchIndex, int channel, CancellationToken cancellationToken = default)
    {
        return this.switchControllerDelegate.ChangeSwitchChannelAsync(switchIndex, channel, cancellationToken);
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task DarkAllDetectorsAsync(CancellationToken cancellationToken = default)
    {
        return this.detectorDeviceDelegate.DarkAllDetectorsAsync(cancellationToken);
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task DarkDetectorAsync(int detector, CancellationToken cancellationToken = default)
    {
        return this.detectorDeviceDelegate.DarkDetectorAsync(detector, cancellationToken);
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task<int> GetActiveLaserAsync(CancellationToken cancellationToken = default)
    {
        this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        // Answers from the cached list without querying the device. It returns the first
        // wavelength from the last refresh and throws if that list is empty.
        return Task.FromResult(this.Wavelengths[0]);
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task<EDarkState> GetDetectorDarkStateAsync(int detector, CancellationToken cancellationToken = default)
    {
        // The exception is thrown synchronously because the method is not async. The caller sees
        // it at the call itself, not when awaiting a faulted task.
        throw new NotSupportedException(this.catalogProvider.CurrentCatalog.GetString("Getting detector dark states is currently not supported by the {0}", this.Name));
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task<double> GetILReferenceAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
    {
        return this.powerMeterDelegate.GetILReferenceAsync(detector, wavelength, cancellationToken);
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task<int> GetOutputChannelAsync(CancellationToken cancellationToken = default)
    {
        return this.laserSourceDelegate.GetOutputChannelAsync(cancellationToken);
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task<int> GetSwitchChannelAsync(int switchIndex, CancellationToken cancellationToken = default)
    {
        return this.switchControllerDelegate.GetSwitchChannelAsync(switchIndex, cancellationToken);
    }
    
    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task<double> ReadILAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
    {
        // Like GetDetectorDarkStateAsync, this throws at the call rather than returning a faulted
        // task.
        throw new NotSupportedException(this.catalogProvider.CurrentCatalog.GetString("Reading IL is currently not supported by the {0}", this.Name));
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task<double> ReferenceILAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
    {
        return this.powerMeterDelegate.ReferenceILAsync(detector, wavelength, cancellationToken);
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task<double> ReferenceILAsync(int detector, int wavelength, bool applyReferenceToAllDetectors, CancellationToken cancellationToken = default)
    {
        return this.powerMeterDelegate.ReferenceILAsync(detector, wavelength, applyReferenceToAllDetectors, cancellationToken);
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task SetILReferenceAsync(int detector, int wavelength, double reference, CancellationToken cancellationToken = default)
    {
        // This is also thrown synchronously at the call.
        throw new NotSupportedException(this.catalogProvider.CurrentCatalog.GetString("Setting the IL reference is currently not supported by the {0}", this.Name));
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task TurnOffLaserAsync(CancellationToken cancellationToken = default)
    {
        return this.laserSourceDelegate.TurnOffLaserAsync(cancellationToken);
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public Task TurnOnLaserAsync(int wavelength, CancellationToken cancellationToken = default)
    {
        this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        this.deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
        // Only validates the initialized state and the wavelength, and sends nothing to the
        // device. A supported wavelength leads to an already completed task.
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    [GenerateSyncMethod]
    public async Task<PERReading> ReadPERAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
    {
        this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        this.deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
        this.deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
        // For detector 2 at 1310, the command is "READ:PER:DET2? 1310" followed by the newline.
        // The reply is expected as four comma-separated fields in the order IL, PER, angle,
        // maximum power.
        var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, $"READ:PER:DET{detector}? {wavelength}" + Environment.NewLine, this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading PER.", this.Name), cancellationToken);
        var values = response.Split(',');
        // Exactly four fields are required. A missing field or an extra comma gives a different
        // count and rejects the whole reply before any field is parsed.
        if (values.Length != 4)
        {
            throw new UnexpectedDeviceResponseException(this, this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading PER. Response does not match the \"IL,PER,Angle,Maximum Power\" format expected. Received: {1}.", this.Name, response));
        }
        double insertionLoss;
        // The device marks an unavailable value with "--" or "nan". That field becomes NaN instead
        // of causing an error, and the same rule applies to all four fields.
        if (values[0] == "--" || values[0] == "nan")
        {
            insertionLoss = double.NaN;
        }
        else if (!double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out insertionLoss))
        {
            throw new UnexpectedDeviceResponseException(this, this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading PER. IL value is not a valid number. Received: {1}. Full response: {2}.", this.Name, values[0], response));
        }
        double per;
        if (values[1] == "--" || values[1] == "nan")
        {
            per = double.NaN;
        }
        else if (!double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out per))
        {
            throw new UnexpectedDeviceResponseException(this, this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading PER. PER value is not a valid number. Received: {1}. Full response: {2}.", this.Name, values[1], response));
        }
        double angle;
        if (values[2] == "--" || values[2] == "nan")
        {
            angle = double.NaN;
        }
        else if (!double.TryParse(values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out angle))
        {
            throw new UnexpectedDeviceResponseException(this, this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading PER. Angle value is not a valid number. Received: {1}. Full response: {2}.", this.Name, values[2], response));
        }
        // A NaN angle passes this check, because comparisons with NaN are always false. So "--"
        // still yields a reading, and only numeric angles outside -90 to 90 are rejected. For
        // example, 95.0 throws, while -90 and 90 are accepted.
        if (angle < -90 || angle > 90)
        {
            throw new UnexpectedDeviceResponseException(this, this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading PER. Angle value is not a valid polarization angle. Angle must be between -90 and 90. Angle: {1}. Full response: {2}.", this.Name, angle, response));
        }
        double maximumPower;
        if (values[3] == "--" || values[3] == "nan")
        {
            maximumPower = double.NaN;
        }
        else if (!double.TryParse(values[3], NumberStyles.Float, CultureInfo.InvariantCulture, out maximumPower))
        {
            throw new UnexpectedDeviceResponseException(this, this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response reading PER. Maximum power value is not a valid number. Received: {1}. Full response: {2}.", this.Name, values[3], response));
        }
        // A reply of "0.5,25.3,-12.0,-3.2" yields IL 0.5, PER 25.3, angle -12 and maximum power
        // -3.2 in the returned reading.
        return new PERReading(insertionLoss, per, angle, maximumPower);
    }
}
