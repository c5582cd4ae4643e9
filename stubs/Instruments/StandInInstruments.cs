// Stand-in instruments: loads the instrument data file and holds the instruments that the
// Ivi.Visa and Zeroconf replacements and the TCP server present.
using System.Text.Json;

namespace Cybevel.Stubs.Instruments;

/// <summary>
/// The stand-in instruments of this process and the loader of the instrument data file.
/// </summary>
/// <remarks>
/// The file is JSON: <c>{ "instruments": [ { "usbResource" | "address", "port", "manufacturer",
/// "model", "serial", "firmware", "values": { query: reply }, "rules": [ { "command", "query",
/// "reply" } ], "blocks": { query: { "float32": [ … ], "count" } | { "base64": "…" } } } ] }</c>. Its path is taken from
/// <see cref="EnvironmentVariable"/>; without it, from the first folder holding
/// <c>stubs/instruments.json</c>, walking up from the application folder and then from the
/// current folder. With no file there are no instruments.
/// </remarks>
public static class StandInInstruments
{
    /// <summary>Name of the environment variable that gives the path of the instrument data file.</summary>
    public const string EnvironmentVariable = "CYBEVEL_INSTRUMENTS";

    private static readonly object gate = new();
    private static IReadOnlyList<StandInInstrument>? current;

    /// <summary>
    /// The instruments presented by this process, loaded from the data file on first use. A test
    /// may set its own list; setting null makes the next use load the file again (fresh state).
    /// </summary>
    public static IReadOnlyList<StandInInstrument> Current
    {
        get {
            lock (gate)
                return current ??= LoadDefault();
        }
        set {
            lock (gate)
                current = value;
        }
    }

    /// <summary>Reads a data file and returns new instruments (with fresh state) described by it.</summary>
    public static IReadOnlyList<StandInInstrument> Load(string path) => Parse(File.ReadAllText(path));

    /// <summary>Makes new instruments from the JSON text of a data file.</summary>
    public static IReadOnlyList<StandInInstrument> Parse(string json)
    {
        var file = JsonSerializer.Deserialize<DataFile>(json, new JsonSerializerOptions {
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        });
        return (file?.Instruments ?? []).Select(definition => new StandInInstrument(definition)).ToList();
    }

    /// <summary>
    /// The data file used when <see cref="Current"/> is not set: the path in
    /// <see cref="EnvironmentVariable"/>, else the nearest <c>stubs/instruments.json</c> above the
    /// application folder or the current folder; null if there is none.
    /// </summary>
    public static string? DefaultFilePath
    {
        get {
            var fromEnvironment = Environment.GetEnvironmentVariable(EnvironmentVariable);
            if (!string.IsNullOrWhiteSpace(fromEnvironment))
                return fromEnvironment;

            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (var folder = new DirectoryInfo(start); folder != null; folder = folder.Parent)
                {
                    var candidate = Path.Combine(folder.FullName, "stubs", "instruments.json");
                    if (File.Exists(candidate))
                        return candidate;
                }
            }

            return null;
        }
    }

    private static IReadOnlyList<StandInInstrument> LoadDefault()
    {
        // A path named by the environment variable must exist: Load throws if it does not.
        var path = DefaultFilePath;
        return path == null ? [] : Load(path);
    }

    private sealed class DataFile
    {
        [System.Text.Json.Serialization.JsonPropertyName("instruments")]
        public List<InstrumentDefinition>? Instruments { get; set; }
    }
}
