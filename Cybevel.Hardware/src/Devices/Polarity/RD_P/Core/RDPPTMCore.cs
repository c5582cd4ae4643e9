/*
 * Drives image collection through a PTM instrument. Initializing puts the PTM in remote
 * interaction mode, preparing an output turns on VFL mode for that output, and cleanup turns the
 * laser off and returns the PTM to local mode. Camera setup goes to the injected configurator. The
 * asynchronous and blocking forms of each step make the same PTM calls in the same order.
 */
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Polarity.RD_P.CameraConfiguration;

namespace Cybevel.Hardware.Devices.Polarity.RD_P.Core
{
	using System.Threading;
	using System.Threading.Tasks;

	using global::Hardware.Generators.Attributes;

	[GenerateSyncMethods]
	internal class RDPPTMCore : IRDPCore
	{
		private readonly IPTM ptm;
		private readonly ICameraConfigurator cameraConfigurator;

		public RDPPTMCore(IPTM ptm, ICameraConfigurator cameraConfigurator)
		{
			this.ptm = ptm;
			this.cameraConfigurator = cameraConfigurator;
			// Wavelength stays 650 for the object's lifetime. NumberOfChannels stays 0 until
			// RefreshCore copies it from the PTM.
			this.Wavelength = 650;
		}

		public bool SupportsMapPolarityOperation => true;

		public void ConfigureCameraSettings(CameraSettings cameraSettings, TIS.Imaging.ICImagingControl imagingControl)
		{
			this.cameraConfigurator.ConfigureCameraSettings(cameraSettings, imagingControl);
		}

		public void ConfigureCameraLossCompensationSettings(CameraSettings cameraSettings, TIS.Imaging.ICImagingControl imagingControl)
		{
			this.cameraConfigurator.ConfigureCameraLossCompensationSettings(cameraSettings, imagingControl);
		}

		[GenerateSyncMethod]
		public async Task InitializeImageCollectionAsync(CancellationToken cancellationToken)
		{
			await this.ptm.SetInteractionModeAsync(EInteractionMode.Remote);
		}

		[GenerateSyncMethod]
		public async Task PrepareOutputForImageCollectionAsync(int output, CancellationToken cancellationToken)
		{
			// The output number is passed to the PTM unchanged, with no range check here.
			await this.ptm.TurnOnVFLModeAsync(output);
		}

		[GenerateSyncMethod]
		public async Task CleanupImageCollectionAsync(CancellationToken cancellationToken)
		{
			// The laser is turned off before the PTM leaves remote mode. If TurnOffLaserAsync
			// throws, the PTM stays in remote mode.
			await this.ptm.TurnOffLaserAsync(cancellationToken);
			await this.ptm.SetInteractionModeAsync(EInteractionMode.Local);
		}

		public int NumberOfChannels { get; private set; }

		public int Wavelength { get; private set; }

		public void RefreshCore()
		{
			// Copies the PTM's channel count at the moment of the call. NumberOfChannels reflects
			// the PTM only after this has run.
			this.NumberOfChannels = this.ptm.NumberOfChannels;
		}

		public void InitializeImageCollection()
		{
			this.ptm.SetInteractionMode(EInteractionMode.Remote);
		}

		public void PrepareOutputForImageCollection(int output)
		{
			this.ptm.TurnOnVFLMode(output);
		}

		public void CleanupImageCollection()
		{
			this.ptm.TurnOffLaser();
			this.ptm.SetInteractionMode(EInteractionMode.Local);
		}
	}
}
