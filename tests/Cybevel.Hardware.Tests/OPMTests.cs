/*
 * Drives the OPM class end to end over USB and over TCP. The tests set detector resolution,
 * averaging time, reading mode, gain range and wavelength, then read, reference, dark and log,
 * checking both typed results and raw SCPI replies. OverUSB returns an uninitialized meter so a
 * test can choose sync or async initialization, while OverTCP returns one already initialized. The
 * error tests cover detector indices refused before sending, an identification that leaves the
 * meter uninitialized, and a logging run that reports an error.
 */
using System.Globalization;
using System.Net;
using Cybevel.Hardware.Connections;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Power;
using Cybevel.Hardware.Exceptions;
using Cybevel.Hardware.Factories;
using Xunit;

namespace Cybevel.Hardware.Tests;

/// <summary>
/// The OPM over USB and TCP, and its error paths, through the real OPM class and the
/// stand-ins of instruments.opm.json (OPM0030 to OPM0033). Detector d is module d on the wire.
/// </summary>
[Collection("Stand-in instruments")]
public class OPMTests
{
    private readonly Core.Localization.CatalogProvider catalogProvider = new CatalogProviderFactory().CreateCatalogProvider();

    private OPM OverUSB(string serial) =>
        new(new USBConnection($"USB0::0x29CE::0xD00C::{serial}::INSTR", '\n', catalogProvider), serial, catalogProvider);

    private OPM OverTCP()
    {
        var opm = new OPM(new IPConnection(IPAddress.Parse("127.0.0.30"), 5025, '\n', catalogProvider), "OPM0031", catalogProvider);
        opm.Initialize();
        return opm;
    }

    /// <summary>
    /// (double)-10.52f is not exactly -10.52, so comparing logged samples against double literals
    /// would fail. The cast reproduces the float rounding.
    /// </summary>
    private static IEnumerable<double> Samples(params float[] samples) => samples.Select(sample => (double)sample);

    [Fact]
    public async Task SampleProgramPathOverUSB()
    {
        using var opm = OverUSB("OPM0030");
        await opm.InitializeAsync();

        // Configured as the sample program does it.
        await opm.SetAllDetectorResolutionsAsync(EResolution.ThreeDigits);
        await opm.SetAllDetectorAveragingTimesAsync(20);
        await opm.SetAllDetectorReadingModesAsync(EReadingMode.Power);
        // Detector ch gets gain range ch + 1, so detector 0 takes range 1 and detector 1 takes
        // range 2. Each detector therefore needs enough ranges for its index.
        for (int ch = 0; ch < opm.NumberOfDetectors; ch++)
            await opm.SetDetectorGainRangeAsync(ch, opm.Detectors[ch].GainRanges[ch + 1]);

        var readings = new List<double>();
        // Readings are appended wavelength first, then detector, so the expected order is 1310/d0,
        // 1310/d1, 1550/d0, 1550/d1.
        foreach (var wavelength in new[] { 1310, 1550 })
        {
            await opm.SetAllDetectorWavelengthsAsync(wavelength);
            for (int ch = 0; ch < opm.NumberOfDetectors; ch++)
                readings.Add(await opm.ReadDetectorAsync(ch, wavelength));
        }

        Assert.Equal(new[] { -10.5, -12.25, -10.9, -12.75 }, readings);
        // Detector 1 keeps the last wavelength set, 1550, together with the settings applied to
        // all detectors.
        Assert.Equal((EResolution.ThreeDigits, 20.0, EReadingMode.Power, 1550), (await opm.GetDetectorResolutionAsync(1),
            await opm.GetDetectorAveragingTimeAsync(1), await opm.GetDetectorReadingModeAsync(1), await opm.GetDetectorWavelengthAsync(1)));
        // The range set on detector 1, index 2, has an upper limit of -30.
        Assert.Equal(-30, (await opm.GetDetectorGainRangeAsync(1)).UpperLimit);
        // After an explicit gain range, auto ranging reads back 0 on Sense1.
        Assert.Equal("0", opm.Query(":Sense1:Range:Auto?"));

        // Every detector logs at the same time over the one connection.
        await opm.SetAllDetectorWavelengthsAsync(1310);
        // All logging tasks start before any is awaited, so they overlap on the single connection,
        // and each must still get its own detector's samples.
        var logging = Enumerable.Range(0, opm.NumberOfDetectors)
            .Select(ch => opm.LogDetectorAsync(ch, 4, opm.Detectors[ch].GainRanges.Last(), 100, ETriggerEdge.Rising, ETriggerBehaviourMode.FreeRun))
            .ToList();
        var logged = await Task.WhenAll(logging);

        Assert.Equal(Samples(-10.5f, -10.52f, -10.48f, -10.51f), logged[0]);
        Assert.Equal(Samples(-12.25f, -12.2f, -12.3f, -12.27f), logged[1]);
        // The logging parameters read back as count and interval in ms for detector 1.
        Assert.Equal("4, 100 ms", opm.Query(":Sense1:Function:Parameter:Logging?"));
    }

