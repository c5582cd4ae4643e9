/*
 * Module that holds laser source sub-modules and can turn all of them on or off at once, in both
 * asynchronous and synchronous forms.
 */
using Hardware.Generators.Attributes;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cybevel.Hardware.Devices.Modular.Modules.Source;

[GenerateSyncMethods]
public interface ISourceModule : IModule
{
    ESourceModuleType Type { get; }

    int NumberOfSources { get; }

    /// <summary>
    /// The separate sources, each a sub-module with its own power settings.
    /// </summary>
    IReadOnlyList<ISourceSubModule> Sources { get; }

    Task TurnOnAllSourcesAsync(CancellationToken cancellationToken = default);

    Task TurnOffAllSourcesAsync(CancellationToken cancellationToken = default);

    void TurnOnAllSources();

    void TurnOffAllSources();
}
