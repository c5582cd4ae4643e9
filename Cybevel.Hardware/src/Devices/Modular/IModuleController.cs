using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular.Modules;
using System.Collections.Generic;

namespace Cybevel.Hardware.Devices.Modular;

/// <summary>
/// Modules are addressed by index from 0 to NumberOfModules - 1.
/// </summary>
public interface IModuleController : IDevice
{
    /// <summary>
    /// Gets the number of modules available for use in this device.
    /// </summary>
    int NumberOfModules { get; }

    /// <summary>
    /// Gets the modules of this device.
    /// </summary>
    IReadOnlyList<IModule> Modules { get; }
}
