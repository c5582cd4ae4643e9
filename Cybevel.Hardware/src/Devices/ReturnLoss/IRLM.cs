/*
 * Defines the contract for a return-loss meter that also acts as a power meter, insertion-loss
 * meter, detector device, laser source with monitor, switch controller and fiber device, typed by
 * the ERLMModel enum. Its settings are asynchronous get/set pairs that callers set up before
 * measuring. The Supports and Supported members tell callers which options the device offers.
 * Readings come from the ReadRLAsync overloads and from trace diagnostics.
 */
using Hardware.Generators.Attributes;

using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.InsertionLoss;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.ReturnLoss.Trace;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.ReturnLoss
{
    [GenerateSyncMethods]
    public partial interface IRLM :
        ICybevelDevice,
        IDiscretePowerMeter,
        IPowerMeter,
        IInsertionLossMeter,
        IDetectorDevice,
        ILaserSourceWithMonitor,
        ISwitchController,
        IFiberDevice,
        IPowerMeterWithReferencePersistence,
        IDevice<ERLMModel>
    {
        IReadOnlyList<DeviceDetector> Detectors { get; }

        /// <summary>
        /// Capability flag that goes with GetILResolutionAsync and SetILResolutionAsync.
        /// </summary>
        bool SupportsILResolution { get; }

        bool SupportsMaximumResolutionRL { get; }

        /// <summary>
        /// The RL mode values this device offers, to go with GetRLModeAsync and SetRLModeAsync.
        /// </summary>
        IReadOnlyList<ERLMode> SupportedRLModes { get; }

        /// <summary>
        /// The length mode values this device offers, to go with GetLengthModeAsync and
        /// SetLengthModeAsync.
        /// </summary>
        IReadOnlyList<ELengthMode> SupportedLengthModes { get; }

        Task<ERLMode> GetRLModeAsync(CancellationToken cancellationToken = default);

        Task SetRLModeAsync(ERLMode rlMode, CancellationToken cancellationToken = default);

        Task<EPositionBMode> GetPositionBModeAsync(CancellationToken cancellationToken = default);

        Task SetPositionBModeAsync(EPositionBMode positionBMode, CancellationToken cancellationToken = default);

        Task<EGainMode> GetGainModeAsync(CancellationToken cancellationToken = default);

        Task SetGainModeAsync(EGainMode gainMode, CancellationToken cancellationToken = default);

        Task<ELengthMode> GetLengthModeAsync(CancellationToken cancellationToken = default);

        Task SetLengthModeAsync(ELengthMode lengthMode, CancellationToken cancellationToken = default);

        /// <summary>
        /// DUT insertion loss is keyed by wavelength, so a value set for one wavelength is read
        /// back only for that same wavelength.
        /// </summary>
        Task<double> GetDUTILAsync(int wavelength, CancellationToken cancellationToken = default);

        Task SetDUTILAsync(int wavelength, double il, CancellationToken cancellationToken = default);

        Task<double> GetRLReferenceAsync(CancellationToken cancellationToken = default);

        Task SetRLReferenceAsync(double reference, CancellationToken cancellationToken = default);

        Task<EResolution> GetILResolutionAsync(CancellationToken cancellationToken = default);

        Task SetILResolutionAsync(EResolution resolution, CancellationToken cancellationToken = default);

        #region Read

        /// <summary>
        /// Returns a plain double, while the ReadRLAsync overloads return a full RLReading.
        /// </summary>
        Task<double> ReferenceRLAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// The overloads take no length reference, one, or two separate values labelled A and B.
        /// </summary>
        Task<RLReading> ReadRLAsync(int wavelength, CancellationToken cancellationToken = default);
        
        Task<RLReading> ReadRLAsync(int wavelength, double lengthReference, CancellationToken cancellationToken = default);

        Task<RLReading> ReadRLAsync(int wavelength, double lengthReferenceA, double lengthReferenceB, CancellationToken cancellationToken = default);

        Task<TraceDiagnostics> GetTraceDiagnosticsAsync(CancellationToken cancellationToken = default);

        #endregion
    }
}
