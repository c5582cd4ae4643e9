using System;
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Devices.Switching
{
    /// <summary>
    /// Information about a simulated external optical device switch.
    /// </summary>
    public class SimulatedExternalDeviceSwitchInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SimulatedExternalDeviceSwitchInformation"/> class.
        /// </summary>
        /// <param name="numberOfChannels">The number of switch channels.</param>
        /// <param name="serialNumber">The switch serial number.</param>
        /// <param name="firmwareVersion">The switch firmware version.</param>
        /// <param name="fiber">The switch fiber information.</param>
        public SimulatedExternalDeviceSwitchInformation(int numberOfChannels, string serialNumber, Version firmwareVersion, FiberInformation fiber)
        {
            // Zero or negative channel counts are rejected; there is no upper bound.
            if(numberOfChannels < 1)
            {
                throw new ArgumentException(
                    "Invalid number of channels. The simulated external device switch number of channels must be greater than 0.",
                    nameof(numberOfChannels)
                );
            }
            // Null checks run before the whitespace check, so a null serial number raises
            // ArgumentNullException, not ArgumentException.
            this.SerialNumber = serialNumber ?? throw new ArgumentNullException(
                nameof(serialNumber),
                "Invalid serial number. The simulated external device switch serial number cannot be null."
            );
            this.NumberOfChannels = numberOfChannels;
            this.FirmwareVersion = firmwareVersion ?? throw new ArgumentNullException(
                nameof(firmwareVersion),
                "Invalid firmware version. The simulated external device switch firmware version cannot be null."
            );
            this.Fiber = fiber ?? throw new ArgumentNullException(
                nameof(fiber),
                "Invalid fiber information. The simulated external device switch fiber information cannot be null."
            );

            // Trim catches serial numbers made only of whitespace as well as empty ones, for
            // example "   ".
            if(this.SerialNumber.Trim().Length == 0)
            {
                throw new ArgumentException(
                    "Invalid serial number. The simulated external device switch serial number cannot be empty or whitespace.",
                    nameof(serialNumber)
                );
            }
        }

        /// <summary>
        /// The switch serial number.
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// The switch number of channels.
        /// </summary>
        public int NumberOfChannels { get; private set; }

        /// <summary>
        /// The switch firmware version.
        /// </summary>
        public Version FirmwareVersion { get; private set; }

        /// <summary>
        /// The switch fiber information.
        /// </summary>
        public FiberInformation Fiber { get; private set; }
    }
}
