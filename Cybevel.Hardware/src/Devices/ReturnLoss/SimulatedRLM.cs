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
using Cybevel.Hardware.Devices.ReturnLoss.Trace;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;

namespace Cybevel.Hardware.Devices.ReturnLoss
{
    /// <summary>
    /// Simulated return loss meter that returns random readings within configurable ranges. Power,
    /// IL, detector, laser and switch behaviour is forwarded to the shared simulation delegates; the
    /// RL, length, gain, position B and IL resolution modes, the DUT IL of each wavelength and the RL
    /// references of each switch-channel combination are kept here. Synchronous versions of the
    /// methods marked GenerateSyncMethod are generated from the async members.
    /// </summary>
    [GenerateSyncMethods]
    public partial class SimulatedRLM : SimulatedCybevelDevice, IRLM, IDetectorDeviceWithDarking, ISimulatedInsertionLossMeter
    {
        private readonly ERLMModel model;
        private List<int> wavelengths;
        private int numberOfDetectors;
        private IReadOnlyList<DeviceDetector> detectors;
        private List<DeviceSwitch> switches;
        private int numberOfOutputs;
        private FiberInformation fiber;

        private ERLMode rlMode;
        private ELengthMode lengthMode;
        private EGainMode gainMode;
        private EPositionBMode positionBMode;
        private EResolution ilResolution;
        private readonly List<DUTIL> dutILs;
        private readonly List<RLReference> rlReferences;
        private readonly Random random;

        private readonly SimulatedPowerMeterDelegate simulatedPowerMeterDelegate;
        private readonly SimulatedDetectorDeviceDelegate simulatedDetectorDeviceDelegate;
        private readonly SimulatedLaserSourceDelegate simulatedLaserSourceDelegate;
        private readonly SimulatedSwitchControllerDelegate simulatedSwitchControllerDelegate;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        private readonly RLMSupportedModesResolver supportedModesResolver;

        /// <summary>
        /// Simulated RLM whose switches are given as channel counts. The first count is the output
        /// switch (switch 0, 1 or 2 channels); later counts keep their position as their index and a
        /// count of 0 leaves that index out. The arguments are checked in this order: wavelength
        /// count, detector count, switch count, output switch channels, then each other switch.
        /// </summary>
        internal SimulatedRLM(string serialNumber, IEnumerable<int> wavelengths, int numberOfDetectors, IEnumerable<int> switchChannelCounts,
            ICatalogProvider catalogProvider, Version firmwareVersion = null, EFiberType fiberType = EFiberType.Unknown,
            ECoreSize coreSize = ECoreSize.Unknown, ERLMModel model = ERLMModel.RLM100)
            : this(serialNumber, wavelengths, numberOfDetectors, () => CreateSwitches(switchChannelCounts, catalogProvider),
                catalogProvider, firmwareVersion, fiberType, coreSize, model)
        {
        }

        /// <summary>
        /// Simulated RLM with an output switch of numberOfOutputs channels (switch 0, 1 or 2
        /// channels) and up to two external device switches, which become switches 1 and 2. As on
        /// the real RLM, an external switch 1 is then the output switch that NumberOfOutputs
        /// reports. The arguments are checked in this order: wavelength count, detector count,
        /// number of outputs, then the external switches.
        /// </summary>
        internal SimulatedRLM(string serialNumber, IEnumerable<int> wavelengths, int numberOfDetectors, int numberOfOutputs,
            IEnumerable<SimulatedExternalDeviceSwitchInformation> externalDeviceSwitches, ICatalogProvider catalogProvider,
            Version firmwareVersion = null, EFiberType fiberType = EFiberType.Unknown, ECoreSize coreSize = ECoreSize.Unknown,
            ERLMModel model = ERLMModel.RLM100)
            : this(serialNumber, wavelengths, numberOfDetectors, () => CreateSwitches(numberOfOutputs, externalDeviceSwitches, catalogProvider),
                catalogProvider, firmwareVersion, fiberType, coreSize, model)
        {
        }

