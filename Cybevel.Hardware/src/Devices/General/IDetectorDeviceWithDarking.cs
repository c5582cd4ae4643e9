using Hardware.Generators.Attributes;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.General;

/// <summary>
/// Darking blocks until the device reports completion, so calls can take long against the device
/// timeout.
/// </summary>
[GenerateSyncMethods]
public interface IDetectorDeviceWithDarking : IDetectorDevice
{
    /// <summary>
    /// Dark opereation for all detectors on this device.
    /// This method dark on all detectors and does not return until the operation is complete.
    /// </summary>
    Task DarkAllDetectorsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Dark opereation for each detector on this device.
    /// This method dark on a dedicated detector and does not return until the operation is complete.
    /// </summary>
    /// <param name="detector">Index of the detector</param>
    Task DarkDetectorAsync(int detector, CancellationToken cancellationToken = default);

    /// <summary>
    /// Get a state of darking each detector on this device.
    /// </summary>
    /// <param name="detector">Index of the detector</param>
    /// <returns>The dark state of the target detector.</returns>
    Task<EDarkState> GetDetectorDarkStateAsync(int detector, CancellationToken cancellationToken = default);

    /// <summary>
    /// Dark operation for all detectors on this device.
    /// This method darks all detectors and does not return until the operation is complete.
    /// </summary>
    void DarkAllDetectors();

    /// <summary>
    /// Dark operation for each detector on this device.
    /// This method darks a dedicated detector and does not return until the operation is complete.
    /// </summary>
    /// <param name="detector">Index of the detector</param>
    void DarkDetector(int detector);

    /// <summary>
    /// Get a state of darking each detector on this device.
    /// </summary>
    /// <param name="detector">Index of the detector</param>
    /// <returns>The dark state of the target detector.</returns>
    EDarkState GetDetectorDarkState(int detector);
}
