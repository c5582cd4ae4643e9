/*
 * Base for concrete devices that talk over an IConnection: it manages opening and closing the
 * connection, the timeout setting, and guarded query, write, read, ping and reset commands. Query,
 * Write, Read and Reset first pass the uninitialized check, then use the connection's
 * timeout-throwing helpers with a localized message naming the device. Ping runs the same check
 * but reports any query failure as false. Initialize here only opens the connection; nothing in
 * this class sets IsInitialized to true, which is writable through its protected setter. Each
 * async method has a synchronous counterpart with the same steps.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Hardware.Generators.Attributes;

using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Exceptions;

using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.General
{
    /// <summary>
    /// An abstract base class which provides the base behavior for all physical devices.
    /// </summary>
    [GenerateSyncMethods]
    public abstract class PhysicalDevice : IDevice
    {
        /// <summary>
        /// Internal so other classes in the assembly can reach the same connection; SetTimeout and
        /// the open and close logic here all act on it.
        /// </summary>
        internal IConnection connection;

        private bool isInitialized;

        private Version firmwareVersion;

        private readonly DeviceExceptionDelegate deviceExceptionDelegate;

        /// <summary>
        /// Cached copy of the last SetTimeout value; GetTimeout returns this rather than reading
        /// connection.Timeout, so a timeout changed directly on the connection is not reflected.
        /// </summary>
        private ETimeout timeout;

        internal ICatalogProvider catalogProvider;
        /// <summary>
        /// The name of the device.
        /// </summary>
        public abstract string Name { get; }

        [GenerateSyncMethod]
        public abstract Task RefreshAsync();
        /// <summary>
        /// Refreshes the connection by closing the port. The port is then reopened the next time it is needed.
        /// </summary>
        public abstract void Refresh();

        internal PhysicalDevice(IConnection connection, string serialNumber, Version firmwareVersion, ICatalogProvider catalogProvider)
        {
            IsInitialized = false;

            this.connection = connection;
            SerialNumber = serialNumber;
            // A null firmware version is accepted here; FirmwareVersion then throws until a
            // derived class sets it through the protected setter.
            FirmwareVersion = firmwareVersion;
            this.catalogProvider = catalogProvider;

            // The connection is assigned before this call, which writes connection.Timeout, so
            // every device starts at ETimeout.Standard_10s in both the cached field and the
            // connection.
            SetTimeout(ETimeout.Standard_10s);

            deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
        }

        /// <summary>
        /// Runs only for devices that were not disposed explicitly; it passes false, so
        /// Uninitialize is not called from the finalizer.
        /// </summary>
        ~PhysicalDevice()
        {
            Dispose(false);
        }

        #region Readonly Properties
        /// <summary>
        /// The physical address/port of the device.
        /// </summary>
        public string Address
        {
            get
            {
                // This is an exact type comparison: only a connection whose runtime type is
                // USBConnection reports "USB", and a subclass of it, like any other connection,
                // reports connection.Address.
                if (connection.GetType() == typeof(USBConnection))
                {
                    return "USB"; 
                }
                else
                {
                    return connection.Address;
                }
            }
        }

        /// <summary>
        /// The serial number of the device.
        /// </summary>
        public string SerialNumber { get; private set; }
        /// <summary>
        /// The firmware version of the device. 
        /// </summary>
        /// <remarks>This property will throw an InvalidOperationException if called before the device has been initialized.</remarks>
        /// <exception cref="InvalidOperationException"/>
        public Version FirmwareVersion
        {
            get
            {
                // The check is on null, not on IsInitialized, so a version passed to the
                // constructor is readable before initialization.
                if (firmwareVersion is null) {
                    throw new InvalidOperationException(catalogProvider.CurrentCatalog.GetString("{0} firmware version is unknown. The device must be initialized to determine the firmware version.", Name));
                }
                return firmwareVersion;
            }
            protected set
            {
                firmwareVersion = value;
            }
        }
        public bool IsInitialized 
        {
            get
            {
                return isInitialized;
            }
            protected set
            {
                isInitialized = value;
            }
        }
        #endregion

        #region Initialization and Disposal Methods
        /// <summary>
        /// Initializes the device for operation by opening the IConnection, querying and setting the module configuration if necessary, and refreshing the device.
        /// </summary>
        /// <remarks>This method must be called before doing any other operations with the device, except directly using the Connection.</remarks>
        /// <exception cref="DeviceTimeoutException"/>
        [GenerateSyncMethod]
        public virtual async Task InitializeAsync()
        {
            // In this base class initialization only opens the connection if needed; IsInitialized
            // is not changed here.
            await InitializePhysicalDeviceAsync();

            await Task.Delay(1);
        }

        protected internal bool IsInitializing { get; set; }

        /// <summary>
        /// Calling this again after the connection is closed skips Close and just clears the flag
        /// again.
        /// </summary>
        public virtual void Uninitialize()
        {
            if (connection.IsOpen) {
                connection.Close();
            }

            IsInitialized = false;
        }

        /// <summary>
        /// Stores the enum and writes its integer value to the connection, so the connection's
        /// timeout is the enum's underlying number.
        /// </summary>
        public void SetTimeout(ETimeout timeout)
        {
            this.timeout = timeout;
            connection.Timeout = (int) timeout;
        }

        public ETimeout GetTimeout()
        {
            return timeout;
        }

        /// <summary>
        /// Dispose(true) uninitializes an initialized device, then SuppressFinalize stops the
        /// finalizer from running later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Uninitialize runs only when this is called through Dispose and the device is
            // initialized; otherwise the connection state is left as it is.
            if (disposing && IsInitialized) {
                Uninitialize();
            }
        }
        #endregion

        #region Device Commands
        /// <summary>
        /// Checks if the device is connected.
        /// </summary>
        /// <returns>True if the device is connected.</returns>
        [GenerateSyncMethod]
        public async Task<bool> PingAsync()
        {
            // The uninitialized check sits outside the try, so it still throws; only failures of
            // the query itself become false.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            try {
                var idnResponse = await connection.QueryAsync("*IDN?" + Environment.NewLine);
                // Connected means the *IDN? reply contains this device's serial number; a reply
                // from a different unit, or any exception including a timeout, returns false.
                return idnResponse.Contains(SerialNumber);
            }
            catch (Exception) {
                return false;
            }
        }

        [GenerateSyncMethod]
        public async Task ResetAsync()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // *RST followed by *OPC? in one line makes the device reply 1 once the reset has
            // completed, so the call waits for the reset rather than just sending it.
            var resetResponse = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, "*RST;*OPC?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out resetting the device.", Name));

            // Exact string match: only "1" counts as success.
            if (resetResponse != "1") {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected device response resetting {0}. Expected: 1. Received: {1}.", Name, resetResponse));
            }
        }

        [GenerateSyncMethod]
        public Task<string> QueryAsync(string command, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // The newline is appended here, so callers pass bare commands; the timeout message
            // quotes the command without it.
            return connection.QueryOrThrowDeviceTimeoutExceptionAsync(this, command + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out querying device. Command: {1}.", Name, command), cancellationToken);
        }

        [GenerateSyncMethod]
        public Task WriteAsync(string command, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return connection.WriteOrThrowDeviceTimeoutExceptionAsync(this, command + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out writing command to device. Command: {1}.", Name, command), cancellationToken);
        }

        [GenerateSyncMethod]
        public Task<string> ReadAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Nothing is appended because no command text is sent.
            return connection.ReadOrThrowDeviceTimeoutExceptionAsync(this, catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading from device.", Name), cancellationToken);
        }
        #endregion Device Commands

        #region Private Methods
        [GenerateSyncMethod]
        private async Task InitializePhysicalDeviceAsync()
        {
            // Opening is skipped when the connection is already open, which lets Initialize be
            // called repeatedly.
            if (!connection.IsOpen) {
                try {
                    await connection.OpenAsync();
                }
                catch (TimeoutException e) {
                    // Only TimeoutException is translated; the wrapped cause is its inner
                    // exception when there is one, otherwise the timeout itself. Other exceptions
                    // from opening propagate unchanged.
                    throw new DeviceTimeoutException(this, catalogProvider.CurrentCatalog.GetString("{0} connection timed out opening connection to the device.", Name), e.InnerException ?? e);
                }
            }
        }
        #endregion

        #region Sync Methods
        /// <summary>
        /// Initializes the device for operation by opening the IConnection, querying and setting the module configuration if necessary, and refreshing the device.
        /// </summary>
        /// <remarks>This method must be called before doing any other operations with the device, except directly using the Connection.</remarks>
        /// <exception cref="DeviceTimeoutException"/>
        public virtual void Initialize()
        {
            // Synchronous twin of InitializeAsync, with Thread.Sleep(1) in place of Task.Delay(1).
            InitializePhysicalDevice();

            Thread.Sleep(1);
        }

        /// <summary>
        /// Checks if the device is connected.
        /// </summary>
        /// <returns>True if the device is connected.</returns>
        public bool Ping()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            try {
                // Same check as PingAsync, using the plain Query call rather than the
                // timeout-translating helper, so its exceptions are caught and become false.
                var idnResponse = connection.Query("*IDN?" + Environment.NewLine);
                return idnResponse.Contains(SerialNumber);
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Resets the device.
        /// </summary>
        public void Reset()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            // Same *RST;*OPC? exchange as ResetAsync, requiring the exact reply "1".
            var resetResponse = connection.QueryOrThrowDeviceTimeoutException(this, "*RST;*OPC?" + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out resetting the device.", Name));

            if (resetResponse != "1") {
                throw new UnexpectedDeviceResponseException(this, catalogProvider.CurrentCatalog.GetString("Unexpected device response resetting {0}. Expected: 1. Received: {1}.", Name, resetResponse));
            }
        }

        public string Query(string command)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return connection.QueryOrThrowDeviceTimeoutException(this, command + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out querying device. Command: {1}.", Name, command));
        }

        public void Write(string command)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            connection.WriteOrThrowDeviceTimeoutException(this, command + Environment.NewLine, catalogProvider.CurrentCatalog.GetString("{0} connection timed out writing command to device. Command: {1}.", Name, command));
        }

        public string Read()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return connection.ReadOrThrowDeviceTimeoutException(this, catalogProvider.CurrentCatalog.GetString("{0} connection timed out reading from device.", Name));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Synchronous twin of InitializePhysicalDeviceAsync, with the same open-if-closed rule and
        /// timeout translation.
        /// </summary>
        private void InitializePhysicalDevice()
        {
            if (!connection.IsOpen) {
                try {
                    connection.Open();
                }
                catch (TimeoutException e) {
                    throw new DeviceTimeoutException(this, catalogProvider.CurrentCatalog.GetString("{0} connection timed out opening connection to the device.", Name), e.InnerException ?? e);
                }
            }
        }
        #endregion
    }
}
