/*
 * An RD-P core with no attached instrument. Its image-collection steps do nothing and return
 * completed tasks, and it reports the wavelength and channel count fixed at construction. Camera
 * setup is passed straight to the injected ICameraConfigurator. It reports no support for the
 * map-polarity operation.
 */
using Cybevel.Hardware.Devices.Polarity.RD_P.CameraConfiguration;

namespace Cybevel.Hardware.Devices.Polarity.RD_P.Core
{
	using System.Threading;
	using System.Threading.Tasks;

	using global::Hardware.Generators.Attributes;

	[GenerateSyncMethods]
	internal class RDPExternalCore : IRDPCore
	{
		public RDPExternalCore(int wavelength, int numberOfChannels, ICameraConfigurator cameraConfigurator)
		{
			this.Wavelength = wavelength;
			this.NumberOfChannels = numberOfChannels;

			// Every camera value comes from this configurator; the core only forwards to it.
			this.cameraConfigurator = cameraConfigurator;
		}

		private readonly ICameraConfigurator cameraConfigurator;

		public int NumberOfChannels { get; private set; }

		public int Wavelength { get; private set; }

		public bool SupportsMapPolarityOperation => false;

		public void ConfigureCameraSettings(CameraSettings cameraSettings, TIS.Imaging.ICImagingControl imagingControl)
		{
			this.cameraConfigurator.ConfigureCameraSettings(cameraSettings, imagingControl);
		}

		public void ConfigureCameraLossCompensationSettings(CameraSettings cameraSettings, TIS.Imaging.ICImagingControl imagingControl)
		{
			this.cameraConfigurator.ConfigureCameraLossCompensationSettings(cameraSettings, imagingControl);
		}

		[GenerateSyncMethod]
		public Task InitializeImageCollectionAsync(CancellationToken cancellationToken)
		{
			// Returns an already completed task, so callers can await this core like the
			// instrument-backed ones while nothing happens.
			return Task.CompletedTask;
		}

		[GenerateSyncMethod]
		public Task PrepareOutputForImageCollectionAsync(int output, CancellationToken cancellationToken)
		{
			return Task.CompletedTask;
		}

		[GenerateSyncMethod]
		public Task CleanupImageCollectionAsync(CancellationToken cancellationToken)
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// Reads nothing, so NumberOfChannels and Wavelength keep their constructor values.
		/// </summary>
		public void RefreshCore() { }

		public void InitializeImageCollection() { }
		public void PrepareOutputForImageCollection(int output) { }

		public void CleanupImageCollection() { }
	}
}
