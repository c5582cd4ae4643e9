  using System;
  using System.Globalization;
  using System.Diagnostics.CodeAnalysis;
  using System.Threading;
  using System.Threading.Tasks;
  using Cybevel.Core.Localization;
  using Cybevel.Hardware.Connections;
  using Cybevel.Hardware.Converters;
  using Cybevel.Hardware.Devices.Attenuation;
  using Cybevel.Hardware.Devices.General;
  using Cybevel.Hardware.Exceptions;
  using Hardware.Generators.Attributes;
  
  namespace Cybevel.Hardware.Devices.Modular.Modules.Attenuation;
  
  /// <summary>
  /// Drives one attenuator module over the instrument connection with text commands addressed by
  /// Index, for example ":Input2:Attenuation 10;*OPC?".
  /// </summary>
  [GenerateSyncMethods]
  public class AttenuatorModule : IAttenuatorModule
  {
    private readonly IDevice parentDevice;
    private readonly IConnection connection;
    private readonly BeamBlockStateConverter beamBlockStateConverter;
    private readonly DeviceExceptionDelegate deviceExceptionDelegate;
    private readonly WaitForOperationCompleteDelegate waitForOperationCompleteDelegate;
    private readonly ModuleWithWavelengthRangeDelegate moduleWithWavelengthRangeDelegate;
    private readonly ICatalogProvider catalogProvider;
    
    private int index;
    private double maximumAttenuation;
    private int minimumWavelength;
    private int maximumWavelength;
    private FiberInformation fiber;
    
    
        
    /// <summary>
    /// Limits and fiber data are taken as given and never read back from the device; range checks
    /// and response checks rely on them.
    /// </summary>
    internal AttenuatorModule(IDevice parentDevice, EAttenuatorModuleType moduleType,
                              int index,
                              double maximumAttenuation,
                              int minimumWavelength, int maximumWavelength,
                              FiberInformation fiber,
                              [NotNull] IConnection connection,
                              [NotNull] ICatalogProvider catalogProvider)
    {
      this.parentDevice = parentDevice;
      this.connection = connection;
      this.catalogProvider = catalogProvider;
      this.deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
      this.moduleWithWavelengthRangeDelegate = new ModuleWithWavelengthRangeDelegate(
        parentDevice, this, "Input", index, connection, false, catalogProvider);
      this.waitForOperationCompleteDelegate = new WaitForOperationCompleteDelegate(
        parentDevice, connection, deviceExceptionDelegate, catalogProvider);

      this.Index = index;
      this.MinimumWavelength = minimumWavelength;
      this.MaximumWavelength = maximumWavelength;
      this.MaximumAttenuation = maximumAttenuation;
      this.Fiber = fiber;
      // Maps between EBeamBlockState and the device's text values; the same converter is used for
      // sending and parsing, so both directions stay consistent.
      this.beamBlockStateConverter = new BeamBlockStateConverter();
      this.Type = moduleType;
    }
    
    
    
    /// <summary>
    /// Gets the attenuator module's module type.
    /// </summary>
    public EAttenuatorModuleType Type { get; private set; }
    
    /// <summary>
    /// Gets the index of this attenuator module.
    /// </summary>
    /// <remarks>
    /// Indexes are zero-based.
    /// </remarks>
    public int Index
    {
      get
      {
        // Index and the limit properties below all throw until the parent device is initialized,
        // so any command built from them fails early too.
        this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
  
        return this.index;
      }
      
      private set
      {
        this.index = value;
      }
    }
    
    /// <summary>
    /// Gets the optic fiber information, including serial number, wavelength range, and length.
    /// </summary>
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
    
    public double MaximumAttenuation
    {
      get
      {
        this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
      
        return this.maximumAttenuation;
      }
      
      private set
      {
        this.maximumAttenuation = value;
      }
    }
    
    public int MinimumWavelength
    {
      get
      {
        this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
        return this.minimumWavelength;
      }
      
      private set
      {
        this.minimumWavelength = value;
      }
    }
    
    public int MaximumWavelength
    {
      get
      {
        this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
        return this.maximumWavelength;
      }
      
      private set
      {
        this.maximumWavelength = value;
      }
    }
    
    
    
    /// <summary>
    /// Asynchronously changes the attenuation of this attenuator module, in decibels.
    /// </summary>
    /// <param name="attenuation">The attenuation to set, in decibels.</param>
    /// <param name="cancellationToken">Used for cancelling the timeout operation.</param>
    /// <returns>A task for changing the attenuation of the attenuator module.</returns>
    [GenerateSyncMethod]
    public async Task ChangeAttenuationAsync(double attenuation, [NotNull] CancellationToken cancellationToken = default)
    {
      // Range is checked locally before anything is sent, so an out-of-range value never reaches
      // the device.
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
      this.deviceExceptionDelegate.ThrowExceptionIfModuleAttenuationOutOfRange(this, attenuation);
    
      // "*OPC?" makes the device answer only once the attenuation command is done, so the reply is
      // expected to be "1". The value is formatted with the invariant culture.
      string response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(this.parentDevice,
        string.Create(CultureInfo.InvariantCulture, $":Input{this.Index}:Attenuation {attenuation};*OPC?{Environment.NewLine}"),
        this.catalogProvider.CurrentCatalog.GetString(
          "{0} connection timed out changing module {1} attenuation.", this.parentDevice.Name, this.Index),
        cancellationToken);
    
      // A non-numeric reply and a numeric reply other than 1 are reported separately, but both
      // give the same message text.
      if (!int.TryParse(response, out int okValue))
      {
        throw new UnexpectedDeviceResponseException(
          this.parentDevice, this.catalogProvider.CurrentCatalog.GetString(
            "Unexpected {0} response changing module {1} attenuation. Expected: 1. Received: {2}.",
            this.parentDevice.Name, this.Index, response));
      }
    
      if (okValue != 1)
      {
        throw new UnexpectedDeviceResponseException(
          this.parentDevice, this.catalogProvider.CurrentCatalog.GetString(
            "Unexpected {0} response changing module {1} attenuation. Expected: 1. Received: {2}.",
            this.parentDevice.Name, this.Index, okValue));
      }
    
      // After the OPC reply, a second wait through the shared delegate must also complete before
      // the task finishes.
      await waitForOperationCompleteDelegate.WaitForOperationCompleteAsync(cancellationToken);
    }
    
    
    /// <summary>
    /// Asynchronously gets the current attenuation, in decibels, of this attenuator module.
    /// </summary>
    /// <param name="cancellationToken">Used for cancelling the timeout operation.</param>
    /// <returns>A task that gets the current attenuation of the attenuator module.</returns>
    [GenerateSyncMethod]
    public async Task<double> GetAttenuationAsync([NotNull] CancellationToken cancellationToken = default)
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
      string response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(this.parentDevice,
        $":Input{this.Index}:Attenuation?{Environment.NewLine}",
        this.catalogProvider.CurrentCatalog.GetString(
          "{0} connection timed out retrieving module {1} attenuation.", this.parentDevice.Name, this.Index),
        cancellationToken);
    
      // Parsed with the invariant culture, as SCPI numbers use '.' whatever the local culture.
      if (!double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out double attenuation))
      {
        throw new UnexpectedDeviceResponseException(
          this.parentDevice, this.catalogProvider.CurrentCatalog.GetString(
            "Unexpected {0} response to module {1} attenuation query. Response is not a valid number. Received: {2}.",
            this.parentDevice.Name, this.Index, response));
      }
    
      // Replies outside 0 to MaximumAttenuation are treated as device faults rather than clamped.
      // For example, with a maximum of 60, a reply of 60.5 throws.
      if (attenuation < 0d)
      {
        throw new UnexpectedDeviceResponseException(
          this.parentDevice, this.catalogProvider.CurrentCatalog.GetString(
            "Unexpected {0} response to module {1} attenuation query. Attenuation cannot be less than 0. Received: {2}.",
            this.parentDevice.Name, this.Index, attenuation));
      }
    
      if (attenuation > this.MaximumAttenuation)
      {
        throw new UnexpectedDeviceResponseException(
          this.parentDevice, this.catalogProvider.CurrentCatalog.GetString(
            "Unexpected {0} response to module {1} attenuation query. Attenuation cannot be " +
            "greater than max attenuation: {2}. Received: {3}.",
            this.parentDevice.Name, this.Index, this.MaximumAttenuation, attenuation));
      }
    
      return attenuation;
    }
    
    /// <summary>
    /// Asynchronously gets the current beam block state of this attenuator module.
    /// </summary>
    /// <param name="cancellationToken">Used for cancelling the timeout operation.</param>
    /// <returns>A task that gets the current beam block state of the module.</returns>
    [GenerateSyncMethod]
    public async Task<EBeamBlockState> GetBeamBlockStateAsync([NotNull] CancellationToken cancellationToken = default)
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
      string response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(this.parentDevice,
        $":Output{this.Index}:State?{Environment.NewLine}",
        this.catalogProvider.CurrentCatalog.GetString(
          "{0} connection timed out retrieving module {1} beam block state.", this.parentDevice.Name, this.Index),
        cancellationToken);
    
      // The converter signals an unknown reply with ArgumentException; it is rethrown as a
      // device-response error that includes the raw reply.
      try
      {
        return this.beamBlockStateConverter.ToEnum(response);
      }
      catch (ArgumentException)
      {
        throw new UnexpectedDeviceResponseException(
          this.parentDevice,
          this.catalogProvider.CurrentCatalog.GetString(
            "Unexpected {0} response to module {1} beam block state query. Expected: 0 or 1. Received: {2}",
            this.parentDevice.Name, this.Index, response));
      }
    }
    
    /// <summary>
    /// Asynchronously gets the current wavelength, in nanometers, of this attenuator module.
    /// </summary>
    /// <param name="cancellationToken">Used for cancelling the timeout operation.</param>
    /// <returns>A task that gets the wavelength of this attenuator module.</returns>
    [GenerateSyncMethod]
    public Task<int> GetWavelengthAsync([NotNull] CancellationToken cancellationToken = default)
    {
      return moduleWithWavelengthRangeDelegate.GetWavelengthAsync(cancellationToken);
    }
    
    /// <summary>
    /// Asynchronously changes the beam block state of this attenuator module.
    /// </summary>
    /// <param name="beamBlockState">The desired beam block state.</param>
    /// <param name="cancellationToken">Used for cancelling the timeout operation.</param>
    /// <returns>A task for changing the beam block state of this attenuator module.</returns>
    [GenerateSyncMethod]
    public async Task SetBeamBlockStateAsync(EBeamBlockState beamBlockState, [NotNull] CancellationToken cancellationToken = default)
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
      string beamBlockStateCommandValue = this.beamBlockStateConverter.ToString(beamBlockState);
    
      // Set, sync with "*OPC", then query in a single message, so the one reply is the state read
      // back after the change.
      string response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(this.parentDevice,
        $":Output{this.Index}:State {beamBlockStateCommandValue};*OPC;:Output{this.Index}:State?{Environment.NewLine}",
        this.catalogProvider.CurrentCatalog.GetString(
          "{0} connection timed out setting module {1} beam block state.", this.parentDevice.Name, this.Index),
        cancellationToken);
    
      // The read-back must equal the exact command text sent; any other reply, including extra
      // whitespace, counts as a failed change.
      if (response != beamBlockStateCommandValue)
      {
        throw new UnexpectedDeviceResponseException(
          this.parentDevice, this.catalogProvider.CurrentCatalog.GetString(
            "Unexpected {0} response setting module {1} beam block state. " +
            "Expected: {2}. Received: {3}.",
            this.parentDevice.Name, this.Index, beamBlockStateCommandValue, response));
      }
    }
    
    /// <summary>
    /// Asynchronously changes the wavelength, in nanometers, of this attenuator module.
    /// </summary>
    /// <param name="wavelength">The wavelength, in nanaometers, to set.</param>
    /// <param name="cancellationToken">Used for cancelling the timeout operation.</param>
    /// <returns>A task for changing the wavelength of this attenuator module.</returns>
    [GenerateSyncMethod]
    public Task SetWavelengthAsync(int wavelength, [NotNull] CancellationToken cancellationToken = default)
    {
      // Range checks and command building for wavelength live in the shared wavelength delegate,
      // not in this class.
      return moduleWithWavelengthRangeDelegate.SetWavelengthAsync(wavelength, cancellationToken);
    }
    
    
    
    
    /// <summary>
    /// Changes the attenuation of this attenuator module, in decibells.
    /// </summary>
    public void ChangeAttenuation(double attenuation)
    {
      // Same sequence as the async version: guard, local range check, OPC query, check for "1",
      // then wait for operation complete.
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
      this.deviceExceptionDelegate.ThrowExceptionIfModuleAttenuationOutOfRange(this, attenuation);
    
      string response = this.connection.QueryOrThrowDeviceTimeoutException(this.parentDevice,
        string.Create(CultureInfo.InvariantCulture, $":Input{this.Index}:Attenuation {attenuation};*OPC?{Environment.NewLine}"),
        this.catalogProvider.CurrentCatalog.GetString(
          "{0} connection timed out changing module {1} attenuation.", this.parentDevice.Name, this.Index));
    
      if (!int.TryParse(response, out int okValue))
      {
        throw new UnexpectedDeviceResponseException(
          this.parentDevice, this.catalogProvider.CurrentCatalog.GetString(
            "Unexpected {0} response changing module {1} attenuation. Expected: 1. Received: {2}.",
            this.parentDevice.Name, this.Index, response));
      }
    
      if (okValue != 1)
      {
        throw new UnexpectedDeviceResponseException(
          this.parentDevice, this.catalogProvider.CurrentCatalog.GetString(
            "Unexpected {0} response changing module {1} attenuation. Expected: 1. Received: {2}.",
            this.parentDevice.Name, this.Index, okValue));
      }
    
      this.waitForOperationCompleteDelegate.WaitForOperationComplete();
    }
    
    /// <summary>
    /// Gets the current attenuation, in decibels, of this attenuator module.
    /// </summary>
    public double GetAttenuation()
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
      string response = this.connection.QueryOrThrowDeviceTimeoutException(this.parentDevice,
        $":Input{this.Index}:Attenuation?{Environment.NewLine}",
        this.catalogProvider.CurrentCatalog.GetString(
          "{0} connection timed out retrieving module {1} attenuation.", this.parentDevice.Name, this.Index));
    
      // The same invariant-culture parsing and range checks as the async query; keep the two in
      // step.
      if (!double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out double attenuation))
      {
        throw new UnexpectedDeviceResponseException(
          this.parentDevice, this.catalogProvider.CurrentCatalog.GetString(
            "Unexpected {0} response to module {1} attenuation query. Response is not a valid number. Received: {2}.",
            this.parentDevice.Name, this.Index, response));
      }
    
      if (attenuation < 0d)
      {
        throw new UnexpectedDeviceResponseException(
          this.parentDevice, this.catalogProvider.CurrentCatalog.GetString(
            "Unexpected {0} response to module {1} attenuation query. Attenuation cannot be less than 0. Received: {2}.",
            this.parentDevice.Name, this.Index, attenuation));
      }
    
      if (attenuation > this.MaximumAttenuation)
      {
        throw new UnexpectedDeviceResponseException(
          this.parentDevice, this.catalogProvider.CurrentCatalog.GetString(
            "Unexpected {0} response to module {1} attenuation query. Attenuation cannot be " +
            "greater than max attenuation: {2}. Received: {3}.",
            this.parentDevice.Name, this.Index, this.MaximumAttenuation, attenuation));
      }
    
      return attenuation;
    }
    
    /// <summary>
    /// Gets the current beam block state of this attenuator module.
    /// </summary>
    public EBeamBlockState GetBeamBlockState()
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
      string response = this.connection.QueryOrThrowDeviceTimeoutException(this.parentDevice,
        $":Output{this.Index}:State?{Environment.NewLine}",
        this.catalogProvider.CurrentCatalog.GetString(
          "{0} connection timed out retrieving module {1} beam block state.", this.parentDevice.Name, this.Index));
    
      // Unknown replies surface as UnexpectedDeviceResponseException, not ArgumentException.
      try
      {
        return this.beamBlockStateConverter.ToEnum(response);
      }
      catch (ArgumentException)
      {
        throw new UnexpectedDeviceResponseException(
          this.parentDevice,
          this.catalogProvider.CurrentCatalog.GetString(
            "Unexpected {0} response to module {1} beam block state query. Expected: 0 or 1. Received: {2}",
            this.parentDevice.Name, this.Index, response));
      }
    }
    
    /// <summary>
    /// Gets the current wavelength, in nanometers, of this attenuator module.
    /// </summary>
    public int GetWavelength()
    {
      return moduleWithWavelengthRangeDelegate.GetWavelength();
    }
    
    /// <summary>
    /// Changes the beam block state of this attenuator module.
    /// </summary>
    /// <param name="beamBlockState">The desired beam block state.</param>
    public void SetBeamBlockState(EBeamBlockState beamBlockState)
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
      
      string beamBlockStateCommandValue = this.beamBlockStateConverter.ToString(beamBlockState);
      
      // One round trip: the reply is the state read back after the change, and it must match the
      // sent value exactly.
      string response = this.connection.QueryOrThrowDeviceTimeoutException(this.parentDevice,
        $":Output{this.Index}:State {beamBlockStateCommandValue};*OPC;:Output{this.Index}:State?{Environment.NewLine}",
        this.catalogProvider.CurrentCatalog.GetString(
          "{0} connection timed out setting module {1} beam block state.", this.parentDevice.Name, this.Index));
    
      if (response != beamBlockStateCommandValue)
      {
        throw new UnexpectedDeviceResponseException(
          this.parentDevice, this.catalogProvider.CurrentCatalog.GetString(
            "Unexpected {0} response setting module {1} beam block state. " +
            "Expected: {2}. Received: {3}.",
            this.parentDevice.Name, this.Index, beamBlockStateCommandValue, response));
      }
    }
    
    /// <summary>
    /// Changes the wavelength, in nanometers, of this attenuator module.
    /// </summary>
    /// <param name="wavelength">The wavelength, in nanometers, to set.</param>
    public void SetWavelength(int wavelength)
    {
      moduleWithWavelengthRangeDelegate.SetWavelength(wavelength);
    }
  }
