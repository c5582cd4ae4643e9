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
/// "reply" } ], "blocks": { query: { "float32": [ … ], "count" } | { "base64": "…" } } } ],
/// "visaInstalled": true }</c>; the optional <c>visaInstalled</c> (true unless given) set to false
/// makes the Ivi.Visa replacement act as if no VISA library were installed (see
/// <see cref="VisaInstalled"/>). Its path is taken from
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
    private static bool visaInstalled = true;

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

    /// <summary>
    /// Whether the Ivi.Visa replacement presents an installed VISA library: the data file's
    /// optional top-level <c>"visaInstalled"</c> (true unless the file gives false), read with
    /// <see cref="Current"/>. When false, <c>GlobalResourceManager.ImplementationVersion</c> (the
    /// "is VISA installed" probe) throws as a missing library would. A test may set it (and set it
    /// back).
    /// </summary>
    public static bool VisaInstalled
    {
        get {
            lock (gate)
            {
                current ??= LoadDefault();
                return visaInstalled;
            }
        }
        set {
            lock (gate)
                visaInstalled = value;
        }
    }

    /// <summary>Reads a data file and returns new instruments (with fresh state) described by it.</summary>
    public static IReadOnlyList<StandInInstrument> Load(string path) => Parse(File.ReadAllText(path));

    /// <summary>Makes new instruments from the JSON text of a data file.</summary>
    public static IReadOnlyList<StandInInstrument> Parse(string json) => Instruments(ParseFile(json));

    private static DataFile? ParseFile(string json) => JsonSerializer.Deserialize<DataFile>(json, new JsonSerializerOptions {
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true
    });

    private static IReadOnlyList<StandInInstrument> Instruments(DataFile? file) =>
        (file?.Instruments ?? []).Select(definition => new StandInInstrument(definition)).ToList();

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
        // A path named by the environment variable must exist: File.ReadAllText throws if it does not.
        var path = DefaultFilePath;
        var file = path == null ? null : ParseFile(File.ReadAllText(path));
        visaInstalled = file?.VisaInstalled ?? true;
        return Instruments(file);
    }

    private sealed class DataFile
    {
        [System.Text.Json.Serialization.JsonPropertyName("instruments")]
        public List<InstrumentDefinition>? Instruments { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("visaInstalled")]
        public bool? VisaInstalled { get; set; }
    }
}
