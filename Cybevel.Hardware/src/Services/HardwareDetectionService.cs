using Hardware.Generators.Attributes;
using Ivi.Visa;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.Attenuation;
using Cybevel.Hardware.Devices.Backreflection;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Hardware.Devices.Polarity;
using Cybevel.Hardware.Devices.Polarization;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.ReturnLoss;
using Cybevel.Hardware.Devices.Switching;
using Cybevel.Hardware.Factories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Cybevel.Core.Globalization;
using Zeroconf;

namespace Cybevel.Hardware.Services
{
    /// <summary>
    /// This service provides an API to detect connected Cybevel hardware modules.
    /// </summary>
    [GenerateSyncMethods]
    public partial class HardwareDetectionService : IHardwareDetectionService
    {
        /// <summary>
        /// This delegate handles <see cref="HardwareDetectionService"/> exceptions.
        /// </summary>
        private readonly HardwareDetectionServiceExceptionDelegate hardwareDetectionServiceExceptionDelegate;

        /// <summary>
        /// The catalog provider is used to source multilingual string.
        /// </summary>
        private readonly ICatalogProvider catalogProvider;

        /// <summary>
        /// The connection factory is used to create new connections.
        /// </summary>
        private readonly ConnectionFactory connectionFactory;

        /// <summary>
        /// Constructs a new <see cref="HardwareDetectionService"/>.
        /// </summary>
        public HardwareDetectionService()
        {
            var catalogProviderFactory = new CatalogProviderFactory();
            this.catalogProvider = catalogProviderFactory.CreateCatalogProvider();
            this.connectionFactory = new ConnectionFactory(this.catalogProvider);
            this.hardwareDetectionServiceExceptionDelegate = new HardwareDetectionServiceExceptionDelegate(this, this.catalogProvider);

            // CanDetectUSBDevices is set here once, at construction. Installing VISA later is only
            // seen after another call to CheckForVISA.
            this.CheckForVISA();
        }

        /// <summary>
        /// Constructs a new <see cref="HardwareDetectionService"/>.
        /// </summary>
        /// <param name="connectionFactory">The connection factory.</param>
        internal HardwareDetectionService(ConnectionFactory connectionFactory) : this()
        {
            // This runs after the parameterless constructor, which has already built a default
            // connection factory and checked VISA. Only the factory is replaced, so the catalog
            // provider and exception delegate stay the defaults.
            this.connectionFactory = connectionFactory;
        }

		/// <summary>
		/// Constructs a new <see cref="HardwareDetectionService"/>.
		/// </summary>
		/// <param name="cultureService">The culture service.</param>
		public HardwareDetectionService(ICultureService cultureService)
		{
			var catalogProviderFactory = new CatalogProviderFactory();
			this.catalogProvider = catalogProviderFactory.CreateCatalogProvider(cultureService);
			this.connectionFactory = new ConnectionFactory(this.catalogProvider);
			this.hardwareDetectionServiceExceptionDelegate = new HardwareDetectionServiceExceptionDelegate(this, this.catalogProvider);

			this.CheckForVISA();
		}

		/// <summary>
		/// Gets a value indicating whether this service can detect USB
		/// devices.  VISA must be installed on this computer to detect
		/// USB devices through this service.
		/// </summary>
		public bool CanDetectUSBDevices
        {
            get;
            private set;
        }

        /// <summary>
        /// Checks for presence of visa
        /// </summary>
        /// <returns>true if visa present, otherwise false</returns>
        public bool CheckForVISA()
        {
            try
            {
                // Any exception from the probe counts as VISA being absent. The result is stored
                // in CanDetectUSBDevices, and DetectHardwareAsync checks it before USB detection.
                this.WrappedVISACall();
                this.CanDetectUSBDevices = true;
				return true;
			}
            catch(Exception)
            {
                this.CanDetectUSBDevices = false;
				return false;
			}
        }

