/*
 * Represents one discrete tunable source inside a physical source module. Every state and power
 * operation is forwarded to a SourceSubModuleDelegate that works over the shared connection. The
 * constructor records the submodule's position and optical description and builds an exception
 * delegate bound to the parent device. It then hands itself, together with fixed absolute power
 * limits, to the submodule delegate. Index, Wavelength and Fiber are fixed after construction, and
 * each read first runs the parent device's uninitialized check.
 */
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Exceptions;

namespace Cybevel.Hardware.Devices.Modular.Modules.Source;

/// <summary>
///     Source submodule for a discrete tunable source (such as SWS-1x)
/// </summary>
[GenerateSyncMethods]
public partial class DiscreteSourceSubModule : IDiscreteSourceSubModule
{
    private readonly IConnection                       connection;
    private readonly DeviceExceptionDelegate           deviceExceptionDelegate;
    private readonly IDevice                           parentDevice;
    private readonly ISourceModule                     parentModule;
    private readonly SourceSubModuleDelegate           sourceSubModuleDelegate;
    private readonly SourceStateConverter              sourceStateConverter;
    private readonly ICatalogProvider                  catalogProvider;
    private          int                               index;
    private          FiberInformation                  fiber;
    private          int                               wavelength;

    internal DiscreteSourceSubModule(IDevice parentDevice, ISourceModule parentModule,
        int index, int wavelength, FiberInformation fiber, IConnection connection, ICatalogProvider catalogProvider)
    {
        this.parentDevice = parentDevice;
        this.parentModule = parentModule;
        this.connection = connection;
        this.catalogProvider = catalogProvider;

        // Created before the properties are assigned because each property getter calls it; it is
        // bound to the parent device, not to this submodule.
        deviceExceptionDelegate = new DeviceExceptionDelegate(parentDevice, catalogProvider);

        Index = index;
        Wavelength = wavelength;
        Fiber = fiber;
        sourceStateConverter = new SourceStateConverter();
        // The cast requires the parent device to also implement IModuleController, otherwise
        // construction fails with an InvalidCastException. The absolute power limits of 20 and
        // 24.5 are fixed here for every discrete submodule rather than supplied by the caller.
        sourceSubModuleDelegate = new SourceSubModuleDelegate((IModuleController)parentDevice, parentModule, this,
                                     absolutePowerLowerLimit: 20, absolutePowerUpperLimit: 24.5,
                                     deviceExceptionDelegate, connection, catalogProvider);
    }

    public int Index
    {
        get
        {
            // Index, Wavelength and Fiber all go through the same uninitialized check, so none of
            // them can be read while that check throws.
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return index;
        }
        // Only the constructor assigns the index, so it stays fixed for the submodule's lifetime;
        // the same holds for Wavelength and Fiber.
        private set => index = value;
    }

    public int Wavelength
    {
        get
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return wavelength;
        }
        private set => wavelength = value;
    }

    public FiberInformation Fiber
    {
        get
        {
            deviceExceptionDelegate.ThrowExceptionIfUninitialized();
            return fiber;
        }
        private set => fiber = value;
    }
    
    [GenerateSyncMethod]
    public async Task<ESourceState> GetSourceStateAsync(CancellationToken cancellationToken = default)
    {
        return await sourceSubModuleDelegate.GetSourceStateAsync(cancellationToken);
    }

    [GenerateSyncMethod]
    public async Task<double> GetPowerLevelAsync(CancellationToken cancellationToken)
    {
        // The relative power level maps onto the delegate's source power query, kept separate from
        // the absolute power get and set pair below.
        return await sourceSubModuleDelegate.GetSourcePowerAsync(cancellationToken);
    }

    [GenerateSyncMethod]
    public async Task SetPowerLevelAsync(double power, CancellationToken cancellationToken)
    {
        await sourceSubModuleDelegate.SetSourcePowerAsync(power, cancellationToken);
    }

    [GenerateSyncMethod]
    public async Task<double> GetAbsolutePowerAsync(CancellationToken cancellationToken = default)
    {
        return await sourceSubModuleDelegate.GetAbsolutePowerAsync(cancellationToken);
    }

    [GenerateSyncMethod]
    public async Task SetAbsolutePowerAsync(double power, CancellationToken cancellationToken = default)
    {
        await sourceSubModuleDelegate.SetAbsolutePowerAsync(power, cancellationToken);
    }

    [GenerateSyncMethod]
    public async Task TurnOffSourceAsync(CancellationToken cancellationToken = default)
    {
        // On and off calls are not tracked locally; the current state is only known by calling
        // GetSourceStateAsync, which also goes through the delegate.
        await sourceSubModuleDelegate.TurnOffSourceAsync(cancellationToken);
    }

    [GenerateSyncMethod]
    public async Task TurnOnSourceAsync(CancellationToken cancellationToken = default)
    {
        await sourceSubModuleDelegate.TurnOnSourceAsync(cancellationToken);
    }
}
