using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.ReturnLoss;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarity
{
	/// <summary>
	/// Interface for polarity mapping device built on a return loss meter.
	/// </summary>
	[GenerateSyncMethods]
	public interface IRDSP : IRDP, IRLM, IDevice<ERDSPModel>
	{
		/// <summary>
		/// Turns off the laser. Both <see cref="IPTM"/> and the RLM's laser source declare it.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		new Task TurnOffLaserAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Turns off the laser. Both <see cref="IPTM"/> and the RLM's laser source declare it.
		/// </summary>
		new void TurnOffLaser();
	}
}
