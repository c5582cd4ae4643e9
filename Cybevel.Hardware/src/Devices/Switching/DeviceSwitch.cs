using System;
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Devices.Switching
{
    /// <summary>
    /// A switch integrated into the OSX.
    /// </summary>
    public class DeviceSwitch
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceSwitch"/> class.
        /// </summary>
        /// <param name="index">The switch index.</param>
        /// <param name="numberOfChannels">The number of switch output channels.</param>
        internal DeviceSwitch(int index, int numberOfChannels)
        {
            // No range checks here; the index and channel count are stored as given.
            this.Index = index;
            this.NumberOfChannels = numberOfChannels;
        }

        /// <summary>
        /// The device switch index.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// The switch number of channels.
        /// </summary>
        public int NumberOfChannels { get; private set; }
    }
}
