/*
 * Exercises the OVA attenuator over USB and the OSX switch over TCP, each opened by a helper that
 * builds and initializes the device. Tests set values through the typed methods and check them
 * both through the matching getters and through raw Query strings, which pins the exact SCPI text
 * and number format sent. Other tests cover network settings and the initialize, refresh, reset
 * and uninitialize lifecycle. The remaining tests cover timeouts on unanswered queries, replies
 * the classes reject, and arguments refused before sending.
 */
using System.Globalization;
using System.Net;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.Attenuation;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Switching;
using Cybevel.Hardware.Exceptions;
using Cybevel.Hardware.Factories;
using Xunit;

namespace Cybevel.Hardware.Tests;

/// <summary>
/// The OVA over USB, the OSX over TCP, network settings and the device lifecycle, and their
/// error paths, through the real device classes and the stand-ins OVA0002 and OSX0003.
/// </summary>
[Collection("Stand-in instruments")]
public class OVAAndOSXTests
{
    private readonly Core.Localization.CatalogProvider catalogProvider = new CatalogProviderFactory().CreateCatalogProvider();

    private OVA OpenOVA()
    {
        var ova = new OVA(new USBConnection("USB0::0x29CE::0xD006::OVA0002::INSTR", '\n', catalogProvider), "OVA0002", catalogProvider);
        ova.Initialize();
        return ova;
    }

    private OSX OpenOSX()
    {
        var osx = new OSX(new IPConnection(IPAddress.Parse("127.0.0.3"), 5025, '\n', catalogProvider), "OSX0003", catalogProvider);
        osx.Initialize();
        return osx;
    }

    [Fact]
    public void OVABeamBlockCalibrationAndStep()
    {
        using var ova = OpenOVA();

        ova.SetModuleBeamBlockState(1, EBeamBlockState.On);
        // The two calibration numbers read back together as 3,250 from CAL1:SET?.
        ova.SetModuleCalibration(1, 3, 250);
        // A negative step is accepted and reads back unchanged as -40.
        ova.MoveModuleStep(1, -40);

        Assert.Equal(EBeamBlockState.On, ova.GetModuleBeamBlockState(1));
        Assert.Equal("3,250", ova.Query("CAL1:SET?"));
        Assert.Equal("-40", ova.Query("IN1:STEP?"));
    }

