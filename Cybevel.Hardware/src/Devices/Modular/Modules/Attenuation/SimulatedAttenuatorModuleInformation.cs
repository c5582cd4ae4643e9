  /*
   * Holds the fixed settings for one simulated attenuator module: its maximum attenuation,
   * wavelength range and fiber information. All of them are set once in the constructor and are
   * read-only afterwards.
   */
  using Cybevel.Hardware.Devices.General;
  
  namespace Cybevel.Hardware.Devices.Modular.Modules.Attenuation;
  
  public class SimulatedAttenuatorModuleInformation
  {
    public SimulatedAttenuatorModuleInformation(
      double maximumAttenuation, 
      int minimumWavelength, int maximumWavelength, 
      FiberInformation fiber)
    {
      this.MaximumAttenuation = maximumAttenuation;
      this.MinimumWavelength = minimumWavelength;
      this.MaximumWavelength = maximumWavelength;
      this.Fiber = fiber;
    }
    
    
    public double MaximumAttenuation { get; private set; }
    
    public int MinimumWavelength { get; private set; }
    
    public int MaximumWavelength { get; private set; }
    
    public FiberInformation Fiber { get; private set; }
  }
