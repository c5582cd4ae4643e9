/*
 * Drives a modular optical attenuator over a text command connection and keeps a cached list of
 * attenuator modules that per-module calls index into. Initialization widens the connection
 * timeout, runs the base initialization, then refreshes: it reads the module count and builds one
 * module object from each ":MOD{i}:INFO?" reply. Attenuation and beam-block calls for one module
 * are handed to that module object. All-module attenuation, calibration and step moves are sent
 * from here as commands ending in "*OPC?"; the reply must be 1, and then the code waits for
 * operation complete.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.Attenuation;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Hardware.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Attenuation
{
    /// <summary>
    /// Sync counterparts of methods marked GenerateSyncMethod are produced from this class; the
    /// hand-written Initialize, Refresh and sync members below must be kept in step with their
    /// async versions by hand.
    /// </summary>
    [GenerateSyncMethods]
    public class OVA : CybevelDevice, IOVA
    {
        /// <summary>
        /// Rebuilt from scratch on every refresh and indexed by the same number used in the
        /// ":MOD{i}" and "IN{i}" commands, so list position equals the instrument's module slot.
        /// </summary>
        private List<Modular.Modules.Attenuation.IAttenuatorModule> modules;

        /// <summary>
        /// Supplies the module count that both refresh paths loop over.
        /// </summary>
        private readonly ModuleControllerDelegate moduleControllerDelegate;
        /// <summary>
        /// Shared guard for every member: it runs the initialization, module-index and
        /// attenuation-range checks, and it is also handed to the operation-complete waiter.
        /// </summary>
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        /// <summary>
        /// Used after each accepted "*OPC?" reply, so the command methods return only once the
        /// instrument reports it is done.
        /// </summary>
        private readonly WaitForOperationCompleteDelegate waitForOperationCompleteDelegate;
        /// <summary>
        /// Touched only by the two initialize methods, which apply the longer timeout and then
        /// restore the usual one.
        /// </summary>
        private readonly InitializationTimeoutConfigurer timeoutConfigurer;

        /// <summary>
        /// Delegates are built here in dependency order: the operation-complete waiter needs the
        /// exception delegate created just before it.
        /// </summary>
        internal OVA(IConnection connection, string serialNumber, ICatalogProvider catalogProvider, Version firmwareVersion = null)
            : base(connection, serialNumber, firmwareVersion, catalogProvider)
        {
            this.moduleControllerDelegate = new ModuleControllerDelegate(this, connection, catalogProvider);
            this.deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
            this.waitForOperationCompleteDelegate = new WaitForOperationCompleteDelegate(this, connection, this.deviceExceptionDelegate, catalogProvider);
            this.timeoutConfigurer = new InitializationTimeoutConfigurer(connection);
        }

        public override string Name
        {
            // Fixed text that fills {0} in every timeout and unexpected-reply message this class
            // builds.
            get { return "OVA"; }
        }

        /// <summary>
        /// Always reports OVA100 once initialized; the instrument is not queried for its model.
        /// </summary>
        public EOVAModel Model
        {
            get
            {
                this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return EOVAModel.OVA100;
            }
        }

        public IReadOnlyList<Modular.Modules.Attenuation.IAttenuatorModule> Modules
        {
            get
            {
                this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                // Returns the field itself. A refresh assigns a new list, so a caller holding the
                // previous reference keeps seeing the old modules.
                return this.modules;
            }
        }

        /// <summary>
        /// Explicit implementation so callers holding the general module-controller interface see
        /// the same list typed as plain modules.
        /// </summary>
        IReadOnlyList<Modular.Modules.IModule> IModuleController.Modules
        {
            get
            {
                // Same list object as Modules, so both views change together when a refresh
                // replaces the field.
                this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return this.modules;
            }
        }

        /// <summary>
        /// Counts the cached list from the last refresh, not the instrument, so a module plugged in
        /// later is not seen until Refresh runs.
        /// </summary>
        public int NumberOfModules
        {
            get
            {
                this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                // Goes through the Modules property. LINQ Count() on a List reads its Count
                // directly, so this costs no enumeration.
                return this.Modules.Count();
            }
        }

        [GenerateSyncMethod]
        public override async Task InitializeAsync()
        {
            // Initialization may take longer than normal commands, so a 2500 timeout is applied
            // and the finally block restores the usual one whether or not the refresh succeeds.
            this.timeoutConfigurer.ConfigureInitiailizationTimeout((int)ETimeout.Initialization_2_5s);
            // If base initialization fails, the timeout is restored here, because the finally
            // below covers only the refresh. IsInitialized is never set on that path.
            try { await base.InitializeAsync(); }
            catch (Exception) { this.timeoutConfigurer.RestoreTimeout(); throw; }
            // Set before refreshing because RefreshAsync throws while uninitialized; if the
            // refresh fails the flag is cleared again so the device never looks ready with a
            // partial module list.
            this.IsInitialized = true;
            // The refresh also runs under the longer timeout, since RestoreTimeout happens only in
            // the finally after it.
            try { await this.RefreshAsync(); }
            catch (Exception) { this.IsInitialized = false; throw; }
            finally { this.timeoutConfigurer.RestoreTimeout(); }
        }

        /// <summary>
        /// Only forwards to the base; the cached module list is not cleared here.
        /// </summary>
        public override void Uninitialize() => base.Uninitialize();

        [GenerateSyncMethod]
        public override async Task RefreshAsync()
        {
            // Created before the initialized check, which is harmless because the factory only
            // holds the catalog provider.
            var moduleFactory = new ModuleFactory(this.catalogProvider);
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Replaces the field before querying, so a failure part way through leaves only the
            // modules read so far.
            this.modules = new List<Modular.Modules.Attenuation.IAttenuatorModule>();
            string response;
            // A count of zero leaves an empty list and sends no module queries.
            var numberOfModules = await this.moduleControllerDelegate.GetNumberOfModulesAsync();
            // Slots are numbered from 0, so a count of 3 sends :MOD0, :MOD1 and :MOD2 queries in
            // that order.
            for (int i = 0; i < numberOfModules; i++)
            {
                // Each module's INFO reply is handed to the factory, which decides the module type
                // and settings from it.
                response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                    this, 
                    $":MOD{i}:INFO?{Environment.NewLine}", 
                    this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} information.", this.Name, i));
                // Each module gets this device and the same connection, so its own attenuation and
                // beam-block commands travel over this link.
                this.modules.Add(moduleFactory.CreateOVAModule(this, i, response, this.connection));
            }
            this.IsInitialized = true;
        }

        [GenerateSyncMethod]
        public async Task ChangeAllModuleAttenuationsAsync(double attenuation, CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Every module is checked before anything is sent, so one out-of-range module stops
            // the command and leaves all modules unchanged. With an empty list no check runs and
            // the command is still sent.
            foreach (var module in this.Modules)
            {
                this.deviceExceptionDelegate.ThrowExceptionIfModuleAttenuationOutOfRange(module, attenuation);
            }

            // The trailing *OPC? makes the instrument answer "1" once the command is accepted;
            // anything else is treated as a failure.
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                this, 
                string.Create(CultureInfo.InvariantCulture, $":Input:Attenuation:All {attenuation};*OPC?{Environment.NewLine}"),
                this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out changing all module attenuations.", this.Name), 
                cancellationToken);
            // A reply that is not an integer is reported with the raw text, while a wrong integer
            // is reported with the parsed number.
            if (!int.TryParse(response, out var result))
            {
                throw new UnexpectedDeviceResponseException(
                    this, 
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing all module attenuations. Expected: 1. Received: {1}.", this.Name, response));
            }

            // For example, reply "0" parses to 0 and throws here, while a reply such as "OK"
            // already failed parsing above.
            if (result != 1)
            {
                throw new UnexpectedDeviceResponseException(
                    this, 
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing all module attenuations. Expected: 1. Received: {1}.", this.Name, result));
            }

            // An accepted reply alone is not taken as completion; this waits until the instrument
            // reports the operation done before returning.
            await this.waitForOperationCompleteDelegate.WaitForOperationCompleteAsync(cancellationToken);
        }

        [GenerateSyncMethod]
        public Task<double> GetModuleAttenuationAsync(int moduleIndex, CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            // The module object sends its own query; this method adds only the initialization and
            // index checks.
            return this.Modules[moduleIndex].GetAttenuationAsync(cancellationToken);
        }

        [GenerateSyncMethod]
        public Task ChangeModuleAttenuationAsync(int moduleIndex, double attenuation, CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            // This method checks only initialization and index; any attenuation range check
            // belongs to the module's ChangeAttenuationAsync.
            return this.Modules[moduleIndex].ChangeAttenuationAsync(attenuation, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task SetModuleCalibrationAsync(int moduleIndex, int index, int value, CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfModuleOutOfRange(moduleIndex);

            // Unlike the forwarding calls, calibration is sent from here with moduleIndex in the
            // CAL prefix. Module 2 with index 5 and value 100 sends "CAL2:SET 5,100;*OPC?".
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                this, 
                $"CAL{moduleIndex}:SET {index},{value};*OPC?{Environment.NewLine}",
                this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting module {1} calibration factor.", this.Name, moduleIndex), 
                cancellationToken);
            // int.TryParse with default styles accepts surrounding whitespace, so a reply such as
            // " 1 " still counts as success.
            if (!int.TryParse(response, out var result))
            {
                throw new UnexpectedDeviceResponseException(
                    this,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} attenuation. Expected: 1. Received: {2}.", this.Name, moduleIndex, response));
            }

            if (result != 1)
            {
                throw new UnexpectedDeviceResponseException(
                    this, 
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} attenuation. Expected: 1. Received: {2}.", this.Name, moduleIndex, result));
            }

            await this.waitForOperationCompleteDelegate.WaitForOperationCompleteAsync(cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task MoveModuleStepAsync(int moduleIndex, int step, CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfModuleOutOfRange(moduleIndex);

            // Step moves use an IN prefix rather than MOD or CAL; step 10 on module 0 sends
            // "IN0:STEP 10;*OPC?".
            var response = await this.connection.QueryOrThrowDeviceTimeoutExceptionAsync(
                this, 
                $"IN{moduleIndex}:STEP {step};*OPC?{Environment.NewLine}",
                this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out moving module {1} step positon.", this.Name, moduleIndex), 
                cancellationToken);
            if (!int.TryParse(response, out var result))
            {
                throw new UnexpectedDeviceResponseException(
                    this,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} common channel. Expected: 1. Received: {2}.", this.Name, moduleIndex, response));
            }

            if (result != 1)
            {
                throw new UnexpectedDeviceResponseException(
                    this, 
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} common channel. Expected: 1. Received: {2}.", this.Name, moduleIndex, result));
            }

            // Same completion wait as the other commands, and it observes the caller's token.
            await this.waitForOperationCompleteDelegate.WaitForOperationCompleteAsync(cancellationToken);
        }

        [GenerateSyncMethod]
        public Task SetModuleBeamBlockStateAsync(int moduleIndex, EBeamBlockState beamBlockState, CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            // Beam-block state is handled entirely by the module object, with no "*OPC?" check
            // made here.
            return this.Modules[moduleIndex].SetBeamBlockStateAsync(beamBlockState, cancellationToken);
        }

        [GenerateSyncMethod]
        public Task<EBeamBlockState> GetModuleBeamBlockStateAsync(int moduleIndex, CancellationToken cancellationToken = default)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            return this.Modules[moduleIndex].GetBeamBlockStateAsync(cancellationToken);
        }

        /// <summary>
        /// Blocking twin of InitializeAsync with the same timeout handling and rollback of
        /// IsInitialized on failure.
        /// </summary>
        public override void Initialize()
        {
            this.timeoutConfigurer.ConfigureInitiailizationTimeout((int)ETimeout.Initialization_2_5s);
            try { base.Initialize(); }
            catch (Exception) { this.timeoutConfigurer.RestoreTimeout(); throw; }
            this.IsInitialized = true;
            try { this.Refresh(); }
            catch (Exception) { this.IsInitialized = false; throw; }
            finally { this.timeoutConfigurer.RestoreTimeout(); }
        }

        /// <summary>
        /// Blocking twin of RefreshAsync; keep the query text and module order identical so both
        /// build the same list.
        /// </summary>
        public override void Refresh()
        {
            string response;
            var moduleFactory = new ModuleFactory(this.catalogProvider);
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.modules = new List<Modular.Modules.Attenuation.IAttenuatorModule>();
            // Uses the blocking count query, so this path makes no async calls at all.
            var numberOfModules = this.moduleControllerDelegate.GetNumberOfModules();
            for (int i = 0; i < numberOfModules; i++)
            {
                response = this.connection.QueryOrThrowDeviceTimeoutException(
                    this, 
                    $":MOD{i}:INFO?{Environment.NewLine}", 
                    this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving module {1} information.", this.Name, i));
                this.modules.Add(moduleFactory.CreateOVAModule(this, i, response, this.connection));
            }
            this.IsInitialized = true;
        }

        /// <summary>
        /// Same all-or-nothing range check and "1" reply rule as ChangeAllModuleAttenuationsAsync,
        /// without cancellation.
        /// </summary>
        public void ChangeAllModuleAttenuations(double attenuation)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            foreach (var module in this.Modules)
            {
                this.deviceExceptionDelegate.ThrowExceptionIfModuleAttenuationOutOfRange(module, attenuation);
            }

            // No cancellation token here, so the call ends only when a reply arrives or the
            // connection times out.
            var response = this.connection.QueryOrThrowDeviceTimeoutException(
                this, 
                string.Create(CultureInfo.InvariantCulture, $":Input:Attenuation:All {attenuation};*OPC?{Environment.NewLine}"),
                this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out changing all module attenuations.", this.Name));
            if (!int.TryParse(response, out var result))
            {
                throw new UnexpectedDeviceResponseException(
                    this, 
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing all module attenuations. Expected: 1. Received: {1}.", this.Name, response));
            }

            if (result != 1)
            {
                throw new UnexpectedDeviceResponseException(
                    this, 
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing all module attenuations. Expected: 1. Received: {1}.", this.Name, result));
            }

            // Blocking wait: the calling thread is held until the instrument reports completion.
            this.waitForOperationCompleteDelegate.WaitForOperationComplete();
        }

        public double GetModuleAttenuation(int moduleIndex)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            // Returns the value the module reads, unchanged.
            return this.Modules[moduleIndex].GetAttenuation();
        }

        public void ChangeModuleAttenuation(int moduleIndex, double attenuation)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            this.Modules[moduleIndex].ChangeAttenuation(attenuation);
        }

        public void SetModuleCalibration(int moduleIndex, int index, int value)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfModuleOutOfRange(moduleIndex);

            // Same command text as SetModuleCalibrationAsync, so both paths write the same
            // calibration entry for a given index and value.
            var response = this.connection.QueryOrThrowDeviceTimeoutException(
                this, 
                $"CAL{moduleIndex}:SET {index},{value};*OPC?{Environment.NewLine}",
                this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out setting module {1} calibration factor.", this.Name, moduleIndex));
            if (!int.TryParse(response, out var result))
            {
                throw new UnexpectedDeviceResponseException(
                    this,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} attenuation. Expected: 1. Received: {2}.", this.Name, moduleIndex, response));
            }

            if (result != 1)
            {
                throw new UnexpectedDeviceResponseException(
                    this, 
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} attenuation. Expected: 1. Received: {2}.", this.Name, moduleIndex, result));
            }

            this.waitForOperationCompleteDelegate.WaitForOperationComplete();
        }

        public void MoveModuleStep(int moduleIndex, int step)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfModuleOutOfRange(moduleIndex);

            // Reply parsing and message text match MoveModuleStepAsync, so both paths report
            // failures identically.
            var response = this.connection.QueryOrThrowDeviceTimeoutException(
                this, 
                $"IN{moduleIndex}:STEP {step};*OPC?{Environment.NewLine}",
                this.catalogProvider.CurrentCatalog.GetString("{0} connection timed out moving module {1} step positon.", this.Name, moduleIndex));
            if (!int.TryParse(response, out var result))
            {
                throw new UnexpectedDeviceResponseException(
                    this,
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} common channel. Expected: 1. Received: {2}.", this.Name, moduleIndex, response));
            }

            if (result != 1)
            {
                throw new UnexpectedDeviceResponseException(
                    this, 
                    this.catalogProvider.CurrentCatalog.GetString("Unexpected {0} response changing module {1} common channel. Expected: 1. Received: {2}.", this.Name, moduleIndex, result));
            }

            this.waitForOperationCompleteDelegate.WaitForOperationComplete();
        }

        public void SetModuleBeamBlockState(int moduleIndex, EBeamBlockState beamBlockState)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            // As in the async pair, the module object does the work; only the two guards run here.
            this.Modules[moduleIndex].SetBeamBlockState(beamBlockState);
        }

        public EBeamBlockState GetModuleBeamBlockState(int moduleIndex)
        {
            this.deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            this.deviceExceptionDelegate.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            // Guards run first, so an out-of-range index throws before the module list is indexed.
            return this.Modules[moduleIndex].GetBeamBlockState();
        }
    }
}
