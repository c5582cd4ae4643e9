/*
 * Builds each kind of simulated instrument through SimulatedDeviceFactory and checks that, once
 * initialized, it answers with what its Configure calls set. Every range here is given equal
 * minimum and maximum, so each reading is exact and can be asserted with plain equality. The RLM
 * tests also show how the switch channel arrays and external switches become the switch list and
 * output count, and which modes follow from model, fibre and firmware. The last test checks the
 * argument rules of the factory methods themselves.
 */
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular.Modules.Polarization;
using Cybevel.Hardware.Devices.Modular.Modules.Source;
using Cybevel.Hardware.Devices.Modular.Modules.Switching;
using Cybevel.Hardware.Devices.Polarization;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Devices.ReturnLoss;
using Cybevel.Hardware.Devices.ReturnLoss.Trace;
using Cybevel.Hardware.Devices.Source;
using Cybevel.Hardware.Devices.Switching;
using Xunit;

namespace Cybevel.Hardware.Tests;

/// <summary>
/// Each simulated device made by SimulatedDeviceFactory initializes and answers its main
/// calls with the values it was configured with; then the argument checks they rest on.
/// </summary>
public class SimulatedDeviceTests
{
    /// <summary>
    /// One fibre description reused by the switch modules, the source sub-modules and the external
    /// switch in the argument checks.
    /// </summary>
    private static readonly FiberInformation SingleModeFiber = new(EFiberType.SingleMode, ECoreSize.Core_9um);

    /// <summary>
    /// xUnit makes a new class instance for each test, so no test sees devices another one created.
    /// </summary>
    private readonly SimulatedDeviceFactory factory = new();

    [Fact]
    public void BackreflectionAndPolarizationMetersReadFromTheirConfiguredRanges()
    {
        // The detector count of 2 matches ReadMultiplePowers below, which reads detectors 1 and 2
        // and returns one value for each.
        var brm = factory.CreateSimulatedBRM("BRM0001", new[] { 1310, 1550 }, 2, new[] { 2 });
        brm.Initialize();
        brm.ConfigureBR(-60, -60);
        brm.ConfigurePower(-5, -5);
        brm.SetSubnetPrefixLength(0);
        Assert.Equal(0, brm.GetSubnetPrefixLength());

        var br = brm.ReadBR(1550);
        Assert.Equal(-60, br.Value);
        Assert.Equal(ERangeStatus.InRange, br.RangeStatus);
        Assert.Equal(new List<double> { -5, -5 }, brm.ReadMultiplePowers(new[] { 1, 2 }, 1310));

        var plm = factory.CreateSimulatedPLM("PLM0001", new[] { 1310 }, 1, new[] { 1 });
        plm.Initialize();
        plm.ConfigureIL(0.5, 0.5);
        plm.ConfigurePDL(0.2, 0.2);

        var pdl = plm.ReadPDL(1, 1310);
        // ILAverage comes from the IL range and PDL from the PDL range, each fixed by its equal
        // bounds.
        Assert.Equal(0.5, pdl.ILAverage);
        Assert.Equal(0.2, pdl.PDL);
    }

