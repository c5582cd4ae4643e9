using TIS.Imaging;

namespace Cybevel.Hardware.Devices.Polarity.RD_P.CameraConfiguration
{
	/// <summary>
	/// Interface for configuring the associated camera.
	/// </summary>
	internal interface ICameraConfigurator
	{
		/// <summary>
		/// Configures the camera settings.
		/// </summary>
		/// <param name="cameraSettings">The camera settings.</param>
		/// <param name="imagingControl">The imaging control.</param>
		void ConfigureCameraSettings(CameraSettings cameraSettings, ICImagingControl imagingControl);

		/// <summary>
		/// Configures the camera settings for loss compensation.
		/// </summary>
		/// <param name="cameraSettings">The camera settings.</param>
		/// <param name="imagingControl">The imaging control.</param>
		void ConfigureCameraLossCompensationSettings(CameraSettings cameraSettings, ICImagingControl imagingControl);
	}
}