    [Fact]
    public async Task OVAAttenuationPerModuleAndForAllModulesUnderACommaCulture()
    {
        // de-DE writes 10,5 and reads "65.5" as 655: the SCPI text must stay invariant.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            using var ova = OpenOVA();

            await ova.ChangeModuleAttenuationAsync(0, 10.5);
            // The all-modules call lands on a separate :Input:Attenuation:All setting, so module 0
            // still reads 10.5 afterwards.
            ova.ChangeAllModuleAttenuations(7.5);

            Assert.Equal("10.5", ova.Query(":Input0:Attenuation?"));
            Assert.Equal(10.5, ova.GetModuleAttenuation(0));
            Assert.Equal("7.5", ova.Query(":Input:Attenuation:All?"));
            Assert.Equal(65.5, ova.Modules[1].MaximumAttenuation);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void OSXModuleChannelAllChannelsAndCommon()
    {
        using var osx = OpenOSX();

        osx.ChangeModuleChannel(0, 8);
        osx.ChangeModuleCommon(1, 2);
        // The all-channels value of 4 is checked only through the ALL query, and module 0's own
        // channel still reads 8 below.
        osx.ChangeAllModuleChannels(4);

        Assert.Equal(8, osx.GetModuleChannel(0));
        Assert.Equal(2, osx.GetModuleCommon(1));
        Assert.Equal("4", osx.Query(":ROUTE:CHAN:ALL?"));
    }

    [Fact]
    public void NetworkSettingsRoundTrip()
    {
        using var osx = OpenOSX();

        osx.EnableDHCP();
        // The address query answers with quoted text, here "dhcp".
        Assert.Equal("\"dhcp\"", osx.Query(":SYST:COMM:LAN:ADDR?"));

        osx.SetIPAddress(IPAddress.Parse("127.0.0.20"));
        osx.SetGateway(IPAddress.Parse("127.0.0.1"));
        osx.SetSubnetPrefixLength(20);
        osx.SetHostname("bench-osx");
        osx.SetInteractionMode(EInteractionMode.Local);

        Assert.Equal(IPAddress.Parse("127.0.0.20"), osx.GetIPAddress());
        Assert.Equal(IPAddress.Parse("127.0.0.1"), osx.GetGateway());
        Assert.Equal("\"255.255.240.0\"", osx.Query(":SYST:COMM:LAN:MASK?"));
        Assert.Equal(20, osx.GetSubnetPrefixLength());
        Assert.Equal("bench-osx", osx.GetHostname());
        Assert.Equal(EInteractionMode.Local, osx.GetInteractionMode());

        // A gateway reply of "no ip" is parsed to IPAddress.None rather than throwing.
        osx.Write(":SYST:COMM:LAN:GATE \"no ip\"");
        Assert.Equal(IPAddress.None, osx.GetGateway());
    }

    [Fact]
    public async Task LifecycleAndRawCommands()
    {
        var ova = new OVA(new USBConnection("USB0::0x29CE::0xD006::OVA0002::INSTR", '\n', catalogProvider), "OVA0002", catalogProvider);
        await ova.InitializeAsync();

        Assert.True(ova.IsInitialized);
        // FirmwareVersion comes from the fourth identification field, 1.4.0, shown in the *IDN?
        // reply below.
        Assert.Equal(new Version(1, 4, 0), ova.FirmwareVersion);
        await ova.RefreshAsync();
        Assert.Equal(2, ova.NumberOfModules);
        Assert.True(await ova.PingAsync());
        await ova.ResetAsync();

        await ova.WriteAsync(":SYST:NOTE 42");
        Assert.Equal("42", await ova.QueryAsync(":SYST:NOTE?"));
        // A Write followed by ReadAsync splits a query in two: the *IDN? reply stays queued until
        // it is read.
        await ova.WriteAsync("*IDN?");
        Assert.Equal("Cybevel,OVA,OVA0002,1.4.0", await ova.ReadAsync());

        ova.SetTimeout(ETimeout.Long_20s);
        Assert.Equal(ETimeout.Long_20s, ova.GetTimeout());
        // Long_20s sets the connection timeout to 20000 ms.
        Assert.Equal(20000, ova.connection.Timeout);

        ova.Uninitialize();
        Assert.False(ova.IsInitialized);
        Assert.False(ova.connection.IsOpen);
        // After Uninitialize the connection is closed, so even Ping throws.
        Assert.ThrowsAny<Exception>(() => ova.Ping());
    }

    [Fact]
    public void RepliesTheClassRejectsAreUnexpectedDeviceResponses()
    {
        using var ova = OpenOVA();

        // Writing non-numeric text into the stored value gives the next getter a reply it cannot
        // parse.
        ova.Write(":Input1:Attenuation ten");
        Assert.Throws<UnexpectedDeviceResponseException>(() => ova.GetModuleAttenuation(1));

        // 7 is not a beam block state, so the getter rejects it.
        ova.Write(":Output0:State 7");
        Assert.Throws<UnexpectedDeviceResponseException>(() => ova.GetModuleBeamBlockState(0));

        // The stand-in stores "*OPC 0" as the reply of *OPC?, so the ack that follows is not 1.
        ova.Write("*OPC 0");
        try
        {
            Assert.Throws<UnexpectedDeviceResponseException>(() => ova.MoveModuleStep(0, 3));
        }
        finally
        {
            // The *OPC? reply is put back to 1 even if the assert fails, so later tests in the
            // collection get normal acknowledgements.
            ova.Write("*OPC 1");
        }
    }

    [Fact]
    public void QueryTheStandInDoesNotKnowTimesOut()
    {
        using var ova = OpenOVA();
        // The shorter timeout makes the unanswered query fail after 300 ms instead of the default.
        ova.connection.Timeout = 300;

        // GetWavelength sends a query the instrument does not answer, and the failure surfaces as
        // DeviceTimeoutException.
        Assert.Throws<DeviceTimeoutException>(() => ova.Modules[0].GetWavelength());

        using var osx = OpenOSX();
        osx.connection.Timeout = 300;
        Assert.Throws<DeviceTimeoutException>(() => osx.Query(":ROUTE9:CHAN?"));
    }

    [Fact]
    public void OutOfRangeArgumentsAreRejectedBeforeSending()
    {
        using var ova = OpenOVA();
        using var osx = OpenOSX();

        // Module 0 refuses both 60.5 above its range and -0.1 below it.
        Assert.Throws<ArgumentException>(() => ova.ChangeModuleAttenuation(0, 60.5));
        Assert.Throws<ArgumentException>(() => ova.ChangeModuleAttenuation(0, -0.1));
        Assert.Throws<ArgumentException>(() => ova.ChangeAllModuleAttenuations(61));
        // The OVA has two modules, 0 and 1, so index 2 is refused.
        Assert.Throws<ArgumentException>(() => ova.SetModuleBeamBlockState(2, EBeamBlockState.Off));

        // Channel 5 is refused for module 1 and for all modules. Common 2 is refused for module 0,
        // although module 1 accepts it in OSXModuleChannelAllChannelsAndCommon.
        Assert.Throws<ArgumentException>(() => osx.ChangeModuleChannel(1, 5));
        Assert.Throws<ArgumentException>(() => osx.ChangeAllModuleChannels(5));
        Assert.Throws<ArgumentException>(() => osx.ChangeModuleCommon(0, 2));
        // Prefix 32 is refused, while 20 is accepted in NetworkSettingsRoundTrip.
        Assert.Throws<ArgumentException>(() => osx.SetSubnetPrefixLength(32));
    }
}
