  /*
   * Simulates a polarization controller module by keeping its polarization state and two waveplate
   * positions in memory. Each call waits 25 ms, through Task.Delay in the async methods or
   * Thread.Sleep in the sync ones, then reads or writes those fields, so both forms share one
   * state. Only setting the polarization state validates its input, rejecting an unknown state
   * before anything is stored.
   */
  using System;
  using System.Collections.Generic;
  using System.Threading;
  using System.Threading.Tasks;
  using Cybevel.Core.Localization;
  using Cybevel.Hardware.Devices.General;
  using Cybevel.Hardware.Devices.Polarization;
  using Cybevel.Hardware.Exceptions;
  using Hardware.Generators.Attributes;
  
  namespace Cybevel.Hardware.Devices.Modular.Modules.Polarization;
  
  [GenerateSyncMethods]
  internal class SimulatedPolarizationControllerModule : IPolarizationControllerModule
  {
    private int index;
    
    private readonly IDevice parentDevice;
    private readonly DeviceExceptionDelegate deviceExceptionDelegate;
      
    /// <summary>
    /// Chosen at random from every EPolarizationState value when the module is created, so the
    /// starting state can differ between runs.
    /// </summary>
    private EPolarizationState polarizationState;
    /// <summary>
    /// One position for each of the two waveplates (indexes 0 and 1), starting at 0.
    /// </summary>
    private readonly IList<double> waveplatePositions;
    
    
    
    public SimulatedPolarizationControllerModule(IDevice parentDevice, int index, ICatalogProvider catalogProvider)
    {
      this.index = index;
      
      this.parentDevice = parentDevice;
      this.deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
      
      var random = new Random();
      
      var polarizationStates = Enum.GetValues(typeof(EPolarizationState));
      // Enum.GetValues returns each declared value, and Next(Length) picks an index from 0 to
      // Length - 1, e.g. one of 0 to 3 when four values are declared.
      this.polarizationState = (EPolarizationState)polarizationStates.GetValue(random.Next(polarizationStates.Length));
      
      this.waveplatePositions = new List<double> { 0, 0 };
    }
    
    
    
    
    /// <summary>
    /// Returns the stored index directly, with no initialization check.
    /// </summary>
    public int Index
    {
      get
      {
        return this.index;
      }
      
      private set
      {
        this.index = value;
      }
    }
    
    
    
    [GenerateSyncMethod]
    public async Task<EPolarizationState> GetPolarizationStateAsync(CancellationToken cancellationToken = default)
    {
      await Task.Delay(25);
    
      return this.polarizationState;
    }
    
    
    [GenerateSyncMethod]
    public async Task<double> GetWaveplatePositionAsync(int waveplateIndex, CancellationToken cancellationToken = default)
    {
      await Task.Delay(25);
    
      // An index other than 0 or 1 makes the list indexer throw ArgumentOutOfRangeException.
      return this.waveplatePositions![waveplateIndex];
    }
    
    
    [GenerateSyncMethod]
    public async Task SetPolarizationStateAsync(EPolarizationState polarizationState,
      CancellationToken cancellationToken = default)
    {
      // Checked before the delay, so a rejected state leaves the current one unchanged.
      this.deviceExceptionDelegate.ThrowExceptionIfPolarizationStateIsUnknown(polarizationState);
    
      await Task.Delay(25);
    
      this.polarizationState = polarizationState;
    }
    
    
    [GenerateSyncMethod]
    public async Task SetWaveplatePositionAsync(int waveplateIndex, double position, CancellationToken cancellationToken = default)
    {
      await Task.Delay(25);
    
      // The position is stored as given, with no reduction modulo 4, so a position of 5 is read
      // back as 5 and not as 1.
      this.waveplatePositions[waveplateIndex] = position;
    }
    
    
    public EPolarizationState GetPolarizationState()
    {
      Thread.Sleep(25);
    
      return this.polarizationState;
    }
    
    
    public double GetWaveplatePosition(int waveplateIndex)
    {
      Thread.Sleep(25);
    
      return this.waveplatePositions[waveplateIndex];
    }
    
    
    public void SetPolarizationState(EPolarizationState polarizationState)
    {
      this.deviceExceptionDelegate.ThrowExceptionIfPolarizationStateIsUnknown(polarizationState);
    
      Thread.Sleep(25);
    
      this.polarizationState = polarizationState;
    }
    
    
    public void SetWaveplatePosition(int waveplateIndex, double position)
    {
      Thread.Sleep(25);
    
      this.waveplatePositions[waveplateIndex] = position;
    }
  }
