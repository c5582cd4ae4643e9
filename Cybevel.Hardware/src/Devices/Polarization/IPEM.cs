using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.InsertionLoss;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarization
{
	/// <summary>
	/// Interface for CYBEVEL polarization extinction ratio meter device.
	/// </summary>
	[GenerateSyncMethods]
	public interface IPEM : ICybevelDevice, IInsertionLossMeter, IDetectorDevice, IWavelengthDevice, ILaserSource, IDetectorDeviceWithDarking, ISwitchController, IFiberDevice, IDevice<EPEMModel>
	{
		/// <summary>
		/// Gets the PER mode.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The <see cref="EPERMode"/></returns>
		Task<EPERMode> GetPERModeAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets the PER mode.
		/// </summary>
		/// <param name="perMode">The <see cref="EPERMode"/>.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetPERModeAsync(EPERMode perMode, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads the polarization extinction ratio.
		/// </summary>
		/// <param name="detector">The Detector index, starting at 0.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The polarization extinction ratio.</returns>
		Task<PERReading> ReadPERAsync(int detector, int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads the Minimum Power.
		/// </summary>
		/// <param name="detector">The Detector index, starting at 0.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The Minimum Power.</returns>
		Task<double> ReadMinimumPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads the maximum Power.
		/// </summary>
		/// <param name="detector">The Detector index, starting at 0.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The maximum Power.</returns>
		Task<double> ReadMaximumPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets the Auto Power Adjustment state.
		/// </summary>
		/// <param name="autoPowerAdjustmentState">The auto power adjustment state.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetAutoPowerAdjustmentStateAsync(EAutoPowerAdjustmentState autoPowerAdjustmentState, CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets the auto power adjustment state.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The <see cref="EAutoPowerAdjustmentState"/>.</returns>
		Task<EAutoPowerAdjustmentState> GetAutoPowerAdjustmentStateAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets the PER mode.
		/// </summary>
		/// <returns>The <see cref="EPERMode"/></returns>
		EPERMode GetPERMode();

		/// <summary>
		/// Sets the PER mode.
		/// </summary>
		/// <param name="perMode">The <see cref="EPERMode"/>.</param>
		void SetPERMode(EPERMode perMode);

		/// <summary>
		/// Reads the polarization extinction ratio.
		/// </summary>
		/// <param name="detector">The Detector index, starting at 0.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <returns>The polarization extinction ratio.</returns>
		PERReading ReadPER(int detector, int wavelength);

		/// <summary>
		/// Reads the Minimum Power.
		/// </summary>
		/// <param name="detector">The Detector index, starting at 0.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <returns>The Minimum Power.</returns>
		double ReadMinimumPower(int detector, int wavelength);

		/// <summary>
		/// Reads the maximum Power.
		/// </summary>
		/// <param name="detector">The Detector index, starting at 0.</param>
		/// <param name="wavelength">The wavelength, in nanometers.</param>
		/// <returns>The maximum Power.</returns>
		double ReadMaximumPower(int detector, int wavelength);

		/// <summary>
		/// Sets the Auto Power Adjustment state.
		/// </summary>
		/// <param name="autoPowerAdjustmentState">The auto power adjustment state.</param>
		void SetAutoPowerAdjustmentState(EAutoPowerAdjustmentState autoPowerAdjustmentState);

		/// <summary>
		/// Gets the auto power adjustment state.
		/// </summary>
		/// <returns>The <see cref="EAutoPowerAdjustmentState"/>.</returns>
		EAutoPowerAdjustmentState GetAutoPowerAdjustmentState();
	}
}
