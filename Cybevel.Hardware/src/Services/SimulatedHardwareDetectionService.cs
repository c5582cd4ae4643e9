/*
 * Detection service that merges a configured list of simulated devices with results from a wrapped
 * real HardwareDetectionService. ConfigureDevices, ConfigureRealHardwareDetection and
 * ConfigureUSBDeviceDetectionOverride set the state that every later detection call reads. Each
 * DetectHardware variant first runs the shared VISA check. If real detection is on, it returns the
 * simulated devices followed by the real ones; otherwise it returns only the simulated ones. The
 * USB override can make VISA look present or absent. IP probes go straight to the real service.
 */
using Hardware.Generators.Attributes;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Cybevel.Core.Globalization;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Factories;

namespace Cybevel.Hardware.Services
{
    [GenerateSyncMethods]
    public class SimulatedHardwareDetectionService : IHardwareDetectionService
    {
        /// <summary>
        /// Wrapped real service; it answers VISA queries unless the override is on, and it supplies
        /// the real devices while DetectRealHardware is true.
        /// </summary>
        private readonly HardwareDetectionService realHardwareDetectionService;
        /// <summary>
        /// Simulated devices; ConfigureDevices replaces the whole list, and detection returns these
        /// ahead of any real devices.
        /// </summary>
        private List<IDevice> devices;
        /// <summary>
        /// When true, CanDetectUSBDevices and CheckForVISA report overrideUSBDetectionValue instead
        /// of asking the real service.
        /// </summary>
        private bool overrideUSBDetection;
        private bool overrideUSBDetectionValue;
        private readonly ICatalogProvider catalogProvider;
        private readonly HardwareDetectionServiceExceptionDelegate hardwareDetectionServiceExceptionDelegate;

        public SimulatedHardwareDetectionService()
        {
            var catalogProviderFactory = new CatalogProviderFactory();
            catalogProvider = catalogProviderFactory.CreateCatalogProvider();
            // Passing this before the real service is assigned causes no problem: the delegate
            // reads CanDetectUSBDevices only when a detection call runs.
            hardwareDetectionServiceExceptionDelegate = new HardwareDetectionServiceExceptionDelegate(this, catalogProvider);
            realHardwareDetectionService = new HardwareDetectionService();
            // Real detection is on by default, so a fresh instance acts like the real service plus
            // an empty simulated list.
            DetectRealHardware = true;
            devices = new List<IDevice>();
        }

        public SimulatedHardwareDetectionService(ICultureService cultureService)
        {
            var catalogProviderFactory = new CatalogProviderFactory();
            catalogProvider = catalogProviderFactory.CreateCatalogProvider(cultureService);
            hardwareDetectionServiceExceptionDelegate = new HardwareDetectionServiceExceptionDelegate(this, catalogProvider);
            realHardwareDetectionService = new HardwareDetectionService(cultureService);
            DetectRealHardware = true;
            devices = new List<IDevice>();
        }

        public bool DetectRealHardware { get; private set; }

        public bool CanDetectUSBDevices
        {
            get
            {
                // The exception delegate reads this property, so the override also decides whether
                // DetectHardware throws VisaNotFoundException.
                if (overrideUSBDetection)
                {
                    return overrideUSBDetectionValue;
                }
                else
                {
                    return realHardwareDetectionService.CanDetectUSBDevices;
                }
            }
        }

        /// <summary>
        /// Follows the same override rule as CanDetectUSBDevices; without the override the real
        /// service runs its own check.
        /// </summary>
        public bool CheckForVISA()
        {
            if (overrideUSBDetection)
            {
                return overrideUSBDetectionValue;
            }
            else
            {
                return realHardwareDetectionService.CheckForVISA();
            }
        }

