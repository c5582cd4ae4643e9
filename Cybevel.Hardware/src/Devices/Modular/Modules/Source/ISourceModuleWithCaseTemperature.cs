using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Modular.Modules.Source;

/// <summary>
/// Adds a case temperature reading for the source modules that support it.
/// </summary>
internal interface ISourceModuleWithCaseTemperature : ISourceModule
{
    /// <summary>
    /// Queries the case temperature of this source module.
    /// </summary>
    Task<double> GetCaseTemperatureAsync(CancellationToken cancellationToken = default);
}