        /// <summary>
        /// <para>
        /// Detects connected Cybevel hardware.
        /// </para>
        /// <para>
        /// If this service's <see cref="CanDetectUSBDevices"/> is <see langword="false"/>,
        /// USB hardware detection will not work and this method will throw
        /// a <see cref="VisaNotFoundException"/> if <paramref name="connectionTypesToDetect"/>
        /// is <see cref="EConnectionTypesToDetect.All"/> or <see cref="EConnectionTypesToDetect.USB"/>.
        /// </para>
        /// </summary>
        /// <param name="connectionTypesToDetect">The connections to detect.</param>
        /// <returns>A list of connected Cybevel hardware.</returns>
        [GenerateSyncMethod]
        public async Task<List<IDevice>> DetectHardwareAsync(EConnectionTypesToDetect connectionTypesToDetect = EConnectionTypesToDetect.All)
        {
            var detectedDevices = new List<IDevice>();

            // This must run before any USB work. It throws when USB is requested but VISA was not
            // found, so the caller does not silently get an empty USB list.
            this.hardwareDetectionServiceExceptionDelegate.ThrowExceptionIfUSBDetectionAndVisaNotFound(connectionTypesToDetect);

            if (connectionTypesToDetect == EConnectionTypesToDetect.All || connectionTypesToDetect == EConnectionTypesToDetect.USB)
            {
                // The list is replaced, not appended to. This is only correct because the USB step
                // runs first, while the list is still empty. Moving it after the IP step would
                // drop the network results.
                detectedDevices = await this.DetectUSBDevicesAsync();
            }

            if (connectionTypesToDetect == EConnectionTypesToDetect.All || connectionTypesToDetect == EConnectionTypesToDetect.IP)
            {
                // Only hosts advertising the raw SCPI service are returned. The same service name
                // is used below to pick that service's entry out of each host.
                var detectedZeroconfHosts = await this.DetectmDNSDevicesAsync("_scpi-raw._tcp.local.");

                foreach (var host in detectedZeroconfHosts)
                {
                    // First throws if a returned host has no service with this exact name. That
                    // would stop the whole detection, not just skip the host.
                    var instance = host.Services.First(service => service.Value.Name == "_scpi-raw._tcp.local.").Key;

                    // Only the first TXT property set is read. A host with an empty Properties
                    // list throws here.
                    var properties = host.Services[instance].Properties[0];

                    // All three TXT keys must be present, otherwise the host is skipped with no
                    // error. Version.Parse and IPAddress.Parse below throw on malformed values,
                    // which also ends the whole scan.
                    if(properties.TryGetValue("Model", out string model) && properties.TryGetValue("SerialNumber", out string serialNumber) && properties.TryGetValue("FirmwareVersion", out string firmwareVersion))
					{
                        // Model prefixes are checked in order. Each device type accepts both its
                        // three-letter name and an alternate prefix, so a new model whose name
                        // starts with an existing prefix would be taken by that earlier branch.
                        // This chain matches the one in IdentifyDeviceAsync and has to stay in
                        // step with it.
                        if (model.StartsWith("RLM") || model.StartsWith("RL1"))
                        {
                            detectedDevices.Add(new RLM(this.connectionFactory.CreateIPConnection(IPAddress.Parse(host.IPAddress)), serialNumber, this.catalogProvider, Version.Parse(firmwareVersion)));
                        }
                        else if (model.StartsWith("PTM") || model.StartsWith("PT1"))
                        {
                            detectedDevices.Add(new PTM(this.connectionFactory.CreateIPConnection(IPAddress.Parse(host.IPAddress)), serialNumber, this.catalogProvider, Version.Parse(firmwareVersion)));
                        }
                        else if (model.StartsWith("OSX") || model.StartsWith("SX1"))
                        {
                            detectedDevices.Add(new OSX(this.connectionFactory.CreateIPConnection(IPAddress.Parse(host.IPAddress)), serialNumber, this.catalogProvider, Version.Parse(firmwareVersion)));
                        }
                        else if (model.StartsWith("BRM") || model.StartsWith("BR1"))
                        {
                            detectedDevices.Add(new BRM(this.connectionFactory.CreateIPConnection(IPAddress.Parse(host.IPAddress)), serialNumber, this.catalogProvider, Version.Parse(firmwareVersion)));
                        }
                        else if (model.StartsWith("OVA") || model.StartsWith("OA1"))
                        {
                            detectedDevices.Add(new OVA(this.connectionFactory.CreateIPConnection(IPAddress.Parse(host.IPAddress)), serialNumber, this.catalogProvider, Version.Parse(firmwareVersion)));
                        }
                        else if (model.StartsWith("OPM"))
                        {
                            detectedDevices.Add(new OPM(this.connectionFactory.CreateIPConnection(IPAddress.Parse(host.IPAddress)), serialNumber, this.catalogProvider, Version.Parse(firmwareVersion)));
                        }
                        else if (model.StartsWith("XCS"))
                        {
                            detectedDevices.Add(new XCS(this.connectionFactory.CreateIPConnection(IPAddress.Parse(host.IPAddress)), serialNumber, this.catalogProvider, Version.Parse(firmwareVersion)));
                        }
                        else if (model.StartsWith("SLS"))
                        {
                            detectedDevices.Add(new SLS(this.connectionFactory.CreateIPConnection(IPAddress.Parse(host.IPAddress)), serialNumber, this.catalogProvider, Version.Parse(firmwareVersion)));
                        }
                        else if (model.StartsWith("PLM") || model.StartsWith("PDL1"))
                        {
                            detectedDevices.Add(new PLM(this.connectionFactory.CreateIPConnection(IPAddress.Parse(host.IPAddress)), serialNumber, this.catalogProvider, Version.Parse(firmwareVersion)));
						}
						else if (model.StartsWith("PEM"))
						{
							detectedDevices.Add(new PEM(this.connectionFactory.CreateIPConnection(IPAddress.Parse(host.IPAddress)), serialNumber, this.catalogProvider, Version.Parse(firmwareVersion)));
						}
						else if (model.StartsWith("PCU"))
						{
							detectedDevices.Add(new PCU(this.connectionFactory.CreateIPConnection(IPAddress.Parse(host.IPAddress)), serialNumber, this.catalogProvider, Version.Parse(firmwareVersion)));
						}
					}
                }
            }

            return detectedDevices;
        }

