using System.Net;
using Cybevel.Hardware.Devices.General;
using Cybevel.Hardware.Devices.Polarity;
using Cybevel.Hardware.Devices.ReturnLoss;
using Cybevel.Hardware.Exceptions;
using Cybevel.Hardware.Factories;
using OpenCvSharp;
using Xunit;

namespace Cybevel.Hardware.Tests;

/// <summary>
/// Camera polarity mapping (RD-P, RD-SP) through RDPFactory over the stand-in camera of
/// stubs/TIS.Imaging (its frames are the files TIS_IMAGING_FRAMES lists, one per snap) and the RLM
/// and PTM stand-ins of instruments.polarity.json, and through SimulatedRDPFactory on simulated
/// systems; then the rules they rest on.
/// </summary>
[Collection("Stand-in instruments")]
public sealed class PolarityMappingTests : IDisposable
{
    /// <summary>The stand-in camera, as RDPFactory.GetCameras lists it on Windows.</summary>
    private static readonly CameraRecord Camera = new("DMM 37UX178-ML", "31710042");
    private static readonly CameraRecord AbsentCamera = new("DMM 37UX178-ML 1", "31710099");

    private readonly string frameFolder = Directory.CreateTempSubdirectory("rdp-frames-").FullName;

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("TIS_IMAGING_FRAMES", null);
        Directory.Delete(frameFolder, true);
    }

    /// <summary>
    /// Lets the camera see one frame per output, each lighting the fibres of the given inputs: a
    /// row of spots 40 px apart, input 1 leftmost in the analysed (180°-turned) image.
    /// </summary>
    private void ShowOutputs(params int[][] litInputs)
    {
        var frames = litInputs.Select((inputs, output) =>
        {
            using var frame = new Mat(1080, 1920, MatType.CV_8UC1, Scalar.All(0));
            foreach (int input in inputs)
                Cv2.Circle(frame, new Point(1919 - (760 + 40 * input), 1079 - 500), 8, Scalar.All(255), -1);
            string path = Path.Combine(frameFolder, $"output{output + 1}.png");
            Cv2.ImWrite(path, frame);
            // The RD-P snaps twice per output and drops the first (stale) frame.
            return $"{path}{Path.PathSeparator}{path}";
        });
        Environment.SetEnvironmentVariable("TIS_IMAGING_FRAMES", string.Join(Path.PathSeparator, frames));
    }

    private static IRLM OpenRLM(string address)
    {
        var rlm = new DeviceFactory().CreateRLM(IPAddress.Parse(address), "RLM00" + address[^2..]);
        rlm.Initialize();
        return rlm;
    }

    private static PTM OpenPTM()
    {
        var catalogProvider = new CatalogProviderFactory().CreateCatalogProvider();
        var ptm = new PTM(new Connections.IPConnection(IPAddress.Parse("127.0.0.53"), 5025, '\n', catalogProvider), "PTM0053", catalogProvider);
        ptm.Initialize();
        return ptm;
    }

    [Fact]
    public async Task RDPFactoryMapsPolarityWithThePTMAndRLMsOverTheStandInCamera()
    {
        var factory = new RDPFactory();

        // One shot with a PTM lighting each output in turn (sync twins: they wait for the camera thread).
        var ptm = OpenPTM();
        using (var rdp = factory.CreateRDP(ptm, [Camera]))
        {
            rdp.Initialize();
            Assert.Equal(Camera.CameraSerialNumber, rdp.SerialNumber);
            // A shot that fails hands the PTM back and stops the camera, so the next one starts afresh.
            ShowOutputs([1, 2], [], [], []);
            Assert.Throws<AmbientLightDetectedException>(() => rdp.MapPolarity(4));
            Assert.Equal(EInteractionMode.Local, ptm.GetInteractionMode());
            ShowOutputs([2], [1], [4], [3]);
            Assert.Equal(new int?[] { 2, 1, 4, 3 }, rdp.MapPolarity(4));
        }

        // Segmented, after the camera settings, with a plain RLM (RD-P) and one whose RD-SP
        // detector names the camera (RD-SP).
        foreach (string address in new[] { "127.0.0.50", "127.0.0.51" })
        {
            using var rdp = factory.CreateRDP(OpenRLM(address), [Camera]);
            Assert.Equal(address.EndsWith("51"), rdp is IRDSP);
            await rdp.InitializeAsync();
            await rdp.SetCustomCameraSettingsAsync(240, -5);
            await rdp.SetCameraModeAsync(ECameraMode.Custom);
            await rdp.SetLossCompensationAsync(10);
            Assert.Equal(ECameraMode.LossCompensation, rdp.GetCameraMode());

            ShowOutputs([4], [3], [2], [1]);
            await rdp.StartMappingPolarityAsync(4);
            for (int output = 1; output <= 4; output++)
                Assert.True(await rdp.CollectOutputMappingDataAsync(output));
            Assert.Equal(new int?[] { 4, 3, 2, 1 }, rdp.ProcessMappingData());
            await rdp.EndMappingPolarityAsync();
        }
    }

    [Fact]
    public async Task SimulatedRDPFactoryMapsPolarityOnSimulatedSystems()
    {
        var deviceFactory = new SimulatedDeviceFactory();
        var factory = new SimulatedRDPFactory();

        // RD-SP over a simulated RLM: camera settings, two cables mapped segmented, laser off through the RLM.
        var rlm = deviceFactory.CreateSimulatedRLM("SRLM0001", [1310, 1550], 1, [1, 8]);
        rlm.Initialize();
        factory.ConfigureRDSPCreation(true);
        factory.ConfigureMappings([[2, 1, 4, 3, 5, 6, 7, 8], [4, 3, 2, 1, 5, 6, 7, 8]]);
        using (var rdsp = Assert.IsAssignableFrom<IRDSP>(factory.CreateRDP(rlm)))
        {
            rdsp.Initialize();
            rdsp.SetCustomCameraSettings(240, -5);
            rdsp.SetLossCompensation(10);
            Assert.Equal(ECameraMode.LossCompensation, rdsp.GetCameraMode());

            await rdsp.StartMappingPolarityAsync([new CableInformation(4, 0), new CableInformation(4, 4)]);
            for (int cable = 1; cable <= 2; cable++)
                for (int fiber = 1; fiber <= 4; fiber++)
                    Assert.True(await rdsp.CollectOutputMappingDataAsync(cable, fiber));
            Assert.Equal(new int?[] { 2, 1, 4, 3, 8, 7, 6, 5 }, rdsp.ProcessMappingData());
            await rdsp.EndMappingPolarityAsync();
            await rdsp.TurnOffLaserAsync();
        }

        // As the real factory, two cameras need RD-SP detectors on the RLM; a plain start maps no cables.
        Assert.Throws<InvalidOperationException>(() => factory.CreateRDP(rlm, [Camera, AbsentCamera]));
        factory.ConfigureRDSPCreation(false);
        using (var rdp = factory.CreateRDP(rlm))
        {
            rdp.Initialize();
            rdp.StartMappingPolarity(2);
            Assert.Throws<InvalidOperationException>(() => rdp.CollectOutputMappingData(1, 1));
            rdp.EndMappingPolarity();
        }

        // One shot over a simulated 51-channel PTM (from 50 channels up the simulated run takes no time).
        var ptm = deviceFactory.CreateSimulatedPTM("SPTM0001", 51);
        ptm.Initialize();
        using (var rdp = factory.CreateRDP(ptm))
        {
            rdp.Initialize();
            Assert.Equal(Enumerable.Range(1, 51).Select(input => (int?)input), rdp.MapPolarity(51));
        }

        // External source: segmented only.
        using var external = factory.CreateRDPWithExternalSource(1310, 2);
        external.Initialize();
        Assert.Throws<NotSupportedException>(() => external.MapPolarity(2));
        external.StartMappingPolarity(2);
        Assert.True(external.CollectOutputMappingData(1) & external.CollectOutputMappingData(2));
        Assert.Equal(new int?[] { 1, 2 }, external.ProcessMappingData());
    }

    [Fact]
    public void RequirementFailuresGiveTheirReasons()
    {
        var factory = new RDPFactory();
        using var unfit = OpenRLM("127.0.0.52");
        using var plain = OpenRLM("127.0.0.50");
        using var rdspRLM = OpenRLM("127.0.0.51");

        // No 1310/1300 laser and a single output without an OSX: both reasons; creating throws the first.
        var result = factory.CheckIfRLMMeetsHardwareRequirementsWithDetails(unfit);
        Assert.False(result.DeviceMeetsRequirements);
        Assert.Equal([ERDPRequirementFailureReason.MissingRequiredWavelength, ERDPRequirementFailureReason.InsufficientChannels],
            result.RequirementFailures.Select(failure => failure.Reason));
        Assert.Equal(result.RequirementFailures[0].Message, Assert.Throws<InvalidOperationException>(() => factory.CreateRDP(unfit, [Camera])).Message);

        // Several cameras need RD-SP detectors; an RD-SP detector needs its camera.
        Assert.True(factory.CheckIfRLMMeetsHardwareRequirements(plain, [Camera]));
        Assert.Equal(ERDPRequirementFailureReason.MultipleCamerasNotSupported,
            factory.CheckIfRLMMeetsHardwareRequirementsWithDetails(plain, [Camera, AbsentCamera]).RequirementFailures.Single().Reason);
        var missingCamera = factory.CheckIfRLMMeetsHardwareRequirementsWithDetails(rdspRLM, [AbsentCamera]).RequirementFailures.Single();
        Assert.Equal(ERDPRequirementFailureReason.RDSPDetectorsMissingCameras, missingCamera.Reason);
        Assert.Contains("Camera: 31710042", missingCamera.Message);

        // An RD-SP system: every camera needs an RD-SP detector on one of the RLMs.
        var validator = new RDSPCameraValidator(new CatalogProviderFactory().CreateCatalogProvider());
        Assert.True(validator.CheckIfAllCamerasAssociatedWithRDSPDetectors([plain, rdspRLM], [Camera]).SystemMeetsRequirements);
        var system = validator.CheckIfAllCamerasAssociatedWithRDSPDetectors([plain, rdspRLM], [Camera, AbsentCamera]);
        var failure = Assert.Single(system.RequirementFailures);
        Assert.Equal(ERDSPSystemHardwareRequirementsFailureReason.CamerasMissingRDSPDetectors, failure.Reason);
        Assert.Contains("31710099", failure.Message);
        Assert.DoesNotContain("31710042", failure.Message);
    }

    [Fact]
    public void AMappingThatFindsTheWrongNumberOfFibresFails()
    {
        using var rdp = new RDPFactory().CreateRDPWithExternalSource(1310, 4, [Camera], ELossCompensationConfiguration.PTM);
        rdp.Initialize();

        // Output 2 lights nothing: three fibres for four outputs cannot be mapped.
        ShowOutputs([1], [], [3], [4]);
        rdp.StartMappingPolarity([new CableInformation(4, 0)]);
        // Starts refused during the run leave its cable alone.
        Assert.Throws<InvalidOperationException>(() => rdp.StartMappingPolarity(2));
        Assert.Throws<InvalidOperationException>(() => rdp.StartMappingPolarity([new CableInformation(2, 0)]));
        for (int fiber = 1; fiber <= 4; fiber++)
            Assert.Equal(fiber != 2, rdp.CollectOutputMappingData(1, fiber));
        Assert.Equal([1, 3, 4], Assert.Throws<PolarityMappingFailedException>(() => rdp.ProcessMappingData(1)).DetectedFibers.Order());
        rdp.EndMappingPolarity();

        // Two spots for one output are refused as it is taken; no spot at all leaves every output unmapped.
        ShowOutputs([1, 2], [], [], [], []);
        rdp.StartMappingPolarity(4);
        Assert.Throws<AmbientLightDetectedException>(() => rdp.CollectOutputMappingData(1));
        // A multi-cable run has ended: cable and fiber addressing belongs to multi-cable runs only.
        Assert.Throws<InvalidOperationException>(() => rdp.CollectOutputMappingData(1, 1));
        for (int output = 1; output <= 4; output++)
            Assert.False(rdp.CollectOutputMappingData(output));
        Assert.Equal(new int?[4], rdp.ProcessMappingData());
        rdp.EndMappingPolarity();
    }

    [Fact]
    public void ChannelCountsBeyondTheSystemAreRefused()
    {
        using (var rdp = new RDPFactory().CreateRDP(OpenPTM(), [Camera]))
        {
            rdp.Initialize();
            Assert.Throws<ArgumentException>(() => rdp.MapPolarity(5));
            Assert.Throws<ArgumentException>(() => rdp.StartMappingPolarity(0));
        }
        Assert.Throws<ArgumentException>(() => new RDPFactory().CreateRDPWithExternalSource(1310, 1, [Camera]));

        var ptm = new SimulatedDeviceFactory().CreateSimulatedPTM("SPTM0002", 51);
        ptm.Initialize();
        using var simulated = new SimulatedRDPFactory().CreateRDP(ptm);
        simulated.Initialize();
        Assert.Throws<ArgumentException>(() => simulated.MapPolarity(52));
    }

    [Fact]
    public async Task SimulatedFailureRollsGiveAWrongAnswerWhereThereIsOne()
    {
        var deviceFactory = new SimulatedDeviceFactory();

        // A single output mapped to 1 has no other wrong output: its failure is a missing one.
        using var ptm = deviceFactory.CreateSimulatedPTM("SPTM0003", 1);
        ptm.Initialize();
        ptm.ConfigureFailureChance(100);
        Assert.Null(await Task.Run(() => ptm.MapOutput(1)).WaitAsync(TimeSpan.FromSeconds(10)));

        // A mapping is always changed by a failure, unless nothing in it can change.
        var rlm = deviceFactory.CreateSimulatedRLM("SRLM0002", [1310], 1, [1, 2]);
        rlm.Initialize();
        var factory = new SimulatedRDPFactory();
        factory.ConfigureFailureChance(100);
        using var rdp = factory.CreateRDP(rlm);
        rdp.Initialize();
        foreach (var mapping in new[] { new int?[] { 2, 1 }, new int?[] { null, null } })
        {
            ((SimulatedRDP)rdp).ConfigureMapping(mapping);
            rdp.StartMappingPolarity(2);
            rdp.CollectOutputMappingData(1);
            rdp.CollectOutputMappingData(2);
            var result = await Task.Run(() => rdp.ProcessMappingData()).WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(mapping.All(output => output == null), result.SequenceEqual(mapping));
            rdp.EndMappingPolarity();
        }
    }
}
