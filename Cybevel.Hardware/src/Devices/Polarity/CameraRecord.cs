namespace Cybevel.Hardware.Devices.Polarity
{
    /// <summary>
    /// Camera record containing friendly name and serial number of the camera.
    /// This class is immutable - instances are created by RD-P internals.
    /// </summary>
    public class CameraRecord
    {
        //This class has internal constructor so external assemblies cannot create new instances of it. The RD-P only creates instances of this class, since it is readonly.
        internal CameraRecord(string cameraName, string cameraSerialNumber)
        {
            // Both values are stored as given, and a null name or serial number is not rejected
            // here.
            CameraName = cameraName;
            CameraSerialNumber = cameraSerialNumber;
        }

        /// <summary>
        /// Friendly name of the camera, as returned by the *IDN? command (within IVI DriverOperation)
        /// </summary>
        public string CameraName { get; private set; }

        /// <summary>
        /// Serial number of the camera, as returned by the *IDN? command (within IVI DriverOperation)
        /// </summary>
        public string CameraSerialNumber { get; private set; }
    }
}
