/*
 * Device class that exposes the polarity mapping instrument through the shared device interfaces.
 * Nearly every operation is forwarded to an RDPDelegate built from the camera names, this device
 * and the core object. The core supplies the channel count and wavelength directly, and a
 * DeviceExceptionDelegate raises the uninitialized and not-supported errors. Initialization and
 * refresh run the base class first, then the delegate, and set the initialized and initializing
 * flags from the outcome. Asynchronous and synchronous forms of each operation sit side by side.
 */
using Hardware.Generators.Attributes;
using OpenCvSharp;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Polarity.RD_P.Core;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Polarity
{
    /// <summary>
    /// Class to control the model RD-P100.
    /// </summary>
    [GenerateSyncMethods]
    public class RDP : CompositeCybevelDevice, IRDP, IInternalRDP
    {
        /// <summary>
        /// Constructed with this device and raises the uninitialized and not-supported exceptions
        /// for it.
        /// </summary>
        private readonly DeviceExceptionDelegate deviceExceptionDelegate;
        /// <summary>
        /// Target of almost all forwarding below. It is created here and disposed in Dispose.
        /// </summary>
        private readonly RDPDelegate rdpDelegate;
        /// <summary>
        /// Kept here as well as handed to the delegate, so NumberOfChannels and Wavelength read it
        /// without going through the delegate.
        /// </summary>
        private readonly IRDPCore rdpCore;

        /// <summary>
        /// The delegate gets this instance and the core at construction. Subdevices and the catalog
        /// provider go to the composite base class.
        /// </summary>
        internal RDP(List<string> cameraNames, IEnumerable<IDevice> subdevices, IRDPCore rdpCore, ICatalogProvider catalogProvider) : base(subdevices, catalogProvider)
        {
            this.rdpCore = rdpCore;
            rdpDelegate = new RDPDelegate(cameraNames, this, rdpCore, catalogProvider);
            deviceExceptionDelegate = new DeviceExceptionDelegate(this, catalogProvider);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing, bool disposeSubdevices)
        {
            // The delegate is disposed only when disposing is true, and before the base class
            // handles its subdevices.
            if (disposing)
            {
                rdpDelegate.Dispose();
            }
            base.Dispose(disposing, disposeSubdevices);
        }

        /// Inherited methods are documented in inherited interfaces
        /// <inheritdoc/>
        public override string Name => "RD-P";

        /// <inheritdoc cref="IRDP{ERDPModel}.Model"/>
        public ERDPModel Model
        {
            get
            {
                // Throws when the device isn't initialized. Otherwise the model is a fixed value,
                // not read from the hardware.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return ERDPModel.RDP100;
            }
        }

        /// <inheritdoc cref="IRDP.NumberOfChannels"/>
        public int NumberOfChannels
        {
            get
            {
                // Same guard as Model, but the value comes from the core.
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return rdpCore.NumberOfChannels;
            }
        }

        /// <inheritdoc cref="IRDP.Wavelength"/>
        public int Wavelength
        {
            get
            {
                deviceExceptionDelegate.ThrowExceptionIfUninitialized();
                return rdpCore.Wavelength;
            }
        }

        /// <summary>
        /// Explicit interface members. These flags are reachable only through IInternalRDP and are
        /// read from the delegate's own IInternalRDP implementation.
        /// </summary>
        bool IInternalRDP.SegmentedMappingInProgress => ((IInternalRDP)rdpDelegate).SegmentedMappingInProgress;

        bool IInternalRDP.MultiCableMappingInProgress => ((IInternalRDP)rdpDelegate).MultiCableMappingInProgress;

        /// <inheritdoc cref="IDevice.InitializeAsync"/>
        [GenerateSyncMethod]
        public override async Task InitializeAsync()
        {
            // Base initialization runs outside the try block. If it throws, neither flag is
            // touched here.
            await base.InitializeAsync();

            IsInitializing = true;

            try
            {
                await rdpDelegate.InitializeAsync();

                // The serial number is read only after the delegate has initialized, because it
                // comes from the delegate.
                SerialNumber = rdpDelegate.GetSerialNumber();

                IsInitialized = true;
                IsInitializing = false;
            }
            catch (System.Exception)
            {
                // On failure both flags are cleared, and the bare throw keeps the original stack
                // trace.
                IsInitialized = false;
                IsInitializing = false;
                throw;
            }
        }

        /// <inheritdoc cref="IDevice.Uninitialize(bool)"/>
        public override void Uninitialize(bool uninitializeSubdevices)
        {
            // The delegate is torn down before the base, which reverses the order used during
            // initialization.
            rdpDelegate.Uninitialize(uninitializeSubdevices);
            base.Uninitialize(uninitializeSubdevices);
        }

        /// <inheritdoc cref="IDevice.RefreshAsync"/>
        [GenerateSyncMethod]
        public override async Task RefreshAsync()
        {
            // Unlike InitializeAsync, the base refresh sits inside the try block, so a base
            // failure also clears IsInitialized. Refresh never changes IsInitializing.
            try
            {
                await base.RefreshAsync();

                await rdpDelegate.RefreshAsync();

                // A successful refresh marks the device initialized even if it wasn't before.
                IsInitialized = true;
            }
            catch (System.Exception)
            {
                IsInitialized = false;
                throw;
            }
        }

        /// <inheritdoc cref="IRDP.GetMappingMode"/>
        [GenerateSyncMethod]
        public EMappingMode GetMappingMode()
        {
            return rdpDelegate.GetMappingMode();
        }

        /// <inheritdoc cref="IRDP.SetMappingMode(EMappingMode)"/>
        [GenerateSyncMethod]
        public void SetMappingMode(EMappingMode mappingMode)
        {
            rdpDelegate.SetMappingMode(mappingMode);
        }

        /// <inheritdoc cref="IRDP.GetMappingSensitivity()"/>
        [GenerateSyncMethod]
        public EMappingSensitivity GetMappingSensitivity()
        {
            return rdpDelegate.GetMappingSensitivity();
        }

        /// <inheritdoc cref="IRDP.SetMappingSensitivity(EMappingSensitivity)"/>
        [GenerateSyncMethod]
        public void SetMappingSensitivity(EMappingSensitivity mappingSensitivity)
        {
            rdpDelegate.SetMappingSensitivity(mappingSensitivity);
        }

        /// <inheritdoc cref="CameraSettings.GetCameraMode()"/>
        public ECameraMode GetCameraMode()
        {
            // Camera mode and custom gain and exposure settings are read and written only through
            // the delegate. GetCustomCameraSettings returns the read-only
            // LegacyCustomCameraSettings type.
            return rdpDelegate.GetCameraMode();
        }

        /// <inheritdoc cref="CameraSettings.SetCameraModeAsync(ECameraMode)"/>
        [GenerateSyncMethod]
        public Task SetCameraModeAsync(ECameraMode cameraMode)
        {
            return rdpDelegate.SetCameraModeAsync(cameraMode);
        }

        /// <inheritdoc cref="CameraSettings.GetCustomCameraSettings()"/>
        public LegacyCustomCameraSettings GetCustomCameraSettings()
        {
            return rdpDelegate.GetCustomCameraSettings();
        }

        /// <inheritdoc cref="CameraSettings.SetCustomCameraSettingsAsync(int, int)"/>
        [GenerateSyncMethod]
        public Task SetCustomCameraSettingsAsync(int gain, int exposure)
        {
            return rdpDelegate.SetCustomCameraSettingsAsync(gain, exposure);
        }

        /// <inheritdoc cref="IRDP.GetLossCompensation()"/>
        public int GetLossCompensation()
        {
            return rdpDelegate.GetLossCompensation();
        }

        /// <inheritdoc cref="IRDP.SetLossCompensationAsync(int)"/>
        [GenerateSyncMethod]
        public Task SetLossCompensationAsync(int inputPower)
        {
            // Loss compensation is passed to the delegate as an input power value.
            return rdpDelegate.SetLossCompensationAsync(inputPower);
        }

        /// <inheritdoc cref="IRDP.GetMappingInProgress"/>
        public bool GetMappingInProgress()
        {
            return rdpDelegate.GetMappingInProgress();
        }

        /// <inheritdoc cref="IRDP.MapOutputAsync(int, CancellationToken)"/>
        [GenerateSyncMethod]
        public Task<int?> MapOutputAsync(int channel, CancellationToken cancellationToken = default)
        {
            // A single-channel mapping result is an int? taken from the delegate as it stands, and
            // cancellation is passed straight through.
            return rdpDelegate.MapOutputAsync(channel, cancellationToken);
        }

        /// <inheritdoc cref="IRDP.MapPolarityAsync(int, CancellationToken)"/>
        [GenerateSyncMethod]
        public Task<IReadOnlyList<int?>> MapPolarityAsync(int numberOfChannels, CancellationToken cancellationToken = default)
        {
            return rdpDelegate.MapPolarityAsync(numberOfChannels, cancellationToken);
        }

        /// <inheritdoc cref="IRDP.MapPolarityAsync(int, IEnumerable{int?}, CancellationToken)"/>
        [GenerateSyncMethod]
        public Task<IReadOnlyList<int?>> MapPolarityAsync(int numberOfChannels, IEnumerable<int?> expectedMapping, CancellationToken cancellationToken = default)
        {
            // This overload also passes the expected mapping, which the delegate receives
            // unmodified.
            return rdpDelegate.MapPolarityAsync(numberOfChannels, expectedMapping, cancellationToken);
        }

        /// <inheritdoc cref="IRDP.TurnOffLaserAsync(CancellationToken)"/>
        [GenerateSyncMethod]
        public Task TurnOffLaserAsync(CancellationToken cancellationToken = default)
        {
            // Turning off the laser is reported as not supported, with the localized operation
            // name. The completed task is returned only if that call returns normally.
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Turn off laser"));
            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IRDP.TurnOnFlashingVFLModeAsync(int, CancellationToken)"/>
        [GenerateSyncMethod]
        public Task TurnOnFlashingVFLModeAsync(int channel, CancellationToken cancellationToken = default)
        {
            return rdpDelegate.TurnOnFlashingVFLModeAsync(channel, cancellationToken);
        }

        /// <inheritdoc cref="IRDP.TurnOnVFLModeAsync(int, CancellationToken)"/>
        [GenerateSyncMethod]
        public Task TurnOnVFLModeAsync(int channel, CancellationToken cancellationToken = default)
        {
            return rdpDelegate.TurnOnVFLModeAsync(channel, cancellationToken);
        }

        /// <inheritdoc cref="IRDP.ClearOutputMappingData()"/>
        public void ClearOutputMappingData()
        {
            // These collection members take either a flat channel or a cable and fiber pair. Each
            // one forwards to the matching delegate overload.
            rdpDelegate.ClearOutputMappingData();
        }

        /// <inheritdoc cref="IRDP.GetOutputMappingDataCollected(int)"/>
        [GenerateSyncMethod]
        public bool GetOutputMappingDataCollected(int channel)
        {
            return rdpDelegate.GetOutputMappingDataCollected(channel);
        }

        /// <inheritdoc cref="IRDP.GetOutputMappingDataCollected(int, int)"/>
        [GenerateSyncMethod]
        public bool GetOutputMappingDataCollected(int cable, int fiber)
        {
            return rdpDelegate.GetOutputMappingDataCollected(cable, fiber);
        }

        /// <inheritdoc cref="IRDP.GetOutputMappingImages(int)"/>
        public IReadOnlyList<Mat> GetOutputMappingImages(int channel)
        {
            return rdpDelegate.GetOutputMappingImages(channel);
        }

        /// <inheritdoc cref="IRDP.GetOutputMappingImages(int, int)"/>
        public IReadOnlyList<Mat> GetOutputMappingImages(int cable, int fiber)
        {
            return rdpDelegate.GetOutputMappingImages(cable, fiber);
        }

        /// <inheritdoc cref="IRDP.CollectOutputMappingDataAsync(int, CancellationToken)"/>
        [GenerateSyncMethod]
        public Task<bool> CollectOutputMappingDataAsync(int channel, CancellationToken cancellationToken = default)
        {
            return rdpDelegate.CollectOutputMappingDataAsync(channel, cancellationToken);
        }

        /// <summary>
        /// Cable and fiber form of data collection. Both numbers go to the delegate unchanged.
        /// </summary>
        [GenerateSyncMethod]
        public Task<bool> CollectOutputMappingDataAsync(int cable, int fiber, CancellationToken cancellationToken = default)
        {
            return rdpDelegate.CollectOutputMappingDataAsync(cable, fiber, cancellationToken);
        }

        /// <inheritdoc cref="IRDP.StartMappingPolarityAsync(int)"/>
        [GenerateSyncMethod]
        public Task StartMappingPolarityAsync(int numberOfChannels)
        {
            // Starts a mapping session from a channel count. The cable overload below starts one
            // from cable information instead.
            return rdpDelegate.StartMappingPolarityAsync(numberOfChannels);
        }

        /// <inheritdoc cref="IRDP.StartMappingPolarityAsync(IEnumerable{CableInformation})"/>
        [GenerateSyncMethod]
        public Task StartMappingPolarityAsync(IEnumerable<CableInformation> cables)
        {
            return rdpDelegate.StartMappingPolarityAsync(cables);
        }

        /// <inheritdoc cref="IRDP.EndMappingPolarityAsync"/>
        [GenerateSyncMethod]
        public Task EndMappingPolarityAsync()
        {
            // The delegate holds the session state, including the in-progress flags exposed
            // through IInternalRDP.
            return rdpDelegate.EndMappingPolarityAsync();
        }

        /// <inheritdoc cref="IRDP.ProcessMappingData(IEnumerable{int?})"/>
        public IReadOnlyList<int?> ProcessMappingData(IEnumerable<int?>? expectedMapping = null)
        {
            // The expected mapping is optional, and null is passed to the delegate as it is.
            return rdpDelegate.ProcessMappingData(expectedMapping);
        }

        /// <inheritdoc cref="IRDP.ProcessMappingData(int, IEnumerable{int?})"/>
        public IReadOnlyList<int?> ProcessMappingData(int cableIndex, IEnumerable<int?>? expectedMapping = null)
        {
            // Same as above for one cable, chosen by cableIndex.
            return rdpDelegate.ProcessMappingData(cableIndex, expectedMapping);
        }

        /// Inherited methods are documented in inherited interfaces
        /// <inheritdoc/>
        public override void Initialize()
        {
            // Synchronous twin of InitializeAsync with the same order and flag handling. Change
            // the two together.
            base.Initialize();

            IsInitializing = true;

            try
            {
                rdpDelegate.Initialize();

                SerialNumber = rdpDelegate.GetSerialNumber();

                IsInitialized = true;
                IsInitializing = false;
            }
            catch (System.Exception)
            {
                IsInitialized = false;
                IsInitializing = false;
                throw;
            }
        }

        /// <inheritdoc/>
        public override void Refresh()
        {
            // Synchronous twin of RefreshAsync: base refresh, then delegate refresh, with
            // IsInitialized cleared on any failure.
            try
            {
                base.Refresh();

                rdpDelegate.Refresh();

                IsInitialized = true;
            }
            catch (System.Exception)
            {
                IsInitialized = false;
                throw;
            }
        }

        /// <inheritdoc/>
        public void SetCameraMode(ECameraMode cameraMode)
        {
            // The synchronous members below call the delegate's synchronous methods directly
            // rather than waiting on the async ones.
            rdpDelegate.SetCameraMode(cameraMode);
        }

        /// <inheritdoc/>
        public void SetCustomCameraSettings(int gain, int exposure)
        {
            rdpDelegate.SetCustomCameraSettings(gain, exposure);
        }

        /// <inheritdoc/>
        public void SetLossCompensation(int inputPower)
        {
            rdpDelegate.SetLossCompensation(inputPower);
        }

        /// <inheritdoc/>
        public int? MapOutput(int channel)
        {
            return rdpDelegate.MapOutput(channel);
        }

        /// <inheritdoc/>
        public IReadOnlyList<int?> MapPolarity(int numberOfChannels)
        {
            return rdpDelegate.MapPolarity(numberOfChannels);
        }

        /// <inheritdoc/>
        public IReadOnlyList<int?> MapPolarity(int numberOfChannels, IEnumerable<int?> expectedMapping)
        {
            return rdpDelegate.MapPolarity(numberOfChannels, expectedMapping);
        }

        /// <inheritdoc/>
        public void TurnOffLaser()
        {
            // Same not-supported error as TurnOffLaserAsync. This form has no task to return.
            deviceExceptionDelegate.ThrowNotSupportedException(catalogProvider.CurrentCatalog.GetString("Turn off laser"));
        }

        /// <inheritdoc/>
        public void TurnOnFlashingVFLMode(int channel)
        {
            rdpDelegate.TurnOnFlashingVFLMode(channel);
        }

        /// <inheritdoc/>
        public void TurnOnVFLMode(int channel)
        {
            rdpDelegate.TurnOnVFLMode(channel);
        }

        /// <summary>
        /// Synchronous collection for one channel, returning the delegate's bool.
        /// </summary>
        public bool CollectOutputMappingData(int channel)
        {
            return rdpDelegate.CollectOutputMappingData(channel);
        }

        public bool CollectOutputMappingData(int cable, int fiber)
        {
            return rdpDelegate.CollectOutputMappingData(cable, fiber);
        }

        /// <inheritdoc/>
        public void StartMappingPolarity(int numberOfChannels)
        {
            // Synchronous session start and end, which forward to the same delegate session logic
            // as the async forms.
            rdpDelegate.StartMappingPolarity(numberOfChannels);
        }

        /// <inheritdoc/>
        public void StartMappingPolarity(IEnumerable<CableInformation> cables)
        {
            rdpDelegate.StartMappingPolarity(cables);
        }

        /// <inheritdoc/>
        public void EndMappingPolarity()
        {
            rdpDelegate.EndMappingPolarity();
        }
    }
}
