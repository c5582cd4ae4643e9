using Cybevel.Core.Converters;
using Cybevel.Hardware.Converters;
using Cybevel.Core;


namespace Cybevel.Hardware.Devices.Polarization
{
    /// <summary>
    /// Speed (Hz) of the polarizer 2.5, 5, or 10 Hz.
    /// </summary>
    public enum EPolarizerSpeed
    {
        /// <summary>
        /// 2.5 Hz
        /// </summary>
        Speed_2_5Hz,

        /// <summary>
        /// 5.0 Hz
        /// </summary>
        Speed_5Hz,

        /// <summary>
        /// 10.0 Hz
        /// </summary>
        Speed_10Hz
    }
}