    [Fact]
    public async Task RLMKeepsItsModesDUTILAndAnRLReferencePerSwitchChannelCombination()
    {
        // Entry 1 of the channel array is the output switch, so 4 gives four outputs. Firmware
        // 2.8.5 on a single-mode RLM110 is what lets MaximumResolution and IL resolution be set
        // below.
        var rlm = factory.CreateSimulatedRLM("RLM0001", new[] { 1310, 1550 }, 2, new[] { 1, 4 }, new Version(2, 8, 5),
            EFiberType.SingleMode, ECoreSize.Core_9um, ERLMModel.RLM110);
        await rlm.InitializeAsync();

        Assert.Equal(ERLMModel.RLM110, rlm.Model);
        Assert.Equal(4, rlm.NumberOfOutputs);
        Assert.Equal(new[] { ERLMode.Fast, ERLMode.Standard, ERLMode.MaximumResolution }, rlm.SupportedRLModes);

        await rlm.SetRLModeAsync(ERLMode.MaximumResolution);
        rlm.SetLengthMode(ELengthMode.LessThan4km);
        rlm.SetGainMode(EGainMode.Low);
        rlm.SetPositionBMode(EPositionBMode.Zero);
        rlm.SetILResolution(EResolution.ThreeDigits);
        Assert.Equal(ERLMode.MaximumResolution, rlm.GetRLMode());
        Assert.Equal(ELengthMode.LessThan4km, rlm.GetLengthMode());
        Assert.Equal(EGainMode.Low, rlm.GetGainMode());
        Assert.Equal(EPositionBMode.Zero, rlm.GetPositionBMode());
        Assert.Equal(EResolution.ThreeDigits, await rlm.GetILResolutionAsync());

        rlm.SetDUTIL(1550, 0.75);
        Assert.Equal(0.75, rlm.GetDUTIL(1550));
        // A wavelength never given a DUT IL reads back 0.
        Assert.Equal(0, rlm.GetDUTIL(1310));

        // Output 1 keeps its set reference; output 3 is another combination and draws its own.
        rlm.SetRLReference(60.5);
        rlm.ConfigureRLReference(40, 40);
        rlm.ChangeOutputChannel(3);
        Assert.Equal(40, rlm.GetRLReference());
        rlm.ChangeOutputChannel(1);
        Assert.Equal(60.5, rlm.GetRLReference());
        // ReferenceRL draws a new reference from the configured range and replaces the one kept
        // for output 1, so 60.5 is gone afterwards.
        Assert.Equal(40, rlm.ReferenceRL());
        Assert.Equal(40, rlm.GetRLReference());

        rlm.ConfigureRL(60, 60);
        rlm.ConfigureLength(12.5, 12.5);
        var reading = rlm.ReadRL(1310, 2.5, 20);
        Assert.Equal(60, reading.RLa.Value);
        Assert.Equal(60, reading.RLb.Value);
        // RLtotal adds RLa and RLb as linear powers. Two 60 dB reflections give 1e-6 + 1e-6 =
        // 2e-6, which is 60 − 10·log10(2) ≈ 56.99 dB, compared to nine decimal places.
        Assert.Equal(60 - 10 * Math.Log10(2), reading.RLtotal.Value, 9);
        Assert.Equal(12.5, reading.Length);
        Assert.Equal(ERLMType.SingleMode, rlm.GetTraceDiagnostics().RLMType);
    }

    [Fact]
    public void RLMWithAnExternalSwitchTakesItsModesFromModelFibreAndFirmware()
    {
        var external = new SimulatedExternalDeviceSwitchInformation(12, "OSX0009", new Version(1, 0, 0), new FiberInformation(EFiberType.Multimode, ECoreSize.Core_50um));
        // Here a single built-in channel count of 2 stands before the external switch list instead
        // of a channel array. The external switch becomes Switches[1].
        var rlm = factory.CreateSimulatedRLM("RLM0002", new[] { 850 }, 1, 2, new[] { external }, new Version(2, 2, 0),
            EFiberType.Multimode, ECoreSize.Core_50um, ERLMModel.RLM100);
        rlm.Initialize();

        // As on the real RLM, the switch at index 1 is the output switch.
        Assert.Equal(2, rlm.Switches[0].NumberOfChannels);
        Assert.Equal("OSX0009", Assert.IsType<ExternalDeviceSwitch>(rlm.Switches[1]).SerialNumber);
        // NumberOfOutputs follows the output switch, so the external switch's 12 channels count,
        // not the built-in 2.
        Assert.Equal(12, rlm.NumberOfOutputs);

        // Multimode RLM100: Fast and < 500 m only; firmware 2.2.0 has no IL resolution.
        Assert.Equal(new[] { ERLMode.Fast }, rlm.SupportedRLModes);
        Assert.Equal(new[] { ELengthMode.LessThan500m }, rlm.SupportedLengthModes);
        // Modes outside the supported lists raise ArgumentException, while the IL resolution the
        // firmware lacks raises InvalidOperationException.
        Assert.Throws<ArgumentException>(() => rlm.SetRLMode(ERLMode.Standard));
        Assert.Throws<ArgumentException>(() => rlm.SetLengthMode(ELengthMode.LessThan100m));
        Assert.Throws<InvalidOperationException>(() => rlm.GetILResolution());
        Assert.Equal(ERLMType.Multimode, rlm.GetTraceDiagnostics().RLMType);
    }

