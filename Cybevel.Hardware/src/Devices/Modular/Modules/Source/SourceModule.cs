/*
 * Represents a physical source module. It builds one submodule per description through the
 * ModuleFactory, numbers them from 1, and keeps them in a list. Module-wide on and off requests go
 * to a SourceModuleDelegate, which sends one command for the whole module over the shared
 * connection instead of visiting each submodule. Most getters first run the parent device's
 * uninitialized check; Type does not.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Exceptions;

namespace Cybevel.Hardware.Devices.Modular.Modules.Source;

/// <summary>
///     Source Module
/// </summary>
[GenerateSyncMethods]
public partial class SourceModule : ISourceModule
{
    private readonly IConnection connection;
    private readonly DeviceExceptionDelegate deviceExceptionDelegate;
    private readonly IDevice parentDevice;
    private readonly List<ISourceSubModule> sources;
    private readonly SourceModuleDelegate sourceModuleDelegate;
    private readonly ICatalogProvider catalogProvider;
    private int index;
    internal SourceModule(IDevice parentDevice, ESourceModuleType type, int index,
        IEnumerable<ISourceSubModuleInformation> sourcesInformation, IConnection connection,
        ICatalogProvider catalogProvider, ModuleFactory moduleFactory)
    {
        var subModuleIndex = 1;
        this.parentDevice = parentDevice;
        this.connection = connection;
        this.catalogProvider = catalogProvider;

        deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);
        // The delegate receives this module before Index is assigned, which is harmless because it
        // reads module.Index only when a command is sent. The cast fails with an
        // InvalidCastException if the parent device is not also an IModuleController.
        sourceModuleDelegate = new SourceModuleDelegate((IModuleController)parentDevice, this, deviceExceptionDelegate, connection,
            catalogProvider);

        Index = index;
        sources = new List<ISourceSubModule>();
        Type = type;

        // Submodules are created in enumeration order with indexes 1, 2, 3 and so on, so three
        // descriptions yield submodules 1 to 3; an empty sequence leaves the module with none.
        foreach (var sourcesInformationForOneDiscrete in sourcesInformation)
        {
            sources.Add(moduleFactory.CreateSourceSubModule(parentDevice, this, subModuleIndex,
                sourcesInformationForOneDiscrete, connection));

            subModuleIndex++;
        }
    }

    public ESourceModuleType Type { get; private set; }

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
            // Sources and SubModules return the same underlying list typed two ways, so they agree
            // in count and order.
            return sources;
        }
    }

    public int Index
    {
        get
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return index;
        }
        private set => index = value;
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
    
    /// <summary>
    ///     Turn off all sources in this module.
    /// </summary>
    [GenerateSyncMethod]
    public async Task TurnOffAllSourcesAsync(CancellationToken cancellationToken = default)
    {
        // A single module-level command is used here, so the submodules in Sources are not visited
        // one by one.
        await sourceModuleDelegate.TurnOffAllSourcesAsync(cancellationToken);
    }

    /// <summary>
    ///     Turn on all sources in this module.
    /// </summary>
    [GenerateSyncMethod]
    public async Task TurnOnAllSourcesAsync(CancellationToken cancellationToken = default)
    {
        await sourceModuleDelegate.TurnOnAllSourcesAsync(cancellationToken);
    }
}
