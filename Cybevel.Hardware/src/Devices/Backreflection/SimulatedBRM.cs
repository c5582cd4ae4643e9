/*
 * Simulates a backreflection meter that also acts as a power meter, detector device, laser source
 * and switch controller. Each interface call is forwarded to a per-concern delegate object, built
 * with this instance and the catalog provider. The constructor checks the wavelength, detector and
 * switch counts, builds the detector and switch lists, and creates the delegates. It then tells
 * the laser delegate which switch carries the outputs and seeds the ranges the simulated readings
 * come from. Most property getters first call the exception delegate's uninitialized check, so
 * reads fail until the device is initialized; the Switches getter skips that check while
 * creatingDevice is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.InsertionLoss;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;

namespace Cybevel.Hardware.Devices.Backreflection
{
    [GenerateSyncMethods]
    public partial class SimulatedBRM : SimulatedCybevelDevice, IBRM, ISimulatedInsertionLossMeter, ISimulatedBackreflectionMeter
    {
        /// <summary>
        /// The only device state kept directly in this class rather than in a delegate. It starts
        /// false in the constructor and is read and written only by GetILCompensationEnabledAsync
        /// and SetILCompensationEnabledAsync.
        /// </summary>
        private bool ilCompensationEnabled;
        private List<int> wavelengths;
        private int numberOfDetectors;
        private IReadOnlyList<DeviceDetector> detectors;
        private List<DeviceSwitch> switches;
        private int numberOfOutputs;
        private FiberInformation fiber;

        /// <summary>
        /// Each delegate is given this instance and the catalog provider. The class keeps no
        /// measurement, reference, laser or switch state for these concerns itself; it only
        /// forwards calls to these objects.
        /// </summary>
        private readonly SimulatedPowerMeterDelegate simulatedPowerMeterDelegate;
        private readonly SimulatedDetectorDeviceDelegate simulatedDetectorDeviceDelegate;
        private readonly SimulatedLaserSourceDelegate simulatedLaserSourceDelegate;
        private readonly SimulatedSwitchControllerDelegate simulatedSwitchControllerDelegate;
        private readonly SimulatedBackreflectionMeterDelegate simulatedBackreflectionMeterDelegate;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;

        /// <summary>
        /// The order of the steps matters: the lists must exist before the delegates and the output
        /// switch resolver use this instance, and the Configure calls need the delegates. Any
        /// failed check throws an ArgumentException, with its message taken from the current
        /// catalog, before the object is complete.
        /// </summary>
        internal SimulatedBRM(string serialNumber, IEnumerable<int> wavelengths, int numberOfDetectors, IEnumerable<int> switchChannelCounts,
            ICatalogProvider catalogProvider, Version firmwareVersion = null, EFiberType fiberType = EFiberType.Unknown,
            ECoreSize coreSize = ECoreSize.Unknown)
            : base(serialNumber, catalogProvider, firmwareVersion)
        {
            // Accepts 1 to 4 wavelengths. For example, 5 wavelengths throws with the count 5 in
            // the message, and an empty sequence throws with 0.
            if (wavelengths.Count() < 1 || wavelengths.Count() > 4)
            {
                throw new ArgumentException(catalogProvider
                    .CurrentCatalog.GetString(
                        "Invalid number of wavelengths. The simulated BRM must have between 1 and 4 wavelengths. Number of wavelengths: {0}.",
                        wavelengths.Count()));
            }

            // Zero detectors is allowed; the loop below then adds nothing and Detectors is an
            // empty list.
            if (numberOfDetectors < 0)
            {
                throw new ArgumentException(catalogProvider
                    .CurrentCatalog.GetString(
                        "Invalid number of detectors. The simulated BRM must have 0 or more detectors. Number of detectors: {0}.",
                        numberOfDetectors));
            }

            List<DeviceDetector> detectorsList = new List<DeviceDetector>();
            // Detector ids start at 1, so 3 detectors gives ids 1, 2 and 3. Each detector gets the
            // same fixed version.
            for (int simulatedDetector = 1; simulatedDetector <= numberOfDetectors; simulatedDetector++)
            {
                detectorsList.Add(new DeviceDetector(simulatedDetector, new Version("00.28.00")));
            }

            Detectors = detectorsList;

            // Accepts 1 to 3 switch channel counts; the first entry is always the output switch.
            if (switchChannelCounts.Count() < 1 || switchChannelCounts.Count() > 3)
            {
                throw new ArgumentException(catalogProvider
                    .CurrentCatalog.GetString(
                        "Invalid number of switches. The simulated BRM must have between 1 and 3 switches. Number of switches: {0}.",
                        switchChannelCounts.Count()));
            }

            Switches = new List<DeviceSwitch>();
            List<int> switchChannelCountsList = switchChannelCounts.ToList();
            // The output switch (position 0) must have 1 or 2 channels, unlike the other switches,
            // which may have zero.
            if (switchChannelCountsList[0] < 1 || switchChannelCountsList[0] > 2)
            {
                throw new ArgumentException(catalogProvider
                    .CurrentCatalog.GetString(
                        "Invalid switch channel count. The output switch (switch 0) must have between 1 and 2 channels. Number of channels: {0}.",
                        switchChannelCountsList[0]));
            }
            Switches.Add(new DeviceSwitch(0, switchChannelCountsList[0]));
            // Later switches with a channel count of 0 are left out, so a switch's index can
            // differ from its position in Switches. For example, counts [2, 0, 4] produce switch 0
            // at position 0 and switch 2 at position 1.
            for (int switchIdx = 1; switchIdx < switchChannelCounts.Count(); switchIdx++)
            {
                // A negative count throws, naming the offending switch index and its count.
                if (switchChannelCountsList[switchIdx] < 0)
                {
                    throw new ArgumentException(catalogProvider
                        .CurrentCatalog.GetString(
                            "Invalid switch channel count. Switch {0} must have 0 or more channels. Number of channels: {1}.",
                            switchIdx, switchChannelCountsList[switchIdx]));
                }

                if (switchChannelCountsList[switchIdx] > 0)
                {
                    Switches.Add(new DeviceSwitch(switchIdx, switchChannelCountsList[switchIdx]));
                }
            }

            Fiber = new FiberInformation(fiberType, coreSize);
            // Each delegate is built here, after Detectors and Switches are set and before
            // Wavelengths and NumberOfDetectors are assigned.
            simulatedPowerMeterDelegate = new SimulatedPowerMeterDelegate(this, catalogProvider);
            simulatedDetectorDeviceDelegate = new SimulatedDetectorDeviceDelegate(this, catalogProvider);
            simulatedLaserSourceDelegate = new SimulatedLaserSourceDelegate(this, catalogProvider);
            simulatedSwitchControllerDelegate = new SimulatedSwitchControllerDelegate(this, catalogProvider);
            simulatedBackreflectionMeterDelegate = new SimulatedBackreflectionMeterDelegate(this, catalogProvider);
            deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);

            Wavelengths = wavelengths.ToList();
            NumberOfDetectors = numberOfDetectors;

            // creatingDevice is still set at this point, so the Switches getter returns the list
            // without the uninitialized check. The resolved index is used directly as a position
            // in Switches, so it must be a valid list position for the output channel count to be
            // read.
            int outputSwitchIndex = new OutputSwitchIndexResolver().DetermineOuputSwitchIndex(this);
            // The laser delegate keeps this index; output channel changes made through it later
            // refer to this switch.
            simulatedLaserSourceDelegate.SetOutputSwitchIndex(outputSwitchIndex);
            // NumberOfOutputs therefore equals the output switch's channel count, for example 2
            // when the output switch was built with 2 channels.
            NumberOfOutputs = Switches[outputSwitchIndex].NumberOfChannels;

            ilCompensationEnabled = false;

            // Seeds the default ranges the delegates use for simulated values. For example, IL
            // comes from the range 0.0 to 0.15 and BR from -75.0 to -65.0. Callers can change
            // these ranges later through the public Configure methods.
            ConfigureIL(0.0, 0.15);
            ConfigureILReference(2.0, 5.0);
            ConfigurePower(-3.15, -3.00);
            ConfigureMonitorPower(-30.0, -30.0);
            ConfigureBRReference(-36.0, -35.0);
            ConfigureBR(-75.0, -65.0);

            // From here on the Switches getter also requires the device to be initialized, like
            // the other getters.
            creatingDevice = false;
        }

        public override string Name => "BRM";

        /// <summary>
        /// Always reports the BRM100 model once the initialized check passes.
        /// </summary>
        public EBRMModel Model
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return EBRMModel.BRM100;
            }
        }

        public int NumberOfDetectors
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return numberOfDetectors;
            }
            private set => numberOfDetectors = value;
        }

        public IReadOnlyList<DeviceDetector> Detectors
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return detectors;
            }
            private set
            {
                detectors = value;
            }
        }

        /// <summary>
        /// The explicit IDetectorDevice implementation exposes the same list as IModule items. It
        /// goes through the checked getter, so it also throws before initialization.
        /// </summary>
        IReadOnlyList<IModule> IDetectorDevice.Detectors => Detectors;

        public int NumberOfOutputs
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return numberOfOutputs;
            }
            private set => numberOfOutputs = value;
        }

        public List<int> Wavelengths
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return wavelengths;
            }
            private set => wavelengths = value;
        }

        public List<DeviceSwitch> Switches
        {
            get
            {
                // Switches is the only getter that skips the initialized check, and it does so
                // only while creatingDevice is set, which lets construction-time code read the
                // list.
                if (!creatingDevice)
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                }

                return switches;
            }
            private set => switches = value;
        }

        public FiberInformation Fiber
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return fiber;
            }
            private set => fiber = value;
        }

        public bool SupportsTurningOffLaser
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return true;
            }
        }

        /// <summary>
        /// These range properties do no initialized check here; they return whatever the delegates
        /// hold from the constructor or the latest Configure call.
        /// </summary>
        public double BRMin => simulatedBackreflectionMeterDelegate.BRMin;

        public double BRMax => simulatedBackreflectionMeterDelegate.BRMax;

        public double BRReferenceMin => simulatedBackreflectionMeterDelegate.BRReferenceMin;

        public double BRReferenceMax => simulatedBackreflectionMeterDelegate.BRReferenceMax;

        public double PowerMin => simulatedPowerMeterDelegate.PowerMin;

        public double PowerMax => simulatedPowerMeterDelegate.PowerMax;

        public double ILMin => simulatedPowerMeterDelegate.ILMin;

        public double ILMax => simulatedPowerMeterDelegate.ILMax;

        public double ILReferenceMin => simulatedPowerMeterDelegate.ILReferenceMin;

        public double ILReferenceMax => simulatedPowerMeterDelegate.ILReferenceMax;

        public double MonitorPowerMin => simulatedLaserSourceDelegate.MonitorPowerMin;

        public double MonitorPowerMax => simulatedLaserSourceDelegate.MonitorPowerMax;

        /// <summary>
        /// Always true. In this simulation SaveILReferencesAsync only waits and stores nothing.
        /// </summary>
        public bool RequiresILReferenceSave => true;

        /// <summary>
        /// Output changes go through the laser delegate, which was given the output switch index in
        /// the constructor, not through the switch controller delegate.
        /// </summary>
        [GenerateSyncMethod]
        public async Task ChangeOutputChannelAsync(int output, CancellationToken cancellationToken = default)
        {
            await simulatedLaserSourceDelegate.ChangeOutputChannelAsync(output, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task ChangeSwitchChannelAsync(int switchIndex, int channel, CancellationToken cancellationToken = default)
        {
            await simulatedSwitchControllerDelegate.ChangeSwitchChannelAsync(switchIndex, channel, cancellationToken);
        }

        /// <summary>
        /// All pairs are passed together to the switch controller delegate, which decides how they
        /// are applied.
        /// </summary>
        [GenerateSyncMethod]
        public async Task ChangeMultipleSwitchesChannelsAsync(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels, CancellationToken cancellationToken = default)
        {
            await simulatedSwitchControllerDelegate.ChangeMultipleSwitchesChannelsAsync(deviceSwitchesAndChannels, cancellationToken);
        }

        /// <summary>
        /// ConfigureBR and the other Configure methods only replace the min/max ranges held by the
        /// matching delegate. They are also what the constructor calls to seed the defaults.
        /// </summary>
        public void ConfigureBR(double brMin, double brMax)
        {
            simulatedBackreflectionMeterDelegate.ConfigureBR(brMin, brMax);
        }

        public void ConfigureBRReference(double brReferenceMin, double brReferenceMax)
        {
            simulatedBackreflectionMeterDelegate.ConfigureBRReference(brReferenceMin, brReferenceMax);
        }

        public void ConfigureIL(double ilMin, double ilMax)
        {
            simulatedPowerMeterDelegate.ConfigureIL(ilMin, ilMax);
        }

        public void ConfigureILReference(double ilReferenceMin, double ilReferenceMax)
        {
            simulatedPowerMeterDelegate.ConfigureILReference(ilReferenceMin, ilReferenceMax);
        }

        public void ConfigureMonitorPower(double monitorPowerMin, double monitorPowerMax)
        {
            simulatedLaserSourceDelegate.ConfigureMonitorPower(monitorPowerMin, monitorPowerMax);
        }

        public void ConfigurePower(double powerMin, double powerMax)
        {
            simulatedPowerMeterDelegate.ConfigurePower(powerMin, powerMax);
        }

        [GenerateSyncMethod]
        public async Task DarkAllDetectorsAsync(CancellationToken cancellationToken = default)
        {
            // Detectors are darkened one after another, from 1 to NumberOfDetectors, and the BR
            // detector is darkened last. The loop reads NumberOfDetectors through the checked
            // getter, so an uninitialized device throws before any detector is darkened. With zero
            // detectors only the BR detector is darkened. A cancellation stops the remaining
            // steps.
            for (int simulatedDetector = 1; simulatedDetector <= NumberOfDetectors; simulatedDetector++)
            {
                await DarkDetectorAsync(simulatedDetector, cancellationToken);
            }

            await DarkBRDetectorAsync(cancellationToken);
        }

        /// <summary>
        /// The backreflection detector is handled by the backreflection delegate, separately from
        /// the numbered detectors that DarkDetectorAsync handles.
        /// </summary>
        [GenerateSyncMethod]
        public Task DarkBRDetectorAsync(CancellationToken cancellationToken = default)
        {
            return simulatedBackreflectionMeterDelegate.DarkBRDetectorAsync(cancellationToken);
        }

        /// <summary>
        /// Returns the delegate's task directly without awaiting it, so any errors show up when the
        /// caller awaits.
        /// </summary>
        [GenerateSyncMethod]
        public Task DarkDetectorAsync(int detector, CancellationToken cancellationToken = default)
        {
            return simulatedDetectorDeviceDelegate.DarkDetectorAsync(detector, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<int> GetActiveLaserAsync(CancellationToken cancellationToken = default)
        {
            return await simulatedLaserSourceDelegate.GetActiveLaserAsync(cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<double> GetBRReferenceAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            return await simulatedBackreflectionMeterDelegate.GetBRReferenceAsync(wavelength, cancellationToken);
        }

        [GenerateSyncMethod]
        public Task<EDarkState> GetDetectorDarkStateAsync(int detector, CancellationToken cancellationToken = default)
        {
            return simulatedDetectorDeviceDelegate.GetDetectorDarkStateAsync(detector, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<FactoryPowerReading> GetFactoryPowerAsync(int output, int wavelength, CancellationToken cancellationToken = default)
        {
            return await simulatedLaserSourceDelegate.GetFactoryPowerAsync(output, wavelength, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<bool> GetILCompensationEnabledAsync(CancellationToken cancellationToken = default)
        {
            // The delay makes each call take at least about 10 ms. If the token is cancelled,
            // Task.Delay throws before the flag is read.
            await Task.Delay(10, cancellationToken);
            return ilCompensationEnabled;
        }

        /// <summary>
        /// Reference and reading calls forward the detector id unchanged, so ids follow the
        /// numbering from 1 used in the constructor.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> GetILReferenceAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            return await simulatedPowerMeterDelegate.GetILReferenceAsync(detector, wavelength, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<int> GetOutputChannelAsync(CancellationToken cancellationToken = default)
        {
            return await simulatedLaserSourceDelegate.GetOutputChannelAsync(cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<int> GetSwitchChannelAsync(int switchIndex, CancellationToken cancellationToken = default)
        {
            return await simulatedSwitchControllerDelegate.GetSwitchChannelAsync(switchIndex, cancellationToken);
        }

        /// <summary>
        /// BR readings come from the backreflection delegate as a ReadingValue, while IL and power
        /// readings from the power meter delegate are plain doubles.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<ReadingValue> ReadBRAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            return await simulatedBackreflectionMeterDelegate.ReadBRAsync(wavelength, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<double> ReadILAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            return await simulatedPowerMeterDelegate.ReadILAsync(detector, wavelength, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<double> ReadMonitorPowerAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            return await simulatedLaserSourceDelegate.ReadMonitorPowerAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// The whole detector sequence goes to the power meter delegate, which returns a list of
        /// readings.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<List<double>> ReadMultipleILsAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default)
        {
            return await simulatedPowerMeterDelegate.ReadMultipleILsAsync(detectors, wavelength, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<List<double>> ReadMultiplePowersAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default)
        {
            return await simulatedPowerMeterDelegate.ReadMultiplePowersAsync(detectors, wavelength, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<double> ReadPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            return await simulatedPowerMeterDelegate.ReadPowerAsync(detector, wavelength, cancellationToken);

        }

        [GenerateSyncMethod]
        public async Task<double> ReferenceBRAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            return await simulatedBackreflectionMeterDelegate.ReferenceBRAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// Same as the overload below without the apply-to-all flag; both are handled by the power
        /// meter delegate.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> ReferenceILAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            return await simulatedPowerMeterDelegate.ReferenceILAsync(detector, wavelength, cancellationToken);
        }

        /// <summary>
        /// The applyReferenceToAllDetectors flag goes to the power meter delegate unchanged; how it
        /// affects the stored references is decided there.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> ReferenceILAsync(int detector, int wavelength, bool applyReferenceToAllDetectors, CancellationToken cancellationToken = default)
        {
            return await simulatedPowerMeterDelegate.ReferenceILAsync(detector, wavelength, applyReferenceToAllDetectors, cancellationToken);
        }

        /// <summary>
        /// Stores a BR reference for the wavelength in the backreflection delegate;
        /// GetBRReferenceAsync reads it back from the same delegate.
        /// </summary>
        [GenerateSyncMethod]
        public async Task SetBRReferenceAsync(int wavelength, double reference, CancellationToken cancellationToken = default)
        {
            await simulatedBackreflectionMeterDelegate.SetBRReferenceAsync(wavelength, reference, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task SetILCompensationEnabledAsync(bool enabled, CancellationToken cancellationToken = default)
        {
            await Task.Delay(10, cancellationToken);
            // The flag is assigned only after the delay finishes, so a call cancelled during the
            // delay leaves the previous value in place.
            ilCompensationEnabled = enabled;
        }

        /// <summary>
        /// Stores the IL reference for one detector and wavelength in the power meter delegate. No
        /// save step is needed here for the value to be read back.
        /// </summary>
        [GenerateSyncMethod]
        public async Task SetILReferenceAsync(int detector, int wavelength, double reference, CancellationToken cancellationToken = default)
        {
            await simulatedPowerMeterDelegate.SetILReferenceAsync(detector, wavelength, reference, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task SaveILReferencesAsync(CancellationToken cancellationToken = default)
        {
            // Only waits 100 ms, or throws on cancellation; no reference data is written anywhere.
            await Task.Delay(100, cancellationToken);
        }

        /// <summary>
        /// SupportsTurningOffLaser reports true, and this call goes straight to the laser delegate.
        /// </summary>
        [GenerateSyncMethod]
        public async Task TurnOffLaserAsync(CancellationToken cancellationToken = default)
        {
            await simulatedLaserSourceDelegate.TurnOffLaserAsync(cancellationToken);
        }

        /// <summary>
        /// The wavelength goes to the laser delegate unchanged; GetActiveLaserAsync reports the
        /// result from the same delegate.
        /// </summary>
        [GenerateSyncMethod]
        public async Task TurnOnLaserAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            await simulatedLaserSourceDelegate.TurnOnLaserAsync(wavelength, cancellationToken);
        }
    }
}