    [Fact]
    public async Task PEMReadsPERFromItsRangesAndDarksItsOnlyDetector()
    {
        // Unlike the meters above, the PEM takes one wavelength rather than an array.
        var pem = factory.CreateSimulatedPEM("PEM0001", 1550, 2);
        pem.Initialize();
        pem.ConfigurePER(27, 27);
        pem.ConfigureAngle(10, 10);
        pem.ConfigureMaximumPower(-3, -3);
        pem.ConfigureIL(0.1, 0.1);

        var reading = pem.ReadPER(0, 1550);
        Assert.Equal(27, reading.PER);
        Assert.Equal(10, reading.Angle);
        Assert.Equal(-3, reading.MaximumPower);
        Assert.Equal(0.1, reading.IL);

        // Its one detector is detector 0.
        await pem.DarkAllDetectorsAsync();
        pem.DarkAllDetectors();
        // Assert.Equal evaluates its arguments left to right, so ReferenceIL runs first and
        // GetILReference reads the reference afterwards.
        Assert.Equal(pem.ReferenceIL(0, 1550, true), pem.GetILReference(0, 1550));
    }

    [Fact]
    public void OSXAndPCUChangeAndHoldTheirChannels()
    {
        var osx = factory.CreateSimulatedOSX("OSX0001", new[]
        {
            new SimulatedSwitchModuleInformation(1, 8, SingleModeFiber),
            new SimulatedSwitchModuleInformation(1, 4, SingleModeFiber),
        });
        osx.Initialize();

        // Channel 3 exists on both the 8-channel and the 4-channel module, so every module moves
        // to it. Channel 5 exceeds the 4-channel module and is refused.
        osx.ChangeAllModuleChannels(3);
        Assert.Equal(3, osx.GetModuleChannel(0));
        Assert.Equal(3, osx.GetModuleChannel(1));
        Assert.Throws<ArgumentException>(() => osx.ChangeAllModuleChannels(5));

        var pcu = factory.CreateSimulatedPCU("PCU0001", 4);
        pcu.Initialize();

        pcu.ChangeInputChannel(3);
        Assert.Equal(3, pcu.GetInputChannel());
        pcu.SetPolarizationState(EPolarizationState.Positive45);
        Assert.Equal(EPolarizationState.Positive45, pcu.GetPolarizationState());
        // Setting a polarization state also moves the waveplates. After Positive45, waveplate 1
        // reads 22.5.
        Assert.Equal(22.5, pcu.GetWaveplatePosition(1));
    }

