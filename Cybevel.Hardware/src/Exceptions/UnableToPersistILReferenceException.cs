/*
 * Exception that records the IDevice whose IL reference could not be persisted, with an optional
 * message and inner exception; only the constructors set Device.
 */
using System;
using Cybevel.Hardware.Devices.General;

namespace Cybevel.Hardware.Exceptions
{
    public class UnableToPersistILReferenceException : Exception
    {
        public IDevice Device { get; private set; }

        public UnableToPersistILReferenceException(IDevice device)
        {
            Device = device;
        }

        public UnableToPersistILReferenceException(IDevice device, string message) : base(message)
        {
            Device = device;
        }

        public UnableToPersistILReferenceException(IDevice device, string message, Exception innerException) : base(message, innerException)
        {
            Device = device;
        }
    }
}
