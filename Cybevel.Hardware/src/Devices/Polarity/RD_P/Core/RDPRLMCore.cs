using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Polarity.RD_P.CameraConfiguration;
using Cybevel.Hardware.Devices.Switching;

namespace Cybevel.Hardware.Devices.Polarity.RD_P.Core
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;

	using global::Hardware.Generators.Attributes;


	/// <summary>
	/// Core driving an RLM: a 1310 or 1300 laser plus one or two optical switches that walk through
	/// the channels.
	/// </summary>
	[GenerateSyncMethods]
	internal class RDPRLMCore : IRDPCore
	{
		private readonly ReturnLoss.IRLM rlm;
		private readonly ICatalogProvider catalogProvider;
		private readonly ICameraConfigurator cameraConfigurator;
		/// <summary>
		/// Set only by RefreshCore; the collection methods index into it and fail if it has not
		/// run.
		/// </summary>
		private List<int> rlmSwitchIndexes;

		public RDPRLMCore(ReturnLoss.IRLM rlm, ICameraConfigurator cameraConfigurator, ICatalogProvider catalogProvider)
		{
			this.rlm = rlm;
			this.cameraConfigurator = cameraConfigurator;
			this.catalogProvider = catalogProvider;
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
			await this.rlm.SetInteractionModeAsync(EInteractionMode.Remote);
			// The wavelength index comes from RefreshCore; if neither 1310 nor 1300 was found it
			// is -1 and this lookup throws.
			await this.rlm.TurnOnLaserAsync(this.rlm.Wavelengths[this.RLMWavelengthIndex], cancellationToken);
			await this.rlm.ChangeOutputChannelAsync(1, cancellationToken);
		}

		[GenerateSyncMethod]
		public async Task PrepareOutputForImageCollectionAsync(int output, CancellationToken cancellationToken)
		{
			//Master switch
			int switchIndexToUse = this.rlmSwitchIndexes[0];
			// Output numbers run across the listed switches in order. With two 12-channel switches
			// at 1 and 2, output 15 becomes channel 3 of switch 2. This relies on the switch
			// indexes being consecutive.
			while (output > this.rlm.Switches[switchIndexToUse].NumberOfChannels)
			{
				output -= this.rlm.Switches[switchIndexToUse].NumberOfChannels;
				switchIndexToUse++;
			}
			await this.rlm.ChangeSwitchChannelAsync(switchIndexToUse, output, cancellationToken);
		}

		[GenerateSyncMethod]
		public async Task CleanupImageCollectionAsync(CancellationToken cancellationToken)
		{
			await this.rlm.TurnOffLaserAsync(cancellationToken);
			await this.rlm.SetInteractionModeAsync(EInteractionMode.Local);

			// Don't await setting to the beginning of the switch channels. We can have this process in the background since the imaging system will not call us in this state.
			Task.Run(async () =>
			{
				List<DeviceSwitchAndChannelPair> rlmSwitchChannelPairs = this.rlmSwitchIndexes
					.Select(rlmSwitchIndex => new DeviceSwitchAndChannelPair(rlmSwitchIndex, 1)).ToList();
				try
				{
					await this.rlm.ChangeMultipleSwitchesChannelsAsync(rlmSwitchChannelPairs, cancellationToken); //Reset switches to prevent drift
				}
				catch (Exception)
				{
					//ignored
				}
			});
		}

		public int NumberOfChannels { get; private set; }

		public int RLMWavelengthIndex { get; private set; }

		public int Wavelength { get; private set; }

		public void RefreshCore()
		{
			// Three switches with more than one channel on switch 0: switches 1 and 2 are used
			// together and their channel counts add up.
			if (this.rlm.Switches.Count == 3 && this.rlm.Switches[0].NumberOfChannels > 1) // The RLMone with Ultra switch
			{
				this.rlmSwitchIndexes = new List<int> { 1, 2 };
				this.NumberOfChannels = this.rlm.Switches[1].NumberOfChannels + this.rlm.Switches[2].NumberOfChannels;
			}
			else
			{
				// Otherwise the first switch that is not index 0 is used as the only channel
				// switch.
				DeviceSwitch backupSwitch = this.rlm.Switches.FirstOrDefault(switchModule => switchModule.Index != 0);
				if (backupSwitch == null)
				{
					backupSwitch = this.rlm.Switches[0];

					// If more than one channel available on the cox switch, allow to continue (SW specifies which channel is the box from outside of this class). Otherwise, throw an exception
					// in order to prevent the alignment software from running.
					if (backupSwitch.NumberOfChannels < 2)
					{
						this.rlmSwitchIndexes = new List<int> { 0 };
						this.NumberOfChannels = 1;

						const string message = "RD-P component RLM no longer meets the RD-P hardware requirements. The RLM must have an OSX connected to be used in an RD-P.";
						throw new Cybevel.Hardware.Exceptions.CompositeDeviceHardwareException(this.catalogProvider.CurrentCatalog.GetString(message));
					}
				}
				this.rlmSwitchIndexes = new List<int> { backupSwitch.Index };
				this.NumberOfChannels = backupSwitch.NumberOfChannels;
			}

			// FindIndex gives -1 when neither wavelength is present, and the indexer on the next
			// line then throws.
			this.RLMWavelengthIndex =
				this.rlm.Wavelengths.FindIndex(wavelength => wavelength == 1310 || wavelength == 1300);
			this.Wavelength = this.rlm.Wavelengths[this.RLMWavelengthIndex];
		}

		public void InitializeImageCollection()
		{
			this.rlm.SetInteractionMode(EInteractionMode.Remote);
			this.rlm.TurnOnLaser(this.rlm.Wavelengths[this.RLMWavelengthIndex]);
			this.rlm.ChangeOutputChannel(1);
		}

		public void PrepareOutputForImageCollection(int output)
		{
			// Master switch
			int switchIndexToUse = this.rlmSwitchIndexes[0];
			// Same mapping as the async version: a 1-based output is carried across the
			// consecutive switch indexes.
			while (output > this.rlm.Switches[switchIndexToUse].NumberOfChannels)
			{
				output -= this.rlm.Switches[switchIndexToUse].NumberOfChannels;
				switchIndexToUse++;
			}
			this.rlm.ChangeSwitchChannel(switchIndexToUse, output);
		}

		public void CleanupImageCollection()
		{
			this.rlm.TurnOffLaser();
			this.rlm.SetInteractionMode(EInteractionMode.Local);

			// Don't await setting to the beginning of the switch channels. We can have this process in the background since the imaging system will not call us in this state.
			Task.Run(() =>
				{
					List<DeviceSwitchAndChannelPair> rlmSwitchChannelPairs =
						this.rlmSwitchIndexes.Select(rlmSwitchIndex => new DeviceSwitchAndChannelPair(rlmSwitchIndex, 1)).ToList();
					try
					{
						this.rlm.ChangeMultipleSwitchesChannels(rlmSwitchChannelPairs); //Reset switches to prevent drift
					}
					catch (Exception)
					{
						//ignored
					}
				}
			);
		}
	}
}
