using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Exceptions;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.General
{
	[GenerateSyncMethods]
	public abstract partial class CybevelDevice : PhysicalDevice, ICybevelDevice
	{
		private readonly InteractionModeConverter interactionModeConverter;
		private readonly DeviceExceptionDelegate deviceExceptionDelegate;

		/// <summary>
		/// Reply to the network address, gateway and mask queries when the unit has no network
		/// link. It is compared after quotes are stripped, and must match exactly, including case.
		/// </summary>
		private const string NETWORK_DISCONNECTED_RESPONSE = "no ip";

		internal CybevelDevice(IConnection connection, string serialNumber, Version firmwareVersion, ICatalogProvider catalogProvider) : base(connection, serialNumber, firmwareVersion, catalogProvider)
		{
			interactionModeConverter = new InteractionModeConverter();
			deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
		}

		[GenerateSyncMethod]
		public override async Task InitializeAsync()
		{
			await base.InitializeAsync();

			// The identity query goes through the connection after the base initialization
			// completes. Its reply must have exactly four comma-separated fields, and the fourth
			// must parse as a Version.
			var idnResponse = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this,
				"*IDN?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving device identification information.", Name));

			// A model or serial field that itself contains a comma changes the count and is
			// rejected.
			var idnResponseParts = idnResponse.Split(',');
			if (idnResponseParts.Length != 4)
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to *IDN? query. Response does not have correct format. Received: {1}.", Name, idnResponse));
			}

			try
			{
				// The firmware version reported by the unit replaces the one passed to the
				// constructor.
				FirmwareVersion = Version.Parse(idnResponseParts[3]);
			}
			catch (Exception ex)
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to *IDN? query. Firmware version response is not a valid firmware version. Received: {1}.", Name, idnResponseParts[3]), ex);
			}
			
			// Runs only after the field count and firmware version have been accepted, so
			// overrides may rely on four fields, a parsed fourth field, and an updated
			// FirmwareVersion.
			HandleIDNResponse(idnResponseParts);
		}

		/// <summary>
		/// Hook for subclasses to read the other identity fields. The default does nothing.
		/// </summary>
		protected internal virtual void HandleIDNResponse(string[] idnResponseParts){ }

		/// <summary>
		/// Gets the device IP address. When disconnected from the network, IPAddress.None is returned.
		/// </summary>
		/// <returns>The IP address or IPAddress.None.</returns>
		[GenerateSyncMethod]
		public async Task<IPAddress> GetIPAddressAsync(CancellationToken cancellationToken = default)
		{
			// Each network and mode operation first checks initialization, so a call before
			// InitializeAsync fails without sending anything to the unit.
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();

			string ipAddressString = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this,
				":SYST:COMM:LAN:ADDR?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving IP address.", Name), cancellationToken);
			// The unit quotes string replies; every quote is removed before comparing or parsing.
			ipAddressString = ipAddressString.Replace("\"", string.Empty);

			IPAddress ipAddress;
			if (ipAddressString == NETWORK_DISCONNECTED_RESPONSE)
			{
				// Callers tell a missing network link from an address by comparing with
				// IPAddress.None.
				ipAddress = IPAddress.None;
			}
			else if (!IPAddress.TryParse(ipAddressString, out ipAddress))
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("{0} response to IP address query is not a valid IP address. Received: {1}.", Name, ipAddressString));
			}
			
			return ipAddress;
		}

		/// <summary>
		/// Sets the device IP address.
		/// The device must be set to static IP address mode to be able to set the IP address.
		/// </summary>
		/// <param name="address">The new IP address.</param>
		[GenerateSyncMethod]
		public async Task SetIPAddressAsync(IPAddress address, CancellationToken cancellationToken = default)
		{
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();

			// Set, wait for the operation to complete, and read back, all in one message, so the
			// single reply is the read-back value. A read-back that differs from the requested
			// value fails the call even though the unit accepted the command.
			var ipAddressString = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this,
				":SYST:COMM:LAN:ADDR \"" + address + "\";*OPC;:SYST:COMM:LAN:ADDR?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting IP address.", Name), cancellationToken);
			ipAddressString = ipAddressString.Replace("\"", string.Empty);
			if (!IPAddress.TryParse(ipAddressString, out var verifiedIPAddress))
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting IP address. Response is not a valid IP address. Received: {1}.", Name, ipAddressString));
			}
			// Equals compares address values, so the read-back must parse to the same family and
			// bytes, not just the same text.
			if (!Equals(address, verifiedIPAddress))
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting IP address. Expected: {1}. Received: {2}.", Name, address, verifiedIPAddress));
			}
		}

		/// <summary>
		/// Enables Dynamic Host Configuration Protocol (DHCP). An IP address will be automatically assigned when the device connects to the network.
		/// </summary>
		[GenerateSyncMethod]
		public async Task EnableDHCPAsync(CancellationToken cancellationToken = default)
		{
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();

			//This command causes the device to reboot
			var result = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this,
				":SYST:COMM:LAN:ADDR \"dhcp\";*OPC?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out enabling DHCP.", Name), cancellationToken);
			if (!int.TryParse(result, out int verifiedResult))
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("Unexpected {0} response enabling DHCP. Expected: 1. Received: {1}.", Name, result));
			}
			if (verifiedResult != 1)
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("Unexpected {0} response enabling DHCP. Expected: 1. Received: {1}.", Name, verifiedResult));
			}
		}

		/// <summary>
		/// Gets the device network gateway. When disconnected from the network, IPAddress.None is returned.
		/// </summary>
		/// <returns>The network gateway or IPAddress.None.</returns>
		[GenerateSyncMethod]
		public async Task<IPAddress> GetGatewayAsync(CancellationToken cancellationToken = default)
		{
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();

			string gatewayString = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this,
				":SYST:COMM:LAN:GATE?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving network gateway.", Name), cancellationToken);
			gatewayString = gatewayString.Replace("\"", string.Empty);

			IPAddress gateway;
			// Same disconnected handling as the address query.
			if (gatewayString == NETWORK_DISCONNECTED_RESPONSE)
			{
				gateway = IPAddress.None;
			}
			else if (!IPAddress.TryParse(gatewayString, out gateway))
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("{0} response to gateway query is not a valid IP address. Received: {1}.", Name, gatewayString));
			}
			
			return gateway;
		}

		/// <summary>
		/// Sets the device gateway.
		/// The device must be set to static IP address mode to be able to set the gateway.
		/// </summary>
		/// <param name="address">The new device gateway.</param>
		[GenerateSyncMethod]
		public async Task SetGatewayAsync(IPAddress address, CancellationToken cancellationToken = default)
		{
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();

			var gatewayString = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this,
				":SYST:COMM:LAN:GATE \"" + address + "\";*OPC;:SYST:COMM:LAN:GATE?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting network gateway.", Name), cancellationToken);
			gatewayString = gatewayString.Replace("\"", string.Empty);
			if (!IPAddress.TryParse(gatewayString, out var verifiedGateway))
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting gateway. Response is not a valid IP address. Received: {1}.", Name, gatewayString));
			}
			if (!Equals(address, verifiedGateway))
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting gateway. Expected: {1}. Received: {2}.", Name, address, verifiedGateway));
			}
		}

		/// <summary>
		/// Gets the device subnet prefix length. When disconnected from the network, -1 is returned.
		/// </summary>
		/// <returns>The subnet prefix length or -1.</returns>
		[GenerateSyncMethod]
		public async Task<int> GetSubnetPrefixLengthAsync(CancellationToken cancellationToken = default)
		{
			//There are 8 bits in a byte
			byte[] byteMasks = new byte[] { 128, 64, 32, 16, 8, 4, 2, 1 };

			deviceExceptionDelegate.ThrowExceptionIfUninitialized();

			string subnetMaskString = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this,
				":SYST:COMM:LAN:MASK?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving subnet prefix length.", Name), cancellationToken);
			subnetMaskString = subnetMaskString.Replace("\"", string.Empty);

			IPAddress subnetMask;
			// The disconnected reply has no mask to count, so -1 stands for it rather than a
			// prefix length.
			if (subnetMaskString == NETWORK_DISCONNECTED_RESPONSE)
			{
				return -1;
			}
			else if (!IPAddress.TryParse(subnetMaskString, out subnetMask))
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("{0} response to subnet prefix length query is not a valid mask. Received: {1}.", Name, subnetMaskString));
			}

			int prefixLength = 0;
			foreach (byte maskByte in subnetMask.GetAddressBytes())
			{
				foreach (byte byteMask in byteMasks)
				{
					if ((maskByte & byteMask) != 0)
					{
						prefixLength++;
					}
					else
					{
						return prefixLength;
					}
				}
			}

			return prefixLength;
		}

		/// <summary>
		/// Sets the device subnet prefix length.
		/// The device must be set to static IP address mode to be able to set the subnet prefix length.
		/// </summary>
		/// <param name="prefixLength">The new network subnet prefix length. Must be an integer between 0 and 31 inclusive.</param>
		[GenerateSyncMethod]
		public async Task SetSubnetPrefixLengthAsync(int prefixLength, CancellationToken cancellationToken = default)
		{
			byte[] maskBytes = new byte[4];

			deviceExceptionDelegate.ThrowExceptionIfUninitialized();

			// Range checks come before any bytes are built or sent, so an invalid length never
			// reaches the unit.
			if (prefixLength < 0)
			{
				throw new ArgumentException(
					catalogProvider.CurrentCatalog.GetString("Invalid {0} subnet prefix length. Prefix length cannot be less than 0. Prefix length: {1}.", Name, prefixLength));
			}
			if (prefixLength > 31)
			{
				throw new ArgumentException(
					catalogProvider.CurrentCatalog.GetString("Invalid {0} subnet prefix length. Prefix length cannot be more than 31. Prefix length: {1}.", Name, prefixLength));
			}
			
			// The new array is already zero; this pass leaves it unchanged.
			for (int i = 0; i < maskBytes.Length; i++)
			{
				maskBytes[i] = 0;
			}

			//There are 32 bits in an IP address.
			//We assume a CIDR notation and therefore only support consecutive bit masking.
			for (int i = 0; i < 32; i++)
			{
				// Bit i of the 32-bit mask falls in byte i / 8; each byte is shifted left eight
				// times, so every bit pushed in earlier ends up at the top. For prefix 20: bytes 0
				// and 1 take eight ones (255), byte 2 takes four ones then four zeros (240), byte
				// 3 takes zeros, giving 255.255.240.0.
				int maskByteIndex = i / 8;
				maskBytes[maskByteIndex] = (byte)(maskBytes[maskByteIndex] << 1);
				if (i < prefixLength)
				{
					maskBytes[maskByteIndex]++;
				}
			}

			var subnetMaskIP = new IPAddress(maskBytes);

			var subnetMaskString = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this,
				":SYST:COMM:LAN:MASK \"" + subnetMaskIP + "\";*OPC;:SYST:COMM:LAN:MASK?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting subnet prefix length.", Name), cancellationToken);
			subnetMaskString = subnetMaskString.Replace("\"", string.Empty);
			if (!IPAddress.TryParse(subnetMaskString, out var verifiedSubnetMask))
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting subnet prefix length. Response is not a valid mask. Received: {1}.", Name, subnetMaskString));
			}
			if (!Equals(subnetMaskIP, verifiedSubnetMask))
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting subnet prefix length. Expected: {1}. Received: {2}.", Name, subnetMaskIP, verifiedSubnetMask));
			}
		}

		/// <summary>
		/// Gets the device mDNS hostname. The mDNS hostname must not be null or empty or whitespace.
		/// </summary>
		/// <returns>The mDNS hostname.</returns>
		[GenerateSyncMethod]
		public async Task<string> GetHostnameAsync(CancellationToken cancellationToken = default)
		{
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();

			string hostname = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this,
				":SYST:COMM:LAN:HOST?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving mDNS hostname.", Name), cancellationToken);
			hostname = hostname.Replace("\"", string.Empty);
			// IsNullOrWhiteSpace also covers empty, so a reply made only of quotes or spaces is
			// rejected.
			if (string.IsNullOrEmpty(hostname) || string.IsNullOrWhiteSpace(hostname))
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("{0} response to mDNS hostname query is not a valid hostname. Received: {1}.", Name, hostname));
			}

			return hostname;
		}

		/// <summary>
		/// Sets the device mDNS hostname.
		/// </summary>
		/// <param name="hostname">The new hostname. The length must be 3-14 alphanumeric characters or - (hyphen). The first character must be a letter, and the last character may not be - (hyphen). If the length is 1 or 2 characters, the device's serial number is used instead.<br/> Example: "test726"</param>
		[GenerateSyncMethod]
		public async Task SetHostnameAsync(string hostname, CancellationToken cancellationToken = default)
		{
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();
			// The name is checked locally before sending, so a rejected name causes no reboot.
			deviceExceptionDelegate.ThrowExceptionIfHostnameIsInvalid(hostname);

			//This command causes the device to reboot
			var hostnameString = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this,
				":SYST:COMM:LAN:HOST \"" + hostname + "\";*OPC;:SYST:COMM:LAN:HOST?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting mDNS hostname.", Name), cancellationToken);
			hostnameString = hostnameString.Replace("\"", string.Empty);
			// Only checks that some hostname came back. It is not compared with the requested
			// name, because the unit may substitute its serial number for a one- or two-character
			// name.
			if (string.IsNullOrEmpty(hostnameString) || string.IsNullOrWhiteSpace(hostnameString))
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting mDNS hostname. Response is not a valid hostname. Received: {1}.", Name, hostnameString));
			}
		}

		/// <summary>
		/// Gets the connections interaction mode.
		/// </summary>
		/// <returns>The connections interaction mode.</returns>
		[GenerateSyncMethod]
		public async Task<EInteractionMode> GetInteractionModeAsync(CancellationToken cancellationToken = default)
		{
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();

			string interactionModeString = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this,
				"LCL?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving interaction mode.", Name), cancellationToken);

			try
			{
				// Converter failures are reported as a device response error. Only
				// ArgumentException is translated; any other exception propagates as is.
				return interactionModeConverter.ToEnum(interactionModeString);
			}
			catch (ArgumentException)
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to interaction mode query. Expected: 0 or 1. Received: {1}.", Name, interactionModeString));
			}
		}

		/// <summary>
		/// Sets the connections interaction mode.
		/// </summary>
		/// <param name="interactionMode">The new interaction mode.</param>
		[GenerateSyncMethod]
		public async Task SetInteractionModeAsync(EInteractionMode interactionMode, CancellationToken cancellationToken = default)
		{
			deviceExceptionDelegate.ThrowExceptionIfUninitialized();

			// The same converted text is sent and then expected back unchanged. The raw reply is
			// compared exactly, without stripping quotes or whitespace.
			var interactionModeCommandValue = interactionModeConverter.ToString(interactionMode);

			var interactionModeString = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this,
				"LCL " + interactionModeCommandValue + ";*OPC;LCL?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting interaction mode.", Name), cancellationToken);
			if (interactionModeString != interactionModeCommandValue)
			{
				throw new UnexpectedDeviceResponseException(this,
					catalogProvider.CurrentCatalog.GetString("Unexpected {0} response setting interaction mode. Expected: {1}. Received: {2}.", Name, interactionModeCommandValue, interactionModeString));
			}
		}
	}
}
