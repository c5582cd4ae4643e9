using Cybevel.Hardware.Devices.Modular.Modules;
using System.Collections.Generic;

namespace Cybevel.Hardware.Devices.General;

/// <summary>
/// Detectors are addressed by index from 0 to NumberOfDetectors - 1.
/// </summary>
public interface IDetectorDevice : IDevice
{
    /// <summary>
    /// Gets the number of detectors available for use in this device.
    /// </summary>
    int NumberOfDetectors { get; }

    /// <summary>
    /// Gets the detectors of this device.
    /// </summary>
    IReadOnlyList<IModule> Detectors { get; }
}
