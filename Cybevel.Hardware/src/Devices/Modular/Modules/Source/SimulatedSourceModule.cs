/*
 * Simulates a source module in memory by holding a list of submodules built from a
 * SimulatedSourceModuleInformation through a SimulatedModuleFactory. The constructor numbers
 * submodules from 1 in the order the information lists them, and AddSource can append more
 * afterwards. The count and list properties all read that single list. The all-sources operations
 * walk it one entry at a time, so they reach every submodule present at call time.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Source;

namespace Cybevel.Hardware.Devices.Modular.Modules.Source;

/// <summary>
///     Simulated Source module
/// </summary>
[GenerateSyncMethods]
public partial class SimulatedSourceModule : ISourceModule
{
    private readonly DeviceExceptionDelegate   deviceExceptionDelegate;
    private readonly IDevice                   parent;
    private readonly List<ISourceSubModule> sources;
    private int                                                index;
    private ESourceModuleType                                  moduleType;

    internal SimulatedSourceModule(IModuleController parentDevice, int index,
        SimulatedSourceModuleInformation moduleInformation, ICatalogProvider catalogProvider,
        SimulatedModuleFactory moduleFactory)
    {
        parent = parentDevice;
        deviceExceptionDelegate = new DeviceExceptionDelegate(parent, catalogProvider);
        // Index is assigned before the loop, so any submodule the factory builds with this module
        // as parent can read a set Index. A simulated discrete submodule does exactly that in its
        // constructor to seed its generator.
        Index = index;
        // Stays Unknown unless the second constructor overrides it after chaining to this one.
        Type = ESourceModuleType.Unknown;
        sources = new List<ISourceSubModule>();

        // Create the submodules for the source module
        var subModuleIndex = 1;
        // SubModules must not be null here: the information class leaves it null when built with
        // its parameterless constructor, and iterating null throws a NullReferenceException.
        foreach (var subModuleInformation in moduleInformation.SubModules)
        {
            // The postfix increment gives the first submodule index 1, the second 2, and so on.
            sources.Add(moduleFactory.CreateSimulatedSourceSubModule(parent, this, subModuleIndex++,
                subModuleInformation, catalogProvider));
        }
    }

    /// <summary>
    ///     Simulated Source module for testing in-memory.
    /// </summary>
    internal SimulatedSourceModule(IModuleController parentDevice, ESourceModuleType moduleType, int index,
        SimulatedSourceModuleInformation moduleInformation, ICatalogProvider catalogProvider,
        SimulatedModuleFactory moduleFactory)
        : this(parentDevice, index, moduleInformation, catalogProvider, moduleFactory)
    {
        Type = moduleType;
    }

    public int NumberOfSubModules
    {
        get
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return sources.Count;
        }
    }

    public IReadOnlyList<IModule> SubModules
    {
        get
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return sources;
        }
    }

    public int NumberOfSources
    {
        get
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return sources.Count;
        }
    }

    public IReadOnlyList<ISourceSubModule> Sources
    {
        get
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return sources;
        }
    }

    public int Index
    {
        // Unlike the list properties, Index and Type are read without the uninitialized check.
        get => index;
        private set => index = value;
    }

    public ESourceModuleType Type
    {
        get => moduleType;
        private set => moduleType = value;
    }

    public void AddSource(ISourceSubModule source)
    {
        sources.Add(source);
    }

    [GenerateSyncMethod]
    public async Task TurnOffAllSourcesAsync(CancellationToken cancellationToken = default)
    {
        foreach (var sourceSubModule in sources)
        {
            // Awaited one at a time in list order; if one call throws, the remaining submodules
            // are not reached.
            await sourceSubModule.TurnOffSourceAsync(cancellationToken);
        }
    }

    [GenerateSyncMethod]
    public async Task TurnOnAllSourcesAsync(CancellationToken cancellationToken = default)
    {
        foreach (var sourceSubModule in sources)
        {
            await sourceSubModule.TurnOnSourceAsync(cancellationToken);
        }
    }
}
