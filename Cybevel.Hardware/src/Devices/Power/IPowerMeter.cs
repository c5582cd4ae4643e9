using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.InsertionLoss;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Power
{
	/// <summary>
	/// Interface for CYBEVEL power meter device.
	/// </summary>
	[GenerateSyncMethods]
	public interface IPowerMeter : IInsertionLossMeter
	{
		/// <summary>
		/// Reads the power.
		/// </summary>
		/// <param name="detector">The Detector index, starting at 0.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The power.</returns>
		Task<double> ReadPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads the power.
		/// </summary>
		/// <param name="detector">The Detector index, starting at 0.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <returns>The power.</returns>
		double ReadPower(int detector, int wavelength);
	}
}
