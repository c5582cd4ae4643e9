using System.Collections.Generic;

namespace Cybevel.Hardware.Devices.General;

/// <summary>
/// Simulated devices answer queries from the configured pairs in place of a real connection.
/// </summary>
public interface ISimulatedDevice : IDevice
{
    /// <summary>
    /// Gets the configured query and response pairs of the simulated device.
    /// </summary>
    IReadOnlyList<QueryResponsePair> QueryResponses { get; }

    /// <summary>
    /// Configures the query and response pairs of the simulated device.
    /// </summary>
    /// <param name="queryResponses">The query and response pairs to use.</param>
    void ConfigureQueryResponses(IEnumerable<QueryResponsePair> queryResponses);
}
