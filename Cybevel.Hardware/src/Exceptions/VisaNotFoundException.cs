/*
 * Exception for a missing VISA implementation; HardwareDetectionServiceExceptionDelegate throws it
 * before any USB detection.
 */
using System;

namespace Cybevel.Hardware.Exceptions
{
    public class VisaNotFoundException : Exception
    {
        public VisaNotFoundException() { }

        public VisaNotFoundException(string message) : base(message) { }

        public VisaNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }
}
