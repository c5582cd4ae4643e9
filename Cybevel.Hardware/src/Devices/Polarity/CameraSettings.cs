namespace Cybevel.Hardware.Devices.Polarity
{
    /// <summary>
    /// Describes camera settings.
    /// </summary>
    internal class CameraSettings
    {
        /// <summary>
        /// Gets the polarity meter (<see cref="IPTM{EPTMModel}"/>) loss compensation factor.
        /// </summary>
        public int LossCompensation { get; internal set; }

        /// <summary>
        /// Gets custom camera settings.
        /// </summary>
        public LegacyCustomCameraSettings CustomSettings { get; private set; }

        /// <summary>
        /// Gets the operation mode of the camera.
        /// </summary>
        public ECameraMode Mode { get; internal set; }

        /// <summary>
        /// Constructs camera settings with default values.
        /// </summary>
        public CameraSettings()
        {
            // Defaults start in loss compensation mode with a factor of 0.
            LossCompensation = 0;
            Mode = ECameraMode.LossCompensation;
            CustomSettings = new LegacyCustomCameraSettings();
        }
    }
}
