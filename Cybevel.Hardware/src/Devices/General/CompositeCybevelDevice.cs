using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.General
{
    /// <summary>
    /// Represents a composite device that contains multiple devices, e.g. a TLS module and an optical power meter module.
    /// </summary>
    [GenerateSyncMethods]
    public abstract class CompositeCybevelDevice : ICybevelDevice, ICompositeDevice
    {
        internal ICatalogProvider catalogProvider;
        private readonly Version version;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        private ETimeout timeout;
        private readonly string address;

        /// <summary>
        /// The device's name, e.g. MT1020B.
        /// </summary>
        public abstract string Name { get; }

        internal CompositeCybevelDevice(IEnumerable<IDevice> subdevices, ICatalogProvider catalogProvider)
        {
            this.catalogProvider = catalogProvider;
            // The composite reports a fixed placeholder firmware version rather than one read from
            // any subdevice.
            version = new Version("00.00.00");
            // The subdevice list is copied once here, so later changes to the caller's sequence do
            // not reach the composite and the timeout, address and loops below all see the same
            // fixed set.
            Subdevices = subdevices.ToList();
            // The composite takes the longest timeout of its subdevices, cast back from the
            // maximum of the underlying values, so no subdevice is shortened below its own
            // setting; SetTimeout then pushes that value down to every subdevice. With no
            // subdevices it falls back to ten seconds.
            ETimeout maximumTimeout = Subdevices.Count > 0 ? Subdevices.Select(device => device.GetTimeout()).Max() : ETimeout.Standard_10s;
            // SetTimeout runs after Subdevices is assigned, because it iterates that list; calling
            // it earlier would find no list.
            SetTimeout(maximumTimeout);
            // The exception delegate is created after SetTimeout, so nothing that SetTimeout
            // triggers in this constructor can rely on it.
            deviceExceptionDelegate = new(this, catalogProvider);
            // The address is built from the first subdevice's name and serial number, e.g. a first
            // subdevice named "TLS" with serial "1234" gives "TLS-1234"; an empty composite gets
            // the localized word for external instead.
            address = Subdevices.Count > 0 ? $"{Subdevices[0].Name}-{Subdevices[0].SerialNumber}" : $"{catalogProvider.CurrentCatalog.GetString("External")}";
        }

        ~CompositeCybevelDevice()
        {
            // The finalizer passes false for both flags, so it only clears IsInitialized and never
            // touches the subdevices, which may already have been finalized.
            Dispose(false, false);
        }

        #region --- ICybevelDevice Members ---

        /// <summary>
        /// The device serial number.
        /// </summary>
        public string SerialNumber { get; protected set; }

        /// <summary>
        /// The device VISA address, e.g. TCPIP0::169.254.7.47::5025::SOCKET.
        /// </summary>
        public virtual string Address { get { return address; } }
        #endregion

        #region --- IDevice Members ---

        /// <summary>
        /// The device firmware version.
        /// </summary>
        public Version FirmwareVersion { get { return version; } }

        /// <summary>
        /// Indicates whether the device is initialized; i.e. whether Initialize has been called and Uninitialize has not been called since.
        /// </summary>
        public bool IsInitialized { get; protected set; }

        /// <summary>
        /// Indicates whether the device is initializing.
        /// </summary>
        protected internal bool IsInitializing { get; set; }
        #endregion

        #region --- ICompositeDevice Members ---

        /// <summary>
        /// The collection of subdevices.
        /// </summary>
        public IReadOnlyList<IDevice> Subdevices { get; private set; }
        #endregion

        #region --- IDisposable Members ---

        /// <summary>
        /// Disposes the device.
        /// </summary>
        public void Dispose()
        {
            // Plain Dispose also disposes every subdevice; use Dispose(false) to release the
            // composite while the subdevices stay usable elsewhere.
            Dispose(true, true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the device.
        /// </summary>
        /// <param name="disposeSubdevices">If true, the subdevices are also disposed.</param>
        public void Dispose(bool disposeSubdevices)
        {
            Dispose(true, disposeSubdevices);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes all resources that are used by the device.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        /// <param name="disposeSubdevices">True to also dispose the subdevices; otherwise, false.</param>
        protected virtual void Dispose(bool disposing, bool disposeSubdevices)
        {
            // IsInitialized is cleared on every path, including the finalizer, before any
            // subdevice is disposed.
            IsInitialized = false;
            // Subdevices are disposed only on an explicit Dispose call that asks for it, never
            // from the finalizer.
            if (disposing && disposeSubdevices)
            {
                foreach (IDevice subdevice in Subdevices)
                {
                    subdevice.Dispose();
                }
            }
        }
        #endregion

        #region --- ICybevelDevice Methods ---

        /// <summary>
        /// Initializes the device.
        /// </summary>
        [GenerateSyncMethod]
        public virtual async Task InitializeAsync()
        {
            // Subdevices are initialized one after another in list order; if one throws, the ones
            // after it are not initialized and the composite's own IsInitialized is not changed
            // here.
            foreach (IDevice subdevice in Subdevices)
            {
                await subdevice.InitializeAsync();
            }
        }

        /// <summary>
        /// Sets a new operation complete timeout.
        /// </summary>
        /// <param name="timeout">The new operation complete timeout.</param>
        public void SetTimeout(ETimeout timeout)
        {
            // The stored value is what GetTimeout returns, even if a subdevice later changes its
            // own timeout independently.
            this.timeout = timeout;
            foreach (IDevice subdevice in Subdevices)
            {
                subdevice.SetTimeout(timeout);
            }
        }

        /// <summary>
        /// Gets the operation complete timeout.
        /// </summary>
        /// <returns>The operation complete timeout.</returns>
        public ETimeout GetTimeout()
        {
            return timeout;
        }
        #endregion

        #region --- IDevice Methods ---

        /// <summary>
        /// Refreshes the device state.
        /// </summary>
        [GenerateSyncMethod]
        public virtual async Task RefreshAsync()
        {
            // Refresh runs sequentially in list order and stops at the first subdevice that
            // throws.
            foreach (IDevice subdevice in Subdevices)
            {
                await subdevice.RefreshAsync();
            }
        }

        /// <summary>
        /// Enables DHCP.
        /// </summary>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        [GenerateSyncMethod]
        public virtual Task EnableDHCPAsync(CancellationToken cancellationToken = default)
        {
            // Network and SCPI operations are not supported on the composite itself; the delegate
            // is expected to throw, and the return after it only satisfies the signature. Derived
            // devices override these members to route them to a subdevice.
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Enable DHCP"));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the gateway.
        /// </summary>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <returns>The gateway.</returns>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        [GenerateSyncMethod]
        public virtual Task<IPAddress> GetGatewayAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Get gateway"));
            // This loopback value is only reached if the delegate returns without throwing.
            return Task.FromResult(IPAddress.Parse("127.0.0.1"));
        }

        /// <summary>
        /// Gets the hostname.
        /// </summary>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <returns>The hostname.</returns>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        [GenerateSyncMethod]
        public virtual Task<string> GetHostnameAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Get hostname"));
            return Task.FromResult(string.Empty);
        }

        /// <summary>
        /// Gets the interaction mode.
        /// </summary>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <returns>The interaction mode.</returns>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        [GenerateSyncMethod]
        public virtual Task<EInteractionMode> GetInteractionModeAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Get interaction mode"));
            return Task.FromResult(EInteractionMode.Local);
        }

        /// <summary>
        /// Gets the IP address.
        /// </summary>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <returns>The IP address.</returns>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        [GenerateSyncMethod]
        public virtual Task<IPAddress> GetIPAddressAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Get IP address"));
            return Task.FromResult(IPAddress.Parse("127.0.0.1"));
        }

        /// <summary>
        /// Gets the subnet prefix length.
        /// </summary>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <returns>The subnet prefix length.</returns>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        [GenerateSyncMethod]
        public virtual Task<int> GetSubnetPrefixLengthAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Get subnet prefix length"));
            return Task.FromResult(0);
        }

        /// <summary>
        /// Checks whether the device responds.
        /// </summary>
        /// <returns>True if the device responds; otherwise, false.</returns>
        [GenerateSyncMethod]
        public async Task<bool> PingAsync()
        {
            // Ping stops at the first subdevice that does not respond, so later subdevices are not
            // pinged; an empty composite reports true.
            foreach (IDevice subdevice in Subdevices)
            {
                if (!await subdevice.PingAsync())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resets the device.
        /// </summary>
        [GenerateSyncMethod]
        public async Task ResetAsync()
        {
            // Reset runs in list order and stops at the first subdevice that throws.
            foreach (IDevice subdevice in Subdevices)
            {
                await subdevice.ResetAsync();
            }
        }

        /// <summary>
        /// Sets the gateway.
        /// </summary>
        /// <param name="address">The gateway.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        [GenerateSyncMethod]
        public virtual Task SetGatewayAsync(IPAddress address, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Set gateway"));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the hostname.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        [GenerateSyncMethod]
        public virtual Task SetHostnameAsync(string hostname, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Set hostname"));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the interaction mode.
        /// </summary>
        /// <param name="interactionMode">The interaction mode.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        [GenerateSyncMethod]
        public virtual Task SetInteractionModeAsync(EInteractionMode interactionMode, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Set interaction mode"));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the IP address.
        /// </summary>
        /// <param name="address">The IP address.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        [GenerateSyncMethod]
        public virtual Task SetIPAddressAsync(IPAddress address, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Set IP address"));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the subnet prefix length.
        /// </summary>
        /// <param name="prefixLength">The subnet prefix length.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        [GenerateSyncMethod]
        public virtual Task SetSubnetPrefixLengthAsync(int prefixLength, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Set subnet prefix length"));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends an SCPI command to the device, reads its response, and returns the response.
        /// </summary>
        /// <remarks>
        /// When you send an SCPI command to a device, the device generally doesn't begin executing the command until it reads the new-line character that terminates the command string. The new-line character informs the device that the command is complete.
        /// </remarks>
        /// <param name="command">The SCPI command without termination characters, e.g. *IDN?.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        /// <returns>The device response without termination characters.</returns>
        [GenerateSyncMethod]
        public virtual Task<string> QueryAsync(string command, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Query SCPI"));
            return Task.FromResult(string.Empty);
        }

        /// <summary>
        /// Sends an SCPI command to the device.
        /// </summary>
        /// <remarks>
        /// When you send an SCPI command to a device, the device generally doesn't execute the command until it reads the new-line character that terminates the command string. The new-line character informs the device that the command is complete.
        /// </remarks>
        /// <param name="command">The SCPI command without termination characters, e.g. *RST.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        [GenerateSyncMethod]
        public virtual Task WriteAsync(string command, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Write SCPI"));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads data from the device and returns the read data object.
        /// </summary>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. Pass None to use the default CancellationToken.None.</param>
        /// <exception cref="OperationCanceledException"><paramref name="cancellationToken"/> has had cancellation requested.</exception>
        /// <exception cref="TaskCanceledException">The task has been canceled.</exception>
        /// <returns>The read data.</returns>
        [GenerateSyncMethod]
        public virtual Task<string> ReadAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Read"));
            return Task.FromResult(string.Empty);
        }

        #endregion

        #region --- Custom code; not regenerated, not overwritten ---

        /// <summary>
        /// Uninitializes the device.
        /// </summary>
        public void Uninitialize()
        {
            Uninitialize(true);
        }

        /// <summary>
        /// Uninitializes the device.
        /// </summary>
        /// <param name="uninitializeSubdevices">If true, all subdevices are uninitialized; otherwise, only the parent device is uninitialized.</param>
        public virtual void Uninitialize(bool uninitializeSubdevices)
        {
            // With false, the subdevices keep their own initialized state while the composite
            // reports itself uninitialized.
            if (uninitializeSubdevices)
            {
                foreach (IDevice subdevice in Subdevices)
                {
                    subdevice.Uninitialize();
                }
            }
            IsInitialized = false;
        }

        /// <summary>
        /// Initializes the device.
        /// </summary>
        public virtual void Initialize()
        {
            // The synchronous path mirrors InitializeAsync: sequential, in list order, and
            // stopping at the first failure.
            foreach (IDevice subdevice in Subdevices)
            {
                subdevice.Initialize();
            }
        }

        /// <summary>
        /// Refreshes the device state.
        /// </summary>
        public virtual void Refresh()
        {
            foreach (IDevice subdevice in Subdevices)
            {
                subdevice.Refresh();
            }
        }

        /// <summary>
        /// Enables DHCP.
        /// </summary>
        public virtual void EnableDHCP()
            => deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Enable DHCP"));

        /// <summary>
        /// Gets the gateway.
        /// </summary>
        /// <returns>The gateway.</returns>
        public virtual IPAddress GetGateway()
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Get gateway"));
            return IPAddress.Parse("127.0.0.1");
        }

        /// <summary>
        /// Gets the hostname.
        /// </summary>
        /// <returns>The hostname.</returns>
        public virtual string GetHostname()
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Get hostname"));
            return string.Empty;
        }

        /// <summary>
        /// Gets the interaction mode.
        /// </summary>
        /// <returns>The interaction mode.</returns>
        public virtual EInteractionMode GetInteractionMode()
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Get interaction mode"));
            return EInteractionMode.Local;
        }

        /// <summary>
        /// Gets the IP address.
        /// </summary>
        /// <returns>The IP address.</returns>
        public virtual IPAddress GetIPAddress()
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Get IP address"));
            return IPAddress.Parse("127.0.0.1");
        }

        /// <summary>
        /// Gets the subnet prefix length.
        /// </summary>
        /// <returns>The subnet prefix length.</returns>
        public virtual int GetSubnetPrefixLength()
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Get subnet prefix length"));
            return 0;
        }

        /// <summary>
        /// Checks whether the device responds.
        /// </summary>
        /// <returns>True if the device responds; otherwise, false.</returns>
        public bool Ping()
        {
            // Same rule as PingAsync: the first non-responding subdevice ends the check with
            // false, and an empty list gives true.
            foreach (IDevice subdevice in Subdevices)
            {
                if (!subdevice.Ping())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resets the device.
        /// </summary>
        public void Reset()
        {
            foreach (IDevice subdevice in Subdevices)
            {
                subdevice.Reset();
            }
        }

        /// <summary>
        /// Sets the gateway.
        /// </summary>
        /// <param name="address">The gateway.</param>
        public virtual void SetGateway(IPAddress address)
            => deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Set gateway"));

        /// <summary>
        /// Sets the hostname.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        public virtual void SetHostname(string hostname)
            => deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Set hostname"));

        /// <summary>
        /// Sets the interaction mode.
        /// </summary>
        /// <param name="interactionMode">The interaction mode.</param>
        public virtual void SetInteractionMode(EInteractionMode interactionMode)
            => deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Set interaction mode"));
        /// <summary>
        /// Sets the IP address.
        /// </summary>
        /// <param name="address">The IP address.</param>
        public virtual void SetIPAddress(IPAddress address)
            => deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Set IP address"));

        /// <summary>
        /// Sets the subnet prefix length.
        /// </summary>
        /// <param name="prefixLength">The subnet prefix length.</param>
        public virtual void SetSubnetPrefixLength(int prefixLength)
            => deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Set subnet prefix length"));

        /// <summary>
        /// Sends an SCPI command to the device, reads its response, and returns the response.
        /// </summary>
        /// <remarks>
        /// When you send an SCPI command to a device, the device generally doesn't begin executing the command until it reads the new-line character that terminates the command string. The new-line character informs the device that the command is complete.
        /// </remarks>
        /// <param name="command">The SCPI command without termination characters, e.g. *IDN?.</param>
        /// <returns>The device response without termination characters.</returns>
        public virtual string Query(string command)
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Query SCPI"));
            return string.Empty;
        }

        /// <summary>
        /// Sends an SCPI command to the device.
        /// </summary>
        /// <remarks>
        /// When you send an SCPI command to a device, the device generally doesn't execute the command until it reads the new-line character that terminates the command string. The new-line character informs the device that the command is complete.
        /// </remarks>
        /// <param name="command">The SCPI command without termination characters, e.g. *RST.</param>
        public virtual void Write(string command)
            => deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Write SCPI"));

        /// <summary>
        /// Reads data from the device and returns the read data object.
        /// </summary>
        /// <returns>The read data.</returns>
        public virtual string Read()
        {
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Read"));
            return string.Empty;
        }

        #endregion
    }
}
