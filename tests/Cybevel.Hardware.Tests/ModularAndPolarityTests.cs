/*
 * Exercises the XCS and SLS mainframes, the PCU and the PTM end to end. Each test builds a device
 * over a USB or IP connection, initializes it, then drives it through its public methods and
 * checks what reads back. The Open helpers pair each device class with a fixed resource string or
 * address and a serial. Each device is disposed through using, so its connection is released
 * before the next test. Other tests check three failure cases: bad arguments throw before anything
 * is sent, replies the classes cannot parse surface as UnexpectedDeviceResponseException, and a
 * failed initialization leaves the connection timeout unchanged. Tests in the shared xUnit
 * collection run one after another, so no two of them talk to the same instrument at once.
 */
using System.Globalization;
using System.Net;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Hardware.Devices.Modular.Modules.Attenuation;
using Cybevel.Hardware.Devices.Modular.Modules.Polarization;
using Cybevel.Hardware.Devices.Modular.Modules.Power;
using Cybevel.Hardware.Devices.Modular.Modules.Source;
using Cybevel.Hardware.Devices.Modular.Modules.Switching;
using Cybevel.Hardware.Devices.Polarity;
using Cybevel.Hardware.Devices.Polarization;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Exceptions;
using Cybevel.Hardware.Factories;
using Xunit;

namespace Cybevel.Hardware.Tests;

/// <summary>
/// The XCS and SLS with one module of every kind, the PCU and the PTM, and the error
/// paths they rest on, through the real device classes and the stand-ins of
/// instruments.modular.json.
/// </summary>
[Collection("Stand-in instruments")]
public class ModularAndPolarityTests
{
    /// <summary>
    /// One catalog provider per test instance is passed to every connection and device the tests
    /// create.
    /// </summary>
    private readonly Core.Localization.CatalogProvider catalogProvider = new CatalogProviderFactory().CreateCatalogProvider();

    private XCS OpenMainframe(string name)
    {
        // The name picks the mainframe: "SLS" builds an SLS over TCP, and any other name builds an
        // XCS over USB. Both are returned as an XCS, so the tests below treat them alike.
        var mainframe = name == "SLS"
            ? new SLS(new IPConnection(IPAddress.Parse("127.0.0.11"), 5025, '\n', catalogProvider), "SLS0011", catalogProvider)
            : new XCS(new USBConnection("USB0::0x29CE::0xD00D::XCS0010::INSTR", '\n', catalogProvider), "XCS0010", catalogProvider);
        // Initialization is what fills Modules; an unknown module kind makes it throw, as
        // UnknownModuleKindFailsInitialization shows.
        mainframe.Initialize();
        return mainframe;
    }

    private PCU OpenPCU()
    {
        var pcu = new PCU(new IPConnection(IPAddress.Parse("127.0.0.12"), 5025, '\n', catalogProvider), "PCU0012", catalogProvider);
        pcu.Initialize();
        return pcu;
    }

    private PTM OpenPTM()
    {
        var ptm = new PTM(new USBConnection("USB0::0x29CE::0xD008::PTM0013::INSTR", '\n', catalogProvider), "PTM0013", catalogProvider);
        ptm.Initialize();
        return ptm;
    }

