/*
 * Instruments from other files may answer detection as well, so Found keeps only this file's
 * serials, leaving out the error-path ones. It reduces each device to a "serial class address"
 * string and sorts the list, so comparisons do not depend on discovery order. The class shares a
 * named collection because one test changes the global StandInInstruments.VisaInstalled flag.
 */
using System.Net;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Polarity;
using Cybevel.Hardware.Devices.ReturnLoss;
using Cybevel.Hardware.Exceptions;
using Cybevel.Hardware.Services;
using Cybevel.Stubs.Instruments;
using Xunit;

namespace Cybevel.Hardware.Tests;

/// <summary>
/// Detection over USB and the network, and simulated detection, through HardwareDetectionService,
/// DeviceFactory and SimulatedHardwareDetectionService, against the stand-ins of instruments.detection.json. The
/// other instruments*.json files are presented too, so only the devices of that file are compared.
/// </summary>
[Collection("Stand-in instruments")]
public class DetectionTests
{
    private static readonly IPAddress PTMAddress = IPAddress.Parse("127.0.0.60");

    /// <summary>The USB stand-ins whose *IDN? reply has three fields (the error paths).</summary>
    private static readonly string[] BadIdentification = ["PLM0168", "XCS0169"];

    /// <summary>
    /// Serials come from the file's definitions minus the BadIdentification entries, which the
    /// error-path test checks separately.
    /// </summary>
    private static readonly HashSet<string> Serials = StandInInstruments
        .Load(Path.Combine(AppContext.BaseDirectory, "instruments.detection.json"))
        .Select(instrument => instrument.Definition.Serial).Except(BadIdentification).ToHashSet();

    /// <summary>Serial, class and address of each detected device of instruments.detection.json but the error-path ones, by serial.</summary>
    private static List<string> Found(IEnumerable<IDevice> devices) => devices
        .Where(device => Serials.Contains(device.SerialNumber))
        .Select(device => $"{device.SerialNumber} {device.GetType().Name} {device.Address}")
        .Order().ToList();

    /// <summary>
    /// The expected lists are already sorted to match Found's Order(), and USB devices report "USB"
    /// as their address.
    /// </summary>
    private static readonly List<string> USBDevices = [
        "OPM0165 OPM USB", "OSX0162 OSX USB", "OVA0163 OVA USB", "PEM0167 PEM USB", "PLM0164 PLM USB",
        "PTM0161 PTM USB", "RLM0160 RLM USB", "SLS0166 SLS USB"];

    private static readonly List<string> NetworkDevices = [
        "BRM0063 BRM 127.0.0.63", "OPM0065 OPM 127.0.0.65", "OSX0062 OSX 127.0.0.62", "OVA0064 OVA 127.0.0.64",
        "PCU0268 PCU 127.0.0.68", "PEM0267 PEM 127.0.0.67", "PLM0068 PLM 127.0.0.68", "PTM0060 PTM 127.0.0.60",
        "RLM0061 RLM 127.0.0.61", "SLS0067 SLS 127.0.0.67", "XCS0066 XCS 127.0.0.66"];

    [Fact]
    public async Task USBDevicesAreDetectedByProductId()
    {
        // 0xD00A and 0xD00D are told apart by *IDN? (PLM0164, SLS0166); the others by the id alone.
        // The devices are created, not initialized.
        var devices = await new HardwareDetectionService().DetectHardwareAsync(EConnectionTypesToDetect.USB);

        Assert.Equal(USBDevices, Found(devices));
        Assert.All(devices, device => Assert.False(device.IsInitialized));
    }

    [Fact]
    public async Task NetworkDevicesAreDetectedByTheirMDNSModel()
    {
        var detection = new HardwareDetectionService();

        Assert.Equal(NetworkDevices, Found(await detection.DetectHardwareAsync(EConnectionTypesToDetect.IP)));
        // All returns the union of both kinds, so the two lists are joined and re-sorted the way
        // Found sorts them.
        Assert.Equal(NetworkDevices.Concat(USBDevices).Order(), Found(await detection.DetectHardwareAsync(EConnectionTypesToDetect.All)));
    }

