// Zeroconf replacement: the host and service shapes its caller reads.
namespace Zeroconf;

/// <summary>A host found by <see cref="ZeroconfResolver.ResolveAsync"/>.</summary>
public interface IZeroconfHost
{
    /// <summary>The host's address, e.g. <c>127.0.0.2</c>.</summary>
    string IPAddress { get; }

    /// <summary>The services the host offers, by instance name.</summary>
    IReadOnlyDictionary<string, IService> Services { get; }
}

/// <summary>A service offered by a host.</summary>
public interface IService
{
    /// <summary>The service type, e.g. <c>_scpi-raw._tcp.local.</c>.</summary>
    string Name { get; }

    /// <summary>The TXT record sets of the service (key → value).</summary>
    IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; }
}