    [Theory]
    [InlineData("XCS")]
    [InlineData("SLS")]
    public void MainframeDrivesOneModuleOfEveryKindUnderACommaCulture(string name)
    {
        // de-DE writes 22,5 and reads "22.5" as 225: the SCPI text must stay invariant.
        var culture = CultureInfo.CurrentCulture;
        // The culture stays swapped for the whole test and is restored in finally, so a failing
        // assert cannot leave de-DE on the thread for later tests.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            using var mainframe = OpenMainframe(name);
            // By index, the five modules are an attenuator, a power meter, a source module with at
            // least two sources, a relay switch and a polarization controller. The casts below
            // fail if that order changes.
            Assert.Equal(5, mainframe.NumberOfModules);

            var attenuator = (IAttenuatorModule)mainframe.Modules[0];
            attenuator.ChangeAttenuation(12.5);
            Assert.Equal(12.5, attenuator.GetAttenuation());

            var powerMeter = (IOPMModule)mainframe.Modules[1];
            Assert.Equal(-12.34, powerMeter.ReadPower());

            var sources = ((ISourceModule)mainframe.Modules[2]).Sources;
            sources[0].TurnOnSource();
            sources[1].TurnOffSource();
            // The absolute power reads back in exponent form.
            sources[0].SetPowerLevel(37.5);
            sources[0].SetAbsolutePower(22.5);
            Assert.Equal(ESourceState.On, sources[0].GetSourceState());
            Assert.Equal(37.5, sources[0].GetPowerLevel());
            Assert.Equal(22.5, sources[0].GetAbsolutePower());

            var relay = (ISwitchModule)mainframe.Modules[3];
            var switchTypes = new SwitchModuleTypeConverter();
            Assert.Equal(ESwitchModuleType.Relay, relay.Type);
            // This round-trips Relay through the converter's string form and checks that it comes
            // back as the same enum value.
            Assert.Equal(ESwitchModuleType.Relay, switchTypes.ToEnum(switchTypes.ToString(relay.Type)));
            relay.ChangeChannel(3);
            Assert.Equal(3, relay.GetChannel());

            var polarizationController = (IPolarizationControllerModule)mainframe.Modules[4];
            polarizationController.SetPolarizationState(EPolarizationState.RightHandCircular);
            // Waveplate 1 gets a negative fractional angle, which would go out as -45,5 if the
            // current culture were used for formatting.
            polarizationController.SetWaveplatePosition(1, -45.5);
            Assert.Equal(EPolarizationState.RightHandCircular, polarizationController.GetPolarizationState());
            Assert.Equal(-45.5, polarizationController.GetWaveplatePosition(1));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task PCUPolarizationWaveplatesInputAndSwitch()
    {
        using var pcu = new PCU(new IPConnection(IPAddress.Parse("127.0.0.12"), 5025, '\n', catalogProvider), "PCU0012", catalogProvider);
        // InitializeAsync is awaited before any other call, just as the synchronous helpers call
        // Initialize first.
        await pcu.InitializeAsync();

        await pcu.SetPolarizationStateAsync(EPolarizationState.Negative45);
        await pcu.SetWaveplatePositionAsync(0, 90.25);
        Assert.Equal(EPolarizationState.Negative45, await pcu.GetPolarizationStateAsync());
        Assert.Equal(90.25, await pcu.GetWaveplatePositionAsync(0));
        // The polarization controller is module 0 of the PCU.
        Assert.Equal("3", await pcu.QueryAsync("POL0:STATE?"));

        // The input channel takes only a channel, while the switch call takes a module index and
        // then a channel.
        await pcu.ChangeInputChannelAsync(3);
        Assert.Equal(3, await pcu.GetInputChannelAsync());
        // The switch is the PCU's module 1, addressed by its module index.
        await pcu.ChangeSwitchChannelAsync(1, 2);
        Assert.Equal(2, await pcu.GetSwitchChannelAsync(1));
    }

    [Fact]
    public void PTMMapsPolarityAndOneOutputAndDrivesTheVFLAndLaser()
    {
        using var ptm = OpenPTM();

        // MapPolarity returns one nullable entry per channel, so a count of 4 gives four entries.
        // The null is kept in place, so each position stays aligned with its channel.
        Assert.Equal(new int?[] { 3, null, 5, 1 }, ptm.MapPolarity(4));
        Assert.Equal(7, ptm.MapOutput(2));
        // For output 3, MapOutput returns null rather than throwing, whereas output 4 throws in
        // RepliesTheClassesRejectAreUnexpectedDeviceResponses.
        Assert.Null(ptm.MapOutput(3));

        // These calls only have to finish without throwing; nothing is read back.
        ptm.TurnOnVFLMode(1);
        ptm.TurnOnFlashingVFLMode(12);
        ptm.TurnOffLaser();
    }

    [Fact]
    public void UnknownModuleKindFailsInitialization()
    {
        // The instrument behind XCS0014 reports a module kind the factory does not handle.
        using var xcs = new XCS(new USBConnection("USB0::0x29CE::0xD00D::XCS0014::INSTR", '\n', catalogProvider), "XCS0014", catalogProvider);

        // The failure comes out as NotImplementedException, and IsInitialized stays false
        // afterwards.
        Assert.Throws<NotImplementedException>(() => xcs.Initialize());
        Assert.False(xcs.IsInitialized);
    }

    [Fact]
    public void ChannelsAndPowersOutOfRangeAreRefused()
    {
        using var xcs = OpenMainframe("XCS");
        var relay = (ISwitchModule)xcs.Modules[3];
        // Channel 2 is set first, so the assert below can show that the refused call left it
        // unchanged.
        relay.ChangeChannel(2);
        Assert.Throws<ArgumentException>(() => relay.ChangeChannel(5));
        // Refused before anything reached the instrument.
        Assert.Equal(2, relay.GetChannel());
        var source = ((ISourceModule)xcs.Modules[2]).Sources[0];
        // ArgumentOutOfRangeException derives from ArgumentException. Its message names the
        // accepted limits, 20 to 24.5, and 30 lies above the upper one.
        Assert.Contains("between 20 and 24.5", Assert.Throws<ArgumentOutOfRangeException>(() => source.SetAbsolutePower(30)).Message);

        using var pcu = OpenPCU();
        // Channel 5 is refused both for the PCU input and for its switch module 1.
        Assert.Throws<ArgumentException>(() => pcu.ChangeInputChannel(5));
        Assert.Throws<ArgumentException>(() => pcu.ChangeSwitchChannel(1, 5));

        using var ptm = OpenPTM();
        // The value 13 is refused both by TurnOnVFLMode and by MapPolarity.
        Assert.Throws<ArgumentException>(() => ptm.TurnOnVFLMode(13));
        Assert.Throws<ArgumentException>(() => ptm.MapPolarity(13));
    }

    [Theory]
    [InlineData("PTM0015")]
    [InlineData("XCS0016")]
    public void AnIdentificationThatFailsLeavesTheConnectionTimeoutAsItWas(string serial)
    {
        // A firmware field ending in " beta" is no version, so the base initialization throws.
        var connection = new USBConnection($"USB0::0x29CE::{(serial.StartsWith("PTM") ? "0xD008" : "0xD00D")}::{serial}::INSTR", '\n', catalogProvider);
        using PhysicalDevice device = serial.StartsWith("PTM") ? new PTM(connection, serial, catalogProvider) : new XCS(connection, serial, catalogProvider);
        // The timeout is captured after construction and before Initialize, so the assert below
        // catches any change the initialization made and did not undo.
        int timeout = connection.Timeout;

        // The PTM and XCS paths both fail in the shared base initialization, so either serial
        // expects the same exception type.
        Assert.Throws<UnexpectedDeviceResponseException>(() => device.Initialize());
        Assert.Equal(timeout, connection.Timeout);
    }

    [Fact]
    public void RepliesTheClassesRejectAreUnexpectedDeviceResponses()
    {
        using var ptm = OpenPTM();
        // TEST:RES? holds the results of four channels, not three.
        Assert.Throws<UnexpectedDeviceResponseException>(() => ptm.MapPolarity(3));
        // MapOutput(4) also fails on the reply rather than on the argument.
        Assert.Throws<UnexpectedDeviceResponseException>(() => ptm.MapOutput(4));

        using var xcs = OpenMainframe("XCS");
        // Source 2 still reads back off after being turned on.
        var offSource = ((ISourceModule)xcs.Modules[2]).Sources[1];
        // TurnOnSource checks the state read back after its write, so a source that stays off
        // makes it throw.
        Assert.Throws<UnexpectedDeviceResponseException>(() => offSource.TurnOnSource());
    }
}
