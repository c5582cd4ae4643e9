/*
 * Simulates a PEM device behind IPEM and ISimulatedInsertionLossMeter, answering readings with
 * random values drawn from configurable ranges. The constructor builds one detector, one switch
 * sized to the requested number of outputs, and five delegates that all receive this instance.
 * Laser, switch, dark, IL reference and power range calls are forwarded to those delegates. PER,
 * angle and maximum-power ranges are kept here and feed ReadPER, ReadMinimumPower and
 * ReadMaximumPower, which wait a fixed time before returning. Each async member has a blocking
 * twin further down; where the async version awaits Task.Delay, the twin uses Thread.Sleep and
 * takes no cancellation token.
 */
using System;
using System.Collections.Generic;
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

namespace Cybevel.Hardware.Devices.Polarization
{
    [GenerateSyncMethods]
    public class SimulatedPEM : SimulatedCybevelDevice, IPEM, ISimulatedInsertionLossMeter
    {
        /// <summary>
        /// One generator per instance, shared by every Read* method. Each reading takes several
        /// draws from it in a fixed order, and that order decides which random value ends up in
        /// which field.
        /// </summary>
        private readonly Random random;
        override public string Name => "PEM";

        /// <summary>
        /// Set once in the constructor to a one-item list holding the wavelength passed in.
        /// </summary>
        private List<int> wavelengths;
        private int numberOfDetectors;
        private IReadOnlyList<DeviceDetector> detectors;
        /// <summary>
        /// Range bounds for the simulated readings. ConfigurePER, ConfigureAngle and
        /// ConfigureMaximumPower are the only writers, and each rejects a minimum above its
        /// maximum, so Min &lt;= Max holds for every pair.
        /// </summary>
        public double PERMin { get; private set; }
        public double PERMax { get; private set; }
        public double AngleMin { get; private set; }
        public double AngleMax { get; private set; }
        public double MaximumPowerMin { get; private set; }
        public double MaximumPowerMax { get; private set; }

        /// <summary>
        /// Only stored and returned by the PER mode getters and setters; no reading in this class
        /// depends on it.
        /// </summary>
        private EPERMode perMode;
        /// <summary>
        /// Starts Off. Any other state makes ReadPER report IL as NaN instead of a random value.
        /// </summary>
        private EAutoPowerAdjustmentState autoPowerAdjustmentState;
        private List<DeviceSwitch> switches;
        private int numberOfOutputs;
        private FiberInformation fiber;
        private readonly SimulatedPowerMeterDelegate simulatedPowerMeterDelegate;
        private readonly SimulatedDetectorDeviceDelegate simulatedDetectorDeviceDelegate;
        private readonly SimulatedLaserSourceDelegate simulatedLaserSourceDelegate;
        private readonly SimulatedSwitchControllerDelegate simulatedSwitchControllerDelegate;
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;

        /// <summary>
        /// Throws ArgumentException when numberOfOutputs is below 1, with the count formatted into
        /// the catalog message. Switches and Fiber are assigned before the delegates are created
        /// with this instance. The Configure* defaults run after that, and creatingDevice is
        /// cleared as the last step.
        /// </summary>
        internal SimulatedPEM(string serialNumber, int wavelength, int numberOfOutputs,
                              ICatalogProvider catalogProvider, Version firmwareVersion = null) : base(serialNumber, catalogProvider, firmwareVersion)
        {
            random = new Random();
            // A single detector at index 0, assigned before the output count is validated.
            Detectors = new List<DeviceDetector> { new DeviceDetector(0, new Version("00.28.00")) };
            if (numberOfOutputs < 1)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Invalid number of outputs. The PEM must have 1 or more outputs. Number of outputs: {0}.", numberOfOutputs));
            }
            // One switch whose second argument is the output count; for example, numberOfOutputs 4
            // gives DeviceSwitch(0, 4).
            Switches = new List<DeviceSwitch>
            {
                new DeviceSwitch(0, numberOfOutputs)
            };
            Fiber = new FiberInformation(EFiberType.Panda, ECoreSize.Unknown);

            simulatedPowerMeterDelegate = new SimulatedPowerMeterDelegate(this, catalogProvider);
            simulatedDetectorDeviceDelegate = new SimulatedDetectorDeviceDelegate(this, catalogProvider);
            simulatedLaserSourceDelegate = new SimulatedLaserSourceDelegate(this, catalogProvider);
            simulatedSwitchControllerDelegate = new SimulatedSwitchControllerDelegate(this, catalogProvider);
            deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
            Wavelengths = new List<int> { wavelength };
            NumberOfDetectors = 1;
            // Index 0 is the position of the only entry in Switches.
            simulatedLaserSourceDelegate.SetOutputSwitchIndex(0);
            NumberOfOutputs = numberOfOutputs;

