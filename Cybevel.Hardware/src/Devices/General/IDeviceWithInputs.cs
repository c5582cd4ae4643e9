using Hardware.Generators.Attributes;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.General;

/// <summary>
/// Channel numbers are expected to lie within NumberOfInputs. The base, 0 or 1, is defined by the
/// implementation.
/// </summary>
[GenerateSyncMethods]
public interface IDeviceWithInputs : IDevice
{
    /// <summary>
    /// Gets the number of inputs on the device.
    /// </summary>
    int NumberOfInputs { get; }

    /// <summary>
    /// Queries the input channel of the device.
    /// </summary>
    /// <returns>The input channel number.</returns>
    Task<int> GetInputChannelAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the input channel of the device.
    /// </summary>
    /// <param name="input">The input channel number to set.</param>
    Task ChangeInputChannelAsync(int input, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the input channel of the device.
    /// </summary>
    /// <returns>The input channel.</returns>
    int GetInputChannel();

    /// <summary>
    /// Sets the input channel of the device.
    /// </summary>
    /// <param name="input">The input channel number to set.</param>
    void ChangeInputChannel(int input);
}
