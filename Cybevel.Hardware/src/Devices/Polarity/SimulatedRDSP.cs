/*
 * Presents a simulated polarity tester as one device built from three parts. A loss meter (IRLM)
 * does the measuring, a core object supplies the channel count, and a simulation delegate holds
 * the mapping, camera, failure-chance and loss-compensation state. Most members are one-line
 * forwards to one of these parts. Construction, Model, NumberOfChannels and the initialize and
 * refresh pair are the exceptions, and they carry the ordering rules. Construction seeds the
 * simulation with a failure chance of 0 and an identity mapping sized to the core's channel count.
 * Initialization runs the base class before the delegate, and the async and sync versions follow
 * the same order.
 */
namespace Cybevel.Hardware.Devices.Polarity;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using OpenCvSharp;
using RD_P;
using RD_P.Core;
using ReturnLoss;
using ReturnLoss.Trace;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.InsertionLoss;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;
using global::Hardware.Generators.Attributes;

/// <summary>
/// Simulated polarity device layered over a loss meter. Loss, laser (laser-off included), switch,
/// reference and raw command calls go straight to the wrapped IRLM, while mapping, camera, VFL and
/// loss-compensation calls go to the simulation delegate. Because the loss meter is passed to the
/// base as the only child device, its lifetime and initialization are handled there.
/// </summary>
[GenerateSyncMethods]
public class SimulatedRDSP : CompositeCybevelDevice, IRDSP, IInternalRDP, ISimulatedRDP
{
    /// <summary>
    /// The same instance the base receives as its only child, so forwarded calls and the base's own
    /// child handling act on one object rather than on two separate meters.
    /// </summary>
    private readonly IRLM rlm;

    /// <summary>
    /// Read only by the NumberOfChannels getter in this class. It is also handed to the simulation
    /// delegate at construction, so both draw on one core object.
    /// </summary>
    private readonly IRDPCore rdpCore;

    /// <summary>
    /// Target of every mapping, camera, VFL, failure-chance and loss-compensation call. It is given
    /// this device in the constructor, before construction finishes, and keeps that reference for
    /// its lifetime.
    /// </summary>
    private readonly SimulatedRDPDelegate simulatedRDPDelegate;

    /// <summary>
    /// Supplies the uninitialized check that guards the Model getter, the NumberOfChannels getter
    /// outside construction, and both RefreshAsync and Refresh.
    /// </summary>
    private readonly DeviceExceptionDelegate deviceExceptionDelegate;

    /// <summary>
    /// Because the field is readonly, only the constructor can change it. It is set true before the
    /// channel loop and false right after, so outside construction every NumberOfChannels read runs
    /// the check.
    /// </summary>
    private readonly bool creatingDevice; //True when creating the device (ie constructor), prevents exception throw if getting number of channels (used in the debug initialization)

    /// <summary>
    /// Both rlm and rdpCore must be usable on entry, before any initialization. rlm.SerialNumber is
    /// read for the serial number, and rdpCore.NumberOfChannels sizes the seed mapping.
    /// </summary>
    internal SimulatedRDSP(IRLM rlm, IRDPCore rdpCore, ICatalogProvider catalogProvider)
        : base(new IDevice[] { rlm }, catalogProvider)
    {
        // The serial is the loss meter's serial with a fixed prefix. For example, a meter serial
        // of 12345 gives SRD-SP12345.
        SerialNumber = $"SRD-SP{rlm.SerialNumber}";

        this.rlm = rlm;
        // Both fields must be assigned before the loop below, because the NumberOfChannels getter
        // reads rdpCore and would otherwise hit an unset field.
        this.rdpCore = rdpCore;
        // Set before the loop so the NumberOfChannels getter skips the uninitialized check.
        // Neither InitializeAsync nor Initialize can have run yet, so the check would otherwise be
        // reached on a device that has never been initialized.
        this.creatingDevice = true;

        // Needed from the first Model, NumberOfChannels or refresh call made after construction.
        // During construction the getter's check is bypassed, so the loop does not depend on it.
        deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
        // Must exist before ConfigureFailureChance and ConfigureMapping at the end of the
        // constructor, because both forward straight to it.
        simulatedRDPDelegate = new SimulatedRDPDelegate(this, rdpCore, catalogProvider);

        //Add data to the C# debug device
        List<int?> mapping = new();
        // The bound is read through the property on every pass, so it comes from rdpCore each
        // time. With 4 channels the loop yields 1, 2, 3, 4; with 0 channels the list stays empty
        // and an empty mapping is configured.
        for (int channel = 1; channel <= NumberOfChannels; channel++)
        {
            // Channels are 1-based and each maps to itself. The seeded mapping is therefore an
            // identity, with channel n at index n-1 holding n and no null entries.
            mapping.Add(channel);
        }

        // Cleared before the Configure calls, so from this point every read of NumberOfChannels,
        // from any caller, goes through the uninitialized check.
        creatingDevice = false;

        // Starts the simulation with a failure chance of 0. The FailureChance property reads this
        // value back from the delegate until ConfigureFailureChance is called again.
        ConfigureFailureChance(0);
        // Only the single-mapping setter is called here. ConfigureMappings is not called, so
        // whatever PolarityMappings reports at this point is left to the delegate.
        ConfigureMapping(mapping);
    }

