/*
 * Simulates the PCU polarization controller in memory so IPCU callers can run without an
 * instrument. The constructor checks the input count, builds one DeviceSwitch with index 1 sized
 * to that count, creates the simulated switch and polarization delegates, and then clears
 * creatingDevice. Polarization and switch calls go straight to those delegates. Input-channel
 * calls check initialization and range here, then act on switch 1, so ChangeInputChannel(2) is
 * later read back as channel 2 by GetSwitchChannel(1). Each async member has a synchronous
 * counterpart with the same routing.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Switching;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarization
{
    /// <summary>
    /// Simulated PCU for running without hardware. It always exposes a single switch with index 1
    /// whose channels stand in for the inputs.
    /// </summary>
    [GenerateSyncMethods]
    public class SimulatedPCU : SimulatedCybevelDevice, IPCU
    {
        /// <summary>
        /// Set only in the constructor; nothing in this class recomputes it later.
        /// </summary>
        private int numberOfInputs;
        /// <summary>
        /// Holds the single switch built in the constructor, and nothing here replaces it
        /// afterwards.
        /// </summary>
        private List<DeviceSwitch> switches;
        private readonly SimulatedSwitchControllerDelegate simulatedSwitchControllerDelegate;
        private readonly SimulatedPolarizationControllerDelegate simulatedPolarizationControllerDelegate;
        /// <summary>
        /// Created before anything else in the constructor, so the getters and input members can
        /// use it as soon as they run.
        /// </summary>
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;

        /// <summary>
        /// The count sizes both NumberOfInputs and switch 1; a count of 4 gives DeviceSwitch(1, 4)
        /// and accepts inputs in the range that the exception delegate derives from 4.
        /// </summary>
        internal SimulatedPCU(string serialNumber, int numberOfInputs, ICatalogProvider catalogProvider, Version firmwareVersion = null) :
            base(serialNumber, catalogProvider, firmwareVersion)
        {
            deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
            // At least one input is required, because the simulated switch and the input range are
            // both sized from this count.
            if (numberOfInputs < 1)
            {
                // Thrown before NumberOfInputs, Switches or either simulated delegate is assigned;
                // a count of 0 fills the placeholder with 0.
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid number of inputs. The simulated PCU must have 1 or more inputs. Number of inputs: {0}.", numberOfInputs));
            }
            NumberOfInputs = numberOfInputs;
            // Index 1 is the switch that every input-channel member addresses below, so the index
            // here and those literal 1s must change together.
            Switches = new List<DeviceSwitch>
            {
                new DeviceSwitch(1, numberOfInputs)
            };
            // The switch delegate reads Switches, so it is created after them.
            simulatedSwitchControllerDelegate = new SimulatedSwitchControllerDelegate(this, catalogProvider);
            // Created after the switch delegate, so by the time creatingDevice is cleared both
            // delegates exist.
            simulatedPolarizationControllerDelegate = new SimulatedPolarizationControllerDelegate(this, catalogProvider);
            // Clearing the flag re-enables the uninitialized checks in NumberOfInputs and
            // Switches. The flag lets those getters be read while the constructor is still
            // building the device.
            creatingDevice = false;
        }
        public override string Name => "PCU";
        /// <summary>
        /// Unlike NumberOfInputs and Switches, this getter always performs the check, even while
        /// creatingDevice is set, and it always reports PCU200.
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
                // With creatingDevice set, the value is returned without the check; after
                // construction an uninitialized device throws here.
                if (!creatingDevice)
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                }
                return numberOfInputs;
            }
            private set => numberOfInputs = value;
        }
        public List<DeviceSwitch> Switches
        {
            get
            {
                // Uses the same creatingDevice rule as NumberOfInputs, so the switch delegate can
                // read the list during construction.
                if (!creatingDevice)
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                }
                return switches;
            }
            private set => switches = value;
        }

        /// <summary>
        /// These polarization and switch members do no initialization check of their own here; any
        /// check is left to the simulated delegates.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<EPolarizationState> GetPolarizationStateAsync(CancellationToken cancellationToken = default) => await simulatedPolarizationControllerDelegate.GetPolarizationStateAsync(cancellationToken);

        [GenerateSyncMethod]
        public async Task SetPolarizationStateAsync(EPolarizationState polarizationState, CancellationToken cancellationToken = default) => await simulatedPolarizationControllerDelegate.SetPolarizationStateAsync(polarizationState, cancellationToken);

        [GenerateSyncMethod]
        public async Task<double> GetWaveplatePositionAsync(int waveplateIndex, CancellationToken cancellationToken = default) => await simulatedPolarizationControllerDelegate.GetWaveplatePositionAsync(waveplateIndex, cancellationToken);

        [GenerateSyncMethod]
        public async Task SetWaveplatePositionAsync(int waveplateIndex, double position, CancellationToken cancellationToken = default) => await simulatedPolarizationControllerDelegate.SetWaveplatePositionAsync(waveplateIndex, position, cancellationToken);

        [GenerateSyncMethod]
        public async Task<int> GetSwitchChannelAsync(int switchIndex, CancellationToken cancellationToken = default) => await simulatedSwitchControllerDelegate.GetSwitchChannelAsync(switchIndex, cancellationToken);

        [GenerateSyncMethod]
        public async Task ChangeSwitchChannelAsync(int switchIndex, int channel, CancellationToken cancellationToken = default) => await simulatedSwitchControllerDelegate.ChangeSwitchChannelAsync(switchIndex, channel, cancellationToken);

        [GenerateSyncMethod]
        public async Task ChangeMultipleSwitchesChannelsAsync(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels, CancellationToken cancellationToken = default) => await simulatedSwitchControllerDelegate.ChangeMultipleSwitchesChannelsAsync(deviceSwitchesAndChannels, cancellationToken);

        [GenerateSyncMethod]
        public async Task<int> GetInputChannelAsync(CancellationToken cancellationToken = default)
        {
            // This member checks initialization itself, while GetSwitchChannelAsync leaves any
            // check to the delegate.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // The input channel is read from simulated switch 1, so input selection and switch 1
            // share one state.
            return await simulatedSwitchControllerDelegate.GetSwitchChannelAsync(1, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task ChangeInputChannelAsync(int input, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Checked against NumberOfInputs, which equals the channel count of switch 1, so the
            // switch call below receives only inputs that pass this check.
            deviceExceptionDelegate.ThrowExceptionIfInputChannelOutOfRange(input);
            // Forwards the same number unchanged, so input n is switch 1 channel n.
            await simulatedSwitchControllerDelegate.ChangeSwitchChannelAsync(1, input, cancellationToken);
        }

        /// <summary>
        /// The synchronous forwards below follow their async counterparts and add no initialization
        /// check of their own.
        /// </summary>
        public EPolarizationState GetPolarizationState() => simulatedPolarizationControllerDelegate.GetPolarizationState();

        public void SetPolarizationState(EPolarizationState polarizationState) => simulatedPolarizationControllerDelegate.SetPolarizationState(polarizationState);

        public double GetWaveplatePosition(int waveplateIndex) => simulatedPolarizationControllerDelegate.GetWaveplatePosition(waveplateIndex);

        public void SetWaveplatePosition(int waveplateIndex, double position) => simulatedPolarizationControllerDelegate.SetWaveplatePosition(waveplateIndex, position);

        public int GetSwitchChannel(int switchIndex) => simulatedSwitchControllerDelegate.GetSwitchChannel(switchIndex);

        public void ChangeSwitchChannel(int switchIndex, int channel) => simulatedSwitchControllerDelegate.ChangeSwitchChannel(switchIndex, channel);

        public void ChangeMultipleSwitchesChannels(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels) => simulatedSwitchControllerDelegate.ChangeMultipleSwitchesChannels(deviceSwitchesAndChannels);

        /// <summary>
        /// Mirrors GetInputChannelAsync: it checks first and then reads switch 1.
        /// </summary>
        public int GetInputChannel()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return simulatedSwitchControllerDelegate.GetSwitchChannel(1);
        }

        public void ChangeInputChannel(int input)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // The range check runs before the switch change, so an out-of-range input leaves
            // switch 1 unchanged.
            deviceExceptionDelegate.ThrowExceptionIfInputChannelOutOfRange(input);
            simulatedSwitchControllerDelegate.ChangeSwitchChannel(1, input);
        }
    }
}
