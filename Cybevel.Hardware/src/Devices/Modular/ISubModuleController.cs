using Cybevel.Hardware.Devices.Modular.Modules;
using System.Collections.Generic;

namespace Cybevel.Hardware.Devices.Modular;

/// <summary>
/// A module that itself holds indexed sub-modules.
/// </summary>
public interface ISubModuleController : IModule
{
    /// <summary>
    /// Gets the number of sub-modules available for use in this module
    /// </summary>
    int NumberOfSubModules { get; }

    /// <summary>
    /// Gets the sub-modules of this module.
    /// </summary>
    IReadOnlyList<IModule> SubModules { get; }
}