    #region Public Properties

    /// <inheritdoc/>
    public override string Name => $"RD-SP";

    /// <inheritdoc/>
    public ERDSPModel Model
    {
        // Only the public ERDSPModel getter runs the check. The explicit IDevice<ERLMModel>.Model
        // forwards to rlm without one, so the result depends on which interface the caller holds.
        get
        {
            // Throws through the exception delegate when the device is not initialized, before any
            // model is returned.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            // Reports RDSP100 whatever loss meter is wrapped. The meter's own model is reachable
            // only through the explicit ERLMModel member.
            return ERDSPModel.RDSP100; //Hard-coded for now
        }
    }

    /// <inheritdoc/>
    ERLMModel IDevice<ERLMModel>.Model => rlm.Model;

    /// <inheritdoc/>
    public bool SupportsILResolution => rlm.SupportsILResolution;

    /// <inheritdoc/>
    public bool SupportsMaximumResolutionRL => rlm.SupportsMaximumResolutionRL;

    /// <inheritdoc/>
    public IReadOnlyList<ERLMode> SupportedRLModes => rlm.SupportedRLModes;

    /// <inheritdoc/>
    public IReadOnlyList<ELengthMode> SupportedLengthModes => rlm.SupportedLengthModes;

    /// <inheritdoc/>
    public bool SupportsTurningOffLaser => rlm.SupportsTurningOffLaser;

    /// <inheritdoc/>
    public int NumberOfDetectors => rlm.NumberOfDetectors;

    /// <inheritdoc/>
    public IReadOnlyList<DeviceDetector> Detectors => rlm.Detectors;

    /// <summary>
    /// Explicit implementation for callers that see the device as IDetectorDevice; it returns the
    /// meter's IModule-typed detector list. The public Detectors property returns the
    /// DeviceDetector list from the same meter. The cast throws InvalidCastException if the wrapped
    /// meter does not implement IDetectorDevice.
    /// </summary>
    IReadOnlyList<Modular.Modules.IModule> IDetectorDevice.Detectors => ((IDetectorDevice)rlm).Detectors;

    /// <inheritdoc/>
    public int NumberOfOutputs => rlm.NumberOfOutputs;

    /// <inheritdoc/>
    public List<int> Wavelengths => rlm.Wavelengths;

    /// <inheritdoc/>
    public List<DeviceSwitch> Switches => rlm.Switches;

    /// <inheritdoc/>
    public FiberInformation Fiber => rlm.Fiber;

    /// <inheritdoc/>
    public int Wavelength => simulatedRDPDelegate.Wavelength;

