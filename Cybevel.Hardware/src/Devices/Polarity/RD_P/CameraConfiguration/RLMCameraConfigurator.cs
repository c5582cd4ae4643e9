/*
 * Applies camera settings for an RD-P built around an RLM, in the same order as the PTM
 * configurator: format and frame rate while live video is stopped, auto and flip switches off,
 * gain and exposure from loss compensation, then gamma, brightness and denoise. Unlike the PTM
 * version it accepts every loss compensation value and maps ranges to stepped gain and exposure
 * presets. The isRDSP flag given at construction picks between two sets of presets.
 */
namespace Cybevel.Hardware.Devices.Polarity.RD_P.CameraConfiguration
{
	using TIS.Imaging;

	internal class RLMCameraConfigurator : ICameraConfigurator
	{
		/// <summary>
		/// Set once in the constructor. It only affects the gain and exposure values chosen in
		/// ConfigureCameraLossCompensationSettings.
		/// </summary>
		private readonly bool isRDSP;

		public RLMCameraConfigurator(bool isRDSP)
		{
			this.isRDSP = isRDSP;
		}
		public void ConfigureCameraSettings(CameraSettings cameraSettings, ICImagingControl imagingControl)
		{
			if (!imagingControl.LiveVideoRunning)
			{
				imagingControl.VideoFormat = "Y800 (1920x1080)";
				imagingControl.DeviceFrameRate = 15;
			}

			imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Auto).Switch = false;
			imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Auto).Switch = false;
			imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_AutoFunctionsROI, VCDGUIDs.VCDElement_Value).Switch = false;
			imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_FlipVertical, VCDGUIDs.VCDElement_Value).Switch = false;
			imagingControl.VCDPropertyItems.Find<VCDSwitchProperty>(VCDGUIDs.VCDID_FlipHorizontal, VCDGUIDs.VCDElement_Value).Switch = false;
			// If this throws, gamma, brightness and denoise below are not written.
			this.ConfigureCameraLossCompensationSettings(cameraSettings, imagingControl);

			imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gamma, VCDGUIDs.VCDElement_Value).Value = 500;
			// The PTM configurator writes 0 here instead.
			imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Brightness, VCDGUIDs.VCDElement_Value).Value = 2048; //Updated to more modern BGAPI property values

			// auto denoise (from conf file)
			imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Denoise, VCDGUIDs.VCDElement_Value).Value = 25;
		}

		public void ConfigureCameraLossCompensationSettings(CameraSettings cameraSettings, ICImagingControl imagingControl)
		{
			// Custom mode uses the CustomSettings gain and exposure, ignores isRDSP and skips
			// every range below.
			if (cameraSettings.Mode == ECameraMode.Custom)
			{
				imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Value).Value = cameraSettings.CustomSettings.Gain;
				imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Value).Value = cameraSettings.CustomSettings.Exposure;
				return;
			}

			// Example: LossCompensation 8 gives gain 400 with isRDSP or 250 without, and exposure
			// -5 in both cases.
			if (cameraSettings.LossCompensation <= 10)   // Not less that 0
			{
				// Gain
				imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Value).Value = this.isRDSP ? 400 : 250;
				// Exposure
				imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Value).Value = -5;
			}
			else if (cameraSettings.LossCompensation > 10 && cameraSettings.LossCompensation <= 14)   // Greater than 0 up to 4 dB
			{
				// Example: 12 gives gain 400 and exposure -4 with isRDSP, or gain 350 and exposure
				// -5 without.
				imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Value).Value = this.isRDSP ? 400 : 350;
				// Exposure
				imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Value).Value = this.isRDSP ? -4 : -5;
			}
			else if (cameraSettings.LossCompensation > 14 && cameraSettings.LossCompensation <= 18) // Greater than 4 up to 8 dB
			{
				// Example: 16 gives gain 400 in both cases, with exposure -3 when isRDSP is set
				// and -4 otherwise.
				imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Value).Value = 400;
				// Exposure
				imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Value).Value = this.isRDSP ? -3 : -4;
			}
			else
			{
				// Any remaining value, such as 20, gets gain 400 and exposure -3 whatever isRDSP
				// is.
				imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Gain, VCDGUIDs.VCDElement_Value).Value = 400;
				// Exposure
				imagingControl.VCDPropertyItems.Find<VCDRangeProperty>(VCDGUIDs.VCDID_Exposure, VCDGUIDs.VCDElement_Value).Value = -3;
			}
		}
	}
}