        [GenerateSyncMethod]
        public async Task<List<IDevice>> DetectHardwareAsync(EConnectionTypesToDetect connectionTypesToDetect = EConnectionTypesToDetect.All)
        {
            // Throws before any devices are gathered when USB is requested and
            // CanDetectUSBDevices, possibly overridden, is false.
            hardwareDetectionServiceExceptionDelegate.ThrowExceptionIfUSBDetectionAndVisaNotFound(connectionTypesToDetect);

            if (DetectRealHardware)
            {
                var realDevices = new List<IDevice>();

                // Runs only when the override claims VISA exists but the real service cannot
                // detect USB. In that case All is narrowed to IP, and a USB-only request gets no
                // real devices. Example: override on with value true, no VISA, All gives the
                // simulated devices plus real IP devices.
                if (overrideUSBDetection && !realHardwareDetectionService.CanDetectUSBDevices && connectionTypesToDetect != EConnectionTypesToDetect.IP)
                {
                    // Detect IP devices if VISA is not found
                    if (connectionTypesToDetect == EConnectionTypesToDetect.All)
                    {
                        realDevices = await realHardwareDetectionService.DetectHardwareAsync(EConnectionTypesToDetect.IP);
                    }
                    else
                    {
                        realDevices = new List<IDevice>();
                    }
                }
                else
                {
                    realDevices = await realHardwareDetectionService.DetectHardwareAsync(connectionTypesToDetect);
                }

                // Simulated devices come first; devices that appear in both lists are not removed.
                return devices.Concat(realDevices).ToList();
            }
            else
            {
                // Returns the stored list instance itself, while the other branch builds a new
                // list.
                return devices;
            }
        }

        [GenerateSyncMethod]
        public async Task<List<T>> DetectHardwareAsync<T>(
            EConnectionTypesToDetect connectionTypesToDetect = EConnectionTypesToDetect.All)
            where T : IDevice
        {
            hardwareDetectionServiceExceptionDelegate.ThrowExceptionIfUSBDetectionAndVisaNotFound(connectionTypesToDetect);

            if (DetectRealHardware)
            {
                var realDevices = new List<T>();

                if (overrideUSBDetection && !realHardwareDetectionService.CanDetectUSBDevices && connectionTypesToDetect != EConnectionTypesToDetect.IP)
                {
                    // Detect IP devices if VISA is not found
                    if (connectionTypesToDetect == EConnectionTypesToDetect.All)
                    {
                        realDevices = await realHardwareDetectionService.DetectHardwareAsync<T>(EConnectionTypesToDetect.IP);
                    }
                    else
                    {
                        realDevices = new List<T>();
                    }
                }
                else
                {
                    realDevices = await realHardwareDetectionService.DetectHardwareAsync<T>(connectionTypesToDetect);
                }

                // OfType keeps only the simulated devices assignable to T; the real service
                // already returns a List<T>.
                return devices.OfType<T>().Concat(realDevices).ToList();
            }
            else
            {
                // This branch always builds a new list, unlike the disabled branch of the
                // non-generic overload.
                return devices.OfType<T>().ToList();
            }
        }

        [GenerateSyncMethod]
        public async Task<(bool DeviceDetected, IDevice? DetectedDevice)> TryDetectIPDeviceAsync(IPAddress ipAddress)
        {
            // IP probes ignore the simulated list and the VISA check; with real detection off they
            // report nothing found.
            if (DetectRealHardware)
            {
                return await realHardwareDetectionService.TryDetectIPDeviceAsync(ipAddress);
            }
            else
            {
                return (false, null);
            }
        }

        [GenerateSyncMethod]
        public async Task<(bool DeviceDetected, T? DetectedDevice)> TryDetectIPDeviceAsync<T>(IPAddress ipAddress) where T : class, IDevice
        {
            if (DetectRealHardware)
            {
                // Same rule as the non-generic probe; the real service does the typed lookup.
                return await realHardwareDetectionService.TryDetectIPDeviceAsync<T>(ipAddress);
            }
            else
            {
                return (false, null);
            }
        }

        public void ConfigureDevices(IEnumerable<IDevice> devices)
        {
            // ToList copies the sequence, so later changes to the caller's collection do not alter
            // the simulated devices.
            this.devices = devices.ToList();
        }

        /// <summary>
        /// Turning this off leaves only simulated devices in detection results and makes IP probes
        /// return (false, null).
        /// </summary>
        public void ConfigureRealHardwareDetection(bool detectRealHardware)
        {
            DetectRealHardware = detectRealHardware;
        }

