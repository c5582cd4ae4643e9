/*
 * Represents a physical source module that can also report its case temperature, and otherwise
 * mirrors the plain source module. Submodules are built once in the constructor through the
 * ModuleFactory and numbered from 1. Module-wide on and off requests go to a SourceModuleDelegate,
 * while the temperature is read by a direct query on the same connection. Every public getter,
 * Type included, first runs the parent device's uninitialized check.
 */
using System.Globalization;
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Exceptions;

namespace Cybevel.Hardware.Devices.Modular.Modules.Source;

/// <summary>
///     Source Module
/// </summary>
[GenerateSyncMethods]
public partial class SourceModuleWithCaseTemperature : ISourceModuleWithCaseTemperature
{
    private readonly IConnection connection;
    private readonly DeviceExceptionDelegate deviceExceptionDelegate;
    private readonly IDevice parentDevice;
    private readonly List<ISourceSubModule> sources;
    private readonly SourceModuleDelegate sourceModuleDelegate;
    private readonly ICatalogProvider catalogProvider;
    private ESourceModuleType moduleType;
    private int index;

    internal SourceModuleWithCaseTemperature(IDevice parentDevice, ESourceModuleType type, int index,
        IEnumerable<ISourceSubModuleInformation> sourcesInformation, IConnection connection,
        ICatalogProvider catalogProvider, ModuleFactory moduleFactory)
    {
        var subModuleIndex = 1;
        this.parentDevice = parentDevice;
        this.connection = connection;
        this.catalogProvider = catalogProvider;

        deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);

        // The delegate gets this module before Index and Type are set, which works because it
        // reads module.Index only inside its command methods.
        sourceModuleDelegate = new SourceModuleDelegate((IModuleController)parentDevice, this, deviceExceptionDelegate, connection,
            catalogProvider);

        Index = index;
        sources = new List<ISourceSubModule>();
        Type = type;

        // Enumeration order sets submodule numbering, so the first description becomes submodule
        // 1. The same connection is passed to each submodule, so module and submodule commands go
        // over one channel.
        foreach (var sourcesInformationForOne in sourcesInformation)
        {
            sources.Add(moduleFactory.CreateSourceSubModule(parentDevice, this, subModuleIndex,
                sourcesInformationForOne, connection));

            subModuleIndex++;
        }
    }

    public ESourceModuleType Type
    {
        get
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return moduleType;
        }
        private set => moduleType = value;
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
            // Sources and SubModules expose one list under two element types, so both always
            // agree.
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

    /// <summary>
    ///     Gets the current temperature of the case.
    /// </summary>
    [GenerateSyncMethod]
    public async Task<double> GetCaseTemperatureAsync(CancellationToken cancellationToken = default)
    {
        // Checked up front even though reading Index below checks again, so the failure happens
        // before any query or message text is built.
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        // Example: module Index 2 sends ':SOURce2:TEMPerature:CASE?' plus Environment.NewLine and
        // expects a single number back.
        var response =
            await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice,
                $":SOURce{Index}:TEMPerature:CASE?" + Environment.NewLine,
                catalogProvider.CurrentCatalog.GetString(
                    "{0} connection timed out getting case temperature of module {1}.",
                    parentDevice.Name, 
                    Index),
                cancellationToken);

        // NumberStyles.Float with the invariant culture accepts '23.5', '-1.2', or '2.35E+01'
        // (which is 23.5), along with surrounding whitespace. A comma decimal such as '23,5' or an
        // empty reply is rejected and raises UnexpectedDeviceResponseException with the raw text.
        if (!double.TryParse(response, NumberStyles.Float, CultureInfo.InvariantCulture, out var temperature))
        {
            throw new UnexpectedDeviceResponseException(parentDevice, 
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module {1} response waiting for case temperature. Received: {2}.",
                    parentDevice.Name,
                    Index,
                    response));
        }
        // Returned as parsed, with no unit conversion or range check.
        return temperature;
    }
}
