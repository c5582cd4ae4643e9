/*
 * A simulated switch device built entirely from supplied module information, with no connection.
 * The constructor turns each SimulatedSwitchModuleInformation into a simulated module through
 * SimulatedModuleFactory, numbering the modules from 0 in enumeration order. Members follow the
 * same pattern as the real device: an initialization check through deviceExceptionDelegate, an
 * index check for per-module calls, then a hand-off to the module. Changing all channels is done
 * here by changing each module in turn instead of by one device command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Devices.Modular.Modules.Switching;

namespace Cybevel.Hardware.Devices.Switching
{
    /// <summary>
    /// A simulated Cybevel OSX device.
    /// </summary>
    [GenerateSyncMethods]
    public partial class SimulatedOSX : SimulatedCybevelDevice, IOSX
    {
        /// <summary>
        /// Fixed at construction; unlike the real device, the list is never rebuilt.
        /// </summary>
        private readonly List<ISwitchModule> modules;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimulatedOSX"/> class.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="modulesInformation">The <see cref="IEnumerable{SimulatedSwitchModuleInformation}"/>.</param>
        /// <param name="catalogProvider">The <see cref="ICatalogProvider"/>.</param>
        /// <param name="moduleFactory">The <see cref="SimulatedModuleFactory"/>.</param>
        /// <param name="firmwareVersion">The <see cref="Version"/> of the simulated OSX firmware.</param>
        internal SimulatedOSX(
            string serialNumber,
            IEnumerable<SimulatedSwitchModuleInformation> modulesInformation,
            ICatalogProvider catalogProvider,
            SimulatedModuleFactory moduleFactory,
            Version? firmwareVersion = null
        ) : base(serialNumber, catalogProvider, firmwareVersion)
        {
            int index = 0;
            // An empty sequence is rejected; the sequence is enumerated again by the message and
            // by the loop, so it must yield the same items on each pass to be counted and built
            // consistently.
            if(modulesInformation.Count() < 1)
            {
                throw new ArgumentException(
                    catalogProvider.CurrentCatalog.GetString(
                        "Invalid number of modules. The simulated OSX must have 1 or more modules. Number of modules: {0}.",
                        modulesInformation.Count()
                    )
                );
            }
            modules = new List<ISwitchModule>();
            foreach(SimulatedSwitchModuleInformation moduleInformation in modulesInformation)
            {
                // The running index gives each module its position, so the first item becomes
                // module 0, matching the indices accepted by the per-module methods.
                modules.Add(moduleFactory!.CreateSimulatedSwitchModule(this, index, moduleInformation));
                index++;
            }
            // Assigned only after every module is built, so members guarded by it, such as
            // Modules, cannot be used while the factory creates modules.
            deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
        }

        /// <inheritdoc/>
        public IReadOnlyList<ISwitchModule> Modules { get { deviceExceptionDelegate!.ThrowExceptionIfUninitialized(); return modules; } }
        /// <summary>
        /// Explicit IModuleController implementation returning the same list, relying on
        /// IReadOnlyList&lt;T&gt; covariance.
        /// </summary>
        IReadOnlyList<IModule> IModuleController.Modules { get { deviceExceptionDelegate!.ThrowExceptionIfUninitialized(); return modules; } }

        /// <inheritdoc/>
        public int NumberOfModules { get { deviceExceptionDelegate!.ThrowExceptionIfUninitialized(); return Modules.Count(); } }

        /// <inheritdoc/>
        public override string Name => "OSX";

        /// <inheritdoc/>
        public EOSXModel Model { get { deviceExceptionDelegate!.ThrowExceptionIfUninitialized(); return EOSXModel.OSX100; } }

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public async Task ChangeAllModuleChannelsAsync(int channel, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate!.ThrowExceptionIfUninitialized();
            // Computed before the argument checks, and the constructor guarantees at least one
            // module, so Min always has a value.
            int minimumNumberOfChannels = Modules.Min(module => module.NumberOfChannels);
            if(channel < 0)
            {
                throw new ArgumentException(
                    catalogProvider!.CurrentCatalog.GetString("{0} channel out of range. Channel cannot be less than 0. Channel: {1}.", Name, channel)
                );
            }
            // Same rule as the real device: 0 up to and including the smallest module's channel
            // count; with modules of 8 and 4 channels, 4 passes and 5 throws.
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
            // Modules change one at a time in list order, each awaited before the next; if one
            // throws, earlier modules keep the new channel and later ones are untouched.
            foreach(ISwitchModule module in Modules)
            {
                await module.ChangeChannelAsync(channel, cancellationToken);
            }
        }

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public Task ChangeModuleChannelAsync(int moduleIndex, int channel, CancellationToken cancellationToken)
        {
            // The guards throw synchronously, before any task is returned.
            deviceExceptionDelegate!.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate!.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            return Modules[moduleIndex].ChangeChannelAsync(channel, cancellationToken);
        }

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public Task ChangeModuleCommonAsync(int moduleIndex, int common, CancellationToken cancellationToken)
        {
            deviceExceptionDelegate!.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate!.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            return Modules[moduleIndex].ChangeCommonAsync(common, cancellationToken);
        }

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public Task<int> GetModuleChannelAsync(int moduleIndex, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate!.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate!.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            return Modules[moduleIndex].GetChannelAsync(cancellationToken);
        }

        /// <inheritdoc/>
        [GenerateSyncMethod]
        public Task<int> GetModuleCommonAsync(int moduleIndex, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate!.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate!.ThrowExceptionIfModuleOutOfRange(moduleIndex);
            return Modules[moduleIndex].GetCommonAsync(cancellationToken);
        }
    }
}
