using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Power;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Modular.Modules.Power;

/// <summary>
/// Its logging overloads differ in units. Without a wavelength the results are in dBm, and with one
/// they are in linear watts.
/// </summary>
[GenerateSyncMethods]
public interface IOPMModule : IPowerMeterModule
{
    /// <summary>
    /// The sensor type of this module.
    /// </summary>
    EPowerMeterModuleType Type { get; }

    /// <summary>
    /// Gets the minimum number of points possible for use in the LogDetector functions.
    /// This is retrieved after a call to Initialize() or Refresh().
    /// </summary>
    int MinimumNumberOfLoggingPoints { get; }

    /// <summary>
    /// Gets the maximum number of points possible for use in the LogDetector functions.
    /// This is retrieved after a call to Initialize() or Refresh().
    /// </summary>
    int MaximumNumberOfLoggingPoints { get; }

    /// <summary>
    /// Takes multiple power measurements with a single power sensor and returns these measurements in dBm.
    /// </summary>
    /// <param name="numberOfPoints">The number of data points obtained during one log operation.</param>
    /// <param name="gainRange">The gain range used for the log operation.</param>
    /// <param name="averagingTime">[ms] The averaging time used for the log operation, in milliseconds.</param>
    /// <param name="triggerEdge">The trigger edge used for the log operation.</param>
    /// <param name="triggerBehaviourMode">The time at which the log operation will start after the trigger is received.</param>
    Task<IReadOnlyList<double>> LogDetectorAsync(int numberOfPoints, GainRange gainRange, double averagingTime, ETriggerEdge triggerEdge, ETriggerBehaviourMode triggerBehaviourMode, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes multiple power measurements with a single power sensor and returns these measurements in linear watts.
    /// </summary>
    /// <param name="numberOfPoints">The number of data points obtained during one log operation.</param>
    /// <param name="wavelength">[nm] The wavelength for which the power sensor measures power, in nanometers (eg. 1550 nm).</param>
    /// <param name="gainRange">The gain range used for the log operation.</param>
    /// <param name="averagingTime">[ms] The averaging time used for the log operation, in milliseconds.</param>
    /// <param name="triggerEdge">The trigger edge used for the log operation.</param>
    /// <param name="triggerBehaviourMode">The time at which the log operation will start after the trigger is received.</param>
    Task<IReadOnlyList<double>> LogDetectorAsync(int numberOfPoints, int wavelength, GainRange gainRange, double averagingTime, ETriggerEdge triggerEdge, ETriggerBehaviourMode triggerBehaviourMode, CancellationToken cancellationToken = default);

    /// <summary>
    /// Manually trigger a multi-power sensor operation. This method does not return until the forced meas. is completed.
    /// </summary>
    Task SendSoftwareTriggerAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes multiple power measurements with a single power sensor and returns these measurements in dBm.
    /// </summary>
    /// <param name="numberOfPoints">The number of data points obtained during one log operation.</param>
    /// <param name="gainRange">The gain range used for the log operation.</param>
    /// <param name="averagingTime">[ms] The averaging time used for the log operation, in milliseconds.</param>
    /// <param name="triggerEdge">The trigger edge used for the log operation.</param>
    /// <param name="triggerBehaviourMode">The time at which the log operation will start after the trigger is received.</param>
    IReadOnlyList<double> LogDetector(int numberOfPoints, GainRange gainRange, double averagingTime, ETriggerEdge triggerEdge, ETriggerBehaviourMode triggerBehaviourMode);

    /// <summary>
    /// Takes multiple power measurements with a single power sensor and returns these measurements in linear watts.
    /// </summary>
    /// <param name="numberOfPoints">The number of data points obtained during one log operation.</param>
    /// <param name="wavelength">[nm] The wavelength for which the power sensor measures power, in nanometers (eg. 1550 nm).</param>
    /// <param name="gainRange">The gain range used for the log operation.</param>
    /// <param name="averagingTime">[ms] The averaging time used for the log operation, in milliseconds.</param>
    /// <param name="triggerEdge">The trigger edge used for the log operation.</param>
    /// <param name="triggerBehaviourMode">The time at which the log operation will start after the trigger is received.</param>
    IReadOnlyList<double> LogDetector(int numberOfPoints, int wavelength, GainRange gainRange, double averagingTime, ETriggerEdge triggerEdge, ETriggerBehaviourMode triggerBehaviourMode);

    /// <summary>
    /// Manually trigger a multi-power sensor operation. This method does not return until the forced meas. is completed.
    /// </summary>
    void SendSoftwareTrigger();
}
