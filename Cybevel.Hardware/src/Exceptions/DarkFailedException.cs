/*
 * Internal exception, usable only inside this assembly, with the usual message and inner-exception
 * constructors.
 */
using System;

namespace Cybevel.Hardware.Exceptions
{
    internal class DarkFailedException : Exception
    {
        public DarkFailedException() { }
        public DarkFailedException(string message) : base(message) { }
        public DarkFailedException(string message, Exception innerException) : base(message, innerException) { }
    }
}