        /// <summary>
        /// See the externalized comments for <see cref="DetectHardwareAsync(EConnectionTypesToDetect)"/>.
        /// </summary>
        /// <typeparam name="T">The type of device to detect.</typeparam>
        /// <param name="connectionTypesToDetect">The connections to detect.</param>
        /// <returns>A list of connected Cybevel hardware of the specified type.</returns>
        [GenerateSyncMethod]
        public async Task<List<T>> DetectHardwareAsync<T>(EConnectionTypesToDetect connectionTypesToDetect = EConnectionTypesToDetect.All) where T : IDevice
        {
            return (await this.DetectHardwareAsync(connectionTypesToDetect)).OfType<T>().ToList();
        }

        /// <summary>
        /// Attempts to detect a device at the specified IP address.
        /// </summary>
        /// <param name="ipAddress">The IP address to check for a device.</param>
        /// <returns>
        /// <para>
        /// <see langword="true"/> if a device was detected at the specified IP address.
        /// <see langword="false"/> if no device was detected.
        /// </para>
        /// <para>
        /// If the return value is <see langword="true"/>, <c>DetectedDevice</c> will have
        /// the detected device.
        /// </para>
        /// </returns>
        [GenerateSyncMethod]
        public async Task<(bool DeviceDetected, IDevice? DetectedDevice)> TryDetectIPDeviceAsync(IPAddress ipAddress)
        {
            // The port and the line-feed terminator are fixed here, so a device is only found if
            // it answers raw SCPI on that port.
            var connection = new IPConnection(ipAddress, 5025, '\n', this.catalogProvider);

            return await this.IdentifyDeviceAsync(connection);
        }

