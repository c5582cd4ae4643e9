/*
 * Simulates a multi-capability optical test device in software: power and insertion-loss reading,
 * backreflection, a laser source with monitor, switch control and polarization control. Most
 * members forward to one of several capability delegates, each built in the constructor with this
 * instance and the catalog provider. The class itself owns the polarization mode, the PDL range
 * and a cache of IL references. That cache is keyed by detector, wavelength, every switch's
 * current channel and the polarization state. Reference values are drawn at random within the
 * configured range on first use and persist until re-referenced or set. Each async method has a
 * synchronous counterpart; where this class does the work itself, the counterpart blocks with
 * Thread.Sleep instead of Task.Delay.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.Backreflection;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.InsertionLoss;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarization
{
    /// <summary>
    /// Combines IPLM with four simulated-instrument interfaces, keeping only polarization mode, PDL
    /// range and the IL reference cache on its own fields. Most getters and all the reference
    /// methods call ThrowExceptionIfUninitialized first, so they depend on the initialized state
    /// that check tests.
    /// </summary>
    [GenerateSyncMethods]
    public class SimulatedPLM : SimulatedCybevelDevice, IPLM, ISimulatedPowerMeter, ISimulatedInsertionLossMeter, ISimulatedBackreflectionMeter, ISimulatedLaserSourceWithMonitor
    {
        /// <summary>
        /// Chooses the polarization states used by the PDL reference methods: Standard gives six
        /// values, any other mode four. Starts as Standard and changes only through
        /// SetPolarizationMode or its async form.
        /// </summary>
        private EPolarizationMode polarizationMode;
        /// <summary>
        /// One generator serves both the IL reference draws and the PDL readings, so calls to
        /// either advance the same random sequence.
        /// </summary>
        private readonly Random random;
        /// <summary>
        /// Grows by one entry per unseen combination of switch channels, detector, wavelength and
        /// polarization state; nothing here removes entries, and lookups scan the list linearly.
        /// </summary>
        private readonly List<PolarizedILReference> polarizedILReferences;
        /// <summary>
        /// Power and IL readings, with their configured ranges, are delegated here; ReadPDL also
        /// takes its IL value from it.
        /// </summary>
        private readonly SimulatedPowerMeterDelegate simulatedPowerMeterDelegate;
        /// <summary>
        /// Detector dark operations and dark-state queries go through this delegate, one detector
        /// at a time.
        /// </summary>
        private readonly SimulatedDetectorDeviceDelegate simulatedDetectorDeviceDelegate;
        /// <summary>
        /// Laser, output channel, monitor power and factory power operations go through this
        /// delegate; the constructor tells it which switch is the output switch.
        /// </summary>
        private readonly SimulatedLaserSourceDelegate simulatedLaserSourceDelegate;
        /// <summary>
        /// Owns the current channel of each switch; the IL reference methods read every switch's
        /// channel through it to build their cache key.
        /// </summary>
        private readonly SimulatedSwitchControllerDelegate simulatedSwitchControllerDelegate;
        /// <summary>
        /// Holds the current polarization state and waveplate positions; the IL reference methods
        /// ask it for the state that forms part of their cache key.
        /// </summary>
        private readonly SimulatedPolarizationControllerDelegate simulatedPolarizationControllerDelegate;
        /// <summary>
        /// Backreflection readings, references, ranges and the BR detector dark go through this
        /// delegate.
        /// </summary>
        private readonly SimulatedBackreflectionMeterDelegate simulatedBackreflectionMeterDelegate;
        /// <summary>
        /// Supplies the guard checks for initialized state, supported wavelength and existing
        /// detector that open the IL and PDL reference methods.
        /// </summary>
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        /// <summary>
        /// These backing fields are filled once in the constructor through private setters; their
        /// public getters add the initialized check.
        /// </summary>
        private List<int> wavelengths;
        private int numberOfDetectors;
        private IReadOnlyList<DeviceDetector> detectors;
        private List<DeviceSwitch> switches;
        private int numberOfOutputs;
        private FiberInformation fiber;

        /// <summary>
        /// Validates the layout before building anything: 1 to 4 wavelengths, 0 or more detectors,
        /// 1 to 3 switch entries, the first with 1 or 2 channels and the rest with 0 or more. Each
        /// failure throws ArgumentException with a message from the current catalog. It then
        /// creates the delegates, resolves the output switch and applies default simulation ranges.
        /// </summary>
        internal SimulatedPLM(string serialNumber, IEnumerable<int> wavelengths, int numberOfDetectors, IEnumerable<int> switchChannelCounts, ICatalogProvider catalogProvider, Version firmwareVersion = null, EFiberType fiberType = EFiberType.Unknown, ECoreSize coreSize = ECoreSize.Unknown) : base(serialNumber, catalogProvider, firmwareVersion)
        {
            random = new Random();
            polarizedILReferences = new List<PolarizedILReference>();
            // The count is checked before anything else, so an empty or five-wavelength sequence
            // fails with no detectors or switches created.
            if (wavelengths.Count() < 1 || wavelengths.Count() > 4)
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid number of wavelengths. The simulated PLM must have between 1 and 4 wavelengths. Number of wavelengths: {0}.", wavelengths.Count()));

            // Zero is accepted: the device then has an empty Detectors list and DarkAllDetectors
            // only darks the BR detector.
            if (numberOfDetectors < 0)
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid number of detectors. The simulated PLM must have 0 or more detectors. Number of detectors: {0}.", numberOfDetectors));
            
            // Detectors are numbered from 1 up to numberOfDetectors, matching the 1-based detector
            // loops elsewhere, and all get the same version.
            List<DeviceDetector> detectors = new List<DeviceDetector>();
            for (int i = 1; i <= numberOfDetectors; i++)
                detectors.Add(new DeviceDetector(i, new Version("00.28.00")));
            // Assigned as a List so the Detectors setter's cast to List<DeviceDetector> succeeds.
            Detectors = detectors;

            // Counts entries, not channels, so [2, 0, 0] passes as three switch entries.
            if (switchChannelCounts.Count() < 1 || switchChannelCounts.Count() > 3)
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid number of switches. The simulated PLM must have between 1 and 3 switches. Number of switches: {0}.", switchChannelCounts.Count()));

            Switches = new List<DeviceSwitch>();
            List<int> switchChannelCountsList = switchChannelCounts.ToList();
            // Entry 0 becomes switch 0 and is the only entry required to have channels.
            if (switchChannelCountsList[0] < 1 || switchChannelCountsList[0] > 2)
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid simulated PLM switch channel count. The output switch (switch 0) must have between 1 and 2 channels. Number of channels: {0}.", switchChannelCountsList[0]));
            Switches.Add(new DeviceSwitch(0, switchChannelCountsList[0]));

            // Later entries keep their position as the switch index, and an entry of 0 adds no
            // switch. Example: counts [2, 0, 4] give switches with Index 0 (2 channels) and Index
            // 2 (4 channels), so Switches holds two items and Switches[1].Index is 2.
            for (int i = 1; i < switchChannelCounts.Count(); i++)
            {
                if (switchChannelCountsList[i] < 0)
                    throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid simulated PLM switch channel count. Switch {0} must have 0 or more channels. Number of channels: {1}.", i, switchChannelCountsList[i]));

                if (switchChannelCountsList[i] > 0)
                    Switches.Add(new DeviceSwitch(i, switchChannelCountsList[i]));
            }

            // Unknown fiber type and core size are the defaults when the caller passes none.
            Fiber = new FiberInformation(fiberType, coreSize);

            // The delegates are built after detectors and switches exist and before the Configure
            // calls below, which forward to them; running those calls before this point would
            // dereference null fields.
            simulatedPowerMeterDelegate = new SimulatedPowerMeterDelegate(this, catalogProvider);
            simulatedDetectorDeviceDelegate = new SimulatedDetectorDeviceDelegate(this, catalogProvider);
            simulatedLaserSourceDelegate = new SimulatedLaserSourceDelegate(this, catalogProvider);
            simulatedSwitchControllerDelegate = new SimulatedSwitchControllerDelegate(this, catalogProvider);
            simulatedPolarizationControllerDelegate = new SimulatedPolarizationControllerDelegate(this, catalogProvider);
            simulatedBackreflectionMeterDelegate = new SimulatedBackreflectionMeterDelegate(this, catalogProvider);
            deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);

            // Copied into a new list, so later changes to the caller's sequence do not reach the
            // device.
            Wavelengths = wavelengths.ToList();
            NumberOfDetectors = numberOfDetectors;
            // The resolver inspects this device to pick the output switch; that index goes both to
            // the laser delegate and into NumberOfOutputs. Switches is indexed by list position
            // here, which equals a switch's Index only when no earlier entry was skipped for
            // having 0 channels.
            OutputSwitchIndexResolver outputSwitchIndexResolver = new OutputSwitchIndexResolver();
            int outputSwitchIndex = outputSwitchIndexResolver.DetermineOuputSwitchIndex(this);
            simulatedLaserSourceDelegate.SetOutputSwitchIndex(outputSwitchIndex);
            NumberOfOutputs = Switches[outputSwitchIndex].NumberOfChannels;
            // Standard mode means the PDL reference methods work with six polarization states
            // until SetPolarizationMode changes it.
            polarizationMode = EPolarizationMode.Standard;
            // Default ranges for every simulated reading, which callers can override later with
            // the same Configure methods. IL references fall between 2 and 5, IL readings between
            // 0 and 0.15, and PDL between 0 and 0.15.
            ConfigureIL(ilMin: 0, ilMax: 0.15);
            ConfigureILReference(ilReferenceMin: 2, ilReferenceMax: 5);
            ConfigurePower(powerMin: -3.15, powerMax: -3);
            ConfigureMonitorPower(monitorPowerMin: -30, monitorPowerMax: -30);
            ConfigureBRReference(brReferenceMin: -36, brReferenceMax: -35);
            ConfigureBR(brMin: -75, brMax: -65);
            ConfigurePDL(pdlMin: 0, pdlMax: 0.15);
        }

        public override string Name => "PLM";

        /// <summary>
        /// Reports a fixed model, with the initialized check run first.
        /// </summary>
        public EPLMModel Model
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return EPLMModel.PLM100;
            }
        }

        /// <summary>
        /// A fixed true, returned only after the initialized check.
        /// </summary>
        public bool SupportsTurningOffLaser
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return true;
            }
        }

        /// <summary>
        /// Fixed at construction; the getter runs the initialized check, and the detector loops in
        /// DarkAllDetectors and ReferenceIL read it on every iteration.
        /// </summary>
        public int NumberOfDetectors
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return numberOfDetectors;
            }
            private set
            {
                numberOfDetectors = value;
            }
        }

        /// <summary>
        /// Returns the same list built in the constructor, not a copy.
        /// </summary>
        public IReadOnlyList<DeviceDetector> Detectors
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return detectors;
            }
            private set
            {
                // The cast requires a List<DeviceDetector>; any other IReadOnlyList implementation
                // would throw InvalidCastException. The constructor is the only caller and passes
                // a List.
                detectors = (List<DeviceDetector>)value;
            }
        }
        /// <summary>
        /// The explicit interface form returns the same detectors through the checking getter,
        /// viewed as modules.
        /// </summary>
        IReadOnlyList<Modular.Modules.IModule> IDetectorDevice.Detectors => Detectors;

        /// <summary>
        /// Equals the channel count of the output switch picked in the constructor; the initialized
        /// check runs first.
        /// </summary>
        public int NumberOfOutputs
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return numberOfOutputs;
            }
            private set
            {
                numberOfOutputs = value;
            }
        }

        /// <summary>
        /// Only this getter skips the initialized check while the inherited creatingDevice flag is
        /// set; the constructor reads Switches when sizing NumberOfOutputs and passes this device
        /// to the resolver. The returned list is the live one, in the order switches were added.
        /// </summary>
        public List<DeviceSwitch> Switches
        {
            get
            {
                if (!creatingDevice)
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return switches;
            }
            private set
            {
                switches = value;
            }
        }

        /// <summary>
        /// Returns the internal list itself, so changes a caller makes to it are seen by every
        /// later caller of this getter.
        /// </summary>
        public List<int> Wavelengths
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return wavelengths;
            }
            private set
            {
                wavelengths = value;
            }
        }

        /// <summary>
        /// Fiber type and core size from construction, behind the initialized check.
        /// </summary>
        public FiberInformation Fiber
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return fiber;
            }
            private set
            {
                fiber = value;
            }
        }

        /// <summary>
        /// The range properties read straight from the delegates that hold them and, unlike the
        /// layout getters above, run no initialized check here.
        /// </summary>
        public double PowerMin => simulatedPowerMeterDelegate.PowerMin;

        public double PowerMax => simulatedPowerMeterDelegate.PowerMax;

        public double ILMin => simulatedPowerMeterDelegate.ILMin;

        public double ILMax => simulatedPowerMeterDelegate.ILMax;

        public double ILReferenceMin => simulatedPowerMeterDelegate.ILReferenceMin;

        public double ILReferenceMax => simulatedPowerMeterDelegate.ILReferenceMax;

        public double BRMin => simulatedBackreflectionMeterDelegate.BRMin;

        public double BRMax => simulatedBackreflectionMeterDelegate.BRMax;

        public double BRReferenceMin => simulatedBackreflectionMeterDelegate.BRReferenceMin;

        public double BRReferenceMax => simulatedBackreflectionMeterDelegate.BRReferenceMax;

        public double MonitorPowerMin => simulatedLaserSourceDelegate.MonitorPowerMin;

        public double MonitorPowerMax => simulatedLaserSourceDelegate.MonitorPowerMax;

        /// <summary>
        /// Only ConfigurePDL sets these; ReadPDL draws uniformly between them.
        /// </summary>
        public double PDLMin { get; private set; }

        public double PDLMax { get; private set; }

        /// <summary>
        /// Forwards to the laser delegate, which was given the output switch index in the
        /// constructor.
        /// </summary>
        [GenerateSyncMethod]
        public async Task ChangeOutputChannelAsync(int output, CancellationToken cancellationToken = default)
        {
            await simulatedLaserSourceDelegate.ChangeOutputChannelAsync(output, cancellationToken);
        }

        /// <summary>
        /// Changing any switch's channel changes the key the IL reference methods use, so a later
        /// GetILReference can return a different, freshly drawn value.
        /// </summary>
        [GenerateSyncMethod]
        public async Task ChangeSwitchChannelAsync(int switchIndex, int channel, CancellationToken cancellationToken = default)
        {
            await simulatedSwitchControllerDelegate.ChangeSwitchChannelAsync(switchIndex, channel, cancellationToken);
        }

        /// <summary>
        /// Has the same effect on IL reference keys as ChangeSwitchChannelAsync, applied to several
        /// switches in one call.
        /// </summary>
        [GenerateSyncMethod]
        public async Task ChangeMultipleSwitchesChannelsAsync(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels, CancellationToken cancellationToken = default)
        {
            await simulatedSwitchControllerDelegate.ChangeMultipleSwitchesChannelsAsync(deviceSwitchesAndChannels, cancellationToken);
        }

        /// <summary>
        /// Backreflection ranges are stored and checked by the BR delegate, not here.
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

        /// <summary>
        /// New bounds affect only values drawn afterwards; IL references already cached keep their
        /// values until re-referenced or set.
        /// </summary>
        public void ConfigureILReference(double ilReferenceMin, double ilReferenceMax)
        {
            simulatedPowerMeterDelegate.ConfigureILReference(ilReferenceMin, ilReferenceMax);
        }

        public void ConfigureMonitorPower(double monitorPowerMin, double monitorPowerMax)
        {
            simulatedLaserSourceDelegate.ConfigureMonitorPower(monitorPowerMin, monitorPowerMax);
        }

        /// <summary>
        /// Rejects only a minimum above the maximum. Equal bounds are allowed and make every PDL
        /// reading that value; for example, 0.1 and 0.1 give 0.1. The message comes from
        /// catalogProvider.
        /// </summary>
        public void ConfigurePDL(double pdlMin, double pdlMax)
        {
            if (pdlMin > pdlMax)
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("PDL minimum value must be less than PDL maximum value."));

            PDLMin = pdlMin;
            PDLMax = pdlMax;
        }

        public void ConfigurePower(double powerMin, double powerMax)
        {
            simulatedPowerMeterDelegate.ConfigurePower(powerMin, powerMax);
        }

        /// <summary>
        /// Darks detectors 1 to NumberOfDetectors one after another, then the BR detector; a
        /// failure or cancellation stops the sequence and leaves the remaining detectors not
        /// darked.
        /// </summary>
        [GenerateSyncMethod]
        public async Task DarkAllDetectorsAsync(CancellationToken cancellationToken = default)
        {
            for (int detector = 1; detector <= NumberOfDetectors; detector++)
                await DarkDetectorAsync(detector, cancellationToken);

            await DarkBRDetectorAsync(cancellationToken);
        }

        /// <summary>
        /// Returns the delegate's task directly, so exceptions from it surface when the caller
        /// awaits.
        /// </summary>
        [GenerateSyncMethod]
        public Task DarkBRDetectorAsync(CancellationToken cancellationToken = default)
        {
            return simulatedBackreflectionMeterDelegate.DarkBRDetectorAsync(cancellationToken);
        }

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

        /// <summary>
        /// Looks up the IL reference for the detector at the current switch channels and
        /// polarization state. If none exists yet, one is drawn and cached, so reading a reference
        /// can create one.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> GetILReferenceAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            // The three guards run before any switch or polarization query, so a bad wavelength or
            // detector fails without touching the cache.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            // Reads one channel per switch in Switches order. The cache compares this sequence
            // element by element, so its order and length are part of the key.
            List<int> currentChannels = new List<int>();
            foreach (DeviceSwitch deviceSwitch in Switches)
                currentChannels.Add(await GetSwitchChannelAsync(deviceSwitch.Index));

            PolarizedILReference reference = GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: await simulatedPolarizationControllerDelegate.GetPolarizationStateAsync(cancellationToken));
            // The delay runs after the lookup, so a cancellation here can leave a newly drawn
            // entry in the cache even though no value is returned.
            await Task.Delay(10, cancellationToken);
            return reference.Value;
        }

        [GenerateSyncMethod]
        public async Task<int> GetOutputChannelAsync(CancellationToken cancellationToken = default)
        {
            return await simulatedLaserSourceDelegate.GetOutputChannelAsync(cancellationToken);
        }

        /// <summary>
        /// Returns the IL references for a fixed set of polarization states at the current switch
        /// channels; missing entries are drawn and cached as in GetILReferenceAsync. The current
        /// polarization state plays no part.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<List<double>> GetPDLReferencesAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            List<int> currentChannels = new List<int>();
            List<double> referenceValues = new List<double>();
            foreach (DeviceSwitch deviceSwitch in Switches)
                currentChannels.Add(await GetSwitchChannelAsync(deviceSwitch.Index));

            // Standard mode returns six values in the order left circular, vertical, right
            // circular, -45, horizontal, +45; any other mode returns four: horizontal, +45,
            // vertical, right circular. ReferencePDL uses the same orders, so index i of both
            // lists refers to the same state.
            if (polarizationMode == EPolarizationMode.Standard)
            {
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.LeftHandCircular).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Vertical).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.RightHandCircular).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Negative45).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Horizontal).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Positive45).Value);
            }
            else
            {
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Horizontal).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Positive45).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Vertical).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.RightHandCircular).Value);
            }

            // The delay comes after all lookups, so cancelling it still leaves any newly created
            // entries cached.
            await Task.Delay(10, cancellationToken);
            return referenceValues;
		}

        /// <summary>
        /// The mode lives in this class; the delay simulates a device round trip and, if cancelled,
        /// no mode is returned.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<EPolarizationMode> GetPolarizationModeAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            await Task.Delay(10, cancellationToken);
            return polarizationMode;
        }

        [GenerateSyncMethod]
        public async Task<EPolarizationState> GetPolarizationStateAsync(CancellationToken cancellationToken = default)
        {
            return await simulatedPolarizationControllerDelegate.GetPolarizationStateAsync(cancellationToken);
        }

        /// <summary>
        /// Every IL reference method uses this to read each switch's current channel, by switch
        /// Index rather than list position.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<int> GetSwitchChannelAsync(int switchIndex, CancellationToken cancellationToken = default)
        {
            return await simulatedSwitchControllerDelegate.GetSwitchChannelAsync(switchIndex, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<double> GetWaveplatePositionAsync(int waveplateIndex, CancellationToken cancellationToken = default)
        {
            return await simulatedPolarizationControllerDelegate.GetWaveplatePositionAsync(waveplateIndex, cancellationToken);
        }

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

        /// <summary>
        /// Reads PDL first, then BR: the IL average and PDL come from ReadPDLAsync and are combined
        /// with the BR reading into one result.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<PDLAndBRReading> ReadPDLAndBRAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            PDLReading pdlReading = await ReadPDLAsync(detector, wavelength, cancellationToken);
            ReadingValue brReading = await ReadBRAsync(wavelength);
            return new PDLAndBRReading(pdlReading.ILAverage, pdlReading.PDL, brReading);
        }

        /// <summary>
        /// The IL part is an ordinary IL reading, and PDL is a uniform draw in [PDLMin, PDLMax).
        /// With the defaults 0 and 0.15 and NextDouble returning 0.4, PDL is 0 + 0.4 * 0.15 = 0.06.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<PDLReading> ReadPDLAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            double il = await ReadILAsync(detector, wavelength, cancellationToken);
            double pdl = PDLMin + random.NextDouble() * (PDLMax - PDLMin);
            return new PDLReading(il, pdl);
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
        /// Defaults to referencing only the given detector.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> ReferenceILAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            return await ReferenceILAsync(detector, wavelength, false, cancellationToken);
        }

        /// <summary>
        /// Draws a fresh reference for the detector at the current switch channels and polarization
        /// state, replacing any cached value. It can also copy that value to the other detectors.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> ReferenceILAsync(int detector, int wavelength, bool applyReferenceToAllDetectors, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            List<int> currentChannels = new List<int>();
            foreach (DeviceSwitch deviceSwitch in Switches)
                currentChannels.Add(await GetSwitchChannelAsync(deviceSwitch.Index));

            // GetNewPolarizedILReference overwrites the cached value, unlike
            // GetPolarizedILReference, which would return the old one.
            PolarizedILReference reference = GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: await simulatedPolarizationControllerDelegate.GetPolarizationStateAsync(cancellationToken));

            // Every other detector gets the same value for this wavelength, switch setting and
            // polarization state through SetILReferenceAsync, which repeats the guards and channel
            // reads per detector. With 3 detectors and detector 2, detectors 1 and 3 are set; with
            // one detector nothing happens.
            if (applyReferenceToAllDetectors)
            {
                for (int i = 1; i <= NumberOfDetectors; i++)
                {
                    if (i != detector)
                        await SetILReferenceAsync(i, wavelength, reference.Value, cancellationToken);
                }
            }
            // The longer 100 ms delay simulates a referencing measurement; cancelling it leaves
            // the new values already stored.
            await Task.Delay(100, cancellationToken);
            return reference.Value;
        }

        /// <summary>
        /// Draws fresh IL references for each polarization state of the current mode at the current
        /// switch channels. It returns them in the same order GetPDLReferencesAsync uses.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<List<double>> ReferencePDLAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            List<double> references = new List<double>();
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            List<int> currentChannels = new List<int>();
            foreach (DeviceSwitch deviceSwitch in Switches)
                currentChannels.Add(await GetSwitchChannelAsync(deviceSwitch.Index));

            // Each state gets its own cache entry and all of them are overwritten. A later
            // GetILReferenceAsync with the controller at horizontal therefore returns the
            // horizontal value from this list.
            if (polarizationMode == EPolarizationMode.Standard)
            {
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.LeftHandCircular).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Vertical).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.RightHandCircular).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Negative45).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Horizontal).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Positive45).Value);
            }
            else
            {
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Horizontal).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Positive45).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Vertical).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.RightHandCircular).Value);
            }

            await Task.Delay(100, cancellationToken);
            return references;
        }

        [GenerateSyncMethod]
        public async Task SetBRReferenceAsync(int wavelength, double reference, CancellationToken cancellationToken = default)
        {
            await simulatedBackreflectionMeterDelegate.SetBRReferenceAsync(wavelength, reference, cancellationToken);
        }

        /// <summary>
        /// Stores a caller-given IL reference for the detector at the current switch channels and
        /// polarization state.
        /// </summary>
        [GenerateSyncMethod]
        public async Task SetILReferenceAsync(int detector, int wavelength, double reference, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            List<int> currentChannels = new List<int>();
            foreach (DeviceSwitch deviceSwitch in Switches)
                currentChannels.Add(await GetSwitchChannelAsync(deviceSwitch.Index));

            // The lookup creates a random entry when none exists; the assignment below then
            // replaces it.
            PolarizedILReference polarizedReference = GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: await simulatedPolarizationControllerDelegate.GetPolarizationStateAsync(cancellationToken));
            await Task.Delay(10, cancellationToken);
            // Assigned after the delay, so a cancelled call leaves the entry with its earlier or
            // freshly drawn value.
            polarizedReference.Value = reference;
        }

        /// <summary>
        /// The new mode only changes which states later PDL reference calls use; cached entries for
        /// all states stay in place. Cancelling the delay leaves the old mode.
        /// </summary>
        [GenerateSyncMethod]
        public async Task SetPolarizationModeAsync(EPolarizationMode polarizationMode, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            await Task.Delay(10, cancellationToken);
            this.polarizationMode = polarizationMode;
        }

        /// <summary>
        /// The state set here is the one GetILReference, ReferenceIL and SetILReference fold into
        /// their cache key.
        /// </summary>
        [GenerateSyncMethod]
        public async Task SetPolarizationStateAsync(EPolarizationState polarizationState, CancellationToken cancellationToken = default)
        {
            await simulatedPolarizationControllerDelegate.SetPolarizationStateAsync(polarizationState, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task SetWaveplatePositionAsync(int waveplateIndex, double position, CancellationToken cancellationToken = default)
        {
            await simulatedPolarizationControllerDelegate.SetWaveplatePositionAsync(waveplateIndex, position, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task TurnOffLaserAsync(CancellationToken cancellationToken = default)
        {
            await simulatedLaserSourceDelegate.TurnOffLaserAsync(cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task TurnOnLaserAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            await simulatedLaserSourceDelegate.TurnOnLaserAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// Does a find-or-create over the reference cache. A match needs the same switch channel
        /// sequence, detector, wavelength and polarization state. On a miss, a new entry gets a
        /// uniform value in [ILReferenceMin, ILReferenceMax) and is added, so every later lookup
        /// with that key returns the same object.
        /// </summary>
        private PolarizedILReference GetPolarizedILReference(int detector, int wavelength, IEnumerable<int> channels, EPolarizationState polarizationState)
        {
            // SequenceEqual compares in order, so channels [1, 3] and [3, 1] are different keys.
            PolarizedILReference reference = polarizedILReferences.FirstOrDefault(polarizedilReference => polarizedilReference.SwitchChannels.SequenceEqual(channels) && polarizedilReference.Detector == detector && polarizedilReference.Wavelength == wavelength && polarizedilReference.PolarizationState == polarizationState);
            if (reference == null)
            {
                // With the default range 2 to 5 and NextDouble returning 0.4, the value is 2 + 0.4
                // * 3 = 3.2.
                reference = new PolarizedILReference(detector: detector, wavelength: wavelength, channels: channels, polarizationState: polarizationState) { Value = ILReferenceMin + random.NextDouble() * (ILReferenceMax - ILReferenceMin) };
                polarizedILReferences.Add(reference);
            }
            return reference;
        }

        /// <summary>
        /// Forces a fresh value on the entry for this key, creating the entry first if needed.
        /// </summary>
        private PolarizedILReference GetNewPolarizedILReference(int detector, int wavelength, IEnumerable<int> channels, EPolarizationState polarizationState)
        {
            PolarizedILReference reference = GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: channels, polarizationState: polarizationState);
            // On a miss the lookup has already drawn once, so this second draw advances the shared
            // random sequence again and the first value is discarded.
            reference.Value = ILReferenceMin + random.NextDouble() * (ILReferenceMax - ILReferenceMin);
            return reference;
        }

        /// <summary>
        /// The synchronous counterparts follow. They mirror the async methods above, forwarding to
        /// the delegates' synchronous members or blocking with Thread.Sleep where this class does
        /// the work.
        /// </summary>
        public void ChangeOutputChannel(int output)
        {
            simulatedLaserSourceDelegate.ChangeOutputChannel(output);
        }

        public void ChangeSwitchChannel(int switchIndex, int channel)
        {
            simulatedSwitchControllerDelegate.ChangeSwitchChannel(switchIndex, channel);
        }

        public void ChangeMultipleSwitchesChannels(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels)
        {
            simulatedSwitchControllerDelegate.ChangeMultipleSwitchesChannels(deviceSwitchesAndChannels);
        }

        /// <summary>
        /// Uses the same order as the async form: numbered detectors first, then the BR detector.
        /// </summary>
        public void DarkAllDetectors()
        {
            for (int detector = 1; detector <= NumberOfDetectors; detector++)
                DarkDetector(detector);

            DarkBRDetector();
        }

        public void DarkBRDetector()
        {
            simulatedBackreflectionMeterDelegate.DarkBRDetector();
        }

        public void DarkDetector(int detector)
        {
            simulatedDetectorDeviceDelegate.DarkDetector(detector);
        }

        public int GetActiveLaser()
        {
            return simulatedLaserSourceDelegate.GetActiveLaser();
        }

        public double GetBRReference(int wavelength)
        {
            return simulatedBackreflectionMeterDelegate.GetBRReference(wavelength);
        }

        public EDarkState GetDetectorDarkState(int detector)
        {
            return simulatedDetectorDeviceDelegate.GetDetectorDarkState(detector);
        }

        public FactoryPowerReading GetFactoryPower(int output, int wavelength)
        {
            return simulatedLaserSourceDelegate.GetFactoryPower(output, wavelength);
        }

        /// <summary>
        /// Blocking counterpart of GetILReferenceAsync, with the same key and find-or-create
        /// behaviour.
        /// </summary>
        public double GetILReference(int detector, int wavelength)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            List<int> currentChannels = new List<int>();
            foreach (DeviceSwitch deviceSwitch in Switches)
                currentChannels.Add(GetSwitchChannel(deviceSwitch.Index));

            PolarizedILReference reference = GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: simulatedPolarizationControllerDelegate.GetPolarizationState());
            // Blocks the calling thread for the simulated 10 ms after the lookup, so a newly drawn
            // entry is already cached.
            Thread.Sleep(10);
            return reference.Value;
        }

        public int GetOutputChannel()
        {
            return simulatedLaserSourceDelegate.GetOutputChannel();
        }

        /// <summary>
        /// Uses the same state orders per mode as GetPDLReferencesAsync, so both forms return
        /// matching lists for the same cache contents.
        /// </summary>
        public List<double> GetPDLReferences(int detector, int wavelength)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            List<int> currentChannels = new List<int>();
            List<double> referenceValues = new List<double>();
            foreach (DeviceSwitch deviceSwitch in Switches)
                currentChannels.Add(GetSwitchChannel(deviceSwitch.Index));

            if (polarizationMode == EPolarizationMode.Standard)
            {
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.LeftHandCircular).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Vertical).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.RightHandCircular).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Negative45).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Horizontal).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Positive45).Value);
            }
            else
            {
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Horizontal).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Positive45).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Vertical).Value);
                referenceValues.Add(GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.RightHandCircular).Value);
            }

            Thread.Sleep(10);
            return referenceValues;
        }

        /// <summary>
        /// Returns the mode after a blocking 10 ms delay; the initialized check runs first.
        /// </summary>
        public EPolarizationMode GetPolarizationMode()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            Thread.Sleep(10);
            return polarizationMode;
        }

        public EPolarizationState GetPolarizationState()
        {
            return simulatedPolarizationControllerDelegate.GetPolarizationState();
        }

        public int GetSwitchChannel(int switchIndex)
        {
            return simulatedSwitchControllerDelegate.GetSwitchChannel(switchIndex);
        }

        public double GetWaveplatePosition(int waveplateIndex)
        {
            return simulatedPolarizationControllerDelegate.GetWaveplatePosition(waveplateIndex);
        }

        public ReadingValue ReadBR(int wavelength)
        {
            return simulatedBackreflectionMeterDelegate.ReadBR(wavelength);
        }

        public double ReadIL(int detector, int wavelength)
        {
            return simulatedPowerMeterDelegate.ReadIL(detector, wavelength);
        }

        public double ReadMonitorPower(int wavelength)
        {
            return simulatedLaserSourceDelegate.ReadMonitorPower(wavelength);
        }

        public List<double> ReadMultipleILs(IEnumerable<int> detectors, int wavelength)
        {
            return simulatedPowerMeterDelegate.ReadMultipleILs(detectors, wavelength);
        }

        public List<double> ReadMultiplePowers(IEnumerable<int> detectors, int wavelength)
        {
            return simulatedPowerMeterDelegate.ReadMultiplePowers(detectors, wavelength);
        }

        /// <summary>
        /// Reads PDL then BR and packs the IL average, PDL and BR value together.
        /// </summary>
        public PDLAndBRReading ReadPDLAndBR(int detector, int wavelength)
        {
            PDLReading pdlReading = ReadPDL(detector, wavelength);
            ReadingValue brReading = ReadBR(wavelength);
            return new PDLAndBRReading(pdlReading.ILAverage, pdlReading.PDL, brReading);
        }

        /// <summary>
        /// Takes IL from the power meter delegate and draws PDL uniformly in [PDLMin, PDLMax),
        /// sharing the random generator with reference draws.
        /// </summary>
        public PDLReading ReadPDL(int detector, int wavelength)
        {
            double il = ReadIL(detector, wavelength);
            double pdl = PDLMin + random.NextDouble() * (PDLMax - PDLMin);
            return new PDLReading(il, pdl);
        }

        public double ReadPower(int detector, int wavelength)
        {
            return simulatedPowerMeterDelegate.ReadPower(detector, wavelength);
        }

        public double ReferenceBR(int wavelength)
        {
            return simulatedBackreflectionMeterDelegate.ReferenceBR(wavelength);
        }

        /// <summary>
        /// Defaults to referencing only the given detector.
        /// </summary>
        public double ReferenceIL(int detector, int wavelength)
        {
            return ReferenceIL(detector, wavelength, false);
        }

        /// <summary>
        /// Blocking counterpart of ReferenceILAsync: it draws a fresh value for this detector and
        /// can copy it to every other detector through SetILReference.
        /// </summary>
        public double ReferenceIL(int detector, int wavelength, bool applyReferenceToAllDetectors)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            List<int> currentChannels = new List<int>();
            foreach(DeviceSwitch deviceSwitch in Switches)
                currentChannels.Add(GetSwitchChannel(deviceSwitch.Index));

            PolarizedILReference reference = GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: simulatedPolarizationControllerDelegate.GetPolarizationState());

			// Each other detector's entry for this wavelength, switch setting and polarization
			// state receives the same value; the referenced detector is skipped because it already
			// holds it.
			if (applyReferenceToAllDetectors)
			{
				for(int i = 1; i <= NumberOfDetectors; i++)
				{
					if (i != detector)
						SetILReference(i, wavelength, reference.Value);
				}
			}
			// Blocks 100 ms after all values are stored.
			Thread.Sleep(100);
			return reference.Value;
        }

        /// <summary>
        /// Blocking counterpart of ReferencePDLAsync; the guards run after the result list is
        /// created but before any channel is read.
        /// </summary>
        public List<double> ReferencePDL(int detector, int wavelength)
        {
            List<double> references = new List<double>();
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);
           
            List<int> currentChannels = new List<int>();
            foreach (DeviceSwitch deviceSwitch in Switches)
                currentChannels.Add(GetSwitchChannel(deviceSwitch.Index));

            // The orders match GetPDLReferences, so the returned lists line up index by index.
            if (polarizationMode == EPolarizationMode.Standard)
            {
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.LeftHandCircular).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Vertical).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.RightHandCircular).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Negative45).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Horizontal).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Positive45).Value);
            }
            else
            {
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Horizontal).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Positive45).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.Vertical).Value);
                references.Add(GetNewPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: EPolarizationState.RightHandCircular).Value);
            }

            Thread.Sleep(100);
            return references;
        }

        public void SetBRReference(int wavelength, double reference)
        {
            simulatedBackreflectionMeterDelegate.SetBRReference(wavelength, reference);
        }

        /// <summary>
        /// Finds or creates the entry for the current switch channels and polarization state,
        /// waits, then overwrites its value with the given reference.
        /// </summary>
        public void SetILReference(int detector, int wavelength, double reference)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            List<int> currentChannels = new List<int>();
            foreach (DeviceSwitch deviceSwitch in Switches)
                currentChannels.Add(GetSwitchChannel(deviceSwitch.Index));

            PolarizedILReference polarizedReference = GetPolarizedILReference(detector: detector, wavelength: wavelength, channels: currentChannels, polarizationState: simulatedPolarizationControllerDelegate.GetPolarizationState());
            Thread.Sleep(10);
            polarizedReference.Value = reference;
        }

        /// <summary>
        /// The value is not checked; it only changes which states later PDL reference calls use.
        /// </summary>
        public void SetPolarizationMode(EPolarizationMode polarizationMode)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            Thread.Sleep(10);
            this.polarizationMode = polarizationMode;
        }

        public void SetPolarizationState(EPolarizationState polarizationState)
        {
            simulatedPolarizationControllerDelegate.SetPolarizationState(polarizationState);
        }

        public void SetWaveplatePosition(int waveplateIndex, double position)
        {
            simulatedPolarizationControllerDelegate.SetWaveplatePosition(waveplateIndex, position);
        }

        public void TurnOffLaser()
        {
            simulatedLaserSourceDelegate.TurnOffLaser();
        }

        /// <summary>
        /// Forwards the wavelength to the laser delegate, which decides whether it is acceptable.
        /// </summary>
        public void TurnOnLaser(int wavelength)
        {
            simulatedLaserSourceDelegate.TurnOnLaser(wavelength);
        }
	}
}
