using System.Collections.Generic;

namespace Cybevel.Hardware.Devices.General;

/// <summary>
/// The list is mutable and returned as is, so callers can change the device's list.
/// </summary>
public interface IWavelengthDevice : IDevice
{
    /// <summary>
    /// Gets the wavelengths supported by this device, in nanometers.
    /// </summary>
    List<int> Wavelengths { get; }
}
