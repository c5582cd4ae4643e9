using System.Net;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Converters;
using Cybevel.Hardware.Devices.Backreflection;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Polarization;
using Cybevel.Hardware.Devices.Switching;
using Cybevel.Hardware.Exceptions;
using Cybevel.Hardware.Factories;
using Xunit;

namespace Cybevel.Hardware.Tests;

/// <summary>
/// The BRM over TCP, the PLM over USB, the PEM over USB and the error paths of
/// CybevelPowerMeterDelegate, through the real device classes and the stand-ins of
/// instruments.meters.json (BRM0020, PLM0021, PEM0022).
/// </summary>
[Collection("Stand-in instruments")]
public class MeterTests
{
    private readonly Core.Localization.CatalogProvider catalogProvider = new CatalogProviderFactory().CreateCatalogProvider();

    private BRM OpenBRM()
    {
        var brm = new BRM(new IPConnection(IPAddress.Parse("127.0.0.20"), 5025, '\n', catalogProvider), "BRM0020", catalogProvider);
        brm.Initialize();
        return brm;
    }

    private PLM OpenPLM()
    {
        var plm = new PLM(new USBConnection("USB0::0x29CE::0xD00A::PLM0021::INSTR", '\n', catalogProvider), "PLM0021", catalogProvider);
        plm.Initialize();
        return plm;
    }

    private PEM OpenPEM()
    {
        var pem = new PEM(new USBConnection("USB0::0x29CE::0xD00E::PEM0022::INSTR", '\n', catalogProvider), "PEM0022", catalogProvider);
        pem.Initialize();
        return pem;
    }

    [Fact]
    public async Task BRMBackreflectionPowerMeterLaserAndSwitches()
    {
        using var brm = OpenBRM();

        // BR: read (below range), reference, set reference, dark.
        var br = brm.ReadBR(1550);
        Assert.Equal((-75.5, ERangeStatus.OutOfLowerRange), (br.Value, br.RangeStatus));
        // SetBRReference sends "5.00" and "0.00", and the stand-in echoes that text.
        Assert.Equal(-12.25, brm.ReferenceBR(1550));
        brm.SetBRReference(1310, 5);
        Assert.Equal(5, brm.GetBRReference(1310));
        await brm.SetBRReferenceAsync(1310, 0);
        brm.DarkBRDetector();
        brm.DarkDetector(1);
        brm.DarkAllDetectors();
        Assert.Equal(EDarkState.Completed, brm.GetDetectorDarkState(1));

        // IL and power: single and multiple reads, reference applied to every detector.
        Assert.Equal(0.42, brm.ReadIL(1, 1310));
        Assert.Equal(-7.5, await brm.ReadPowerAsync(2, 1310));
        Assert.Equal(new List<double> { 0.4, 0.6 }, brm.ReadMultipleILs(new[] { 1, 2 }, 1550));
        Assert.Equal(new List<double> { -4.2, -3.1 }, brm.ReadMultiplePowers(new[] { 2, 1 }, 1550));
        // Detector 2 starts at 0 and takes detector 1's reference.
        Assert.Equal(-3.25, brm.ReferenceIL(1, 1310, true));
        Assert.Equal(-3.25, brm.GetILReference(2, 1310));

        // Laser: the stand-in's rule makes LAS:DISAB answer LAS:ENAB? with 0.
        brm.TurnOnLaser(1550);
        Assert.Equal(1550, brm.GetActiveLaser());
        brm.TurnOffLaser();
        Assert.Equal(0, brm.GetActiveLaser());
        Assert.Equal(1.75, brm.ReadMonitorPower(1550));

        // Outputs go to switch 1 (4 channels); switch 2 is external.
        Assert.Equal(4, brm.NumberOfOutputs);
        brm.ChangeOutputChannel(3);
        Assert.Equal("3", brm.Query("SW1:CLOS?"));
        Assert.Equal(3, brm.GetOutputChannel());
        brm.ChangeSwitchChannel(2, 7);
        Assert.Equal(7, brm.GetSwitchChannel(2));
        brm.ChangeMultipleSwitchesChannels(new[] { new DeviceSwitchAndChannelPair(2, 5), new DeviceSwitchAndChannelPair(1, 2) });
        Assert.Equal(("5", "2"), (brm.Query("SW2:CLOS?"), brm.Query("SW1:CLOS?")));
        Assert.Throws<ArgumentException>(() => brm.ChangeOutputChannel(5));
    }