    [Fact]
    public void XCSAndSLSBuildTheirModulesFromTheGivenInformation()
    {
        // A description with no arguments yields one polarization controller module.
        var xcs = factory.CreateSimulatedXCS("XCS0001", new[] { new SimulatedPolarizationControllerModuleInformation() });
        xcs.Initialize();

        var controller = Assert.IsAssignableFrom<IPolarizationControllerModule>(Assert.Single(xcs.Modules));
        controller.SetWaveplatePosition(1, 12.5);
        Assert.Equal(12.5, controller.GetWaveplatePosition(1));
        // Waveplate 0 was never set and still reads 0, so each waveplate keeps its own position.
        Assert.Equal(0, controller.GetWaveplatePosition(0));

        var sources = new List<ISourceSubModuleInformation>
        {
            new DiscreteSourceSubModuleInformation(1310, SingleModeFiber),
            new DiscreteSourceSubModuleInformation(1550, SingleModeFiber),
        };
        // Each discrete sub-module becomes one source, in order, so NumberOfSources is 2 and the
        // wavelengths come back as 1310 then 1550.
        var sls = factory.CreateSimulatedSLS("SLS0001", new[] { new SimulatedSourceModuleInformation(sources) });
        sls.Initialize();

        var sourceModule = Assert.IsAssignableFrom<ISourceModule>(Assert.Single(sls.Modules));
        Assert.Equal(2, sourceModule.NumberOfSources);
        Assert.Equal(new[] { 1310, 1550 }, sourceModule.Sources.Cast<IDiscreteSourceSubModule>().Select(source => source.Wavelength));
        sourceModule.TurnOnAllSources();
        Assert.All(sourceModule.Sources, source => Assert.Equal(ESourceState.On, source.GetSourceState()));
        // The relative power level and the absolute power are kept apart.
        sourceModule.Sources[0].SetPowerLevel(40);
        sourceModule.Sources[0].SetAbsolutePower(22.5);
        Assert.Equal((40, 22.5), (sourceModule.Sources[0].GetPowerLevel(), sourceModule.Sources[0].GetAbsolutePower()));
    }

    [Fact]
    public void PTMMapsOutputsAsConfigured()
    {
        var ptm = factory.CreateSimulatedPTM("PTM0001", 4);
        ptm.Initialize();
        // Entry k gives the input for output k+1: output 1 maps to 2, and the null at index 2
        // leaves output 3 unmapped.
        ptm.ConfigureMapping(new int?[] { 2, 1, null, 4 });

        Assert.Equal(2, ptm.MapOutput(1));
        Assert.Null(ptm.MapOutput(3));
    }

    [Fact]
    public void MetersRefuseNoWavelengthsANegativeDetectorCountAndABadOutputSwitch()
    {
        // Empty wavelength arrays and negative detector counts are refused alike by all three
        // meter factories.
        var none = Array.Empty<int>();
        var one = new[] { 1310 };
        Assert.Throws<ArgumentException>(() => factory.CreateSimulatedBRM("BRM0001", none, 1, new[] { 1 }));
        Assert.Throws<ArgumentException>(() => factory.CreateSimulatedPLM("PLM0001", none, 1, new[] { 1 }));
        Assert.Throws<ArgumentException>(() => factory.CreateSimulatedRLM("RLM0001", none, 1, new[] { 1 }));
        Assert.Throws<ArgumentException>(() => factory.CreateSimulatedBRM("BRM0001", one, -1, new[] { 1 }));
        Assert.Throws<ArgumentException>(() => factory.CreateSimulatedPLM("PLM0001", one, -1, new[] { 1 }));
        Assert.Throws<ArgumentException>(() => factory.CreateSimulatedRLM("RLM0001", one, -1, new[] { 1 }));

        var external = new SimulatedExternalDeviceSwitchInformation(4, "OSX0009", new Version(1, 0, 0), SingleModeFiber);
        // Each of these switch layouts raises ArgumentException at creation, before any
        // Initialize: a one-entry channel array, one external switch beside a 3-channel built-in
        // switch, and three external switches.
        Assert.Throws<ArgumentException>(() => factory.CreateSimulatedRLM("RLM0001", one, 1, new[] { 3 }));
        Assert.Throws<ArgumentException>(() => factory.CreateSimulatedRLM("RLM0001", one, 1, 3, new[] { external }));
        Assert.Throws<ArgumentException>(() => factory.CreateSimulatedRLM("RLM0001", one, 1, 1, new[] { external, external, external }));
    }
}
