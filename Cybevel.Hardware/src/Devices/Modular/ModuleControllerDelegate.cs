/*
 * Answers the mainframe's module-slot count on behalf of a parent device and refuses every other
 * controller operation. The parent device, its connection and a localization catalog are handed in
 * at construction and kept. The count query goes out over that connection and the reply is parsed
 * and range-checked. A timeout or bad reply is raised against the parent device with a translated
 * message. Apart from Dispose and the count methods, every property and operation throws
 * NotSupportedException, so callers must use the parent for identity, timeouts, initialization and
 * raw traffic.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Modular
{
    /// <summary>
    /// Marks the class so that each method tagged GenerateSyncMethod has a blocking counterpart;
    /// those counterparts sit in the final region and follow the same steps as their asynchronous
    /// sources.
    /// </summary>
    [GenerateSyncMethods]
    internal class ModuleControllerDelegate : IModuleController
    {
        /// <summary>
        /// The device this helper serves: it is passed as the source of every timeout and response
        /// exception, and its Name is placed into each error message.
        /// </summary>
        private readonly IModuleController parentDevice;
        /// <summary>
        /// Link to the instrument; the fixed module-count query is the only message this class ever
        /// sends over it.
        /// </summary>
        private readonly IConnection connection;
        /// <summary>
        /// CurrentCatalog is read each time a message is built, so error text uses whichever
        /// catalog is active at the moment of failure.
        /// </summary>
        private readonly ICatalogProvider catalogProvider;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;

        /// <summary>
        /// Stores the collaborators as given with no null checks, so a null argument only surfaces
        /// when a member first uses it.
        /// </summary>
        public ModuleControllerDelegate(IModuleController parentDevice, IConnection connection, ICatalogProvider catalogProvider)
        {
            this.parentDevice = parentDevice;
            this.connection = connection;
            this.catalogProvider = catalogProvider;
            deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
        }

        /// <summary>
        /// Releases nothing: the connection and parent device are supplied by the caller and are
        /// left for the caller to dispose.
        /// </summary>
        public void Dispose()
        {
        }

        #region Implementation of IModuleController

        /// <summary>
        /// The count is not cached or exposed as a property here; code that needs it must call
        /// GetNumberOfModulesAsync or GetNumberOfModules, which ask the device on every call.
        /// </summary>
        public int NumberOfModules => throw new NotSupportedException("This is not supported for the module controller delegate.");

        public string Name => throw new NotSupportedException("This is not supported for the module controller delegate.");

        public string SerialNumber => throw new NotSupportedException("This is not supported for the module controller delegate.");

        public Version FirmwareVersion => throw new NotSupportedException("This is not supported for the module controller delegate.");

        public string Address => throw new NotSupportedException("This is not supported for the module controller delegate.");

        public bool IsInitialized => throw new NotSupportedException("This is not supported for the module controller delegate.");

        public IReadOnlyList<IModule> Modules => throw new NotSupportedException("This is not supported for the module controller delegate.");

        [GenerateSyncMethod]
        public async Task<int> GetNumberOfModulesAsync(CancellationToken cancellationToken = default)
        {
            // The message received after this command is the number of slots in the mainframe.
            // For example, for the MT-Ax, the mainframe contains (max eight) slots for modules and one “utility”, or CON-slot.
            var numberOfModulesMessage = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice,
                ":MOD:NUM?" + Environment.NewLine,
                catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving the number of modules during initialization.",
                parentDevice.Name));

            // The default integer style allows surrounding white space and a sign, so a reply of
            // "8" or " 8\r\n" yields 8. A reply such as "8 slots", a value past Int32.MaxValue or
            // a null reply fails the parse and throws with the raw text included.
            if (!int.TryParse(numberOfModulesMessage, out int numberOfModules))
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to modules query during initialization. " +
                    "Response is not a valid number. Received: {1}.",
                    parentDevice.Name, numberOfModulesMessage));

            // A reply that parses but is 0 or negative, such as "0" or "-2", is still rejected, so
            // any count returned is at least 1.
            if (numberOfModules < 1)
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to modules query during initialization. " +
                    "Number of modules cannot be less than 1. Received: {1}.",
                    parentDevice.Name, numberOfModules));

            return numberOfModules;
        }

        /// <summary>
        /// Reading the timeout is not offered here; the call throws before doing anything.
        /// </summary>
        public ETimeout GetTimeout()
        {
            throw new NotSupportedException("This is not supported for the module controller delegate.");
        }

        /// <summary>
        /// Changing the timeout throws for every value, so nothing is ever altered through this
        /// object.
        /// </summary>
        public void SetTimeout(ETimeout timeout)
        {
            throw new NotSupportedException("This is not supported for the module controller delegate.");
        }

        [GenerateSyncMethod]
        public Task InitializeAsync() => throw new NotSupportedException("This is not supported for the module controller delegate.");

        [GenerateSyncMethod]
        public Task<bool> PingAsync() => throw new NotSupportedException("This is not supported for the module controller delegate.");

        [GenerateSyncMethod]
        public Task RefreshAsync() => throw new NotSupportedException("This is not supported for the module controller delegate.");

        [GenerateSyncMethod]
        public Task ResetAsync() => throw new NotSupportedException("This is not supported for the module controller delegate.");

        /// <summary>
        /// Raw command traffic is refused, which keeps the fixed module-count query as the only
        /// traffic this helper produces.
        /// </summary>
        [GenerateSyncMethod]
        public Task<string> QueryAsync(string command, CancellationToken cancellationToken = default) => throw new NotSupportedException("This is not supported for the module controller delegate.");

        [GenerateSyncMethod]
        public Task WriteAsync(string command, CancellationToken cancellationToken = default) => throw new NotSupportedException("This is not supported for the module controller delegate.");

        [GenerateSyncMethod]
        public Task<string> ReadAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException("This is not supported for the module controller delegate.");

        /// <summary>
        /// Uninitialize throws as well, so a caller cannot use this object to tear down a device
        /// session.
        /// </summary>
        public void Uninitialize() => throw new NotSupportedException("This is not supported for the module controller delegate.");

        #endregion Implementation of IModuleController

        #region Auto-Generated Sync Methods
        // These sync methods are auto-generated. Do not modify this code by hand.

        public int GetNumberOfModules() {
            // The message received after this command is the number of slots in the mainframe.
            // For example, for the MT-Ax, the mainframe contains (max eight) slots for modules and one “utility”, or CON-slot.
            var numberOfModulesMessage = connection.QueryOrThrowDeviceTimeoutException(parentDevice,
                ":MOD:NUM?" + Environment.NewLine,
                catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving the number of modules during initialization.",
                parentDevice.Name));

            // Same parse and range checks, with the same messages, as the asynchronous version, so
            // both forms accept and reject exactly the same replies.
            if (!int.TryParse(numberOfModulesMessage, out int numberOfModules))
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to modules query during initialization. " +
                    "Response is not a valid number. Received: {1}.",
                    parentDevice.Name, numberOfModulesMessage));

            if (numberOfModules < 1)
                throw new UnexpectedDeviceResponseException(parentDevice,
                    catalogProvider.CurrentCatalog.GetString("Unexpected {0} response to modules query during initialization. " +
                    "Number of modules cannot be less than 1. Received: {1}.",
                    parentDevice.Name, numberOfModules));

            return numberOfModules;
        }

        /// <summary>
        /// The blocking forms of the refused operations throw the same NotSupportedException as
        /// their asynchronous counterparts.
        /// </summary>
        public void Initialize() { throw new NotSupportedException("This is not supported for the module controller delegate."); }

        public bool Ping() { throw new NotSupportedException("This is not supported for the module controller delegate."); }

        public void Refresh() { throw new NotSupportedException("This is not supported for the module controller delegate."); }

        public void Reset() { throw new NotSupportedException("This is not supported for the module controller delegate."); }

        public string Query(string command) { throw new NotSupportedException("This is not supported for the module controller delegate."); }

        public void Write(string command) { throw new NotSupportedException("This is not supported for the module controller delegate."); }

        public string Read() { throw new NotSupportedException("This is not supported for the module controller delegate."); }

        #endregion Auto-Generated Sync Methods

    }
}