        /// <summary>
        /// The switches are created through createSwitches after the wavelength and detector checks,
        /// so the checks keep their order whichever way the switches are described.
        /// </summary>
        private SimulatedRLM(string serialNumber, IEnumerable<int> wavelengths, int numberOfDetectors, Func<List<DeviceSwitch>> createSwitches,
            ICatalogProvider catalogProvider, Version firmwareVersion, EFiberType fiberType, ECoreSize coreSize, ERLMModel model)
            : base(serialNumber, catalogProvider, firmwareVersion)
        {
            if (wavelengths.Count() < 1 || wavelengths.Count() > 4)
            {
                throw new ArgumentException(catalogProvider
                    .CurrentCatalog.GetString(
                        "Invalid number of wavelengths. The simulated RLM must have between 1 and 4 wavelengths. Number of wavelengths: {0}.",
                        wavelengths.Count()));
            }

            if (numberOfDetectors < 0)
            {
                throw new ArgumentException(catalogProvider
                    .CurrentCatalog.GetString(
                        "Invalid number of detectors. The simulated RLM must have 0 or more detectors. Number of detectors: {0}.",
                        numberOfDetectors));
            }

            // Detectors are numbered from 1, as on the other simulated meters.
            List<DeviceDetector> detectorsList = new List<DeviceDetector>();
            for (int simulatedDetector = 1; simulatedDetector <= numberOfDetectors; simulatedDetector++)
            {
                detectorsList.Add(new DeviceDetector(simulatedDetector, new Version("00.28.00")));
            }
            Detectors = detectorsList;

            Switches = createSwitches();
            Fiber = new FiberInformation(fiberType, coreSize);
            this.model = model;

            simulatedPowerMeterDelegate = new SimulatedPowerMeterDelegate(this, catalogProvider);
            simulatedDetectorDeviceDelegate = new SimulatedDetectorDeviceDelegate(this, catalogProvider);
            simulatedLaserSourceDelegate = new SimulatedLaserSourceDelegate(this, catalogProvider);
            simulatedSwitchControllerDelegate = new SimulatedSwitchControllerDelegate(this, catalogProvider);
            deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
            supportedModesResolver = new RLMSupportedModesResolver();
            random = new Random();

            Wavelengths = wavelengths.ToList();
            NumberOfDetectors = numberOfDetectors;

            // As on the real RLM, switch 1 is the output switch when there is one, else switch 0.
            int outputSwitchIndex = new OutputSwitchIndexResolver().DetermineOuputSwitchIndex(this);
            simulatedLaserSourceDelegate.SetOutputSwitchIndex(outputSwitchIndex);
            NumberOfOutputs = Switches[outputSwitchIndex].NumberOfChannels;

            // Fast is supported by every model, fibre and firmware; the length mode starts on the
            // shortest one the model and fibre support.
            rlMode = ERLMode.Fast;
            lengthMode = supportedModesResolver.DetermineSupportedLengthModes(model, fiberType)[0];
            gainMode = EGainMode.Normal;
            positionBMode = EPositionBMode.EOF;
            ilResolution = EResolution.TwoDigits;
            dutILs = this.wavelengths.Select(wavelength => new DUTIL(wavelength)).ToList();
            rlReferences = new List<RLReference>();

            ConfigureIL(0.0, 0.15);
            ConfigureILReference(2.0, 5.0);
            ConfigurePower(-3.15, -3.00);
            ConfigureMonitorPower(-30.0, -30.0);
            ConfigureRLReference(35.0, 36.0);
            ConfigureRL(65.0, 75.0);
            ConfigureLength(1.0, 10.0);

            // From here on, Switches enforces the initialization check like every other property.
            creatingDevice = false;
        }

        /// <inheritdoc cref="IDevice.Name" />
        public override string Name => "RLM";

