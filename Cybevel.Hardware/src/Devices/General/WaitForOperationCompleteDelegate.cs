/*
 * Blocks until a connected device reports no pending operations by polling the SCPI operation
 * condition query over the connection. Each round waits 10 ms, sends the query and parses the
 * reply as an integer, and the loop ends only on 0.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Hardware.Generators.Attributes;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Exceptions;
using Cybevel.Core.Localization;

namespace Cybevel.Hardware.Devices.General;

[GenerateSyncMethods]
internal partial class WaitForOperationCompleteDelegate
{
    private readonly IDevice parentDevice;
    private readonly IConnection connection;
    private readonly DeviceExceptionDelegate deviceExceptionDelegate;
    private readonly ICatalogProvider catalogProvider;

    #region Constructor

    public WaitForOperationCompleteDelegate(IDevice parentDevice, IConnection connection, DeviceExceptionDelegate deviceExceptionDelegate,
        ICatalogProvider catalogProvider)
    {
        this.parentDevice = parentDevice;
        this.connection = connection;
        this.catalogProvider = catalogProvider;
        this.deviceExceptionDelegate = deviceExceptionDelegate;
    }
    #endregion

    [GenerateSyncMethod]
    public async Task WaitForOperationCompleteAsync(CancellationToken cancellationToken)
    {
        // Runs once before polling, so an uninitialized device fails without sending anything.
        deviceExceptionDelegate.ThrowExceptionIfUninitialized();

        string response;
        int operationCondition;
        do
        {
            // This delay takes no token; cancellation reaches the loop through the query call.
            await Task.Delay(10);
            response = await connection.QueryOrThrowDeviceTimeoutExceptionAsync(parentDevice, ":STAT:OPER:COND?" + Environment.NewLine,
                catalogProvider.CurrentCatalog.GetString("{0} connection timed out retrieving operation status.", parentDevice.Name),
                cancellationToken);
            // A non-numeric reply ends the wait with an exception rather than retrying. Any
            // nonzero number, such as 1, starts another round.
            if (!int.TryParse(response, out operationCondition))
            {
                throw new UnexpectedDeviceResponseException(parentDevice, catalogProvider.CurrentCatalog.GetString(
                    "Unexpected {0} response waiting for operation to complete. Response is not a valid number. Received: {1}.", parentDevice.Name,
                    response));
            }

        } while (operationCondition != 0);
    }
}
