using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.Backreflection;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.InsertionLoss;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarization
{
	/// <summary>
	/// Interface for CYBEVEL polarization and loss meter device.
	/// </summary>
	[GenerateSyncMethods]
	public interface IPLM : ICybevelDevice, IDiscretePowerMeter, ILaserSourceWithMonitor, ISwitchController, IBackreflectionMeter, IPolarizationController, IDevice<EPLMModel>
	{
		/// <summary>
		/// Gets the polarization mode.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The polarization mode.</returns>
		Task<EPolarizationMode> GetPolarizationModeAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets the polarization mode.
		/// </summary>
		/// <param name="polarizationMode">The polarization mode.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task representing the asynchronous operation.</returns>
		Task SetPolarizationModeAsync(EPolarizationMode polarizationMode, CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets the PDL references.
		/// </summary>
		/// <param name="detector">The Detector index.</param>
		/// <param name="wavelength">The wavelength.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The references, starting at reference 0.</returns>
		Task<List<double>> GetPDLReferencesAsync(int detector, int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Sets PDL reference for the detector.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="wavelength">The wavelength.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The all references set for the detector as part of the method call, starting at reference 0.</returns>
		Task<List<double>> ReferencePDLAsync(int detector, int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads PDL for the detector at the specified wavelength.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="wavelength">The wavelength.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The reading result.</returns>
		Task<PDLReading> ReadPDLAsync(int detector, int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Reads PDL and back reflectivity for the detector at the specified wavelength.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="wavelength">The wavelength.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>The reading result.</returns>
		Task<PDLAndBRReading> ReadPDLAndBRAsync(int detector, int wavelength, CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets the polarization mode.
		/// </summary>
		/// <returns>The polarization mode.</returns>
		EPolarizationMode GetPolarizationMode();

		/// <summary>
		/// Sets the polarization mode.
		/// </summary>
		/// <param name="polarizationMode">The polarization mode.</param>
		void SetPolarizationMode(EPolarizationMode polarizationMode);

		/// <summary>
		/// Gets the PDL references.
		/// </summary>
		/// <param name="detector">The Detector index, starting at 0.</param>
		/// <param name="wavelength">The wavelength.</param>
		/// <returns>The references, starting at reference 0.</returns>
		List<double> GetPDLReferences(int detector, int wavelength);

		/// <summary>
		/// Sets PDL reference for the detector.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="wavelength">The wavelength.</param>
		/// <returns>The all references set for the detector as part of the method call, starting at reference 0.</returns>
		List<double> ReferencePDL(int detector, int wavelength);

		/// <summary>
		/// Reads PDL for the detector at the specified wavelength.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="wavelength">The wavelength.</param>
		/// <returns>The reading result.</returns>
		PDLReading ReadPDL(int detector, int wavelength);

		/// <summary>
		/// Reads PDL and back reflectivity for the detector at the specified wavelength.
		/// </summary>
		/// <param name="detector">The detector index.</param>
		/// <param name="wavelength">The wavelength.</param>
		/// <returns>The reading result.</returns>
		PDLAndBRReading ReadPDLAndBR(int detector, int wavelength);
	}
}
