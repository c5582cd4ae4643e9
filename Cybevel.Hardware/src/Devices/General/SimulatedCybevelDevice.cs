/*
 * Simulates a Cybevel device in memory. Network settings, hostname, interaction mode and firmware
 * version are held in fields, and async methods read or replace them after a short fixed delay
 * instead of talking to hardware. Most operations first run the exception delegate's
 * initialization check, so callers run InitializeAsync before them. InitializeAsync also supplies
 * a firmware version when none was given. QueryAsync answers from a configurable table of query
 * and response pairs rather than a connection, and derived classes supply Name, which the
 * constructor already reads.
 */
using Cybevel.Hardware.Exceptions;
using Cybevel.Hardware.Factories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.General;

/// <summary>
/// Base class for simulated Cybevel devices.
/// </summary>
[GenerateSyncMethods]
public abstract partial class SimulatedCybevelDevice : ICybevelDevice, IDevice, IDisposable, ISimulatedDevice
{
    /// <summary>
    /// Starts null because the constructor does not set it. Until SetIPAddressAsync runs, Address
    /// shows the localized N/A text and GetIPAddressAsync throws.
    /// </summary>
    private IPAddress? address;
    private IPAddress? gateway;
    private EInteractionMode interactionMode;
    private int subnetPrefixLength;
    private Version? firmwareVersion;
    private string hostname;
    /// <summary>
    /// Supplies the current catalog for every localized message here and is handed to the exception
    /// delegate. It is assigned before any other constructor step that could need it.
    /// </summary>
    internal ICatalogProvider catalogProvider;
    private readonly DeviceExceptionDelegate deviceExceptionDelegate;
    private ETimeout timeout;

    protected bool creatingDevice;

    public abstract string Name { get; }

    #region Constructor

    internal SimulatedCybevelDevice(string serialNumber, ICatalogProvider catalogProvider, Version? firmwareVersion = null)
    {
        creatingDevice = true;
        this.catalogProvider = catalogProvider;
        SerialNumber = serialNumber;
        gateway = IPAddress.Parse("127.0.0.1");
        interactionMode = EInteractionMode.Local;
        subnetPrefixLength = 16;
        // Name is abstract, so this calls the derived override before the derived constructor has
        // run. The override must not depend on fields the derived class sets. Example: Name "OSX"
        // and serial "123" give "Cybevel-SimulatedOSX-123".
        hostname = "Cybevel-Simulated" + Name + "-" + SerialNumber;
        FirmwareVersion = firmwareVersion;
        SetTimeout(ETimeout.Standard_10s);
        // Starts with an empty table so QueryResponses is never null. QueryAsync then throws its
        // no-response error for every command until pairs are configured.
        ConfigureQueryResponses(new List<QueryResponsePair>());
        // Created last and given this instance. The initialization and hostname checks below all
        // go through it.
        deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
    }
    #endregion

    #region IDevice Methods

    public void Dispose()
    {
    }
    #endregion

    #region ICybevelDevice

    public string SerialNumber { get; private set; }
    public Version FirmwareVersion
    {
        get
        {
            // Throws until a version exists, either because the constructor received one or
            // because InitializeAsync supplied its default.
            if (firmwareVersion is null)
            {
                throw new InvalidOperationException(
                    catalogProvider.CurrentCatalog.GetString("{0} firmware version is unknown. The device must be initialized to determine the firmware version.", Name));
            }

            return firmwareVersion;
        }
        protected set => firmwareVersion = value;
    }
    public string Address => address is not null ? address.ToString() : catalogProvider.CurrentCatalog.GetString("N/A");
    public bool IsInitialized { get; protected set; }
    public IReadOnlyList<QueryResponsePair> QueryResponses { get; private set; }

    /// <summary>
    /// Replaces the whole table with a copy of the given pairs, so later changes to the caller's
    /// collection do not reach QueryAsync. Null is rejected, and the previous table is kept.
    /// </summary>
    public void ConfigureQueryResponses(IEnumerable<QueryResponsePair> queryResponsePairs)
    {
        if (queryResponsePairs is null)
        {
            throw new ArgumentNullException("queryResponsePairs",
                catalogProvider.CurrentCatalog.GetString("Query response pairs cannot be null."));
        }

        QueryResponses = new List<QueryResponsePair>(queryResponsePairs);
    }

    /// <summary>
    /// The stored value is only kept and returned; the delays in this class are fixed and do not
    /// read it.
    /// </summary>
    public ETimeout GetTimeout()
    {
        return timeout;
    }

    public void SetTimeout(ETimeout timeout)
    {
        this.timeout = timeout;
    }

    [GenerateSyncMethod]
    public async Task<EInteractionMode> GetInteractionModeAsync(CancellationToken cancellationToken = default)
    {
        // The check runs before the delay, so an uninitialized device fails at once. The 10 ms
        // delay honours the token, and the getters and setters below follow the same pattern.
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        await Task.Delay(10, cancellationToken);
        return interactionMode;
    }

