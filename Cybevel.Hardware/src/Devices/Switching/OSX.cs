/*
 * Drives a switch device over an IConnection. InitializeAsync raises the connection timeout and
 * runs the base initialization, then RefreshAsync asks the device how many modules it has. For
 * each module it fetches the information and configuration and builds the module list with
 * ModuleFactory. Every member that reads or acts on modules first passes an initialization check
 * through deviceExceptionDelegate; per-module calls also check the index and then hand off to the
 * chosen ISwitchModule. Only the all-modules channel change is sent straight over the connection
 * here, and it is followed by a wait for completion through waitForOperationCompleteDelegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Devices.Modular.Modules.Switching;
using Cybevel.Hardware.Exceptions;

namespace Cybevel.Hardware.Devices.Switching
{
    /// <summary>
    /// A Cybevel OSX device.
    /// </summary>
    [GenerateSyncMethods]
    public partial class OSX : CybevelDevice, IOSX
    {
        /// <summary>
        /// Not readonly because each RefreshAsync call assigns a fresh list; it is null until the
        /// first refresh runs.
        /// </summary>
        private List<ISwitchModule> modules;
        /// <summary>
        /// The module-count query used by RefreshAsync.
        /// </summary>
        private readonly ModuleControllerDelegate moduleControllerDelegate;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        /// <summary>
        /// Built with deviceExceptionDelegate so the completion wait can raise device errors
        /// through the same path as the other checks.
        /// </summary>
        private readonly WaitForOperationCompleteDelegate waitForOperationCompleteDelegate;
        /// <summary>
        /// Temporarily raises the connection timeout during InitializeAsync; every exit path from
        /// InitializeAsync calls RestoreTimeout.
        /// </summary>
        private readonly InitializationTimeoutConfigurer timeoutConfigurer;

        /// <summary>
        /// Initializes a new instance of the <see cref="OSX"/> class.
        /// </summary>
        /// <param name="connection">The <see cref="IConnection"/>.</param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="catalogProvider">The <see cref="ICatalogProvider"/>.</param>
        /// <param name="firmwareVersion">The firmware version.</param>
        internal OSX(IConnection connection, string serialNumber, ICatalogProvider catalogProvider, Version? firmwareVersion = null) :
            base(connection, serialNumber, firmwareVersion, catalogProvider)
        {
            // All four helpers are built from the same connection and catalog provider, and the
            // first three also get this device.
            moduleControllerDelegate = new ModuleControllerDelegate(this, connection, catalogProvider);
            deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
            waitForOperationCompleteDelegate = new WaitForOperationCompleteDelegate(this, connection, deviceExceptionDelegate, catalogProvider);
            timeoutConfigurer = new InitializationTimeoutConfigurer(connection);
        }

        /// <inheritdoc/>
        public override string Name => "OSX";

        /// <inheritdoc/>
        public EOSXModel Model { get { deviceExceptionDelegate!.ThrowExceptionIfUninitialized(); return EOSXModel.OSX100; } }

        /// <inheritdoc/>
        public IReadOnlyList<ISwitchModule> Modules { get { deviceExceptionDelegate!.ThrowExceptionIfUninitialized(); return modules; } }
        /// <summary>
        /// Explicit IModuleController implementation that returns the same list;
        /// IReadOnlyList&lt;T&gt; is covariant, so the ISwitchModule list serves as an IModule
        /// list.
        /// </summary>
        IReadOnlyList<IModule> IModuleController.Modules { get { deviceExceptionDelegate!.ThrowExceptionIfUninitialized(); return modules; } }

        /// <inheritdoc/>
        public int NumberOfModules { get { deviceExceptionDelegate!.ThrowExceptionIfUninitialized(); return Modules.Count(); } }

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public override async Task InitializeAsync()
        {
            // The longer timeout covers the base initialization and the module queries in
            // RefreshAsync; the finally block below restores it.
            timeoutConfigurer!.ConfigureInitiailizationTimeout((int)ETimeout.Initialization_2_5s);
            try
            {
                await base.InitializeAsync();
            }
            catch (Exception)
            {
                // The second try block's finally does not cover a failure here, so the timeout is
                // restored before rethrowing.
                timeoutConfigurer!.RestoreTimeout();
                throw;
            }
            // Raised before RefreshAsync, because RefreshAsync starts with an initialization check
            // that must pass.
            IsInitialized = true;
            try
            {
                await RefreshAsync();
            }
            catch(Exception)
            {
                // A failed refresh leaves the device marked uninitialized, so a partly built
                // module list is not reachable through guarded members.
                IsInitialized = false;
                throw;
            }
            finally
            {
                // Restores the timeout whether the refresh succeeded or failed.
                timeoutConfigurer!.RestoreTimeout();
            }
        }

        /// <inheritdoc/>
        public override void Uninitialize()
        {
            // Adds nothing to the base behaviour; the module list and IsInitialized handling are
            // left to the base class.
            base.Uninitialize();
        }

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public override async Task RefreshAsync()
        {
            ModuleFactory moduleFactory = new ModuleFactory(catalogProvider!);
            // A default token that can never be cancelled, so these queries end only by reply or
            // timeout.
            CancellationToken cancellationToken = new CancellationToken();
            deviceExceptionDelegate!.ThrowExceptionIfUninitialized();

            // The list is replaced before any query, so if a query throws part way through, it
            // holds only the modules built up to that point.
            modules = new List<ISwitchModule>();
            int numberOfModules = await moduleControllerDelegate!.GetNumberOfModulesAsync(cancellationToken);
            for(int index = 0; index < numberOfModules; index++)
            {
                // Queries the module's information by index; for index 2 the command is
                // ":MOD2:INFO?" followed by a newline, and a timeout raises a device timeout
                // exception with the localized message.
                string moduleInformation = await connection!.QueryOrThrowDeviceTimeoutExceptionAsync(
                    this,
                    ":MOD" + index + ":INFO?" + Environment.NewLine,
                    catalogProvider!.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} information.", Name, index),
                    cancellationToken
                );
                // A second query per module for its configuration; for index 2 the command is
                // "CFG:SWT2:END?".
                string configuration = await connection!.QueryOrThrowDeviceTimeoutExceptionAsync(
                    this,
                    $"CFG:SWT{index}:END?" + Environment.NewLine,
                    catalogProvider!.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} information.", Name, index),
                    cancellationToken
                );
                // Indices run from 0, so a module's position in the list equals the index used in
                // its queries and in the per-module methods below.
                modules.Add(moduleFactory.CreateOSXModule(this, index, moduleInformation, configuration, connection!));
            }
            IsInitialized = true;
        }

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public async Task ChangeAllModuleChannelsAsync(int channel, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate!.ThrowExceptionIfUninitialized();
            // Computed before the argument checks; with no modules, LINQ Min on an empty sequence
            // throws InvalidOperationException.
            int minimumNumberOfChannels = Modules.Min(module => module.NumberOfChannels);
            if(channel < 0)
            {
                throw new ArgumentException(
                    catalogProvider!.CurrentCatalog.GetString("{0} channel out of range. Channel cannot be less than 0. Channel: {1}.", Name, channel)
                );
            }
            // Accepts 0 up to and including the smallest module's channel count; with modules of 8
            // and 4 channels, the minimum is 4, so 4 passes and 5 throws.
            if(channel > minimumNumberOfChannels)
            {
                throw new ArgumentException(
                    catalogProvider!.CurrentCatalog.GetString(
                        "{0} channel out of range. Smallest switch module only has {1} channels. Channel: {2}.",
                        Name,
                        minimumNumberOfChannels,
                        channel
                    )
                );
            }
            // A single command sets every module, and "*OPC?" makes the device reply once it has
            // processed it; for channel 3 the command is ":ROUTE:CHAN:ALL 3;*OPC?".
            string reply = await connection!.QueryOrThrowDeviceTimeoutExceptionAsync(
                this,
                ":ROUTE:CHAN:ALL " + channel + ";*OPC?" + Environment.NewLine,
                catalogProvider!.CurrentCatalog.GetString("{0} connection timed out changing all module channels.", Name),
                cancellationToken
            );
            // A reply that is not an integer is reported verbatim.
            if(!int.TryParse(reply, out int returnedCode))
            {
                throw new UnexpectedDeviceResponseException(
                    this,
                    catalogProvider!.CurrentCatalog.GetString(
                        "Unexpected {0} response changing all module channels. Expected: 1. Received: {1}.",
                        Name,
                        reply
                    )
                );
            }
            // Only a reply of 1 is accepted; any other integer throws with that code.
            if(returnedCode != 1)
            {
                throw new UnexpectedDeviceResponseException(
                    this,
                    catalogProvider!.CurrentCatalog.GetString(
                        "Unexpected {0} response changing switch channel. Expected: 1. Received: {1}.",
                        Name, returnedCode
                    )
                );
            }
            // Waits for the switching to finish after the acknowledgement, so the method completes
            // only when the device reports the operation done.
            await waitForOperationCompleteDelegate!.WaitForOperationCompleteAsync(cancellationToken);
        }

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public Task<int> GetModuleChannelAsync(int moduleIndex, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Both guards run synchronously before any task is returned, so bad state or a bad
            // index throws at the call rather than inside the task.
            deviceExceptionDelegate!.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate!.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            return Modules[moduleIndex].GetChannelAsync(cancellationToken);
        }

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public Task ChangeModuleChannelAsync(int moduleIndex, int channel, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate!.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate!.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            return Modules[moduleIndex].ChangeChannelAsync(channel, cancellationToken);
        }

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public Task<int> GetModuleCommonAsync(int moduleIndex, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate!.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate!.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            return Modules[moduleIndex].GetCommonAsync(cancellationToken);
        }

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public Task ChangeModuleCommonAsync(int moduleIndex, int common, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate!.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate!.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            return Modules[moduleIndex].ChangeCommonAsync(common, cancellationToken);
        }
    }
}
