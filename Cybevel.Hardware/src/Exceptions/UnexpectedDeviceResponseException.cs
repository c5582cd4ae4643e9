/*
 * Exception that records which IDevice gave a response the code did not expect, with an optional
 * message and inner exception. Only its constructors set Device.
 */
using System;
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Exceptions
{
    public class UnexpectedDeviceResponseException : Exception
    {
        public UnexpectedDeviceResponseException(IDevice device)
        {
            Device = device;
        }

        public UnexpectedDeviceResponseException(IDevice device, string message) : base(message)
        {
            Device = device;
        }

        public UnexpectedDeviceResponseException(IDevice device, string message, Exception innerException) : base(message, innerException)
        {
            Device = device;
        }

        public IDevice Device { get; private set; }
    }
}