    [Fact]
    public void SwitchesKeepTheirOwnInformationAndSwitchZeroChangesLast()
    {
        using var brm = new BRM(new IPConnection(IPAddress.Parse("127.0.0.23"), 5025, '\n', catalogProvider), "BRM0023", catalogProvider);
        brm.Initialize();

        // Switch 2 leaves firmware, fibre type and core size blank: they are not switch 1's.
        var second = Assert.IsType<ExternalDeviceSwitch>(brm.Switches[2]);
        Assert.Null(second.FirmwareVersion);
        Assert.Equal(EFiberType.Unknown, second.Fiber.FiberType);

        // Switch 0's channel 2 feeds switch 2: switch 2 changes before switch 0 (the stand-in sets
        // switch 0 back to 1 when switch 2 changes after it).
        brm.ChangeMultipleSwitchesChannels(new[] { new DeviceSwitchAndChannelPair(0, 2), new DeviceSwitchAndChannelPair(1, 3), new DeviceSwitchAndChannelPair(2, 4) });
        Assert.Equal((2, 3, 4), (brm.GetSwitchChannel(0), brm.GetSwitchChannel(1), brm.GetSwitchChannel(2)));
    }

    [Fact]
    public void PLMPolarizationModeAndPDL()
    {
        using var plm = OpenPLM();

        plm.SetPolarizationMode(EPolarizationMode.Standard);
        Assert.Equal("standard", plm.Query("POL:SENS?"));
        Assert.Equal(EPolarizationMode.Standard, plm.GetPolarizationMode());

        var references = new List<double> { -3.1, -3.2, -3.0, -3.3 };
        Assert.Equal(references, plm.ReferencePDL(1, 1550));
        Assert.Equal(references, plm.GetPDLReferences(1, 1550));

        var pdl = plm.ReadPDL(1, 1550);
        Assert.Equal((-3.15, 0.12), (pdl.ILAverage, pdl.PDL));

        var pdlAndBR = plm.ReadPDLAndBR(1, 1550);
        Assert.Equal((-3.15, 0.12), (pdlAndBR.ILAverage, pdlAndBR.PDL));
        Assert.Equal((-70.0, ERangeStatus.OutOfLowerRange), (pdlAndBR.BR.Value, pdlAndBR.BR.RangeStatus));
    }

    [Fact]
    public void PEMPERPowerExtremaAutoPowerILReferenceDarkAndOutputs()
    {
        using var pem = OpenPEM();

        Assert.Equal("panda", new FiberTypeToStringConverter(catalogProvider).Convert(pem.Fiber.FiberType, false));
        pem.SetPERMode(EPERMode.Fast);
        Assert.Equal(EPERMode.Fast, pem.GetPERMode());

        var per = pem.ReadPER(0, 1550);
        Assert.Equal((-1.2, 25.3, -45.0), (per.IL, per.PER, per.Angle));
        Assert.True(double.IsNaN(per.MaximumPower));
        Assert.Equal(-28.4, pem.ReadMinimumPower(0, 1550));
        Assert.Equal(-3.1, pem.ReadMaximumPower(0, 1550));

        pem.SetAutoPowerAdjustmentState(EAutoPowerAdjustmentState.On);
        Assert.Equal("1", pem.Query("SOURce:POW:AUTO?"));
        Assert.Equal(EAutoPowerAdjustmentState.On, pem.GetAutoPowerAdjustmentState());

        // The PEM's detector is 0 and its IL reference header is REF:IL.
        Assert.Equal(-2.75, pem.ReferenceIL(0, 1550));
        Assert.Equal(-2.75, pem.GetILReference(0, 1550));

        pem.DarkDetector(0);
        pem.DarkAllDetectors();

        // Outputs and the switch are both the ROUT:CHAN switch of 4 channels.
        pem.ChangeOutputChannel(4);
        Assert.Equal(4, pem.GetOutputChannel());
        pem.ChangeSwitchChannel(0, 2);
        Assert.Equal("2", pem.Query("ROUT:CHAN?"));
        Assert.Equal(2, pem.GetSwitchChannel(0));
    }

    [Fact]
    public void PowerMeterRepliesThatAreNotNumbersOrHaveTheWrongCountAreUnexpected()
    {
        using var brm = OpenBRM();

        // Not a number, single and within a multiple read.
        Assert.Throws<UnexpectedDeviceResponseException>(() => brm.ReadPower(1, 1550));
        Assert.Throws<UnexpectedDeviceResponseException>(() => brm.ReadMultiplePowers(new[] { 1, 2 }, 1310));
        // One value for two detectors.
        Assert.Throws<UnexpectedDeviceResponseException>(() => brm.ReadMultipleILs(new[] { 1, 2 }, 1310));
    }

    [Fact]
    public void PowerMeterDetectorsOutOfRangeAreRejectedBeforeSending()
    {
        using var brm = OpenBRM();
        using var pem = OpenPEM();
        // Nothing below is known to the stand-ins: a query that went out would time out instead.
        brm.connection.Timeout = 300;
        pem.connection.Timeout = 300;

        Assert.Throws<ArgumentException>(() => brm.ReadIL(3, 1310));
        Assert.Throws<ArgumentException>(() => brm.ReadPower(0, 1310));
        Assert.Throws<ArgumentException>(() => brm.ReferenceIL(3, 1310));
        Assert.Throws<ArgumentException>(() => brm.ReadMultipleILs(new[] { 1, 3 }, 1310));
        Assert.Throws<ArgumentException>(() => pem.ReferenceIL(1, 1550));
    }
}
