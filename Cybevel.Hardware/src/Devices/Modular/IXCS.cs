using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Devices.Modular;

/// <summary>
/// A modular mainframe whose modules are addressed by index.
/// </summary>
public interface IXCS : ICybevelDevice, IModuleController, IDevice<EXCSModel>
{
}
