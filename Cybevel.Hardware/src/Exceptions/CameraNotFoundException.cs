/*
 * Plain exception for a camera that cannot be found, with the three usual message and
 * inner-exception constructors.
 */
using System;

namespace Cybevel.Hardware.Exceptions
{
    public class CameraNotFoundException : Exception
    {
        public CameraNotFoundException()
        {
        }

        public CameraNotFoundException(string message) : base(message)
        {
        }

        public CameraNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