    /// <inheritdoc/>
    public int NumberOfChannels
    {
        get
        {
            // Only during construction is the check bypassed. Afterwards an uninitialized device
            // throws here, before rdpCore is read.
            if (!creatingDevice)
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            }

            // The count comes from the core, not from the loss meter, whose detector and output
            // counts are separate properties. The constructor's seed mapping has exactly this many
            // entries.
            return rdpCore.NumberOfChannels;
        }
    }

    /// <inheritdoc/>
    public IReadOnlyList<int?> PolarityMapping => simulatedRDPDelegate.PolarityMapping;

    /// <inheritdoc/>
    public IReadOnlyList<IReadOnlyList<int?>> PolarityMappings => simulatedRDPDelegate.PolarityMappings;


    /// <inheritdoc/>
    public int FailureChance => simulatedRDPDelegate.FailureChance;

    /// <inheritdoc/>
    public bool SegmentedMappingInProgress => ((IInternalRDP)simulatedRDPDelegate).SegmentedMappingInProgress;

    /// <inheritdoc/>
    public bool MultiCableMappingInProgress => ((IInternalRDP)simulatedRDPDelegate).MultiCableMappingInProgress;

    /// <inheritdoc/>
    public bool RequiresILReferenceSave => rlm.RequiresILReferenceSave;

    #endregion Public Properties

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public override async Task InitializeAsync()
    {
        // The base step runs first. If it throws, this method exits before touching IsInitializing
        // or IsInitialized, so both flags keep whatever values they had.
        await base.InitializeAsync().ConfigureAwait(false);

        // Marked in progress only once the base step has succeeded. Both exit paths below reset it
        // to false.
        IsInitializing = true;

        try
        {
            // The delegate starts only after the base step has completed, so the simulation never
            // initializes ahead of the wrapped meter's base-side setup.
            await simulatedRDPDelegate.InitializeAsync().ConfigureAwait(false);

            // Set true only after both the base step and the delegate step have completed without
            // throwing.
            IsInitialized = true;
            // Cleared last, so for a short moment both flags read true together.
            IsInitializing = false;
        }
        catch (Exception)
        {
            // A delegate failure marks the device as not initialized even though the base step
            // succeeded. The wrapped meter may then be initialized while this device reports that
            // it is not.
            IsInitialized = false;
            IsInitializing = false;

            // A bare throw rethrows the original exception with its stack trace intact, so callers
            // see the delegate's failure unwrapped, after the flags are reset.
            throw;
        }
    }

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public override async Task RefreshAsync()
    {
        // The base refresh runs before the initialization check, so the base-side refresh still
        // happens on a device that then throws on the next line.
        await base.RefreshAsync().ConfigureAwait(false);
        // An uninitialized device stops here, before the simulation delegate is refreshed, and
        // IsInitialized is left unchanged.
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        // The delegate refreshes last, after both the base refresh and the check have passed.
        await simulatedRDPDelegate.RefreshAsync().ConfigureAwait(false);

        // Reached only when every refresh step succeeded, so a successful refresh leaves
        // IsInitialized true. A throw from any step leaves the flag as it was.
        IsInitialized = true;
    }

    #region RLM Pass Through
    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task ChangeMultipleSwitchesChannelsAsync(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels, CancellationToken cancellationToken = default) => rlm.ChangeMultipleSwitchesChannelsAsync(deviceSwitchesAndChannels, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task ChangeOutputChannelAsync(int output, CancellationToken cancellationToken = default) => rlm.ChangeOutputChannelAsync(output, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task ChangeSwitchChannelAsync(int switchIndex, int channel, CancellationToken cancellationToken = default) => rlm.ChangeSwitchChannelAsync(switchIndex, channel, cancellationToken);
    #endregion RLM Pass Through

    #region RDP Pass Through
    /// <inheritdoc/>
    public void ClearOutputMappingData() => simulatedRDPDelegate.ClearOutputMappingData();

    /// <inheritdoc/>
    public bool GetOutputMappingDataCollected(int channel) => simulatedRDPDelegate.GetOutputMappingDataCollected(channel);

    /// <inheritdoc/>
    public bool GetOutputMappingDataCollected(int cable, int fiber) => simulatedRDPDelegate.GetOutputMappingDataCollected(cable, fiber);

    /// <inheritdoc/>
    public IReadOnlyList<Mat> GetOutputMappingImages(int channel) => simulatedRDPDelegate.GetOutputMappingImages(channel);

    /// <inheritdoc/>
    public IReadOnlyList<Mat> GetOutputMappingImages(int cable, int fiber) => simulatedRDPDelegate.GetOutputMappingImages(cable, fiber);
    #endregion RDP Pass Through

    #region Public Methods

    #region Pass Through
    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<bool> CollectOutputMappingDataAsync(int channel, CancellationToken cancellationToken = default) => simulatedRDPDelegate.CollectOutputMappingDataAsync(channel, cancellationToken);
    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<bool> CollectOutputMappingDataAsync(int cable, int fiber, CancellationToken cancellationToken = default) => simulatedRDPDelegate.CollectOutputMappingDataAsync(cable, fiber, cancellationToken);
    #endregion Pass Through

    /// <inheritdoc/>
    public void ConfigureFailureChance(int failureChance) => simulatedRDPDelegate.ConfigureFailureChance(failureChance);

    /// <inheritdoc/>
    public void ConfigureMapping(IEnumerable<int?> mapping) => simulatedRDPDelegate.ConfigureMapping(mapping);

    /// <inheritdoc/>
    public void ConfigureMappings(IEnumerable<IEnumerable<int?>> mappings) => simulatedRDPDelegate.ConfigureMappings(mappings);

    #region Pass Through
    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task EndMappingPolarityAsync() => simulatedRDPDelegate.EndMappingPolarityAsync();
    #endregion Pass Through

    #region RLM Pass Through
    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<int> GetActiveLaserAsync(CancellationToken cancellationToken = default) => rlm.GetActiveLaserAsync(cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<double> GetDUTILAsync(int wavelength, CancellationToken cancellationToken = default) => rlm.GetDUTILAsync(wavelength, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<FactoryPowerReading> GetFactoryPowerAsync(int output, int wavelength, CancellationToken cancellationToken = default) => rlm.GetFactoryPowerAsync(output, wavelength, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<EGainMode> GetGainModeAsync(CancellationToken cancellationToken = default) => rlm.GetGainModeAsync(cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<double> GetILReferenceAsync(int detector, int wavelength, CancellationToken cancellationToken = default) => rlm.GetILReferenceAsync(detector, wavelength, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<EResolution> GetILResolutionAsync(CancellationToken cancellationToken = default) => rlm.GetILResolutionAsync(cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<ELengthMode> GetLengthModeAsync(CancellationToken cancellationToken = default) => rlm.GetLengthModeAsync(cancellationToken);
    #endregion RLM Pass Through

    #region Pass Through
    /// <inheritdoc/>
    public ECameraMode GetCameraMode() => simulatedRDPDelegate.GetCameraMode();

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task SetCameraModeAsync(ECameraMode cameraMode) => simulatedRDPDelegate.SetCameraModeAsync(cameraMode);

    /// <inheritdoc/>
    public LegacyCustomCameraSettings GetCustomCameraSettings() => simulatedRDPDelegate.GetCustomCameraSettings();

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task SetCustomCameraSettingsAsync(int gain, int exposure) => simulatedRDPDelegate.SetCustomCameraSettingsAsync(gain, exposure);

    /// <inheritdoc/>
    public int GetLossCompensation() => simulatedRDPDelegate.GetLossCompensation();

    /// <inheritdoc/>
    public bool GetMappingInProgress() => simulatedRDPDelegate.GetMappingInProgress();

    /// <inheritdoc/>
    public EMappingMode GetMappingMode() => simulatedRDPDelegate.GetMappingMode();

    /// <inheritdoc/>
    public EMappingSensitivity GetMappingSensitivity() => simulatedRDPDelegate.GetMappingSensitivity();

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<int> GetOutputChannelAsync(CancellationToken cancellationToken = default) => rlm.GetOutputChannelAsync(cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<EPositionBMode> GetPositionBModeAsync(CancellationToken cancellationToken = default) => rlm.GetPositionBModeAsync(cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<ERLMode> GetRLModeAsync(CancellationToken cancellationToken = default) => rlm.GetRLModeAsync(cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<double> GetRLReferenceAsync(CancellationToken cancellationToken = default) => rlm.GetRLReferenceAsync(cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<int> GetSwitchChannelAsync(int switchIndex, CancellationToken cancellationToken = default) => rlm.GetSwitchChannelAsync(switchIndex, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<TraceDiagnostics> GetTraceDiagnosticsAsync(CancellationToken cancellationToken = default) => rlm.GetTraceDiagnosticsAsync(cancellationToken);
    #endregion Pass Through

    #region Pass Through
    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<int?> MapOutputAsync(int channel, CancellationToken cancellationToken = default) => simulatedRDPDelegate.MapOutputAsync(channel, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<IReadOnlyList<int?>> MapPolarityAsync(int numberOfChannels, IEnumerable<int?> expectedMapping, CancellationToken cancellationToken = default) => simulatedRDPDelegate.MapPolarityAsync(numberOfChannels, expectedMapping, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<IReadOnlyList<int?>> MapPolarityAsync(int numberOfChannels, CancellationToken cancellationToken = default) => simulatedRDPDelegate.MapPolarityAsync(numberOfChannels, cancellationToken);

    /// <inheritdoc/>
    public IReadOnlyList<int?> ProcessMappingData(IEnumerable<int?>? expectedMapping = null) => simulatedRDPDelegate.ProcessMappingData(expectedMapping);

    /// <inheritdoc/>
    public IReadOnlyList<int?> ProcessMappingData(int cable, IEnumerable<int?>? expectedMapping = null) => simulatedRDPDelegate.ProcessMappingData(cable, expectedMapping);
    #endregion Pass Through

    #region RLM Pass Through
    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<double> ReadILAsync(int detector, int wavelength, CancellationToken cancellationToken = default) => rlm.ReadILAsync(detector, wavelength, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<double> ReadMonitorPowerAsync(int wavelength, CancellationToken cancellationToken = default) => rlm.ReadMonitorPowerAsync(wavelength, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<List<double>> ReadMultipleILsAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default) => rlm.ReadMultipleILsAsync(detectors, wavelength, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<List<double>> ReadMultiplePowersAsync(IEnumerable<int> detectors, int wavelength, CancellationToken cancellationToken = default) => rlm.ReadMultiplePowersAsync(detectors, wavelength, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<double> ReadPowerAsync(int detector, int wavelength, CancellationToken cancellationToken = default) => rlm.ReadPowerAsync(detector, wavelength, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<RLReading> ReadRLAsync(int wavelength, CancellationToken cancellationToken = default) => rlm.ReadRLAsync(wavelength, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<RLReading> ReadRLAsync(int wavelength, double lengthReference, CancellationToken cancellationToken = default) => rlm.ReadRLAsync(wavelength, lengthReference, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<RLReading> ReadRLAsync(int wavelength, double lengthReferenceA, double lengthReferenceB, CancellationToken cancellationToken = default) => rlm.ReadRLAsync(wavelength, lengthReferenceA, lengthReferenceB, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<double> ReferenceILAsync(int detector, int wavelength, CancellationToken cancellationToken = default) => rlm.ReferenceILAsync(detector, wavelength, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<double> ReferenceILAsync(int detector, int wavelength, bool applyReferenceToAllDetectors, CancellationToken cancellationToken = default) => rlm.ReferenceILAsync(detector, wavelength, applyReferenceToAllDetectors, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task<double> ReferenceRLAsync(CancellationToken cancellationToken = default) => rlm.ReferenceRLAsync(cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task SetDUTILAsync(int wavelength, double il, CancellationToken cancellationToken = default) => rlm.SetDUTILAsync(wavelength, il, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task SetGainModeAsync(EGainMode gainMode, CancellationToken cancellationToken = default) => rlm.SetGainModeAsync(gainMode, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task SetILReferenceAsync(int detector, int wavelength, double reference, CancellationToken cancellationToken = default) => rlm.SetILReferenceAsync(detector, wavelength, reference, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task SaveILReferencesAsync(CancellationToken cancellationToken = default) => rlm.SaveILReferencesAsync(cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task SetILResolutionAsync(EResolution resolution, CancellationToken cancellationToken = default) => rlm.SetILResolutionAsync(resolution, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task SetLengthModeAsync(ELengthMode lengthMode, CancellationToken cancellationToken = default) => rlm.SetLengthModeAsync(lengthMode, cancellationToken);
    #endregion RLM Pass Through

    #region Pass Through
    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task SetLossCompensationAsync(int inputPower) => simulatedRDPDelegate.SetLossCompensationAsync(inputPower);

    /// <inheritdoc/>
    public void SetMappingMode(EMappingMode mappingMode) => simulatedRDPDelegate.SetMappingMode(mappingMode);

    /// <inheritdoc/>
    public void SetMappingSensitivity(EMappingSensitivity mappingSensitivity) => simulatedRDPDelegate.SetMappingSensitivity(mappingSensitivity);
    #endregion Pass Through

    #region RLM Pass Through
    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task SetPositionBModeAsync(EPositionBMode positionBMode, CancellationToken cancellationToken = default) => rlm.SetPositionBModeAsync(positionBMode, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task SetRLModeAsync(ERLMode rlMode, CancellationToken cancellationToken = default) => rlm.SetRLModeAsync(rlMode, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task SetRLReferenceAsync(double reference, CancellationToken cancellationToken = default) => rlm.SetRLReferenceAsync(reference, cancellationToken);
    #endregion RLM Pass Through

    #region Pass Through
    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task StartMappingPolarityAsync(int numberOfChannels) => simulatedRDPDelegate.StartMappingPolarityAsync(numberOfChannels);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task StartMappingPolarityAsync(IEnumerable<CableInformation> cables) => simulatedRDPDelegate.StartMappingPolarityAsync(cables);
    #endregion Pass Through

    #region RLM Pass Through
    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task TurnOffLaserAsync(CancellationToken cancellationToken = default) => rlm.TurnOffLaserAsync(cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task TurnOnFlashingVFLModeAsync(int channel, CancellationToken cancellationToken = default) => simulatedRDPDelegate.TurnOnFlashingVFLModeAsync(channel, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task TurnOnLaserAsync(int wavelength, CancellationToken cancellationToken = default) => rlm.TurnOnLaserAsync(wavelength, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public Task TurnOnVFLModeAsync(int channel, CancellationToken cancellationToken = default) => simulatedRDPDelegate.TurnOnVFLModeAsync(channel, cancellationToken);

    #endregion RLM Pass Through

    #region Cybevel Device Pass Through
    /// <inheritdoc/>
    [GenerateSyncMethod]
    public override Task SetInteractionModeAsync(EInteractionMode interactionMode, CancellationToken cancellationToken = default) => rlm.SetInteractionModeAsync(interactionMode, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public override Task<EInteractionMode> GetInteractionModeAsync(CancellationToken cancellationToken = default) => rlm.GetInteractionModeAsync(cancellationToken);
    #endregion Cybevel Device Pass Through

    #region Device Pass Through
    /// <inheritdoc/>
    [GenerateSyncMethod]
    public override Task<string> QueryAsync(string command, CancellationToken cancellationToken = default) => rlm.QueryAsync(command, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public override Task WriteAsync(string command, CancellationToken cancellationToken = default) => rlm.WriteAsync(command, cancellationToken);

    /// <inheritdoc/>
    [GenerateSyncMethod]
    public override Task<string> ReadAsync(CancellationToken cancellationToken = default) => rlm.ReadAsync(cancellationToken);
    #endregion Device Pass Through

    #endregion Public Methods

    #region Non Async Methods (For DLLs that do not support tasks)
    /// <inheritdoc/>
    public override void Initialize()
    {
        // Blocking counterpart of InitializeAsync. It calls the synchronous base and delegate
        // methods directly rather than waiting on the async ones, with the same order and flag
        // handling.
        base.Initialize();

        // As in InitializeAsync, the flag is set only after the base step returns. A base failure
        // leaves both flags untouched.
        IsInitializing = true;

        try
        {
            // Uses the delegate's synchronous Initialize, so the async and sync paths never mix
            // their calls on one run.
            simulatedRDPDelegate.Initialize();

            // Set true only after both the base and the delegate have initialized without
            // throwing.
            IsInitialized = true;
            IsInitializing = false;
        }
        catch (Exception)
        {
            // As with the async path, a delegate failure clears IsInitialized even when the base
            // initialization succeeded.
            IsInitialized = false;
            IsInitializing = false;

            // Rethrows the original exception with its stack trace after both flags are reset to
            // false.
            throw;
        }
    }

    /// <inheritdoc/>
    public override void Refresh()
    {
        // Same order as RefreshAsync: the base refresh, then the initialization check, then the
        // delegate refresh, with each step using its synchronous form.
        base.Refresh();

        // Throws before the delegate is touched when the device is not initialized. The base
        // refresh above has already run by then.
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        // The delegate's synchronous Refresh runs only after both earlier steps have passed.
        simulatedRDPDelegate.Refresh();

        // Reached only when all three steps succeed. Any exception on the way leaves IsInitialized
        // unchanged, exactly as in RefreshAsync.
        IsInitialized = true;
    }

    #region RLM Pass Through
    /// <inheritdoc/>
    public void ChangeMultipleSwitchesChannels(IEnumerable<DeviceSwitchAndChannelPair> deviceSwitchesAndChannels) => rlm.ChangeMultipleSwitchesChannels(deviceSwitchesAndChannels);

    /// <inheritdoc/>
    public void ChangeOutputChannel(int output) => rlm.ChangeOutputChannel(output);

    /// <inheritdoc/>
    public void ChangeSwitchChannel(int switchIndex, int channel) => rlm.ChangeSwitchChannel(switchIndex, channel);
    #endregion RLM Pass Through

    #region RDP Pass Through
    /// <inheritdoc/>
    public bool CollectOutputMappingData(int channel) => simulatedRDPDelegate.CollectOutputMappingData(channel);

    /// <inheritdoc/>
    public bool CollectOutputMappingData(int cable, int fiber) => simulatedRDPDelegate.CollectOutputMappingData(cable, fiber);

    /// <inheritdoc/>
    public void EndMappingPolarity() => simulatedRDPDelegate.EndMappingPolarity();
    #endregion RDP Pass Through

    #region RLM Pass Through
    /// <inheritdoc/>
    public int GetActiveLaser() => rlm.GetActiveLaser();

    /// <inheritdoc/>
    public double GetDUTIL(int wavelength) => rlm.GetDUTIL(wavelength);

    /// <inheritdoc/>
    public FactoryPowerReading GetFactoryPower(int output, int wavelength) => rlm.GetFactoryPower(output, wavelength);

    /// <inheritdoc/>
    public EGainMode GetGainMode() => rlm.GetGainMode();

    /// <inheritdoc/>
    public double GetILReference(int detector, int wavelength) => rlm.GetILReference(detector, wavelength);

    /// <inheritdoc/>
    public EResolution GetILResolution() => rlm.GetILResolution();

    /// <inheritdoc/>
    public ELengthMode GetLengthMode() => rlm.GetLengthMode();
    #endregion RLM Pass Through

    #region RDP Pass Through
    /// <inheritdoc/>
    public void SetCameraMode(ECameraMode cameraMode) => simulatedRDPDelegate.SetCameraMode(cameraMode);

    /// <inheritdoc/>
    public void SetCustomCameraSettings(int gain, int exposure) => simulatedRDPDelegate.SetCustomCameraSettings(gain, exposure);
    #endregion RDP Pass Through

    #region RLM Pass Through
    /// <inheritdoc/>
    public int GetOutputChannel() => rlm.GetOutputChannel();

    /// <inheritdoc/>
    public EPositionBMode GetPositionBMode() => rlm.GetPositionBMode();

    /// <inheritdoc/>
    public ERLMode GetRLMode() => rlm.GetRLMode();

    /// <inheritdoc/>
    public double GetRLReference() => rlm.GetRLReference();

    /// <inheritdoc/>
    public int GetSwitchChannel(int switchIndex) => rlm.GetSwitchChannel(switchIndex);

    /// <inheritdoc/>
    public TraceDiagnostics GetTraceDiagnostics() => rlm.GetTraceDiagnostics();
    #endregion RLM Pass Through

    #region RDP Pass Through
    /// <inheritdoc/>
    public int? MapOutput(int channel) => simulatedRDPDelegate.MapOutput(channel);

    /// <inheritdoc/>
    public IReadOnlyList<int?> MapPolarity(int numberOfChannels, IEnumerable<int?> expectedMapping) => simulatedRDPDelegate.MapPolarity(numberOfChannels, expectedMapping);

    /// <inheritdoc/>
    public IReadOnlyList<int?> MapPolarity(int numberOfChannels) => simulatedRDPDelegate.MapPolarity(numberOfChannels);
    #endregion RDP Pass Through

    #region RLM Pass Through
    /// <inheritdoc/>
    public double ReadIL(int detector, int wavelength) => rlm.ReadIL(detector, wavelength);

    /// <inheritdoc/>
    public double ReadMonitorPower(int wavelength) => rlm.ReadMonitorPower(wavelength);

    /// <inheritdoc/>
    public List<double> ReadMultipleILs(IEnumerable<int> detectors, int wavelength) => rlm.ReadMultipleILs(detectors, wavelength);

    /// <inheritdoc/>
    public List<double> ReadMultiplePowers(IEnumerable<int> detectors, int wavelength) => rlm.ReadMultiplePowers(detectors, wavelength);

    /// <inheritdoc/>
    public double ReadPower(int detector, int wavelength) => rlm.ReadPower(detector, wavelength);

    /// <inheritdoc/>
    public RLReading ReadRL(int wavelength) => rlm.ReadRL(wavelength);

    /// <inheritdoc/>
    public RLReading ReadRL(int wavelength, double lengthReference) => rlm.ReadRL(wavelength, lengthReference);

    /// <inheritdoc/>
    public RLReading ReadRL(int wavelength, double lengthReferenceA, double lengthReferenceB) => rlm.ReadRL(wavelength, lengthReferenceA, lengthReferenceB);

    /// <inheritdoc/>
    public double ReferenceIL(int detector, int wavelength) => rlm.ReferenceIL(detector, wavelength);

    /// <inheritdoc/>
    public double ReferenceIL(int detector, int wavelength, bool applyReferenceToAllDetectors) => rlm.ReferenceIL(detector, wavelength, applyReferenceToAllDetectors);

    /// <inheritdoc/>
    public double ReferenceRL() => rlm.ReferenceRL();

    /// <inheritdoc/>
    public void SetDUTIL(int wavelength, double il) => rlm.SetDUTIL(wavelength, il);

    /// <inheritdoc/>
    public void SetGainMode(EGainMode gainMode) => rlm.SetGainMode(gainMode);

    /// <inheritdoc/>
    public void SetILReference(int detector, int wavelength, double reference) => rlm.SetILReference(detector, wavelength, reference);

    /// <inheritdoc/>
    public void SaveILReferences() => rlm.SaveILReferences();

    /// <inheritdoc/>
    public void SetILResolution(EResolution resolution) => rlm.SetILResolution(resolution);

    /// <inheritdoc/>
    public void SetLengthMode(ELengthMode lengthMode) => rlm.SetLengthMode(lengthMode);
    #endregion RLM Pass Through

    #region RDP Pass Through
    /// <inheritdoc/>
    public void SetLossCompensation(int inputPower) => simulatedRDPDelegate.SetLossCompensation(inputPower);
    #endregion RDP Pass Through

    #region RLM Pass Through
    /// <inheritdoc/>
    public void SetPositionBMode(EPositionBMode positionBMode) => rlm.SetPositionBMode(positionBMode);

    /// <inheritdoc/>
    public void SetRLMode(ERLMode rlMode) => rlm.SetRLMode(rlMode);

    /// <inheritdoc/>
    public void SetRLReference(double reference) => rlm.SetRLReference(reference);
    #endregion RLM Pass Through

    #region RDP Pass Through
    /// <inheritdoc/>
    public void StartMappingPolarity(int numberOfChannels) => simulatedRDPDelegate.StartMappingPolarity(numberOfChannels);

    /// <inheritdoc/>
    public void StartMappingPolarity(IEnumerable<CableInformation> cables) => simulatedRDPDelegate.StartMappingPolarity(cables);
    #endregion RDP Pass Through

    #region RLM Pass Through
    /// <inheritdoc/>
    public void TurnOffLaser() => rlm.TurnOffLaser();

    /// <inheritdoc/>
    public void TurnOnFlashingVFLMode(int channel) => simulatedRDPDelegate.TurnOnFlashingVFLMode(channel);

    /// <inheritdoc/>
    public void TurnOnLaser(int wavelength) => rlm.TurnOnLaser(wavelength);

    /// <inheritdoc/>
    public void TurnOnVFLMode(int channel) => simulatedRDPDelegate.TurnOnVFLMode(channel);
    #endregion RLM Pass Through

    #region Cybevel Device Pass Through
    /// <inheritdoc/>
    public override void SetInteractionMode(EInteractionMode interactionMode) => rlm.SetInteractionMode(interactionMode);

    /// <inheritdoc/>
    public override EInteractionMode GetInteractionMode() => rlm.GetInteractionMode();
    #endregion Cybevel Device Pass Through

    #region Device Pass Through
    /// <inheritdoc/>
    public override string Query(string command) => rlm.Query(command);

    /// <inheritdoc/>
    public override void Write(string command) => rlm.Write(command);

    /// <inheritdoc/>
    public override string Read() => rlm.Read();

    #endregion Device Pass Through

    #endregion Non Async Methods (For DLLs that do not support tasks)
}
