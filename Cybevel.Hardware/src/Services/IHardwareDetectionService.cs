using Hardware.Generators.Attributes;

using Cybevel.Hardware.Devices.General;

using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Services
{
    /// <summary>
    /// Limits which connection types a detection scan searches.
    /// </summary>
    public enum EConnectionTypesToDetect
    {
        /// <summary>
        /// No IP devices will be searched for. Using VISA is faster, as it does not have to timeout 
        /// when IP traffic is blocked no matter if there are any IP devices on the network or not.
        /// </summary>
        USB,
        
        /// <summary>
        /// No USB devices will be searched for.
        /// </summary>
        IP,
        
        /// <summary>
        /// Both USB and IP devices will be searched for. This is the default value.
        /// </summary>
        All,
    }

    /// <summary>
    /// Finds connected instruments and creates a device object for each one found.
    /// </summary>
    [GenerateSyncMethods]
    public partial interface IHardwareDetectionService
    {
        /// <summary>
        /// Depends on the outcome of CheckForVISA; false means USB devices are skipped.
        /// </summary>
        bool CanDetectUSBDevices { get; }
        
        /// <summary>
        /// Initializes the DLL wrapper and checks whether the VISA is installed in the system.
        /// </summary>
        /// <remarks>
        /// Exceptions are logged.
        /// </remarks>
        /// <returns>
        /// True if VISA is installed, otherwise False.
        /// If true, the USB devices can be detected. Otherwise USB detection is suppressed and all USB devices are ignored.
        /// </returns>
        bool CheckForVISA();
        
        /// <summary>
        /// Searches for all supported hardware types and instantiates an object for each device found.
        /// </summary>
        /// <remarks>
        /// The method ignores the hardware connection type if it is not supported anymore.
        /// Exceptions are logged.
        /// </remarks>
        /// <param name="connectionTypesToDetect">Restricts the scan to USB or IP devices only if a connection type other than <i>All</i> is specified</param>
        /// <returns>A list of all available devices.</returns>
        Task<List<IDevice>> DetectHardwareAsync(
            EConnectionTypesToDetect connectionTypesToDetect = EConnectionTypesToDetect.All);
        
        /// <summary>
        /// Searches for all supported hardware types and instantiates an object for each device found.
        /// </summary>
        /// <remarks>
        /// The method ignores the hardware connection type if it is not supported anymore.
        /// Exceptions are logged.
        /// </remarks>
        /// <param name="connectionTypesToDetect">Restricts the scan to USB or IP devices only if a connection type other than <i>All</i> is specified</param>
        /// <returns>A typed list of all available devices.</returns>
        Task<List<T>> DetectHardwareAsync<T>(
            EConnectionTypesToDetect connectionTypesToDetect = EConnectionTypesToDetect.All)
            where T : IDevice;

        /// <summary>
        /// Checks if an IP device is available and instantiates an object for it.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns>The IP device found at the given IP address or null.</returns>
        Task<(bool DeviceDetected, IDevice? DetectedDevice)> TryDetectIPDeviceAsync(IPAddress ipAddress);

        /// <summary>
        /// Checks if an IP device is available and instantiates an object for it.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns>The IP device at the given IP address or null.</returns>
        Task<(bool DeviceDetected, T? DetectedDevice)> TryDetectIPDeviceAsync<T>(IPAddress ipAddress) 
            where T : class, IDevice;
    }
}