            perMode = EPERMode.Fast;
            autoPowerAdjustmentState = EAutoPowerAdjustmentState.Off;

            // Default ranges. IL, IL reference and power go to the power meter delegate, while
            // angle, PER and maximum power are validated and stored here. ConfigurePower and
            // ConfigureMaximumPower receive the same -3.15 to -3.0 defaults.
            ConfigureIL(0.0, 0.15);
            ConfigureILReference(2.0, 5.0);
            ConfigurePower(-3.15, -3.0);
            ConfigureAngle(0.0, 90.0);
            ConfigurePER(25.0, 30.0);
            ConfigureMaximumPower(-3.15, -3.0);
            // From here on, reading Switches runs the initialization check; see the Switches
            // getter.
            creatingDevice = false;
        }

        /// <summary>
        /// Fixed to EPEMModel.PEM400 whatever the constructor arguments.
        /// ThrowExceptionIfUninitialized runs first, as it does in most members here.
        /// </summary>
        public EPEMModel Model
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return EPEMModel.PEM400;
            }
        }

        /// <summary>
        /// Always false, even though TurnOffLaser and TurnOffLaserAsync are still forwarded to the
        /// laser source delegate.
        /// </summary>
        public bool SupportsTurningOffLaser
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return false;
            }
        }

        /// <summary>
        /// Set to 1 in the constructor, matching the single entry in Detectors.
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
        /// Explicit interface view of the same list. It goes through the public getter, so the
        /// initialization check still runs. IReadOnlyList covariance lets the DeviceDetector list
        /// be returned as IModule items.
        /// </summary>
        IReadOnlyList<IModule> IDetectorDevice.Detectors => Detectors;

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
        /// Unlike the other getters, this one skips the initialization check while creatingDevice
        /// is true. That lets Switches be read during construction, before the constructor clears
        /// the flag on its last line.
        /// </summary>
        public List<DeviceSwitch> Switches
        {
            get
            {
                if (!creatingDevice)
                {
                    deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                }
                return switches;
            }

            private set
            {
                switches = value;
            }
        }

        /// <summary>
        /// Set in the constructor to a Panda fiber with ECoreSize.Unknown and not changed
        /// afterwards.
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
        /// These range getters forward straight to the power meter delegate and, unlike the
        /// properties above, make no initialization check in this class.
        /// </summary>
        public double PowerMin => simulatedPowerMeterDelegate.PowerMin;

        public double PowerMax => simulatedPowerMeterDelegate.PowerMax;

        public double ILMin => simulatedPowerMeterDelegate.ILMin;

        public double ILMax => simulatedPowerMeterDelegate.ILMax;

        public double ILReferenceMin => simulatedPowerMeterDelegate.ILReferenceMin;

        public double ILReferenceMax => simulatedPowerMeterDelegate.ILReferenceMax;

        /// <summary>
        /// Equal bounds are accepted and make every PER draw equal to that value; only perMin above
        /// perMax throws. No initialization check runs here, which lets the constructor call it.
        /// </summary>
        public void ConfigurePER(double perMin, double perMax)
        {
            if (perMin > perMax)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("PER minimum value must be less than PER maximum value."));
            }
            PERMin = perMin;
            PERMax = perMax;
        }

        /// <summary>
        /// Both bounds must lie in the closed range -90 to 90 and be in order. The checks run
        /// minimum range, then maximum range, then order, so (100, 50) reports the minimum as out
        /// of range. (-45, 45) is accepted, while (45, -45) fails the order check.
        /// </summary>
        public void ConfigureAngle(double angleMin, double angleMax)
        {
            if (angleMin < -90 || angleMin > 90)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Angle minimum value out of range. Angle must be between -90 and 90."));
            }
            if (angleMax < -90 || angleMax > 90)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Angle maximum value out of range. Angle must be between -90 and 90."));
            }
            if (angleMin > angleMax)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Angle minimum value must be less than Angle maximum value."));
            }
            AngleMin = angleMin;
            AngleMax = angleMax;
        }

        /// <summary>
        /// Only the order of the bounds is checked, not their values. ReadMinimumPower later
        /// subtracts a PER draw from a draw in this range.
        /// </summary>
        public void ConfigureMaximumPower(double maximumPowerMin, double maximumPowerMax)
        {
            if (maximumPowerMin > maximumPowerMax)
            {
                throw new ArgumentException(catalogProvider.CurrentCatalog.GetString("Maximum Power minimum value must be less than Maximum Power maximum value."));
            }
            MaximumPowerMin = maximumPowerMin;
            MaximumPowerMax = maximumPowerMax;
        }

        [GenerateSyncMethod]
        public async Task ChangeOutputChannelAsync(int output, CancellationToken cancellationToken = default(CancellationToken))
        {
            await simulatedLaserSourceDelegate.ChangeOutputChannelAsync(output, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task ChangeSwitchChannelAsync(int switchIndex, int channel, CancellationToken cancellationToken = default(CancellationToken))
        {
            await simulatedSwitchControllerDelegate.ChangeSwitchChannelAsync(switchIndex, channel, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task ChangeMultipleSwitchesChannelsAsync(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels,
                                                              CancellationToken cancellationToken = default(CancellationToken))
        {
            await simulatedSwitchControllerDelegate.ChangeMultipleSwitchesChannelsAsync(deviceSwitchesAndChannels, cancellationToken);
        }

        /// <summary>
        /// IL, IL reference and power ranges are held by the power meter delegate, and PowerMin
        /// through ILReferenceMax read them back from it.
        /// </summary>
        public void ConfigureIL(double ilMin, double ilMax)
        {
            simulatedPowerMeterDelegate.ConfigureIL(ilMin, ilMax);
        }

        public void ConfigureILReference(double ilReferenceMin, double ilReferenceMax)
        {
            simulatedPowerMeterDelegate.ConfigureILReference(ilReferenceMin, ilReferenceMax);
        }

        public void ConfigurePower(double powerMin, double powerMax)
        {
            simulatedPowerMeterDelegate.ConfigurePower(powerMin, powerMax);
        }

        [GenerateSyncMethod]
        public async Task DarkAllDetectorsAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Darks each detector by its index; the single detector has index 0.
            foreach (var detector in Detectors)
            {
                await DarkDetectorAsync(detector.Index, cancellationToken);
            }
        }

        /// <summary>
        /// Returns the delegate's task directly without awaiting it.
        /// </summary>
        [GenerateSyncMethod]
        public Task DarkDetectorAsync(int detector, CancellationToken cancellationToken = default(CancellationToken))
        {
            return simulatedDetectorDeviceDelegate.DarkDetectorAsync(detector, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<int> GetActiveLaserAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return await simulatedLaserSourceDelegate.GetActiveLaserAsync(cancellationToken);
        }

        /// <summary>
        /// This method is not async, so the NotSupportedException is thrown at the call itself and
        /// is never stored in a returned task.
        /// </summary>
        [GenerateSyncMethod]
        public Task<EDarkState> GetDetectorDarkStateAsync(int detector, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException(this.catalogProvider.CurrentCatalog.GetString(
                "Getting detector dark states is currently not supported by the {0}", this.Name));
        }

        [GenerateSyncMethod]
        public async Task<double> GetILReferenceAsync(int detector, int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await simulatedPowerMeterDelegate.GetILReferenceAsync(detector, wavelength, cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<int> GetOutputChannelAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            return await simulatedLaserSourceDelegate.GetOutputChannelAsync(cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task<int> GetSwitchChannelAsync(int switchIndex, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await simulatedSwitchControllerDelegate.GetSwitchChannelAsync(switchIndex, cancellationToken);
        }

        /// <summary>
        /// IL values appear here only inside ReadPER, even though ILMin and ILMax are configured.
        /// The exception is thrown at the call, like GetDetectorDarkStateAsync.
        /// </summary>
        [GenerateSyncMethod]
        public Task<double> ReadILAsync(int detector, int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException(this.catalogProvider.CurrentCatalog.GetString(
                "Reading IL is currently not supported by the {0}", this.Name));
        }

        [GenerateSyncMethod]
        public async Task<double> ReferenceILAsync(int detector, int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await simulatedPowerMeterDelegate.ReferenceILAsync(detector, wavelength, cancellationToken);
        }

        /// <summary>
        /// Passes applyReferenceToAllDetectors through to the power meter delegate unchanged.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> ReferenceILAsync(int detector, int wavelength, bool applyReferenceToAllDetectors, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await simulatedPowerMeterDelegate.ReferenceILAsync(detector, wavelength, applyReferenceToAllDetectors, cancellationToken);
        }

        [GenerateSyncMethod]
        public Task SetILReferenceAsync(int detector, int wavelength, double reference, CancellationToken cancellationToken = default(CancellationToken))
        {
            throw new NotSupportedException(this.catalogProvider.CurrentCatalog.GetString(
                "Setting the IL reference is currently not supported by the {0}", this.Name));
        }

        [GenerateSyncMethod]
        public async Task TurnOffLaserAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            await simulatedLaserSourceDelegate.TurnOffLaserAsync(cancellationToken);
        }

        [GenerateSyncMethod]
        public async Task TurnOnLaserAsync(int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            await simulatedLaserSourceDelegate.TurnOnLaserAsync(wavelength, cancellationToken);
        }

        /// <summary>
        /// Waits 10 ms before answering. A cancelled token ends the wait with a
        /// TaskCanceledException from Task.Delay.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<EPERMode> GetPERModeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            await Task.Delay(10, cancellationToken);
            return perMode;
        }

        /// <summary>
        /// After the initialization, wavelength and detector checks, it draws four values as min +
        /// r * (max - min), with r from NextDouble in [0, 1). Each value therefore lands in [min,
        /// max), or equals min when the bounds are equal. With the defaults and r = 0.4, IL is 0.0
        /// + 0.4 * 0.15 = 0.06 and PER is 25 + 0.4 * 5 = 27. The draws happen before the 1 s wait,
        /// so cancelling during the wait discards them.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<PERReading> ReadPERAsync(int detector, int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            // When auto power adjustment is not Off, IL is NaN and its draw is skipped, so the
            // PER, angle and power draws shift to different random values.
            double il = autoPowerAdjustmentState == EAutoPowerAdjustmentState.Off ? ILMin + random.NextDouble() * (ILMax - ILMin) : double.NaN;
            double per = PERMin + random.NextDouble() * (PERMax - PERMin);
            double angle = AngleMin + random.NextDouble() * (AngleMax - AngleMin);
            double maximumPower = MaximumPowerMin + random.NextDouble() * (MaximumPowerMax - MaximumPowerMin);

            await Task.Delay(1000, cancellationToken);

            return new PERReading(il, per, angle, maximumPower);
        }

        /// <summary>
        /// Returns a maximum-power draw minus a PER draw. With the defaults the result lies
        /// strictly between -3.15 - 30 = -33.15 and -3.0 - 25 = -28.0. With both r values at 0.5 it
        /// is -3.075 - 27.5 = -30.575.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> ReadMinimumPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            double maximumPower = MaximumPowerMin + random.NextDouble() * (MaximumPowerMax - MaximumPowerMin);
            double per = PERMin + random.NextDouble() * (PERMax - PERMin);

            await Task.Delay(100, cancellationToken);

            return maximumPower - per;
        }

        /// <summary>
        /// The same draw as the maximumPower field of ReadPER, returned after a 100 ms wait.
        /// </summary>
        [GenerateSyncMethod]
        public async Task<double> ReadMaximumPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            double maximumPower = MaximumPowerMin + random.NextDouble() * (MaximumPowerMax - MaximumPowerMin);

            await Task.Delay(100, cancellationToken);

            return maximumPower;
        }

        /// <summary>
        /// The parameter shadows the field, so this. is needed to store it. The value is written
        /// only after the 10 ms wait, so a cancelled call leaves the old mode in place.
        /// </summary>
        [GenerateSyncMethod]
        public async Task SetPERModeAsync(EPERMode perMode, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            await Task.Delay(10, cancellationToken);
            this.perMode = perMode;
        }

        /// <summary>
        /// Affects later ReadPER calls: any state other than Off makes their IL NaN. As with
        /// SetPERModeAsync, cancelling during the wait leaves the old state.
        /// </summary>
        [GenerateSyncMethod]
        public async Task SetAutoPowerAdjustmentStateAsync(EAutoPowerAdjustmentState autoPowerAdjustmentState, CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            await Task.Delay(10, cancellationToken);
            this.autoPowerAdjustmentState = autoPowerAdjustmentState;
        }

        [GenerateSyncMethod]
        public async Task<EAutoPowerAdjustmentState> GetAutoPowerAdjustmentStateAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            await Task.Delay(10, cancellationToken);
            return autoPowerAdjustmentState;
        }

        /// <summary>
        /// Blocking counterparts start here. The forwarded ones call the delegates' synchronous
        /// methods, and none of them take a cancellation token.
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

        public void DarkAllDetectors()
        {
            // Same detector loop as DarkAllDetectorsAsync.
            foreach (var detector in Detectors)
            {
                DarkDetector(detector.Index);
            }
        }

        public void DarkDetector(int detector)
        {
            simulatedDetectorDeviceDelegate.DarkDetector(detector);
        }

        public int GetActiveLaser()
        {
            return simulatedLaserSourceDelegate.GetActiveLaser();
        }

        /// <summary>
        /// Thrown directly, matching GetDetectorDarkStateAsync.
        /// </summary>
        public EDarkState GetDetectorDarkState(int detector)
        {
            throw new NotSupportedException(this.catalogProvider.CurrentCatalog.GetString(
                "Getting detector dark states is currently not supported by the {0}", this.Name));
        }

        public double GetILReference(int detector, int wavelength)
        {
            return simulatedPowerMeterDelegate.GetILReference(detector, wavelength);
        }

        public int GetOutputChannel()
        {
            return simulatedLaserSourceDelegate.GetOutputChannel();
        }

        public int GetSwitchChannel(int switchIndex)
        {
            return simulatedSwitchControllerDelegate.GetSwitchChannel(switchIndex);
        }

        /// <summary>
        /// Not supported, like ReadILAsync; the exception is thrown before anything else runs.
        /// </summary>
        public double ReadIL(int detector, int wavelength)
        {
            throw new NotSupportedException(this.catalogProvider.CurrentCatalog.GetString(
                "Reading IL is currently not supported by the {0}", this.Name));
        }

        public double ReferenceIL(int detector, int wavelength)
        {
            return simulatedPowerMeterDelegate.ReferenceIL(detector, wavelength);
        }

        public double ReferenceIL(int detector, int wavelength, bool applyReferenceToAllDetectors)
        {
            return simulatedPowerMeterDelegate.ReferenceIL(detector, wavelength, applyReferenceToAllDetectors);
        }

        public void SetILReference(int detector, int wavelength, double reference)
        {
            throw new NotSupportedException(this.catalogProvider.CurrentCatalog.GetString(
                "Setting the IL reference is currently not supported by the {0}", this.Name));
        }

        public void TurnOffLaser()
        {
            simulatedLaserSourceDelegate.TurnOffLaser();
        }

        public void TurnOnLaser(int wavelength)
        {
            simulatedLaserSourceDelegate.TurnOnLaser(wavelength);
        }

        public EPERMode GetPERMode()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            Thread.Sleep(10);
            return perMode;
        }

        /// <summary>
        /// Same checks, draw order and NaN rule as ReadPERAsync. Thread.Sleep blocks the calling
        /// thread for the full second, and nothing here can cut that short.
        /// </summary>
        public PERReading ReadPER(int detector, int wavelength)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            double il = autoPowerAdjustmentState == EAutoPowerAdjustmentState.Off ? ILMin + random.NextDouble() * (ILMax - ILMin) : double.NaN;
            double per = PERMin + random.NextDouble() * (PERMax - PERMin);
            double angle = AngleMin + random.NextDouble() * (AngleMax - AngleMin);
            double maximumPower = MaximumPowerMin + random.NextDouble() * (MaximumPowerMax - MaximumPowerMin);

            Thread.Sleep(1000);

            return new PERReading(il, per, angle, maximumPower);
        }

        /// <summary>
        /// Blocking twin of ReadMinimumPowerAsync: a maximum-power draw minus a PER draw, taken in
        /// the same order.
        /// </summary>
        public double ReadMinimumPower(int detector, int wavelength)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            double maximumPower = MaximumPowerMin + random.NextDouble() * (MaximumPowerMax - MaximumPowerMin);
            double per = PERMin + random.NextDouble() * (PERMax - PERMin);

            Thread.Sleep(100);

            return maximumPower - per;
        }

        /// <summary>
        /// One draw from the maximum-power range, returned after a 100 ms blocking sleep.
        /// </summary>
        public double ReadMaximumPower(int detector, int wavelength)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedWavelength(wavelength);
            deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(detector);

            double maximumPower = MaximumPowerMin + random.NextDouble() * (MaximumPowerMax - MaximumPowerMin);

            Thread.Sleep(100);

            return maximumPower;
        }

        /// <summary>
        /// Sleeps before storing, as SetPERModeAsync does. Nothing here can interrupt the sleep, so
        /// the mode is always stored once the check passes.
        /// </summary>
        public void SetPERMode(EPERMode perMode)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            Thread.Sleep(10);
            this.perMode = perMode;
        }

        /// <summary>
        /// Changing the state here changes whether later ReadPER calls return a random IL or NaN.
        /// </summary>
        public void SetAutoPowerAdjustmentState(EAutoPowerAdjustmentState autoPowerAdjustmentState)
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            Thread.Sleep(10);
            this.autoPowerAdjustmentState = autoPowerAdjustmentState;
        }

        /// <summary>
        /// Returns the state last stored by either setter, or Off if neither has run since
        /// construction.
        /// </summary>
        public EAutoPowerAdjustmentState GetAutoPowerAdjustmentState()
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            Thread.Sleep(10);
            return autoPowerAdjustmentState;
        }
    }
}
