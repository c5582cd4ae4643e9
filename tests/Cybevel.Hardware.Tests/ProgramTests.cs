using System.Diagnostics;
using System.Globalization;
using Cybevel.Stubs.Instruments;
using Xunit;

namespace Cybevel.Hardware.Tests;

/// <summary>
/// The built OPMSample run as its users run it (<c>echo Y | dotnet run</c>), in a
/// process of its own, against the default stand-in data stubs/instruments.json (USB OPM0001).
/// </summary>
public class ProgramTests
{
    private static (int ExitCode, string Output, string Errors) RunSample(string answer, string? instruments = null)
    {
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = AppContext.BaseDirectory
        };
        // The project reference copies the program next to this assembly.
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "OPMSample.dll"));
        start.Environment.Remove(StandInInstruments.EnvironmentVariable);
        start.Environment["LC_ALL"] = "C"; // the invariant culture, so the printed numbers are known
        if (instruments != null)
            start.Environment[StandInInstruments.EnvironmentVariable] = Path.Combine(AppContext.BaseDirectory, instruments);

        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var errors = process.StandardError.ReadToEndAsync();
        process.StandardInput.Write(answer);
        process.StandardInput.Close();
        Assert.True(process.WaitForExit(60_000), "The sample did not finish.");
        return (process.ExitCode, output.Result, errors.Result);
    }

    private static IEnumerable<double> Repeated(int count, params float[] samples) =>
        Enumerable.Range(0, count).Select(i => (double)samples[i % samples.Length]);

    [Theory]
    [InlineData("Y")]
    [InlineData("n")]
    public void SampleReadsEveryDetectorAtBothWavelengthsAndLogsOnY(string answer)
    {
        var (exitCode, output, errors) = RunSample(answer);
        var lines = output.Split('\n').Select(line => line.TrimEnd('\r')).ToList();

        Assert.True(exitCode == 0, errors);
        Assert.Equal(["Detector 0 power at 1310: -10.5", "Detector 1 power at 1310: -12.25",
            "Detector 0 power at 1550: -10.9", "Detector 1 power at 1550: -12.75"], lines.Where(line => line.Contains(" power at ")));

        if (answer == "Y")
        {
            // Each detector's 1000 logged points: the stand-in's samples, repeated.
            Assert.Equal(Repeated(1000, -10.5f, -10.52f, -10.48f, -10.51f), Logged(0));
            Assert.Equal(Repeated(1000, -12.25f, -12.2f, -12.3f, -12.27f), Logged(1));
        }
        else
        {
            Assert.Equal("Log Detectors? Y for yes. Any other key to exit...", lines.Last(line => line.Length > 0));
        }

        IEnumerable<double> Logged(int detector) =>
            lines[lines.IndexOf($"Logging data for detector {detector}:") + 1].Split(", ").Select(value => double.Parse(value, CultureInfo.InvariantCulture));
    }

    [Fact]
    public void WithNoUSBOPMTheSampleStops()
    {
        // instruments.json presents USB OVAs and a network OSX, but no OPM.
        var (exitCode, output, errors) = RunSample("Y", "instruments.json");

        Assert.NotEqual(0, exitCode);
        Assert.Contains("Could not find OPM.", errors);
        Assert.DoesNotContain("OPM Found", output);
    }
}
