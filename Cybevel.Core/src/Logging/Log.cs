/*
 * An immutable log entry that holds a level, a message and its UTC creation time.
 */
using System;

namespace Cybevel.Core.Logging;

public class Log
{
    public ELogLevel Level { get; private set; }

    public string Message { get; private set; }

    public DateTime Timestamp { get; private set; }

    public Log(ELogLevel level, string message)
    {
        Level = level;
        Message = message;
        Timestamp = DateTime.UtcNow;
    }

    public override string? ToString()
    {
        // The UTC timestamp is printed in the current culture's default format.
        return $"{Timestamp.ToString()} {Level.ToDisplayString()} {Message}";
    }
}
