/*
 * Checks that the synchronous counterparts of async members behave like the async ones. Each test
 * joins the shared instrument collection, so the fixture has already loaded the instrument
 * definitions and started the server before the test connects over loopback TCP or USB. The tests
 * cover a connection query, a device's Initialize override that chains to its base, and sync
 * members called through an interface.
 */
using System.Net;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.Attenuation;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular.Modules.Switching;
using Cybevel.Hardware.Devices.Switching;
using Cybevel.Hardware.Factories;
using Xunit;

namespace Cybevel.Hardware.Tests;

/// <summary>
/// The generated sync twins of the async members.
/// </summary>
[Collection("Stand-in instruments")]
public class SyncMethodTests
{
    private readonly Core.Localization.CatalogProvider catalogProvider = new CatalogProviderFactory().CreateCatalogProvider();

    [Fact]
    public async Task RewrittenBodyGivesTheSameResultAsItsAsyncMethod()
    {
        var connection = new IPConnection(IPAddress.Parse("127.0.0.2"), 5025, '\n', catalogProvider);
        await connection.OpenAsync();

        var asyncReply = await connection.QueryAsync("*IDN?" + Environment.NewLine);
        // The sync query runs on the same open connection right after the async one, so equal
        // replies also show that no reply was left unread between them.
        var syncReply = connection.Query("*IDN?" + Environment.NewLine);

        Assert.Equal("Cybevel,OSX,OSX0001,2.0.0", asyncReply);
        Assert.Equal(asyncReply, syncReply);
        connection.Close();
    }

    [Fact]
    public void OverrideTwinRunsTheBaseBodyOnceAndTheHandWrittenTwinIsKept()
    {
        var connection = new USBConnection("USB0::0x29CE::0xD006::OVA0001::INSTR", '\n', catalogProvider);
        var ova = new OVA(connection, "OVA0001", catalogProvider);
        // Saved before Initialize so the later assertion can show that the temporary
        // initialisation timeout was restored.
        var timeout = connection.Timeout;

        // OVA's hand-written Initialize calls the generated CybevelDevice.Initialize through
        // base.Initialize(); a blocking wrapper would run OVA's async initialisation again and
        // leave the 2500 ms initialisation timeout behind.
        ova.Initialize();

        Assert.True(ova.IsInitialized);
        Assert.Equal(new Version(1, 2, 3), ova.FirmwareVersion);
        Assert.Equal(timeout, connection.Timeout);
        Assert.Equal(2, ova.Modules.Count);
        // OVA must declare exactly one public Initialize, so no generated twin was added beside
        // the hand-written one.
        Assert.Single(typeof(OVA).GetMethods(), method => method.Name == "Initialize" && method.DeclaringType == typeof(OVA));
        ova.Dispose();
    }

    [Fact]
    public void InterfaceGetsItsSyncMembers()
    {
        var modules = new[] { new SimulatedSwitchModuleInformation(1, 8, new FiberInformation(EFiberType.SingleMode, ECoreSize.Core_9um)) };
        IOSX osx = new SimulatedOSX("OSX0002", modules, catalogProvider, new SimulatedModuleFactory());
        osx.Initialize();

        // Setting then reading channel 5 of module 0 through IOSX checks that the interface's sync
        // members round-trip.
        osx.ChangeModuleChannel(0, 5);

        Assert.Equal(5, osx.GetModuleChannel(0));
    }
}
