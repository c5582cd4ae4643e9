using Cybevel.Stubs.Instruments;
using Xunit;

namespace Cybevel.Hardware.Tests;

/// <summary>
/// Presents the stand-in instruments of this project's instruments*.json files to the device
/// classes, over USB (the Ivi.Visa replacement) and over TCP on loopback.
/// </summary>
public sealed class StandInFixture : IDisposable
{
    private readonly InstrumentServer server;

    public StandInFixture()
    {
        StandInInstruments.Current = Directory.GetFiles(AppContext.BaseDirectory, "instruments*.json")
            .SelectMany(StandInInstruments.Load).ToList();
        server = InstrumentServer.Start();
    }

    public void Dispose() => server.Dispose();
}

[CollectionDefinition("Stand-in instruments")]
public class StandInCollection : ICollectionFixture<StandInFixture>
{
}
