  /*
   * Stands in for a hardware attenuator module by keeping attenuation, wavelength and beam block
   * state in fields instead of talking to a device. Each setter waits 50 ms and each getter 25 ms,
   * through Task.Delay in the async methods and Thread.Sleep in the sync ones, then writes or
   * reads the field. Both forms therefore share one state, and a value set through either is seen
   * by the other. Every operation first checks that the parent device is initialized through the
   * shared DeviceExceptionDelegate. The fixed range and fiber values are only stored and returned
   * by the properties.
   */
  using System.Threading;
  using System.Threading.Tasks;
  using Cybevel.Core.Localization;
  using Cybevel.Hardware.Devices.Attenuation;
  using Cybevel.Hardware.Devices.General;
  using Hardware.Generators.Attributes;
  
  namespace Cybevel.Hardware.Devices.Modular.Modules.Attenuation;
  
  [GenerateSyncMethods]
  public class SimulatedAttenuatorModule : IAttenuatorModule
  {
    /// <summary>
    /// Built from the parent device and used only for the initialization and attenuation range
    /// checks.
    /// </summary>
    private readonly DeviceExceptionDelegate deviceExceptionDelegate;
    
    /// <summary>
    /// Simulated state: starts at beam block Off, the minimum wavelength and 0 dB, and changes only
    /// through the setters.
    /// </summary>
    private EBeamBlockState currentBeamBlockState;
    private int currentWavelength;
    private double currentAttenuation;
    
    
    
    
    /// <summary>
    /// Sets Type to Unknown; the overload that takes a module type chains here and then replaces
    /// it.
    /// </summary>
    internal SimulatedAttenuatorModule(IDevice parentDevice,
                                       int index,
                                       double maximumAttenuation,
                                       int minimumWavelength, int maximumWavelength,
                                       FiberInformation fiber,
                                       ICatalogProvider catalogProvider)
    {
      this.deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
      
      this.Index = index;
      this.MinimumWavelength = minimumWavelength;
      this.MaximumWavelength = maximumWavelength;
      this.MaximumAttenuation = maximumAttenuation;
      this.Fiber = fiber;
      
      this.currentBeamBlockState = EBeamBlockState.Off;
      // Starting at the minimum wavelength keeps the first read inside the module's range, e.g.
      // 1260 for a module built with a 1260 to 1650 range.
      this.currentWavelength = minimumWavelength;
      this.currentAttenuation = 0d;
      this.Type = EAttenuatorModuleType.Unknown;
    }
    
    internal SimulatedAttenuatorModule(IDevice parentDevice,
                                       EAttenuatorModuleType moduleType,
                                       int index,
                                       double maximumAttenuation,
                                       int minimumWavelength, int maximumWavelength,
                                       FiberInformation fiber,
                                       ICatalogProvider catalogProvider) : 
            this(parentDevice, index, 
                 maximumAttenuation, 
                 minimumWavelength, maximumWavelength,
                 fiber,
                 catalogProvider)
    {
      // Runs after the chained constructor has finished, so this overrides the Unknown it set.
      this.Type = moduleType;
    }
    
    
    
    /// <summary>
    /// Gets the attenuator module's module type.
    /// </summary>
    public EAttenuatorModuleType Type { get; private set; }
    
    public double MaximumAttenuation { get; private set; }
    
    public int Index { get; private set; }
    
    public FiberInformation Fiber { get; private set; }
    
    public int MinimumWavelength { get; private set; }
    
    public int MaximumWavelength { get; private set; }
    
    
    
    [GenerateSyncMethod]
    public async Task ChangeAttenuationAsync(double attenuation, CancellationToken cancellationToken = default)
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
      // The range check runs before the delay, so a value it rejects is never stored.
      this.deviceExceptionDelegate.ThrowExceptionIfModuleAttenuationOutOfRange(this, attenuation);
    
      // A cancelled token ends the delay with an exception before the assignment, so a cancelled
      // change leaves the previous attenuation in place.
      await Task.Delay(50, cancellationToken);
      this.currentAttenuation = attenuation;
    }
    
    [GenerateSyncMethod]
    public async Task<double> GetAttenuationAsync(CancellationToken cancellationToken = default)
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
      // The stored value needs no range check here, because only the two attenuation change
      // methods write it and both check it first.
      await Task.Delay(25, cancellationToken);
      return this.currentAttenuation;
    }
    
    [GenerateSyncMethod]
    public async Task<EBeamBlockState> GetBeamBlockStateAsync(CancellationToken cancellationToken = default)
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
      await Task.Delay(25, cancellationToken);
      return this.currentBeamBlockState;
    }
    
    [GenerateSyncMethod]
    public async Task<int> GetWavelengthAsync(CancellationToken cancellationToken = default)
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
      await Task.Delay(25, cancellationToken);
      return this.currentWavelength;
    }
    
    [GenerateSyncMethod]
    public async Task SetBeamBlockStateAsync(EBeamBlockState beamBlockState, CancellationToken cancellationToken = default)
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
      await Task.Delay(50, cancellationToken);
      this.currentBeamBlockState = beamBlockState;
    }
    
    [GenerateSyncMethod]
    public async Task SetWavelengthAsync(int wavelength, CancellationToken cancellationToken = default)
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
      await Task.Delay(50, cancellationToken);
      // The wavelength is stored as given; it is not compared with MinimumWavelength or
      // MaximumWavelength.
      this.currentWavelength = wavelength;
    }
    
    
    
    
    public void ChangeAttenuation(double attenuation)
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
      this.deviceExceptionDelegate.ThrowExceptionIfModuleAttenuationOutOfRange(this, attenuation);
    
      // Blocks the calling thread for the same 50 ms the async form waits, and this form takes no
      // token that could cancel it.
      Thread.Sleep(50);
      this.currentAttenuation = attenuation;
    }
    
    public double GetAttenuation()
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
      Thread.Sleep(25);
      return this.currentAttenuation;
    }
    
    public EBeamBlockState GetBeamBlockState()
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
      Thread.Sleep(25);
      return this.currentBeamBlockState;
    }
    
    public int GetWavelength()
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
      Thread.Sleep(25);
      return this.currentWavelength;
    }
    
    public void SetBeamBlockState(EBeamBlockState beamBlockState)
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
      Thread.Sleep(50);
      this.currentBeamBlockState = beamBlockState;
    }
    
    public void SetWavelength(int wavelength)
    {
      this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
      Thread.Sleep(50);
      this.currentWavelength = wavelength;
    }
  }