    [Fact]
    public async Task DeviceAtAnAddressIsIdentifiedAndDeviceFactoryMakesAPTM()
    {
        var detection = new HardwareDetectionService();

        // The untyped overload returns a found flag together with the device, here a PTM at
        // 127.0.0.60.
        var (found, device) = await detection.TryDetectIPDeviceAsync(PTMAddress);
        Assert.True(found);
        using (var ptm = Assert.IsType<PTM>(device))
        {
            // The device identification hands back is usable.
            Assert.Equal("PTM0060", ptm.SerialNumber);
            await ptm.InitializeAsync();
            Assert.Equal(4, ptm.NumberOfChannels);
        }

        var (foundPTM, typed) = await detection.TryDetectIPDeviceAsync<IPTM>(PTMAddress);
        Assert.True(foundPTM);
        Assert.Equal("PTM0060", typed.SerialNumber);
        // The typed overload reports not found when the device at the address is of another kind,
        // and so does an address with no listed device.
        Assert.Equal((false, null), await detection.TryDetectIPDeviceAsync<IRLM>(PTMAddress));
        Assert.Equal((false, null), await detection.TryDetectIPDeviceAsync(IPAddress.Parse("127.0.0.69")));

        // DeviceFactory builds a PTM directly from an address and a serial, without detection, and
        // the synchronous Initialize then reads its four channels.
        using var made = new DeviceFactory().CreatePTM(PTMAddress, "PTM0060");
        made.Initialize();
        Assert.Equal((4, "127.0.0.60"), (made.NumberOfChannels, made.Address));
        Assert.True(await made.PingAsync());
    }

    [Fact]
    public async Task SimulatedDetectionReturnsTheConfiguredDevicesAndOptionallyTheRealOnes()
    {
        var factory = new SimulatedDeviceFactory();
        var simulatedPTM = factory.CreateSimulatedPTM("SPTM0060", 4);
        var simulatedPEM = factory.CreateSimulatedPEM("SPEM0060", 1550, 4);
        var detection = new SimulatedHardwareDetectionService();
        detection.ConfigureDevices([simulatedPTM, simulatedPEM]);

        detection.ConfigureRealHardwareDetection(false);
        // With real detection off, only the configured devices come back, in the order they were
        // configured; a typed query filters them by interface, and the USB filter does not drop
        // the simulated PTM.
        Assert.Equal<IDevice>([simulatedPTM, simulatedPEM], await detection.DetectHardwareAsync());
        Assert.Equal([simulatedPTM], await detection.DetectHardwareAsync<IPTM>(EConnectionTypesToDetect.USB));
        // None of the configured simulated devices is reported at an address, so this lookup comes
        // back not found.
        Assert.Equal((false, null), await detection.TryDetectIPDeviceAsync(PTMAddress));

        // With real detection on, the simulated devices come first, then what the real service finds.
        detection.ConfigureRealHardwareDetection(true);
        var ptms = await detection.DetectHardwareAsync<IPTM>();
        Assert.Same(simulatedPTM, ptms[0]);
        // Found drops the simulated PTM, whose serial SPTM0060 is not in the file, which leaves
        // the network and USB PTMs.
        Assert.Equal(["PTM0060 PTM 127.0.0.60", "PTM0161 PTM USB"], Found(ptms));
        Assert.Equal(USBDevices, Found(await detection.DetectHardwareAsync(EConnectionTypesToDetect.USB)));
        var (found, device) = await detection.TryDetectIPDeviceAsync<IPTM>(PTMAddress);
        Assert.True(found);
        Assert.Equal("PTM0060", device.SerialNumber);
    }

    [Fact]
    public async Task IdentificationWithoutFourFieldsAndMissingVISA()
    {
        // PLM0168 (0xD00A) is left out; XCS0169 (0xD00D) falls back to an XCS.
        var devices = await new HardwareDetectionService().DetectHardwareAsync(EConnectionTypesToDetect.USB);
        Assert.DoesNotContain(devices, device => device.SerialNumber == "PLM0168");
        // Found is not used here, because these two serials are excluded from Serials.
        Assert.IsType<Devices.Modular.XCS>(Assert.Single(devices, device => device.SerialNumber == "XCS0169"));

        // The flag is global, so finally restores it, keeping the later tests in the collection
        // working.
        StandInInstruments.VisaInstalled = false;
        try
        {
            var detection = new HardwareDetectionService();

            // Without VISA, USB detection is reported as unavailable and throws for USB and for
            // All, while IP detection still returns every network device.
            Assert.False(detection.CanDetectUSBDevices);
            await Assert.ThrowsAsync<VisaNotFoundException>(() => detection.DetectHardwareAsync(EConnectionTypesToDetect.USB));
            await Assert.ThrowsAsync<VisaNotFoundException>(() => detection.DetectHardwareAsync<IPTM>(EConnectionTypesToDetect.All));
            Assert.Equal(NetworkDevices, Found(await detection.DetectHardwareAsync(EConnectionTypesToDetect.IP)));
        }
        finally
        {
            StandInInstruments.VisaInstalled = true;
        }
    }
}
