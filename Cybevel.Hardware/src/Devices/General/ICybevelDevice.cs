using Hardware.Generators.Attributes;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.General;

/// <summary>
/// Network settings that apply to the device's own interface. Changing the IP address, gateway or
/// prefix may break the connection in use by this object.
/// </summary>
[GenerateSyncMethods]
public interface ICybevelDevice : IDevice
{
    /// <summary>
    /// Gets the current IP address.
    /// </summary>
    Task<IPAddress> GetIPAddressAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the manual IP address.
    /// </summary>
    Task SetIPAddressAsync(IPAddress address, CancellationToken cancellationToken = default);

    /// <summary>
    /// Enables auto IP address setting over DHCP.
    /// <para/>
    /// If you intend to assign the IP address manually, you should select manual IP.
    /// </summary>
    Task EnableDHCPAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the current gateway.
    /// </summary>
    Task<IPAddress> GetGatewayAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the manual gateway.
    /// </summary>
    Task SetGatewayAsync(IPAddress address, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the currently set subnet prefix.
    /// </summary>
    Task<int> GetSubnetPrefixLengthAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the manual subnet prefix.
    /// </summary>
    Task SetSubnetPrefixLengthAsync(int prefixLength, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the current hostname of the device.
    /// </summary>
    Task<string> GetHostnameAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Changes the hostname of the device.
    /// </summary>
    Task SetHostnameAsync(string hostname, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the current interaction mode of the device.
    /// </summary>
    Task<EInteractionMode> GetInteractionModeAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the interaction mode of the device.
    /// </summary>
    Task SetInteractionModeAsync(EInteractionMode interactionMode, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the current IP address.
    /// </summary>
    IPAddress GetIPAddress();

    /// <summary>
    /// Sets the manual IP address.
    /// </summary>
    void SetIPAddress(IPAddress address);

    /// <summary>
    /// Enables auto IP address setting over DHCP.
    /// <para/>
    /// If you intend to assign the IP address manually, you should select manual IP.
    /// </summary>
    void EnableDHCP();

    /// <summary>
    /// Gets the current gateway.
    /// </summary>
    IPAddress GetGateway();

    /// <summary>
    /// Sets the manual gateway.
    /// </summary>
    void SetGateway(IPAddress address);

    /// <summary>
    /// Gets the currently set subnet prefix.
    /// </summary>
    int GetSubnetPrefixLength();

    /// <summary>
    /// Sets the manual subnet prefix.
    /// </summary>
    void SetSubnetPrefixLength(int prefixLength);

    /// <summary>
    /// Gets the current hostname of the device.
    /// </summary>
    string GetHostname();

    /// <summary>
    /// Changes the hostname of the device.
    /// </summary>
    void SetHostname(string hostname);

    /// <summary>
    /// Gets the current interaction mode of the device.
    /// </summary>
    EInteractionMode GetInteractionMode();

    /// <summary>
    /// Sets the interaction mode of the device.
    /// </summary>
    void SetInteractionMode(EInteractionMode interactionMode);
}
