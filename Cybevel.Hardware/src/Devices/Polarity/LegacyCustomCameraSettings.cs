namespace Cybevel.Hardware.Devices.Polarity
{
    /// <summary>
    /// The legacy custom camera settings for the RD-P.
    /// </summary>
    public class LegacyCustomCameraSettings
    {
        /// <summary>
        /// This class has internal constructor so external assemblies cannot create new instances of it.
        /// </summary>
        internal LegacyCustomCameraSettings()
        {
            // Both start at zero until the RD-P assigns them through the internal setters.
            Gain = default;
            Exposure = default;
        }

        /// <summary>
        /// The Gain parameter value.
        /// </summary>
        public int Gain { get; internal set; }

        /// <summary>
        /// The Exposure parameter value.
        /// </summary>
        public int Exposure { get; internal set; }
    }
}
