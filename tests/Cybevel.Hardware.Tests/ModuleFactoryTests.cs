/*
 * Tests ModuleFactory and DeviceExceptionDelegate against a SimulatedXCS built and initialized in
 * the constructor. CreateModule takes the mainframe, a module index and a comma-separated info
 * string. In that string the first field picks the module kind, the second the module type, and
 * the remaining fields are read by position. CreateOPMModule takes the same string without the
 * kind field. The delegate tests check that a gain range must match a supported range on both
 * limits, and that only an existing detector index passes.
 */
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Modular;
using Cybevel.Hardware.Devices.Modular.Modules.Power;
using Cybevel.Hardware.Devices.Modular.Modules.Switching;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Factories;
using Xunit;

namespace Cybevel.Hardware.Tests;

/// <summary>
/// Module information parsing (the module kind, then the module type, then its fields) and the
/// power-meter checks that the detector settings rest on.
/// </summary>
public class ModuleFactoryTests
{
    private readonly Core.Localization.CatalogProvider catalogProvider = new CatalogProviderFactory().CreateCatalogProvider();
    private readonly ModuleFactory moduleFactory;
    private readonly SimulatedXCS xcs;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a freshly initialized
    /// SimulatedXCS.
    /// </summary>
    public ModuleFactoryTests()
    {
        moduleFactory = new ModuleFactory(catalogProvider);
        xcs = new SimulatedXCS("XCS0001", catalogProvider);
        xcs.Initialize();
    }

    [Fact]
    public void KnownModuleTypeIsReadAndTheFieldsAfterItAreParsed()
    {
        // The type text MEMSx yields ESwitchModuleType.MEMS, and the next two fields give 1 common
        // and 8 channels. null! passes null past the nullable check for the last parameter.
        var module = (ISwitchModule)moduleFactory.CreateModule(xcs, 1, "ROUTe,MEMSx,1,8,SM,9µm", null!);

        Assert.Equal(ESwitchModuleType.MEMS, module.Type);
        Assert.Equal(1, module.NumberOfCommons);
        Assert.Equal(8, module.NumberOfChannels);
    }

    [Fact]
    public void UnknownModuleTypeGivesUnknownAndKeepsTheFieldLayout()
    {
        // An unrecognized type such as XYZ does not throw but becomes Unknown. The fields after it
        // are still read by position, giving 4 channels.
        var module = (ISwitchModule)moduleFactory.CreateModule(xcs, 1, "ROUTe,XYZ,2,4,MM,50µm", null!);

        Assert.Equal(ESwitchModuleType.Unknown, module.Type);
        Assert.Equal(4, module.NumberOfChannels);
    }

    [Fact]
    public void MissingModuleTypeIsAFormatError()
    {
        // An info string with only the kind field throws whichever kind it is; ThrowsAny accepts
        // any exception type.
        Assert.ThrowsAny<Exception>(() => moduleFactory.CreateModule(xcs, 1, "LAS", null!));
        Assert.ThrowsAny<Exception>(() => moduleFactory.CreateModule(xcs, 1, "ROUTe", null!));
    }

    [Fact]
    public void PowerMeterTypeIsParsedByNameAndItsWavelengthRangeRead()
    {
        // The OPM type follows the SENSE kind, and 800 and 1700 in the last two positions become
        // the wavelength limits.
        var module = (IOPMModule)moduleFactory.CreateModule(xcs, 2, "SENSE,OPM,OPM,InGaAs,D1,S1,800,1700", null!);

        Assert.Equal(800, module.MinimumWavelength);
        Assert.Equal(1700, module.MaximumWavelength);
    }

    [Fact]
    public void GainRangeMustMatchOneOfTheModuleRangesByBothLimits()
    {
        // CreateOPMModule is called directly with the string that would follow the kind field.
        var module = moduleFactory.CreateOPMModule(xcs, 1, "OPM,InGaAs,D1,S1,800,1700", null!, true);
        var deviceExceptionDelegate = new DeviceExceptionDelegate(xcs, catalogProvider);
        // Index 1 requires the module to have at least two gain ranges.
        var supported = module.GainRanges[1];

        // An exact copy of a supported range passes. Raising only the upper limit by 1 makes the
        // check throw, so a match on the lower limit alone is not enough.
        deviceExceptionDelegate.ThrowExceptionIfUnsupportedGainRangeForModule(module, new GainRange(supported.LowerLimit, supported.UpperLimit), true);
        Assert.Throws<ArgumentException>(() =>
            deviceExceptionDelegate.ThrowExceptionIfUnsupportedGainRangeForModule(module, new GainRange(supported.LowerLimit, supported.UpperLimit + 1), true));
    }

    [Fact]
    public void DetectorThatTheDeviceDoesNotHaveIsRejected()
    {
        var brm = new Devices.Backreflection.SimulatedBRM("BRM0001", new[] { 1310 }, 2, new[] { 2 }, catalogProvider);
        brm.Initialize();
        var deviceExceptionDelegate = new DeviceExceptionDelegate(brm, catalogProvider);

        // The first detector's own Index must pass the check, while 7 must be refused.
        deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(brm.Detectors[0].Index);
        Assert.Throws<ArgumentException>(() => deviceExceptionDelegate.ThrowExceptionIfDetectorNotFound(7));
    }
}
