/*
 * Stands in for a module controller known only by name: it keeps that name, reports itself as
 * initialized, and refuses everything else. It holds no connection or catalog, so nothing is ever
 * sent to a device. Every other property and operation throws NotSupportedException, in both
 * asynchronous and blocking form, and Dispose does nothing. Code handed this object can therefore
 * read Name and pass an IsInitialized check. It must not ask for modules, serial number, firmware
 * or address, and it must not query, ping, reset or change timeouts through it.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular.Modules;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Modular
{
    /// <summary>
    /// Marks the class so that each method tagged GenerateSyncMethod has a blocking counterpart in
    /// the final region; each of those counterparts throws exactly as its asynchronous source does.
    /// </summary>
    [GenerateSyncMethods]
    internal class ModuleControllerProxy : IModuleController
    {
        /// <summary>
        /// The name is the only state and is stored unchanged; null or empty is accepted as given,
        /// since the constructor performs no check.
        /// </summary>
        public ModuleControllerProxy(string name)
        {
            // Name is get-only, so the value set here stays fixed for the life of the proxy.
            Name = name;
        }

        #region Attributes

        /// <inheritdoc/>
        public string Name { get; }

        /// <inheritdoc/>
        public int NumberOfModules => throw new NotSupportedException("This is not supported for the module controller proxy.");

        /// <inheritdoc/>
        public IReadOnlyList<IModule> Modules => throw new NotSupportedException("This is not supported for the module controller proxy.");

        /// <inheritdoc/>
        public string SerialNumber => throw new NotSupportedException("This is not supported for the module controller proxy.");

        /// <inheritdoc/>
        public Version FirmwareVersion => throw new NotSupportedException("This is not supported for the module controller proxy.");

        /// <inheritdoc/>
        public string Address => throw new NotSupportedException("This is not supported for the module controller proxy.");

        /// <inheritdoc/>
        public bool IsInitialized => true;

        #endregion Attributes

        #region Methods

        /// <inheritdoc/>
        public void Dispose()
        {
        }

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public Task InitializeAsync() => throw new NotSupportedException("This is not supported for the module controller proxy.");

        /// <inheritdoc/>
        public ETimeout GetTimeout()
        {
            // The timeout cannot be read because the proxy has no connection for a timeout to
            // apply to.
            throw new NotSupportedException("This is not supported for the module controller proxy.");
        }

        /// <inheritdoc/>
        public void SetTimeout(ETimeout timeout)
        {
            // Setting a timeout throws for any value rather than silently ignoring it, so a caller
            // learns that nothing was changed.
            throw new NotSupportedException("This is not supported for the module controller proxy.");
        }

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public Task<bool> PingAsync() => throw new NotSupportedException("This is not supported for the module controller proxy.");

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public Task RefreshAsync() => throw new NotSupportedException("This is not supported for the module controller proxy.");

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public Task ResetAsync() => throw new NotSupportedException("This is not supported for the module controller proxy.");

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public Task<string> QueryAsync(string command, System.Threading.CancellationToken cancellationToken = default) => throw new NotSupportedException("This is not supported for the module controller proxy.");

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public Task WriteAsync(string command, System.Threading.CancellationToken cancellationToken = default) => throw new NotSupportedException("This is not supported for the module controller proxy.");

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public Task<string> ReadAsync(System.Threading.CancellationToken cancellationToken = default) => throw new NotSupportedException("This is not supported for the module controller proxy.");

        /// <inheritdoc/>
        public void Uninitialize() => throw new NotSupportedException("This is not supported for the module controller proxy.");

        #endregion Methods

        #region Auto-Generated Sync Methods
        // These sync methods are auto-generated. Do not modify this code by hand.

        /// <inheritdoc/>
        public void Initialize() { throw new NotSupportedException("This is not supported for the module controller proxy."); }

        /// <inheritdoc/>
        public bool Ping() { throw new NotSupportedException("This is not supported for the module controller proxy."); }

        /// <inheritdoc/>
        public void Refresh() { throw new NotSupportedException("This is not supported for the module controller proxy."); }

        /// <inheritdoc/>
        public void Reset() { throw new NotSupportedException("This is not supported for the module controller proxy."); }

        /// <inheritdoc/>
        public string Query(string command) { throw new NotSupportedException("This is not supported for the module controller proxy."); }

        /// <inheritdoc/>
        public void Write(string command) { throw new NotSupportedException("This is not supported for the module controller proxy."); }

        /// <inheritdoc/>
        public string Read() { throw new NotSupportedException("This is not supported for the module controller proxy."); }

        #endregion Auto-Generated Sync Methods

    }
}
