using System.Collections.Generic;

namespace Cybevel.Hardware.Devices.General;

/// <summary>
/// The sub-devices may be shared or owned elsewhere, so disposing and uninitializing them is left
/// to the caller's choice.
/// </summary>
public interface ICompositeDevice : IDevice
{
    /// <summary>
    /// Gets the devices that make up this device.
    /// </summary>
    IReadOnlyList<IDevice> Subdevices { get; }

    /// <summary>
    /// Disposes of this device, optionally disposing of its sub-devices too.
    /// </summary>
    /// <param name="disposeSubdevices">True to also dispose of the sub-devices.</param>
    void Dispose(bool disposeSubdevices);

    /// <summary>
    /// Uninitializes this device, optionally uninitializing its sub-devices too.
    /// </summary>
    /// <param name="uninitializeSubdevices">True to also uninitialize the sub-devices.</param>
    void Uninitialize(bool uninitializeSubdevices);
}