    [GenerateSyncMethod]
    public async Task<IPAddress> GetIPAddressAsync(CancellationToken cancellationToken = default)
    {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        await Task.Delay(10, cancellationToken);
        if (address is null)
        {
            throw new UnexpectedDeviceResponseException(this,
                catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to IP address query. Response is not a valid IP address. Received: .", Name));
        }
        return address;
    }

    [GenerateSyncMethod]
    public async Task SetIPAddressAsync(IPAddress address, CancellationToken cancellationToken = default)
    {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        await Task.Delay(10, cancellationToken);
        // A cancelled token makes the delay throw, so the new address is stored only when the wait
        // completes. Every setter here keeps this ordering.
        this.address = address;
    }

    [GenerateSyncMethod]
    public async Task EnableDHCPAsync(CancellationToken cancellationToken = default)
    {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        // Only the check and the delay run; the stored address, gateway and prefix stay as they
        // were.
        await Task.Delay(10, cancellationToken);
    }

    [GenerateSyncMethod]
    public async Task<IPAddress> GetGatewayAsync(CancellationToken cancellationToken = default)
    {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        await Task.Delay(10, cancellationToken);
        // Returns the loopback address set by the constructor until SetGatewayAsync replaces it.
        return gateway;
    }

    [GenerateSyncMethod]
    public async Task SetGatewayAsync(IPAddress address, CancellationToken cancellationToken = default)
    {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        await Task.Delay(10, cancellationToken);
        gateway = address;
    }

    [GenerateSyncMethod]
    public async Task<int> GetSubnetPrefixLengthAsync(CancellationToken cancellationToken = default)
    {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        await Task.Delay(10, cancellationToken);
        return subnetPrefixLength;
    }

    [GenerateSyncMethod]
    public async Task SetSubnetPrefixLengthAsync(int prefixLength, CancellationToken cancellationToken = default)
    {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        // The accepted range is 0 to 31 inclusive, and it is checked before the delay. A rejected
        // value leaves the stored prefix unchanged.
        if (prefixLength < 0)
        {
            throw new ArgumentException(catalogProvider.CurrentCatalog.GetString(
                "Invalid {0} subnet prefix length. Prefix length cannot be less than 0. Prefix length: {1}.", Name, prefixLength));
        }

        if (prefixLength > 31)
        {
            throw new ArgumentException(catalogProvider.CurrentCatalog.GetString(
                "Invalid {0} subnet prefix length. Prefix length cannot be more than 31. Prefix length: {1}.", Name, prefixLength));
        }

        // For example, 24 passes both checks and is stored after the delay, while 32 fails the
        // second check.
        await Task.Delay(10, cancellationToken);
        subnetPrefixLength = prefixLength;
    }

    [GenerateSyncMethod]
    public async Task<string> GetHostnameAsync(CancellationToken cancellationToken = default)
    {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        await Task.Delay(10, cancellationToken);
        return hostname;
    }

    [GenerateSyncMethod]
    public async Task SetHostnameAsync(string hostname, CancellationToken cancellationToken = default)
    {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        // Validation runs before the delay, so a rejected hostname leaves the generated default or
        // the last accepted one in place.
        deviceExceptionDelegate.ThrowExceptionIfHostnameIsInvalid(hostname);

        await Task.Delay(10, cancellationToken);
        this.hostname = hostname;
    }

    [GenerateSyncMethod]
    public async Task SetInteractionModeAsync(EInteractionMode interactionMode, CancellationToken cancellationToken = default)
    {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        await Task.Delay(10, cancellationToken);
        this.interactionMode = interactionMode;
    }

    [GenerateSyncMethod]
    public async Task InitializeAsync()
    {
        // There is no initialization check here because this method sets IsInitialized. A version
        // passed to the constructor is kept, and only a missing one becomes 12.34.56.
        if (firmwareVersion is null)
        {
            FirmwareVersion = new Version(12, 34, 56);
        }

        // This 100 ms delay takes no token, so initialization cannot be cancelled. IsInitialized
        // turns true only after the delay.
        await Task.Delay(100);
        IsInitialized = true;
    }

    [GenerateSyncMethod]
    public async Task<bool> PingAsync()
    {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();
        
        await Task.Delay(100);
        return true;
    }

    public void Uninitialize()
    {
        // Only the flag is cleared: address, hostname, mode and firmware version remain, so a
        // later InitializeAsync restores access to the same values.
        IsInitialized = false;
    }

    [GenerateSyncMethod]
    public async Task ResetAsync()
    {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        await Task.Delay(100);
    }

    [GenerateSyncMethod]
    public async Task RefreshAsync()
    {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        await Task.Delay(100);
    }

    [GenerateSyncMethod]
    public async Task<string> QueryAsync(string command, CancellationToken cancellationToken = default)
    {
        // Needs no initialization. Matching uses string equality, which is case-sensitive, and
        // with duplicate queries the first configured pair wins. An unmatched command throws
        // before the delay.
        if (!QueryResponses.Any(queryResponse => queryResponse.Query == command))
        {
            throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString(
                "No {0} response configured for query: {1}.", Name, command));
        }

        await Task.Delay(10, cancellationToken);
        return QueryResponses.First(queryResponse => queryResponse.Query == command).Response;
    }

    [GenerateSyncMethod]
    public Task WriteAsync(string command, CancellationToken cancellationToken = default)
    {
        throw new NotImplementedException("This is not implemented for the simulated Cybevel device.");
    }

    [GenerateSyncMethod]
    public Task<string> ReadAsync(CancellationToken cancellationToken = default)
    {
        throw new NotImplementedException("This is not implemented for the simulated Cybevel device.");
    }
    #endregion
}
