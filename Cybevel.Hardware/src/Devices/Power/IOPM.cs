using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.InsertionLoss;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Hardware.Devices.Modular.Modules.Power;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Power
{
	/// <summary>
	/// Interface for CYBEVEL optical power meter device.
	/// </summary>
	[GenerateSyncMethods]
	public interface IOPM : ICybevelDevice, IDetectorDeviceWithDarking, IModuleController, IContinuousPowerMeter, IDevice<EOPMModel>
	{
		/// <summary>
		/// Gets the optical power meter detectors, if any are available.
		/// </summary>
		IReadOnlyList<IOPMModule> Detectors { get; }

		/// <summary>
		/// Gets the detector wavelength.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The detector wavelength, in nanometers.</returns>
		Task<int> GetDetectorWavelengthAsync(int detector, CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets the detector wavelength.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetDetectorWavelengthAsync(int detector, int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets all detector wavelengths.
		/// </summary>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetAllDetectorWavelengthsAsync(int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets the detector resolution.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The detector resolution.</returns>
		Task<EResolution> GetDetectorResolutionAsync(int detector, CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets the detector resolution.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="resolution">The resolution.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetDetectorResolutionAsync(int detector, EResolution resolution, CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets all detector resolutions.
		/// </summary>
		/// <param name="resolution">The resolution.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetAllDetectorResolutionsAsync(EResolution resolution, CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets the detector averaging time.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The detector averaging time, in milliseconds.</returns>
		Task<double> GetDetectorAveragingTimeAsync(int detector, CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets the detector averaging time.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="averagingTime">The averaging time, in milliseconds.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetDetectorAveragingTimeAsync(int detector, double averagingTime, CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets all detector averaging times.
		/// </summary>
		/// <param name="averagingTime">The averaging time, in milliseconds.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetAllDetectorAveragingTimesAsync(double averagingTime, CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets the detector reading mode.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The detector reading mode.</returns>
		Task<EReadingMode> GetDetectorReadingModeAsync(int detector, CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets the detector reading mode.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="readingMode">The reading mode.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetDetectorReadingModeAsync(int detector, EReadingMode readingMode, CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets all detector reading modes.
		/// </summary>
		/// <param name="readingMode">The reading mode.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetAllDetectorReadingModesAsync(EReadingMode readingMode, CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets the detector gain range.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The detector gain range.</returns>
		Task<GainRange> GetDetectorGainRangeAsync(int detector, CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets the detector gain range.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="gainRange">The gain range.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetDetectorGainRangeAsync(int detector, GainRange gainRange, CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets the insertion loss reference.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="reference">The reference, in dBm.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetILReferenceAsync(int detector, double reference, CancellationToken cancellationToken = default);

		/// <summary>
		/// Logs detector values.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="numberOfPoints">The number of points to log.</param>
		/// <param name="gainRange">The gain range.</param>
		/// <param name="averagingTime">The averaging time, in milliseconds.</param>
		/// <param name="triggerEdge">The trigger edge.</param>
		/// <param name="triggerBehaviourMode">The trigger behaviour mode.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The logged detector values.</returns>
		Task<IReadOnlyList<double>> LogDetectorAsync(int detector, int numberOfPoints, GainRange gainRange, double averagingTime, ETriggerEdge triggerEdge, ETriggerBehaviourMode triggerBehaviourMode, CancellationToken cancellationToken = default);

		/// <summary>
		/// Logs detector values.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="numberOfPoints">The number of points to log.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <param name="gainRange">The gain range.</param>
		/// <param name="averagingTime">The averaging time, in milliseconds.</param>
		/// <param name="triggerEdge">The trigger edge.</param>
		/// <param name="triggerBehaviourMode">The trigger behaviour mode.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The logged detector values.</returns>
		Task<IReadOnlyList<double>> LogDetectorAsync(int detector, int numberOfPoints, int wavelength, GainRange gainRange, double averagingTime, ETriggerEdge triggerEdge, ETriggerBehaviourMode triggerBehaviourMode, CancellationToken cancellationToken = default);

		/// <summary>
		/// Sends a software trigger to the detector.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SendDetectorSoftwareTriggerAsync(int detector, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads the insertion loss of the detector.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The result.</returns>
		Task<double> ReadDetectorAsync(int detector, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads the insertion loss of the detector.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The result.</returns>
		Task<double> ReadDetectorAsync(int detector, int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reference Insertion Loss Calculation
		/// </summary>
		/// <param name="detector">The Detector index.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The insertion loss reference.</returns>
		Task<double> ReferenceILAsync(int detector, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reference Insertion Loss Calculation
		/// </summary>
		/// <param name="detector">The Detector index.</param>
		/// <param name="applyReferenceToAllDetectors">Whether to apply reference to all detectors.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The insertion loss reference on the respective detector.</returns>
		Task<double> ReferenceILAsync(int detector, bool applyReferenceToAllDetectors, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads the Insertion Loss.
		/// </summary>
		/// <param name="detector">The Detector index.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The Insertion Loss.</returns>
		Task<double> ReadILAsync(int detector, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads the power.
		/// </summary>
		/// <param name="detector">The Detector index.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The power.</returns>
		Task<double> ReadPowerAsync(int detector, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads the power in watts.
		/// </summary>
		/// <param name="detector">The Detector index.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The power in watts.</returns>
		Task<double> ReadPowerInWattsAsync(int detector, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads the power in watts.
		/// </summary>
		/// <param name="detector">The Detector index.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The power in watts.</returns>
		Task<double> ReadPowerInWattsAsync(int detector, int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads all connected detectors.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The powers.</returns>
		Task<List<double>> ReadAllDetectorsAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads all connected detectors.
		/// </summary>
		/// <param name="wavelength">The wavelength.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The powers.</returns>
		Task<List<double>> ReadAllDetectorsAsync(int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads all connected detector powers.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The powers.</returns>
		Task<List<double>> ReadAllPowersAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads all connected detector powers.
		/// </summary>
		/// <param name="wavelength">The wavelength.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The powers.</returns>
		Task<List<double>> ReadAllPowersAsync(int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads all connected detector powers in watts.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The powers in watts.</returns>
		Task<List<double>> ReadAllPowersInWattsAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads all connected detector powers in watts.
		/// </summary>
		/// <param name="wavelength">The wavelength.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The powers in watts.</returns>
		Task<List<double>> ReadAllPowersInWattsAsync(int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads all connected detector insertion losses in relation to their reference power.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The insertion losses.</returns>
		Task<List<double>> ReadAllILsAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads all connected detector insertion losses in relation to their reference power.
		/// </summary>
		/// <param name="wavelength">The wavelength.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The insertion losses.</returns>
		Task<List<double>> ReadAllILsAsync(int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets the detector wavelength.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <returns>The detector wavelength, in nanometers.</returns>
		int GetDetectorWavelength(int detector);

		/// <summary>
		/// Sets the detector wavelength.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		void SetDetectorWavelength(int detector, int wavelength);

		/// <summary>
		/// Sets all detector wavelengths.
		/// </summary>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		void SetAllDetectorWavelengths(int wavelength);

		/// <summary>
		/// Gets the detector resolution.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <returns>The detector resolution.</returns>
		EResolution GetDetectorResolution(int detector);

		/// <summary>
		/// Sets the detector resolution.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="resolution">The resolution.</param>
		void SetDetectorResolution(int detector, EResolution resolution);

		/// <summary>
		/// Sets all detector resolutions.
		/// </summary>
		/// <param name="resolution">The resolution.</param>
		void SetAllDetectorResolutions(EResolution resolution);

		/// <summary>
		/// Gets the detector averaging time.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <returns>The detector averaging time, in milliseconds.</returns>
		double GetDetectorAveragingTime(int detector);

		/// <summary>
		/// Sets the detector averaging time.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="averagingTime">The averaging time, in milliseconds.</param>
		void SetDetectorAveragingTime(int detector, double averagingTime);

		/// <summary>
		/// Sets all detector averaging times.
		/// </summary>
		/// <param name="averagingTime">The averaging time, in milliseconds.</param>
		void SetAllDetectorAveragingTimes(double averagingTime);

		/// <summary>
		/// Gets the detector reading mode.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <returns>The detector reading mode.</returns>
		EReadingMode GetDetectorReadingMode(int detector);

		/// <summary>
		/// Sets the detector reading mode.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="readingMode">The reading mode.</param>
		void SetDetectorReadingMode(int detector, EReadingMode readingMode);

		/// <summary>
		/// Sets all detector reading modes.
		/// </summary>
		/// <param name="readingMode">The reading mode.</param>
		void SetAllDetectorReadingModes(EReadingMode readingMode);

		/// <summary>
		/// Gets the detector gain range.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <returns>The detector gain range.</returns>
		GainRange GetDetectorGainRange(int detector);

		/// <summary>
		/// Sets the detector gain range.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="gainRange">The gain range.</param>
		void SetDetectorGainRange(int detector, GainRange gainRange);

		/// <summary>
		/// Sets the insertion loss reference.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="reference">The reference, in dBm.</param>
		void SetILReference(int detector, double reference);

		/// <summary>
		/// Logs detector values.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="numberOfPoints">The number of points to log.</param>
		/// <param name="gainRange">The gain range.</param>
		/// <param name="averagingTime">The averaging time, in milliseconds.</param>
		/// <param name="triggerEdge">The trigger edge.</param>
		/// <param name="triggerBehaviourMode">The trigger behaviour mode.</param>
		/// <returns>The logged detector values.</returns>
		IReadOnlyList<double> LogDetector(int detector, int numberOfPoints, GainRange gainRange, double averagingTime, ETriggerEdge triggerEdge, ETriggerBehaviourMode triggerBehaviourMode);

		/// <summary>
		/// Logs detector values.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="numberOfPoints">The number of points to log.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <param name="gainRange">The gain range.</param>
		/// <param name="averagingTime">The averaging time, in milliseconds.</param>
		/// <param name="triggerEdge">The trigger edge.</param>
		/// <param name="triggerBehaviourMode">The trigger behaviour mode.</param>
		/// <returns>The logged detector values.</returns>
		IReadOnlyList<double> LogDetector(int detector, int numberOfPoints, int wavelength, GainRange gainRange, double averagingTime, ETriggerEdge triggerEdge, ETriggerBehaviourMode triggerBehaviourMode);

		/// <summary>
		/// Sends a software trigger to the detector.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		void SendDetectorSoftwareTrigger(int detector);

		/// <summary>
		/// Reads the insertion loss of the detector.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <returns>The result.</returns>
		double ReadDetector(int detector);

		/// <summary>
		/// Reads the insertion loss of the detector.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <returns>The result.</returns>
		double ReadDetector(int detector, int wavelength);

		/// <summary>
		/// Reference Insertion Loss Calculation
		/// </summary>
		/// <param name="detector">The Detector index.</param>
		/// <returns>The insertion loss reference.</returns>
		double ReferenceIL(int detector);

		/// <summary>
		/// Reference Insertion Loss Calculation
		/// </summary>
		/// <param name="detector">The Detector index.</param>
		/// <param name="applyReferenceToAllDetectors">Whether to apply reference to all detectors.</param>
		/// <returns>The insertion loss reference on the respective detector.</returns>
		double ReferenceIL(int detector, bool applyReferenceToAllDetectors);

		/// <summary>
		/// Reads the Insertion Loss.
		/// </summary>
		/// <param name="detector">The Detector index.</param>
		/// <returns>The Insertion Loss.</returns>
		double ReadIL(int detector);

		/// <summary>
		/// Reads the power.
		/// </summary>
		/// <param name="detector">The Detector index.</param>
		/// <returns>The power.</returns>
		double ReadPower(int detector);

		/// <summary>
		/// Reads the power in watts.
		/// </summary>
		/// <param name="detector">The Detector index.</param>
		/// <returns>The power in watts.</returns>
		double ReadPowerInWatts(int detector);

		/// <summary>
		/// Reads the power in watts.
		/// </summary>
		/// <param name="detector">The Detector index.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <returns>The power in watts.</returns>
		double ReadPowerInWatts(int detector, int wavelength);

		/// <summary>
		/// Reads all connected detectors.
		/// </summary>
		/// <returns>The powers.</returns>
		List<double> ReadAllDetectors();

		/// <summary>
		/// Reads all connected detectors.
		/// </summary>
		/// <param name="wavelength">The wavelength.</param>
		/// <returns>The powers.</returns>
		List<double> ReadAllDetectors(int wavelength);

		/// <summary>
		/// Reads all connected detector powers.
		/// </summary>
		/// <returns>The powers.</returns>
		List<double> ReadAllPowers();

		/// <summary>
		/// Reads all connected detector powers.
		/// </summary>
		/// <param name="wavelength">The wavelength.</param>
		/// <returns>The powers.</returns>
		List<double> ReadAllPowers(int wavelength);

		/// <summary>
		/// Reads all connected detector powers in watts.
		/// </summary>
		/// <returns>The powers in watts.</returns>
		List<double> ReadAllPowersInWatts();

		/// <summary>
		/// Reads all connected detector powers in watts.
		/// </summary>
		/// <param name="wavelength">The wavelength.</param>
		/// <returns>The powers in watts.</returns>
		List<double> ReadAllPowersInWatts(int wavelength);

		/// <summary>
		/// Reads all connected detector insertion losses in relation to their reference power.
		/// </summary>
		/// <returns>The insertion losses.</returns>
		List<double> ReadAllILs();

		/// <summary>
		/// Reads all connected detector insertion losses in relation to their reference power.
		/// </summary>
		/// <param name="wavelength">The wavelength.</param>
		/// <returns>The insertion losses.</returns>
		List<double> ReadAllILs(int wavelength);
	}
}
