  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Threading;
  using System.Threading.Tasks;
  using Cybevel.Core.Localization;
  using Cybevel.Hardware.Connections;
  using Cybevel.Hardware.Devices.General;
  using Cybevel.Hardware.Devices.Polarization;
  using Hardware.Generators.Attributes;
  
  namespace Cybevel.Hardware.Devices.Modular.Modules.Polarization;
  
  /// <summary>
  /// Wraps one polarization controller in a modular instrument; every call is forwarded to a shared
  /// polarization controller delegate bound to this module's index and connection.
  /// </summary>
  [GenerateSyncMethods]
  public class PolarizationControllerModule : IPolarizationControllerModule
  {
    private readonly DeviceExceptionDelegate deviceExceptionDelegate;
    private readonly PolarizationControllerDelegate polarizationControllerDelegate;
    
    private int index;
    
    internal PolarizationControllerModule(IDevice parentDevice,
                                          int index,
                                          [NotNull] IConnection connection,
                                          [NotNull] ICatalogProvider catalogProvider)
    {
      // Only used to guard the Index getter, which throws until the parent device reports it is
      // initialized.
      this.deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
      // The two boolean flags are passed as given; their meaning lives in the delegate, so
      // changing them alters how commands are built or checked there.
      this.polarizationControllerDelegate = new PolarizationControllerDelegate(
        parentDevice, index, connection, false, true, catalogProvider);
      
      // Set after the delegates are built; the private setter does no uninitialized check, so
      // assigning here never throws.
      this.Index = index;
    }
    
    
    
    public int Index
    {
      get
      {
        // Reading Index before the parent device is initialized throws, even though the value was
        // fixed at construction.
        this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
    
        return this.index;
      }
      
      private set
      {
        this.index = value;
      }
    }
    
    
    
    /// <summary>
    /// Gets the current <see cref="EPolarizationState">polarization state</see> of this module's polarization controller.
    /// </summary>
    [GenerateSyncMethod]
    public Task<EPolarizationState> GetPolarizationStateAsync([NotNull] CancellationToken cancellationToken = default)
    {
      // No local uninitialized or range check; any validation of the state or connection happens
      // inside the delegate.
      return polarizationControllerDelegate.GetPolarizationStateAsync(cancellationToken);
    }
    
    
    /// <summary>
    /// Gets the position of a waveplate of the polarization controller in this
    /// module.
    /// </summary>
    /// <param name="waveplateIndex">
    ///   The index of the waveplate in this module's polarization controller to get
    ///   the position of. The index of the first waveplate in this module is 0;
    /// </param>
    /// <returns>A task for getting the position of a waveplate of this module.</returns>
    /// <remarks>
    /// The return unit is the position of the waveplate in polarization degrees, where
    /// 4 polarization degrees is equal to rotating the waveplate 180 degrees. Therefore,
    /// any result n such that n % 4 = 0 indicates the waveplate is in its initial polarization
    /// position.
    /// </remarks>
    [GenerateSyncMethod]
    public Task<double> GetWaveplatePositionAsync(int waveplateIndex, [NotNull] CancellationToken cancellationToken = default)
    {
      // The waveplate index is not checked here; an out-of-range index is handled, if at all, by
      // the delegate or the device.
      return polarizationControllerDelegate.GetWaveplatePositionAsync(waveplateIndex, cancellationToken);
    }
    
    
    /// <summary>
    /// Asynchronously changes the input beam state of the polarization controller in this
    /// module.
    /// </summary>
    /// <param name="polarizationState">The desired polarization state.</param>
    /// <param name="cancellationToken">Used for cancelling the timeout operation.</param>
    /// <returns>A task for changing the polarization state of this module.</returns>
    [GenerateSyncMethod]
    public Task SetPolarizationStateAsync(EPolarizationState polarizationState,
                                        [NotNull] CancellationToken cancellationToken = default)
    {
      // Forwarded as is; unknown states are rejected, if at all, by the delegate.
      return polarizationControllerDelegate.SetPolarizationStateAsync(polarizationState, cancellationToken);
    }
    
    
    /// <summary>
    /// Sets the position of the waveplate in this module specified by waveplateIndex.
    /// </summary>
    /// <param name="waveplateIndex">The index of the waveplate whose position to set.</param>
    /// <param name="position">
    /// The position to set to the waveplate in polarization degrees, where
    /// 4 polarization degrees is equal to rotating the waveplate 180 degrees. Therefore,
    /// any position n such that n % 4 = 0 (mod 4 between 2 integers) rotates the waveplate to its
    /// initial position.
    /// </param>
    /// <param name="cancellationToken">Used for cancelling the timeout operation.</param>
    /// <returns>A task that sets a waveplate's position.</returns>
    [GenerateSyncMethod]
    public Task SetWaveplatePositionAsync(int waveplateIndex,
                                          double position,
                                          [NotNull] CancellationToken cancellationToken = default)
    {
      // Position is passed through unnormalized, so 4 and 0 both reach the delegate even though
      // both mean the initial position.
      return polarizationControllerDelegate.SetWaveplatePositionAsync(waveplateIndex, position, cancellationToken);
    }
    
    
    
    
    /// <summary>
    /// Blocking counterparts to the async methods, forwarding to the delegate's own synchronous
    /// calls rather than waiting on the tasks.
    /// </summary>
    public EPolarizationState GetPolarizationState()
    {
      return this.polarizationControllerDelegate.GetPolarizationState();
    }
    
    
    public double GetWaveplatePosition(int waveplateIndex)
    {
      return this.polarizationControllerDelegate.GetWaveplatePosition(waveplateIndex);
    }
    
    
    public void SetPolarizationState(EPolarizationState polarizationState)
    {
      this.polarizationControllerDelegate.SetPolarizationState(polarizationState);
    }
    
    
    public void SetWaveplatePosition(int waveplateIndex, double position)
    {
      this.polarizationControllerDelegate.SetWaveplatePosition(waveplateIndex, position);
    }
  }
