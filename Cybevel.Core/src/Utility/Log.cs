/*
 * A log entry holding a level, message and UTC creation time, printed as one line with those three
 * parts.
 */
using System;

namespace Cybevel.Core.Utility;

public class Log
{
    public Log(ELogLevel level, string message)
    {
        Level = level;
        Message = message;
        // Set once at construction, so it records when the entry was created.
        Timestamp = DateTime.UtcNow;
    }

    public ELogLevel Level { get; private set; }
    public string Message { get; private set; }

    public DateTime Timestamp { get; private set; }

    public override string ToString()
    {
        return $"{Timestamp} {Level.ToDisplayString()} {Message}";
    }
}
