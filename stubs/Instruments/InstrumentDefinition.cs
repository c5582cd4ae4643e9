// Stand-in instruments: one entry of the instrument data file (a plain description of a
// stand-in instrument, not a device model).
using System.Text.Json.Serialization;

namespace Cybevel.Stubs.Instruments;

/// <summary>
/// One stand-in instrument as the data file describes it: how it is reached (a USB VISA resource
/// name or a loopback address), its <c>*IDN?</c> fields and the replies it starts with.
/// </summary>
public sealed class InstrumentDefinition
{
    /// <summary>The USB VISA resource name, e.g. <c>USB0::0x29CE::0xD00C::OPM0001::INSTR</c>; null for a network instrument.</summary>
    [JsonPropertyName("usbResource")]
    public string? UsbResource { get; set; }

    /// <summary>The loopback address (127.0.0.x) of a network instrument; null for a USB instrument.</summary>
    [JsonPropertyName("address")]
    public string? Address { get; set; }

    /// <summary>The TCP port of a network instrument (5025 unless given).</summary>
    [JsonPropertyName("port")]
    public int Port { get; set; } = 5025;

    /// <summary>First <c>*IDN?</c> field.</summary>
    [JsonPropertyName("manufacturer")]
    public string Manufacturer { get; set; } = "";

    /// <summary>Second <c>*IDN?</c> field; also the mDNS <c>Model</c> entry.</summary>
    [JsonPropertyName("model")]
    public string Model { get; set; } = "";

    /// <summary>Third <c>*IDN?</c> field; also the mDNS <c>SerialNumber</c> entry.</summary>
    [JsonPropertyName("serial")]
    public string Serial { get; set; } = "";

    /// <summary>Fourth <c>*IDN?</c> field; also the mDNS <c>FirmwareVersion</c> entry.</summary>
    [JsonPropertyName("firmware")]
    public string Firmware { get; set; } = "";

    /// <summary>Starting replies: query text (e.g. <c>:MOD:NUM?</c>) to reply (e.g. <c>2</c>).</summary>
    [JsonPropertyName("values")]
    public Dictionary<string, string> Values { get; set; } = new();

    /// <summary>Settings that change other replies, tried in order on every command part that is not a query.</summary>
    [JsonPropertyName("rules")]
    public List<ReplyRule> Rules { get; set; } = new();

    /// <summary>Binary replies: query text (e.g. <c>:Sense0:Function:Result:Block?</c>) to the bytes it returns.</summary>
    [JsonPropertyName("blocks")]
    public Dictionary<string, BinaryBlock> Blocks { get; set; } = new();
}

/// <summary>
/// A setting that changes a reply: a command part that matches <see cref="Command"/> (a regular
/// expression over the whole part, ignoring case) makes <see cref="Query"/> reply <see cref="Reply"/>.
/// Both may use the groups of the match (<c>$1</c>, <c>$2</c>, …), e.g. <c>":SENSE(\d+):ATIME (.+)MS"</c>
/// makes <c>":SENSE$1:ATIME?"</c> reply <c>"$2 ms"</c>.
/// </summary>
public sealed class ReplyRule
{
    /// <summary>Regular expression matched against a whole command part (header and arguments).</summary>
    [JsonPropertyName("command")]
    public string Command { get; set; } = "";

    /// <summary>The query whose reply the match sets.</summary>
    [JsonPropertyName("query")]
    public string Query { get; set; } = "";

    /// <summary>The reply it gets.</summary>
    [JsonPropertyName("reply")]
    public string Reply { get; set; } = "";
}

/// <summary>
/// A binary reply, sent as its bytes alone (no terminator): <see cref="Float32"/> samples as
/// little-endian IEEE singles, or any bytes as <see cref="Base64"/>.
/// </summary>
public sealed class BinaryBlock
{
    /// <summary>Samples sent as 4-byte little-endian IEEE singles.</summary>
    [JsonPropertyName("float32")]
    public List<float>? Float32 { get; set; }

    /// <summary>Number of samples sent: the <see cref="Float32"/> list is repeated to that length (all of it once unless given).</summary>
    [JsonPropertyName("count")]
    public int? Count { get; set; }

    /// <summary>Bytes given in base64.</summary>
    [JsonPropertyName("base64")]
    public string? Base64 { get; set; }

    /// <summary>The bytes of the reply.</summary>
    public byte[] ToBytes() => Float32 is { Count: > 0 }
        ? Enumerable.Range(0, Count ?? Float32.Count)
            .SelectMany(i => { var bytes = BitConverter.GetBytes(Float32[i % Float32.Count]); if (!BitConverter.IsLittleEndian) Array.Reverse(bytes); return bytes; })
            .ToArray()
        : Convert.FromBase64String(Base64 ?? "");
}
