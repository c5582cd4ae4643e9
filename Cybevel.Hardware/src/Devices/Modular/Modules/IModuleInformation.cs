namespace Cybevel.Hardware.Devices.Modular.Modules;

/// <summary>
/// Describes a module to build, such as a simulated module of a modular device.
/// </summary>
public interface IModuleInformation
{
}
