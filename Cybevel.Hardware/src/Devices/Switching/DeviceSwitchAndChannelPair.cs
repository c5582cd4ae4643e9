using Cybevel.Core.Attributes;

namespace Cybevel.Hardware.Devices.Switching
{
    /// <summary>
    /// A device switch index and channel pair.
    /// </summary>
    public class DeviceSwitchAndChannelPair
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSwitchAndChannelPair"/> class.
        /// </summary>
        /// <param name="deviceSwitchIndex">The device switch index.</param>
        /// <param name="channel">The device switch channel.</param>
        public DeviceSwitchAndChannelPair(int deviceSwitchIndex, int channel)
        {
            // Neither value is checked here; both setters are public, so values read from JSON may
            // replace them later.
            DeviceSwitchIndex = deviceSwitchIndex;
            Channel = channel;
        }

        /// <summary>
        /// The device switch index.
        /// </summary>
        [JsonRequired]
        public int DeviceSwitchIndex { get; set; }

        /// <summary>
        /// The switch output channel.
        /// </summary>
        [JsonRequired]
        public int Channel { get; set; }
    }
}