        /// <summary>
        /// Identifies the device on the specified connection.
        /// </summary>
        /// <param name="connection">The connection to identify a device.</param>
        /// <returns>
        /// <para>
        /// <see langword="true"/>, if a device was identified on the connection.
        /// <see langword="false"/>, otherwise.
        /// </para>
        /// <para>
        /// If the return value is <see langword="true"/>, <c>DetectedDevice</c> will
        /// contain an instance of the device on the connection. If the return value is
        /// <see langword="false"/>, there was no device on the connection or the connection
        /// could not be opened.
        /// </para>
        /// </returns>
        [GenerateSyncMethod]
        internal async Task<(bool DeviceDetected, IDevice? DetectedDevice)> IdentifyDeviceAsync(IConnection connection)
        {
            var success = false;
            IDevice? detectedDevice = null;

            try
            {
                await connection.OpenAsync();

                // The reply is expected in the standard comma-separated *IDN? form of four fields:
                // maker, model, serial, firmware. For example, "Maker,OPM-100,12345,1.2.3" gives
                // model "OPM-100" and serial "12345".
                var idnResult = (await connection.QueryAsync("*IDN?" + Environment.NewLine)).Split(',');

                // Any other field count, including a comma inside a field, counts as no device.
                // success stays false and detectedDevice stays null.
                if (idnResult.Length == 4)
                {
                    var model = idnResult[1];
                    var serialNumber = idnResult[2];

                    if (model.StartsWith("RLM") || model.StartsWith("RL1"))
                    {
                        // The device keeps this same connection object, even though the finally
                        // block closes it. The caller gets a device whose connection is closed.
                        detectedDevice = new RLM(connection, serialNumber, this.catalogProvider);
                        success = true;
                    }
                    else if (model.StartsWith("PTM") || model.StartsWith("PT1"))
                    {
                        detectedDevice = new PTM(connection, serialNumber, this.catalogProvider);
                        success = true;
                    }
                    else if (model.StartsWith("OSX") || model.StartsWith("SX1"))
                    {
                        detectedDevice = new OSX(connection, serialNumber, this.catalogProvider);
                        success = true;
                    }
                    else if (model.StartsWith("BRM") || model.StartsWith("BR1"))
                    {
                        detectedDevice = new BRM(connection, serialNumber, this.catalogProvider);
                        success = true;
                    }
                    else if (model.StartsWith("OVA") || model.StartsWith("OA1"))
                    {
                        detectedDevice = new OVA(connection, serialNumber, this.catalogProvider);
                        success = true;
                    }
                    else if (model.StartsWith("OPM"))
                    {
                        detectedDevice = new OPM(connection, serialNumber, this.catalogProvider);
                        success = true;
                    }
                    else if (model.StartsWith("XCS"))
                    {
                        detectedDevice = new XCS(connection, serialNumber, this.catalogProvider);
                        success = true;
                    }
                    else if (model.StartsWith("SLS"))
                    {
                        detectedDevice = new SLS(connection, serialNumber, this.catalogProvider);
                        success = true;
                    }
                    else if (model.StartsWith("PLM") || model.StartsWith("PDL1"))
                    {
                        detectedDevice = new PLM(connection, serialNumber, this.catalogProvider);
                        success = true;
                    }
                    else if (model.StartsWith("PEM"))
					{
						detectedDevice = new PEM(connection, serialNumber, this.catalogProvider);
						success = true;
					}
					else if (model.StartsWith("PCU"))
					{
						detectedDevice = new PCU(connection, serialNumber, this.catalogProvider);
						success = true;
					}
				}
            }
            catch (Exception)
            {

            }
            finally
            {
                // The connection is closed on every path, success or not, so identification never
                // leaves a port held open.
                if (connection.IsOpen)
                {
                    connection.Close();
                }
            }

            return (success, detectedDevice);
        }

        /// <summary>
        /// Identifies the XCS device.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="catalogProvider">The catalog provider.</param>
        /// <returns>
        /// A class implementing <see cref="IDevice"/>.
        /// </returns>
        /// <remarks>
        /// <para>
        /// This will send an *IDN? to the device to verify it's connected to the XCS.
        /// If a response is not seen, it will be assumed to be connected to the XCS.
        /// </para>
        /// </remarks>
        [GenerateSyncMethod]
        internal async Task<IDevice> IdentifyXCSDeviceAsync(IConnection connection, string serialNumber, ICatalogProvider catalogProvider)
        {
            // The identification result flag is ignored. When the *IDN? query fails or the model
            // is unknown, the device is taken to be an XCS.
            var (_, detectedDevice) = await this.IdentifyDeviceAsync(connection);

            return detectedDevice ?? new XCS(connection, serialNumber, catalogProvider);
        }

        /// <summary>
        /// Attempts to detect a device of the specified type at the specified IP address.
        /// </summary>
        /// <typeparam name="T">The type to check for.</typeparam>
        /// <param name="ipAddress">The IP address to check for the device.</param>
        /// <returns>
        /// <para>
        /// <see langword="true"/> if a device of the specified type was detected.
        /// <see langword="false"/> if no device was detected of the specified type.
        /// </para>
        /// <para>
        /// If the return value is <see langword="true"/>, <c>DetectedDevice</c> will have
        /// the detected device of the specified type.
        /// </para>
        /// </returns>
        [GenerateSyncMethod]
        public async Task<(bool DeviceDetected, T? DetectedDevice)> TryDetectIPDeviceAsync<T>(IPAddress ipAddress) where T : class, IDevice
        {
            var (deviceDetected, device) = await this.TryDetectIPDeviceAsync(ipAddress);

            // A device found but of another type is reported as not detected. For this overload,
            // the true/false result means "found a T".
            if(deviceDetected && device is T typedDevice)
            {
                return (deviceDetected, typedDevice);
            }

            return (false, null);
        }

