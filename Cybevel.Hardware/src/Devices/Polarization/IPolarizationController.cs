using Hardware.Generators.Attributes;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarization
{
	/// <summary>
	/// Interface for polarization controller.
	/// </summary>
	[GenerateSyncMethods]
	public interface IPolarizationController
	{
		/// <summary>
		/// Gets the polarization state.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The The polarization state.</returns>
		Task<EPolarizationState> GetPolarizationStateAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets the polarization state.
		/// </summary>
		/// <param name="polarizationState">The polarization state.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetPolarizationStateAsync(EPolarizationState polarizationState, CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets the specified waveplate position.
		/// </summary>
		/// <param name="waveplateIndex">The waveplate index.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The waveplate position.</returns>
		Task<double> GetWaveplatePositionAsync(int waveplateIndex, CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets the position of a single waveplate.
		/// </summary>
		/// <param name="waveplateIndex">The waveplate index.</param>
		/// <param name="position">The waveplate position.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetWaveplatePositionAsync(int waveplateIndex, double position, CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets the polarization state.
		/// </summary>
		/// <returns>The polarization state.</returns>
		EPolarizationState GetPolarizationState();

		/// <summary>
		/// Sets the polarization state.
		/// </summary>
		/// <param name="polarizationState">The polarization state.</param>
		void SetPolarizationState(EPolarizationState polarizationState);

		/// <summary>
		/// Gets the specified waveplate position.
		/// </summary>
		/// <param name="waveplateIndex">The waveplate index.</param>
		/// <returns>The waveplate position.</returns>
		double GetWaveplatePosition(int waveplateIndex);

		/// <summary>
		/// Sets the position of a single waveplate.
		/// </summary>
		/// <param name="waveplateIndex">The waveplate index.</param>
		/// <param name="position">The waveplate position.</param>
		void SetWaveplatePosition(int waveplateIndex, double position);
	}
}
