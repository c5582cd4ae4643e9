using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Power
{
	/// <summary>
	/// Interface for CYBEVEL discrete power meter device.
	/// </summary>
	[GenerateSyncMethods]
	public interface IDiscretePowerMeter : IPowerMeter, IWavelengthDevice
	{
		/// <summary>
		/// Reads multiple powers for the requested detectors.
		/// </summary>
		/// <param name="detectors">The detectors.</param>
		/// <param name="wavelength">The wavelength.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The powers.</returns>
		Task<List<double>> ReadMultiplePowersAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads multiple insertion losses for the requested detectors in relation to their respective reference power.
		/// </summary>
		/// <param name="detectors">The detectors.</param>
		/// <param name="wavelength">The wavelength.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The insertion losses.</returns>
		Task<List<double>> ReadMultipleILsAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads multiple powers for the requested detectors.
		/// </summary>
		/// <param name="detectors">The detectors.</param>
		/// <param name="wavelength">The wavelength.</param>
		/// <returns>The powers.</returns>
		List<double> ReadMultiplePowers(IEnumerable<int> detectors, int wavelength);

		/// <summary>
		/// Reads multiple insertion losses for the requested detectors in relation to their respective reference power.
		/// </summary>
		/// <param name="detectors">The detectors.</param>
		/// <param name="wavelength">The wavelength.</param>
		/// <returns>The insertion losses.</returns>
		List<double> ReadMultipleILs(IEnumerable<int> detectors, int wavelength);
	}
}
