using System;

namespace Cybevel.Hardware.Devices.General
{
    /// <summary>
    /// The RD-SP detector.
    /// </summary>
    public class RDSPDetector : DeviceDetectorWithSerialNumber
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RDSPDetector"/> class.
        /// </summary>
        /// <param name="index">Index of the detector.</param>
        /// <param name="serialNumber">Serial Number of the detector.</param>
        /// <param name="firmwareVersion">The firmware version.</param>
        /// <param name="cameraSerialNumber">The camera serial number.</param>
        internal RDSPDetector( int index, string serialNumber, Version firmwareVersion, string cameraSerialNumber ) : base(index, serialNumber, firmwareVersion, true)
        {
            // Null is rejected before IsRDSP is set, so no half-built detector escapes; the base
            // constructor has already run with the flag true.
            this.CameraSerialNumber = cameraSerialNumber ?? throw new ArgumentNullException(nameof( cameraSerialNumber ), "The RD-SP camera serial number cannot be null." ) ;

            this.IsRDSP = true;

            // Trim makes a whitespace-only serial count as empty, so "  " is rejected as well as
            // "".
            if ( this.CameraSerialNumber.Trim().Length == 0 )
            {
                throw new ArgumentException( "Invalid RD-SP camera serial number. The RD-SP camera serial number cannot be empty or whitespace.", nameof( cameraSerialNumber ) );
            }
        }

        /// <summary>
        /// Camera serial number for the RD-SP detector.
        /// </summary>
        public string CameraSerialNumber { get; private set; }
        
    }
}