    [Fact]
    public async Task ReadingsReferencesDarkAndLoggingOverTCP()
    {
        using var opm = OverTCP();

        // Each reading sets the mode of its own detector only.
        Assert.Equal(new List<double> { 8.9125E-05, 5.9566E-05 }, await opm.ReadAllPowersInWattsAsync());
        Assert.Equal(new List<double> { 1.25, 3 }, opm.ReadAllILs(1550));
        Assert.Equal(-12.25, await opm.ReadPowerAsync(1, 1310));
        Assert.Equal(5.9566E-05, opm.ReadPowerInWatts(1));
        Assert.Equal(3, await opm.ReadILAsync(1));
        Assert.Equal(new List<double> { -10.5, -12.25 }, opm.ReadAllPowers());
        // Both detectors read dbm at this point, after the watt reads on each.
        Assert.Equal(("dbm", "dbm"), (opm.Query(":Sense0:Mode?"), opm.Query(":Sense1:Mode?")));

        // A plain read answers in the detector's own reading mode.
        opm.SetDetectorReadingMode(0, EReadingMode.PowerInWatts);
        Assert.Equal(EReadingMode.PowerInWatts, opm.GetDetectorReadingMode(0));
        // Detector 0 now answers in watts, while detector 1, left alone, still answers in dBm.
        Assert.Equal(new List<double> { 8.9125E-05, -12.25 }, opm.ReadAllDetectors());

        // The reference taken on detector 0 is given to detector 1.
        Assert.Equal(-9.25, await opm.ReferenceILAsync(0, true));
        Assert.Equal(-9.25, opm.GetILReference(1, 1550));
        opm.SetILReference(1, -4.5);
        Assert.Equal(-4.5, await opm.GetILReferenceAsync(1, 1310));
        // The value set with SetILReference reads back at 1310 as well, and a new reference on
        // detector 1 returns -11 while detector 0 keeps -9.25.
        Assert.Equal(-11, opm.ReferenceIL(1, 1310, false));
        Assert.Equal(-9.25, opm.GetILReference(0, 1310));

        Assert.Equal(EDarkState.Incomplete, opm.GetDetectorDarkState(1));
        await opm.DarkDetectorAsync(1);
        // Darkening detector 1 alone leaves detector 0 Incomplete until DarkAllDetectors.
        Assert.Equal((EDarkState.Incomplete, EDarkState.Completed), (opm.GetDetectorDarkState(0), opm.GetDetectorDarkState(1)));
        opm.DarkAllDetectors();
        Assert.Equal(EDarkState.Completed, await opm.GetDetectorDarkStateAsync(0));

        opm.SendDetectorSoftwareTrigger(1);

        // Averaging times are milliseconds from 1 to 128000, and a fractional one goes out in
        // invariant culture whatever the current culture is.
        opm.SetAllDetectorAveragingTimes(2000);
        Assert.Equal(2000, opm.GetDetectorAveragingTime(0));
        // 0.5 ms lies below the 1 ms minimum and is refused.
        Assert.Throws<ArgumentException>(() => opm.SetDetectorAveragingTime(0, 0.5));
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // This overload takes the wavelength before the gain range. Under de-DE, the 1.5 ms
            // interval would go out as 1,5 if the current culture were used.
            var logged = opm.LogDetector(1, 4, 1550, opm.Detectors[1].GainRanges[0], 1.5, ETriggerEdge.Falling, ETriggerBehaviourMode.SingleMeasurement);
            Assert.Equal(Samples(-12.25f, -12.2f, -12.3f, -12.27f), logged);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        // This is read after the culture is restored, and the stored interval still shows 1.5 with
        // a point.
        Assert.Equal("4, 1.5 ms", opm.Query(":Sense1:Function:Parameter:Logging?"));
    }

    [Fact]
    public void IdentificationWithoutFourFieldsLeavesTheMeterUninitialized()
    {
        var connection = new USBConnection("USB0::0x29CE::0xD00C::OPM0032::INSTR", '\n', catalogProvider);
        using var opm = new OPM(connection, "OPM0032", catalogProvider);

        // The exception message quotes the identification reply that lacked the fourth field.
        var error = Assert.Throws<UnexpectedDeviceResponseException>(() => opm.Initialize());

        Assert.Contains("Cybevel,OPM,OPM0032", error.Message);
        Assert.False(opm.IsInitialized);
        // The connection timeout is back at 10000 after the failure, and Detectors throws on a
        // meter that never initialized.
        Assert.Equal(10000, connection.Timeout);
        Assert.Throws<InvalidOperationException>(() => opm.Detectors);
    }

    [Fact]
    public async Task DetectorOutOfRangeIsRefusedBeforeAnythingIsSent()
    {
        using var opm = OverTCP();

        // This meter has two detectors, so both 2 and -1 are out of range.
        Assert.Throws<ArgumentException>(() => opm.ReadPower(2));
        Assert.Throws<ArgumentException>(() => opm.SetDetectorWavelength(-1, 1310));
        await Assert.ThrowsAsync<ArgumentException>(() => opm.LogDetectorAsync(2, 4, opm.Detectors[0].GainRanges[0], 100, ETriggerEdge.Rising, ETriggerBehaviourMode.FreeRun));
        // A wavelength one detector cannot take changes none of them.
        opm.SetAllDetectorWavelengths(1310);
        // The earlier 1310 is set first, so the query below can show that the refused 1750 left it
        // in place on SENSe0.
        Assert.Throws<ArgumentException>(() => opm.SetAllDetectorWavelengths(1750));
        Assert.Equal("1310", opm.Query(":SENSe0:Wavelength?"));
    }

    [Fact]
    public async Task LoggingRunThatReportsAnErrorFails()
    {
        using var opm = OverUSB("OPM0033");
        opm.Initialize();

        var error = await Assert.ThrowsAsync<UnexpectedDeviceResponseException>(() =>
            opm.LogDetectorAsync(0, 4, opm.Detectors[0].GainRanges[0], 100, ETriggerEdge.Rising, ETriggerBehaviourMode.FreeRun));

        // The message carries the code -200 from the failed logging run.
        Assert.Contains("-200", error.Message);
    }
}
