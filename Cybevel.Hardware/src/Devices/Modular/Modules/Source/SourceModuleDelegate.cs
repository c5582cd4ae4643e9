/*
 * Sends module-wide enable and disable commands for a source module over the connection and checks
 * the device's completion reply. Each method checks initialization, then builds a command
 * addressed by the module's current Index and appends an operation-complete query. It waits for
 * the answer through the connection's timeout-aware query. The reply must parse as the integer 1;
 * anything else raises an UnexpectedDeviceResponseException carrying the device name, the module
 * index and what was received.
 */
using System.Globalization;
using Hardware.Generators.Attributes;
using Cybevel.Core.Localization;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Exceptions;

namespace Cybevel.Hardware.Devices.Modular.Modules.Source;

[GenerateSyncMethods]
internal partial class SourceModuleDelegate
{
    private readonly IConnection connection;
    private readonly IModuleController       parentDevice;
    private readonly ISourceModule module;
    private readonly DeviceExceptionDelegate deviceExceptionDelegate;
    private readonly ICatalogProvider catalogProvider;

    internal SourceModuleDelegate(IModuleController parentDevice, ISourceModule module,
        DeviceExceptionDelegate      deviceExceptionDelegate, IConnection connection,
        ICatalogProvider catalogProvider)
    {
        this.parentDevice = parentDevice;
        this.module = module;
        this.deviceExceptionDelegate = deviceExceptionDelegate;
        this.connection = connection;
        this.catalogProvider = catalogProvider;
    }

    [GenerateSyncMethod]
    public async Task TurnOffAllSourcesAsync(CancellationToken cancellationToken = default)
    {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        // Example: module Index 3 sends ':SOURce3:DISAble:ALL;*OPC?' followed by
        // Environment.NewLine. The IEEE 488.2 *OPC? query makes the device answer 1 once the
        // disable has completed, so the reply also serves as a completion wait. The localized text
        // is the message used if the query times out.
        var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, 
            $":SOURce{module.Index}:DISAble:ALL;*OPC?" + Environment.NewLine,
            catalogProvider.CurrentCatalog.GetString(
                "{0} connection timed out turning off all submodules on module {1}.",
                parentDevice.Name, 
                module.Index),
            cancellationToken);

        // NumberStyles.Integer accepts surrounding whitespace and a sign, so '1' with a trailing
        // newline still parses. Text such as 'ERR' or an empty reply fails, and the raw response
        // goes into the message.
        if (!int.TryParse(response, NumberStyles.Integer, CultureInfo.InvariantCulture,
            out var operationCompletedInt))
        {
            throw new UnexpectedDeviceResponseException(parentDevice,
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module {1} response disabling all source sub modules. Expected: 1. Received: {2}.",
                    parentDevice.Name, 
                    module.Index,
                    response));
        }

        // A parsed value other than 1, such as 0, is treated as a failed operation and reported
        // with the parsed number rather than the raw text.
        if (operationCompletedInt != 1)
        {
            throw new UnexpectedDeviceResponseException(parentDevice, 
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module {1} response disabling all source sub modules. Expected: 1. Received: {2}.",
                    parentDevice.Name,
                    module.Index, 
                    operationCompletedInt));
        }
    }

    [GenerateSyncMethod]
    public async Task TurnOnAllSourcesAsync(CancellationToken cancellationToken = default)
    {
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        // Same pattern as disabling, with ENABle in place of DISAble; module Index 2 sends
        // ':SOURce2:ENABle:ALL;*OPC?'.
        var response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, 
            $":SOURce{module.Index}:ENABle:ALL;*OPC?" + Environment.NewLine,
            catalogProvider.CurrentCatalog.GetString(
                "{0} connection timed out turning on all submodules on module {1}.",
                parentDevice.Name, 
                module.Index),
            cancellationToken);

        if (!int.TryParse(response, NumberStyles.Integer, CultureInfo.InvariantCulture,
            out var operationCompletedInt))
        {
            throw new UnexpectedDeviceResponseException(parentDevice, 
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module {1} response enabling all source sub modules. Expected: 1. Received: {2}.",
                    parentDevice.Name,
                    module.Index,
                    response));
        }

        if (operationCompletedInt != 1)
        {
            throw new UnexpectedDeviceResponseException(parentDevice,
                catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response to module {1} response enabling all source sub modules. Expected: 1. Received: {2}.",
                    parentDevice.Name,
                    module.Index,
                    operationCompletedInt));
        }
    }
}
