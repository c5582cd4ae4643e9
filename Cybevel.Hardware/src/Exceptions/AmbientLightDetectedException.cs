/*
 * Exception that carries the fiber number and, when an image is given, its own clone of the image
 * captured with ambient light present; the finalizer disposes that clone.
 */
using System;
using OpenCvSharp;

namespace Cybevel.Hardware.Exceptions
{
    public class AmbientLightDetectedException : Exception
    {
        public AmbientLightDetectedException(int fiber, Mat? ambientLightImage)
        {
            if (ambientLightImage != null)
            {
                // Cloned so the exception owns its copy and the caller can dispose the original.
                AmbientLightImage = ambientLightImage.Clone();
            }

            Fiber = fiber;
        }

        public AmbientLightDetectedException(string message, int fiber, Mat? ambientLightImage) : base(message)
        {
            if (ambientLightImage != null)
            {
                AmbientLightImage = ambientLightImage.Clone();
            }

            Fiber = fiber;
        }

        ~AmbientLightDetectedException()
        {
            AmbientLightImage?.Dispose();
        }

        public Mat? AmbientLightImage { get; private set; }

        public int Fiber { get; private set; }
    }
}
