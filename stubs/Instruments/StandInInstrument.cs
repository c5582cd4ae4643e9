// Stand-in instruments: the one generic SCPI responder shared by every stand-in instrument
// (no per-device logic; it answers from a table of query -> reply).
using System.Text;
using System.Text.RegularExpressions;

namespace Cybevel.Stubs.Instruments;

/// <summary>
/// A stand-in instrument: answers SCPI messages from a table of query → reply.
/// </summary>
/// <remarks>
/// A message is split on <c>;</c>. A part whose header ends in <c>?</c> is a query: it is looked up
/// first by its full text (header and arguments), then by its header alone. A part with a value
/// (<c>HEADER value</c>) stores that value as the reply of <c>HEADER?</c>. Other parts
/// (<c>*OPC</c>, <c>*CLS</c>, <c>*RST</c>, …) are accepted silently. Replies of several queries are
/// joined with <c>;</c>. If any query of a message is unknown the whole message gets no reply, so
/// the caller times out as with a real instrument. Matching ignores case and extra blanks.
/// After that, each part that is not a query goes through the instrument's rules
/// (<see cref="ReplyRule"/>): a matching rule sets the reply of its query, so a setting can change
/// how other queries, or its own read-back, answer. A query named in the blocks
/// (<see cref="BinaryBlock"/>) answers with raw bytes (<see cref="RespondBytes"/>).
/// </remarks>
public sealed partial class StandInInstrument
{
    private readonly Dictionary<string, string> values = new();
    private readonly List<(Regex Pattern, ReplyRule Rule)> rules;
    private readonly Dictionary<string, byte[]> blocks;
    private readonly object gate = new();

    /// <summary>Creates the instrument from its description; <c>*IDN?</c> and <c>*OPC?</c> get default replies unless the values give them.</summary>
    public StandInInstrument(InstrumentDefinition definition)
    {
        Definition = definition;
        values[Normalize("*IDN?")] = $"{definition.Manufacturer},{definition.Model},{definition.Serial},{definition.Firmware}";
        values[Normalize("*OPC?")] = "1";
        foreach (var (query, reply) in definition.Values)
            values[Normalize(query)] = reply;
        rules = definition.Rules
            .Select(rule => (new Regex("^(?:" + rule.Command + ")$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant), rule))
            .ToList();
        blocks = definition.Blocks.ToDictionary(entry => Normalize(entry.Key), entry => entry.Value.ToBytes());
    }

    /// <summary>The description the instrument was made from.</summary>
    public InstrumentDefinition Definition { get; }

    /// <summary>
    /// Handles one message (one command line, terminator optional) and returns the reply line
    /// without its terminator, or null when the message asks nothing or asks something unknown.
    /// </summary>
    public string? Respond(string message)
    {
        var replies = new List<string>();
        lock (gate)
        {
            foreach (var rawPart in message.TrimEnd('\r', '\n').Split(';'))
            {
                var part = rawPart.Trim();
                if (part.Length == 0)
                    continue;

                int blank = part.IndexOfAny([' ', '\t']);
                string header = Normalize(blank < 0 ? part : part[..blank]);
                string argument = blank < 0 ? "" : part[(blank + 1)..].Trim();

                if (header.EndsWith('?'))
                {
                    if (values.TryGetValue(Normalize(part), out var reply) || values.TryGetValue(header, out reply))
                        replies.Add(reply);
                    else
                        return null;
                }
                else if (argument.Length > 0)
                {
                    // The value keeps its case: ":Sense1:Mode dBm" makes ":SENSE1:MODE?" reply "dBm".
                    values[header + "?"] = argument;
                    // Leading arguments address the value: "REF:BR 1310,55.5" also makes
                    // "REF:BR? 1310" reply "55.5".
                    int lastComma = argument.LastIndexOf(',');
                    if (lastComma > 0)
                        values[Normalize(header + "? " + argument[..lastComma])] = argument[(lastComma + 1)..].Trim();
                }

                if (!header.EndsWith('?'))
                {
                    foreach (var (pattern, rule) in rules)
                    {
                        var match = pattern.Match(Blanks().Replace(part, " "));
                        if (match.Success)
                            values[Normalize(match.Result(rule.Query))] = match.Result(rule.Reply);
                    }
                }
            }
        }

        return replies.Count == 0 ? null : string.Join(";", replies);
    }

    /// <summary>
    /// Handles one message like <see cref="Respond"/> and returns the bytes to send back: the reply
    /// line in UTF-8 (as the connection classes decode it) followed by <c>\n</c>; or, when the message
    /// asks for a binary block, that block's bytes alone, with no terminator (a raw read waits for
    /// exactly the bytes it asked for). Null when there is nothing to send.
    /// </summary>
    public byte[]? RespondBytes(string message)
    {
        foreach (var rawPart in message.TrimEnd('\r', '\n').Split(';'))
        {
            var part = rawPart.Trim();
            int blank = part.IndexOfAny([' ', '\t']);
            if (blocks.TryGetValue(Normalize(part), out var block) || blocks.TryGetValue(Normalize(blank < 0 ? part : part[..blank]), out block))
                return block;
        }

        var reply = Respond(message);
        return reply == null ? null : Encoding.UTF8.GetBytes(reply + "\n");
    }

    /// <summary>Upper-cases, trims and collapses blanks so that lookups ignore case and spacing.</summary>
    private static string Normalize(string text) => Blanks().Replace(text.Trim(), " ").ToUpperInvariant();

    [GeneratedRegex(@"\s+")]
    private static partial Regex Blanks();
}