        /// <summary>
        /// Detects devices connected over USB.
        /// </summary>
        /// <returns>A list of Cybevel devices connected over USB.</returns>
		[GenerateSyncMethod]
        protected virtual async Task<List<IDevice>> DetectUSBDevicesAsync()
        {
            var detectedDevices = new List<IDevice>();

            IEnumerable<string> detectedUSBResources;

            try
            {
                // A failure listing USB resources gives an empty USB result, not an error. This
                // happens after the VISA check has already passed.
                detectedUSBResources = this.DetectUSBResources();
            }
            catch (Exception)
            {
                detectedUSBResources = new List<string>();
            }

            // Distinct drops resource strings reported more than once, so the same instrument is
            // not added twice.
            foreach (var detectedUSBResource in detectedUSBResources.Distinct())
            {
                // The parsing assumes a VISA USB resource name split on colons, with vendor ID at
                // index 2, product ID at 4 and serial at 6. For example,
                // "USB0::0x29CE::0xD007::ABC123::INSTR" split on ':' gives "0x29CE", "0xD007" and
                // "ABC123". A shorter string throws IndexOutOfRange, which ends the whole scan.
                var splitDeviceResourceString = detectedUSBResource.Split(':');

                var vendorID = splitDeviceResourceString[2];
                var productID = splitDeviceResourceString[4];
                var serialNumber = splitDeviceResourceString[6];

                // IDs are compared as exact strings, so a different hex case or leading zeros will
                // not match.
                if (vendorID == "0x29CE" || vendorID == "0x2428")
                {
                    if (productID == "0xD007")
                    {
                        // For most product IDs the device type comes from the product ID alone,
                        // with no query to the instrument.
                        detectedDevices.Add(new RLM(this.connectionFactory.CreateUSBConnection(detectedUSBResource), serialNumber, this.catalogProvider));
                    }
                    else if (productID == "0xD008")
                    {
                        detectedDevices.Add(new PTM(this.connectionFactory.CreateUSBConnection(detectedUSBResource), serialNumber, this.catalogProvider));
                    }
                    else if (productID == "0xD003")
                    {
                        detectedDevices.Add(new OSX(this.connectionFactory.CreateUSBConnection(detectedUSBResource), serialNumber, this.catalogProvider));
                    }
                    else if (productID == "0xD006")
                    {
                        detectedDevices.Add(new OVA(this.connectionFactory.CreateUSBConnection(detectedUSBResource), serialNumber, this.catalogProvider));
                    }
                    else if (productID == "0xD00A")
                    {
                        var connection = this.connectionFactory.CreateUSBConnection(detectedUSBResource);

						// This product ID covers more than one model, so the instrument is asked
						// for its identity. It is added only when the reply names a known model.
						var deviceIdentification = await this.IdentifyDeviceAsync(connection);

						if (deviceIdentification.DeviceDetected)
						{
							detectedDevices.Add(deviceIdentification.DetectedDevice);
						}
					}
                    else if (productID == "0xD00C")
                    {
                        detectedDevices.Add(new OPM(this.connectionFactory.CreateUSBConnection(detectedUSBResource), serialNumber, this.catalogProvider));
                    }
                    else if (productID == "0xD00D")
                    {
                        var connection = this.connectionFactory.CreateUSBConnection(detectedUSBResource);

                        // This product ID is always added. It falls back to XCS when
                        // identification fails.
                        detectedDevices.Add(await this.IdentifyXCSDeviceAsync(connection, serialNumber, this.catalogProvider));
                    }
                    else if (productID == "0xD00E")
                    {
                        detectedDevices.Add(new PEM(this.connectionFactory.CreateUSBConnection(detectedUSBResource), serialNumber, this.catalogProvider));
                    }
                }
            }

            return detectedDevices;
        }

        /// <summary>
        /// Detects mDNS devices on the network.
        /// </summary>
        /// <param name="serviceType">The service type to detect.</param>
        protected virtual Task<IReadOnlyList<IZeroconfHost>> DetectmDNSDevicesAsync(string serviceType)
        {
            return ZeroconfResolver.ResolveAsync(serviceType);
        }

        protected virtual IReadOnlyList<IZeroconfHost> DetectmDNSDevices(string serviceType)
        {
            // Task.Run moves the resolver onto the thread pool before blocking. Blocking directly
            // on a caller that has a synchronization context could deadlock waiting for the
            // continuation.
            return Task.Run(() => ZeroconfResolver.ResolveAsync(serviceType)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Detects USB device resources.
        /// </summary>
        protected virtual IReadOnlyList<string> DetectUSBResources()
        {
            // The pattern matches USB instrument resources only, so the parsing above can rely on
            // the USB resource string layout.
            return GlobalResourceManager.Find("USB?*INSTR").ToList();
        }

        /// <summary>
        /// Performs a VISA API call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        protected virtual void WrappedVISACall()
        {
            // Reading a GlobalResourceManager property makes the VISA libraries load. If VISA is
            // not installed, this throws, and CheckForVISA treats that as no USB support.
            // NoInlining and NoOptimization keep the call and this method as separate units, so a
            // missing VISA shows up here as a catchable exception and not in the caller.
            _ = GlobalResourceManager.ImplementationVersion;
        }
    }
}
