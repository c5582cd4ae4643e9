using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Backreflection;

/// <summary>
/// Back-reflection readings and references belong to the internal detector and are keyed by
/// wavelength in nanometres. A reference set at one wavelength does not apply at another.
/// </summary>
[GenerateSyncMethods]
public interface IBackreflectionMeter : IWavelengthDevice, IDetectorDeviceWithDarking
{
    /// <summary>
    /// Executes the dark function to compensate for the backreflection detector's base power. Manual dark operation is only supported on the device's internal detector.
    /// </summary>
    [GenerateSyncMethod]
    Task DarkBRDetectorAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the backreflection reference setting at a certain wavelength on the device's internal detector.
    /// </summary>
    /// <param name="wavelength">[nm] Wavelength, in nanometers (eg. 1550 nm).</param>
    /// <returns>[dB] Backreflection reference of the internal detector at the specified wavelength, in decibels.</returns>
    [GenerateSyncMethod]
    Task<double> GetBRReferenceAsync(int wavelength, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the backreflection reference setting at a certain wavelength on the device's internal detector.
    /// </summary>
    /// <param name="wavelength">[nm] Wavelength, in nanometers (eg. 1550 nm).</param>
    /// <param name="reference">[dB] Backreflection reference of the internal detector at the specified wavelength, in decibels.</param>
    [GenerateSyncMethod]
    Task SetBRReferenceAsync(int wavelength, double reference, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the backreflection reference at a certain wavelength on the device's internal detector, such that the displayed backreflection will directly indicate the power relative to the reference.
    /// </summary>
    /// <param name="wavelength">[nm] Wavelength, in nanometers (eg. 1550 nm).</param>
    /// <returns>[dB] Backreflection reference of the internal detector at the specified wavelength, in decibels.</returns>
    [GenerateSyncMethod]
    Task<double> ReferenceBRAsync(int wavelength, CancellationToken cancellationToken = default);

    /// <summary>
    /// Measures the power incident on the device's internal detector, relative to the backreflection reference setting and in decibels.
    /// </summary>
    /// <param name="wavelength">[nm] Wavelength, in nanometers (eg. 1550 nm).</param>
    /// <returns>Backreflection power of the internal detector at the specified wavelength, in decibels.</returns>
    [GenerateSyncMethod]
    Task<ReadingValue> ReadBRAsync(int wavelength, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes the dark function to compensate for the backreflection detector's base power. Manual dark operation is only supported on the device's internal detector.
    /// </summary>
    void DarkBRDetector();

    /// <summary>
    /// Queries the backreflection reference setting at a certain wavelength on the device's internal detector.
    /// </summary>
    /// <param name="wavelength">[nm] Wavelength, in nanometers (eg. 1550 nm).</param>
    /// <returns>[dB] Backreflection reference of the internal detector at the specified wavelength, in decibels.</returns>
    double GetBRReference(int wavelength);

    /// <summary>
    /// Sets the backreflection reference setting at a certain wavelength on the device's internal detector.
    /// </summary>
    /// <param name="wavelength">[nm] Wavelength, in nanometers (eg. 1550 nm).</param>
    /// <param name="reference">[dB] Backreflection reference of the internal detector at the specified wavelength, in decibels.</param>
    void SetBRReference(int wavelength, double reference);

    /// <summary>
    /// Sets the backreflection reference at a certain wavelength on the device's internal detector, such that the displayed backreflection will directly indicate the power relative to the reference.
    /// </summary>
    /// <param name="wavelength">[nm] Wavelength, in nanometers (eg. 1550 nm).</param>
    /// <returns>[dB] Backreflection reference of the internal detector at the specified wavelength, in decibels.</returns>
    double ReferenceBR(int wavelength);

    /// <summary>
    /// Measures the power incident on the device's internal detector, relative to the backreflection reference setting and in decibels.
    /// </summary>
    /// <param name="wavelength">[nm] Wavelength, in nanometers (eg. 1550 nm).</param>
    /// <returns>Backreflection power of the internal detector at the specified wavelength, in decibels.</returns>
    ReadingValue ReadBR(int wavelength);
}
