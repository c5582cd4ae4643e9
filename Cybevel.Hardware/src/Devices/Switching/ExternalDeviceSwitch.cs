using System;
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Devices.Switching
{
    /// <summary>
    /// An externally connected optical device switch.
    /// </summary>
    public class ExternalDeviceSwitch : DeviceSwitch
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalDeviceSwitch"/> class.
        /// </summary>
        /// <param name="index">The switch index.</param>
        /// <param name="numberOfChannels">The number of switch channels.</param>
        /// <param name="serialNumber">The switch serial number.</param>
        /// <param name="firmwareVersion">The switch firmware version.</param>
        /// <param name="fiber">The switch fiber information.</param>
        internal ExternalDeviceSwitch(int index, int numberOfChannels, string serialNumber, Version firmwareVersion, FiberInformation fiber) :
            base(index, numberOfChannels)
        {
            // Stored without null or empty checks, unlike the simulated information class, which
            // rejects these values.
            this.SerialNumber = serialNumber;
            this.FirmwareVersion = firmwareVersion;
            this.Fiber = fiber;
        }

        /// <summary>
        /// The switch serial number.
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// The switch firmware version.
        /// </summary>
        public Version FirmwareVersion { get; private set; }

        /// <summary>
        /// Information about the switch fiber.
        /// </summary>
        public FiberInformation Fiber { get; private set; }

    }
}
