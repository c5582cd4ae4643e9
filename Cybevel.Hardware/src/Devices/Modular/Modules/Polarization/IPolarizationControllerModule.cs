using Cybevel.Hardware.Devices.Polarization;

namespace Cybevel.Hardware.Devices.Modular.Modules.Polarization;

/// <summary>
/// A polarization controller module of a modular device.
/// </summary>
public interface IPolarizationControllerModule : IModule, IPolarizationController
{
}