        /// <summary>
        /// The model given when the simulated device was created.
        /// </summary>
        public ERLMModel Model
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return model;
            }
        }

        /// <summary>
        /// True from firmware 2.3.0, as on the real RLM.
        /// </summary>
        public bool SupportsILResolution
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return FirmwareVersion >= new Version(2, 3, 0);
            }
        }

        /// <summary>
        /// True from firmware 2.8.5, as on the real RLM.
        /// </summary>
        public bool SupportsMaximumResolutionRL
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return FirmwareVersion >= new Version(2, 8, 5);
            }
        }

        /// <summary>
        /// The RL modes of the model, fibre type and firmware version (known once initialized).
        /// </summary>
        public IReadOnlyList<ERLMode> SupportedRLModes
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return supportedModesResolver.DetermineSupportedRLModes(model, fiber.FiberType, FirmwareVersion);
            }
        }

        /// <summary>
        /// The length modes of the model and fibre type.
        /// </summary>
        public IReadOnlyList<ELengthMode> SupportedLengthModes
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return supportedModesResolver.DetermineSupportedLengthModes(model, fiber.FiberType);
            }
        }

        /// <inheritdoc cref="IDetectorDevice.NumberOfDetectors" />
        public int NumberOfDetectors
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return numberOfDetectors;
            }
            private set => numberOfDetectors = value;
        }

        /// <inheritdoc cref="IRLM.Detectors" />
        public IReadOnlyList<DeviceDetector> Detectors
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return detectors;
            }
            private set => detectors = value;
        }

        IReadOnlyList<IModule> IDetectorDevice.Detectors => Detectors;

        /// <inheritdoc cref="ILaserSource.NumberOfOutputs" />
        public int NumberOfOutputs
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return numberOfOutputs;
            }
            private set => numberOfOutputs = value;
        }

        /// <inheritdoc cref="IWavelengthDevice.Wavelengths" />
        public List<int> Wavelengths
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return wavelengths;
            }
            private set => wavelengths = value;
        }

        /// <inheritdoc cref="ISwitchController.Switches" />
        public List<DeviceSwitch> Switches
        {
            get
            {
                // The constructor and the output switch resolver read Switches before the device
                // is initialized.
                if (!creatingDevice)
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                }

                return switches;
            }
            private set => switches = value;
        }

        /// <inheritdoc cref="IFiberDevice.Fiber" />
        public FiberInformation Fiber
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return fiber;
            }
            private set => fiber = value;
        }

        /// <summary>
        /// The simulation can always turn the laser off.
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
        /// Always true: callers are expected to call SaveILReferencesAsync after setting IL
        /// references.
        /// </summary>
        public bool RequiresILReferenceSave => true;

        /// <summary>
        /// Lower bound of simulated RL readings (dB), set by ConfigureRL.
        /// </summary>
        public double RLMin { get; private set; }

        /// <summary>
        /// Upper bound of simulated RL readings (dB), set by ConfigureRL.
        /// </summary>
        public double RLMax { get; private set; }

        /// <summary>
        /// Lower bound of simulated RL references (dB), set by ConfigureRLReference.
        /// </summary>
        public double RLReferenceMin { get; private set; }

        /// <summary>
        /// Upper bound of simulated RL references (dB), set by ConfigureRLReference.
        /// </summary>
        public double RLReferenceMax { get; private set; }

        /// <summary>
        /// Lower bound of simulated lengths, set by ConfigureLength.
        /// </summary>
        public double LengthMin { get; private set; }

        /// <summary>
        /// Upper bound of simulated lengths, set by ConfigureLength.
        /// </summary>
        public double LengthMax { get; private set; }

        /// <inheritdoc cref="ISimulatedInsertionLossMeter.ILMin" />
        public double ILMin => simulatedPowerMeterDelegate.ILMin;

        /// <inheritdoc cref="ISimulatedInsertionLossMeter.ILMax" />
        public double ILMax => simulatedPowerMeterDelegate.ILMax;

        /// <inheritdoc cref="ISimulatedInsertionLossMeter.ILReferenceMin" />
        public double ILReferenceMin => simulatedPowerMeterDelegate.ILReferenceMin;

        /// <inheritdoc cref="ISimulatedInsertionLossMeter.ILReferenceMax" />
        public double ILReferenceMax => simulatedPowerMeterDelegate.ILReferenceMax;

        /// <inheritdoc cref="ISimulatedPowerMeter.PowerMin" />
        public double PowerMin => simulatedPowerMeterDelegate.PowerMin;

        /// <inheritdoc cref="ISimulatedPowerMeter.PowerMax" />
        public double PowerMax => simulatedPowerMeterDelegate.PowerMax;

        /// <inheritdoc cref="ISimulatedLaserSource.MonitorPowerMin" />
        public double MonitorPowerMin => simulatedLaserSourceDelegate.MonitorPowerMin;

        /// <inheritdoc cref="ISimulatedLaserSource.MonitorPowerMax" />
        public double MonitorPowerMax => simulatedLaserSourceDelegate.MonitorPowerMax;

        /// <summary>
        /// Sets the range of the simulated RL readings: RLa and RLb are drawn from it and RLtotal
        /// is their sum as reflections, so it lies at or below both.
        /// </summary>
        public void ConfigureRL(double rlMin, double rlMax)
        {
            if (rlMin > rlMax)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("RL minimum value must be less than RL maximum value."));
            }

            RLMin = rlMin;
            RLMax = rlMax;
        }

        /// <summary>
        /// Sets the range that new RL references are drawn from.
        /// </summary>
        public void ConfigureRLReference(double rlReferenceMin, double rlReferenceMax)
        {
            if (rlReferenceMin > rlReferenceMax)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("RL reference minimum value must be less than RL reference maximum value."));
            }

            RLReferenceMin = rlReferenceMin;
            RLReferenceMax = rlReferenceMax;
        }

        /// <summary>
        /// Sets the range of the length reported with each RL reading.
        /// </summary>
        public void ConfigureLength(double lengthMin, double lengthMax)
        {
            if (lengthMin > lengthMax)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Length minimum value must be less than length maximum value."));
            }

            LengthMin = lengthMin;
            LengthMax = lengthMax;
        }

        /// <inheritdoc cref="ISimulatedInsertionLossMeter.ConfigureIL" />
        public void ConfigureIL(double ilMin, double ilMax)
        {
            simulatedPowerMeterDelegate.ConfigureIL(ilMin, ilMax);
        }

        /// <inheritdoc cref="ISimulatedInsertionLossMeter.ConfigureILReference" />
        public void ConfigureILReference(double ilReferenceMin, double ilReferenceMax)
        {
            simulatedPowerMeterDelegate.ConfigureILReference(ilReferenceMin, ilReferenceMax);
        }

        /// <inheritdoc cref="ISimulatedPowerMeter.ConfigurePower" />
        public void ConfigurePower(double powerMin, double powerMax)
        {
            simulatedPowerMeterDelegate.ConfigurePower(powerMin, powerMax);
        }

        /// <inheritdoc cref="ISimulatedLaserSource.ConfigureMonitorPower" />
        public void ConfigureMonitorPower(double monitorPowerMin, double monitorPowerMax)
        {
            simulatedLaserSourceDelegate.ConfigureMonitorPower(monitorPowerMin, monitorPowerMax);
        }

        #region Modes

        /// <inheritdoc cref="IRLM.GetRLModeAsync" />
        [GenerateSyncMethod]
        public async Task<ERLMode> GetRLModeAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            await Task.Delay(10, cancellationToken);
            return rlMode;
        }

        /// <inheritdoc cref="IRLM.SetRLModeAsync" />
        [GenerateSyncMethod]
        public async Task SetRLModeAsync(ERLMode rlMode, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfRLModeIsUnknown(rlMode);
            deviceExceptionDelegate.ThrowExceptionIfSingleModeAndMaximumResolutionRLNotSupported(rlMode);
            deviceExceptionDelegate.ThrowExceptionIfRLModeNotSupported(rlMode);

            await Task.Delay(10, cancellationToken);
            this.rlMode = rlMode;
        }

        /// <inheritdoc cref="IRLM.GetPositionBModeAsync" />
        [GenerateSyncMethod]
        public async Task<EPositionBMode> GetPositionBModeAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            await Task.Delay(10, cancellationToken);
            return positionBMode;
        }

        /// <inheritdoc cref="IRLM.SetPositionBModeAsync" />
        [GenerateSyncMethod]
        public async Task SetPositionBModeAsync(EPositionBMode positionBMode, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            await Task.Delay(10, cancellationToken);
            this.positionBMode = positionBMode;
        }

        /// <inheritdoc cref="IRLM.GetGainModeAsync" />
        [GenerateSyncMethod]
        public async Task<EGainMode> GetGainModeAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            await Task.Delay(10, cancellationToken);
            return gainMode;
        }

        /// <inheritdoc cref="IRLM.SetGainModeAsync" />
        [GenerateSyncMethod]
        public async Task SetGainModeAsync(EGainMode gainMode, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            await Task.Delay(10, cancellationToken);
            this.gainMode = gainMode;
        }

        /// <inheritdoc cref="IRLM.GetLengthModeAsync" />
        [GenerateSyncMethod]
        public async Task<ELengthMode> GetLengthModeAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            await Task.Delay(10, cancellationToken);
            return lengthMode;
        }

        /// <inheritdoc cref="IRLM.SetLengthModeAsync" />
        [GenerateSyncMethod]
        public async Task SetLengthModeAsync(ELengthMode lengthMode, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfLengthModeNotSupported(lengthMode);

            await Task.Delay(10, cancellationToken);
            this.lengthMode = lengthMode;
        }

        /// <inheritdoc cref="IRLM.GetILResolutionAsync" />
        [GenerateSyncMethod]
        public async Task<EResolution> GetILResolutionAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfILResolutionNotSupported();

            await Task.Delay(10, cancellationToken);
            return ilResolution;
        }

        /// <inheritdoc cref="IRLM.SetILResolutionAsync" />
        [GenerateSyncMethod]
        public async Task SetILResolutionAsync(EResolution resolution, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfILResolutionNotSupported();
            deviceExceptionDelegate.ThrowExceptionIfILResolutionIs1Digit(resolution);

            await Task.Delay(10, cancellationToken);
            ilResolution = resolution;
        }

        #endregion

        #region DUT IL and RL

        /// <inheritdoc cref="IRLM.GetDUTILAsync" />
        [GenerateSyncMethod]
        public async Task<double> GetDUTILAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

            await Task.Delay(10, cancellationToken);
            return dutILs.First(dutIL => dutIL.Wavelength == wavelength).Value;
        }

        /// <inheritdoc cref="IRLM.SetDUTILAsync" />
        [GenerateSyncMethod]
        public async Task SetDUTILAsync(int wavelength, double il, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

            await Task.Delay(10, cancellationToken);
            dutILs.First(dutIL => dutIL.Wavelength == wavelength).Value = il;
        }

        /// <summary>
        /// The RL reference of the current switch channels. The first query on a combination draws
        /// one from the RL reference range and keeps it until it is referenced again or set.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> GetRLReferenceAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            var reference = await GetOrAddRLReferenceAsync(cancellationToken);

            await Task.Delay(10, cancellationToken);
            return reference.Value;
        }

        /// <summary>
        /// Stores the RL reference of the current switch channels as given.
        /// </summary>
        [GenerateSyncMethod]
        public async Task SetRLReferenceAsync(double reference, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            var rlReference = await GetOrAddRLReferenceAsync(cancellationToken);
            rlReference.Value = reference;

            await Task.Delay(10, cancellationToken);
        }

        /// <summary>
        /// Draws a new RL reference from the RL reference range for the current switch channels and
        /// returns it.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> ReferenceRLAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            var reference = await GetOrAddRLReferenceAsync(cancellationToken);
            reference.Value = NextRLReference();

            await Task.Delay(100, cancellationToken);
            return reference.Value;
        }

        /// <summary>
        /// Draws RLa and RLb from the RL range and the length from the length range; RLtotal is the
        /// two reflections added.
        /// </summary>
        [GenerateSyncMethod]
        public Task<RLReading> ReadRLAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            return InternalReadRLAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// As <see cref="ReadRLAsync(int, CancellationToken)"/>; the simulation draws the same
        /// reading whatever the length reference.
        /// </summary>
        [GenerateSyncMethod]
        public Task<RLReading> ReadRLAsync(int wavelength, double lengthReference, CancellationToken cancellationToken = default)
        {
            return InternalReadRLAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// As <see cref="ReadRLAsync(int, CancellationToken)"/>; the simulation draws the same
        /// reading whatever the length references.
        /// </summary>
        [GenerateSyncMethod]
        public Task<RLReading> ReadRLAsync(int wavelength, double lengthReferenceA, double lengthReferenceB, CancellationToken cancellationToken = default)
        {
            return InternalReadRLAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// The simulation keeps no trace: the RLM type follows the fibre type (single mode when
        /// unknown) and the index of the largest reflection is 0.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<TraceDiagnostics> GetTraceDiagnosticsAsync(CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();

            await Task.Delay(10, cancellationToken);
            var singleMode = fiber.FiberType == EFiberType.Unknown || fiber.FiberType == EFiberType.SingleMode;
            return new TraceDiagnostics { RLMType = singleMode ? ERLMType.SingleMode : ERLMType.Multimode, Index = 0 };
        }

        #endregion

        #region Power, IL, laser and switches

        /// <inheritdoc cref="ILaserSource.ChangeOutputChannelAsync(int)" />
        [GenerateSyncMethod]
        public Task ChangeOutputChannelAsync(int output, CancellationToken cancellationToken = default)
        {
            return simulatedLaserSourceDelegate.ChangeOutputChannelAsync(output, cancellationToken);
        }

        /// <inheritdoc cref="ISwitchController.ChangeSwitchChannelAsync(int,int)" />
        [GenerateSyncMethod]
        public Task ChangeSwitchChannelAsync(int switchIndex, int channel, CancellationToken cancellationToken = default)
        {
            return simulatedSwitchControllerDelegate.ChangeSwitchChannelAsync(switchIndex, channel, cancellationToken);
        }

        /// <inheritdoc cref="ISwitchController.ChangeMultipleSwitchesChannelsAsync(IEnumerable{DeviceSwitchAndChannelPair})" />
        [GenerateSyncMethod]
        public Task ChangeMultipleSwitchesChannelsAsync(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels, CancellationToken cancellationToken = default)
        {
            return simulatedSwitchControllerDelegate.ChangeMultipleSwitchesChannelsAsync(deviceSwitchesAndChannels, cancellationToken);
        }

        /// <inheritdoc cref="ISwitchController.GetSwitchChannelAsync(int)" />
        [GenerateSyncMethod]
        public Task<int> GetSwitchChannelAsync(int switchIndex, CancellationToken cancellationToken = default)
        {
            return simulatedSwitchControllerDelegate.GetSwitchChannelAsync(switchIndex, cancellationToken);
        }

        /// <inheritdoc cref="IDetectorDeviceWithDarking.DarkAllDetectorsAsync" />
        [GenerateSyncMethod]
        public Task DarkAllDetectorsAsync(CancellationToken cancellationToken = default)
        {
            return simulatedDetectorDeviceDelegate.DarkAllDetectorsAsync(cancellationToken);
        }

        /// <inheritdoc cref="IDetectorDeviceWithDarking.DarkDetectorAsync" />
        [GenerateSyncMethod]
        public Task DarkDetectorAsync(int detector, CancellationToken cancellationToken = default)
        {
            return simulatedDetectorDeviceDelegate.DarkDetectorAsync(detector, cancellationToken);
        }

        /// <inheritdoc cref="IDetectorDeviceWithDarking.GetDetectorDarkStateAsync" />
        [GenerateSyncMethod]
        public Task<EDarkState> GetDetectorDarkStateAsync(int detector, CancellationToken cancellationToken = default)
        {
            return simulatedDetectorDeviceDelegate.GetDetectorDarkStateAsync(detector, cancellationToken);
        }

        /// <inheritdoc cref="ILaserSource.GetActiveLaserAsync" />
        [GenerateSyncMethod]
        public Task<int> GetActiveLaserAsync(CancellationToken cancellationToken = default)
        {
            return simulatedLaserSourceDelegate.GetActiveLaserAsync(cancellationToken);
        }

        /// <inheritdoc cref="ILaserSource.GetOutputChannelAsync" />
        [GenerateSyncMethod]
        public Task<int> GetOutputChannelAsync(CancellationToken cancellationToken = default)
        {
            return simulatedLaserSourceDelegate.GetOutputChannelAsync(cancellationToken);
        }

        /// <inheritdoc cref="ILaserSourceWithMonitor.GetFactoryPowerAsync(int,int)" />
        [GenerateSyncMethod]
        public Task<FactoryPowerReading> GetFactoryPowerAsync(int output, int wavelength, CancellationToken cancellationToken = default)
        {
            return simulatedLaserSourceDelegate.GetFactoryPowerAsync(output, wavelength, cancellationToken);
        }

        /// <inheritdoc cref="ILaserSourceWithMonitor.ReadMonitorPowerAsync(int)" />
        [GenerateSyncMethod]
        public Task<double> ReadMonitorPowerAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            return simulatedLaserSourceDelegate.ReadMonitorPowerAsync(wavelength, cancellationToken);
        }

        /// <inheritdoc cref="ILaserSource.TurnOffLaserAsync" />
        [GenerateSyncMethod]
        public Task TurnOffLaserAsync(CancellationToken cancellationToken = default)
        {
            return simulatedLaserSourceDelegate.TurnOffLaserAsync(cancellationToken);
        }

        /// <inheritdoc cref="ILaserSource.TurnOnLaserAsync(int)" />
        [GenerateSyncMethod]
        public Task TurnOnLaserAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            return simulatedLaserSourceDelegate.TurnOnLaserAsync(wavelength, cancellationToken);
        }

        /// <inheritdoc cref="IInsertionLossMeter.GetILReferenceAsync(int,int)" />
        [GenerateSyncMethod]
        public Task<double> GetILReferenceAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            return simulatedPowerMeterDelegate.GetILReferenceAsync(detector, wavelength, cancellationToken);
        }

        /// <inheritdoc cref="IInsertionLossMeter.SetILReferenceAsync(int,int,double)" />
        [GenerateSyncMethod]
        public Task SetILReferenceAsync(int detector, int wavelength, double reference, CancellationToken cancellationToken = default)
        {
            return simulatedPowerMeterDelegate.SetILReferenceAsync(detector, wavelength, reference, cancellationToken);
        }

        /// <inheritdoc cref="IInsertionLossMeter.ReferenceILAsync(int,int)" />
        [GenerateSyncMethod]
        public Task<double> ReferenceILAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            return simulatedPowerMeterDelegate.ReferenceILAsync(detector, wavelength, cancellationToken);
        }

        /// <inheritdoc cref="IInsertionLossMeter.ReferenceILAsync(int,int,bool)" />
        [GenerateSyncMethod]
        public Task<double> ReferenceILAsync(int detector, int wavelength, bool applyReferenceToAllDetectors, CancellationToken cancellationToken = default)
        {
            return simulatedPowerMeterDelegate.ReferenceILAsync(detector, wavelength, applyReferenceToAllDetectors, cancellationToken);
        }

        /// <inheritdoc cref="IPowerMeter.ReadILAsync(int,int)" />
        [GenerateSyncMethod]
        public Task<double> ReadILAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            return simulatedPowerMeterDelegate.ReadILAsync(detector, wavelength, cancellationToken);
        }

        /// <inheritdoc cref="IPowerMeter.ReadPowerAsync(int,int)" />
        [GenerateSyncMethod]
        public Task<double> ReadPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default)
        {
            return simulatedPowerMeterDelegate.ReadPowerAsync(detector, wavelength, cancellationToken);
        }

        /// <inheritdoc cref="IPowerMeter.ReadMultipleILsAsync(IEnumerable{int},int)" />
        [GenerateSyncMethod]
        public Task<List<double>> ReadMultipleILsAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default)
        {
            return simulatedPowerMeterDelegate.ReadMultipleILsAsync(detectors, wavelength, cancellationToken);
        }

        /// <inheritdoc cref="IPowerMeter.ReadMultiplePowersAsync(IEnumerable{int},int)" />
        [GenerateSyncMethod]
        public Task<List<double>> ReadMultiplePowersAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default)
        {
            return simulatedPowerMeterDelegate.ReadMultiplePowersAsync(detectors, wavelength, cancellationToken);
        }

        /// <summary>
        /// Nothing is stored; the simulation only spends about 100 ms, like a save on the device.
        /// </summary>
        [GenerateSyncMethod]
        public async Task SaveILReferencesAsync(CancellationToken cancellationToken = default)
        {
            await Task.Delay(100, cancellationToken);
        }

        #endregion

        #region Private

        [GenerateSyncMethod]
        private async Task<RLReading> InternalReadRLAsync(int wavelength, CancellationToken cancellationToken = default)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);

            var rlA = RLMin + random.NextDouble() * (RLMax - RLMin);
            var rlB = RLMin + random.NextDouble() * (RLMax - RLMin);
            // Return losses add as reflected powers: 70 dB and 70 dB give about 67 dB in total.
            var rlTotal = -10 * Math.Log10(Math.Pow(10, -rlA / 10) + Math.Pow(10, -rlB / 10));
            var length = LengthMin + random.NextDouble() * (LengthMax - LengthMin);

            await Task.Delay(100, cancellationToken);

            return new RLReading(new ReadingValue(rlA, ERangeStatus.InRange), new ReadingValue(rlB, ERangeStatus.InRange),
                new ReadingValue(rlTotal, ERangeStatus.InRange), length);
        }

        /// <summary>
        /// References are kept per switch-channel combination: the channels of every switch, in
        /// the order of Switches. A new combination starts with a reference drawn from the RL
        /// reference range.
        /// </summary>
        [GenerateSyncMethod]
        private async Task<RLReference> GetOrAddRLReferenceAsync(CancellationToken cancellationToken = default)
        {
            var currentChannels = new List<int>();
            foreach (var deviceSwitch in Switches)
            {
                currentChannels.Add(await GetSwitchChannelAsync(deviceSwitch.Index, cancellationToken));
            }

            var reference = rlReferences.FirstOrDefault(rlReference => rlReference.SwitchChannels.SequenceEqual(currentChannels));
            if (reference == null)
            {
                reference = new RLReference(currentChannels) { Value = NextRLReference() };
                rlReferences.Add(reference);
            }

            return reference;
        }

        private double NextRLReference() => RLReferenceMin + random.NextDouble() * (RLReferenceMax - RLReferenceMin);

        private static List<DeviceSwitch> CreateSwitches(IEnumerable<int> switchChannelCounts, ICatalogProvider catalogProvider)
        {
            if (switchChannelCounts.Count() < 1 || switchChannelCounts.Count() > 3)
            {
                throw new ArgumentException(catalogProvider
                    .CurrentCatalog.GetString(
                        "Invalid number of switches. The simulated RLM must have between 1 and 3 switches. Number of switches: {0}.",
                        switchChannelCounts.Count()));
            }

            List<int> switchChannelCountsList = switchChannelCounts.ToList();
            ThrowIfOutputSwitchChannelsOutOfRange(switchChannelCountsList[0], catalogProvider);
            var switches = new List<DeviceSwitch> { new DeviceSwitch(0, switchChannelCountsList[0]) };
            for (int switchIdx = 1; switchIdx < switchChannelCountsList.Count; switchIdx++)
            {
                if (switchChannelCountsList[switchIdx] < 0)
                {
                    throw new ArgumentException(catalogProvider
                        .CurrentCatalog.GetString(
                            "Invalid switch channel count. Switch {0} must have 0 or more channels. Number of channels: {1}.",
                            switchIdx, switchChannelCountsList[switchIdx]));
                }

                // A count of zero leaves this switch index unused.
                if (switchChannelCountsList[switchIdx] > 0)
                {
                    switches.Add(new DeviceSwitch(switchIdx, switchChannelCountsList[switchIdx]));
                }
            }

            return switches;
        }

        private static List<DeviceSwitch> CreateSwitches(int numberOfOutputs, IEnumerable<SimulatedExternalDeviceSwitchInformation> externalDeviceSwitches,
            ICatalogProvider catalogProvider)
        {
            ThrowIfOutputSwitchChannelsOutOfRange(numberOfOutputs, catalogProvider);
            if (externalDeviceSwitches is null)
            {
                throw new ArgumentNullException(nameof(externalDeviceSwitches), catalogProvider
                    .CurrentCatalog.GetString("External device switches cannot be null."));
            }

            // The RLM addresses switches 0 to 2, so at most two external switches follow the
            // output switch.
            if (externalDeviceSwitches.Count() > 2)
            {
                throw new ArgumentException(catalogProvider
                    .CurrentCatalog.GetString(
                        "Invalid number of external device switches. The simulated RLM must have between 0 and 2 external device switches. Number of external device switches: {0}.",
                        externalDeviceSwitches.Count()));
            }

            var switches = new List<DeviceSwitch> { new DeviceSwitch(0, numberOfOutputs) };
            foreach (var externalDeviceSwitch in externalDeviceSwitches)
            {
                switches.Add(new ExternalDeviceSwitch(switches.Count, externalDeviceSwitch.NumberOfChannels, externalDeviceSwitch.SerialNumber,
                    externalDeviceSwitch.FirmwareVersion, externalDeviceSwitch.Fiber));
            }

            return switches;
        }

        private static void ThrowIfOutputSwitchChannelsOutOfRange(int numberOfChannels, ICatalogProvider catalogProvider)
        {
            if (numberOfChannels < 1 || numberOfChannels > 2)
            {
                throw new ArgumentException(catalogProvider
                    .CurrentCatalog.GetString(
                        "Invalid switch channel count. The output switch (switch 0) must have between 1 and 2 channels. Number of channels: {0}.",
                        numberOfChannels));
            }
        }

        #endregion
    }
}
