using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.Polarity.RD_P.CameraConfiguration;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarity.RD_P.Core
{
	/// <summary>
	/// Platform-independent core interface for RDP business logic.
	/// </summary>
	[GenerateSyncMethods]
	internal interface IRDPCore : ICameraConfigurator, IRDPPolarityMappingCapabilities
	{
		/// <summary>
		/// Initializes resources required for image collection.
		/// </summary>
		Task InitializeImageCollectionAsync(CancellationToken cancellationToken);

		/// <summary>
		/// Configures associated light source resources required for imaging data collection.
		/// </summary>
		/// <param name="output">The output channel.</param>
		Task PrepareOutputForImageCollectionAsync(int output, CancellationToken cancellationToken);

		/// <summary>
		/// Cleans up resources required for image collection.
		/// </summary>
		Task CleanupImageCollectionAsync(CancellationToken cancellationToken);

		/// <summary>
		/// Refreshes associated resources.
		/// </summary>
		void RefreshCore();

		/// <summary>
		/// Number of channels.
		/// </summary>
		int NumberOfChannels { get; }

		/// <summary>
		/// Wavelength in nanometers.
		/// </summary>
		int Wavelength { get; }

		/// <summary>
		/// Initializes resources required for image collection.
		/// </summary>
		void InitializeImageCollection();

		/// <summary>
		/// Configures associated light source resources required for imaging data collection.
		/// </summary>
		/// <param name="output">The output channel.</param>
		void PrepareOutputForImageCollection(int output);

		/// <summary>
		/// Cleans up resources required for image collection.
		/// </summary>
		void CleanupImageCollection();
	}
}
