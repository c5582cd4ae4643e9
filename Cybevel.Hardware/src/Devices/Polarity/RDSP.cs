/*
 * Combines a loss meter and a camera-based polarity part behind one composite device. Optical
 * power, insertion loss, return loss, switch, laser, network and raw Query, Write and Read calls
 * are forwarded to rlm. Camera, mapping, VFL, mapping-sensitivity and loss-compensation calls go
 * to rdpDelegate, while Wavelength and NumberOfChannels are read straight from rdpCore. Initialize
 * and Refresh run the base step before the delegate step, and Uninitialize and Dispose run the
 * delegate step before the base step. Most operations have an async and a sync form that forward
 * to the same target, so a change to one form needs the matching change to the other.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Hardware.Generators.Attributes;
using OpenCvSharp;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.InsertionLoss;
using Cybevel.Hardware.Devices.Modular.Modules;
using Cybevel.Hardware.Devices.Polarity.RD_P.Core;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.ReturnLoss;
using Cybevel.Hardware.Devices.ReturnLoss.Trace;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;

namespace Cybevel.Hardware.Devices.Polarity {

    /// <summary>
    /// Represents an RD-SP that can be used to characterize polarity and features the
    /// basic RMB-RL functionality.
    /// If VISA interface provided by <see cref="WellKnownLibraries.IVI.NationalInstruments"/> is used,
    /// please note it should be installed with the XML option.
    /// </summary>
    [GenerateSyncMethods]
    public class RDSP : CompositeCybevelDevice, IRDSP, IInternalRDP {

        /// <summary>
        /// The loss meter behind every measurement, laser, switch, network and raw command member.
        /// It is the same instance placed in the array given to the base constructor, so a call
        /// forwarded here and a base lifecycle call act on one object.
        /// </summary>
        private readonly IRLM rlm;
        /// <summary>
        /// Guard object whose only use in this class is ThrowExceptionIfUninitialized, called from
        /// Model, Wavelength and NumberOfChannels. Other members, including every forwarded
        /// loss-meter call, run without this guard.
        /// </summary>
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        /// <summary>
        /// Owner of the camera and mapping state. This class starts, refreshes, uninitializes and
        /// disposes it explicitly, because it is not part of the subdevice array the base handles.
        /// </summary>
        private readonly RDPDelegate rdpDelegate;

        /// <summary>
        /// Held here and also passed to the delegate, so Wavelength and NumberOfChannels on this
        /// device read the same core object that the delegate's mapping work uses.
        /// </summary>
        private readonly IRDPCore rdpCore;

        /// <summary>
        /// The loss meter is handed to the base as the only subdevice, so the base's initialize,
        /// refresh and dispose paths reach it. The polarity delegate receives this instance rather
        /// than the loss meter, so mapping work goes through the composite device.
        /// </summary>
        internal RDSP(List<string> cameraNames, IRLM rlm, IRDPCore rdpCore, ICatalogProvider catalogProvider) : base(new[] { rlm }, catalogProvider) {
            // Both fields are assigned before either delegate is built, because each delegate
            // receives this instance and the fields it could reach through it must not still be
            // null at that point.
            this.rlm = rlm;
            this.rdpCore = rdpCore;
            // The camera names list is handed on as-is and is not stored by this class, so any
            // later reading of it happens inside the delegate.
            rdpDelegate = new RDPDelegate(cameraNames, this, rdpCore, catalogProvider);
            // Created last; it receives this instance and holds nothing the other fields depend
            // on, so its position among the constructor steps carries no ordering constraint.
            deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing, bool disposeSubdevices) {
            // The delegate is released only on an explicit dispose, not from a finalizer path. The
            // loss meter is left to the base, which decides from disposeSubdevices whether to
            // dispose it.
            if (disposing) {
                // The delegate gets no disposeSubdevices flag, so it is released on every explicit
                // dispose, even when the caller asks to keep the loss meter alive.
                rdpDelegate.Dispose();
            }
            // The base runs after the delegate, so the delegate is torn down while the loss meter
            // it may depend on still exists.
            base.Dispose(disposing, disposeSubdevices);
        }

        /// <inheritdoc />
        public override string Name => "RD-SP";

        /// <inheritdoc />
        public ERDSPModel Model {
            // The getter runs the guard on each read, so the value cannot be cached by callers as
            // proof the device was ever initialized.
            get {
                // This value is fixed, but it still requires initialization, so callers get the
                // same uninitialized error here as on the other RD-SP properties.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                // Once the guard passes, the same constant is returned every time and no hardware
                // is queried.
                return ERDSPModel.RDSP100;
            }
        }

        /// <summary>
        /// Callers that see this object as the loss-meter device get the loss meter's own model,
        /// not RDSP100. There is no initialization check here, unlike the public Model.
        /// </summary>
        ERLMModel IDevice<ERLMModel>.Model => rlm.Model;

        /// <inheritdoc />
        public int Wavelength {
            // Wavelength is a single value for the polarity part; the loss meter's own wavelengths
            // stay available through Wavelengths, and the two may differ.
            get {
                // The guard runs before rdpCore is touched, so an uninitialized device never reads
                // the core here.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                // The wavelength comes from the polarity core, not from the loss meter's
                // Wavelengths list. Reading it before initialization throws.
                return rdpCore.Wavelength;
            }
        }

        /// <inheritdoc />
        public int NumberOfChannels {
            // NumberOfChannels and NumberOfOutputs come from different parts: this one from the
            // polarity core, NumberOfOutputs from the loss meter. A caller sizing a mapping should
            // use this one, since MapPolarity and StartMappingPolarity go to the delegate that
            // shares this core.
            get {
                // Same guard-first order as Wavelength, so the uninitialized error is raised
                // before the core is read.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                // The channel count comes from the polarity core and is guarded the same way as
                // Wavelength.
                return rdpCore.NumberOfChannels;
            }
        }

        /// <inheritdoc />
        [PropagateDoc(typeof(IDiscretePowerMeter))]
        public int NumberOfDetectors => rlm.NumberOfDetectors;
        /// <inheritdoc />
        [PropagateDoc(typeof(IDiscretePowerMeter))]
        public IReadOnlyList<DeviceDetector> Detectors => rlm.Detectors;
        
        /// <inheritdoc />
        [PropagateDoc(typeof(ILaserSource))]
        public bool SupportsTurningOffLaser => rlm.SupportsTurningOffLaser;
        /// <summary>
        /// This explicit implementation returns the loss meter's module list. The public Detectors
        /// property returns DeviceDetector entries instead, so the result depends on which
        /// interface the caller uses.
        /// </summary>
        IReadOnlyList<IModule> IDetectorDevice.Detectors => ((IDetectorDevice)rlm).Detectors;
        /// <inheritdoc />
        [PropagateDoc(typeof(ILaserSource))]
        public int NumberOfOutputs => rlm.NumberOfOutputs;
        /// <inheritdoc />
        [PropagateDoc(typeof(ILaserSource))]
        public List<int> Wavelengths => rlm.Wavelengths;

        /// <inheritdoc />
        [PropagateDoc(typeof(ISwitchController))]
        public List<DeviceSwitch> Switches => rlm.Switches;

        /// <inheritdoc />
        [PropagateDoc(typeof(IPowerMeter))]
        public bool SupportsILResolution => rlm.SupportsILResolution;

        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public bool SupportsMaximumResolutionRL => rlm.SupportsMaximumResolutionRL;

        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public IReadOnlyList<ERLMode> SupportedRLModes => rlm.SupportedRLModes;

        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public IReadOnlyList<ELengthMode> SupportedLengthModes => rlm.SupportedLengthModes;

        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public FiberInformation Fiber => rlm.Fiber;

        /// <summary>
        /// The mapping-state flags are read from the delegate, because it alone tracks segmented
        /// and multi-cable sessions.
        /// </summary>
        bool IInternalRDP.SegmentedMappingInProgress => ((IInternalRDP)rdpDelegate).SegmentedMappingInProgress;

        /// <summary>
        /// Both flags are visible only through an IInternalRDP reference and are read through a
        /// cast of the delegate to IInternalRDP; if the delegate did not implement that interface
        /// the cast would throw InvalidCastException on every read.
        /// </summary>
        bool IInternalRDP.MultiCableMappingInProgress => ((IInternalRDP)rdpDelegate).MultiCableMappingInProgress;

        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public bool RequiresILReferenceSave => rlm.RequiresILReferenceSave;

        /// <inheritdoc />
        [GenerateSyncMethod]
        public override async Task InitializeAsync() {
            // The base initializes first, so the loss meter is ready before the camera and
            // polarity parts start. A failure here throws before IsInitializing is ever set.
            await base.InitializeAsync();
            // Set only after the base call has returned, so this flag covers the delegate part of
            // startup and not the loss-meter part.
            IsInitializing = true;
            // The try covers the delegate start, the serial-number read and the flag updates, so a
            // throw from any of these three steps reaches the same cleanup.
            try {
                // IsInitialized stays unset until the delegate has finished. The RD-SP's own
                // Model, Wavelength and NumberOfChannels keep throwing until then.
                await rdpDelegate.InitializeAsync();
                // The serial number is taken from the delegate, so it must be read after the
                // delegate's initialization completes.
                SerialNumber = rdpDelegate.GetSerialNumber();
                // IsInitialized is set before IsInitializing is cleared, so after a successful
                // start there is no moment in which both read false.
                IsInitialized = true;
                // Cleared last, so a reader that sees IsInitializing false after this point also
                // sees IsInitialized true.
                IsInitializing = false;
            } catch (Exception) {
                // Both flags are cleared on any failure, so the device never stays marked as
                // initializing. The bare throw keeps the original exception and its stack trace.
                IsInitialized = false;
                IsInitializing = false;
                // This catch does not call Uninitialize, so the loss meter already started by the
                // base call is not shut down here; a caller that wants a clean state after a
                // failed start must uninitialize explicitly.
                throw;
            }
        }

        /// <inheritdoc />
        public override void Uninitialize(bool uninitializeSubdevices) {
            // The delegate is shut down before the base uninitializes the loss meter. This mirrors
            // the order in Dispose.
            rdpDelegate.Uninitialize(uninitializeSubdevices);
            // The same uninitializeSubdevices flag is given to the delegate and the base. This
            // method sets neither IsInitialized nor IsInitializing itself.
            base.Uninitialize(uninitializeSubdevices);
        }

        /// <inheritdoc />
        [GenerateSyncMethod]
        public override async Task RefreshAsync() {
            // A refresh that succeeds marks the device initialized again even if it was not
            // before. Any failure in either the base or the delegate marks it uninitialized and
            // rethrows. IsInitializing is not touched here.
            try {
                // If the base refresh throws, the delegate refresh below is skipped and the catch
                // marks the device uninitialized.
                await base.RefreshAsync();
                // The delegate refreshes after the base, keeping the same order as initialization.
                await rdpDelegate.RefreshAsync();
                // For example, when the base refresh succeeds and the delegate refresh throws,
                // this line is never reached and the loss meter has been refreshed, yet
                // IsInitialized ends false.
                IsInitialized = true;
            } catch (Exception) {
                IsInitialized = false;
                // The bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }

        /// <inheritdoc />
        public EMappingSensitivity GetMappingSensitivity() => rdpDelegate.GetMappingSensitivity();
        /// <inheritdoc />
        public void SetMappingSensitivity(EMappingSensitivity mappingSensitivity) => rdpDelegate.SetMappingSensitivity(mappingSensitivity);

        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ISwitchController))]
        public Task ChangeMultipleSwitchesChannelsAsync(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels, CancellationToken cancellationToken = default) =>
            rlm.ChangeMultipleSwitchesChannelsAsync(deviceSwitchesAndChannels, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ILaserSource))]
        public Task ChangeOutputChannelAsync(int output, CancellationToken cancellationToken = default) =>
            rlm.ChangeOutputChannelAsync(output, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ISwitchController))]
        public Task ChangeSwitchChannelAsync(int switchIndex, int channel, CancellationToken cancellationToken = default) =>
            rlm.ChangeSwitchChannelAsync(switchIndex, channel, cancellationToken);
        /// <inheritdoc />
        public void ClearOutputMappingData() => rdpDelegate.ClearOutputMappingData();
        /// <inheritdoc />
        public bool GetOutputMappingDataCollected(int channel) => rdpDelegate.GetOutputMappingDataCollected(channel);
        /// <inheritdoc />
        public bool GetOutputMappingDataCollected(int cable, int fiber) => rdpDelegate.GetOutputMappingDataCollected(cable, fiber);
        /// <inheritdoc />
        public IReadOnlyList<Mat> GetOutputMappingImages(int channel) => rdpDelegate.GetOutputMappingImages(channel);
        /// <inheritdoc />
        public IReadOnlyList<Mat> GetOutputMappingImages(int cable, int fiber) => rdpDelegate.GetOutputMappingImages(cable, fiber);
        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<bool> CollectOutputMappingDataAsync(int channel, CancellationToken cancellationToken = default) => rdpDelegate.CollectOutputMappingDataAsync(channel, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<bool> CollectOutputMappingDataAsync(int cable, int fiber, CancellationToken cancellationToken = default) => rdpDelegate.CollectOutputMappingDataAsync(cable, fiber, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task EndMappingPolarityAsync() => rdpDelegate.EndMappingPolarityAsync();
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ILaserSource))]
        public Task<int> GetActiveLaserAsync(CancellationToken cancellationToken = default) =>
            rlm.GetActiveLaserAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task<double> GetDUTILAsync(int wavelength, CancellationToken cancellationToken = default) =>
            rlm.GetDUTILAsync(wavelength, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ILaserSourceWithMonitor))]
        public Task<FactoryPowerReading> GetFactoryPowerAsync(int output, int wavelength, CancellationToken cancellationToken = default) =>
            rlm.GetFactoryPowerAsync(output, wavelength, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task<EGainMode> GetGainModeAsync(CancellationToken cancellationToken = default) =>
            rlm.GetGainModeAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IInsertionLossMeter))]
        public Task<double> GetILReferenceAsync(int detector, int wavelength, CancellationToken cancellationToken = default) =>
            rlm.GetILReferenceAsync(detector, wavelength, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task<ELengthMode> GetLengthModeAsync(CancellationToken cancellationToken = default) =>
            rlm.GetLengthModeAsync(cancellationToken);
        /// <inheritdoc />
        public ECameraMode GetCameraMode() => rdpDelegate.GetCameraMode();
        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetCameraModeAsync(ECameraMode cameraMode) => rdpDelegate.SetCameraModeAsync(cameraMode);
        /// <inheritdoc />
        public LegacyCustomCameraSettings GetCustomCameraSettings() => rdpDelegate.GetCustomCameraSettings();
        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetCustomCameraSettingsAsync(int gain, int exposure) => rdpDelegate.SetCustomCameraSettingsAsync(gain, exposure);
        /// <inheritdoc />
        public int GetLossCompensation() => rdpDelegate.GetLossCompensation();
        /// <inheritdoc />
        public bool GetMappingInProgress() => rdpDelegate.GetMappingInProgress();
        /// <inheritdoc />
        public EMappingMode GetMappingMode() => rdpDelegate.GetMappingMode();
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ILaserSource))]
        public Task<int> GetOutputChannelAsync(CancellationToken cancellationToken = default) =>
            rlm.GetOutputChannelAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task<EPositionBMode> GetPositionBModeAsync(CancellationToken cancellationToken = default) =>
            rlm.GetPositionBModeAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task<ERLMode> GetRLModeAsync(CancellationToken cancellationToken = default) =>
            rlm.GetRLModeAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task<double> GetRLReferenceAsync(CancellationToken cancellationToken = default) =>
            rlm.GetRLReferenceAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ISwitchController))]
        public Task<int> GetSwitchChannelAsync(int switchIndex, CancellationToken cancellationToken = default) =>
            rlm.GetSwitchChannelAsync(switchIndex, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task<TraceDiagnostics> GetTraceDiagnosticsAsync(CancellationToken cancellationToken = default) =>
            rlm.GetTraceDiagnosticsAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IPowerMeter))]
        public Task<EResolution> GetILResolutionAsync(CancellationToken cancellationToken = default) =>
            rlm.GetILResolutionAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<int?> MapOutputAsync(int channel, CancellationToken cancellationToken = default) => rdpDelegate.MapOutputAsync(channel, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<IReadOnlyList<int?>> MapPolarityAsync(int numberOfChannels, CancellationToken cancellationToken = default) => rdpDelegate.MapPolarityAsync(numberOfChannels, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task<IReadOnlyList<int?>> MapPolarityAsync(int numberOfChannels, IEnumerable<int?> expectedMapping, CancellationToken cancellationToken = default) => rdpDelegate.MapPolarityAsync(numberOfChannels, expectedMapping, cancellationToken);
        /// <inheritdoc />
        public IReadOnlyList<int?> ProcessMappingData(IEnumerable<int?> expectedMapping = null) => rdpDelegate.ProcessMappingData(expectedMapping);
        /// <inheritdoc />
        public IReadOnlyList<int?> ProcessMappingData(int cable, IEnumerable<int?> expectedMapping = null) => rdpDelegate.ProcessMappingData(cable, expectedMapping);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IInsertionLossMeter))]
        public Task<double> ReadILAsync(int detector, int wavelength, CancellationToken cancellationToken = default) =>
            rlm.ReadILAsync(detector, wavelength, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ILaserSourceWithMonitor))]
        public Task<double> ReadMonitorPowerAsync(int wavelength, CancellationToken cancellationToken = default) =>
            rlm.ReadMonitorPowerAsync(wavelength, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IDiscretePowerMeter))]
        public Task<List<double>> ReadMultipleILsAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default) =>
            rlm.ReadMultipleILsAsync(detectors, wavelength, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IDiscretePowerMeter))]
        public Task<List<double>> ReadMultiplePowersAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default) =>
            rlm.ReadMultiplePowersAsync(detectors, wavelength, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IPowerMeter))]
        public Task<double> ReadPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default) =>
            rlm.ReadPowerAsync(detector, wavelength, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task<RLReading> ReadRLAsync(int wavelength, CancellationToken cancellationToken = default) =>
            rlm.ReadRLAsync(wavelength, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task<RLReading> ReadRLAsync(int wavelength, double lengthReference, CancellationToken cancellationToken = default) =>
            rlm.ReadRLAsync(wavelength, lengthReference, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task<RLReading> ReadRLAsync(int wavelength, double lengthReferenceA, double lengthReferenceB, CancellationToken cancellationToken = default) =>
            rlm.ReadRLAsync(wavelength, lengthReferenceA, lengthReferenceB, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IInsertionLossMeter))]
        public Task<double> ReferenceILAsync(int detector, int wavelength, CancellationToken cancellationToken = default) =>
            rlm.ReferenceILAsync(detector, wavelength, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IInsertionLossMeter))]
        public Task<double> ReferenceILAsync(int detector, int wavelength, bool applyReferenceToAllDetectors, CancellationToken cancellationToken = default) =>
            rlm.ReferenceILAsync(detector, wavelength, applyReferenceToAllDetectors, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task<double> ReferenceRLAsync(CancellationToken cancellationToken = default) =>
            rlm.ReferenceRLAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task SetDUTILAsync(int wavelength, double il, CancellationToken cancellationToken = default) =>
            rlm.SetDUTILAsync(wavelength, il, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task SetGainModeAsync(EGainMode gainMode, CancellationToken cancellationToken = default) =>
            rlm.SetGainModeAsync(gainMode, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IInsertionLossMeter))]
        public Task SetILReferenceAsync(int detector, int wavelength, double reference, CancellationToken cancellationToken = default) =>
            rlm.SetILReferenceAsync(detector, wavelength, reference, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IPowerMeterWithReferencePersistence))]
        public Task SaveILReferencesAsync(CancellationToken cancellationToken = default) =>
            rlm.SaveILReferencesAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task SetLengthModeAsync(ELengthMode lengthMode, CancellationToken cancellationToken = default) =>
            rlm.SetLengthModeAsync(lengthMode, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task SetLossCompensationAsync(int inputPower) => rdpDelegate.SetLossCompensationAsync(inputPower);
        /// <inheritdoc />
        public void SetMappingMode(EMappingMode mappingMode) => rdpDelegate.SetMappingMode(mappingMode);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task SetPositionBModeAsync(EPositionBMode positionBMode, CancellationToken cancellationToken = default) =>
            rlm.SetPositionBModeAsync(positionBMode, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task SetRLModeAsync(ERLMode rlMode, CancellationToken cancellationToken = default) =>
            rlm.SetRLModeAsync(rlMode, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IRLM))]
        public Task SetRLReferenceAsync(double reference, CancellationToken cancellationToken = default) =>
            rlm.SetRLReferenceAsync(reference, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IPowerMeter))]
        public Task SetILResolutionAsync(EResolution resolution, CancellationToken cancellationToken = default) =>
            rlm.SetILResolutionAsync(resolution, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task StartMappingPolarityAsync(int numberOfChannels) => rdpDelegate.StartMappingPolarityAsync(numberOfChannels);
        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task StartMappingPolarityAsync(IEnumerable<CableInformation> cables) => rdpDelegate.StartMappingPolarityAsync(cables);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ILaserSource))]
        public Task TurnOffLaserAsync(CancellationToken cancellationToken = default) =>
            rlm.TurnOffLaserAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task TurnOnFlashingVFLModeAsync(int channel, CancellationToken cancellationToken = default) => rdpDelegate.TurnOnFlashingVFLModeAsync(channel, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ILaserSource))]
        public Task TurnOnLaserAsync(int wavelength, CancellationToken cancellationToken = default) =>
            rlm.TurnOnLaserAsync(wavelength, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        public Task TurnOnVFLModeAsync(int channel, CancellationToken cancellationToken = default) => rdpDelegate.TurnOnVFLModeAsync(channel, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ICybevelDevice))]
        public override Task SetInteractionModeAsync(EInteractionMode interactionMode, CancellationToken cancellationToken = default) =>
            rlm.SetInteractionModeAsync(interactionMode, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ICybevelDevice))]
        public override Task<EInteractionMode> GetInteractionModeAsync(CancellationToken cancellationToken = default) =>
            rlm.GetInteractionModeAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ICybevelDevice))]
        public override Task EnableDHCPAsync(CancellationToken cancellationToken = default) =>
            rlm.EnableDHCPAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ICybevelDevice))]
        public override Task<IPAddress> GetGatewayAsync(CancellationToken cancellationToken = default) =>
            rlm.GetGatewayAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ICybevelDevice))]
        public override Task<string> GetHostnameAsync(CancellationToken cancellationToken = default) =>
            rlm.GetHostnameAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ICybevelDevice))]
        public override Task<IPAddress> GetIPAddressAsync(CancellationToken cancellationToken = default) =>
            rlm.GetIPAddressAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ICybevelDevice))]
        public override Task<int> GetSubnetPrefixLengthAsync(CancellationToken cancellationToken = default) =>
            rlm.GetSubnetPrefixLengthAsync(cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ICybevelDevice))]
        public override Task SetGatewayAsync(IPAddress address, CancellationToken cancellationToken = default) =>
            rlm.SetGatewayAsync(address, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ICybevelDevice))]
        public override Task SetHostnameAsync(string hostname, CancellationToken cancellationToken = default) =>
            rlm.SetHostnameAsync(hostname, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ICybevelDevice))]
        public override Task SetIPAddressAsync(IPAddress address, CancellationToken cancellationToken = default) =>
            rlm.SetIPAddressAsync(address, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(ICybevelDevice))]
        public override Task SetSubnetPrefixLengthAsync(int prefixLength, CancellationToken cancellationToken = default) =>
            rlm.SetSubnetPrefixLengthAsync(prefixLength, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IDevice))]
        public override Task<string> QueryAsync(string command, CancellationToken cancellationToken = default) =>
            rlm.QueryAsync(command, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IDevice))]
        public override Task WriteAsync(string command, CancellationToken cancellationToken = default) =>
            rlm.WriteAsync(command, cancellationToken);
        /// <inheritdoc />
        [GenerateSyncMethod]
        [PropagateDoc(typeof(IDevice))]
        public override Task<string> ReadAsync(CancellationToken cancellationToken = default) =>
            rlm.ReadAsync(cancellationToken);
        /// <inheritdoc />
        public override void Initialize() {
            // This is the synchronous twin of InitializeAsync and must stay in step with it: base
            // first, then the delegate, then the serial number, and both flags cleared on failure.
            base.Initialize();
            // As in the async form, a throw from base.Initialize leaves IsInitializing untouched
            // because this line has not run yet.
            IsInitializing = true;
            // One catch covers the delegate start and the serial-number read, matching the async
            // try block step for step.
            try {
                // Calls the delegate's own synchronous Initialize rather than waiting on
                // InitializeAsync, so the two paths through the delegate must be kept equivalent.
                rdpDelegate.Initialize();
                // SerialNumber is replaced only after a successful delegate start; if this step or
                // the one before it throws, the catch leaves SerialNumber with its earlier value.
                SerialNumber = rdpDelegate.GetSerialNumber();
                // Same order as the async form: IsInitialized becomes true before IsInitializing
                // is cleared.
                IsInitialized = true;
                IsInitializing = false;
            } catch (Exception) {
                // A failed start leaves the device marked uninitialized even if it had been
                // initialized before this call.
                IsInitialized = false;
                IsInitializing = false;
                // Rethrown unchanged so the caller sees the delegate's or the serial-number read's
                // own exception.
                throw;
            }
        }
        /// <inheritdoc />
        public override void Refresh() {
            // This is the synchronous twin of RefreshAsync and follows the same rule:
            // IsInitialized becomes true only when both refreshes succeed.
            try {
                // A throw here skips the delegate refresh and goes straight to the catch.
                base.Refresh();
                // Uses the delegate's synchronous Refresh, so it must stay equivalent to the
                // delegate's RefreshAsync used by the async twin.
                rdpDelegate.Refresh();
                // SerialNumber is not read on this path, so a device brought up by Refresh alone
                // keeps whatever SerialNumber it had before.
                IsInitialized = true;
            } catch (Exception) {
                IsInitialized = false;
                // Rethrown unchanged, after IsInitialized has been cleared, so the guarded
                // properties throw from this point on.
                throw;
            }
        }
        /// <inheritdoc />
        [PropagateDoc(typeof(ISwitchController))]
        public void ChangeMultipleSwitchesChannels(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels) =>
            rlm.ChangeMultipleSwitchesChannels(deviceSwitchesAndChannels);
        /// <inheritdoc />
        [PropagateDoc(typeof(ILaserSource))]
        public void ChangeOutputChannel(int output) => rlm.ChangeOutputChannel(output);
        /// <inheritdoc />
        [PropagateDoc(typeof(ISwitchController))]
        public void ChangeSwitchChannel(int switchIndex, int channel) => rlm.ChangeSwitchChannel(switchIndex, channel);
        /// <inheritdoc />
        public bool CollectOutputMappingData(int channel) => rdpDelegate.CollectOutputMappingData(channel);
        /// <inheritdoc />
        public bool CollectOutputMappingData(int cable, int fiber) => rdpDelegate.CollectOutputMappingData(cable, fiber);
        /// <inheritdoc />
        public void EndMappingPolarity() => rdpDelegate.EndMappingPolarity();
        /// <inheritdoc />
        [PropagateDoc(typeof(ILaserSource))]
        public int GetActiveLaser() => rlm.GetActiveLaser();
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public double GetDUTIL(int wavelength) => rlm.GetDUTIL(wavelength);
        /// <inheritdoc />
        [PropagateDoc(typeof(ILaserSourceWithMonitor))]
        public FactoryPowerReading GetFactoryPower(int output, int wavelength) => rlm.GetFactoryPower(output, wavelength);
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public EGainMode GetGainMode() => rlm.GetGainMode();
        /// <inheritdoc />
        [PropagateDoc(typeof(IInsertionLossMeter))]
        public double GetILReference(int detector, int wavelength) => rlm.GetILReference(detector, wavelength);
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public ELengthMode GetLengthMode() => rlm.GetLengthMode();
        /// <inheritdoc />
        public void SetCameraMode(ECameraMode cameraMode) => rdpDelegate.SetCameraMode(cameraMode);
        /// <inheritdoc />
        public void SetCustomCameraSettings(int gain, int exposure) => rdpDelegate.SetCustomCameraSettings(gain, exposure);
        /// <inheritdoc />
        [PropagateDoc(typeof(ILaserSource))]
        public int GetOutputChannel() => rlm.GetOutputChannel();
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public EPositionBMode GetPositionBMode() => rlm.GetPositionBMode();
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public ERLMode GetRLMode() => rlm.GetRLMode();
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public double GetRLReference() => rlm.GetRLReference();
        /// <inheritdoc />
        [PropagateDoc(typeof(ISwitchController))]
        public int GetSwitchChannel(int switchIndex) => rlm.GetSwitchChannel(switchIndex);
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public TraceDiagnostics GetTraceDiagnostics() => rlm.GetTraceDiagnostics();
        /// <inheritdoc />
        [PropagateDoc(typeof(IPowerMeter))]
        public EResolution GetILResolution() => rlm.GetILResolution();
        /// <inheritdoc />
        public int? MapOutput(int channel) => rdpDelegate.MapOutput(channel);
        /// <inheritdoc />
        public IReadOnlyList<int?> MapPolarity(int numberOfChannels) => rdpDelegate.MapPolarity(numberOfChannels);
        /// <inheritdoc />
        public IReadOnlyList<int?> MapPolarity(int numberOfChannels, IEnumerable<int?> expectedMapping) => rdpDelegate.MapPolarity(numberOfChannels, expectedMapping);
        /// <inheritdoc />
        [PropagateDoc(typeof(IInsertionLossMeter))]
        public double ReadIL(int detector, int wavelength) => rlm.ReadIL(detector, wavelength);
        /// <inheritdoc />
        [PropagateDoc(typeof(ILaserSourceWithMonitor))]
        public double ReadMonitorPower(int wavelength) => rlm.ReadMonitorPower(wavelength);
        /// <inheritdoc />
        [PropagateDoc(typeof(IDiscretePowerMeter))]
        public List<double> ReadMultipleILs(IEnumerable<int> detectors, int wavelength) => rlm.ReadMultipleILs(detectors, wavelength);
        /// <inheritdoc />
        [PropagateDoc(typeof(IDiscretePowerMeter))]
        public List<double> ReadMultiplePowers(IEnumerable<int> detectors, int wavelength) => rlm.ReadMultiplePowers(detectors, wavelength);
        /// <inheritdoc />
        [PropagateDoc(typeof(IPowerMeter))]
        public double ReadPower(int detector, int wavelength) => rlm.ReadPower(detector, wavelength);
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public RLReading ReadRL(int wavelength) => rlm.ReadRL(wavelength);
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public RLReading ReadRL(int wavelength, double lengthReference) => rlm.ReadRL(wavelength, lengthReference);
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public RLReading ReadRL(int wavelength, double lengthReferenceA, double lengthReferenceB) => rlm.ReadRL(wavelength, lengthReferenceA, lengthReferenceB);
        /// <inheritdoc />
        [PropagateDoc(typeof(IInsertionLossMeter))]
        public double ReferenceIL(int detector, int wavelength) => rlm.ReferenceIL(detector, wavelength);
        /// <inheritdoc />
        [PropagateDoc(typeof(IInsertionLossMeter))]
        public double ReferenceIL(int detector, int wavelength, bool applyReferenceToAllDetectors) => rlm.ReferenceIL(detector, wavelength, applyReferenceToAllDetectors);
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public double ReferenceRL() => rlm.ReferenceRL();
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public void SetDUTIL(int wavelength, double il) => rlm.SetDUTIL(wavelength, il);
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public void SetGainMode(EGainMode gainMode) => rlm.SetGainMode(gainMode);
        /// <inheritdoc />
        [PropagateDoc(typeof(IInsertionLossMeter))]
        public void SetILReference(int detector, int wavelength, double reference) => rlm.SetILReference(detector, wavelength, reference);
        /// <inheritdoc />
        public void SaveILReferences() => rlm.SaveILReferences();
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public void SetLengthMode(ELengthMode lengthMode) => rlm.SetLengthMode(lengthMode);
        /// <inheritdoc />
        public void SetLossCompensation(int inputPower) => rdpDelegate.SetLossCompensation(inputPower);
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public void SetPositionBMode(EPositionBMode positionBMode) => rlm.SetPositionBMode(positionBMode);
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public void SetRLMode(ERLMode rlMode) => rlm.SetRLMode(rlMode);
        /// <inheritdoc />
        [PropagateDoc(typeof(IRLM))]
        public void SetRLReference(double reference) => rlm.SetRLReference(reference);
        /// <inheritdoc />
        [PropagateDoc(typeof(IPowerMeter))]
        public void SetILResolution(EResolution resolution) => rlm.SetILResolution(resolution);
        /// <inheritdoc />
        public void StartMappingPolarity(int numberOfChannels) => rdpDelegate.StartMappingPolarity(numberOfChannels);
        /// <inheritdoc />
        public void StartMappingPolarity(IEnumerable<CableInformation> cables) => rdpDelegate.StartMappingPolarity(cables);
        /// <inheritdoc />
        [PropagateDoc(typeof(ILaserSource))]
        public void TurnOffLaser() => rlm.TurnOffLaser();
        /// <inheritdoc />
        public void TurnOnFlashingVFLMode(int channel) => rdpDelegate.TurnOnFlashingVFLMode(channel);
        /// <inheritdoc />
        [PropagateDoc(typeof(ILaserSource))]
        public void TurnOnLaser(int wavelength) => rlm.TurnOnLaser(wavelength);
        /// <inheritdoc />
        public void TurnOnVFLMode(int channel) => rdpDelegate.TurnOnVFLMode(channel);
        /// <inheritdoc />
        [PropagateDoc(typeof(ICybevelDevice))]
        public override void SetInteractionMode(EInteractionMode interactionMode) => rlm.SetInteractionMode(interactionMode);
        /// <inheritdoc />
        [PropagateDoc(typeof(ICybevelDevice))]
        public override EInteractionMode GetInteractionMode() => rlm.GetInteractionMode();
        /// <inheritdoc />
        [PropagateDoc(typeof(ICybevelDevice))]
        public override void EnableDHCP() => rlm.EnableDHCP();
        /// <inheritdoc />
        [PropagateDoc(typeof(ICybevelDevice))]
        public override IPAddress GetGateway() => rlm.GetGateway();
        /// <inheritdoc />
        [PropagateDoc(typeof(ICybevelDevice))]
        public override string GetHostname() => rlm.GetHostname();
        /// <inheritdoc />
        [PropagateDoc(typeof(ICybevelDevice))]
        public override IPAddress GetIPAddress() => rlm.GetIPAddress();
        /// <inheritdoc />
        [PropagateDoc(typeof(ICybevelDevice))]
        public override int GetSubnetPrefixLength() => rlm.GetSubnetPrefixLength();
        /// <inheritdoc />
        [PropagateDoc(typeof(ICybevelDevice))]
        public override void SetGateway(IPAddress address) => rlm.SetGateway(address);
        /// <inheritdoc />
        [PropagateDoc(typeof(ICybevelDevice))]
        public override void SetHostname(string hostname) => rlm.SetHostname(hostname);
        /// <inheritdoc />
        [PropagateDoc(typeof(ICybevelDevice))]
        public override void SetIPAddress(IPAddress address) => rlm.SetIPAddress(address);
        /// <inheritdoc />
        [PropagateDoc(typeof(ICybevelDevice))]
        public override void SetSubnetPrefixLength(int prefixLength) => rlm.SetSubnetPrefixLength(prefixLength);
        /// <inheritdoc />
        [PropagateDoc(typeof(IDevice))]
        public override string Query(string command) => rlm.Query(command);
        /// <inheritdoc />
        [PropagateDoc(typeof(IDevice))]
        public override void Write(string command) => rlm.Write(command);
        /// <inheritdoc />
        [PropagateDoc(typeof(IDevice))]
        public override string Read() => rlm.Read();
    }
}
