using Hardware.Generators.Attributes;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.General;

/// <summary>
/// Wavelengths in nanometres. Values passed to SetWavelength are expected to lie between
/// MinimumWavelength and MaximumWavelength.
/// </summary>
[GenerateSyncMethods]
public interface IDeviceWithWavelengthRange
{
    /// <summary>
    /// Gets the minimum wavelength in nanometers.
    /// </summary>
    int MinimumWavelength { get; }

    /// <summary>
    /// Gets the maximum wavelength in nanometers.
    /// </summary>
    int MaximumWavelength { get; }

    /// <summary>
    /// Sets the operating wavelength.
    /// </summary>
    /// <param name="wavelength">Wavelength value to set.</param>
    Task SetWavelengthAsync(int wavelength, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the operating wavelength.
    /// </summary>
    /// <returns>Current operating wavelength.</returns>
    Task<int> GetWavelengthAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the operating wavelength.
    /// </summary>
    /// <param name="wavelength">Wavelength value to set.</param>
    void SetWavelength(int wavelength);

    /// <summary>
    /// Queries the operating wavelength.
    /// </summary>
    /// <returns>Current operating wavelength.</returns>
    int GetWavelength();
}
