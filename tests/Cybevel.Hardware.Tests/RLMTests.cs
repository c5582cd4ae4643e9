using System.Net;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.ReturnLoss;
using Cybevel.Hardware.Devices.ReturnLoss.Trace;
using Cybevel.Hardware.Exceptions;
using Cybevel.Hardware.Factories;
using Xunit;

namespace Cybevel.Hardware.Tests;

/// <summary>
/// The return-loss meter made by DeviceFactory over a stand-in network instrument, and the mode rules it rests on.
/// </summary>
[Collection("Stand-in instruments")]
public class RLMTests
{
    /// <summary>
    /// Needed only where a meter is built by hand over an IPConnection instead of through
    /// DeviceFactory.
    /// </summary>
    private readonly Core.Localization.CatalogProvider catalogProvider = new CatalogProviderFactory().CreateCatalogProvider();

    /// <summary>
    /// Initialize must run before any other call. The supported mode lists come from what it reads,
    /// since a second meter initialized after the identity is rewritten reports fewer modes.
    /// </summary>
    private RLM OpenRLM()
    {
        var rlm = new DeviceFactory().CreateRLM(IPAddress.Parse("127.0.0.40"), "RLM0001");
        rlm.Initialize();
        return rlm;
    }

    [Fact]
    public async Task ModesReferencesReadingsAndDiagnostics()
    {
        using var rlm = OpenRLM();

        Assert.Equal(ERLMModel.RLM110, rlm.Model);
        Assert.Equal(new[] { ERLMode.Fast, ERLMode.Standard, ERLMode.MaximumResolution }, rlm.SupportedRLModes);

        await rlm.SetRLModeAsync(ERLMode.MaximumResolution);
        rlm.SetLengthMode(ELengthMode.LessThan4km);
        rlm.SetGainMode(EGainMode.Low);
        rlm.SetPositionBMode(EPositionBMode.Zero);
        rlm.SetILResolution(EResolution.ThreeDigits);
        Assert.Equal(ERLMode.MaximumResolution, await rlm.GetRLModeAsync());
        Assert.Equal(ELengthMode.LessThan4km, rlm.GetLengthMode());
        Assert.Equal(EGainMode.Low, rlm.GetGainMode());
        Assert.Equal(EPositionBMode.Zero, rlm.GetPositionBMode());
        Assert.Equal(EResolution.ThreeDigits, rlm.GetILResolution());

        rlm.SetDUTIL(1550, 0.75);
        Assert.Equal(0.75, rlm.GetDUTIL(1550));
        // ReferenceRL returns a measured reference. SetRLReference then overrides it with a given
        // value, which GetRLReference reports.
        Assert.Equal(62.4, rlm.ReferenceRL());
        rlm.SetRLReference(60.5);
        Assert.Equal(60.5, rlm.GetRLReference());

        var reading = rlm.ReadRL(1310);
        Assert.Equal(55.1, reading.RLa.Value);
        Assert.Equal(ERangeStatus.OutOfLowerRange, reading.RLb.RangeStatus);
        Assert.Equal(12.5, reading.Length);
        Assert.Equal(ERangeStatus.None, (await rlm.ReadRLAsync(1310, 2.5)).RLb.RangeStatus);
        Assert.Equal(17.5, rlm.ReadRL(1310, 2.5, 20).Length);

        var diagnostics = rlm.GetTraceDiagnostics();
        Assert.Equal(ERLMType.SingleMode, diagnostics.RLMType);
        Assert.Equal(42, diagnostics.Index);
    }

    [Fact]
    public void PowerILLaserAndSwitchCalls()
    {
        using var rlm = OpenRLM();

        Assert.Equal(2, rlm.Detectors.Count);
        Assert.Equal(4, rlm.NumberOfOutputs);
        Assert.Equal(-3.25, rlm.ReadPower(1, 1310));
        Assert.Equal(0.42, rlm.ReadIL(2, 1550));
        Assert.Equal(new List<double> { 0.10, 0.20 }, rlm.ReadMultipleILs(new[] { 1, 2 }, 1310));
        rlm.SetILReference(2, 1310, -1.5);
        Assert.Equal(-1.5, rlm.GetILReference(2, 1310));

        rlm.TurnOnLaser(1550);
        rlm.ChangeOutputChannel(3);
        Assert.Equal(3, rlm.GetOutputChannel());
    }

    [Fact]
    public void ModesTheModelOrFirmwareDoesNotSupportAreRefused()
    {
        using var rlm = OpenRLM();

        Assert.Throws<ArgumentException>(() => rlm.SetLengthMode(ELengthMode.LessThan500m));
        Assert.Throws<ArgumentException>(() => rlm.SetRLMode(ERLMode.Unknown));
        Assert.Throws<ArgumentException>(() => rlm.SetILResolution(EResolution.OneDigit));

        rlm.Write("*IDN Cybevel,RLM-100,RLM0001,2.2.0");
        var oldFirmware = new RLM(new IPConnection(IPAddress.Parse("127.0.0.40"), 5025, '\n', catalogProvider), "RLM0001", catalogProvider);
        try
        {
            // Before 2.3.0 there is no IL resolution, before 2.8.5 no maximum resolution RL.
            oldFirmware.Initialize();
            Assert.Equal(new[] { ERLMode.Fast, ERLMode.Standard }, oldFirmware.SupportedRLModes);
            // Model-unsupported values raise ArgumentException above, while features the firmware
            // lacks raise InvalidOperationException here.
            Assert.Throws<InvalidOperationException>(() => oldFirmware.SetRLMode(ERLMode.MaximumResolution));
            Assert.Throws<InvalidOperationException>(() => oldFirmware.GetILResolution());
        }
        finally
        {
            // Puts back the identity the other tests expect, even when an assertion above fails.
            rlm.Write("*IDN Cybevel,RLM-110,RLM0001,2.8.5");
            oldFirmware.Dispose();
        }
    }

    [Fact]
    public void UnknownModeReplyIsAnUnexpectedResponse()
    {
        using var rlm = OpenRLM();

        rlm.Write("RL:MODE turbo");
        try
        {
            Assert.Throws<UnexpectedDeviceResponseException>(() => rlm.GetRLMode());
        }
        finally
        {
            rlm.Write("RL:MODE standard");
        }
    }
}
