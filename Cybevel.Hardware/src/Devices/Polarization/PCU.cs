/*
 * Drives a polarization-control unit that can include a switch module. Initialization widens the
 * connection timeout, runs the base handshake, marks the device initialized, then refreshes, and
 * restores the timeout whether the refresh succeeds or fails. Refresh asks the device how many
 * modules it has, fetches them, and from that list rebuilds the polarization, switch and input
 * delegates along with the switch list and input count. Each polarization, switch and input
 * operation first checks initialization, then forwards to the delegate built by the latest
 * refresh. Sync and async paths repeat the same logic, so a change to one must be mirrored in the
 * other.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Devices.Modular.Modules.Polarization;
using Cybevel.Hardware.Devices.Modular.Modules.Switching;
using Cybevel.Hardware.Devices.Switching;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarization
{
    [GenerateSyncMethods]
    public class PCU : CybevelDevice, IPCU
    {
        /// <summary>
        /// Set only by refresh: the switch module's channel count, or 1 when the unit has no switch
        /// module.
        /// </summary>
        private int numberOfInputs;
        /// <summary>
        /// Replaced with a new list on each refresh rather than edited in place; it stays empty
        /// until the first refresh.
        /// </summary>
        private List<DeviceSwitch> switches;
        /// <summary>
        /// Built from Name and shared by both module delegates below, so module counting and module
        /// fetching use the same proxy.
        /// </summary>
        private readonly ModuleControllerProxy moduleControllerProxy;
        private readonly ModuleControllerDelegate moduleControllerDelegate;
        private readonly GetModulesDelegate getModulesDelegate;
        /// <summary>
        /// This delegate and the next two stay null until the first refresh and are rebuilt on
        /// every later refresh.
        /// </summary>
        private PolarizationControllerDelegate polarizationControllerDelegate;
        private SwitchControllerDelegate switchControllerDelegate;
        /// <summary>
        /// Stays null when no switch module was found; the input-channel methods treat null as a
        /// unit with a single input.
        /// </summary>
        private DeviceWithInputsDelegate deviceWithInputsDelegate;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        /// <summary>
        /// Widens the connection timeout during initialization and restores it afterwards; both
        /// initialize methods pair these calls on every exit path.
        /// </summary>
        private readonly InitializationTimeoutConfigurer timeoutConfigurer;

        internal PCU(IConnection connection, string serialNumber, ICatalogProvider catalogProvider, Version firmwareVersion = null) :
            base(connection, serialNumber, firmwareVersion, catalogProvider)
        {
            moduleControllerProxy = new ModuleControllerProxy(Name);
            moduleControllerDelegate = new ModuleControllerDelegate(moduleControllerProxy, connection, catalogProvider);
            getModulesDelegate = new GetModulesDelegate(moduleControllerProxy, connection, catalogProvider);
            deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
            timeoutConfigurer = new InitializationTimeoutConfigurer(connection);
            switches = new List<DeviceSwitch>();
        }
        public override string Name => "PCU";
        /// <summary>
        /// Checks initialization, then returns the same model value every time.
        /// </summary>
        public EPCUModel Model
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return EPCUModel.PCU200;
            }
        }
        public int NumberOfInputs
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return numberOfInputs;
            }
            private set => numberOfInputs = value;
        }
        public List<DeviceSwitch> Switches
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return switches;
            }
            private set => switches = value;
        }
        [GenerateSyncMethod]
        public override async Task InitializeAsync()
        {
            // The longer timeout must be in place before the base handshake so that the handshake
            // runs under it. If the handshake fails, the timeout is restored here because the
            // finally block below is never reached.
            timeoutConfigurer.ConfigureInitiailizationTimeout((int)ETimeout.Initialization_2_5s);
            try
            {
                await base.InitializeAsync();
            }
            catch (Exception)
            {
                timeoutConfigurer.RestoreTimeout();
                throw;
            }
            // Set before refreshing because RefreshAsync rejects an uninitialized device; it is
            // cleared again if the refresh throws, so a failed initialization leaves the device
            // uninitialized.
            IsInitialized = true;
            try
            {
                await RefreshAsync();
            }
            catch (Exception)
            {
                IsInitialized = false;
                throw;
            }
            finally
            {
                timeoutConfigurer.RestoreTimeout();
            }
        }

        /// <summary>
        /// Adds nothing to the base behaviour; the delegates and switch list from the last refresh
        /// are left in place.
        /// </summary>
        public override void Uninitialize() => base.Uninitialize();

        [GenerateSyncMethod]
        public override async Task RefreshAsync()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // The module count must be known first because the module fetch is sized by it.
            var numberOfModules = await moduleControllerDelegate.GetNumberOfModulesAsync();
            var modules = await getModulesDelegate.GetModulesAsync(numberOfModules);

            // Single throws if the device reports no polarization module or more than one, which
            // makes the refresh fail; during initialization that also clears IsInitialized.
            var polarizationModule = modules.OfType<IPolarizationControllerModule>().Single();
            polarizationControllerDelegate = new PolarizationControllerDelegate(this, polarizationModule.Index, connection, true, true, catalogProvider);

            // Gives null when there is no switch module, but still throws if there is more than
            // one.
            var switchModule = modules.OfType<ISwitchModule>().SingleOrDefault();
            if (switchModule != null)
            {
                // The switch and input delegates share one command prefix, so the input channel
                // and the switch channel drive the same route; a switch module at index 2 gives
                // ":ROUTE2:CHAN".
                switchControllerDelegate = new SwitchControllerDelegate(this, connection, -1, string.Empty, $":ROUTE{switchModule.Index}:CHAN", true, catalogProvider);
                deviceWithInputsDelegate = new DeviceWithInputsDelegate(this, connection, $":ROUTE{switchModule.Index}:CHAN", catalogProvider);

                // One switch entry whose channel count doubles as the input count; a switch module
                // with 4 channels gives NumberOfInputs 4.
                Switches = new List<DeviceSwitch>
                {
                    new DeviceSwitch(switchModule.Index, switchModule.NumberOfChannels)
                };
                NumberOfInputs = switchModule.NumberOfChannels;
            }
            else
            {
                // Without a switch module the switch delegate gets an empty prefix, and the input
                // count is fixed at 1.
                switchControllerDelegate = new SwitchControllerDelegate(this, connection, -1, string.Empty, string.Empty, true, catalogProvider);
                deviceWithInputsDelegate = null;
                Switches = new List<DeviceSwitch>();
                NumberOfInputs = 1;
            }

            IsInitialized = true;
        }

        /// <summary>
        /// Like every operation down to ChangeInputChannelAsync, this passes the cancellation token
        /// straight through to the delegate built by the most recent refresh.
        /// </summary>
        [GenerateSyncMethod]
        public Task<EPolarizationState> GetPolarizationStateAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return polarizationControllerDelegate.GetPolarizationStateAsync(cancellationToken);
        }

        [GenerateSyncMethod]
        public Task SetPolarizationStateAsync(EPolarizationState polarizationState, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return polarizationControllerDelegate.SetPolarizationStateAsync(polarizationState, cancellationToken);
        }

        [GenerateSyncMethod]
        public Task<double> GetWaveplatePositionAsync(int waveplateIndex, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return polarizationControllerDelegate.GetWaveplatePositionAsync(waveplateIndex, cancellationToken);
        }

        [GenerateSyncMethod]
        public Task SetWaveplatePositionAsync(int waveplateIndex, double position, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return polarizationControllerDelegate.SetWaveplatePositionAsync(waveplateIndex, position, cancellationToken);
        }

        [GenerateSyncMethod]
        public Task<int> GetSwitchChannelAsync(int switchIndex, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return switchControllerDelegate.GetSwitchChannelAsync(switchIndex, cancellationToken);
        }

        [GenerateSyncMethod]
        public Task ChangeSwitchChannelAsync(int switchIndex, int channel, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return switchControllerDelegate.ChangeSwitchChannelAsync(switchIndex, channel, cancellationToken);
        }

        [GenerateSyncMethod]
        public Task ChangeMultipleSwitchesChannelsAsync(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return switchControllerDelegate.ChangeMultipleSwitchesChannelsAsync(deviceSwitchesAndChannels, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<int> GetInputChannelAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // A unit with no switch module has one fixed input, so the answer is 1 without
            // querying the device.
            if (deviceWithInputsDelegate == null)
            {
                return 1;
            }

            return await deviceWithInputsDelegate.GetInputChannelAsync(cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task ChangeInputChannelAsync(int input, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Range validation runs before the single-input shortcut, so an invalid input still
            // throws on a unit without a switch module.
            deviceExceptionDelegate.ThrowExceptionIfInputChannelOutOfRange(input);
            if (deviceWithInputsDelegate == null)
            {
                // With a single fixed input there is nothing to switch, so a valid request returns
                // without sending anything.
                return;
            }

            await deviceWithInputsDelegate.ChangeInputChannelAsync(input, cancellationToken);
        }

        /// <summary>
        /// Blocking counterpart of InitializeAsync, with the same timeout handling and the same
        /// order of IsInitialized changes.
        /// </summary>
        public override void Initialize()
        {
            timeoutConfigurer.ConfigureInitiailizationTimeout((int)ETimeout.Initialization_2_5s);
            try
            {
                base.Initialize();
            }
            catch (Exception)
            {
                timeoutConfigurer.RestoreTimeout();
                throw;
            }
            IsInitialized = true;
            try
            {
                Refresh();
            }
            catch (Exception)
            {
                IsInitialized = false;
                throw;
            }
            finally
            {
                timeoutConfigurer.RestoreTimeout();
            }
        }

        /// <summary>
        /// Repeats the module discovery of RefreshAsync using blocking calls; the polarization
        /// module rule (exactly one) and the switch module rule (zero or one) apply here too.
        /// </summary>
        public override void Refresh()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            var numberOfModules = moduleControllerDelegate.GetNumberOfModules();
            var modules = getModulesDelegate.GetModules(numberOfModules);

            var polarizationModule = modules.OfType<IPolarizationControllerModule>().Single();
            polarizationControllerDelegate = new PolarizationControllerDelegate(this, polarizationModule.Index, connection, true, true, catalogProvider);

            var switchModule = modules.OfType<ISwitchModule>().SingleOrDefault();
            if (switchModule != null)
            {
                switchControllerDelegate = new SwitchControllerDelegate(this, connection, -1, string.Empty, $":ROUTE{switchModule.Index}:CHAN", true, catalogProvider);
                deviceWithInputsDelegate = new DeviceWithInputsDelegate(this, connection, $":ROUTE{switchModule.Index}:CHAN", catalogProvider);

                Switches = new List<DeviceSwitch>
                {
                    new DeviceSwitch(switchModule.Index, switchModule.NumberOfChannels)
                };
                NumberOfInputs = switchModule.NumberOfChannels;
            }
            else
            {
                switchControllerDelegate = new SwitchControllerDelegate(this, connection, -1, string.Empty, string.Empty, true, catalogProvider);
                deviceWithInputsDelegate = null;
                Switches = new List<DeviceSwitch>();
                NumberOfInputs = 1;
            }

            IsInitialized = true;
        }

        /// <summary>
        /// The blocking wrappers from here to the end each check initialization and then call the
        /// matching delegate method.
        /// </summary>
        public EPolarizationState GetPolarizationState()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return polarizationControllerDelegate.GetPolarizationState();
        }

        public void SetPolarizationState(EPolarizationState polarizationState)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            polarizationControllerDelegate.SetPolarizationState(polarizationState);
        }

        public double GetWaveplatePosition(int waveplateIndex)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return polarizationControllerDelegate.GetWaveplatePosition(waveplateIndex);
        }

        public void SetWaveplatePosition(int waveplateIndex, double position)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            polarizationControllerDelegate.SetWaveplatePosition(waveplateIndex, position);
        }

        public int GetSwitchChannel(int switchIndex)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return switchControllerDelegate.GetSwitchChannel(switchIndex);
        }

        public void ChangeSwitchChannel(int switchIndex, int channel)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            switchControllerDelegate.ChangeSwitchChannel(switchIndex, channel);
        }

        public void ChangeMultipleSwitchesChannels(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            switchControllerDelegate.ChangeMultipleSwitchesChannels(deviceSwitchesAndChannels);
        }

        public int GetInputChannel()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Same single-input shortcut as the async version: without a switch module the input
            // is reported as 1.
            if (deviceWithInputsDelegate == null)
            {
                return 1;
            }

            return deviceWithInputsDelegate.GetInputChannel();
        }

        public void ChangeInputChannel(int input)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Checked before the null test, just as in ChangeInputChannelAsync.
            deviceExceptionDelegate.ThrowExceptionIfInputChannelOutOfRange(input);
            if (deviceWithInputsDelegate == null)
            {
                return;
            }

            deviceWithInputsDelegate.ChangeInputChannel(input);
        }
    }
}
