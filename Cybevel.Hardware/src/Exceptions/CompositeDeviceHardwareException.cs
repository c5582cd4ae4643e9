/*
 * Plain exception with the usual constructors; it holds no data beyond the message and an optional
 * inner exception.
 */
using System;

namespace Cybevel.Hardware.Exceptions
{
    public class CompositeDeviceHardwareException : Exception
    {
        public CompositeDeviceHardwareException() { }

        public CompositeDeviceHardwareException(string message) : base(message) { }

        public CompositeDeviceHardwareException(string message, Exception innerException) : base(message, innerException) { }
    }
}
