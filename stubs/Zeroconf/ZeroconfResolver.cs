// Zeroconf replacement: resolves a service type to the stand-in network instruments
// (stubs/Instruments) instead of browsing mDNS on the network.
using Cybevel.Stubs.Instruments;

namespace Zeroconf;

/// <summary>Finds hosts that offer a service.</summary>
public static class ZeroconfResolver
{
    /// <summary>The only service the stand-in instruments offer (raw SCPI over TCP).</summary>
    private const string ScpiRawService = "_scpi-raw._tcp.local.";

    /// <summary>
    /// Returns one host per network stand-in instrument of <see cref="StandInInstruments.Current"/>
    /// when <paramref name="protocol"/> is <c>_scpi-raw._tcp.local.</c>, otherwise none. Each host
    /// offers that service with TXT entries <c>Model</c>, <c>SerialNumber</c> and <c>FirmwareVersion</c>.
    /// </summary>
    public static Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol)
    {
        IReadOnlyList<IZeroconfHost> hosts = [];
        if (string.Equals(protocol.TrimEnd('.') + ".", ScpiRawService, StringComparison.OrdinalIgnoreCase))
        {
            hosts = StandInInstruments.Current
                .Where(instrument => instrument.Definition.Address != null)
                .Select(instrument => (IZeroconfHost)new ZeroconfHost(instrument.Definition, protocol))
                .ToList();
        }

        return Task.FromResult(hosts);
    }

    private sealed record Service(string Name, IReadOnlyList<IReadOnlyDictionary<string, string>> Properties) : IService;

    private sealed class ZeroconfHost : IZeroconfHost
    {
        public ZeroconfHost(InstrumentDefinition definition, string protocol)
        {
            IPAddress = definition.Address!;
            var properties = new Dictionary<string, string> {
                ["Model"] = definition.Model,
                ["SerialNumber"] = definition.Serial,
                ["FirmwareVersion"] = definition.Firmware
            };
            Services = new Dictionary<string, IService> {
                [$"{definition.Model}-{definition.Serial}.{protocol}"] = new Service(protocol, [properties])
            };
        }

        public string IPAddress { get; }
        public IReadOnlyDictionary<string, IService> Services { get; }
    }
}
