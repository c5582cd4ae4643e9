using Hardware.Generators.Attributes;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Source;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Modular.Modules.Source;

/// <summary>
/// A single laser in a source module. Power can be set either as a level in dBm or as an absolute
/// value.
/// </summary>
[GenerateSyncMethods]
public interface ISourceSubModule : IModule, ISource, IFiberDevice
{
    /// <summary>
    /// Queries the dBm power setting of this laser source.
    /// </summary>
    /// <returns>[dBm] Power setting of the laser source in dBm.</returns>
    Task<double> GetPowerLevelAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the dBm power setting of this laser source.
    /// </summary>
    /// <returns>[dBm] Power setting of the laser source in dBm.</returns>
    Task SetPowerLevelAsync(double power, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the absolute power setting of this laser source.
    /// </summary>
    /// <returns>[uW] Power setting of the laser source in millWatts.</returns>
    Task<double> GetAbsolutePowerAsync(CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Sets the absolute power setting of this laser source.
    /// </summary>
    /// <returns>[mW] Power setting of the laser source in millWatts.</returns>
    Task SetAbsolutePowerAsync(double power, CancellationToken cancellationToken = default);

    /// <summary>
    /// Queries the dBm power setting of this laser source.
    /// </summary>
    /// <returns>[dBm] Power setting of the laser source in dBm.</returns>
    double GetPowerLevel();

    /// <summary>
    /// Sets the dBm power setting of this laser source.
    /// </summary>
    /// <returns>[dBm] Power setting of the laser source in dBm.</returns>
    void SetPowerLevel(double power);
    
    /// <summary>
    /// Queries the absolute power setting of this laser source.
    /// </summary>
    /// <returns>[uW] Power setting of the laser source in millWatts.</returns>
    double GetAbsolutePower();
    
    /// <summary>
    /// Sets the absolute power setting of this laser source.
    /// </summary>
    /// <returns>[mW] Power setting of the laser source in millWatts.</returns>
    void SetAbsolutePower(double power);
}
