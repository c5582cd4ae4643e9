/*
 * Applies camera settings for an RD-P built around a PTM, through the TIS.Imaging control.
 * ConfigureCameraSettings sets video format and frame rate only while live video is stopped and
 * turns the auto and flip switches off. It then hands gain and exposure to
 * ConfigureCameraLossCompensationSettings and afterwards writes gamma, brightness and denoise.
 * Gain and exposure come either from custom settings or from a single preset, and any other loss
 * compensation makes the call throw.
 */
using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.Polarity.RD_P.CameraConfiguration
{
	using System;
	using TIS.Imaging;

	internal class PTMCameraConfigurator : ICameraConfigurator
	{
		private readonly ICatalogProvider catalogProvider;
		private readonly string deviceName;

		public PTMCameraConfigurator(string deviceName, ICatalogProvider catalogProvider)
		{
			this.deviceName = deviceName;
			this.catalogProvider = catalogProvider;
		}

		public void ConfigureCameraSettings(CameraSettings cameraSettings, ICImagingControl imagingControl)
		{
			// Format and frame rate are written only when live video is not running. During a live
			// stream they keep their current values and only the properties below change.
			if (!imagingControl.LiveVideoRunning)
			{
				imagingControl.VideoFormat = "Y800 (1920x1080)";
				imagingControl.DeviceFrameRate = 15;
			}

			// Automatic gain and exposure are switched off before the manual gain and exposure
			// values are written further down.
			imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Auto).Switch = false;
			imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Auto).Switch = false;
			imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_AutoFunctionsROI, VCDGUIDs.VCDElement_Value).Switch = false;
			imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_FlipHorizontal, VCDGUIDs.VCDElement_Value).Switch = false;
			imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_FlipVertical, VCDGUIDs.VCDElement_Value).Switch = false;
			// This step can throw. When it does, the switches above are already off, but gamma,
			// brightness and denoise keep whatever values they had before the call.
			this.ConfigureCameraLossCompensationSettings(cameraSettings, imagingControl);

			imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gamma, VCDGUIDs.VCDElement_Value).Value = 500;
			imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Brightness, VCDGUIDs.VCDElement_Value).Value = 0;

			// auto denoise (from conf file)
			imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Denoise, VCDGUIDs.VCDElement_Value).Value = 25;
		}

		/// <summary>
		/// Also callable on its own. It writes only gain and exposure and leaves format, frame rate
		/// and the other properties alone.
		/// </summary>
		public void ConfigureCameraLossCompensationSettings(CameraSettings cameraSettings, ICImagingControl imagingControl)
		{
			// Custom mode copies gain and exposure from CustomSettings and returns before the
			// LossCompensation check, so a large LossCompensation never throws in this mode.
			if (cameraSettings.Mode == ECameraMode.Custom)
			{
				imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Value).Value = cameraSettings.CustomSettings.Gain;
				imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Value).Value = cameraSettings.CustomSettings.Exposure;
				return;
			}

			// Only a LossCompensation of 10 or less is accepted, giving gain 100 and exposure -5.
			// For example, 12 falls into the next branch and 20 into the one after, and every
			// value not at most 10 throws NotSupportedException with the same localized message.
			if (cameraSettings.LossCompensation <= 10)   // Not less that 0
			{
				// Gain
				imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Value).Value = 100;
				// Exposure
				imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Value).Value = -5;
			}
			else if (cameraSettings.LossCompensation > 10 && cameraSettings.LossCompensation <= 14)   // Greater than 0 up to 4 dB
			{
				// deviceName fills both {0} slots of the message.
				throw new NotSupportedException(this.catalogProvider.CurrentCatalog.GetString("The specified loss compensation is not supported by the {0} RD-P. The {0} RD-P only supports input power up to -10dBm.", this.deviceName));
			}
			else if (cameraSettings.LossCompensation > 14)
			{
				throw new NotSupportedException(this.catalogProvider.CurrentCatalog.GetString("The specified loss compensation is not supported by the {0} RD-P. The {0} RD-P only supports input power up to -10dBm.", this.deviceName));
			}
			else
			{
				throw new NotSupportedException(this.catalogProvider.CurrentCatalog.GetString("The specified loss compensation is not supported by the {0} RD-P. The {0} RD-P only supports input power up to -10dBm.", this.deviceName));
			}
		}
	}
}
