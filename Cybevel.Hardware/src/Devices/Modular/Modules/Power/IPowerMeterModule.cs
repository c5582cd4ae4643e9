using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Power;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Modular.Modules.Power;

/// <summary>
/// The Read and ReadPower pairs both return dBm. ReadPowerInWatts returns linear watts.
/// </summary>
[GenerateSyncMethods]
public interface IPowerMeterModule : IModule, IDeviceWithWavelengthRange
{
    /// <summary>
    /// Gets the minimum averaging time possible for this power meter.
    /// This is retrieved after a call to Initialize() or Refresh().
    /// </summary>
    double MinimumAveragingTime { get; }

    /// <summary>
    /// Gets the maximum averaging time possible for this power meter.
    /// This is retrieved after a call to Initialize() or Refresh().
    /// </summary>
    double MaximumAveragingTime { get; }

    /// <summary>
    /// Gets the gain ranges available for this power meter.
    /// This is retrieved after a call to Initialize() or Refresh().
    /// </summary>
    IReadOnlyList<GainRange> GainRanges { get; }

    /// <summary>
    /// Queries the resolution setting for this power meter.
    /// </summary>
    /// <returns>The resolution setting for this power meter.</returns>
    Task<EResolution> GetResolutionAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the resolution for this power meter.
    /// </summary>
    /// <param name="resolution">The resolution to set for this power meter.</param>
    Task SetResolutionAsync(EResolution resolution, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the averaging time setting for this power meter.
    /// </summary>
    /// <returns>[ms] The averaging time setting for this power meter, in milliseconds.</returns>
    Task<double> GetAveragingTimeAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the averaging time for this power meter.
    /// </summary>
    /// <param name="averagingTime">[ms] The averaging time setting for this power meter, in milliseconds.</param>
    Task SetAveragingTimeAsync(double averagingTime, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the reading mode for this power meter.
    /// </summary>
    /// <returns>The reading mode setting for this power meter.</returns>
    Task<EReadingMode> GetReadingModeAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the reading mode for this power meter.
    /// </summary>
    /// <param name="readingMode">The reading mode setting for this power meter.</param>
    Task SetReadingModeAsync(EReadingMode readingMode, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the gain range for this power meter.
    /// </summary>
    /// <returns>The gain range setting for this power meter.</returns>
    Task<GainRange> GetGainRangeAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the gain range for this power meter.
    /// </summary>
    /// <param name="gainRange">The gain range setting for this power meter.</param>
    Task SetGainRangeAsync(GainRange gainRange, CancellationToken cancellationToken = default);

    /// <summary>
    /// Starts the auto gain range mode.
    /// </summary>
    Task TurnOnAutoGainRangeModeAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the state of the auto gain range mode.
    /// </summary>
    /// <returns>The state of the auto gain range mode.</returns>
    Task<EAutoGainRangeModeState> GetAutoGainRangeModeStateAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Measures the power incident on the power sensor using the current wavelength setting, in dBm.
    /// </summary>
    /// <returns>[dBm] Power incident on the power sensor, in dBm.</returns>
    Task<double> ReadAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Measures the power incident on the power sensor using the specified wavelength, in dBm.
    /// </summary>
    /// <param name="wavelength">[nm] The wavelength for which the power sensor measures power, in nanometers (eg. 1550 nm).</param>
    /// <returns>[dBm] Power incident on the power sensor, in dBm.</returns>
    Task<double> ReadAsync(int wavelength, CancellationToken cancellationToken = default);

    /// <summary>
    /// Measures the power incident on the power sensor using the current wavelength setting, in dBm.
    /// </summary>
    /// <returns>[dBm] Power incident on the power sensor, in dBm.</returns>
    Task<double> ReadPowerAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Measures the power incident on the power sensor using the specified wavelength, in dBm.
    /// </summary>
    /// <param name="wavelength">[nm] The wavelength for which the power sensor measures power, in nanometers (eg. 1550 nm).</param>
    /// <returns>[dBm] Power incident on the power sensor, in dBm.</returns>
    Task<double> ReadPowerAsync(int wavelength, CancellationToken cancellationToken = default);

    /// <summary>
    /// Measures the power incident on the power sensor using the current wavelength setting, in linear watts.
    /// </summary>
    /// <returns>[W] Power incident on the power sensor, in linear watts.</returns>
    Task<double> ReadPowerInWattsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Measures the power incident on the power sensor using the specified wavelength, in linear watts.
    /// </summary>
    /// <param name="wavelength">[nm] The wavelength for which the power sensor measures power, in nanometers (eg. 1550 nm).</param>
    /// <returns>[W] Power incident on the power sensor, in linear watts.</returns>
    Task<double> ReadPowerInWattsAsync(int wavelength, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the insertion loss reference setting on the power sensor at the current wavelength.
    /// </summary>
    /// <returns>[dB] The insertion loss reference, in decibels.</returns>
    Task<double> GetILReferenceAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the insertion loss reference setting on the power sensor at a certain wavelength.
    /// </summary>
    /// <param name="wavelength">[nm] The wavelength for which the power sensor measures power, in nanometers (eg. 1550 nm).</param>
    /// <returns>[dB] Insertion loss reference of the power sensor at the specified wavelength, in decibels.</returns>
    Task<double> GetILReferenceAsync(int wavelength, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the insertion loss reference setting on the power sensor at the current wavelength.
    /// </summary>
    /// <param name="reference">[dB] The insertion loss reference, in decibels.</param>
    Task SetILReferenceAsync(double reference, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the insertion loss reference setting on the power sensor at a certain wavelength.
    /// </summary>
    /// <param name="wavelength">[nm] The wavelength for which the power sensor measures power, in nanometers (eg. 1550 nm).</param>
    /// <param name="reference">[dB] Insertion loss reference of the power sensor at the specified wavelength, in decibels.</param>
    Task SetILReferenceAsync(int wavelength, double reference, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the insertion loss reference at the current  wavelength, such that the displayed power will directly indicate the power relative to the reference.
    /// </summary>
    /// <returns>[dB] The insertion loss reference, in decibels.</returns>
    Task<double> ReferenceILAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the insertion loss reference at a certain wavelength, such that the displayed power will directly indicate the power relative to the reference.
    /// </summary>
    /// <param name="wavelength">[nm] The wavelength for which the power sensor measures power, in nanometers (eg. 1550 nm).</param>
    /// <returns>[dB] Insertion loss reference of the power sensor at the specified wavelength, in decibels.</returns>
    Task<double> ReferenceILAsync(int wavelength, CancellationToken cancellationToken = default);

    /// <summary>
    /// Measures the power incident on the power sensor, relative to the insertion loss reference setting and in decibels, using the current wavelength setting.
    /// </summary>
    /// <returns>[dB] Insertion loss of the power sensor, in decibels.</returns>
    Task<double> ReadILAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Measures the power incident on the power sensor, relative to the insertion loss reference setting and in decibels.
    /// </summary>
    /// <returns>[dB] Insertion loss of the power sensor at the specified wavelength, in decibels.</returns>
    Task<double> ReadILAsync(int wavelength, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes the dark function to compensate for the power meter's base power.
    /// </summary>
    Task DarkAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the state of the darking operation.
    /// </summary>
    Task<EDarkState> GetDarkStateAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the resolution setting for this power meter.
    /// </summary>
    /// <returns>The resolution setting for this power meter.</returns>
    EResolution GetResolution();

    /// <summary>
    /// Sets the resolution for this power meter.
    /// </summary>
    /// <param name="resolution">The resolution to set for this power meter.</param>
    void SetResolution(EResolution resolution);

    /// <summary>
    /// Queries the averaging time setting for this power meter.
    /// </summary>
    /// <returns>[ms] The averaging time setting for this power meter, in milliseconds.</returns>
    double GetAveragingTime();

    /// <summary>
    /// Sets the averaging time for this power meter.
    /// </summary>
    /// <param name="averagingTime">[ms] The averaging time setting for this power meter, in milliseconds.</param>
    void SetAveragingTime(double averagingTime);

    /// <summary>
    /// Queries the reading mode for this power meter.
    /// </summary>
    /// <returns>The reading mode setting for this power meter.</returns>
    EReadingMode GetReadingMode();

    /// <summary>
    /// Sets the reading mode for this power meter.
    /// </summary>
    /// <param name="readingMode">The reading mode setting for this power meter.</param>
    void SetReadingMode(EReadingMode readingMode);

    /// <summary>
    /// Queries the gain range for this power meter.
    /// </summary>
    /// <returns>The gain range setting for this power meter.</returns>
    GainRange GetGainRange();

    /// <summary>
    /// Sets the gain range for this power meter.
    /// </summary>
    /// <param name="gainRange">The gain range setting for this power meter.</param>
    void SetGainRange(GainRange gainRange);

    /// <summary>
    /// Starts the auto gain range mode.
    /// </summary>
    void TurnOnAutoGainRangeMode();

    /// <summary>
    /// Queries the state of the auto gain range mode.
    /// </summary>
    /// <returns>The state of the auto gain range mode.</returns>
    EAutoGainRangeModeState GetAutoGainRangeModeState();

    /// <summary>
    /// Measures the power incident on the power sensor using the current wavelength setting, in dBm.
    /// </summary>
    /// <returns>[dBm] Power incident on the power sensor, in dBm.</returns>
    double Read();

    /// <summary>
    /// Measures the power incident on the power sensor using the specified wavelength, in dBm.
    /// </summary>
    /// <param name="wavelength">[nm] The wavelength for which the power sensor measures power, in nanometers (eg. 1550 nm).</param>
    /// <returns>[dBm] Power incident on the power sensor, in dBm.</returns>
    double Read(int wavelength);

    /// <summary>
    /// Measures the power incident on the power sensor using the current wavelength setting, in dBm.
    /// </summary>
    /// <returns>[dBm] Power incident on the power sensor, in dBm.</returns>
    double ReadPower();

    /// <summary>
    /// Measures the power incident on the power sensor using the specified wavelength, in dBm.
    /// </summary>
    /// <param name="wavelength">[nm] The wavelength for which the power sensor measures power, in nanometers (eg. 1550 nm).</param>
    /// <returns>[dBm] Power incident on the power sensor, in dBm.</returns>
    double ReadPower(int wavelength);

    /// <summary>
    /// Measures the power incident on the power sensor using the current wavelength setting, in linear watts.
    /// </summary>
    /// <returns>[W] Power incident on the power sensor, in linear watts.</returns>
    double ReadPowerInWatts();

    /// <summary>
    /// Measures the power incident on the power sensor using the specified wavelength, in linear watts.
    /// </summary>
    /// <param name="wavelength">[nm] The wavelength for which the power sensor measures power, in nanometers (eg. 1550 nm).</param>
    /// <returns>[W] Power incident on the power sensor, in linear watts.</returns>
    double ReadPowerInWatts(int wavelength);

    /// <summary>
    /// Queries the insertion loss reference setting on the power sensor at the current wavelength.
    /// </summary>
    /// <returns>[dB] The insertion loss reference, in decibels.</returns>
    double GetILReference();

    /// <summary>
    /// Queries the insertion loss reference setting on the power sensor at a certain wavelength.
    /// </summary>
    /// <param name="wavelength">[nm] The wavelength for which the power sensor measures power, in nanometers (eg. 1550 nm).</param>
    /// <returns>[dB] Insertion loss reference of the power sensor at the specified wavelength, in decibels.</returns>
    double GetILReference(int wavelength);

    /// <summary>
    /// Sets the insertion loss reference setting on the power sensor at the current wavelength.
    /// </summary>
    /// <param name="reference">[dB] The insertion loss reference, in decibels.</param>
    void SetILReference(double reference);

    /// <summary>
    /// Sets the insertion loss reference setting on the power sensor at a certain wavelength.
    /// </summary>
    /// <param name="wavelength">[nm] The wavelength for which the power sensor measures power, in nanometers (eg. 1550 nm).</param>
    /// <param name="reference">[dB] Insertion loss reference of the power sensor at the specified wavelength, in decibels.</param>
    void SetILReference(int wavelength, double reference);

    /// <summary>
    /// Sets the insertion loss reference at the current  wavelength, such that the displayed power will directly indicate the power relative to the reference.
    /// </summary>
    /// <returns>[dB] The insertion loss reference, in decibels.</returns>
    double ReferenceIL();

    /// <summary>
    /// Sets the insertion loss reference at a certain wavelength, such that the displayed power will directly indicate the power relative to the reference.
    /// </summary>
    /// <param name="wavelength">[nm] The wavelength for which the power sensor measures power, in nanometers (eg. 1550 nm).</param>
    /// <returns>[dB] Insertion loss reference of the power sensor at the specified wavelength, in decibels.</returns>
    double ReferenceIL(int wavelength);

    /// <summary>
    /// Measures the power incident on the power sensor, relative to the insertion loss reference setting and in decibels, using the current wavelength setting.
    /// </summary>
    /// <returns>[dB] Insertion loss of the power sensor, in decibels.</returns>
    double ReadIL();

    /// <summary>
    /// Measures the power incident on the power sensor, relative to the insertion loss reference setting and in decibels.
    /// </summary>
    /// <returns>[dB] Insertion loss of the power sensor at the specified wavelength, in decibels.</returns>
    double ReadIL(int wavelength);

    /// <summary>
    /// Executes the dark function to compensate for the power meter's base power.
    /// </summary>
    void Dark();

    /// <summary>
    /// Gets the state of the darking operation.
    /// </summary>
    EDarkState GetDarkState();
}