        /// <summary>
        /// overrideUSBDetectionValue defaults to false, so turning on the override alone makes USB
        /// detection look unavailable, and All or USB requests then throw.
        /// </summary>
        public void ConfigureUSBDeviceDetectionOverride(bool overrideUSBDetection, bool overrideUSBDetectionValue = false)
        {
            this.overrideUSBDetection = overrideUSBDetection;
            this.overrideUSBDetectionValue = overrideUSBDetectionValue;
        }

        /// <summary>
        /// Synchronous counterpart of DetectHardwareAsync with the same branches, calling the real
        /// service's synchronous methods.
        /// </summary>
        public List<IDevice> DetectHardware(EConnectionTypesToDetect connectionTypesToDetect = EConnectionTypesToDetect.All)
        {
            hardwareDetectionServiceExceptionDelegate.ThrowExceptionIfUSBDetectionAndVisaNotFound(connectionTypesToDetect);

            if (DetectRealHardware)
            {
                var realDevices = new List<IDevice>();
                
                // Same narrowing as the async overload: with VISA faked present but really
                // missing, All becomes IP only and USB yields no real devices.
                if (overrideUSBDetection && !realHardwareDetectionService.CanDetectUSBDevices && connectionTypesToDetect != EConnectionTypesToDetect.IP)
                {
                    // Detect IP devices if VISA is not found
                    if (connectionTypesToDetect == EConnectionTypesToDetect.All)
                    {
                        realDevices = realHardwareDetectionService.DetectHardware(EConnectionTypesToDetect.IP);
                    }
                    else
                    {
                        realDevices = new List<IDevice>();
                    }
                }
                else
                {
                    realDevices = realHardwareDetectionService.DetectHardware(connectionTypesToDetect);
                }

                return devices.Concat(realDevices).ToList();
            }
            else
            {
                return devices;
            }
        }

        /// <summary>
        /// Synchronous counterpart of the generic DetectHardwareAsync; results are filtered to T in
        /// the same way.
        /// </summary>
        public List<T> DetectHardware<T>(EConnectionTypesToDetect connectionTypesToDetect = EConnectionTypesToDetect.All) where T : IDevice
        {
            hardwareDetectionServiceExceptionDelegate.ThrowExceptionIfUSBDetectionAndVisaNotFound(connectionTypesToDetect);

            if (DetectRealHardware)
            {
                var realDevices = new List<T>();

                if (overrideUSBDetection && !realHardwareDetectionService.CanDetectUSBDevices && connectionTypesToDetect != EConnectionTypesToDetect.IP)
                {
                    // Detect IP devices if VISA is not found
                    if (connectionTypesToDetect == EConnectionTypesToDetect.All)
                    {
                        realDevices = realHardwareDetectionService.DetectHardware<T>(EConnectionTypesToDetect.IP);
                    }
                    else
                    {
                        realDevices = new List<T>();
                    }
                }
                else
                {
                    realDevices = realHardwareDetectionService.DetectHardware<T>(connectionTypesToDetect);
                }

                return devices.OfType<T>().Concat(realDevices).ToList();
            }
            else
            {
                return devices.OfType<T>().ToList();
            }
        }

        /// <summary>
        /// Synchronous counterpart of TryDetectIPDeviceAsync; it returns (false, null) while real
        /// detection is off.
        /// </summary>
        public (bool DeviceDetected, IDevice? DetectedDevice) TryDetectIPDevice(IPAddress ipAddress)
        {
            if (DetectRealHardware)
            {
                return realHardwareDetectionService.TryDetectIPDevice(ipAddress);
            }
            else
            {
                return (false, null);
            }
        }

        /// <summary>
        /// Synchronous counterpart of the generic IP probe, with the same (false, null) result when
        /// real detection is off.
        /// </summary>
        public (bool DeviceDetected, T? DetectedDevice) TryDetectIPDevice<T>(IPAddress ipAddress) where T : class, IDevice
        {
            if (DetectRealHardware)
            {
                return realHardwareDetectionService.TryDetectIPDevice<T>(ipAddress);
            }
            else
            {
                return (false, null);
            }
        }
    }
}
