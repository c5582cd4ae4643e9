/*
 * Severity levels for log entries, ordered from Debug to Error.
 */
namespace Cybevel.Core.Utility;

public enum ELogLevel
{
    Debug,
    Info,
    Warning,
    Error
}
