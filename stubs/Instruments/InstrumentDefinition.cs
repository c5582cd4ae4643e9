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
}
