using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.InsertionLoss;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Backreflection;

/// <summary>
/// One device combines power, insertion-loss, back-reflection, laser source and switch roles.
/// Members that share a name across the base interfaces need explicit implementations.
/// </summary>
[GenerateSyncMethods]
public interface IBRM : ICybevelDevice, IDiscretePowerMeter, IPowerMeter, IInsertionLossMeter, IBackreflectionMeter, ILaserSourceWithMonitor, ILaserSource, ISwitchController, IFiberDevice, IPowerMeterWithReferencePersistence, IDevice<EBRMModel>
{
    /// <summary>
    /// Gets a value indicating whether the insertion loss compensation feature is enabled or disabled.
    /// </summary>
    /// <returns>True if insertion loss compensation is enabled; False if insertion loss compensation is disabled</returns>
    Task<bool> GetILCompensationEnabledAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets whether the insertion loss compensation feature is enabled or disabled.
    /// </summary>
    /// <param name="enabled">True to enable insertion loss compensation; False to disable insertion loss compensation.</param>
    Task SetILCompensationEnabledAsync(bool enabled, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a value indicating whether the insertion loss compensation feature is enabled or disabled.
    /// </summary>
    /// <returns>True if insertion loss compensation is enabled; False if insertion loss compensation is disabled.</returns>
    bool GetILCompensationEnabled();

    /// <summary>
    /// Sets whether the insertion loss compensation feature is enabled or disabled.
    /// </summary>
    /// <param name="enabled">True to enable insertion loss compensation; False to disable insertion loss compensation.</param>
    void SetILCompensationEnabled(bool enabled);
}
