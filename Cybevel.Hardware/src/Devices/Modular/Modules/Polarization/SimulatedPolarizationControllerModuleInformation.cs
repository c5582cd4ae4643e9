  /*
   * Empty type that fills the IModuleInformation role for a simulated polarization controller and
   * holds no data.
   */
  using Cybevel.Hardware.Devices.General;
  
  namespace Cybevel.Hardware.Devices.Modular.Modules.Polarization;
  
  public class SimulatedPolarizationControllerModuleInformation : IModuleInformation
  {
    public SimulatedPolarizationControllerModuleInformation()
    {
    }
  }
