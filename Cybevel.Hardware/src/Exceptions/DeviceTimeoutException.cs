/*
 * Exception that records which IDevice timed out, along with an optional message and inner
 * exception. Only the constructors set the Device reference.
 */
using System;
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Exceptions
{
    public class DeviceTimeoutException : Exception
    {
        public DeviceTimeoutException(IDevice device)
        {
            Device = device;
        }

        public DeviceTimeoutException(IDevice device, string message) : base(message)
        {
            Device = device;
        }

        public DeviceTimeoutException(IDevice device, string message, Exception innerException) : base(message, innerException)
        {
            Device = device;
        }

        public IDevice Device { get; private set; }
    }
}
